using System;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.Globalization;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represents a DateShortHourDisplayField.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateShortHourDisplayField : DateInputDisplayField
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DateShortHourDisplayField" /> class.
        /// </summary>
        public DateShortHourDisplayField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateShortHourDisplayField" /> class with specified <paramref name="showLeadingZero" /> value.
        /// </summary>
        /// <param name="showLeadingZero">The value that indicates whether shows the leading zero.</param>
        public DateShortHourDisplayField(bool showLeadingZero)
        {
            this.ShowLeadingZero = showLeadingZero;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateShortHourDisplayField" /> class with specified <paramref name="showLeadingZero" /> and <paramref name="hour12Mode" /> value.
        /// </summary>
        /// <param name="showLeadingZero">The value that indicates whether shows the leading zero.</param>
        /// <param name="hour12Mode">Specifies how 12:00 is displayed.</param>
        public DateShortHourDisplayField(bool showLeadingZero, Hour12Mode hour12Mode)
        {
            this.ShowLeadingZero = showLeadingZero;
            this.Hour12Mode = hour12Mode;
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="ShowLeadingZero"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowLeadingZeroProperty =
            DependencyProperty.Register(
                nameof(ShowLeadingZero),
                typeof(bool),
                typeof(DateShortHourDisplayField),
                new PropertyMetadata(false, OnDisplayFormatChanged));

        /// <summary>
        /// Identifies the <see cref="Hour12Mode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty Hour12ModeProperty =
            DependencyProperty.Register(
                nameof(Hour12Mode),
                typeof(Hour12Mode),
                typeof(DateShortHourDisplayField),
                new PropertyMetadata(Hour12Mode.Hour0As12, OnHour12ModeChanged),
                IsValidEnumValueHour12Mode);

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value that specifies how 12:00 is displayed.
        /// This is a dependency property.
        /// </summary>
        /// <returns>How 12:00 is displayed.</returns>
        public Hour12Mode Hour12Mode
        {
            get { return (Hour12Mode)GetValue(Hour12ModeProperty); }
            set { SetValue(Hour12ModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value that indicates whether shows the leading zero ("0") before hour 1 through 9. This dependency property.
        /// </summary>
        /// <returns>The value that indicates whether the leading zero ("0") is displayed.</returns>
        public bool ShowLeadingZero
        {
            get { return (bool)GetValue(ShowLeadingZeroProperty); }
            set { SetValue(ShowLeadingZeroProperty, value); }
        }

        /// <summary>
        /// Gets the value of this field.
        /// </summary>
        /// <returns>The value.</returns>
        private Int32? Value
        {
            get
            {
                if (EditorModel != null)
                {
                    if (EditorModel.Value.HasValue &&
                        DateEditor != null &&
                        !DateEditor.IsDateTimeKindMultiple)
                    {
                        var time = EditorModel.Value.Value;
                        // Converts the 24-hour clock to 12-hour: 13 becomes 1, and both 0 and 12
                        // become 0 before the mode check below.
                        var ret = time.Hour % 12;
                        // With Hour0As12, midnight and noon show as 12; in any other mode they
                        // show as 0.
                        if (ret == 0 && this.Hour12Mode == Hour12Mode.Hour0As12)
                            return 12;
                        return ret;
                    }
                }
                return null;
            }
        }
        #endregion

        #region Methods

        static DateShortHourDisplayField()
        {
            DateInputDisplayField.DoNothing();
            System.Type ownerType = typeof(DateShortHourDisplayField);
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        private static void OnHour12ModeChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // Recomputes the text at once because the shown hour depends on the mode.
            if (dp is DateShortHourDisplayField field)
                field.OnEditorAttached();
        }

        private static bool IsValidEnumValueHour12Mode(object value)
        {
            return ControlBase.IsEnumDefined(typeof(Hour12Mode), value);
        }

        internal override void OnEditorAttached()
        {
            if (this.Value.HasValue)
            {
                // With ShowLeadingZero and MaxDigits 2, hour 3 shows as "03", otherwise as "3".
                this.TextContent = this.Value.Value.ToString(this.ShowLeadingZero ? "D" + this.MaxDigits.ToString() : string.Empty);
            }
            else
            {
                this.TextContent = new string(this.PromptChar, this.ShowLeadingZero ? this.MaxDigits : this.MinDigits);
            }
        }

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement(nameof(DateShortHourDisplayField));

            writer.WriteAttributeString(nameof(ShowLeadingZero), this.ShowLeadingZero ? "1" : "0");
            writer.WriteAttributeString(nameof(Hour12Mode), ((int)this.Hour12Mode).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(PromptChar), this.PromptChar.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        internal override void ReadXmlContent(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case nameof(ShowLeadingZero):
                            this.ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case nameof(Hour12Mode):
                            // The attribute holds the enum's integer value; an undefined value is
                            // rejected by the property's validation callback.
                            this.Hour12Mode = (Hour12Mode)int.Parse(reader.Value);
                            break;
                        case nameof(PromptChar):
                            // Only the first character is kept; an empty attribute throws
                            // IndexOutOfRangeException.
                            this.PromptChar = reader.Value[0];
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
        #endregion
    }
}
