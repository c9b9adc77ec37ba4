using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Markup;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represent a selector behavior custom condition.
    /// </summary>
    [ContentProperty("Setters")]
    public abstract class SelectorCondition : DependencyObject
    {
        /// <summary>
        /// The collection is created on first read, so the Setters property never returns null.
        /// </summary>
        SelectorSetterCollection _setters;

        /// <summary>
        /// The last generated XAML is kept so that Restyle can skip parsing again when nothing
        /// changed.
        /// </summary>
        string _setterXaml;

        Style _setterStyle;

        /// <summary>
        /// Gets the collection of Setter objects.
        /// </summary>
        /// <returns>The collection of Setter objects.</returns>
        public SelectorSetterCollection Setters
        {
            get
            {
                if (_setters == null)
                {
                    _setters = new SelectorSetterCollection();
                }
                return _setters;
            }
        }

        /// <summary>
        /// Determines whether the object is available.
        /// </summary>
        /// <param name="value">Object state.</param>
        /// <param name="style">Current style for setting.</param>
        /// <returns>If the object is available, return true; otherwise, return false.</returns>
        internal abstract bool MatchesStyle(object value, Style style);

        /// <summary>
        /// This is null until Restyle has produced a style, and again after Restyle runs with no
        /// setters.
        /// </summary>
        internal SetterBaseCollection StyleSetters
        {
            get
            {
                if (null != _setterStyle)
                {
                    return _setterStyle.Setters;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds a Style for the given type from the setters and parses it, caching both the XAML
        /// text and the resulting Style.
        /// </summary>
        internal void Restyle(Type type)
        {
            if (null != Setters && Setters.Count > 0)
            {
                var sb = new StringBuilder(1024);
                sb.Append("<Style TargetType=\"im:");
                // The target type is written with the "im" prefix, which is mapped below to the
                // type's CLR namespace and its short assembly name.
                sb.Append(type.Name);
                sb.AppendLine("\"");
                sb.AppendLine("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"");
                sb.AppendLine("xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"");
                // Only the first part of the assembly's full name, before the comma, is used. For
                // example, "Foo, Version=..." gives "Foo".
                sb.AppendLine(string.Format("xmlns:im=\"clr-namespace:{0};assembly={1}\">",
                    type.Namespace,
                    type.Assembly.FullName.Split(',')[0]));
                foreach (SelectorSetter setter in Setters)
                {
                    sb.Append("<Setter");
                    // A setter with an empty property writes a Setter element that has a Value
                    // only.
                    if (!string.IsNullOrEmpty(setter.Property))
                    {
                        sb.Append(" Property=\"");
                        sb.Append(setter.Property);
                        sb.Append("\"");
                    }
                    sb.Append(" Value=\"");
                    sb.Append(SecurityElement.Escape(Convert.ToString(setter.Value)));
                    sb.AppendLine("\"/>");
                }
                sb.AppendLine("</Style>");

                var xaml = sb.ToString();
                // When the text is identical, the earlier parsed style is kept and no new Style
                // instance is created.
                if (0 == string.CompareOrdinal(xaml, _setterXaml))
                {
                    return;
                }
                _setterXaml = xaml;
                _setterStyle = XamlReader.Parse(_setterXaml) as Style;
            }
            else
            {
                // With no setters, the style and the cached text are both cleared, so a later
                // Restyle parses again.
                _setterStyle = null;
                _setterXaml = null;
            }
        }
    }
}
