/*
 * Looks up localized strings from the assembly's Strings resource for the current or a given UI
 * culture, returning the key itself when the lookup throws. Two attribute types route
 * property-grid descriptions and categories through the same lookup.
 */
using System;
using System.Resources;
using System.Globalization;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class SR
    {
        static private ResourceManager _resourceString;
        static private ResourceManager ResourceString
        {
            get
            {
                // The ResourceManager is created on first use and then reused by every lookup.
                if (null == _resourceString)
                    _resourceString = new ResourceManager(
                        "GrapeCity.Wpf.SpreadSheet.CellType.Resources.Strings",
                        typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR).Assembly);

                return _resourceString;
            }
        }
        static public string GetString(string name)
        {
            return GetString((CultureInfo)null, name);
        }
        static public string GetString(string name, params object[] args)
        {
            return GetString((CultureInfo)null, name, args);
        }
        static public string GetString(CultureInfo uiCulture, string name)
        {
            // A null culture means the thread's current UI culture.
            if (null == uiCulture)
                uiCulture = CultureInfo.CurrentUICulture;

            try
            {
                return ResourceString.GetString(name, uiCulture);
            }
            catch
            {
                // Any exception, such as a missing resource file, returns the name unchanged; a
                // key absent from an existing file yields null from ResourceManager instead.
                return name;
            }
        }


        static public string GetString(CultureInfo uiCulture, string name, params object[] args)
        {
            if (null == uiCulture)
                uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                string text = ResourceString.GetString(name, uiCulture);

                // Formats only when arguments are given, so text looked up without arguments keeps
                // its braces as written; a null lookup result with arguments makes string.Format
                // throw and the name is returned.
                if (null != args && 0 < args.Length)
                    return string.Format(text, args);
                else
                    return text;
            }
            catch
            {
                return name;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRDescriptionAttribute : DescriptionAttribute
    {
        private bool _replaced;

        public SRDescriptionAttribute(string description) : base(description) { }

        public override string Description
        {
            get
            {
                // The first read swaps in the localized text, using the constructor string as the
                // key; later reads return the stored result.
                if (!_replaced)
                {
                    _replaced = true;
                    DescriptionValue = SR.GetString(CultureInfo.CurrentUICulture, base.Description);
                }
                return base.Description;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRCategoryAttribute : CategoryAttribute
    {
        public SRCategoryAttribute(string category) : base(category)
        {
        }
        protected override string GetLocalizedString(string value)
        {
            // The category string passed to the constructor serves as the resource key in the
            // current UI culture.
            return SR.GetString(value);
        }
    }
}
