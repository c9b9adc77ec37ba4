/*
 * Implements a non-interactive display field that shows the host editor's decimal value as text in
 * the selected DecimalGeneralFormat, using the current thread's culture. Changing Pattern re-runs
 * OnEditorAttached, so the text is rebuilt from the current value. Pattern is saved to XML as its
 * integer enum value and parsed back the same way.
 */
using System.Windows;
using System;
using GrapeCity.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [System.ComponentModel.DesignTimeVisible(false)]
    /// <summary>
    /// Represents the field in <see cref="MaskEditor"/> that displays numbers based on <see cref="DecimalGeneralFormat"/>.
    /// </summary>
    public class NumberDecimalGeneralFormatDisplayField : NumberDisplayField
    {
        /// <summary>
        /// Identifies the <see cref="Pattern"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PatternProperty;

        /// <summary>
        /// Rebuilds the displayed text whenever the pattern changes.
        /// </summary>
        private static void OnPatternChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var source = sender as NumberDecimalGeneralFormatDisplayField;
            if (source != null)
            {
                source.OnEditorAttached();
            }
        }

        /// <summary>
        /// Validation callback that accepts only defined DecimalGeneralFormat members.
        /// </summary>
        private static bool IsValidDecimalGeneralFormat(object value)
        {
            return ControlBase.IsValidEnumMember(typeof(DecimalGeneralFormat), value);
        }

        static NumberDecimalGeneralFormatDisplayField()
        {
            // Pattern defaults to DecimalGeneralFormat.DBNum1_G.
            PatternProperty = DependencyProperty.Register("Pattern", typeof(DecimalGeneralFormat), typeof(NumberDecimalGeneralFormatDisplayField),
                new PropertyMetadata(DecimalGeneralFormat.DBNum1_G, OnPatternChanged), IsValidDecimalGeneralFormat);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberDecimalGeneralFormatDisplayField"/> class.
        /// </summary>
        public NumberDecimalGeneralFormatDisplayField() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberDecimalGeneralFormatDisplayField"/> class with the specified pattern.
        /// </summary>
        public NumberDecimalGeneralFormatDisplayField(DecimalGeneralFormat pattern) : base() { Pattern = pattern; }

        /// <summary>
        /// Gets or sets the number format pattern. This is a dependency property.
        /// </summary>
        public DecimalGeneralFormat Pattern
        {
            get { return (DecimalGeneralFormat)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        internal override bool IsInteractive
        {
            // The field displays only and does not take input.
            get { return false; }
        }

        internal override void OnEditorAttached()
        {
            // Without a host editor, or when the editor's value is null, the text is set to empty.
            decimal? value = HostEditor != null ? HostEditor.Value : default(Nullable<decimal>);
            if (value != null)
            {
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Formats with the current thread's culture and that culture's decimal separator,
                // so the output follows the user's locale.
                TextContent = DecimalFormatter.Format(value.Value, Pattern, culture, culture.NumberFormat.NumberDecimalSeparator);
            }
            else
            {
                TextContent = string.Empty;
            }
        }

        internal override void WriteXmlContent(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("NumberDecimalGeneralFormatDisplayField");
            // Pattern is always written, as its integer value in invariant culture.
            writer.WriteAttributeString("Pattern", ((int)this.Pattern).ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        internal override void ReadXmlContent(System.Xml.XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    if (name == "Pattern")
                    {
                        // The integer is cast back to the enum, so the Pattern validation callback
                        // rejects undefined numbers.
                        this.Pattern = (DecimalGeneralFormat)int.Parse(reader.Value);
                        continue;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }
    }
}
