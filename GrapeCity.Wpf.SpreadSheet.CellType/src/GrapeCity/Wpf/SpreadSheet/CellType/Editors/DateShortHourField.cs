/*
 * Provides a two-digit numeric field, holding 0 to 99, for an hour inside a date editor, paired
 * with an HourSpinField value holder that applies an Hour12Mode setting. The constructor builds
 * the NumericSegment that the base field edits. CreateValueHolder wraps the editor's own value
 * holder and copies Hour12Mode into it once; OnHour12ModeChanged then keeps the holder in step
 * with later changes. WriteFieldXml and ReadFieldXml store and restore the mode, prompt character,
 * spin increment and value as attributes of one element.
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
    /// Represents a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateInputField" /> whose values can only range from 0 to 99.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateShortHourField : DateInputField
    {
        #region Private

        /// <summary>
        /// Holds the typed digits; created once in the constructor and returned by Segment, so its
        /// width and range stay fixed for the life of the field.
        /// </summary>
        private NumericSegment _segment;

        #endregion

        #region Init

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateShortHourField" />.
        /// </summary>
        public DateShortHourField()
        {
            // Width 2 with bounds 0 and 99: the segment's own limits are these numbers, not an
            // hour range such as 0 to 23 or 1 to 12.
            _segment = new NumericSegment(2, 0, 99);
        }

        #endregion

        #region Field set

        /// <summary>
        /// Defines the 12-hour behavoir for hour 12.
        /// </summary>
        public Hour12Mode Hour12Mode
        {
            get
            {
                return (Hour12Mode)this.GetValue(Hour12ModeProperty);
            }
            set
            {
                this.SetValue(Hour12ModeProperty, value);
            }
        }

        #endregion

        #region Structure

        /// <summary>
        /// Gets the segment that holds the digits of this field.
        /// </summary>
        internal override ISegment Segment
        {
            get
            {
                return _segment;
            }
        }

        /// <summary>
        /// Gets the value holder of this field as a <see cref="T:HourSpinField" />.
        /// </summary>
        internal HourSpinField HourOperation
        {
            get
            {
                // Null when no holder has been created yet or the holder is of another type, so
                // callers must check before use, as OnHour12ModeChanged does.
                return this.ValueHolder as HourSpinField;
            }
        }

        /// <summary>
        /// Creates the <see cref="T:HourSpinField" /> that holds the value of this field.
        /// </summary>
        /// <returns>
        /// The created value holder, or null when no editor is attached.
        /// </returns>
        internal override CalendarHostBase CreateValueHolder()
        {
            // Without an editor there is no date holder to wrap, so no value holder is created.
            if (this.DateEditor == null)
            {
                return null;
            }
            HourSpinField hourSpinField = new HourSpinField(this.DateEditor.ValueHolder);
            // The mode is copied only here at creation; later changes reach the holder through
            // OnHour12ModeChanged.
            hourSpinField.Hour12Setting = this.Hour12Mode;
            return hourSpinField;
        }
        #endregion

        #region Field property

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateShortHourField.Hour12Mode" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty Hour12ModeProperty;

        static DateShortHourField()
        {
            DateInputField.InitializeDateFieldType();
            Type typeFromHandle = typeof(DateShortHourField);
            // Default Hour0As12. IsValidHour12Mode rejects any number that is not a defined
            // Hour12Mode member, so SetValue with such a value throws ArgumentException instead of
            // storing it.
            DateShortHourField.Hour12ModeProperty = DependencyProperty.Register("Hour12Mode", typeof(Hour12Mode), typeFromHandle, new PropertyMetadata(Hour12Mode.Hour0As12, new PropertyChangedCallback(OnHour12ModeChanged)), new ValidateValueCallback(IsValidHour12Mode));
            // Makes WPF look up the theme style keyed by this type rather than by the base type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));

        }

        private static void OnHour12ModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateShortHourField hourField = d as DateShortHourField;
            // The mode is pushed into the holder only when both the segments executor and an
            // HourSpinField holder exist; otherwise it reaches a holder later through
            // CreateValueHolder.
            if (hourField != null && hourField.SegmentsExecutor != null && hourField.HourOperation != null)
            {
                // The change runs inside an EditProcess callback, which passes the segmented text
                // as target; the callback casts it to SegmentedText2 to reset the selection after
                // the mode is applied.
                hourField.SegmentsExecutor.EditProcess(delegate (OperationTarget target, OperationContext context)
                {
                    hourField.HourOperation.Hour12Setting = (Hour12Mode)e.NewValue;
                    ((SegmentedText2)target).ResetSelection();

                }, false, true, false);

            }
        }

        private static bool IsValidHour12Mode(object value)
        {
            return ControlBase.IsValidEnumValue(typeof(Hour12Mode), value);
        }

        #endregion

        #region  internal override void WriteFieldXml (XmlWriter writer)

        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement("DateShortHourField");
            // The enum is written as its integer in invariant culture and read back with int.Parse
            // in ReadFieldXml.
            writer.WriteAttributeString("Hour12Mode", ((int)this.Hour12Mode).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SpinIncrement", this.SpinIncrement.ToString(global::System.Globalization.CultureInfo.InvariantCulture));

            // The attribute is omitted when Value is null, so reading such XML leaves Value as it
            // was rather than clearing it.
            if (this.Value != null)
            {
                writer.WriteAttributeString("Value", this.Value.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }        
            writer.WriteEndElement();
        }
        #endregion

        #region  internal override void ReadFieldXml (XmlReader reader)

        internal override void ReadFieldXml(XmlReader reader)
        {
            // Visits every attribute of the current element in document order; names not listed in
            // the switch are ignored.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    switch (name)
                    {
                        case "Hour12Mode":
                            // A number that is not a defined Hour12Mode fails validation and
                            // throws.
                            this.Hour12Mode = (Hour12Mode)int.Parse(reader.Value);
                            break;
                        case "PromptChar":
                            // Only the first character is used; an empty attribute throws
                            // IndexOutOfRangeException.
                            this.PromptChar = reader.Value[0];
                            break;
                        case "SpinIncrement":
                            this.SpinIncrement = int.Parse(reader.Value);
                            break;
                        case "Value":
                            this.Value = new int?(int.Parse(reader.Value));
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
        #endregion
    }
}
