/*
 * Builds the EditorSettings for a property or property type. An EditorSettings attribute on the
 * property, including inherited ones, is used as is. Otherwise settings are created from the type:
 * Boolean or Enum settings for bool, enum and their nullable forms, plain settings for everything
 * else. PropertyType is recorded so the converters can use it. Each type-based call returns a new
 * instance.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Creates editor settings for properties and property types.
    /// </summary>
    internal static class EditorSettingsFactory
    {
        #region Methods
        public static EditorSettings GetSettings(PropertyInfo property)
        {
            if (property == null)
                return null;
            // The first EditorSettings attribute found, with inheritance searched, is returned
            // itself, so changes to it affect every later lookup of that property.
            EditorSettings settings = property.GetCustomAttributes(typeof(EditorSettings), true).FirstOrDefault() as EditorSettings;
            if (settings == null)
                return GetSettings(property.PropertyType);
            return settings;
        }

        public static EditorSettings GetSettings(Type propertyType)
        {
            // A null type yields settings with no PropertyType, so the converters fall back to the
            // value's runtime type or the binding's target type.
            if (propertyType == null)
                return new EditorSettings();

            var isNullableType = propertyType.IsNullable();

            if (propertyType == typeof(bool) || isNullableType && Nullable.GetUnderlyingType(propertyType) == typeof(bool))
                return new BooleanEditorSettings() { PropertyType = propertyType };

            if (propertyType.IsEnum || isNullableType && Nullable.GetUnderlyingType(propertyType).IsEnum)
                return new EnumEditorSettings() { PropertyType = propertyType };

            return new EditorSettings() { PropertyType = propertyType };
        }

        private static bool ConsiderAsPrimitive(Type type)
        {
            if (type == null)
                return false;
            return type.IsPrimitive || type.Equals(typeof(String)) || type.Equals(typeof(Decimal));
        }
        #endregion
    }
}
