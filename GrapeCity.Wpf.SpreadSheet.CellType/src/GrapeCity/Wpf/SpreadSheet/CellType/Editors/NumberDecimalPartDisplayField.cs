/*
 * Renders the fractional digits of a host number editor's value as text, padded to at least
 * MinDigits and rounded to MaxDigits places. The two digit bounds constrain each other through
 * their setters, and any change to either calls OnEditorAttached. That method rebuilds TextContent
 * from HostEditor.Value and then refreshes the separator and integer-part fields of the owning
 * GcNumber. The bounds are written to and read from XML as two attributes.
 */
using GrapeCity.Spreadsheet.Formatting.FormatDisplay;
using System;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.Globalization;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [DesignTimeVisibleAttribute(false)]
    public class NumberDecimalPartDisplayField : NumberDisplayField
    {
        public NumberDecimalPartDisplayField()
        {
            _minDigits = 0;
            _maxDigits = global::DigitFormatter.MaxAllowedDigits;
        }
        public int MinDigits
        {
            get => _minDigits;
            set
            {
                // The valid range is 0 through the current MaxDigits, so raising MinDigits above
                // MaxDigits requires raising MaxDigits first.
                if (value < 0 || value > MaxDigits)
                {
                    throw new ArgumentException(
                        SR.GetString(
                            "ArgumentOutOfRangeException.InvalidBoundArgument",
                            "MinDigits",
                            value,
                            0,
                            MaxDigits),
                        "MinDigits");
                }
                if (_minDigits != value)
                {
                    _minDigits = value;
                    // Re-renders the text so the new padding shows at once; setting the same value
                    // skips the refresh.
                    OnEditorAttached();
                }
            }
        }

        /// <summary>
        /// Found by name by component-model serialization; only a nonzero MinDigits is persisted.
        /// </summary>
        bool ShouldSerializeMinDigits()
        {
            return MinDigits != 0;
        }

        [DefaultValue(28)]
        public int MaxDigits
        {
            get => _maxDigits;
            set
            {
                // MaxDigits must stay between MinDigits and DigitFormatter.MaxAllowedDigits.
                if (value < MinDigits || value > global::DigitFormatter.MaxAllowedDigits)
                {
                    throw new ArgumentException(
                        SR.GetString(
                            "ArgumentOutOfRangeException.InvalidBoundArgument", "MaxDigits", value, MinDigits, global::DigitFormatter.MaxAllowedDigits
                            ),
                        "MaxDigits");
                }
                if (_maxDigits != value)
                {
                    _maxDigits = value;
                    OnEditorAttached();
                }
            }
        }

        /// <summary>
        /// Persists MaxDigits only when it differs from 28, matching the DefaultValue attribute
        /// above.
        /// </summary>
        bool ShouldSerializeMaxDigits()
        {
            return MaxDigits != 28;
        }

        internal decimal? Value
        {
            get
            {
                var hostValue = HostEditor.Value;
                if (hostValue.HasValue)
                {
                    hostValue = HostEditor.Value;
                    // The fraction is returned without its sign: 12.75 gives 0.75 and -3.5 gives
                    // 0.5. A host with no value yields null.
                    return Math.Abs(hostValue.Value - decimal.Truncate(hostValue.Value));
                }
                hostValue = null;
                return hostValue;
            }
        }

        internal override bool IsInteractive => true;
        internal override void OnEditorAttached()
        {
            decimal? value = HostEditor?.Value;
            if (value.HasValue)
            {
                // Rounding happens before formatting, with midpoints going away from zero, so
                // MaxDigits 2 turns 1.005 into 1.01; Math.Abs then drops the sign.
                decimal rounded = decimal.Round(value.Value, MaxDigits, MidpointRounding.AwayFromZero);
                var text = Math.Abs(rounded).ToString(CultureInfo.CurrentCulture);
                // Only the first character of the current culture's decimal separator is searched
                // for.
                var separatorIndex = text.IndexOf(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
                if (separatorIndex != -1)
                {
                    // Example with MinDigits 4: 12.3450 formats as "12.3450", the digits after the
                    // separator are "3450", trimming trailing zeros leaves "345", and padding
                    // restores "3450".
                    text = text.Substring(separatorIndex + 1).TrimEnd(new char[] {
                        '0'
                    }).PadRight(MinDigits, '0');
                    if (text.Length > MaxDigits)
                    {
                        text = text.Substring(MaxDigits);
                    }
                    TextContent = text;
                }
                else
                {
                    // Whole numbers format without a separator, so only MinDigits zeros are shown,
                    // or an empty string when MinDigits is 0.
                    TextContent = new string('0', MinDigits);
                }
            }
            else
            {
                // With no host value the field shows nothing at all, not even padding zeros.
                TextContent = string.Empty;
            }
            // The separator and integer-part fields of the owning GcNumber are re-run after this
            // field's text is set, so every part is rebuilt from the same host value.
            if (HostEditor != null)
            {
                var num2Fields = ((object)HostEditor.UiScope as GcNumber).p_ebz.m_fnm<NumberDecimalSeparatorDisplayField>();
                if (num2Fields != null)
                {
                    foreach (var item in num2Fields)
                    {
                        item.OnEditorAttached();
                    }
                }
                var intFields = ((object)HostEditor.UiScope as GcNumber).p_ebz.m_fnm<NumberIntegerPartDisplayField>();
                if (intFields != null)
                {
                    foreach (var item in intFields)
                    {
                        item.OnEditorAttached();
                    }
                }
            }
        }
        internal override void WriteXmlContent(XmlWriter xtr)
        {
            xtr.WriteStartElement("NumberDecimalPartDisplayField");
            // Invariant culture keeps the attribute text free of locale-specific digit formatting.
            xtr.WriteAttributeString("MinDigits", MinDigits.ToString(CultureInfo.InvariantCulture));
            xtr.WriteAttributeString("MaxDigits", MaxDigits.ToString(CultureInfo.InvariantCulture));
            xtr.WriteEndElement();
        }

        internal override void ReadXmlContent(XmlReader xmlRdr)
        {
            if (xmlRdr.MoveToFirstAttribute())
            {
                do
                {
                    // Attributes are applied in document order through the validating setters, so
                    // each value must fit the bounds in force when it is read; unrecognised
                    // attributes are ignored.
                    switch (xmlRdr.Name)
                    {
                        case "MinDigits":
                            MinDigits = int.Parse(xmlRdr.Value);
                            break;
                        case "MaxDigits":
                            MaxDigits = int.Parse(xmlRdr.Value);
                            break;
                        default:
                            break;
                    }
                }
                while (xmlRdr.MoveToNextAttribute());
            }
        }

        int _minDigits;
        int _maxDigits;
    }
}
