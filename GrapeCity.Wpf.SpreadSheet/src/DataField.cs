/*
 * Base for the ways a spreadsheet column reads and writes a value on a data item. It carries an
 * attach flag that freezes configuration and a ValidationError slot for the failure of the last
 * write. Subclasses implement the four Can/Get/Set members and call CheckAttached in their
 * setters. DataFieldConverter turns a plain string in XAML into a PropertyDataField naming that
 * property, and turns a PropertyDataField back into its Property string.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace GrapeCity.Wpf.SpreadSheet
{
    [TypeConverter(typeof(DataFieldConverter))]
    public abstract class DataField
    {
        internal bool IsAttached { get; private set; }
        internal void Attach()
        {
            IsAttached = true;
        }
        internal void Detach()
        {
            IsAttached = false;
        }
        /// <summary>
        /// Guards configuration setters: once Attach has run, any change throws
        /// InvalidOperationException until Detach.
        /// </summary>
        internal void CheckAttached()
        {
            if (IsAttached)
            {
                throw new InvalidOperationException("not supported!");
            }
        }
        internal abstract bool CanGetValue(object dataItem);
        internal abstract object GetValue(object dataItem);
        internal abstract bool CanSetValue(object dataItem);
        internal abstract void SetValue(object dataItem, object value);

        /// <summary>
        /// Subclasses clear this before each write and set it when the write fails.
        /// </summary>
        internal SpreadValidationError ValidationError { get; set; }
    }

    public class DataFieldConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        /// <summary>
        /// Only a PropertyDataField converts to its Property string; every other value goes to the
        /// base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var pathDataField = value as PropertyDataField;
            if (pathDataField != null && destinationType == typeof(string))
            {
                return pathDataField.Property;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as string;
            if (str != null)
            {
                return new PropertyDataField() { Property = str };
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
