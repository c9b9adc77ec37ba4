/*
 * Property grid editor descriptor for lists of primitive values: it turns in-cell editing off,
 * takes its editor style from a resource key, and converts between a list and comma-separated
 * text. The converter reads the descriptor from the converter parameter; with in-cell editing off
 * the cell shows the placeholder Text, otherwise items are joined with ", ". ConvertBack splits on
 * commas, trims each piece, converts it to the collection's member type and refills the property's
 * existing list in place. When the value is not a list, it creates a list of the property's type
 * through Activator.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public class PrimitiveCollectionEditorDescriptor : EditorDescriptor
    {
        private static PrimitivesListValueConverter _DefaultValueConverter;
        private string _Text;

        public PrimitiveCollectionEditorDescriptor()
        {
            EnableInCellEditing = false;
        }

        public override Style GetEditorStyle(PropertyGridItem property)
        {
            return property.TryFindResource(PropertyGridEditor.DefaultPrimitiveTypeCollectionEditorStyleKey) as Style;
        }

        /// <summary>
        /// A Text left null borrows the base descriptor's Text before the base class merges the
        /// rest.
        /// </summary>
        internal override void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            PrimitiveCollectionEditorDescriptor collectionDescriptor = baseDescriptor as PrimitiveCollectionEditorDescriptor;
            if (collectionDescriptor != null)
            {
                if (Text == null)
                    Text = collectionDescriptor.Text;
            }
            base.MergeWithBaseDescriptor(baseDescriptor);
        }

        /// <summary>
        /// Unless a converter was already set, the one shared static converter, created on first
        /// use, is stored into _ValueConverter, and the base getter then returns it.
        /// </summary>
        public override IValueConverter ToStringValueConverter
        {
            get
            {
                if (_ValueConverter == null)
                {
                    if (_DefaultValueConverter == null)
                        _DefaultValueConverter = new PrimitivesListValueConverter();
                    _ValueConverter = _DefaultValueConverter;
                }
                return base.ToStringValueConverter;
            }
        }

        public string Text
        {
            get
            {
                // Text never reads as null: whether unset or set to null, it reads as "(List)".
                if (_Text == null)
                    _Text = "(List)";
                return _Text;
            }
            set { _Text = value; }
        }

        public bool TrimWhiteSpace { get; set; }

        private class PrimitivesListValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var editorDescriptor = GetEditorDescriptor(parameter as PropertyGridProperty);
                // With in-cell editing off, the cell shows only the placeholder, whatever the list
                // holds.
                if (editorDescriptor != null && !editorDescriptor.EnableInCellEditing)
                    return editorDescriptor.Text;

                if (value is IList list && list.Count > 0)
                {
                    var sb = new System.Text.StringBuilder();

                    foreach (object o in list)
                    {
                        sb.Append(o);
                        sb.Append(", ");
                    }

                    string s = sb.ToString();

                    // For a list of 1, 2 and 3, the builder holds "1, 2, 3, " and dropping the
                    // last two characters gives "1, 2, 3".
                    if (s is { Length: > 0 })
                        return s.Remove(s.Length - 2);
                }
                // An empty list or a non-list shows the descriptor's Text when there is one, else
                // the value's own ToString.
                return editorDescriptor == null ? value.ToString() : editorDescriptor.Text;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                PropertyGridProperty property = parameter as PropertyGridProperty;
                if (property == null) return null;
                var collectionEditorDescriptor = GetEditorDescriptor(property);
                var list = property.Value as IList;
                if (list == null)
                    list = Activator.CreateInstance(property.PropertyType) as IList;
                if (list == null)
                    return null;
                // The current list object is cleared and refilled in place. Empty text or the
                // placeholder Text clears it and returns null, leaving the existing list empty.
                string text = (string)value;
                if (string.IsNullOrEmpty(text) || text == collectionEditorDescriptor.Text)
                {
                    list.Clear();
                    return null;
                }

                Type itemType = TypeExtensions.GetCollectionMemberType(property.PropertyType);

                // For "1, 2,,3" with int items, the empty entry is dropped and the rest are
                // trimmed and converted to 1, 2 and 3.
                var items = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var values = new ArrayList();
                if (items is { Length: > 0 })
                {
                    foreach (var item in items)
                    {
                        object val = item.Trim();
                        if (itemType != typeof(string))
                            val = System.Convert.ChangeType(val, itemType);
                        values.Add(val);
                    }
                }
                // The list is cleared only after every item has converted, so text that fails
                // ChangeType throws and leaves the list as it was.
                list.Clear();
                foreach (object v in values)
                    list.Add(v);
                return list;
            }

            private PrimitiveCollectionEditorDescriptor GetEditorDescriptor(PropertyGridProperty property)
            {
                if (property == null)
                    return null;
                return property.EditorDescriptor as PrimitiveCollectionEditorDescriptor;
            }
        }
    }
}
