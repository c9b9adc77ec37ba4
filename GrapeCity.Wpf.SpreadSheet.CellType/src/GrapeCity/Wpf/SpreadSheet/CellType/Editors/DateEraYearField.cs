/*
 * An editable era-year input field: it owns a numeric segment sized by MaxEraYearDigits, supplies
 * a YearField value holder built from DateEditor.p_ld, and saves or restores its prompt character,
 * spin increment and optional value as attributes of a single XML element.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using GrapeCity.Windows.Text;
    using System.Xml;
    using System.Globalization;

    [DesignTimeVisible(false)]
    public class DateEraYearField : DateInputField
    {
        private NumericSegment _segment;

        /// <summary>
        /// Registers this type so that WPF uses the default style keyed by DateEraYearField rather
        /// than the style inherited from the base field.
        /// </summary>
        static DateEraYearField()
        {
            DateInputField.InitializeDateFieldType();
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateEraYearField), new FrameworkPropertyMetadata(typeof(DateEraYearField)));
        }

        public DateEraYearField()
        {
            // The segment accepts 0 up to the largest number with MaxEraYearDigits digits; for example, 2
            // digits gives 0 to 99.
            this._segment = new NumericSegment(CalendarDefaults.MaxEraYearDigits, 0, (int)(Math.Pow(10.0, CalendarDefaults.MaxEraYearDigits) - 1.0));
        }

        internal override ISegment Segment
        {
            get
            {
                return this._segment;
            }
        }

        internal override CalendarHostBase CreateValueHolder()
        {
            return new YearField(DateEditor.p_ld);
        }

        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement("DateEraYearField");
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SpinIncrement", SpinIncrement.ToString(CultureInfo.InvariantCulture));
            // The Value attribute is written only when a value exists, so reading such an element
            // back leaves Value as it was.
            if (Value.HasValue)
            {
                writer.WriteAttributeString("Value", Value.Value.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        internal override void ReadFieldXml(XmlReader reader)
        {
            // Attributes are matched by name in any order, and names other than the three listed
            // are skipped.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case "PromptChar":
                            // Only the first character of the attribute text is kept as the prompt
                            // character.
                            this.PromptChar = reader.Value[0];
                            break;
                        case "SpinIncrement":
                            this.SpinIncrement = int.Parse(reader.Value);
                            break;
                        case "Value":
                            this.Value = int.Parse(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
    }
}
