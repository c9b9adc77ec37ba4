/*
 * Shows the day of the week of the editor's date as display-only text, using either the full or
 * the abbreviated day names from CalendarDefaults.DayNameInfo, as Pattern selects. The private
 * Value reduces the model's date to its DayOfWeek number. OnEditorAttached turns that number into
 * a name, or into a prompt sized to the shortest name when no day is available, and a Pattern
 * change reruns it. WriteXmlContent and ReadXmlContent persist Pattern as an integer, along with
 * PromptChar.
 */
using GrapeCity.Windows.Text;
using global::System;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Globalization;
using global::System.Linq;
using global::System.Windows;
using global::System.Windows.Controls;
using global::System.Windows.Data;
using global::System.Windows.Documents;
using global::System.Windows.Input;
using global::System.Windows.Media;
using global::System.Xml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Displays the specified date in the weekday, which can only be used as a display field.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateWeekdayDisplayField : DateInputDisplayField
    {
        #region Init

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateWeekdayDisplayField" />.
        /// </summary>
        public DateWeekdayDisplayField()
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateWeekdayDisplayField" />.
        /// </summary>
        /// <param name="pattern">The format of weekday.</param>
        public DateWeekdayDisplayField(WeekdayPattern pattern)
        {
            // Goes through the validated dependency property, so an undefined WeekdayPattern value
            // throws ArgumentException.
            this.Pattern = pattern;
        }

        #endregion

        #region Field set

        /// <summary>
        /// Gets or sets the format of weekday.
        /// </summary>
        public WeekdayPattern Pattern
        {
            get
            {
                return (WeekdayPattern)this.GetValue(PatternProperty);
            }
            set
            {
                this.SetValue(PatternProperty, value);
            }
        }

        #endregion

        #region ValueField

        /// <summary>
        /// Day number from 0 for Sunday to 6 for Saturday, following System.DayOfWeek;
        /// OnEditorAttached uses it as the index into the day-name array.
        /// </summary>
        private int? Value
        {
            get
            {
                if (this.EditorModel != null)
                {
                    // Null when the model holds no date or when DateEditor.p_lk is true; in either
                    // case a prompt is shown instead of a name.
                    return this.EditorModel.Value.HasValue && !this.DateEditor.p_lk ? new int?((int)this.EditorModel.Value.Value.DayOfWeek) : null;                                          
                }
                return null;
            }
        }

        #endregion

        #region Field property

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateWeekdayDisplayField.Pattern" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty PatternProperty;

        static DateWeekdayDisplayField()
        {
            DateInputDisplayField.DoNothing();
            Type typeFromHandle = typeof(DateWeekdayDisplayField);
            // The default is WeekdayName, so full names are used unless AbbreviatedWeekdayName is
            // set.
            DateWeekdayDisplayField.PatternProperty = DependencyProperty.Register("Pattern", typeof(WeekdayPattern), typeFromHandle, new PropertyMetadata(WeekdayPattern.WeekdayName, new PropertyChangedCallback(OnPatternChanged)), new ValidateValueCallback(IsValidPattern));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));

        }
        private static void OnPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateWeekdayDisplayField dateWeekdayDisplayField = d as DateWeekdayDisplayField;
            if (dateWeekdayDisplayField != null)
            {
                // Rebuilding the text is all a pattern change needs, because OnEditorAttached
                // picks the name array from Pattern each time.
                dateWeekdayDisplayField.OnEditorAttached();
            }
        }
        private static bool IsValidPattern(object value)
        {
            return ControlBase.IsValidEnumValue(typeof(WeekdayPattern), value);
        }

        #endregion

        #region Methods Overrides

        /// <summary>
        /// Uppdate the content of <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateWeekdayDisplayField" />.
        /// </summary>
        internal override void OnEditorAttached()
        {

            // Without a model there is no day to look up, so the prompt width falls back to
            // MinDigits.
            if (this.EditorModel == null)
            {
                this.TextContent = new string(this.PromptChar, this.MinDigits);
                return;
            }
            
            // Any Pattern other than AbbreviatedWeekdayName selects the full names.
            string[] array = (Pattern == WeekdayPattern.AbbreviatedWeekdayName) ? CalendarDefaults.DayNameInfo.AbbreviatedDayNames : CalendarDefaults.DayNameInfo.DayNames;
            if (this.Value != null)
            {
                // A date that falls on a Wednesday gives 3, so the fourth entry of the array is
                // shown.
                this.TextContent = array[this.Value.Value];
                return;
            }
            // int.MaxValue serves as a sentinel while the loop finds the shortest non-empty name,
            // and the prompt takes that width: with full English names, "Monday", "Friday" and
            // "Sunday" tie at 6, giving six prompt characters.
            int promptLength = 2147483647;
            foreach (string text in array)
            {
                if (!string.IsNullOrEmpty(text) && promptLength > text.Length)
                {
                    promptLength = text.Length;
                }
            }
            // If every name is null or empty, the sentinel is left unchanged and MinDigits is used
            // instead.
            if (promptLength == 2147483647)
            {
                promptLength = this.MinDigits;
            }
            this.TextContent = new string(this.PromptChar, promptLength);
        }

        #endregion

        #region  internal override void WriteElement (XmlWriter writer)

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateWeekdayDisplayField");
            // Written as an invariant integer; ReadXmlContent casts the parsed number back, and a
            // number that is not a defined WeekdayPattern fails validation and throws.
            writer.WriteAttributeString("Pattern", ((int)this.Pattern).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion

        #region  internal override void ReadXmlContent (XmlReader reader)

        internal override void ReadXmlContent(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    if (name != null)
                    {
                        switch (name)
                        {
                            case "Pattern":
                                this.Pattern = (WeekdayPattern)int.Parse(reader.Value);
                                break;
                            case "PromptChar":
                                // Only the first character is used; an empty attribute throws
                                // IndexOutOfRangeException.
                                this.PromptChar = reader.Value[0];
                                break;
                        }
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
        #endregion
    }
}
