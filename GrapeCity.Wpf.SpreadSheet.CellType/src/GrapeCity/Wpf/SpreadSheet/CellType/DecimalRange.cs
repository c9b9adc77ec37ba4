/*
 * Checks whether a decimal lies in a range, and also accepts values that fit one of a chain of
 * narrower segments derived from the bounds. Init rebuilds that chain whenever a bound changes.
 * Both Contains overloads settle zero and sign first. If the whole range sits on one side of zero,
 * they compare the value's absolute size. They then search the segments, starting from the one
 * that matched last. That remembered index is mutable state, so every Contains call can change the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    class DecimalRange
    {
        /// <summary>
        /// Set by Init: Positive when the minimum is above zero, Negative when the maximum is below
        /// zero, Any otherwise, including a bound equal to zero.
        /// </summary>
        private enum SignMode
        {
            Positive = 0,
            Negative = 1,
            Any = 2
        }

        private decimal m_MinValue;
        private decimal m_MaxValue;
        private SignMode m_SignMode = SignMode.Any;
        /// <summary>
        /// Holds absolute-valued bounds unless the range spans zero, in which case it holds the
        /// signed range alone.
        /// </summary>
        private List<RangeSegment> m_ValueRanges = new List<RangeSegment>();
        /// <summary>
        /// Index of the segment that matched most recently; searches start here.
        /// </summary>
        private int m_LastRangeIndex = -1;

        public DecimalRange(decimal minValue, decimal maxValue)
        {
            // Bounds are swapped if given in the wrong order.
            m_MinValue = System.Math.Min(minValue, maxValue);
            m_MaxValue = System.Math.Max(minValue, maxValue);
            Init();
        }

        #region Public Properties

        public decimal MinValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                // Stores the value as given and rebuilds the segment list.
                m_MinValue = value;
                Init();
            }
        }

        public decimal MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                m_MaxValue = value;
                Init();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds the segments from the widest to the narrowest: the absolute range, then one per
        /// fractional piece removed, then one per integer division by ten.
        /// </summary>
        private void Init()
        {
            m_ValueRanges.Clear();
            m_LastRangeIndex = 0;
            m_SignMode = SignMode.Any;

            var minValue = m_MinValue;
            var maxValue = m_MaxValue;
            if (minValue > 0)
                m_SignMode = SignMode.Positive;
            else if (maxValue < 0)
                m_SignMode = SignMode.Negative;
            else
                m_SignMode = SignMode.Any;

            var absMinValue = System.Math.Abs(minValue);
            var absMaxValue = System.Math.Abs(maxValue);
            // A range containing zero gets a single signed segment and no narrower ones; the
            // cached index stays 0.
            if (0 <= maxValue && 0 >= minValue)
            {
                m_ValueRanges.Add(new RangeSegment(minValue, maxValue));
                return;
            }

            minValue = System.Math.Min(absMinValue, absMaxValue);
            maxValue = System.Math.Max(absMinValue, absMaxValue);

            var floatPart1 = minValue - decimal.Truncate(minValue);
            var floatPart2 = maxValue - decimal.Truncate(maxValue);

            m_ValueRanges.Add(new RangeSegment(minValue, maxValue));

            // Each pass stores what RoundValue returns for the current digit count and subtracts
            // it from the remaining fraction, until both remainders are zero.
            if (floatPart1 > 0 || floatPart2 > 0)
            {
                List<decimal> roundedValues1 = new List<decimal>();
                List<decimal> roundedValues2 = new List<decimal>();
                var digit = 1;
                while (floatPart1 > 0 || floatPart2 > 0)
                {
                    var rounded1 = NumberFieldsEditor.RoundValue(floatPart1, digit, false);
                    var rounded2 = NumberFieldsEditor.RoundValue(floatPart2, digit, false);
                    roundedValues1.Add(rounded1);
                    roundedValues2.Add(rounded2);
                    floatPart1 -= rounded1;
                    floatPart2 -= rounded2;
                    digit++;
                }
                // The stored pieces are removed from the bounds starting with the last one stored,
                // and a segment is recorded after each removal.
                for (int i = roundedValues1.Count - 1; i >= 0; i--)
                {
                    minValue -= roundedValues1[i];
                    maxValue -= roundedValues2[i];
                    m_ValueRanges.Add(new RangeSegment(minValue, maxValue));
                }
            }

            minValue = decimal.Truncate(minValue);
            maxValue = decimal.Truncate(maxValue);

            // Example: bounds 150 and 320 add [15,32], then [1,3], then [0,0], and stop once
            // either bound reaches zero.
            while (minValue > 0 && maxValue > 0)
            {
                minValue = decimal.Truncate(minValue / new decimal(10));
                maxValue = decimal.Truncate(maxValue / new decimal(10));
                m_ValueRanges.Add(new RangeSegment(minValue, maxValue));
            }

            // Starting the next search at the narrowest segment.
            m_LastRangeIndex = m_ValueRanges.Count - 1;
        }

        public bool Contains(decimal value)
        {
            // Zero is accepted for every range.
            if (value == 0)
                return true;

            if (m_SignMode == SignMode.Positive && value < 0)
                return false;
            else if (m_SignMode == SignMode.Negative && value > 0)
                return false;

            decimal oriValue = value;
            // True exactly when the range excludes zero; the segments then hold absolute bounds,
            // so the value is folded to match them.
            if (0 > m_MaxValue || 0 < m_MinValue)
                value = System.Math.Abs(value);

            // First pass: from the remembered segment down to the widest one.
            var i = m_LastRangeIndex;
            for (; i >= 0; i--)
            {
                var range = m_ValueRanges[i];
                if (range.Matches(value))
                {
                    m_LastRangeIndex = i;
                    return true;
                }
            }

            // Second pass covers the narrower segments above the remembered one, so every segment
            // is tried once.
            i = m_ValueRanges.Count - 1;
            for (; i > m_LastRangeIndex; i--)
            {
                var range = m_ValueRanges[i];
                if (range.Matches(value))
                {
                    m_LastRangeIndex = i;
                    return true;
                }
            }

            // Falls back to the plain signed bounds when no segment matched.
            return oriValue >= m_MinValue && oriValue <= m_MaxValue;
        }

        public bool Contains(decimal value, out bool isSmaller, out bool isBigger)
        {
            if (value == 0)
            {
                isSmaller = false;
                isBigger = false;
                return true;
            }

            // A value of the wrong sign is reported as below a positive range or above a negative
            // one.
            if (m_SignMode == SignMode.Positive && value < 0)
            {
                isSmaller = true;
                isBigger = false;
                return false;
            }
            else if (m_SignMode == SignMode.Negative && value > 0)
            {
                isSmaller = false;
                isBigger = true;
                return false;
            }

            decimal oriValue = value;
            if (0 > m_MaxValue || 0 < m_MinValue)
                value = System.Math.Abs(value);

            var i = m_LastRangeIndex;
            for (; i >= 0; i--)
            {
                var range = m_ValueRanges[i];
                if (range.Matches(value))
                {
                    m_LastRangeIndex = i;
                    isSmaller = false;
                    isBigger = false;
                    return true;
                }
            }

            i = m_ValueRanges.Count - 1;
            for (; i > m_LastRangeIndex; i--)
            {
                var range = m_ValueRanges[i];
                if (range.Matches(value))
                {
                    m_LastRangeIndex = i;
                    isSmaller = false;
                    isBigger = false;
                    return true;
                }
            }

            // Compared with the signed value, so on the fallback path at most one flag is set.
            isSmaller = oriValue < m_MinValue;
            isBigger = oriValue > m_MaxValue;

            return !isSmaller && !isBigger;
        }
        #endregion
        #region Private Classes
        /// <summary>
        /// One interval; a fractional value fits only if it has no more decimal places than the
        /// bounds have.
        /// </summary>
        class RangeSegment
        {
            private decimal m_MinValue;
            private decimal m_MaxValue;
            /// <summary>
            /// Minus one means not yet computed; the getter fills it on first use.
            /// </summary>
            private int m_FloatMaximumLength = -1;
            public RangeSegment(decimal minValue, decimal maxValue)
            {
                m_MinValue = minValue;
                m_MaxValue = maxValue;
            }
            private int FloatMaximumLength
            {
                get
                {
                    if (m_FloatMaximumLength == -1)
                        m_FloatMaximumLength = System.Math.Max(GetFloatLength(m_MinValue), GetFloatLength(m_MaxValue));
                    return m_FloatMaximumLength;
                }
            }

            public bool Matches(decimal value)
            {
                // Whole numbers skip the decimal-place check.
                if (decimal.Truncate(value) - value == 0)
                    return IsContain(value);

                var floatLength = GetFloatLength(value);
                return floatLength <= FloatMaximumLength && IsContain(value);
            }

            private bool IsContain(decimal value)
            {
                if (value > m_MaxValue || value < m_MinValue)
                    return false;

                return true;
            }

            /// <summary>
            /// Counts significant decimal places without regard to scale. For 0.125, the fraction
            /// after each step is 0.25, then 0.5, then 0, so the result is 3. For 1.50 it is 1.
            /// </summary>
            private static int GetFloatLength(decimal value)
            {
                var floatPart = value - decimal.Truncate(value);
                if (floatPart == 0)
                    return 0;

                var floatDigit = 0;
                while (floatPart != 0)
                {
                    floatPart *= new decimal(10);
                    floatPart = floatPart - decimal.Truncate(floatPart);
                    floatDigit++;
                }
                return floatDigit;
            }
        }
        #endregion
    }
}
