/*
 * Shows the month of the editor's current date value as read-only text, either as a number or as a
 * month name from CalendarDefaults.Current, depending on Pattern. Changing Pattern rebuilds
 * TextContent through OnEditorAttached and then refreshes the owning editor. ShowLeadingZero
 * changes go through the shared OnDisplayFormatChanged handler. Pattern values are checked against
 * MonthPattern before WPF stores them. WriteXmlContent and ReadXmlContent persist ShowLeadingZero,
 * Pattern (as its integer value) and PromptChar.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using GrapeCity.Spreadsheet.IO.OpenXml;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [DesignTimeVisible(false)]
    public class DateMonthDisplayField : DateInputDisplayField
    {
        /// <summary>
        /// Set the property of the pattern of the month.
        /// </summary>
        public static readonly DependencyProperty PatternProperty =
            DependencyProperty.Register("Pattern", typeof(MonthPattern), typeof(DateMonthDisplayField),
            new PropertyMetadata(MonthPattern.Number, new PropertyChangedCallback((sender, e) =>
            {
                // The text is rebuilt before Refresh so the editor redraws with the new pattern's
                // text; when there is no Editor, only TextContent changes.
                DateMonthDisplayField dateTimeMonthField = sender as DateMonthDisplayField;
                if (dateTimeMonthField != null)
                {
                    dateTimeMonthField.OnEditorAttached();
                    if (dateTimeMonthField.Editor != null)
                    {
                        dateTimeMonthField.Editor.Refresh();
                    }
                }
            })), new ValidateValueCallback(IsValidEnumPattern));

        /// <summary>
        /// Set the property of whether or not 0 is filled in the month.
        /// </summary>
        public static readonly DependencyProperty ShowLeadingZeroProperty =
            DependencyProperty.Register("ShowLeadingZero", typeof(bool), typeof(DateMonthDisplayField),
            new PropertyMetadata(false, OnDisplayFormatChanged));

        /// <summary>
        /// Points DefaultStyleKey at this type so WPF applies a style keyed to
        /// DateMonthDisplayField rather than the base class style.
        /// </summary>
        static DateMonthDisplayField()
        {
            DateInputDisplayField.DoNothing();
            var type = typeof(DateMonthDisplayField);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Initializes the DateMonthDisplayField class instance.
        /// </summary>
        public DateMonthDisplayField()
        {
        }

        /// <summary>
        /// Initializes the DateMonthDisplayField class instance.
        /// </summary>
        /// <param name="showLeadingZero">Indecates whether fill the left space with zero or not.</param>
        public DateMonthDisplayField(bool showLeadingZero)
        {
            ShowLeadingZero = showLeadingZero;
        }



        /// <summary>
        /// Initializes the DateMonthDisplayField class instance.
        /// </summary>
        /// <param name="showLeadingZero">Indecates whether fill the left space with zero or not.</param>
        /// <param name="pattern">Indicates the pattern of the month segment.</param>
        public DateMonthDisplayField(bool showLeadingZero, MonthPattern pattern)
        {
            ShowLeadingZero = showLeadingZero;
            Pattern = pattern;
        }

        /// <summary>
        /// Gets or sets the month pattern.
        /// </summary>
        public MonthPattern Pattern
        {
            get
            {
                return (MonthPattern)GetValue(PatternProperty);
            }
            set
            {
                SetValue(PatternProperty, value);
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

        int? Value
        {
            get
            {
                if (EditorModel == null)
                {
                    return null;
                }
                // Null unless there is a model holding a date and the date editor is non-empty; a
                // returned month is 1 to 12.
                if (EditorModel.Value != null && DateEditor != null && !DateEditor.ValueIsEmpty)
                {
                    return EditorModel.Value.Value.Month;
                }
                return null;
            }
        }

        /// <summary>
        /// Serves as PatternProperty's ValidateValueCallback. When it returns false, WPF rejects
        /// the value and SetValue throws ArgumentException, and this also applies to integers cast
        /// to MonthPattern in ReadXmlContent.
        /// </summary>
        static bool IsValidEnumPattern(object value)
        {
            return ControlBase.IsEnumDefined(typeof(MonthPattern), value);
        }

        internal override void OnEditorAttached()
        {
            if (Pattern == MonthPattern.Number)
            {
                if (Value != null)
                {
                    // Same numeric formatting as the other display fields: month 3 with
                    // ShowLeadingZero and MaxDigits 2 gives "03", otherwise "3".
                    TextContent = Value.Value.ToString(ShowLeadingZero ? "D" + MaxDigits.ToString(CultureInfo.CurrentCulture) : String.Empty);
                }
                else
                {
                    TextContent = new string(PromptChar, ShowLeadingZero ? MaxDigits : MinDigits);
                }
            }
            else
            {
                // Without a model no names are measured, so the prompt falls back to MinDigits.
                if (EditorModel == null)
                {
                    TextContent = new string(PromptChar, MinDigits);
                }
                else
                {
                    // Short selects the abbreviated names; any other pattern that is not Number
                    // uses the full names.
                    string[] months = Pattern == MonthPattern.Short ? CalendarDefaults.Current.AbbreviatedMonthNames : CalendarDefaults.Current.MonthNames;
                    if (Value != null)
                    {
                        // Months are 1-based, so month 3 reads index 2 of the array.
                        TextContent = months[Value.Value - 1];
                    }
                    else
                    {
                        // With no value, the prompt is as wide as the shortest non-empty name. If
                        // that name has 3 characters, three PromptChar are shown. Empty entries
                        // are skipped so they cannot shrink the prompt to zero.
                        int minDigits = Int32.MaxValue;
                        foreach (string i in months)
                        {
                            if (!String.IsNullOrEmpty(i) && minDigits > i.Length)
                                minDigits = i.Length;
                        }
                        // If every name is null or empty the loop never lowers the width, so
                        // MinDigits is used instead.
                        if (minDigits == Int32.MaxValue)
                            minDigits = MinDigits;
                        TextContent = new string(PromptChar, minDigits);
                    }
                }
            }
        }

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateMonthDisplayField");
            writer.WriteAttributeString("ShowLeadingZero", ShowLeadingZero ? "1" : "0");
            // Pattern is stored as its integer value, matching the int.Parse and cast in
            // ReadXmlContent.
            writer.WriteAttributeString("Pattern", ((int)Pattern).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PromptChar", PromptChar.ToString(CultureInfo.InvariantCulture));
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
                        case "ShowLeadingZero":
                            ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case "Pattern":
                            // A number not defined in MonthPattern fails IsValidEnumPattern when
                            // assigned; int.Parse throws FormatException on text that is not an
                            // integer.
                            Pattern = (MonthPattern)int.Parse(reader.Value);
                            break;
                        case "PromptChar":
                            // Only the first character is kept, so the attribute text must be
                            // non-empty.
                            PromptChar = reader.Value[0];
                            break;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }
    }
}
