/*
 * Converts number and date cell type settings into Excel-style format strings and parses such
 * strings back into new cell types. NumberFormatString and DateFormatString read a cell type's
 * DisplayFieldSet when it is set, or else its FieldSet. They turn each field into format tokens,
 * and the number side builds a positive and a negative section from them. In the other direction,
 * fromFormatString handles "General" and the DBNum forms, then splits the text into sections.
 * Normalize then strips each section down to its bare token characters, which decide whether the
 * number or the date parser runs. The current culture affects the locale prefix, the decimal
 * separator and the digit grouping.
 */
using GrapeCity.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Resources;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using Color = System.Windows.Media.Color;

/// <summary>
/// Converts number and date cell type settings to and from format strings
/// similar to the ones used in Excel.
/// </summary>
internal class FormatCodeBuilder
{
    #region Initialize

    /// <summary>
    /// Token characters that mark a section as numeric when they appear outside quotes and brackets
    /// in the pattern returned by Normalize.
    /// </summary>
    static char[] _numberChars = new char[] { '#', '0', '?', '.' };
    /// <summary>
    /// Date token letters in both cases. A pattern containing any of them counts as a date; one
    /// containing both these and number characters is rejected.
    /// </summary>
    static char[] _dateChars = new char[] { 'm', 'd', 'y', 'h', 's', 'g', 'e', 'M', 'D', 'Y', 'H', 'S', 'G', 'E' };

    #endregion

    #region CultureFormatInfo

    /// <summary>
    /// Locale tag for the current culture. ja-JP gives "[$-411]" and zh-CN gives "[$-804]"; every
    /// other culture gives null, which string concatenation treats as empty.
    /// </summary>
    private static string getCulturePrefix()
    {
        var name = CultureInfo.CurrentCulture.Name;
        if (name == "en-US") { return null; }
        else if (name == "ja-JP") { return "[$-411]"; }
        else if (name == "zh-CN") { return "[$-804]"; }
        return null;
    }

    #endregion

    #region CF


    /// <summary>
    /// Maps a solid brush to an Excel colour tag when its colour exactly equals one of eight named
    /// colours (ARGB compared, so a partly transparent red gives null). Any other brush, a
    /// non-solid brush or a null brush yields null, which adds no tag. This is the reverse of
    /// getColor.
    /// </summary>
    private static string getColorCode(Brush brush)
    {
        var sb = brush as SolidColorBrush;
        if (sb != null)
        {

            Color color = (Color)DependencyObjectExtensions.GetPropertyValue(sb, SolidColorBrush.ColorProperty);
            if (color == Colors.Black) { return "[Black]"; }
            if (color == Colors.White) { return "[White]"; }
            if (color == Colors.Red) { return "[Red]"; }
            if (color == Colors.Blue) { return "[Blue]"; }
            if (color == Colors.Green) { return "[Green]"; }
            if (color == Colors.Yellow) { return "[Yellow]"; }
            if (color == Colors.Cyan) { return "[Cyan]"; }
            if (color == Colors.Magenta) { return "[Magenta]"; }
        }
        return null;
    }

    #endregion

    #region ToFormatString   
    
    /// <summary>
    /// ctb must be a NumberCellType, because any other type leaves nc null and the first member
    /// access throws. The method returns "General" when nothing was customised, a DBNum string for
    /// DBNum general patterns, null for formats it cannot express, and otherwise
    /// "positive;negative" with the same digit string in both sections.
    /// </summary>
    internal static string NumberFormatString(CellTypeBase ctb)
    {
        #region num

        var nc = ctb as NumberCellType;

        // Literal and sign text collects into the prefixes until a digit-related field is met, and
        // into the suffixes after that.
        string positivePrefix = null, negativePrefix = null;
        string positiveSuffix = null, negativeSuffix = null;
        string integerStr = null, decimalStr = null;

        bool useDecimal = false;
        string cpat = getCulturePrefix();
        bool before = true;
        // Total digit budget shared by integer and decimal parts: the decimal part may use at most
        // 28 minus the integer part's minimum digits.
        int remainder = 28;

        var df = nc.DisplayFieldSet;
        if (df != null)
        {
            foreach (var f in df.DisplayFields)
            {
                if (f is NumberDecimalGeneralFormatDisplayField)
                {
                    switch (((NumberDecimalGeneralFormatDisplayField)f).Pattern)
                    {
                        case DecimalGeneralFormat.DBNum1_G: return "[DBNum1]" + cpat + "General";
                        case DecimalGeneralFormat.DBNum2_G: return "[DBNum2]" + cpat + "General";
                        case DecimalGeneralFormat.DBNum3_G: return "[DBNum3]" + cpat + "General";
                        case DecimalGeneralFormat.DBNum4_G: return "[DBNum4]" + cpat + "General";
                        // Other general patterns and money patterns have no format-string form, so
                        // null is returned at once.
                        default: return null;
                    }

                }
                else if (f is NumberMoneyPatternDisplayField)
                {
                    return null;
                }
                else if (f is NumberLiteralDisplayField)
                {
                    var fl = ((NumberLiteralDisplayField)f);
                    // Literal text is added to both the positive and the negative affix, so it
                    // appears in both sections.
                    if (before) { positivePrefix += fl.Text; negativePrefix += fl.Text; }
                    else { positiveSuffix += fl.Text; negativeSuffix += fl.Text; }
                }
                else if (f is NumberSignDisplayField)
                {
                    var fs = ((NumberSignDisplayField)f);
                    // A sign field adds its positive pattern to the positive affix and its
                    // negative pattern to the negative affix, e.g. a NegativePattern of "-" before
                    // the integer part gives the negative prefix "-".
                    if (before) { positivePrefix += fs.PositivePattern; negativePrefix += fs.NegativePattern; }
                    else { positiveSuffix += fs.PositivePattern; negativeSuffix += fs.NegativePattern; }
                }
                else if (f is NumberIntegerPartDisplayField)
                {
                    var fi = ((NumberIntegerPartDisplayField)f);
                    // In this path grouping is switched on only when GroupSizes has more than one
                    // entry; the FieldSet path below needs just one.
                    bool groupSep = fi.GroupSizes != null && fi.GroupSizes.Count > 1;
                    // Max and min are both MinDigits, so the integer part is that many '0's plus
                    // any grouping padding built by getNumberString.
                    integerStr = getNumberString(fi.MinDigits, fi.MinDigits, groupSep, false);
                    remainder -= fi.MinDigits;
                    // Any integer, separator or decimal field switches later literal and sign
                    // fields to the suffix side.
                    before = false;
                }
                else if (f is NumberDecimalSeparatorDisplayField)
                {
                    useDecimal = true;
                    before = false;
                }
                else if (f is NumberDecimalPartDisplayField)
                {
                    var fd = ((NumberDecimalPartDisplayField)f);
                    // Both digit counts are capped by the remaining budget. Example: integer
                    // MinDigits 1, decimal MaxDigits 30 and MinDigits 2 give remainder 27 and "00"
                    // followed by 25 '#'.
                    decimalStr = getNumberString(Math.Min(fd.MaxDigits, remainder), Math.Min(fd.MinDigits, remainder), false, true);
                    before = false;
                }
            }
        }
        else
        {
            // Without a display field set, an unchanged field set means the default format.
            if (!nc.IsFieldSetChanged) { return "General"; }
            var fs = nc.FieldSet;
            if (fs.SignPrefix != null) { positivePrefix = fs.SignPrefix.PositivePattern; negativePrefix = fs.SignPrefix.NegativePattern; }
            if (fs.SignSuffix != null) { positiveSuffix = fs.SignSuffix.PositivePattern; negativeSuffix = fs.SignSuffix.NegativePattern; }
            if (fs.IntegerPart != null)
            {
                integerStr = getNumberString(fs.IntegerPart.MinDigits, fs.IntegerPart.MinDigits, (fs.IntegerPart.GroupSizes != null) && (fs.IntegerPart.GroupSizes.Count > 0), false);
                remainder -= fs.IntegerPart.MinDigits;
            }
            if (fs.DecimalSeparator != null) { useDecimal = true; }
            if (fs.DecimalPart != null)
            { decimalStr = getNumberString(Math.Min(fs.DecimalPart.MaxDigits, remainder), Math.Min(fs.DecimalPart.MinDigits, remainder), false, true); }
        }
        // The culture's decimal separator is inserted only when a separator field was seen and the
        // decimal string is non-empty. Example: "0" with "00" gives "0.00" in en-US; an empty
        // decimal string drops the separator.
        string positiveNum = string.IsNullOrEmpty(decimalStr) ? integerStr : integerStr + (useDecimal ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : string.Empty) + decimalStr;
        // The colour tag goes at the start of the negative section only.
        string numColor = getColorCode(nc.NegativeForeground);
        // {1}{0}{2} is the positive section and {5}{3}{0}{4} the negative one. Null arguments
        // format as empty, so unused affixes vanish. Example: integer "0" and negative prefix "-"
        // give 0;"-"0.
        string numStr = "{1}{0}{2};{5}{3}{0}{4}";
        numStr = string.Format(numStr, positiveNum, string.IsNullOrEmpty(positivePrefix) ? null : "\"" + positivePrefix + "\"",
             string.IsNullOrEmpty(positiveSuffix) ? null : "\"" + positiveSuffix + "\"",
             string.IsNullOrEmpty(negativePrefix) ? null : "\"" + negativePrefix + "\"",
             string.IsNullOrEmpty(negativeSuffix) ? null : "\"" + negativeSuffix + "\"",
             numColor);
        #endregion

        return numStr;
    }

    /// <summary>
    /// Builds a digit placeholder string. Negative counts give an empty string. After the decimal
    /// point it writes min '0's then max-min '#'. Before the point it writes min '0's, then pads
    /// and inserts culture group separators when grouping is on.
    /// </summary>
    private static string getNumberString(int max, int min, bool groupSep, bool afterDecimal)
    {
        if (max < 0 || min < 0) { return string.Empty; }
        var sb = new StringBuilder();
        if (afterDecimal)
        {
            // after decimal point
            sb.Append('0', min);
            // Optional trailing decimal digits are written as '#'.
            sb.Append('#', max - min);
        }
        else
        {
            // before decimal point
            // min
            sb.Append('0', min);

            // separater
            int separaterSpace = 0;
            if (groupSep && !afterDecimal)
            {
                var groupSizes = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSizes;
                // Only the first group size of the culture is used, and it applies to every group.
                separaterSpace = groupSizes.Length > 0 ? groupSizes[0] : 0;
            }

            if (separaterSpace > 0)
            {
                // The string is padded with leading '#' to one more than the group size so that at
                // least one separator appears. Example: min 1 with size 3 gives "###0".
                if (sb.Length < separaterSpace + 1)
                {
                    sb.Insert(0, "#", separaterSpace + 1 - sb.Length);
                }

                // Separators are inserted from the right every group size. Example: "###0" becomes
                // "#,##0"; seven zeros become "0,000,000" after inserts at 4 and 1.
                int i = sb.Length - separaterSpace;
                while (i > 0)
                {
                    sb.Insert(i, CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator);
                    i -= separaterSpace;
                }
            }
        }

        return sb.ToString();
    }
    
    /// <summary>
    /// ctb must be a DateTimeCellType. Each field is turned into Excel date tokens in order, with
    /// literal text in double quotes. Minutes and months both use m or mm, and the parser tells
    /// them apart by context. Any era field makes the result start with "[$-411]".
    /// </summary>
    internal static string DateFormatString(CellTypeBase ctb)
    {
        #region d
        var dc = ctb as DateTimeCellType;

        bool hasEra = false;
        var sb = new StringBuilder();

        // The display field set is preferred because it carries leading-zero and pattern details
        // that the plain FieldSet path writes with fixed widths.
        var df = dc.DisplayFieldSet;
        if (df != null)
        {
            foreach (var f in df.DisplayFields)
            {
                if (f is DateLiteralDisplayField)
                {
                    // Literal text is wrapped in quotes so that letters in it are not read as date
                    // tokens.
                    sb.Append('"');
                    sb.Append(f.Text);
                    sb.Append('"');
                }
                else if (f is DateEraDisplayField)
                {
                    var pattern = ((DateEraDisplayField)f).Pattern;
                    switch (pattern)
                    {
                        case EraPattern.EraName: sb.Append("ggg"); break;
                        case EraPattern.AbbreviatedEraName: sb.Append("gg"); break;
                        case EraPattern.Symbol: sb.Append("g"); break;
                    }
                    // Era usage is recorded so that the Japanese locale tag can be added once the
                    // loop ends.
                    hasEra = true;
                }
                else if (f is DateEraYearDisplayField)
                {
                    if (((DateEraYearDisplayField)f).ShowLeadingZero) { sb.Append("ee"); }
                    else { sb.Append("e"); }
                    hasEra = true;
                }
                else if (f is DateADDisplayField)
                {
                    sb.Append('"');
                    sb.Append(f.Text);
                    sb.Append('"');
                }
                else if (f is DateYearDisplayField)
                {
                    // Any digit setting other than four-digit is written as a two-digit year.
                    if (((DateYearDisplayField)f).YearDigit == YearDigitType.FourDigitYear) { sb.Append("yyyy"); }
                    else { sb.Append("yy"); }
                }
                else if (f is DateMonthDisplayField)
                {
                    var pattern = ((DateMonthDisplayField)f).Pattern;
                    switch (pattern)
                    {
                        case MonthPattern.MonthName: sb.Append("mmmm"); break;
                        case MonthPattern.AbbreviatedMonthName: sb.Append("mmm"); break;
                        case MonthPattern.Number:
                            {
                                // Only the numeric month pattern honours ShowLeadingZero; month
                                // names use fixed token lengths.
                                if (((DateMonthDisplayField)f).ShowLeadingZero) { sb.Append("mm"); }
                                else { sb.Append("m"); }
                                break;
                            }
                    }
                }
                else if (f is DateDayDisplayField)
                {
                    if (((DateDayDisplayField)f).ShowLeadingZero) { sb.Append("dd"); }
                    else { sb.Append("d"); }
                }
                else if (f is DateWeekdayDisplayField)
                {
                    var pattern = ((DateWeekdayDisplayField)f).Pattern;
                    switch (pattern)
                    {
                        // Weekdays are written with 'a' tokens: four for the full name and three
                        // for the abbreviation.
                        case WeekdayPattern.WeekdayName: sb.Append("aaaa"); break;
                        case WeekdayPattern.AbbreviatedWeekdayName: sb.Append("aaa"); break;
                    }
                }
                else if (f is DateHourDisplayField)
                {
                    if (((DateHourDisplayField)f).ShowLeadingZero) { sb.Append("hh"); }
                    else { sb.Append("h"); }
                }
                else if (f is DateAmPmDisplayField)
                {
                    // The full AM/PM token is always written. Its presence is what makes the
                    // parser read 'h' as a 12-hour field.
                    sb.Append("AM/PM");
                }
                else if (f is DateShortHourDisplayField)
                {
                    if (((DateShortHourDisplayField)f).ShowLeadingZero) { sb.Append("hh"); }
                    else { sb.Append("h"); }
                }
                else if (f is DateMinuteDisplayField)
                {
                    // Minutes share the m/mm tokens with months; on parsing they are taken as
                    // minutes when they follow an hour or come before seconds.
                    if (((DateMinuteDisplayField)f).ShowLeadingZero) { sb.Append("mm"); }
                    else { sb.Append("m"); }
                }
                else if (f is DateSecondDisplayField)
                {
                    if (((DateSecondDisplayField)f).ShowLeadingZero) { sb.Append("ss"); }
                    else { sb.Append("s"); }
                }
            }

        }
        else
        {
            var fs = dc.FieldSet;
            // A missing FieldSet is replaced by a new default DateFieldSet so the loop has
            // something to walk.
            if (fs == null) fs = new DateFieldSet();
            foreach (var f in fs.Fields)
            {
                if (f is DateLiteralField)
                {
                    sb.Append('"');
                    sb.Append(((DateLiteralField)f).Text);
                    sb.Append('"');
                }
                else if (f is DateEraField)
                {
                    var pattern = ((DateEraField)f).Pattern;
                    switch (pattern)
                    {
                        case EraPattern.EraName: sb.Append("ggg"); break;
                        case EraPattern.AbbreviatedEraName: sb.Append("gg"); break;
                        case EraPattern.Symbol: sb.Append("g"); break;
                    }
                    hasEra = true;
                }
                else if (f is DateEraYearField)
                {
                    // The FieldSet path writes fixed widths: a single 'e' here, and single m and d
                    // or doubled hh, mm and ss below.
                    sb.Append("e");
                    hasEra = true;
                }
                else if (f is DateYearField)
                {
                    if (((DateYearField)f).YearDigit == YearDigitType.FourDigitYear) { sb.Append("yyyy"); }
                    else { sb.Append("yy"); }
                }
                else if (f is DateMonthField)
                {
                    var pattern = ((DateMonthField)f).Pattern;
                    switch (pattern)
                    {
                        case MonthPattern.MonthName: sb.Append("mmmm"); break;
                        case MonthPattern.AbbreviatedMonthName: sb.Append("mmm"); break;
                        case MonthPattern.Number: sb.Append("m"); break;
                    }
                }
                else if (f is DateDayField)
                {
                    sb.Append("d");
                }
                else if (f is DateHourField)
                {
                    sb.Append("hh");
                }
                else if (f is DateAmPmField)
                {
                    sb.Append("AM/PM");
                }
                else if (f is DateShortHourField)
                {
                    sb.Append("hh");
                }
                else if (f is DateMinuteField)
                {
                    sb.Append("mm");
                }
                else if (f is DateSecondField)
                {
                    sb.Append("ss");
                }
            }
        }

        // The era prefix is fixed to ja-JP whatever the current culture is.
        if (hasEra)
        {
            sb.Insert(0, "[$-411]");
        }
        return sb.ToString();
        #endregion
    }
    

    #endregion

    #region FromFormatString
    #region FromFormatStringImpl

    /// <summary>
    /// formatString must not be null. The result is null for "General" and for anything the field
    /// sets cannot represent, such as text '@', conditions, mixed date and number tokens, or
    /// percent, exponent and fraction characters in number sections.
    /// </summary>
    private static CellTypeBase fromFormatString(string formatString)
    {
        var fs = formatString;

        if (string.CompareOrdinal(fs, "General") == 0) { return null; }

        if (fs.StartsWith("[DBNum"))
        {
            // DBNum formats are accepted only under the ja-JP culture and only in the four exact
            // forms written by NumberFormatString there.
            if (CultureInfo.CurrentCulture.Name != "ja-JP") { return null; }
            string pattern = null;
            if (fs == "[DBNum1][$-411]General") { pattern = "[DBNum1]G"; }
            else if (fs == "[DBNum2][$-411]General") { pattern = "[DBNum2]G"; }
            else if (fs == "[DBNum3][$-411]General") { pattern = "[DBNum3]G"; }
            else if (fs == "[DBNum4][$-411]General") { pattern = "[DBNum4]G"; }
            if (pattern != null)
            {
                var n = new NumberCellType();
                // Builds a display field set from the DBNum pattern with "-" as the negative sign,
                // and sets the integer digit limit to the same 28-digit maximum used elsewhere.
                n.DisplayFieldSet = new NumberDisplayFieldSet(pattern, "", "", "-", "");
                if ((n.FieldSet != null) && (n.FieldSet.IntegerPart != null))
                    n.FieldSet.IntegerPart.MaxDigits = 28;
                return n;
            }

            return null;
        }

        // Sections are split at unquoted, unescaped semicolons. The first section decides the
        // type.
        var fss = SplitPattern(fs);
        string valueStr = fss[0], pp;
        // Normalize strips fill and padding directives from valueStr. pp receives only the bare
        // characters outside quotes and brackets, and a false return rejects the whole format.
        if (!Normalize(ref valueStr, out pp)) return null;

        bool isNum = pp.IndexOfAny(_numberChars) != -1;
        bool isDate = pp.IndexOfAny(_dateChars) != -1;
        // For dates only the first section is used; any further sections are ignored.
        if (isDate && !isNum) return fromFormatString_Date(valueStr, pp);

        if (isNum && !isDate)
        {
            if (fss.Length == 1)
            {
                // One number section: percent, exponent and fraction markers in the bare pattern
                // cannot be mapped, so they reject the format.
                if (pp.IndexOfAny(new char[] { '%', 'E', 'e', '/' }) != -1) return null;
                return fromFormatString_Number(valueStr);
            }
            else
            {
                string negativeStr_p;
                // The second section becomes the negative format; a third or later section is
                // ignored.
                var negativeStr_ValueStr = fss[1];
                if (!Normalize(ref negativeStr_ValueStr, out negativeStr_p)) return null;
                if (pp.IndexOfAny(_numberChars) == -1) return null;
                if (negativeStr_p.IndexOfAny(new char[] { '%', 'E', 'e', '/' }) != -1) return null;
                return fromFormatString_Number(valueStr, negativeStr_ValueStr);
            }
        }

        return null;
    }

    /// <summary>
    /// Single-section number format: the negative format is taken to be the positive one with "-"
    /// in front of its prefix. Example: "$#,##0.00" gives prefix "$", digits "#,##0.00" and
    /// negative prefix "-$".
    /// </summary>
    private static CellTypeBase fromFormatString_Number(string positiveStr)
    {
        string positiveStr_valuePart, positiveStr_patternPart, positiveStr_color;
        Brush negativeStr_color;
        if (!parsePlainNumberFormat(positiveStr, out positiveStr_valuePart, out positiveStr_patternPart,
            out positiveStr_color, out negativeStr_color))
            return null;

        // A colour tag in a single-section format has no negative section to attach to, so the
        // format is rejected.
        if (negativeStr_color != null) return null;

        // The parser's outputs, in order, are the prefix text, the digit string and the suffix
        // text, and createNumberCellType receives them in that order.
        return createNumberCellType(positiveStr_patternPart, positiveStr_valuePart, "-" + positiveStr_valuePart,
            positiveStr_color, positiveStr_color, null);
    }
    /// <summary>
    /// Two-section number format: both sections are parsed, the positive one must carry no colour
    /// tag, and their digit strings must match exactly.
    /// </summary>
    private static CellTypeBase fromFormatString_Number(string positiveStr, string negativeStr)
    {
        string positiveStr_valuePart, positiveStr_patternPart, positiveStr_color;
        Brush negativeStr_nouse;
        if (!parsePlainNumberFormat(positiveStr, out positiveStr_valuePart, out positiveStr_patternPart,
            out positiveStr_color, out negativeStr_nouse))
            return null;
        if (negativeStr_nouse != null) return null;

        string negativeStr_valuePart, negativeStr_patternPart, negativeStr_color;
        Brush negativeStr_color2;
        if (!parsePlainNumberFormat(negativeStr, out negativeStr_valuePart, out negativeStr_patternPart,
            out negativeStr_color, out negativeStr_color2))
            return null;

        // The cell type holds a single digit layout for both signs. Example: "0.00;-0.0" is
        // rejected because "0.00" differs from "0.0".
        if (string.CompareOrdinal(positiveStr_patternPart, negativeStr_patternPart) != 0) return null;

        CellTypeBase result = createNumberCellType(positiveStr_patternPart, positiveStr_valuePart, negativeStr_valuePart,
            positiveStr_color, negativeStr_color, negativeStr_color2);
       
        return result;
    }
    /// <summary>
    /// Reads one number section left to right. Text before the first digit becomes the prefix,
    /// which is returned in value. Digit characters go into the digit string, returned in pattern.
    /// Text after the digits becomes the suffix, returned in color. A bracketed colour name is
    /// returned as a brush in negativeColor.
    /// </summary>
    private static bool parsePlainNumberFormat(string source, out string value, out string pattern,
        out string color, out Brush negativeColor)
    {
        value = null; pattern = null; color = null; negativeColor = null;
        StringBuilder patternSb = new StringBuilder();
        StringBuilder valueSb = new StringBuilder();
        StringBuilder colorSb = new StringBuilder();
        // appendTarget starts at the prefix builder and moves to the suffix builder at the first
        // digit or decimal point.
        StringBuilder appendTarget = patternSb;
        bool decimalPointReached = false;
        bool escaped = false;

        for (int i = 0; i < source.Length; i++)
        {
            // Quotes are not copied; they only switch between literal text and tokens, and quoted
            // text goes to the current prefix or suffix.
            if (source[i] == '"')
            {
                // toggle escape state
                escaped = !escaped;
            }
            else if (escaped)
            {
                appendTarget.Append(source[i]);
            }
            else if (source[i] == '\\')
            {
                // escaped character
                ++i;
                if (i < source.Length)
                {
                    appendTarget.Append(source[i]);
                }
            }
            else
            {
                char ch = source[i];
                // '?' is treated as '#', so space-padded digit placeholders become optional
                // digits.
                if (ch == '?') ch = '#';

                switch (ch)
                {
                    case '#':
                    case '0':
                        // Each digit clears the suffix, so literal text between digit runs is
                        // discarded. Example: in "0 0" the space is dropped.
                        appendTarget = colorSb;
                        appendTarget.Clear();
                        valueSb.Append(ch);
                        break;

                    // Only the first decimal point counts; later points are ignored.
                    case '.':
                        if (!decimalPointReached)
                        {
                            decimalPointReached = true;
                            appendTarget = colorSb;
                            appendTarget.Clear();
                            valueSb.Append(ch);
                        }
                        break;

                    // A comma counts as a grouping mark only after a digit and before any suffix
                    // text; otherwise it is literal text.
                    case ',':
                        if (valueSb.Length > 0 && colorSb.Length == 0)
                        {
                            valueSb.Append(ch);
                        }
                        else
                        {
                            appendTarget.Append(ch);
                        }
                        break;

                    case '[':
                        if (i + 1 >= source.Length)
                            return false;
                        // IndexOf returns -1 when there is no closing bracket, which this check
                        // turns into a rejection.
                        int endOfBlacket = source.IndexOf(']', i);
                        if (endOfBlacket <= i)
                            return false;

                        char tag = source[i + 1];
                        // A "[$symbol-locale]" block adds only the symbol to the current text.
                        // "[$-411]" has an empty symbol and adds nothing.
                        if (tag == '$')
                        {
                            // currency symbol of [$symbol-locale]
                            int endOfCurrency = source.IndexOf('-', i);
                            if (endOfCurrency <= i + 1) return false;
                            if (endOfBlacket <= endOfCurrency) return false;
                            string currencySymbol = source.Substring(i+2, endOfCurrency - i - 2);
                            appendTarget.Append(currencySymbol);
                        }
                        else
                        {
                            // Any other bracket must hold one of the eight colour names or nothing
                            // at all; an unknown name rejects the section. When several appear,
                            // the last one wins.
                            var color2 = source.Substring(i + 1, endOfBlacket - i - 1);
                            if (!getColor(color2, out negativeColor))
                            { return false; }
                        }
                        // Jumps past the closing bracket; the loop increment then moves on to the
                        // next character.
                        i = endOfBlacket;
                        break;

                    case '-':
                    case '/':
                    case ' ':
                    default:
                        appendTarget.Append(ch);
                        break;
                }
            }
        }

        value = patternSb.ToString();
        color = colorSb.ToString();
        pattern = valueSb.ToString();
        return true;
    }
    /// <summary>
    /// Builds a number cell type from digits and affix texts, then applies the bracket colour brush
    /// when one was given.
    /// </summary>
    private static CellTypeBase createNumberCellType(string digitPattern, string valuePattern, string lastRule,
        string positiveColor, string negativeColor, Brush negativeSpecified)
    {
        var result = new NumberCellType();
        result.FieldSet = new NumberFieldSet(digitPattern, valuePattern, positiveColor, lastRule, negativeColor);
        if (negativeSpecified != null) { result.NegativeForeground = negativeSpecified; }
        // The integer part gets the 28-digit limit, and its group sizes are cut to their first
        // entry, matching the single group size that getNumberString writes.
        if (result.FieldSet.IntegerPart != null)
        {
            result.FieldSet.IntegerPart.MaxDigits = 28;
            var groupSizes = result.FieldSet.IntegerPart.GroupSizes;
            if (groupSizes != null && groupSizes.Count > 1)
            {
                for (int i = groupSizes.Count - 1; i >= 1; --i)
                {
                    groupSizes.RemoveAt(i);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Turns one normalized date section into matching FieldSet and DisplayFieldSet lists. Runs of
    /// the same letter become fields. Other characters, quoted text and escaped characters collect
    /// as literal text, which is flushed before each field and at the end. lastPattern is the bare
    /// pattern from Normalize.
    /// </summary>
    private static CellTypeBase fromFormatString_Date(string valueStr, string lastPattern)
    {
        // The three locale tags are removed; any other bracket, such as elapsed time or colour,
        // rejects the format below.
        if (valueStr.IndexOf('[') != -1)
        {
            // [$-409] is not supported in fieldset
            valueStr = valueStr.Replace("[$-409]", "");
            valueStr = valueStr.Replace("[$-411]", "");
            valueStr = valueStr.Replace("[$-804]", "");
        }

        // Hours are 12-hour only when an A/P or AM/PM marker appears anywhere in the section.
        bool is12HourClock = lastPattern.Contains("A/P") || lastPattern.Contains("AM/PM");

        var fs = new DateFieldSet();
        var dfs = new DateDisplayFieldSet();
        bool escaped = false;
        var sb = new StringBuilder();
        // Set after an hour field so that the next 'm' run becomes minutes. It is cleared only
        // when an 'm' run uses it, so it carries across other fields in between.
        bool nextMonthIsMinute = false;

        for (int i = 0; i < valueStr.Length; i++)
        {
            if (valueStr[i] == '"')
            {
                // toggle escape state
                escaped = !escaped;
            }
            else if (escaped)
            {
                sb.Append(valueStr[i]);
            }
            else if (valueStr[i] == '\\')
            {
                // escaped character
                ++i;
                if (i < valueStr.Length)
                {
                    sb.Append(valueStr[i]);
                }
            }
            else if (valueStr[i] == '[')
            {
                // unsupported
                return null;
            }
            else
            {
                char ch = valueStr[i];
                switch (ch)
                {
                    case 'y':
                    case 'm':
                    case 'd':
                    case 'h':
                    case 's':
                    case 'g':
                    case 'e':
                    case 'a':
                    case 'A':
                        {
                            DateField f = null;
                            DateDisplayField df = null;

                            if (ch == 'A')
                            {
                                // 'A' is matched only as exact "A/P" or "AM/PM". An 'A' not
                                // followed by either leaves both fields null and is kept as
                                // literal text.
                                if (string.Compare(valueStr, i, "A/P", 0, 3, StringComparison.Ordinal) == 0)
                                {
                                    f = new DateAmPmField(AmPmPattern.AbbreviatedAmPmDesignator, "A", "P");
                                    df = new DateAmPmDisplayField(AmPmPattern.AbbreviatedAmPmDesignator, "A", "P");
                                    i += 2;
                                }
                                else if (string.Compare(valueStr, i, "AM/PM", 0, 5, StringComparison.Ordinal) == 0)
                                {
                                    f = new DateAmPmField(AmPmPattern.AmPmDesignator, "AM", "PM");
                                    df = new DateAmPmDisplayField(AmPmPattern.AmPmDesignator, "AM", "PM");
                                    i += 4;
                                }
                            }
                            else
                            {
                                // Counts how many times the same letter repeats. Example: "mmmm"
                                // gives length 4.
                                int length = 1;
                                for (int j = i + 1; j < valueStr.Length; ++j)
                                {
                                    if (valueStr[j] != ch)
                                        break;

                                    ++length;
                                }

                                if (ch == 'm')
                                {
                                    // 'n' is the internal code for minutes that createDateFields
                                    // understands.
                                    if (nextMonthIsMinute)
                                    {
                                        ch = 'n';
                                        nextMonthIsMinute = false;
                                    }
                                    else if (i+length < valueStr.Length)
                                    {
                                        // Looks at the rest of the section. If the next date
                                        // letter outside quotes and brackets is 's', the run is
                                        // minutes. Example: in "mm:ss" it is minutes; in
                                        // "yyyy/mm/dd" the next letter is 'd', so it is a month.
                                        string valueStr2 = valueStr.Substring(i+length);
                                        string lastPattern2;
                                        // A false return leaves lastPattern2 empty, so the run
                                        // stays a month.
                                        Normalize(ref valueStr2, out lastPattern2);
                                        if (lastPattern2 != null && lastPattern2.Length > 0)
                                        {
                                            int ci = lastPattern2.IndexOfAny(new char[] { 'y', 'm', 'd', 'h', 's', 'g', 'e', 'a', 'A' });
                                            if (ci != -1)
                                            {
                                                if (lastPattern2[ci] == 's')
                                                {
                                                    ch = 'n';
                                                }
                                            }
                                        }
                                    }
                                }
                                // Without an AM/PM marker the hour field is 24-hour ('H'); with
                                // one it stays 12-hour ('h').
                                if (ch == 'h' && is12HourClock == false) ch = 'H';

                                // The index skips the rest of the run; the loop increment then
                                // steps past its last letter.
                                createDateFields(ch, length, out f, out df);
                                if (f != null || df != null)
                                    i += length - 1;
                            }

                            if (f != null || df != null)
                            {
                                // Pending literal text is flushed first so that fields keep their
                                // order. Both lists receive the same literal.
                                if (sb.Length > 0)
                                {
                                    var s = sb.ToString();
                                    fs.Fields.Add(new DateLiteralField(s));
                                    dfs.DisplayFields.Add(new DateLiteralDisplayField(s));
                                    sb.Clear();
                                }

                                if (f != null)
                                {
                                    fs.Fields.Add(f);
                                }

                                if (df != null)
                                {
                                    dfs.DisplayFields.Add(df);
                                }
                                // Only hour fields arm minute detection for the next 'm' run.
                                if (ch == 'H' || ch == 'h') nextMonthIsMinute = true;
                            }
                            else sb.Append(ch);
                        }
                        break;

                    default:
                        sb.Append(ch);
                        break;
                }
            }
        }
        // Literal text at the end of the section is added as a final literal field.
        if (sb.Length > 0)
        {
            var s = sb.ToString();
            fs.Fields.Add(new DateLiteralField(s));
            dfs.DisplayFields.Add(new DateLiteralDisplayField(s));
            sb.Clear();
        }

        return new DateTimeCellType()
        {
            FieldSet = fs,
            DisplayFieldSet = dfs,
        };
    }

    /// <summary>
    /// Builds the matching field and display field for a letter run. Lengths map as in Excel: y up
    /// to 2 is a two-digit year and 3 or more is four digits. m 1-2 is a number (2 adds a leading
    /// zero), 3 or 5 an abbreviated name, and 4 or 6+ a full name. g 1, 2 or 3+ is symbol,
    /// abbreviated name or full name. For e, n, H, h and s, a length above 1 adds a leading zero.
    /// </summary>
    private static void createDateFields(char ch, int length, out DateField field, out DateDisplayField displayField)
    {
        field = null; displayField = null;
        switch (ch)
        {
            case 'y':
                {
                    if (length <= 2)
                    {
                        field = new DateYearField(YearDigitType.TwoDigitYear);
                        displayField = new DateYearDisplayField(true, YearDigitType.TwoDigitYear);
                    }
                    else
                    {
                        field = new DateYearField(YearDigitType.FourDigitYear);
                        displayField = new DateYearDisplayField(true, YearDigitType.FourDigitYear);
                    }
                    break;
                }
            case 'n':  // internal representation of minute
                {
                    field = new DateMinuteField();
                    displayField = new DateMinuteDisplayField(length > 1);
                    break;
                }
            case 'g':
                {
                    if (length == 1)
                    {
                        field = new DateEraField(EraPattern.Symbol);
                        displayField = new DateEraDisplayField(EraPattern.Symbol);
                    }
                    else if (length == 2)
                    {
                        field = new DateEraField(EraPattern.AbbreviatedEraName);
                        displayField = new DateEraDisplayField(EraPattern.AbbreviatedEraName);
                    }
                    else
                    {
                        field = new DateEraField(EraPattern.EraName);
                        displayField = new DateEraDisplayField(EraPattern.EraName);
                    }
                    break;
                }
            case 'e':
                {
                    field = new DateEraYearField();
                    displayField = new DateEraYearDisplayField(length > 1);
                    break;
                }
            case 'm':
                {
                    if (length <= 2)
                    {
                        field = new DateMonthField(MonthPattern.Number);
                        displayField = new DateMonthDisplayField(length == 2, MonthPattern.Number);
                    }
                    else if (length == 3 || length == 5)
                    {
                        field = new DateMonthField(MonthPattern.AbbreviatedMonthName);
                        displayField = new DateMonthDisplayField(true, MonthPattern.AbbreviatedMonthName);
                    }
                    else
                    {
                        field = new DateMonthField(MonthPattern.MonthName);
                        displayField = new DateMonthDisplayField(true, MonthPattern.MonthName);
                    }
                    break;
                }
            case 'd':
                {
                    // For d, lengths 1-2 give the day number; 3 gives the abbreviated weekday and
                    // 4 or more the full weekday name.
                    if (length <= 2)
                    {
                        field = new DateDayField();
                        displayField = new DateDayDisplayField(length == 2);
                    }
                    else
                    {
                        // Weekdays have no data field, only a display field, so they affect
                        // display but not input.
                        field = null;
                        displayField = new DateWeekdayDisplayField(length == 3 ? WeekdayPattern.AbbreviatedWeekdayName : WeekdayPattern.WeekdayName);
                    }
                    break;
                }
            case 'a':
                {
                    // One or two 'a' letters are literal text; three or more are a weekday, as
                    // with 'd'.
                    if (length <= 2)
                    {
                        field = new DateLiteralField(length == 1 ? "a" : "aa");
                        displayField = new DateLiteralDisplayField(length == 1 ? "a" : "aa");
                    }
                    else
                    {
                        field = null;
                        displayField = new DateWeekdayDisplayField(length == 3 ? WeekdayPattern.AbbreviatedWeekdayName : WeekdayPattern.WeekdayName);
                    }
                    break;
                }
            case 'H':
                {
                    field = new DateHourField();
                    displayField = new DateHourDisplayField(length > 1);
                    break;
                }
            case 'h':
                {
                    field = new DateShortHourField();
                    displayField = new DateShortHourDisplayField(length > 1);
                    break;
                }
            case 's':
                {
                    field = new DateSecondField();
                    displayField = new DateSecondDisplayField(length > 1);
                    break;
                }
        }
    }

    #endregion
    #region Pattern Parser


    /// <summary>
    /// ドキュメントの指定に従って文字列を分割
    /// </summary>
    private static string[] SplitPattern(string format)
    {
        // Fast path: without a semicolon the whole string is the only section.
        if (format.IndexOf(';') == -1)
        {
            return new string[] { format };
        }
        var list = new List<string>();
        StringBuilder sbuilder = new StringBuilder();
        bool escapeMode = false;
        // Quotes and backslashes are kept in the sections, because later parsing relies on them to
        // tell literal text from tokens.
        for (int i = 0; i < format.Length; i++)
        {
            if (format[i] == '"')
            {
                sbuilder.Append(format[i]);
                escapeMode = !escapeMode;
            }
            else
            {
                if (escapeMode) sbuilder.Append(format[i]);
                else if (format[i] == '\\')
                {
                    // An escaped character, including ';', is copied with its backslash and never
                    // splits.
                    sbuilder.Append(format[i]);
                    i++;
                    if (i < format.Length)
                    {
                        sbuilder.Append(format[i]);
                    }
                }
                else if (format[i] == ';')
                {
                    // Empty sections are kept. Example: "0;;" gives "0", "" and "".
                    list.Add(sbuilder.ToString());
                    sbuilder.Clear();
                }
                else sbuilder.Append(format[i]);
            }
        }
        // The text after the last semicolon is always added, even when empty.
        list.Add(sbuilder.ToString());
        return list.ToArray();

    }

    /// <summary>
    /// Rewrites formatString to drop fill ('*') and padding ('_') directives together with the
    /// character each one takes. patternString is built from the characters outside quotes and
    /// brackets that are not escaped. Returns false for text formats ('@') and conditional sections
    /// such as "[&gt;100]".
    /// </summary>
    private static bool Normalize(ref string formatString, out string patternString)
    {
        bool escape = false;
        bool blacketmode = false;

        // patternString is empty until the end, so a false return leaves it empty.
        patternString = string.Empty;
        StringBuilder sbuilder = new StringBuilder();
        StringBuilder sbuilder2 = new StringBuilder();
        for (int i = 0; i < formatString.Length; i++)
        {
            if (formatString[i] == '"')
            {
                sbuilder.Append(formatString[i]);
                escape = !escape;
            }
            else
            {
                if (escape) sbuilder.Append(formatString[i]);
                else
                {
                    switch (formatString[i])
                    {
                        // The skipped next character is the fill or width character, which carries
                        // no formatting meaning here.
                        case '*':
                        case '_':
                            i++;
                            break;

                        case '@':
                            return false;

                        case '[':
                            if (i + 1 < formatString.Length)
                            {
                                var nc = formatString[i + 1];
                                // A bracket starting with a comparison sign is a condition, which
                                // the cell types cannot represent.
                                if (nc == '>' || nc == '=' || nc == '<')
                                    return false;
                            }
                            sbuilder.Append(formatString[i]);
                            // Characters inside brackets stay in formatString but are kept out of
                            // patternString, so locale and colour tags do not count as tokens.
                            blacketmode = true;
                            break;

                        case ']':
                            sbuilder.Append(formatString[i]);
                            blacketmode = false;
                            break;

                        // An escaped character stays in formatString with its backslash but is
                        // kept out of patternString.
                        case '\\':
                            sbuilder.Append(formatString[i]);
                            i++;
                            if (i < formatString.Length)
                            {
                                sbuilder.Append(formatString[i]);
                            }
                            break;

                        default:
                            sbuilder.Append(formatString[i]);
                            if (!blacketmode)
                            {
                                sbuilder2.Append(formatString[i]);
                            }
                            break;
                    }
                }
            }
        }
        // Quotes, escapes and brackets are kept, so callers can still find literals and tags in
        // the rewritten string.
        formatString = sbuilder.ToString();
        patternString = sbuilder2.ToString();
        return true;
    }
    /// <summary>
    /// Maps a bracket colour name to a brush. The match is case-sensitive and uses the same eight
    /// names that getColorCode writes.
    /// </summary>
    private static bool getColor(string str, out Brush brush)
    {
        brush = null;
        // An empty name is not an error; it yields no brush.
        if (string.IsNullOrEmpty(str)) return true;
        switch (str)
        {
            case "Black": brush = Brushes.Black; break;
            case "White": brush = Brushes.White; break;
            case "Red": brush = Brushes.Red; break;
            case "Blue": brush = Brushes.Blue; break;
            case "Green": brush = Brushes.Green; break;
            case "Yellow": brush = Brushes.Yellow; break;
            case "Cyan": brush = Brushes.Cyan; break;
            case "Magenta": brush = Brushes.Magenta; break;
            // Unknown names return false, which makes parsePlainNumberFormat reject the section.
            default:
                return false;
        }
        return true;
    }

    #endregion
    #endregion
}
