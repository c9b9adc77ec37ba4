using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Windows;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Display-only hour part: it shows the hour of the editor's date as text and cannot be edited.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateHourDisplayField : DateInputDisplayField
    {
        /// <summary>
        /// Set the property of whether or not 0 is filled in the hour.
        /// </summary>
        public static readonly DependencyProperty ShowLeadingZeroProperty =
            DependencyProperty.Register("ShowLeadingZero", typeof(bool), typeof(DateHourDisplayField),
            new PropertyMetadata(false, OnDisplayFormatChanged));

        /// <summary>
        /// Property to set how to recognize midnight, and set to 0 o'clock or 24 o'clock.
        /// </summary>
        public static readonly DependencyProperty MidnightAs24Property =
            DependencyProperty.Register("MidnightAs24", typeof(bool), typeof(DateHourDisplayField),
            new PropertyMetadata(false, (sender, e) => OnMidnightAs24Changed(sender, e)));

        /// <summary>
        /// The base call runs before the style key override, so the base type's static setup has
        /// finished first. Each subclass overrides the default style key so it gets its own theme
        /// style, not the base one.
        /// </summary>
        static DateHourDisplayField()
        {
            DateInputDisplayField.DoNothing();
            var type = typeof(DateHourDisplayField);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes the DateHourDisplayField class instance.
        /// </summary>
        public DateHourDisplayField()
        {
        }

        /// <summary>
        /// Initializes the DateHourDisplayField class instance.
        /// </summary>
        /// <param name="showLeadingZero">Indecates whether fill the left space with zero or not.</param>
        public DateHourDisplayField(bool showLeadingZero)
        {
            ShowLeadingZero = showLeadingZero;
        }

        /// <summary>
        /// Initializes the DateHourDisplayField class instance.
        /// </summary>
        /// <param name="showLeadingZero">Indecates whether fill the left space with zero or not.</param>
        /// <param name="midnightAs24">Indecates whether midnight as 24 o'clock or not.</param>
        public DateHourDisplayField(bool showLeadingZero, bool midnightAs24)
        {
            ShowLeadingZero = showLeadingZero;
            MidnightAs24 = midnightAs24;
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

        /// <summary>
        /// Returns null when no editor model is attached, when it holds no date, or when the date
        /// editor reports an empty value. Otherwise it returns 0-23, or 24 in place of 0 when
        /// MidnightAs24 is set.
        /// </summary>
        int? Value
        {
            get
            {
                if (EditorModel == null)
                {
                    return null;
                }
                if (EditorModel.Value != null && DateEditor != null && !DateEditor.ValueIsEmpty)
                {
                    var h = EditorModel.Value.Value.Hour;
                    // Only hour 0 maps to 24. For example, 00:30 shows as 24 while 12:00 stays 12.
                    if (h == 0 && MidnightAs24)
                    {
                        return 24;
                    }
                    return h;
                }
                return null;
            }
        }

        /// <summary>
        /// Changing MidnightAs24 changes the number shown, not just its format, so the text is
        /// rebuilt at once.
        /// </summary>
        static void OnMidnightAs24Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DateHourDisplayField displayField)
            {
                displayField.OnEditorAttached();
            }
        }

        /// <summary>
        /// Rebuilds TextContent from the current value. With ShowLeadingZero and MaxDigits 2, hour
        /// 7 gives "07"; without it, "7".
        /// </summary>
        internal override void OnEditorAttached()
        {
            if (Value != null)
            {
                TextContent = Value.Value.ToString(ShowLeadingZero ? "D" + MaxDigits : string.Empty);
            }
            else
            {
                // An empty value shows prompt characters, as many as the widest form (MaxDigits)
                // when padding, otherwise the narrowest (MinDigits). With prompt '_' and MaxDigits
                // 2 this gives "__".
                TextContent = new string(PromptChar, ShowLeadingZero ? MaxDigits : MinDigits);
            }
        }

        /// <summary>
        /// Booleans are written as "1"/"0", and PromptChar uses the invariant culture, so
        /// ReadXmlContent can read the same file back on any locale.
        /// </summary>
        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateHourDisplayField");
            writer.WriteAttributeString("ShowLeadingZero", ShowLeadingZero ? "1" : "0");
            writer.WriteAttributeString("MidnightAs24", MidnightAs24 ? "1" : "0");
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads attributes in any order and ignores unknown names. Missing attributes keep their
        /// current values.
        /// </summary>
        internal override void ReadXmlContent(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case "ShowLeadingZero":
                            ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "MidnightAs24":
                            MidnightAs24 = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "PromptChar":
                            // Only the first character is used. An empty attribute value throws
                            // IndexOutOfRangeException.
                            PromptChar = reader.Value[0];
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }
    }
}
