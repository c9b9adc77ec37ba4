using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// PropertyGridProperty editor describes the behavior like editor style, when editor is dropped down, what can be entered as get/set sub-properties.
    /// </summary>
    public class EditorDescriptor : Attribute
    {
        #region Private Variables

        /// <summary>
        /// Bit flags recording which options were explicitly assigned: 0x01 is EnableInCellEditing,
        /// 0x02 is CommitOnValueChanged, 0x04 is AlwaysShowInCellTextBox. An option whose bit is
        /// clear is neither pushed to the editor nor protected from being inherited from a base
        /// descriptor.
        /// </summary>
        private byte _Flags;
        private bool _EnableInCellEditing;
        private bool _CommitOnValueChanged;
        private bool _AlwaysShowInCellTextBox;
        protected IValueConverter _ValueConverter;

        #endregion
        /// <summary>
        /// Creates new instance of EditorDescriptor class.
        /// </summary>
        public EditorDescriptor()
        {
        }
        /// <summary>
        /// Creates new instance of EditorDescriptor class and allows you to set EnableInCellEditing property value as part of contruction.
        /// </summary>
        /// <param name="enableInCellEditing"></param>
        public EditorDescriptor(bool enableInCellEditing)
        {
            // Assigning through the property rather than the field sets the flag bit, so even
            // false counts as an explicit choice.
            this.EnableInCellEditing = enableInCellEditing;
        }

        #region Methods
        /// <summary>
        /// Returns style that should be applied to PropertyGridEditor (ContentPresenter) in order to display editor.
        /// Style is looked up in the application resources by default so set appropriate values for TargetType, DataType and other related attributes.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public virtual Style GetEditorStyle(PropertyGridItem property)
        {
            // Null means this descriptor supplies no style; derived descriptors override this to
            // look one up.
            return null;
        }
        /// <summary>
        /// Prepares editor for the property. Override if you need to perform special editor preparation.
        /// </summary>
        /// <param name="editor"></param>
        protected internal virtual void PrepareEditor(PropertyGridEditor editor)
        {
            // Only options whose bit is set overwrite the editor's values; for the rest the editor
            // keeps its own defaults.
            if ((_Flags & 0x01) == 0x01)
                editor.IsInCellEditingEnabled = this.EnableInCellEditing;
            if ((_Flags & 0x02) == 0x02)
                editor.CommitOnValueChanged = this.CommitOnValueChanged;
            if ((_Flags & 0x04) == 0x04)
                editor.AlwaysShowInCellTemplate = this.AlwaysShowInCellTextBox;
        }
        /// <summary>
        /// Merges descriptor attribute with value passed from base class.
        /// </summary>
        /// <param name="baseDescriptor"></param>
        internal virtual void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            // An option is copied from the base only when this descriptor left it unset and the
            // base set it. Copying goes through the setter, so the bit is then set here as well
            // and a later merge will not overwrite it.
            if ((_Flags & 0x01) == 0 && (baseDescriptor._Flags & 0x01) == 0x01)
                this.EnableInCellEditing = baseDescriptor._EnableInCellEditing;
            if ((_Flags & 0x02) == 0 && (baseDescriptor._Flags & 0x02) == 0x02)
                this.CommitOnValueChanged = baseDescriptor.CommitOnValueChanged;
            if ((_Flags & 0x04) == 0 && (baseDescriptor._Flags & 0x04) == 0x04)
                this.AlwaysShowInCellTextBox = baseDescriptor.AlwaysShowInCellTextBox;
        }
        #endregion

        #region Internal Implementation
        /// <summary>
        /// Default property to string value converter
        /// </summary>
        private static readonly PropertyToStringValueConverter _DefaultValueConverter = new PropertyToStringValueConverter();
        /// <summary>
        /// Gets or sets value binding object that converts underlying property value to string to display in row cell. 
        /// If null, default DefaultValueConverter is used.
        /// </summary>
        public virtual IValueConverter ToStringValueConverter
        {
            get
            {
                // Falls back to the shared default converter on read, so assigning null restores
                // the default.
                if (_ValueConverter == null)
                    _ValueConverter = _DefaultValueConverter;
                return _ValueConverter;
            }
            set { _ValueConverter = value; }
        }

        /// <summary>
        /// Gets or sets whether property editor can be edited in-place when user clicks and property row is selected.
        /// </summary>
        public bool EnableInCellEditing
        {
            get { return _EnableInCellEditing; }
            // Any assignment, including false, marks the option as explicitly set.
            set { _Flags |= 0x01; _EnableInCellEditing = value; }
        }
        /// <summary>
        /// Gets or sets whether action is taken when pointing device clicks outside of the editing element. If set to true, editor commits the changes the property.
        /// </summary>
        public bool CommitOnValueChanged
        {
            get { return _CommitOnValueChanged; }
            set { _Flags |= 0x02; _CommitOnValueChanged = value; }
        }
        /// <summary>
        /// Gets or sets whether in-cell edit template is displaying edit control always or after it is put in focus.
        /// </summary>
        public bool AlwaysShowInCellTextBox
        {
            get { return _AlwaysShowInCellTextBox; }
            set { _Flags |= 0x04; _AlwaysShowInCellTextBox = value; }
        }

        /// <summary>
        /// Gets or sets a composite formatting string used to format string property for display in Value column cell.
        /// </summary>
        public string StringFormat { get; set; }
        /// <summary>
        /// Gets or sets proper auto complete options for the property. By default AutoCompleteList.IsEmpty is used to decide whether there are auto complete options.
        /// </summary>
        public virtual AutoCompleteOptions AutoComplete { get; set; }
        /// <summary>
        /// Gets or sets the list of values to display in InputScope control
        /// </summary>
        public IList AutoCompleteList { get; set; }
        #endregion


        #region Default Classes
        /// <summary>
        /// Provides default conversion from property to string value.
        /// </summary>
        protected class PropertyToStringValueConverter : IValueConverter
        {
            /// <summary>
            /// Null stays null and strings pass through unchanged. A converter taken from the
            /// property gets a context that exposes the property; a converter found for the value
            /// itself is called without context.
            /// </summary>
            public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if(value == null)
                    return null;
                if (value is string)
                    return value;

                ITypeDescriptorContext context = null;
                TypeConverter converter = null;

                // The parameter must be a PropertyGridProperty or null; any other type makes this
                // cast throw InvalidCastException.
                PropertyGridProperty property = (PropertyGridProperty)parameter;
                if (property != null)
                {
                    converter = property.TypeConverter;
                    if (converter != null)
                        context = new PropertyToStringValueConverterContext(property);
                    else
                        converter = TypeDescriptor.GetConverter(value);

                    if (converter != null)
                    {
                        // Tries the context-aware conversion first, then the context-free one.
                        // Exceptions from either are swallowed, so ToString is always the last
                        // resort.
                        if (converter.CanConvertTo(context, typeof(string)))
                        {
                            try
                            {
                                return converter.ConvertTo(context, culture, value, typeof(string));
                            }
                            catch { }
                        }
                        if (converter.CanConvertTo(typeof(string)))
                        {
                            try
                            {
                                return converter.ConvertTo(value, typeof(string));
                            }
                            catch { }
                        }
                    }
                }
                // Also reached when no property is passed, in which case no converter is consulted
                // at all.
                return value.ToString();
            }
            /// <summary>
            /// Unlike Convert, this requires a non-null parameter, because the property's
            /// TypeConverter is read without a check.
            /// </summary>
            public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                    return null;
                object returnValue = null;
                ITypeDescriptorContext context = null;

                PropertyGridProperty property = (PropertyGridProperty)parameter;
                TypeConverter converter = property.TypeConverter;
                if (converter != null)
                    context = new PropertyToStringValueConverterContext(property);
                else
                    converter = TypeDescriptor.GetConverter(property.PropertyType);

                try
                {
                    if (converter != null)
                    {
                        if (converter.CanConvertFrom(context, value.GetType()))
                        {
                            try
                            {
                                return converter.ConvertFrom(context, null, value);
                            }
                            catch { }
                        }
                        // Otherwise this result is what gets returned. The surrounding catch rethrows, so
                        // its exceptions reach the binding.
                        returnValue = converter.ConvertFrom(value);
                    }
                    else if (value.GetType().GetInterface("IConvertible") != null)
                        returnValue = System.Convert.ChangeType(value, targetType);
                }
                catch
                {
                    throw;
                }

                return returnValue;
            }

            /// <summary>
            /// Defines the context, property is placed.
            /// </summary>
            private class PropertyToStringValueConverterContext : ITypeDescriptorContext
            {
                /// <summary>
                /// Exposes the property's current value as Instance, together with its
                /// PropertyDescriptor, to the type converter.
                /// </summary>
                private PropertyGridProperty _Property;

                public PropertyToStringValueConverterContext(PropertyGridProperty property)
                {
                    _Property = property;
                    if (property != null)
                    {
                        Instance = property.Value;
                        PropertyDescriptor = property.Property;
                    }
                }

                #region ITypeDescriptorContext Members

                public object Instance { get; private set; }

                public PropertyDescriptor PropertyDescriptor { get; private set; }

                #endregion

                #region IServiceProvider Members

                /// <summary>
                /// Returns service provider that can be used to return PropertyGridProperty object for the sub-property
                /// this context is for.
                /// </summary>
                /// <param name="serviceType">Service type, must be PropertyGridProperty.</param>
                /// <returns></returns>
                public object GetService(Type serviceType)
                {
                    // Only a request for PropertyGridProperty is answered; every other service
                    // type gets null.
                    if (serviceType != typeof(PropertyGridProperty))
                        return null;
                    return _Property;
                }

                #endregion

                /// <summary>
                /// This context has no container. Change notifications are no-ops, and
                /// OnComponentChanging always returns false.
                /// </summary>
                public System.ComponentModel.IContainer Container
                {
                    get { return null; }
                }

                public void OnComponentChanged()
                { }

                public bool OnComponentChanging()
                { return false; }
            }
        }
        #endregion
    }
}
