using GrapeCity.Spreadsheet;
using ReportDesign;
using System;
using System.Windows;

namespace ReportDesign.Controls
{
    /// <summary>
    /// Carries the options for creating or copying a named cell style. The Include flags are plain
    /// settable booleans that start false, so every style part is excluded until a caller turns it
    /// on.
    /// </summary>
    internal class NamedStyleInfo
    {
        private StyleFormat _styleFormat;
        private string _name;
        private string _duplicatedStyle;

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Numeric number.
        /// </summary>
        public Boolean IncludeNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Alignment.
        /// </summary>
        public Boolean IncludeAlignment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Font.
        /// </summary>
        public Boolean IncludeFont { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Border.
        /// </summary>
        public Boolean IncludeBorder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Patterns.
        /// </summary>
        public Boolean IncludePatterns { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Fill.
        /// </summary>
        public Boolean IncludeFill { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the new style includes Protection.
        /// </summary>
        public Boolean IncludeProtection { get; set; }

        /// <summary>
        /// duplicatedStyle defaults to null, which marks a brand-new style rather than a copy. No
        /// argument is checked, so a null name or format is stored as given.
        /// </summary>
        public NamedStyleInfo(StyleFormat styleFormat, string name, string duplicatedStyle = null)
        {
            _styleFormat = styleFormat;
            _name = name;
            _duplicatedStyle = duplicatedStyle;
        }

        public StyleFormat StyleFormat
        {
            get => _styleFormat;
            set => _styleFormat = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Read-only because it is fixed at construction, while StyleFormat and Name stay settable.
        /// </summary>
        public string DuplicatedStyle => _duplicatedStyle;
    }
}
