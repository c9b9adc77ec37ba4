/*
 * A WPF control that edits a collection of primitive values as multiline text, one item per line.
 * Assigning Collection infers CollectionType, which in turn infers CollectionMemberType, and each
 * is set only while still null. When the template is applied, the text box is filled from the
 * collection. Edits set a dirty flag and are parsed back into the collection when focus is lost.
 * WriteCollection then rebuilds or updates an array, generic list or non-generic list in place,
 * and asks the hosting property grid to refresh its displayed value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class PrimitiveTypeCollectionEditor : Control
    {
        /// <summary>
        /// Template part named "TextBox". It is used by every read and write after OnApplyTemplate.
        /// </summary>
        TextBox _TextBox = null;
        /// <summary>
        /// Set when this control allocated the collection itself. Only then may an empty edit reset
        /// Collection to null instead of leaving an empty instance.
        /// </summary>
        bool _IsCreatorOfCollection = false;

        static PrimitiveTypeCollectionEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PrimitiveTypeCollectionEditor), new FrameworkPropertyMetadata(typeof(PrimitiveTypeCollectionEditor)));
        }

        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register(
            nameof(Collection),
            typeof(object),
            typeof(PrimitiveTypeCollectionEditor),
            new PropertyMetadata(null, (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                // Type inference runs only for a non-null value, and only when CollectionType was
                // not already given, so an explicit CollectionType wins.
                if (e.NewValue == null)
                    return;

                PrimitiveTypeCollectionEditor me = (PrimitiveTypeCollectionEditor)s;
                if (me.CollectionType != null)
                    return;

                me.CollectionType = e.NewValue.GetType();
            },
            (DependencyObject s, object v) =>
            {
                // A string is coerced to null, so the editor sees no collection rather than
                // enumerating the string's characters.
                if (v is string)
                    return null;
                return v;
            }));

        public object Collection
        {
            get { return GetValue(CollectionProperty); }
            set { SetCurrentValue(CollectionProperty, value); }
        }

        public static readonly DependencyProperty CollectionTypeProperty = DependencyProperty.Register(
            nameof(CollectionType),
            typeof(Type),
            typeof(PrimitiveTypeCollectionEditor),
            new PropertyMetadata(null, (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
            {
                // Same rule as Collection: a member type that is already set is never overwritten
                // by inference.
                if (e.NewValue == null)
                    return;

                PrimitiveTypeCollectionEditor me = (PrimitiveTypeCollectionEditor)s;
                if (me.CollectionMemberType != null)
                    return;

                me.CollectionMemberType = ((Type)e.NewValue).GetCollectionMemberType();
            }));

        public Type CollectionType
        {
            get { return (Type)GetValue(CollectionTypeProperty); }
            set { SetCurrentValue(CollectionTypeProperty, value); }
        }

        public static readonly DependencyProperty CollectionMemberTypeProperty = DependencyProperty.Register(
            nameof(CollectionMemberType),
            typeof(Type),
            typeof(PrimitiveTypeCollectionEditor));

        public Type CollectionMemberType
        {
            get { return (Type)GetValue(CollectionMemberTypeProperty); }
            set { SetCurrentValue(CollectionMemberTypeProperty, value); }
        }

        public static readonly DependencyProperty TrimWhiteSpaceProperty = DependencyProperty.Register(
            nameof(TrimWhiteSpace),
            typeof(bool),
            typeof(PrimitiveTypeCollectionEditor),
            new UIPropertyMetadata(false));

        public bool TrimWhiteSpace
        {
            get { return (bool)GetValue(TrimWhiteSpaceProperty); }
            set { SetCurrentValue(TrimWhiteSpaceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without a usable collection type, the control is disabled and never wires up the
            // text box.
            if (!IsCollectionTypeValid)
            {
                IsEnabled = false;
                return;
            }

            _TextBox = GetTemplateChild("TextBox") as TextBox;
            Thumb resizeThumb = GetTemplateChild("ResizeThumb") as Thumb;

            if (resizeThumb != null)
            {
                // The thumb resizes from the left edge. Width grows as the drag moves left, and
                // the popup shifts by the same amount so the right edge stays put. Example:
                // ActualWidth 200, drag -30 gives width 230 and offset -30. With MinWidth 150, a
                // drag of +80 would give 120, so it is clamped to 150 and the offset moves only
                // +50.
                resizeThumb.DragDelta += (s, e) =>
                {
                    double minWidth = MinWidth;
                    double hChg = e.HorizontalChange;
                    double testWidth = ActualWidth - hChg;
                    if (hChg != 0)
                    {
                        Popup popup = this.GetVisualParent<Popup>();
                        if (popup != null)
                        {
                            minWidth = Math.Max(minWidth, popup.MinWidth);
                        }
                        if (minWidth > testWidth)
                        {
                            testWidth = minWidth;
                            hChg = ActualWidth - testWidth;
                        }
                        if (popup != null)
                        {
                            popup.HorizontalOffset += hChg;
                        }
                    }
                    Width = testWidth;
                    // Height follows the vertical drag but never drops below 10.
                    Height = Math.Max(10, ActualHeight + e.VerticalChange);
                };
            }
            _TextBox.Loaded += (_, _) => PopulateTextBox();
            _TextBox.LostFocus += (_, _) =>
            {
                if (!_IsDirty) return;
                WriteCollection();
            };
            _TextBox.TextChanged += (_, _) => _IsDirty = true;

            // Setting Text raises TextChanged and marks the box dirty. PopulateTextBox clears the
            // flag afterwards, so loading alone never triggers a write.
            PopulateTextBox();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Escape)
                return;

            // Escape reloads the text from the collection, discarding unsaved edits and the dirty
            // flag.
            PopulateTextBox();
        }

        private bool IsCollectionTypeValid
        {
            get
            {
                // Valid when the type is a collection and there is either an existing instance, an
                // array type that can be allocated, or a parameterless constructor that
                // CreateCollection can use.
                return CollectionType != null &&
                    CollectionType.IsCollection() &&
                    (Collection != null || CollectionType.IsArray || CollectionType.GetConstructor(Type.EmptyTypes) != null);
            }
        }

        /// <summary>
        /// True after user typing since the last populate or write. LostFocus and WriteCollection
        /// both check it, so an unchanged box writes nothing.
        /// </summary>
        private bool _IsDirty = false;

        private void PopulateTextBox()
        {
            // Each item is written with its ToString form, with line breaks between items. A null
            // or non-enumerable value gives empty text.
            if (Collection is IEnumerable collection)
            {
                var firstLine = true;
                var sb = new System.Text.StringBuilder();
                foreach (var item in collection)
                {
                    if (!firstLine)
                        sb.AppendLine();
                    firstLine = false;
                    sb.Append(item);
                }
                _TextBox.Text = sb.ToString();
                _TextBox.CaretIndex = _TextBox.Text.Length;
            }
            else
            {
                _TextBox.Text = string.Empty;
            }

            _IsDirty = false;
        }

        private void WriteCollection()
        {
            if (!_IsDirty)
                return;

            _IsDirty = false;

            IList values = CreateValuesList();
            // When this control created the collection and the text now yields no values, the
            // collection is dropped back to null.
            if (_IsCreatorOfCollection)
            {
                if (values == null || values.Count == 0)
                {
                    Collection = null;
                    return;
                }
            }

            if (CollectionType.IsArray)
                WriteArray(values);
            else if (CollectionType.IsGenericList())
                WriteGenericList(values);
            else if (CollectionType.IsList())
                WriteNonGenericList(values);

            PropertyGridProperty gridProp = DataContext as PropertyGridProperty;
            if (gridProp == null)
                return;
            // Refreshes the grid editor's cached display string so it shows the new contents.
            PropertyGridProperty.PropertyContainer container = gridProp.ParentCollection.Grid.FindContainer(gridProp);
            container?.Editor.InvalidateValueString();
        }

        private void WriteArray(IList values)
        {
            if (values == null)
                values = new object[0];

            Array arr = Collection as Array;
            // A new array is allocated whenever there is none or the length differs, because
            // arrays cannot resize. Otherwise the existing array is overwritten element by
            // element.
            if (arr == null || arr.Length != values.Count)
            {
                _IsCreatorOfCollection = true;
                Collection = arr = Array.CreateInstance(CollectionMemberType, values.Count);
            }
            if (arr == null)
                return;

            for (int i = 0; i < values.Count; i++)
            {
                object val = values[i];
                arr.SetValue(val, i);
            }
        }

        private void WriteGenericList(IList values)
        {
            dynamic coll = Collection;
            if (coll == null)
                Collection = coll = CreateCollection();

            if (coll == null)
                return;

            // No parsed values empties the list instead of replacing it.
            if (values == null || values.Count == 0)
            {
                coll.Clear();
                return;
            }

            // Updates the list in place. A mismatch inserts the new value at that index, and the
            // surplus tail is trimmed afterwards. Example: list [1,2,3], values [1,3]. At index 1,
            // 2 differs from 3, so 3 is inserted, giving [1,3,2,3]. Trimming to two items then
            // leaves [1,3].
            for (int i = 0; i < values.Count; i++)
            {
                dynamic val = values[i];
                if (coll.Count > i)
                {
                    dynamic collAtIndex = coll[i];
                    if (collAtIndex.Equals(val) == false)
                        coll.Insert(i, val);
                }
                else
                {
                    coll.Add(val);
                }
            }
            while (coll.Count > values.Count)
            {
                coll.RemoveAt(coll.Count - 1);
            }
        }

        private void WriteNonGenericList(IList values)
        {
            dynamic coll = Collection;
            if (coll == null)
                Collection = coll = CreateCollection();

            IList list = coll as IList;
            if (list == null)
                return;

            if (values == null || values.Count == 0)
            {
                list.Clear();
                return;
            }

            for (int i = 0; i < values.Count; i++)
            {
                if (list.Count > i)
                {
                    // The != here is the object operator, a reference comparison, not Equals.
                    if (list[i] != values[i])
                        list.Insert(i, values[i]);
                }
                else
                {
                    list.Add(values[i]);
                }
            }
            while (list.Count > values.Count)
            {
                list.RemoveAt(list.Count - 1);
            }
        }

        private object CreateCollection()
        {
            object coll = null;
            // Only a type with a parameterless constructor can be created. Otherwise null is
            // returned and the write is skipped.
            if (CollectionType.GetConstructor(Type.EmptyTypes) != null)
            {
                coll = Activator.CreateInstance(CollectionType);
                _IsCreatorOfCollection = true;
            }
            return coll;
        }

        private IList CreateValuesList()
        {
            Type itemType = CollectionMemberType;
            if (itemType == null)
                return null;

            string text = _TextBox.Text;
            if (string.IsNullOrEmpty(text))
                return null;

            var isString = itemType == typeof(string);
            // A List of the member type is built through reflection, so values added later already
            // have the right element type.
            dynamic values = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));

            // Splitting on '\n' leaves a trailing '\r' when lines end in "\r\n", as AppendLine
            // writes them on Windows.
            var lines = _TextBox.Text.Split('\n');
            foreach (var line in lines)
            {
                if (isString)
                {
                    var str = line.TrimEnd('\r');
                    // Without TrimWhiteSpace, blank lines are kept as empty strings. With it, they
                    // are trimmed and skipped.
                    if (TrimWhiteSpace)
                    {
                        str = str.Trim();
                        if (string.IsNullOrWhiteSpace(str))
                            continue;
                    }
                    values.Add(str);
                }
                else
                {
                    // Non-string lines are trimmed and blank lines skipped. Lines that fail to
                    // convert with a format or overflow error are dropped silently. Example: for
                    // int, "1", " x", "3" gives [1,3].
                    var str = line.Trim();
                    if (string.IsNullOrWhiteSpace(str))
                        continue;

                    try
                    {
                        dynamic val = System.Convert.ChangeType(str, itemType);
                        values.Add(val);
                    }
                    catch (FormatException)
                    {
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }
            return values;
        }
    }
}
