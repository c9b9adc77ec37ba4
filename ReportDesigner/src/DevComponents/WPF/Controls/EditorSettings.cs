/*
 * Describes how one property is edited, as an attribute or a plain object: style, conversion,
 * formatting, mask, auto-complete and validation. It also provides the default converter between a
 * property value and its display text. That converter gets the EditorSettings instance as its
 * binding parameter. It reads DisplayMemberPath, StringFormat, TypeConverter, Mask,
 * NullValueDisplayString and PropertyType from it in both directions. The auto-properties shown do
 * not raise PropertyChanged; only code that calls OnPropertyChanged does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public class EditorSettings : Attribute, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance: any change to its properties is seen by every caller that uses Default.
        /// </summary>
        public static readonly EditorSettings Default = new EditorSettings();

        public EditorSettings()
        {
            // Static field initializers run in textual order, so while Default is being built the
            // shared converter field below is still null; the fallback gives that instance its own
            // converter instead of null.
            this.ToStringValueConverter = _DefaultToStringValueConverter ?? new PropertyToStringValueConverter();
            this.IsInCellEditingEnabled = true;
            // Set explicitly because NoWrap is not the enum's zero value.
            this.TextWrapping = TextWrapping.NoWrap;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string EditorStyleResourceKey { get; set; }
        public Style EditorStyle { get; set; }
        public Type PropertyType { get; set; }
        public TypeConverter TypeConverter { get; set; }
        public string DisplayMemberPath { get; set; }
        public string StringFormat { get; set; }
        public string Mask { get; set; }
        public bool IsButtonHighlightedOnMouseOver { get; set; }
        public bool AlwaysShowTextBox { get; set; }
        public IValueConverter ToStringValueConverter { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public string NullValueDisplayString { get; set; }
        public AutoCompleteOptions AutoComplete { get; set; }
        public virtual IList AutoCompleteList { get; set; }
        public bool IsInCellEditingEnabled { get; set; }

        /// <summary>
        /// The getter creates the list on first read, so it never returns null even after null was
        /// assigned.
        /// </summary>
        public List<ValidationRule> ValidationRules
        {
            get
            {
                if (_ValidationRules == null)
                {
                    _ValidationRules = new List<ValidationRule>();
                }
                return _ValidationRules;
            }
            set { _ValidationRules = value; }
        }

        /// <summary>
        /// An explicit EditorStyle wins; otherwise the resource key is looked up from the element.
        /// The result is null when neither is set or the resource is missing or not a Style.
        /// </summary>
        public virtual Style GetEditorStyle(FrameworkElement element)
        {
            Style style = EditorStyle;
            if (style == null && this.EditorStyleResourceKey != null)
            {
                style = element.TryFindResource(this.EditorStyleResourceKey) as Style;
            }
            return style;
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps a handler removed between the check and the call
            // from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region Internal implementation
        private static readonly IValueConverter _DefaultToStringValueConverter = new PropertyToStringValueConverter();
        protected class PropertyToStringValueConverter : IValueConverter
        {
            /// <summary>
            /// Null becomes NullValueDisplayString. For non-string values, DisplayMemberPath is
            /// tried first, then StringFormat, then TypeConverter, and only the first one
            /// configured is used. A mask is then applied to whatever text resulted.
            /// </summary>
            public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                EditorSettings settings = (EditorSettings)parameter;
                if (value == null)
                {
                    return settings == null ? null : settings.NullValueDisplayString;
                }

                string strValue = value as string;

                if (strValue == null)
                {
                    if (settings != null)
                    {
                        if (!string.IsNullOrWhiteSpace(settings.DisplayMemberPath))
                        {
                            var type = settings.PropertyType;
                            if (type == null)
                                type = value.GetType();
                            // The member is looked up on PropertyType when set, otherwise on the
                            // runtime type; a missing member or a null member value leaves
                            // strValue null.
                            PropertyInfo pi = type.GetProperty(settings.DisplayMemberPath);
                            if (pi != null)
                            {
                                object v = pi.GetValue(value, null);
                                if (v != null)
                                    strValue = settings.StringFormat == null ? v.ToString() : v.ToString(settings.StringFormat);
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(settings.StringFormat))
                        {
                            strValue = value.ToString(settings.StringFormat);
                        }
                        else if (settings.TypeConverter != null && settings.TypeConverter.CanConvertTo(typeof(string)))
                        {
                            try
                            {
                                strValue = (string)settings.TypeConverter.ConvertTo(value, typeof(string));
                            }
                            catch
                            {
                                // A converter that throws falls back to the value's own ToString.
                                strValue = value.ToString();
                            }
                        }
                    }
                }
                if (settings != null)
                {
                    // With no text yet, the value's ToString is masked. For example, mask
                    // "000-0000" with "5551234" displays "555-1234"; if the text does not fit the
                    // mask, Set fails and the unmasked text is returned.
                    if (!string.IsNullOrEmpty(settings.Mask))
                    {
                        if (strValue == null)
                            strValue = value.ToString();
                        MaskedTextProvider maskProvider = new MaskedTextProvider(settings.Mask);
                        if (maskProvider.Set(strValue))
                        {
                            return maskProvider.ToDisplayString();
                        }
                    }
                }
                // When no rule produced text, the original object is returned unchanged.
                return strValue ?? value;
            }
            public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                {
                    // For a null value, reference-type targets get null and every other target
                    // gets a boxed int 0.
                    if (targetType.IsClass)
                        return null;
                    return 0;
                }

                string strValue = value as string;
                TypeConverter typeConverter = null;
                EditorSettings settings = (EditorSettings)parameter;
                if (settings != null)
                {
                    // Only a string value can match NullValueDisplayString.
                    if (strValue != null && strValue == settings.NullValueDisplayString)
                        return null;
                    typeConverter = settings.TypeConverter;
                    // The settings' PropertyType, when set, replaces the binding's target type.
                    if (settings.PropertyType != null && targetType != settings.PropertyType)
                        targetType = settings.PropertyType;
                }

                // Without a configured converter, the default TypeDescriptor converter for the
                // (possibly replaced) target type is used.
                if (typeConverter == null)
                    typeConverter = TypeDescriptor.GetConverter(targetType);
                if (typeConverter != null && typeConverter.CanConvertFrom(typeof(string)))
                {
                    try
                    {
                        return typeConverter.ConvertFrom(strValue);
                    }
                    catch
                    {
                        // Try to remove mask when it's applied and retry convert using string without the mask
                        if (settings != null && settings.Mask != null)
                        {
                            // Masked text may fail to parse, so literals and prompts are stripped
                            // and conversion is retried once. For example, "555-1234" for an int
                            // becomes "5551234" and parses. Stripping that result again gives the
                            // same string, so the recursion stops there.
                            MaskedTextProvider maskProvider = new MaskedTextProvider(settings.Mask);
                            maskProvider.Set(strValue);
                            string newStr = maskProvider.ToString(false, false);
                            if (newStr != strValue)
                                return ConvertBack(newStr, targetType, parameter, culture);
                        }
                    }
                }
                // IConvertible values get a final ChangeType attempt; if that fails too, the input
                // value is returned as is.
                if (value.GetType().GetInterface("IConvertible") != null)
                {
                    try
                    {
                        return System.Convert.ChangeType(value, targetType);
                    }
                    catch
                    {

                    }
                }
                return value;
            }
        }

        #endregion

        private List<ValidationRule> _ValidationRules;
    }
}
