/*
 * Describes how a property grid edits a collection-valued property. It turns off in-cell editing,
 * supplies the default collection editor style and a title, and carries the item types offered for
 * new entries and optional property definitions. It can also show custom summary text in the grid
 * cell: setting Text to anything other than its unset sentinel makes ToStringValueConverter
 * install a shared converter that reads the text back from whichever descriptor the grid passes
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public class CollectionEditorDescriptor : EditorDescriptor
    {
        /// <summary>
        /// Sentinel meaning Text was never assigned; ToStringValueConverter compares against it to
        /// decide whether to install the text converter.
        /// </summary>
        private const string TEXT_UNSET_VALUE = "TEXT_UNSET_VALUE";

        /// <summary>
        /// One instance serves every descriptor, because the converter reads Text from the
        /// descriptor reached through its parameter rather than from the descriptor that created
        /// it.
        /// </summary>
        private static CollectionEditorStringValueConverter _DefaultValueConverter;

        private IList _NewItemTypes;

        public CollectionEditorDescriptor()
        {
            this.EnableInCellEditing = false;
            this.Text = TEXT_UNSET_VALUE;
            this.Title = "Collection Editor";
        }

        /// <summary>
        /// The array itself becomes NewItemTypes, so that list has a fixed size. At least one type
        /// is required, because the first element supplies the title suffix.
        /// </summary>
        public CollectionEditorDescriptor(params Type[] newItemTypes)
            : this()
        {
            _NewItemTypes = newItemTypes;
            this.Title = "Collection Editor: " + newItemTypes[0].Name;
        }

        public override Style GetEditorStyle(PropertyGridItem property)
        {
            return property.TryFindResource(PropertyGridEditor.DefaultCollectionEditorStyleKey) as Style;
        }

        public override IValueConverter ToStringValueConverter
        {
            get
            {
                // Runs only when Text was changed from the sentinel and no converter is assigned
                // yet; in every other case the base value is returned untouched.
                if (this.Text != TEXT_UNSET_VALUE && _ValueConverter == null)
                {
                    if (_DefaultValueConverter == null)
                    {
                        _DefaultValueConverter = new CollectionEditorStringValueConverter();
                    }
                    _ValueConverter = _DefaultValueConverter;
                }

                return base.ToStringValueConverter;
            }
        }

        public string Text { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Created on first read when no types were passed to the constructor.
        /// </summary>
        public IList NewItemTypes
        {
            get
            {
                if (_NewItemTypes == null)
                {
                    _NewItemTypes = new List<Type>();
                }
                return _NewItemTypes;
            }
        }

        public PropertyDefinitionCollection PropertyGridPropertyDefinitions { get; set; }

        private class CollectionEditorStringValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var propertyGridProperty = parameter as PropertyGridProperty;
                var descriptor = propertyGridProperty?.EditorDescriptor as CollectionEditorDescriptor;

                // The fallback text is used when the parameter is not a PropertyGridProperty or
                // its descriptor is not a CollectionEditorDescriptor.
                if (descriptor == null)
                {
                    return "(Collection)";
                }

                return descriptor.Text;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
