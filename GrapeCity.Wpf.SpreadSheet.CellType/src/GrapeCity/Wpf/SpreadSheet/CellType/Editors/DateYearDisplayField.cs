/*
 * Shows the year of the editor's date as display-only text, either in full or as its last two
 * digits, with optional zero padding. The private Value derives the year number from EditorModel,
 * and MaxDigits follows YearDigit. Both OnEditorAttached and the TextContent getter build the same
 * string from Value, ShowLeadingZero and the digit counts. A YearDigit change reruns
 * OnEditorAttached, while a ShowLeadingZero change goes to the base class's
 * OnDisplayFormatChanged. WriteXmlContent and ReadXmlContent persist the three settings as
 * attributes.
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
using global::GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Displays the specified year, which can only be used as a display field.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateYearDisplayField : DateInputDisplayField
    {
        #region Init

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField" />.
        /// </summary>
        public DateYearDisplayField()
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField" />.
        /// </summary>
        /// <param name="showLeadingZero">Whether to display zero in the leading digit.</param>
        public DateYearDisplayField(bool showLeadingZero)
        {
            // Only ShowLeadingZero is set; YearDigit keeps its default, FourDigitYear.
            this.ShowLeadingZero = showLeadingZero;
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField" />.
        /// </summary>
        /// <param name="showLeadingZero">Whether to isplay zero in the leading digit.</param>
        /// <param name="yearDigit">FourDigit year or TwoDigit year.</param>
        public DateYearDisplayField(bool showLeadingZero, YearDigitType yearDigit)
        {
            this.ShowLeadingZero = showLeadingZero;
            this.YearDigit = yearDigit;
        }
        #endregion

        #region Field set

        /// <summary>
        /// Gets or sets a value that indicates whether to use four-digit years or two-digit years.
        /// </summary>
        public YearDigitType YearDigit
        {
            get
            {
                return (YearDigitType)base.GetValue(YearDigitProperty);
            }
            set
            {
                base.SetValue(YearDigitProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show zero in the lead digit.
        /// </summary>
        /// <returns>
        /// True to show zero in the lead digit; otherwise false.
        /// </returns>
        public bool ShowLeadingZero
        {
            get
            {
                return (bool)GetValue(ShowLeadingZeroProperty);
            }
            set
            {
                this.SetValue(ShowLeadingZeroProperty, value);
            }
        }
        #endregion
        #region Properties

        /// <summary>
        /// Sets the padding width and, when ShowLeadingZero is on, the prompt width: 4 for
        /// FourDigitYear, 2 for any other value.
        /// </summary>
        internal override int MaxDigits
        {
            get
            {
                if (this.YearDigit == YearDigitType.FourDigitYear)
                {
                    return 4;
                }
                return 2;
            }
        }

        /// <summary>
        /// Gets or sets value shown as the text of <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField" />.
        /// </summary>
        internal override string TextContent
        {
            // The getter does not return the stored base text. It recomputes from the current date
            // on every read, so the text follows the model even before OnEditorAttached runs,
            // while the setter still stores into the base.
            get
            {
                if (this.Value != null)
                {
                    // ShowLeadingZero builds a "D4" or "D2" format that pads with zeros: year 987
                    // in four-digit mode gives "0987", and 2005 in two-digit mode gives 5, shown
                    // as "05". Without padding, the empty format prints the plain number, "5".
                    return this.Value.Value.ToString(this.ShowLeadingZero ? ("D" + this.MaxDigits.ToString()) : string.Empty);
                }
                // The prompt is MaxDigits wide with padding and MinDigits wide without; '_' with
                // FourDigitYear and padding gives "____".
                return new string(this.PromptChar, this.ShowLeadingZero ? this.MaxDigits : this.MinDigits);
            }
            set
            {
                base.TextContent = value;
            }
        }

        #endregion

        #region ValueField

        private int? Value
        {
            get
            {
                if (this.EditorModel != null && this.EditorModel.Value.HasValue)
                {
                    // When DateEditor.p_lk is true, the year is hidden even though a date exists,
                    // so the prompt is shown.
                    if (this.DateEditor.p_lk)
                    {
                        return null;
                    }

                   // Two-digit mode keeps the last two digits: 2005 % 100 = 5 and 1999 % 100 = 99.
                   return this.YearDigit == YearDigitType.FourDigitYear ? this.EditorModel.Value.Value.Year : this.EditorModel.Value.Value.Year % 100;
                }
                return null;
            }
        }

        #endregion
        #region Field property

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField.YearDigit" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty YearDigitProperty;

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField.ShowLeadingZero" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowLeadingZeroProperty;

        static DateYearDisplayField()
        {
            DateInputDisplayField.DoNothing();
            Type typeFromHandle = typeof(DateYearDisplayField);
            // ShowLeadingZero defaults to false; its change is handled by the base class's
            // OnDisplayFormatChanged rather than by a handler here.
            DateYearDisplayField.ShowLeadingZeroProperty = DependencyProperty.Register("ShowLeadingZero", typeof(bool), typeFromHandle, new PropertyMetadata(false, new PropertyChangedCallback(DateInputDisplayField.OnDisplayFormatChanged)));
            // YearDigit defaults to FourDigitYear and is validated, so an undefined enum value
            // throws ArgumentException.
            DateYearDisplayField.YearDigitProperty = DependencyProperty.Register("YearDigit", typeof(YearDigitType), typeFromHandle, new PropertyMetadata(YearDigitType.FourDigitYear, new PropertyChangedCallback(OnYearDigitChanged)), new ValidateValueCallback(IsValidYearDigit));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));

        }
        private static void OnYearDigitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateYearDisplayField dateYearDisplayField = d as DateYearDisplayField;
            if (dateYearDisplayField != null)
            {
                // The text must be rebuilt because both MaxDigits and Value depend on YearDigit.
                dateYearDisplayField.OnEditorAttached();
            }
        }
        private static bool IsValidYearDigit(object value)
        {
            return ControlBase.IsValidEnumValue(typeof(YearDigitType), value);
        }
        #endregion
        #region Methods Overrides

        /// <summary>
        /// Uppdate the content of <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearDisplayField" />.
        /// </summary>
        internal override void OnEditorAttached()
        {
            // Uses the same computation as the TextContent getter; the result goes through the
            // setter into the base text.
            if (this.Value != null)
            {
                this.TextContent = this.Value.Value.ToString(this.ShowLeadingZero ? ("D" + this.MaxDigits.ToString()) : string.Empty);
                return;
            }
            this.TextContent = new string(this.PromptChar, this.ShowLeadingZero ? this.MaxDigits : this.MinDigits);
        }

        #endregion

        #region  internal override void WriteElement (XmlWriter writer)

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateYearDisplayField");
            // Written as "1" or "0" rather than with bool.ToString, and read back through
            // OpenXmlHelper.ReadAttributeAsBoolean.
            writer.WriteAttributeString("ShowLeadingZero", this.ShowLeadingZero ? "1" : "0");
            writer.WriteAttributeString("YearDigit", ((int)this.YearDigit).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        #endregion

        #region  internal override void ReadXmlContent (XmlReader reader)

        internal override void ReadXmlContent(XmlReader reader)
        {
            // Visits each attribute in document order; names not in the switch are ignored.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    switch (name)
                    {
                        case "ShowLeadingZero":
                             this.ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "YearDigit":
                            // A number that is not a defined YearDigitType fails validation and
                            // throws.
                            this.YearDigit = (YearDigitType)int.Parse(reader.Value);
                            break;
                        case "PromptChar":
                            // Only the first character is used; an empty attribute throws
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
