/*
 * Validates a numeric digit pattern and reduces it to digit counts and group sizes. The pattern
 * may hold only '0', '#', the group separator and at most one decimal separator. ParsePattern
 * first runs VerifyPattern, then splits the pattern at the decimal separator. It scans the integer
 * part right to left with ParseIntPartFormat and the decimal part left to right with
 * ParseDecimalPartFormat. The helpers report bad ordering with ArgumentException, which
 * ParsePattern turns into the same FormatException a failed verification raises.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal static class DigitPatternParser
{
    /// <summary>
    /// Static readonly, so both separators are read once, from the culture of whichever thread
    /// first initializes the class; later culture changes are not seen, and only the first
    /// character of each separator string is kept.
    /// </summary>
    public static readonly char GroupSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator[0];

    public static readonly char DecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

    public static readonly char ZeroDigit = '0';

    public static readonly char OptionalDigit = '#';

    /// <summary>
    /// Limit on the count of '0' and '#' characters once both kinds of separator have been removed.
    /// </summary>
    public static readonly int MaxPatternLength = 28;

    public static void ParsePattern(string pattern,
        out int minIntDigits, out int maxIntDigits, out int[] intLengths,
        out bool hasDecimalPart,
        out int minDecimalDigits, out int maxDecimalDigits)
    {
        if (!VerifyPattern(pattern))
        {
            throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", pattern));
        }
        minIntDigits = -1;
        maxIntDigits = -1;
        intLengths = null;
        hasDecimalPart = false;
        minDecimalDigits = -1;
        maxDecimalDigits = -1;

        // VerifyPattern has already rejected a second decimal separator and one at the very end,
        // so this split yields an integer part (possibly empty) and a non-empty decimal part. With
        // '.' and ',' as separators, "#,##0.00" gives minIntDigits 1, maxIntDigits 4, intLengths
        // {3, 0}, minDecimalDigits 2 and maxDecimalDigits 2.
        int decimalSeparatorIndex = pattern.IndexOf(DecimalSeparator);

        try
        {
            if (decimalSeparatorIndex == -1)
            {
                ParseIntPartFormat(
                    pattern,
                    out minIntDigits, out maxIntDigits, out intLengths);
            }
            else
            {
                hasDecimalPart = true;

                ParseIntPartFormat(
                    pattern.Substring(0, decimalSeparatorIndex),
                    out minIntDigits, out maxIntDigits, out intLengths);

                ParseDecimalPartFormat(
                  pattern.Substring(decimalSeparatorIndex + 1),
                  out minDecimalDigits, out maxDecimalDigits);
            }
        }
        catch (ArgumentException)
        {
            throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", pattern));
        }
    }
    private static bool VerifyPattern(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
        {
            return false;
        }

        int separatorIndex = pattern.IndexOf(DecimalSeparator);
        if (separatorIndex == pattern.Length - 1)
        {
            return false;
        }

        // Comparing lengths before and after removing the decimal separator counts its
        // occurrences; two or more fail.
        string intPart = pattern.Replace(DecimalSeparator.ToString(), string.Empty);
        if ((pattern.Length - intPart.Length) > 1)
        {
            return false;
        }

        // Group separators are stripped from the whole pattern here, so one placed after the
        // decimal separator passes verification and is only rejected later by
        // ParseDecimalPartFormat.
        string integerPartString = intPart.Replace(GroupSeparator.ToString(), string.Empty);
        if (integerPartString.Length <= 0 || integerPartString.Length > MaxPatternLength)
        {
            return false;
        }

        string s = integerPartString.Replace(OptionalDigit.ToString(), string.Empty);
        string tempString = s.Replace(ZeroDigit.ToString(), string.Empty);
        if (tempString.Length > 0)
        {
            return false;
        }

        return true;
    }
    private static void ParseIntPartFormat(string intPartFormat,
        out int minIntPartDigits, out int maxIntPartDigits, out int[] intPartLengths)
    {
        minIntPartDigits = 0;
        maxIntPartDigits = 0;
        List<int> intPartLengthList = new List<int>();

        int tempLength = 0;
        // Scanning from the right counts each group outward from the decimal point. A '0' met
        // after any '#' (a '0' left of a '#', as in "0#") throws, so zeros must be the rightmost
        // integer digits. A group separator throws when no digit lies between it and the previous
        // separator or the end, or when it is the first character.
        for (int i = intPartFormat.Length - 1; i >= 0; i--)
        {
            if (intPartFormat[i] == ZeroDigit)
            {
                if (maxIntPartDigits > 0)
                {
                    throw new ArgumentException("optionLength ", "optionLength");
                }
                minIntPartDigits++;
                tempLength++;
            }
            else if (intPartFormat[i] == OptionalDigit)
            {
                maxIntPartDigits++;
                tempLength++;
            }
            else if (intPartFormat[i] == GroupSeparator)
            {
                if (tempLength <= 0 || i == 0)
                {
                    throw new ArgumentException("pattern ", "pattern");
                }
                // Only completed groups are recorded; the digits left of the leftmost separator
                // are not stored. For "#,##0" the list becomes {3}, and the 0 appended after the
                // loop makes it {3, 0}.
                intPartLengthList.Add(tempLength);
                tempLength = 0;
            }
            else
            {
                throw new ArgumentException("pattern ", "pattern");
            }
        }
        // The loop counted '#' characters alone; adding the zeros makes this the total number of
        // integer digit positions.
        maxIntPartDigits = maxIntPartDigits + minIntPartDigits;

        //the rightmost number of digits for the section of digits to the right of the thousands
        //separator has no upper limit.
        intPartLengthList.Add(0);
        intPartLengths = intPartLengthList.ToArray();
    }
    private static void ParseDecimalPartFormat(string decimalPartFormat,
        out int minDecimalPartDigits, out int maxDecimalPartDigits)
    {
        minDecimalPartDigits = 0;
        maxDecimalPartDigits = 0;
        // Left to right, a '0' after any '#' throws, so decimal zeros must come first, as in
        // "00##". Any other character, a group separator included, throws as well.
        for (int i = 0; i < decimalPartFormat.Length; i++)
        {
            if (decimalPartFormat[i] == ZeroDigit)
            {
                if (maxDecimalPartDigits > 0)
                {
                    throw new ArgumentException("optionLength ", "optionLength");
                }
                minDecimalPartDigits++;
            }
            else if (decimalPartFormat[i] == OptionalDigit)
            {
                maxDecimalPartDigits++;
            }
            else
            {
                throw new ArgumentException("pattern ", "pattern");
            }
        }
        maxDecimalPartDigits = maxDecimalPartDigits + minDecimalPartDigits;
    }
}
