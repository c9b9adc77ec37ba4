/*
 * Shows the minute of the editor's current date value as read-only text. The minute appears as a
 * plain number or zero-padded to MaxDigits, and a row of PromptChar is shown when there is no
 * value. OnEditorAttached rebuilds TextContent from the Value getter. WriteXmlContent and
 * ReadXmlContent persist ShowLeadingZero and PromptChar as attributes of a DateMinuteDisplayField
 * element.
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Windows;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [DesignTimeVisible(false)]
    public class DateMinuteDisplayField : DateInputDisplayField
    {
        /// <summary>
        /// Set the property of whether or not 0 is filled in the minute.
        /// </summary>
        public static readonly DependencyProperty ShowLeadingZeroProperty =
            DependencyProperty.Register("ShowLeadingZero", typeof(bool), typeof(DateMinuteDisplayField),
            new PropertyMetadata(false, OnDisplayFormatChanged));

        /// <summary>
        /// Points DefaultStyleKey at this type so WPF applies a style keyed to
        /// DateMinuteDisplayField instead of the base class style.
        /// </summary>
        static DateMinuteDisplayField()
        {
            DateInputDisplayField.DoNothing();
            var type = typeof(DateMinuteDisplayField);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes the DateMinuteDisplayField class instance.
        /// </summary>
        public DateMinuteDisplayField()
        {
        }
        /// <summary>
        /// Initializes the DateMinuteDisplayField class instance.
        /// </summary>
        /// <param name="showLeadingZero">Indecates whether fill the left space with zero or not.</param>
        public DateMinuteDisplayField(bool showLeadingZero)
        {
            ShowLeadingZero = showLeadingZero;
        }

        /// <summary>
        /// Gets or sets whether or not to display the lead number as 0.
        /// </summary>
        public bool ShowLeadingZero
        {
            get
            {
                return (bool)GetValue(ShowLeadingZeroProperty);
            }
            set
            {
                SetValue(ShowLeadingZeroProperty, value);
            }
        }

        int? Value
        {
            get
            {
                // Yields null when there is no model, when the model holds no date, or when the
                // date editor reports an empty value, so an empty editor shows the prompt instead
                // of an old minute.
                if (EditorModel == null)
                {
                    return null;
                }
                if (EditorModel.Value != null && DateEditor != null && !DateEditor.ValueIsEmpty)
                {
                    return EditorModel.Value.Value.Minute;
                }
                return null;
            }
        }


        internal override void OnEditorAttached()
        {
            if (Value != null)
            {
                // With ShowLeadingZero the format is "D" plus MaxDigits: minute 5 with MaxDigits 2
                // becomes "05". Without it, the empty format string gives "5".
                TextContent = Value.Value.ToString(ShowLeadingZero ? "D" + MaxDigits : string.Empty);
            }
            else
            {
                // The prompt width follows the same rule: MaxDigits characters when padding and
                // MinDigits otherwise, so the placeholder is as wide as a value would be.
                TextContent = new string(PromptChar, ShowLeadingZero ? MaxDigits : MinDigits);
            }
        }

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateMinuteDisplayField");
            // ShowLeadingZero is written as "1" or "0", and ReadXmlContent reads it back with
            // OpenXmlHelper.ReadAttributeAsBoolean.
            writer.WriteAttributeString("ShowLeadingZero", ShowLeadingZero ? "1" : "0");
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        internal override void ReadXmlContent(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Unrecognized attributes are skipped; PromptChar keeps only the first
                    // character, so its attribute must be non-empty.
                    switch (reader.Name)
                    {
                        case "ShowLeadingZero":
                            ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "PromptChar":
                            PromptChar = reader.Value[0];
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }
    }
}
