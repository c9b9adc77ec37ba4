/*
 * Provides an editable year field of a date editor. Its digits live in a NumericSegment sized to
 * YearDigit: four digits from 0 to 9999, or two digits from 0 to 99. The value is held by a
 * TwoDigitYearField built in CreateValueHolder, which receives YearDigit and TwoDigitYearMax once.
 * After that, the change callbacks keep the segment and the holder in step, going through the
 * SegmentsExecutor's EditProcess when an executor exists. TwoDigitYearMax is validated and clamped
 * to the range 99 to 9999. WriteFieldXml and ReadFieldXml persist the settings and the value as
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

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Displays a year as a two-digit or four-digit number.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateYearField : DateInputField
    {
        #region Init

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearField" />.
        /// </summary>
        public DateYearField()
        {
            // Matches the default YearDigit, FourDigitYear, so the segment and the property agree
            // without any change callback.
            this._segment = new NumericSegment(4, 0, 9999);
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearField" />.
        /// </summary>
        /// <param name="yearDigit">FourDigit year or TwoDigit year.</param>
        /// <exception cref="T:System.ArgumentException">If <paramref name="yearDigit" /> is not a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.YearDigitType" /> value.</exception>
        public DateYearField(YearDigitType yearDigit)
        {
            // Rejects a cast from an undefined number before any state is touched, throwing an
            // ArgumentException that names the parameter.
            if (!ControlBase.IsValidEnumValue(typeof(YearDigitType), yearDigit))
            {
                throw new ArgumentException(SR.GetString("InvalidEnumValue", typeof(YearDigitType).Name, ((ulong)((int)yearDigit)).ToString()), "yearDigit");
            }
            // The segment is sized before YearDigit is set because setting FourDigitYear equals
            // the default, so WPF raises no change callback and this segment is what stays.
            if (yearDigit == YearDigitType.FourDigitYear)
            {
                this._segment = new NumericSegment(4, 0, 9999);
            }
            else
            {
                this._segment = new NumericSegment(2, 0, 99);
            }
            // For TwoDigitYear this fires OnYearDigitChanged, which resizes the same segment again
            // to 2, 0, 99.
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
                return (YearDigitType)this.GetValue(YearDigitProperty);
            }
            set
            {
                this.SetValue(YearDigitProperty, value);
            }
        }

        /// <summary>
        /// Assigned only in the constructors; the change callbacks resize it in place with m_hab
        /// rather than replacing it, so Segment always returns the same object.
        /// </summary>
        private NumericSegment _segment;

        /// <summary>
        /// Gets or sets the value on which to base the calculation for centuries.
        /// </summary>
        public int TwoDigitYearMax
        {
            get
            {
                return (int)this.GetValue(TwoDigitYearMaxProperty);
            }
            set
            {
                this.SetValue(TwoDigitYearMaxProperty, value);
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
                return this._segment;
            }
        }

        /// <summary>
        /// Gets the value holder of this field as a <see cref="T:TwoDigitYearField" />.
        /// </summary>
        internal TwoDigitYearField YearOperation
        {
            get
            {
                // Null when no holder exists yet or the holder is of another type; both change
                // callbacks check for this.
                return this.ValueHolder as TwoDigitYearField;
            }
        }

        /// <summary>
        /// Creates the <see cref="T:TwoDigitYearField" /> that holds the value of this field.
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
            TwoDigitYearField twoDigitYearField = new TwoDigitYearField(this.DateEditor.ValueHolder);
            twoDigitYearField.DigitType = this.YearDigit;
            // Both settings are copied only at creation; later changes arrive through
            // OnYearDigitChanged and OnTwoDigitYearMaxChanged.
            twoDigitYearField.TwoDigitYearMax = this.TwoDigitYearMax;
            return twoDigitYearField;
        }

        #endregion

        #region Field property

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearField.YearDigit" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty YearDigitProperty;

        static DateYearField()
        {
            // Must run before the registration below. The field has no initializer, so it would
            // still be 0, and Register validates the default through IsValidTwoDigitYearMax, which
            // rejects anything under 99; CalendarDefaults.p_bkq.TwoDigitYearMax must itself lie
            // within 99 to 9999.
            DateYearField.DefaultTwoDigitYearMax = CalendarDefaults.p_bkq.TwoDigitYearMax;
            DateInputField.InitializeDateFieldType();
            Type typeFromHandle = typeof(DateYearField);
            DateYearField.YearDigitProperty = DependencyProperty.Register("YearDigit", typeof(YearDigitType), typeFromHandle, new PropertyMetadata(YearDigitType.FourDigitYear, new PropertyChangedCallback(OnYearDigitChanged)), new ValidateValueCallback(IsValidYearDigit));
            // Validation runs on the value being set and throws for values such as 50 or 10000;
            // CoerceTwoDigitYearMax clamps to the same bounds.
            DateYearField.TwoDigitYearMaxProperty = DependencyProperty.Register("TwoDigitYearMax", typeof(int), typeFromHandle, new PropertyMetadata(DateYearField.DefaultTwoDigitYearMax, new PropertyChangedCallback(OnTwoDigitYearMaxChanged), new CoerceValueCallback(CoerceTwoDigitYearMax)), new ValidateValueCallback(IsValidTwoDigitYearMax));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
        }

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateYearField.TwoDigitYearMax" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TwoDigitYearMaxProperty;

        private static void OnYearDigitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateYearField dateYearField = d as DateYearField;
            YearDigitType newValue = (YearDigitType)e.NewValue;
            // The else below binds to the inner if, so this null check guards both branches.
            if (dateYearField != null)
                
                if (dateYearField.SegmentsExecutor != null)
                {
                    // With an executor, every update happens inside the EditProcess callback,
                    // which passes the segmented text as target for the final selection reset.
                    dateYearField.SegmentsExecutor.EditProcess(delegate (OperationTarget target, OperationContext context)
                    {
                        if (dateYearField.YearOperation != null)
                        {
                            dateYearField.YearOperation.DigitType = newValue;
                        }
                        if (dateYearField._segment != null)
                        {
                            if (newValue == YearDigitType.FourDigitYear)
                            {
                                // Four-digit mode: m_hab gets width 4 with bounds 0 and 9999, then
                                // m_haa gets the held year, or DateDefaults._wz when HolderValue
                                // is empty.
                                dateYearField._segment.m_hab(4, 0, 9999);
                                dateYearField._segment.m_haa(dateYearField.HolderValue.HasValue ? dateYearField.HolderValue.Value : DateDefaults._wz);
                            }
                            else
                            {
                                // Two-digit mode: width 2 with bounds 0 and 99, using the same
                                // value fallback.
                                dateYearField._segment.m_hab(2, 0, 99);
                                dateYearField._segment.m_haa(dateYearField.HolderValue.HasValue ? dateYearField.HolderValue.Value : DateDefaults._wz);
                            }
                        }
                        ((SegmentedText2)target).ResetSelection();
                        
                    }, false, true, false);
                    return;
                }else
                {
                    // Without an executor, the holder and the segment are updated directly, with
                    // the same widths, bounds and values as the branch above.
                    dateYearField.SetCurrentValue(YearDigitProperty, newValue);
                    if (dateYearField.YearOperation != null)
                    {
                        dateYearField.YearOperation.DigitType = newValue;
                    }
                    if (dateYearField._segment != null)
                    {
                        if (newValue == YearDigitType.FourDigitYear)
                        {
                            dateYearField._segment.m_hab(4, 0, 9999);
                            dateYearField._segment.m_haa(dateYearField.HolderValue.HasValue ? dateYearField.HolderValue.Value : DateDefaults._wz);
                            return;
                        }
                        dateYearField._segment.m_hab(2, 0, 99);
                        dateYearField._segment.m_haa(dateYearField.HolderValue.HasValue ? dateYearField.HolderValue.Value : DateDefaults._wz);
                    }
                }
        }

        private static bool IsValidYearDigit(object value)
        {
            return ControlBase.IsValidEnumValue(typeof(YearDigitType), value);
        }

        private static void OnTwoDigitYearMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateYearField dateYearField = d as DateYearField;
            // A change is pushed only when both an executor and a holder exist; otherwise the
            // value reaches a holder only when CreateValueHolder copies it.
            if (dateYearField != null)

                if (dateYearField.SegmentsExecutor != null && dateYearField.YearOperation != null)
                {
                    dateYearField.SegmentsExecutor.EditProcess(delegate (OperationTarget target, OperationContext context)
                    {
                        dateYearField.YearOperation.TwoDigitYearMax = (int)e.NewValue;
                    }, false, true, false);
                }
        }

        private static object CoerceTwoDigitYearMax(DependencyObject d, object baseValue)
        {
            DateYearField dateYearField = d as DateYearField;
            if (dateYearField != null)
            {
                // Clamps into 99 to 9999: 50 becomes 99, 12000 becomes 9999, and 2049 stays 2049.
                var year = (int) baseValue;
                if (year > MaxYear)
                {
                    return MaxYear;
                }
                if (year < MinTwoDigitYearMax)
                {
                    return MinTwoDigitYearMax;
                }
                return year;
            }
            // An owner that is not a DateYearField gets the value unchanged.
            return baseValue;
        }

        private static bool IsValidTwoDigitYearMax(object value)
        {
            int year = (int)value;
            // The bounds are inclusive: 99 and 9999 pass, while 98 and 10000 fail.
            return year >= MinTwoDigitYearMax && year <= MaxYear;
        }

        #endregion

        #region  internal override void WriteFieldXml (XmlWriter writer)

        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement("DateYearField");
            // Each attribute is written only when HasPropertyValue reports it for that property,
            // so any attribute may be absent, and ReadFieldXml then leaves that setting as it was.
            if (base.HasPropertyValue(DateYearField.TwoDigitYearMaxProperty))
            {
                writer.WriteAttributeString("TwoDigitYearMax", this.TwoDigitYearMax.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            if (base.HasPropertyValue(DateYearField.YearDigitProperty))
            {
                writer.WriteAttributeString("YearDigit", ((int)this.YearDigit).ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            if (base.HasPropertyValue(DateInputField.PromptCharProperty))
            {
                writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            if (base.HasPropertyValue(DateInputField.SpinIncrementProperty))
            {
                writer.WriteAttributeString("SpinIncrement", this.SpinIncrement.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            // Value also needs to be non-null to be written.
            if (base.HasPropertyValue(DateInputField.ValueProperty) && this.Value != null)
            {
                writer.WriteAttributeString("Value", this.Value.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            }
            writer.WriteEndElement();
        }

        #endregion

        #region  internal override void ReadFieldXml (XmlReader reader)

        internal override void ReadFieldXml(XmlReader reader)
        {
            // Visits each attribute in document order; names not in the switch are ignored.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    switch (name)
                    {
                        case "TwoDigitYearMax":
                            // A parsed number outside 99 to 9999 fails validation and throws.
                            this.TwoDigitYearMax = int.Parse(reader.Value);
                            break;
                        case "YearDigit":
                            // Setting YearDigit runs OnYearDigitChanged, which resizes the segment
                            // to match.
                            this.YearDigit = (YearDigitType)int.Parse(reader.Value);
                            break;
                        case "PromptChar":
                            this.PromptChar = reader.Value[0];
                            // Only the first character is used; an empty attribute throws
                            // IndexOutOfRangeException.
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

        /// <summary>
        /// Filled once in the static constructor from CalendarDefaults.p_bkq.TwoDigitYearMax and
        /// used as the default of TwoDigitYearMaxProperty.
        /// </summary>
        private static int DefaultTwoDigitYearMax;
        private const int MaxYear = 9999;
        /// <summary>
        /// The lower bound used by both CoerceTwoDigitYearMax and IsValidTwoDigitYearMax.
        /// </summary>
        private const int MinTwoDigitYearMax = 99;
    }
}
