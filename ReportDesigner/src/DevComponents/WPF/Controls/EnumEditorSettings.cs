/*
 * Editor settings for enum and nullable enum properties. They convert a value to display text and
 * back using an optional DisplayNames list, a DescriptionAttribute on the member, or else the
 * member name. For [Flags] enums the text joins the names of all matching members with
 * SeparatorToken; parsing splits on the same token and ORs the parts. The constructor installs the
 * enum converter, which gets these settings as its binding parameter. On any failure it hands off
 * to the base EditorSettings converter. AutoCompleteList is recomputed from the enum on every read
 * and cannot be assigned.
 */
namespace DevComponents.WPF.Controls
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
    using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Windows;

    public class EnumEditorSettings : EditorSettings
    {
        private IList _DisplayNames;

        public EnumEditorSettings()
        {
            this.SeparatorToken = ", ";
            // Each instance gets its own enum converter in place of the default one set by the
            // base constructor.
            this.ToStringValueConverter = new EnumEditorDescriptorValaueConverter();
        }

        public EnumEditorSettings(params string[] displayNames) : this()
        {
            this._DisplayNames = displayNames;
        }

        /// <summary>
        /// Chains through the display-names constructor to the parameterless one, so the separator
        /// and converter are always set.
        /// </summary>
        public EnumEditorSettings(EditorType type, params string[] displayNames)
            : this(displayNames)
        {
            this.Type = type;
        }

        public override Style GetEditorStyle(FrameworkElement element)
        {
            // An explicit style or resource key wins; otherwise the default enum editor style is
            // looked up from the element.
            return (base.GetEditorStyle(element) ?? (element.TryFindResource(EditingContentControl.DefaultEnumEditorStyleKey)) as Style);
        }

        public override IList AutoCompleteList
        {
            get { return GetAutoCompleteList(); }
            // Assigning always throws, because the list is derived from the enum.
            set { throw new NotSupportedException("AutoComplete list is created automatically from enum display names."); }
        }
        /// <summary>
        /// Left unset, this is DropDown, the enum's zero value.
        /// </summary>
        public EditorType Type { get; set; }

        /// <summary>
        /// Looks for FlagsAttribute on the type GetEnumType returns; a null result gives false.
        /// </summary>
        public bool IsFlags
        {
            get
            {
                Type enumType = GetEnumType(this.PropertyType);
                return enumType != null && enumType.GetCustomAttributes(typeof(FlagsAttribute), true).Count() > 0;
            }
        }

        public IList DisplayNames
        {
            get
            {
                if (_DisplayNames == null)
                    _DisplayNames = new List<String>();
                return _DisplayNames;
            }
            set { _DisplayNames = value; }
        }
        public string SeparatorToken { get; set; }

        private IList GetAutoCompleteList()
        {
            Type enumType = GetEnumType(this.PropertyType);
            if (enumType == null)
                return this.DisplayNames;
            Array values = enumType.GetEnumValues();
            List<string> displayNames = new List<string>(values.Length);

            foreach (var v in values)
            {
                // The cast unboxes each enum value to int, which needs an enum whose underlying
                // type is int.
                displayNames.Add(GetEnumName(enumType, (int)v, this.DisplayNames, values));
            }
            return displayNames;
        }

        /// <summary>
        /// A nullable type is unwrapped and becomes null when its underlying type is not an enum; a
        /// non-nullable type is returned unchanged, enum or not.
        /// </summary>
        private static Type GetEnumType(Type propertyType)
        {
            Type enumType = propertyType;
            if (propertyType != null && propertyType.IsNullable())
            {
                enumType = Nullable.GetUnderlyingType(propertyType);
                if (!enumType.IsEnum)
                    enumType = null;
            }
            return enumType;
        }
        private static string GetEnumName(Type enumType, int value, IList displayNames, Array enumValues)
        {
            // A DisplayNames entry is returned only when the value's index lies inside the list;
            // otherwise the name comes from the enum itself.
            if (displayNames != null)
            {
                int index = enumValues.IndexOf(value);
                if (index >= 0 && index < displayNames.Count)
                    return (string)displayNames[index];
            }

            string displayName = enumType.GetEnumName(value);
            // A DescriptionAttribute on the member replaces its name. A value that is not a
            // defined member makes GetEnumName return null, and GetField then throws; the
            // converter methods catch this.
            var att = enumType.GetField(displayName).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return att == null ? displayName : att.Description;
        }
        #region Nested Classes
        private class EnumEditorDescriptorValaueConverter : PropertyToStringValueConverter
        {
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Without EnumEditorSettings carrying a PropertyType, the base EditorSettings
                // conversion is used.
                EnumEditorSettings settings = parameter as EnumEditorSettings;
                if (settings != null && settings.PropertyType != null)
                {
                    if (value == null)
                    {
                        if (settings.PropertyType.IsNullable())
                            return settings.NullValueDisplayString;
                    }
                    Type enumType = GetEnumType(settings.PropertyType);
                    if (enumType != null)
                    {
                        try
                        {
                            string result = BuildDisplayName(settings.DisplayNames, value, enumType, settings.SeparatorToken);
                            // A null result for a non-null value, or an exception, falls through
                            // to the base converter.
                            if (result != null || value == null)
                                return result;
                        }
                        catch { }
                    }
                }
                return base.Convert(value, targetType, parameter, culture);
            }

            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                EnumEditorSettings settings = parameter as EnumEditorSettings;
                if (settings != null)
                {
                    string strValue = value as string;
                    if (strValue != null && settings.PropertyType != null)
                    {
                        // NullValueDisplayString maps back to null only for nullable properties;
                        // unknown names throw inside GetEnumValue and are caught so the base
                        // converter can try.
                        if (strValue == settings.NullValueDisplayString && settings.PropertyType.IsNullable())
                            return null;
                        try
                        {
                            return GetEnumValue(strValue, GetEnumType(settings.PropertyType), settings.DisplayNames, settings.SeparatorToken);
                        }
                        catch { }
                    }
                }
                return base.ConvertBack(value, targetType, parameter, culture);
            }
            private static string BuildDisplayName(IList displayNames, object value, Type type, string separatorToken)
            {
                if (value == null)
                    return string.Empty;

                // ChangeType to int works on a boxed enum because enums implement IConvertible.
                int intValue = (int)System.Convert.ChangeType(value, typeof(int));
                Array values = Enum.GetValues(type);
                if (type.GetCustomAttributes(typeof(FlagsAttribute), false).Length == 0)
                {
                    return GetEnumName(type, intValue, displayNames, values);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (int ev in values)
                    {
                        // Every value satisfies a test against 0, so a zero member is listed only
                        // when the whole value is zero. With None=0, A=1, B=2, C=4, the value 5
                        // gives "A, C" and 0 gives "None". A combined member such as AB=3 is also
                        // listed when both of its bits are set.
                        if (ev != 0 || intValue == 0)
                        {
                            if ((intValue & ev) == ev)
                            {
                                if (sb.Length > 0)
                                    sb.Append(separatorToken);
                                sb.Append(GetEnumName(type, ev, displayNames, values));
                            }
                        }
                    }
                    return sb.ToString();
                }
            }
            private static object GetEnumValue(string displayName, Type type, IList displayNames, string separatorToken)
            {
                Array values = Enum.GetValues(type);
                int? rValue;
                if (type.GetCustomAttributes(typeof(FlagsAttribute), false).Length == 0)
                {
                    rValue = GetEnumIntValueNoFlags(displayName, type, displayNames, values);
                }
                else
                {
                    rValue = 0;
                    // The text is split on the exact separator, so "A, C" yields "A" and "C",
                    // which OR to 1 | 4 = 5.
                    string[] names = displayName.Split(new string[] { separatorToken }, StringSplitOptions.None);
                    foreach (string name in names)
                    {
                        int? val = GetEnumIntValueNoFlags(name, type, displayNames, values);
                        if (val != null)
                            rValue = rValue | val;
                        else
                        {
                            rValue = null;
                            break;
                        }
                    }
                }
                // A null or negative result fails the comparison, so the original text is returned
                // instead of an enum value.
                return type != null && rValue >= 0 ? Enum.ToObject(type, rValue) : (object)displayName;
            }
            private static int? GetEnumIntValueNoFlags(string displayName, Type type, IList displayNames, Array enumValues)
            {
                // An exact DisplayNames entry maps to the enum value at the same index; otherwise
                // each value's computed name is compared. A name matching neither throws
                // ArgumentException.
                if (displayNames.Contains(displayName))
                    return (int)enumValues.GetValue(displayNames.IndexOf(displayName));

                foreach (int ev in enumValues)
                {
                    if (GetEnumName(type, ev, displayNames, enumValues) == displayName)
                        return ev;
                }
                throw new ArgumentException(displayName + " is not a valid value for " + type.Name);
            }
        }
        #endregion
        #region EditorType Enum

        /// <summary>
        /// Separate from EnumEditorDescriptor.EditorType, although it has the same members.
        /// </summary>
        public enum EditorType
        {
            DropDown,
            InLine
        }
        #endregion
	}
}
