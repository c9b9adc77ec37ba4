/*
 * Edits the hour part of a date value as a single numeric text segment. The value holder is an
 * HourField built on the owning date editor's holder. MidnightAs24 reaches that holder in two
 * ways: CreateValueHolder copies it into the new holder's TwelveHourMode, and later changes are
 * pushed into the existing holder through the segments executor so the text and selection update
 * together. WriteFieldXml and ReadFieldXml store and restore MidnightAs24, PromptChar,
 * SpinIncrement and, when set, Value as attributes of a DateHourField element.
 */
using System.ComponentModel;
using System.Globalization;
using GrapeCity.Spreadsheet.IO.OpenXml;
using System.Xml;
using System.Windows;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [DesignTimeVisible(false)]
    public class DateHourField : DateInputField
    {
        /// <summary>
        /// Created once in the constructor and returned unchanged by Segment for the life of the
        /// instance.
        /// </summary>
        NumericSegment m_segment;

        /// <summary>
        /// Property to set how to recognize midnight, and set to 0 o'clock or 24 o'clock.
        /// </summary>
        public static readonly DependencyProperty MidnightAs24Property =
            DependencyProperty.Register("MidnightAs24", typeof(bool), typeof(DateHourField),
            new PropertyMetadata(false, (sender, e) => OnMidnightAs24Changed(sender, e)));

        /// <summary>
        /// Runs the base type's setup first, then points DefaultStyleKey at this type so WPF looks
        /// up a style keyed to DateHourField rather than the base class style.
        /// </summary>
        static DateHourField()
        {
            DateInputField.InitializeDateFieldType();
            var type = typeof(DateHourField);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes the DateHourField class instance.
        /// </summary>
        public DateHourField()
        {
            m_segment = new NumericSegment(2, 0, 99);
        }

        /// <summary>
        /// Gets or sets whether or not midnight is determined as midnight. 0:00:00 if not true, 24:00:00 if true.
        /// </summary>
        public bool MidnightAs24
        {
            get
            {
                return (bool)GetValue(MidnightAs24Property);
            }
            set
            {
                SetValue(MidnightAs24Property, value);
            }
        }

        internal override ISegment Segment
        {
            get
            {
                return m_segment;
            }
        }
        internal HourField HourEditorModel
        {
            get
            {
                // Null both when no holder exists yet and when the holder is some other
                // CalendarHostBase type; OnMidnightAs24Changed checks for this before using it.
                return ValueHolder as HourField;
            }
        }

        internal override CalendarHostBase CreateValueHolder()
        {
            // Without a date editor there is no shared holder to wrap, so no value holder is made.
            if (DateEditor == null)
            {
                return null;
            }
            var p = new HourField(DateEditor.ValueHolder);
            // Seeds TwelveHourMode from the current MidnightAs24; changes after this point arrive
            // through OnMidnightAs24Changed.
            p.TwelveHourMode = MidnightAs24;
            return p;
        }

        static void OnMidnightAs24Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DateHourField dateTimeHField == false) return;
            // Changes made before the field is attached (no executor or no HourField holder yet)
            // are not pushed anywhere; CreateValueHolder reads the property when the holder is
            // created later.
            if (dateTimeHField.SegmentsExecutor == null) return;
            if (dateTimeHField.HourEditorModel == null) return;

            // The update runs as an operation on the segmented text, so the holder's mode change
            // and the selection reset happen inside the same executed step.
            dateTimeHField.SegmentsExecutor.Execute(new global::OperationCallback((target, context) =>
            {
                dateTimeHField.HourEditorModel.TwelveHourMode = (bool)e.NewValue;
                ((SegmentedText2)target).ResetSelection();
            }),
            false, true, false);
        }

        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement("DateHourField");
            writer.WriteAttributeString("MidnightAs24", MidnightAs24 ? "1" : "0");
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SpinIncrement", SpinIncrement.ToString(CultureInfo.InvariantCulture));
            // A null Value writes no attribute, so reading the element back leaves Value as it
            // was.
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
                    // Unknown attribute names fall through the switch and are ignored, and
                    // attribute order does not matter.
                    switch (reader.Name)
                    {

                        case "MidnightAs24":
                            MidnightAs24 = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "PromptChar":
                            // Takes only the first character, so the attribute text must be
                            // non-empty.
                            PromptChar = reader.Value[0];
                            break;
                        case "SpinIncrement":
                            // int.Parse throws FormatException on text that is not an integer; the
                            // same holds for Value below.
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
