/*
 * Edits the minute part of a date value as a single numeric text segment. Its value holder is a
 * MinuteSpinField wrapped around the owning date editor's holder. PromptChar, SpinIncrement and an
 * optional Value round-trip through a DateMinuteField XML element.
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Windows;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [DesignTimeVisible(false)]
    public class DateMinuteField : DateInputField
    {
        /// <summary>
        /// Built once in the constructor; Segment returns this same instance every time.
        /// </summary>
        NumericSegment m_segment;

        static DateMinuteField()
        {
            DateInputField.InitializeDateFieldType();
            var type = typeof(DateMinuteField);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }
        
        /// <summary>
        /// Initializes the DateMinuteField class instance.
        /// </summary>
        public DateMinuteField()
        {
            m_segment = new NumericSegment(2, 0, 99);
        }

        internal override ISegment Segment
        {
            get
            {
                return m_segment;
            }
        }

        internal override CalendarHostBase CreateValueHolder()
        {
            // With no date editor there is no holder to wrap, so null is returned.
            if (DateEditor == null)
            {
                return null;
            }
            return new MinuteSpinField(DateEditor.ValueHolder);
        }

        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement("DateMinuteField");
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SpinIncrement", SpinIncrement.ToString(CultureInfo.InvariantCulture));
            // Value is written only when set, so a missing attribute on read leaves Value
            // unchanged.
            if (Value != null)
            {
                writer.WriteAttributeString("Value", Value.Value.ToString(CultureInfo.InvariantCulture));
            }

            writer.WriteEndElement();
        }

        internal override void ReadFieldXml(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {

                        case "PromptChar":
                            // Keeps only the first character, so the attribute text must be
                            // non-empty.
                            PromptChar = reader.Value[0];
                            break;
                        case "SpinIncrement":
                            // int.Parse throws FormatException on text that is not an integer, and
                            // the Value case below behaves the same way.
                            SpinIncrement = int.Parse(reader.Value);
                            break;
                        case "Value":
                            Value = int.Parse(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }
    }
}
