namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    using System.ComponentModel;
    using System.Windows;
    using System.Xml;
    using GrapeCity.Spreadsheet.IO.OpenXml;
    using System.Globalization;

    /// <summary>
    /// Provides a display field that represents the Japanese Imperial Era year in a date/time editor.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateEraYearDisplayField : DateInputDisplayField
    {
        /// <summary> 
        /// Identifies the <see cref="ShowLeadingZero"/> dependency property.
        /// </summary>
        /// <value>The identifier for the <see cref="ShowLeadingZero"/> dependency property.
        /// </value>
        public static readonly DependencyProperty ShowLeadingZeroProperty = DependencyProperty.Register("ShowLeadingZero", typeof(bool), typeof(DateEraYearDisplayField), new PropertyMetadata(false, OnDisplayFormatChanged));

        /// <summary> 
        /// Identifies the <see cref="ShowTraditionalFirstYear"/> dependency property.
        /// </summary>
        /// <value>The identifier for the <see cref="ShowTraditionalFirstYear"/> dependency property.
        /// </value>
        public static readonly DependencyProperty ShowTraditionalFirstYearProperty = DependencyProperty.Register("ShowTraditionalFirstYear", typeof(bool), typeof(DateEraYearDisplayField), new PropertyMetadata(false, ShowTraditionalFirstYearPropertyValueChanged));

        /// <summary>
        /// Shown in place of the number 1 when ShowTraditionalFirstYear is set and the value falls
        /// in an era's first year.
        /// </summary>
        private const string FirstYearText = "元";

        static DateEraYearDisplayField()
        {
            // Calls into the base class before the style key override, which makes sure the base
            // type's static setup has run.
            DateInputDisplayField.DoNothing();
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateEraYearDisplayField), new FrameworkPropertyMetadata(typeof(DateEraYearDisplayField)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateEraYearDisplayField"/> class.
        /// </summary>
        public DateEraYearDisplayField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateEraYearDisplayField"/> class.
        /// </summary>
        /// <param name="showLeadingZero">A value that indicates whether leading zeros are shown if year is less than 10. true if leading zeros are shown; otherwise, false.</param>
        public DateEraYearDisplayField(bool showLeadingZero)
        {
            this.ShowLeadingZero = showLeadingZero;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateEraYearDisplayField"/> class.
        /// </summary>
        /// <param name="showLeadingZero">A value that indicates whether leading zeros are shown if year is less than 10. true if leading zeros are shown; otherwise, false.</param>
        /// <param name="showTraditionalFirstYear">A value that indicates whether a traditional format is shown for first year. true if traditional format is shown for first year; otherwise, false.</param>
        public DateEraYearDisplayField(bool showLeadingZero, bool showTraditionalFirstYear)
        {
            this.ShowLeadingZero = showLeadingZero;
            this.ShowTraditionalFirstYear = showTraditionalFirstYear;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether a traditional format is shown for first year.                  
        /// </summary>
        /// <returns>
        /// true if traditional format is shown for first year; otherwise, false. The default is false.
        /// </returns>
        public bool ShowTraditionalFirstYear
        {
            get { return (bool)this.GetValue(ShowTraditionalFirstYearProperty); }
            set { this.SetValue(ShowTraditionalFirstYearProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether leading zeros are shown if year is less than 10. By default, this property is false, which means no leading zeros are shown.
        /// </summary>
        /// <returns>
        /// true if leading zeros are shown; otherwise, false. The default is false.
        /// </returns>
        public bool ShowLeadingZero
        {
            get { return (bool)this.GetValue(ShowLeadingZeroProperty); }
            set { this.SetValue(ShowLeadingZeroProperty, value); }
        }

        /// <summary>
        /// True only when a model and a value exist, the display controller is a
        /// DateDisplayController with IsTextStateActive false, and the year is 1. A result of -1 from GetYear is
        /// treated as no year, so this returns false.
        /// </summary>
        private bool IsFirstYear
        {
            get
            {
                if (this.EditorModel is not null)
                {
                    if (this.EditorModel.Value is not null)
                    {
                        if (DateEditor.DisplayController is DateDisplayController controller)
                        {
                            if (!controller.IsTextStateActive)
                            {
                                int result; if ((result = CalendarDefaults.EraCalendar.GetYear(this.EditorModel.Value.Value)) != -1)
                                    return result == 1;
                            }
                        }
                    }
                }
                return false;
            }
        }

        internal override int MaxDigits => CalendarDefaults.MaxEraYearDigits;

        /// <summary>
        /// Null when there is no model or value, or when GetYear returns -1, so callers can fall
        /// back to prompt characters.
        /// </summary>
        private int? Value
        {
            get
            {
                if (this.EditorModel is not null)
                {
                    if (this.EditorModel.Value is not null)
                    {
                        // The -1 result is excluded by the pattern, so it never reaches the text
                        // as a year.
                        if (CalendarDefaults.EraCalendar.GetYear(this.EditorModel.Value.Value) is var result and not -1)
                            return result;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Only instances of this class are refreshed; any other sender is ignored.
        /// </summary>
        private static void ShowTraditionalFirstYearPropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DateEraYearDisplayField)
            {
                (obj as DateEraYearDisplayField).OnEditorAttached();
            }
        }

        /// <summary>
        /// Rebuilds TextContent from the current settings and value. Both dependency properties
        /// call this when they change, so the text stays in step with them.
        /// </summary>
        internal override void OnEditorAttached()
        {
            // The traditional first-year text wins over the numeric form only when both conditions
            // hold, so a first year with ShowTraditionalFirstYear off still shows its number.
            if (IsFirstYear && ShowTraditionalFirstYear)
            {
                this.TextContent = FirstYearText;
            }
            else if (Value is not null)
            {
                // With ShowLeadingZero the year is padded to MaxDigits with the "D" format, so if
                // MaxDigits were 2, year 5 shows as "05"; an empty format gives plain "5".
                this.TextContent = Value.Value.ToString(ShowLeadingZero ? "D" + MaxDigits.ToString() : string.Empty);
            }
            else
            {
                // With no year to show, the field is filled with prompt characters: MaxDigits of
                // them when padding is on, otherwise MinDigits, so the empty field is as wide as
                // the padded value would be.
                this.TextContent = new string(PromptChar, ShowLeadingZero ? MaxDigits : MinDigits);
            }
        }

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateEraYearDisplayField");
            // Booleans are written as "1" or "0"; ReadXmlContent reads them back with
            // OpenXmlHelper.ReadAttributeAsBoolean.
            writer.WriteAttributeString("ShowLeadingZero", ShowLeadingZero ? "1" : "0");
            writer.WriteAttributeString("ShowTraditionalFirstYear", ShowTraditionalFirstYear ? "1" : "0");
            // The invariant culture keeps the saved prompt character the same whatever culture the
            // writer runs under.
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        internal override void ReadXmlContent(XmlReader reader)
        {
            // Attributes are matched by name, so their order does not matter. Unknown attributes
            // are skipped, and any that are missing keep their current values.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case "ShowLeadingZero":
                            this.ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "ShowTraditionalFirstYear":
                            this.ShowTraditionalFirstYear = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "PromptChar":
                            // Only the first character of the attribute is used as the prompt
                            // character.
                            this.PromptChar = reader.Value[0];
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
    }
}
