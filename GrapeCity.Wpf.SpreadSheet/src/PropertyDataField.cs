/*
 * Reads and writes one named property of a data item, with an optional IValueConverter applied in
 * both directions. The property is looked up by public instance reflection first, and through
 * TypeDescriptor when reflection finds nothing. The Can/Get/Set members that name a property
 * re-resolve it against the item at hand through EnsurePropertyInfo, so items of different types
 * can share one field. An empty Property means the item itself: GetValue returns it and writes are
 * refused. SetValue converts the incoming value to the property's type and records a failure in
 * ValidationError.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using GrapeCity.Wpf.SpreadSheet.Xaml;

namespace GrapeCity.Wpf.SpreadSheet
{
    public class PropertyDataField : DataField
    {
        private PropertyInfo _propertyInfo;
        
        string _property;
        IValueConverter _converter;
        object _converterParameter;
        CultureInfo _culture;
        private PropertyDescriptor _propertyDescriptor;

        public object ConverterParameter
        {
            get
            {
                return _converterParameter;
            }
            set
            {
                // As with Converter, ConverterCulture and Property, the setter throws once the
                // field is attached.
                CheckAttached();
                _converterParameter = value;
            }
        }
        public IValueConverter Converter
        {
            get
            {
                return _converter;
            }
            set
            {
                CheckAttached();
                _converter = value;
            }
        }
        public CultureInfo ConverterCulture
        {
            get
            {
                return _culture;
            }
            set
            {
                CheckAttached();
                _culture = value;
            }
        }

        public string Property
        {
            get
            {
                return _property;
            }
            set
            {
                CheckAttached();
                if (value != _property)
                {
                    _property = value;
                }
            }
        }
        internal override bool CanGetValue(object dataItem)
        {
            EnsurePropertyInfo(dataItem);
            
            // An empty Property stands for the whole item, which is always readable.
            if (string.IsNullOrEmpty(Property))
            {
                return true;
            }

            if (_propertyInfo != null)
            {
                return _propertyInfo.CanRead;
            }

            // A property found only by descriptor, or not found at all, still counts as readable;
            // GetValue then yields null, or whatever the converter makes of null.
            if (_propertyDescriptor != null)
            {
                return true;
            }

            return true;
        }

        internal override object GetValue(object dataItem)
        {
            if (dataItem == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(Property))
            {
                return dataItem;
            }

            EnsurePropertyInfo(dataItem);

            object value = null;
            // Exceptions from the property getter are swallowed, so the value stays null and the
            // converter still runs on it.
            try
            {
                if (_propertyInfo != null)
                {
                    value = _propertyInfo.GetValue(dataItem, null);
                }
                else if (_propertyDescriptor != null)
                {
                    value = _propertyDescriptor.GetValue(dataItem);
                }
            }
            catch { }

            if (Converter != null)
            {
                // The converter is asked for typeof(object), and ConverterCulture falls back to
                // the current culture.
                value = Converter.Convert(value, typeof(object), ConverterParameter, ConverterCulture ?? CultureInfo.CurrentCulture);
            }

            return value;
        }

        internal override bool CanSetValue(object dataItem)
        {
            // The whole item cannot be replaced, so an empty Property is never writable.
            if (string.IsNullOrEmpty(Property))
            {
                return false;
            }
            EnsurePropertyInfo(dataItem);
            if (_propertyInfo != null)
            {
                // The type argument is null here; only the PropertyInfo is used for the read-only
                // check.
                var dataItemPropertyInfo = new DataItemPropertyInfo(Property, null, _propertyInfo);
                return !TypeHelper.IsReadOnly(dataItemPropertyInfo);
            }
            if (_propertyDescriptor != null)
            {
                var dataItemPropertyInfo = new DataItemPropertyInfo(Property, null, _propertyDescriptor);
                return !TypeHelper.IsReadOnly(dataItemPropertyInfo);
            }

            // An unresolved property counts as writable; SetValueCore then writes nothing.
            return true;
        }

        internal override void SetValue(object dataItem, object value)
        {
            if (dataItem == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(Property))
            {
                return;
            }

            EnsurePropertyInfo(dataItem);
            
            ValidationError = null;
            try
            {
                var v = value;
                
                var type = GetPropertyType();
                var culture = ConverterCulture ?? CultureInfo.CurrentCulture;
                if (Converter != null)
                {
                    // A converter replaces all built-in conversion and receives the property type
                    // as its target.
                    v = Converter.ConvertBack(value, type, ConverterParameter, culture);
                }
                else if (v != null && v.GetType() != type)
                {
                    bool fSet = false;
                    // A value of the underlying type of a Nullable property needs no conversion;
                    // for example, an int goes straight into an int? property.
                    if (TypeHelper.IsNullableType(type))
                    {
                        var nonNullableType = TypeHelper.GetNonNullableType(type);
                        if (nonNullableType == v.GetType())
                        {
                            fSet = true;
                        }
                    }
                    
                    if (!fSet)
                    {
                        // Enum names are parsed case-insensitively; for example, "bottom" matches
                        // a member named Bottom.
                        if (type.IsEnum && v is string)
                        {
                            v = Enum.Parse(type, v as string, true);
                        }
                        else if (v is IConvertible)
                        {
                            // Nullable targets are unwrapped first; for example, a double 2.0
                            // written to an int? property becomes the int 2. Note that this
                            // conversion uses the current culture, not ConverterCulture.
                            if (TypeHelper.IsNullableType(type))
                            {
                                type = TypeHelper.GetNonNullableType(type);
                            }
                            v = Convert.ChangeType(v, type, CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            // Non-convertible values of the wrong type fail here, and the failure
                            // is recorded by the catch below.
                            throw new InvalidCastException();
                        }
                    }
                }
                SetValueCore(dataItem, v);
            }
            catch (TargetInvocationException exception)
            {
                // Reflection wraps setter exceptions, so the inner exception is unwrapped to
                // report the setter's own message.
                ValidationError = new SpreadValidationError(exception.InnerException.Message, exception.InnerException, -1, -1);
            }
            catch (Exception exception)
            {
                ValidationError = new SpreadValidationError(exception.Message, exception, -1, -1);
            }
        }

        /// <summary>
        /// Lookup runs on every call. The descriptor is consulted only when reflection finds no
        /// public instance property, which covers items whose properties come from TypeDescriptor,
        /// such as DataRowView columns.
        /// </summary>
        private void EnsurePropertyInfo(object dataItem)
        {
            if (dataItem != null && !string.IsNullOrEmpty(Property))
            {
                _propertyInfo = dataItem.GetType().GetProperty(Property, BindingFlags.Instance | BindingFlags.Public);
                if (_propertyInfo == null)
                {
                    _propertyDescriptor = TypeDescriptor.GetProperties(dataItem)[Property];
                }
            }
        }

        /// <summary>
        /// Returns null when the property is unresolved.
        /// </summary>
        private Type GetPropertyType()
        {
            if (_propertyInfo != null)
            {
                return _propertyInfo.PropertyType;
            }
            if (_propertyDescriptor != null)
            {
                return _propertyDescriptor.PropertyType;
            }

            return null;
        }

        /// <summary>
        /// The PropertyInfo wins when both lookups are set; with neither, nothing is written.
        /// </summary>
        private void SetValueCore(object dataItem, object value)
        {
            if (_propertyInfo != null)
            {
                _propertyInfo.SetValue(dataItem, value, null);
            }
            else if (_propertyDescriptor != null)
            {
                _propertyDescriptor.SetValue(dataItem, value);
            }
        }
    }
}
