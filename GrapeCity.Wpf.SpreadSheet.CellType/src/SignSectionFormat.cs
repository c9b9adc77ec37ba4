/*
 * Parses a sign-section pattern into either literal text or a fill character, and renders it as
 * display text. Parse splits the pattern with the shared pattern matcher. It picks Fill when
 * exactly one fill match occurs, and otherwise takes Literal from the first match. FormatDisplay
 * then either returns the text unchanged or repeats the fill character across the number's digit
 * slots.
 */
using System;
using System.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Views;
internal class SignSectionFormat : NumberFormatBase
{
    /// <summary>
    /// Returns null for a null or empty pattern; a second fill match throws FormatException.
    /// </summary>
    public static SignSectionFormat Parse(string pattern)
    {
        if (string.IsNullOrEmpty(pattern))
        {
            return null;
        }
        PatternMatcher.PatternMatchCollection matches = NumberFormatBase.PatternParser.Matcher.FindAll(pattern);
        PatternMatcher.PatternMatch fillMatch = null;
        for (int index = 0; index < matches.Count; index++)
        {
            if (matches[index].MatchKind == NumberFormatBase.PatternParser.FillMatchKind)
            {
                if (fillMatch == null)
                {
                    fillMatch = matches[index];
                }
                else
                {
                    throw new FormatException("Have more filling sting in the pattern.");
                }
            }
        }
        if (fillMatch != null)
        {
            return new SignSectionFormat(NumberFormatBase.SectionKind.Fill, fillMatch.Text);
        }
        return new SignSectionFormat(NumberFormatBase.SectionKind.Literal, matches[0].Text);
    }
    protected SignSectionFormat(NumberFormatBase.SectionKind kind, string content) : base(kind, content)
    {
    }
    public override string FormatDisplay(FieldsEditor editor, SignState signState, object fields, bool editing)
    {
        // Literal sections, and fill sections with no content, ignore both the sign state and the
        // fields.
        if (Kind == NumberFormatBase.SectionKind.Literal || string.IsNullOrEmpty(Content))
        {
            return Content;
        }
        // A fill section repeats only the first character of its content.
        char fillChar = Content[0];
        StringBuilder builder = new StringBuilder();
        NumberDisplayFieldCollection fieldCollection = fields as NumberDisplayFieldCollection;
        // Example: an integer part with MinDigits 3, a decimal separator field and a decimal part
        // with MaxDigits 2 yield three fill characters grouped by the integer part's group sizes
        // and separator, then the separator, then two fill characters. Any other field contributes
        // its own text.
        if (fieldCollection != null && fieldCollection.Count > 0)
        {
            foreach (NumberDisplayField field in fieldCollection)
            {
                NumberIntegerPartDisplayField integerPart = field as NumberIntegerPartDisplayField;
                if (integerPart != null)
                {
                    builder.Append(DigitFormatter.FormatGroups(new string(fillChar, integerPart.MinDigits), integerPart.GroupSizeArray, integerPart.GroupSeparator));
                    continue;
                }
                NumberDecimalPartDisplayField decimalPart = field as NumberDecimalPartDisplayField;
                if (decimalPart != null)
                {
                    builder.Append(new string(fillChar, decimalPart.MaxDigits));
                    continue;
                }
                NumberDecimalSeparatorDisplayField separator = field as NumberDecimalSeparatorDisplayField;
                if (separator != null)
                {
                    builder.Append(separator.DecimalSeparator);
                }
                else
                {
                    builder.Append(field.Text);
                }
            }
        }
        else
        {
            // Without a non-empty field collection, the fill text comes from the editor's typed
            // segments for the given sign state. This cast throws unless the editor is a
            // NumberFieldsEditor.
            builder.Append(((NumberFieldsEditor)editor).TypedSegments.FormatFill(fillChar, signState));
        }
        return builder.ToString();
    }

    internal string Content { get; set; }
}
