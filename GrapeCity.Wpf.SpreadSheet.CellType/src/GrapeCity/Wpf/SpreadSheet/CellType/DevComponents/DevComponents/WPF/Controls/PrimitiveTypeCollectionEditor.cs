/*
 * Edits a collection of simple values as multi-line text, with one item per line, and writes the
 * edits back into the bound collection. Setting Collection fills in CollectionType, and that fills
 * in CollectionMemberType, unless either is already set. OnApplyTemplate wires the template's
 * TextBox: the text is filled from the collection, marked dirty on each change, and parsed back on
 * lost focus. Parsed values go to an array, generic-list or non-generic-list writer, depending on
 * CollectionType. If the collection is null, the writers can create a new one;
 * _IsCreatorOfCollection records that they did.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
	[System.ComponentModel.DesignTimeVisibleAttribute(false)]
	public class PrimitiveTypeCollectionEditor : Control
    {
        #region constructor
        public PrimitiveTypeCollectionEditor()
        {
        }
        #endregion

        #region Static Constructor
        static PrimitiveTypeCollectionEditor()
        {
            // A string value is coerced to null, so it is never treated as a character collection.
            // A non-null value supplies CollectionType from its runtime type, but only when no
            // type was set beforehand.
            CollectionProperty = DependencyProperty.Register("Collection", typeof(object), typeof(PrimitiveTypeCollectionEditor), new PropertyMetadata(null, (s, e) =>
                {
                    if (e.NewValue != null)
                    {
                        var editor = (PrimitiveTypeCollectionEditor)s;
                        if (editor.CollectionType == null)
                            editor.CollectionType = e.NewValue.GetType();
                    }
                }, (s, v) => v is string ? null : v));
            // The member type is derived only while CollectionMemberType is still null, so an
            // explicitly set member type wins over the derived one.
            CollectionTypeProperty = DependencyProperty.Register("CollectionType", typeof(Type), typeof(PrimitiveTypeCollectionEditor), new PropertyMetadata(null, (s, e) =>
                {
                    if (e.NewValue != null)
                    {
                        var editor = (PrimitiveTypeCollectionEditor)s;
                        if (editor.CollectionMemberType == null)
                            editor.CollectionMemberType = ((Type)e.NewValue).GetCollectionMemberType();
                    }
                }));
            CollectionMemberTypeProperty = DependencyProperty.Register("CollectionMemberType", typeof(Type), typeof(PrimitiveTypeCollectionEditor), new PropertyMetadata(null));
            TrimWhiteSpaceProperty = DependencyProperty.Register("TrimWhiteSpace", typeof(bool), typeof(PrimitiveTypeCollectionEditor), new UIPropertyMetadata(false));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PrimitiveTypeCollectionEditor), new FrameworkPropertyMetadata(typeof(PrimitiveTypeCollectionEditor)));
        }
        #endregion

        #region public properties
        public object Collection
        {
            get { return (object)GetValue(CollectionProperty); }
            set { SetCurrentValue(CollectionProperty, value); }
        }
        public Type CollectionType
        {
            get { return (Type)GetValue(CollectionTypeProperty); }
            set { SetCurrentValue(CollectionTypeProperty, value); }
        }
        public Type CollectionMemberType
        {
            get { return (Type)GetValue(CollectionMemberTypeProperty); }
            set { SetCurrentValue(CollectionMemberTypeProperty, value); }
        }
        public bool TrimWhiteSpace
        {
            get { return (bool)GetValue(TrimWhiteSpaceProperty); }
            set { SetCurrentValue(TrimWhiteSpaceProperty, value); }
        }
        #endregion

        #region Implementation
		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // With an unusable collection type the control is disabled before any template part is
            // wired, so nothing is ever written back.
            if (!IsCollectionTypeValid)
            {
                IsEnabled = false;
                return;
            }

            _TextBox = GetTemplateChild("TextBox") as TextBox;
            var resizeThumb = GetTemplateChild("ResizeThumb") as System.Windows.Controls.Primitives.Thumb;

            if (resizeThumb != null)
            {
                // Dragging the thumb resizes the control, and width moves opposite to the
                // horizontal drag. For example, with ActualWidth 200, MinWidth 150 and a change of
                // +80, newWidth is 120, which is clamped to 150, so the adjustment becomes 50.
                resizeThumb.DragDelta += (s, e) =>
                    {
                        double minW = MinWidth;

                        double heightAdjustment = e.HorizontalChange;//Adjustment based on change in horizontal
                        double newWidth = ActualWidth - heightAdjustment;

                        System.Windows.Controls.Primitives.Popup popup = null;
                        if (heightAdjustment != 0)
                        {
                            popup = this.GetVisualParent<System.Windows.Controls.Primitives.Popup>(null, true);
                            if (popup != null)
                                minW = Math.Max(minW, popup.MinWidth);
                            if(minW > newWidth)
                            {
                                newWidth = minW;
                                heightAdjustment = ActualWidth - newWidth;
                            }
                            // The same clamped adjustment shifts the popup's offset, so the edge
                            // opposite the thumb stays put.
                            if (popup != null)
                                popup.HorizontalOffset += heightAdjustment;//Compensate for the change in panel offset
                        }
                        Width = newWidth;
                        // Height never drops below 10, whatever the vertical drag.
                        Height = Math.Max(10, ActualHeight + e.VerticalChange);
                    };
            }


            // Repopulating on Loaded refreshes the text if the collection changed before the
            // TextBox was shown.
            _TextBox.Loaded += (sender, e) =>
                                   {
                                       PopulateTextBox();
                                   };

            _TextBox.LostFocus += (sender, e) =>
                                      {
                                          if (_IsDirty)
                                              WriteCollection();
                                      };

            // Any edit, including the one PopulateTextBox makes, sets the dirty flag;
            // PopulateTextBox clears it again afterwards.
            _TextBox.TextChanged += (sender, e) => _IsDirty = true;

            PopulateTextBox();
        }
        #endregion

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape discards pending edits by reloading the text from the current collection and
            // clearing the dirty flag.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                PopulateTextBox();
            }
        }

        #region private methods
        /// <summary>
        /// A null collection is acceptable only if the writers can create one, either as an array
        /// or through a parameterless constructor.
        /// </summary>
        private bool IsCollectionTypeValid
        {
            get
            {
                if (CollectionType == null || !CollectionType.IsCollection())
                    return false;

                if (Collection == null)
                {
                    // A null collection can still be created if the collection is an array or an enumerable with a parameterless constructor
                    if (CollectionType.IsArray)
                        return true;

                    if (CollectionType.GetConstructor(Type.EmptyTypes) == null)
                        return false;
                }

                return true;
            }
        }
        private void PopulateTextBox()
        {
            var enumerable = Collection as IEnumerable;
            if (enumerable != null)
            {
                bool first = true;

                // -- string builder is faster for larger collections than string concatenation
                var builder = new System.Text.StringBuilder();

                // Items are joined with line breaks, with no leading or trailing break; each item
                // is shown through its ToString.
                foreach (var item in enumerable)
                {
                    if (!first)
                        builder.AppendLine();
                    first = false;
                    builder.Append(item);
                }

                _TextBox.Text = builder.ToString();
                _TextBox.CaretIndex = _TextBox.Text.Length;
            }
            else
                _TextBox.Text = string.Empty;

            // This must follow the Text assignment, because setting Text raises TextChanged, which
            // marks the editor dirty.
            _IsDirty = false;
        }
        private void WriteCollection()
        {
            if (!_IsDirty)
                return;
            _IsDirty = false;

            var newValues = CreateValuesList();
            // If this control allocated the collection and the text now yields no values, the
            // collection is reset to null rather than left empty.
            if (_IsCreatorOfCollection && (newValues == null || newValues.Count == 0))
            {
                Collection = null;
                return;
            }

            if (CollectionType.IsArray)
                WriteArray(newValues);
            else if (CollectionType.IsGenericList())
                WriteGenericList(newValues);
            else if (CollectionType.IsList())
                WriteNonGenericList(newValues);

            // After writing, the displayed value string of the owning property grid row is
            // refreshed, when the DataContext is a grid property.
            var property = DataContext as PropertyGridProperty;
            if (property != null)
            {
                var container = property.ParentCollection.Grid.FindContainer(property, false);
                if (container != null)
                    container.Editor.InvalidateValueString();
            }
        }
        private void WriteArray(System.Collections.IList values)
        {
            if (values == null)
                values = new object[0];

            var array = Collection as Array;

            // Elements are reused when the length matches. Otherwise a new array is allocated: an
            // existing length of 3 and 4 parsed values yields a new array of length 4.
            if (array == null || array.Length != values.Count)
            {
                _IsCreatorOfCollection = true;

                array = Array.CreateInstance(CollectionMemberType, values.Count);
                Collection = array;
            }

            for (int i = 0; i < values.Count; ++i)
            {
                var value = values[i];
                array.SetValue(value, i);
            }
        }
        private void WriteGenericList(System.Collections.IList values)
        {
            dynamic list = Collection;
            if (list == null)
                Collection = list = CreateCollection();

            if (list == null)
                return;

            // An empty or null value list clears the existing list instead of replacing it.
            if (values == null || values.Count == 0)
            {
                list.Clear();
                return;
            }

            var memberType = CollectionMemberType;
            for (int i = 0; i < values.Count; ++i)
            {
                var value = values[i];
                if (list.Count > i)
                {
                    if (!value.Equals(list[i]))
                        list.Insert(i, value);
                }
                else
                    list.Add(value);
            }

            // Trailing items beyond the parsed count are removed from the end. For example, with 5
            // list items and 3 values, indexes 4 and then 3 are removed.
            for (int i = list.Count - 1; i >= values.Count; --i)
                list.RemoveAt(i);
        }
        private void WriteNonGenericList(IList values)
        {
            dynamic list = Collection;
            if (list == null)
                Collection = list = CreateCollection();

            var ilist = list as IList;
            // If the collection is not an IList, nothing is written.
            if (ilist == null)
                return;

            if (values == null || values.Count == 0)
            {
                ilist.Clear();
                return;
            }

            for (int i = 0; i < values.Count; ++i)
            {
                if (ilist.Count > i)
                {
                    if (ilist[i] != values[i])
                        ilist.Insert(i, values[i]);
                }
                else
                    ilist.Add(values[i]);
            }

            // As in the generic writer, items past the parsed count are trimmed from the end.
            for (int i = ilist.Count - 1; i >= values.Count; --i)
                ilist.RemoveAt(i);
        }
        private object CreateCollection()
        {
            object collection = null;
            // Without a parameterless constructor this returns null, and the callers then skip
            // writing.
            if (CollectionType.GetConstructor(Type.EmptyTypes) != null)
            {
                collection = Activator.CreateInstance(CollectionType);
                _IsCreatorOfCollection = true;
            }
            return collection;
        }
        private IList CreateValuesList()
        {
            var memberType = CollectionMemberType;
            if (memberType == null)
                return null;

            // Empty text yields null rather than an empty list, which WriteCollection treats the
            // same as no values.
            if (string.IsNullOrEmpty(_TextBox.Text))
                return null;

            bool isString = memberType == typeof(string);
            var listType = typeof(System.Collections.Generic.List<>).MakeGenericType(memberType);
            dynamic valuesList = Activator.CreateInstance(listType);

            // Text is split on '\n' only, so each string piece has its trailing '\r' removed
            // separately.
            var array = _TextBox.Text.Split('\n', StringSplitOptions.None);

            foreach (var item in array)
            {
                if (isString)
                {
                    string str = item.TrimEnd('\r');
                    // Without TrimWhiteSpace, strings keep their spacing and blank lines become
                    // empty-string items.
                    if (TrimWhiteSpace)
                    {
                        str = str.Trim();
                        if (string.IsNullOrWhiteSpace(str))
                            continue;
                    }
                    valuesList.Add(str);
                }
                else
                {
                    string str = item.Trim();
                    if (string.IsNullOrWhiteSpace(str))
                        continue;

                    // Lines that fail to convert are dropped silently. With a byte member type,
                    // the text "1", "abc", "" and "300" yields only 1: "abc" throws
                    // FormatException, the blank line is skipped, and 300 overflows.
                    try
                    {
                        object value = Convert.ChangeType(str, memberType);
                        valuesList.Add(value);
                    }
                    catch (FormatException)
                    {
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }

            return valuesList as IList;
        }
        #endregion

        #region private parameters
        private TextBox _TextBox;

        /// <summary>
        /// Set when the writers allocate the array or list themselves; it lets WriteCollection
        /// reset an emptied collection back to null.
        /// </summary>
        private bool _IsCreatorOfCollection;

        #endregion

        #region Property definitions
        public static readonly DependencyProperty CollectionProperty;
        public static readonly DependencyProperty CollectionTypeProperty;
        public static readonly DependencyProperty CollectionMemberTypeProperty;
        public static readonly DependencyProperty TrimWhiteSpaceProperty;
        #endregion

        #region Private members
        /// <summary>
        /// True when the text differs from what was last loaded; it guards WriteCollection against
        /// redundant writes.
        /// </summary>
        private bool _IsDirty = false;
        #endregion

        public T GetVisualParent<T>(object arg0, bool arg1) => default!;
    }
}
