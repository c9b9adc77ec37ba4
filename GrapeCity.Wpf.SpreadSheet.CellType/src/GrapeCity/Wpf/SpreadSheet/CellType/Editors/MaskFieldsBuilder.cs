/*
 * Parses a mask format string into an ordered array of MaskField objects. BuildFields tokenizes
 * the format with PatternRuleSets.PrimaryRules. PrimaryKey text accumulates as literal text.
 * BracketKey and TextKey tokens become MaskPatternField objects, whose lengths may come from a
 * BraceKey token directly after them. ParenKey tokens become MaskEnumerationField objects.
 * DealWithLengthString turns brace content into a minimum and a maximum length, and
 * DealWithEnumerationField splits parenthesised content into option strings. Every failure,
 * whatever its type, is rethrown as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Provide methods to build <see cref="MaskField"/>.
    /// </summary>
    public abstract class MaskFieldsBuilder
    {
        /// <summary>
        /// Build a array of <see cref="MaskField"/> with specific mask format.
        /// </summary>
        /// <param name="format">A specific mask format string.</param>
        /// <returns>A array of <see cref="MaskField"/>.</returns>
        public static MaskField[] BuildFields(string format)
        {
            // Null or empty input returns an empty array instead of throwing.
            if (string.IsNullOrEmpty(format))
            {
                return new MaskField[0];
            }

            try
            {
                var lst = new List<MaskField>();
                var literalSB = new StringBuilder();
                // Here PrimaryKey tokens are literal text, and any other token type ends the
                // current literal run.
                var items = PatternRuleSets.PrimaryRules.FindAll(format);
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].cimoo == PatternRuleSets.PatternSymbols.PrimaryKey)
                    {
                        literalSB.Append(items[i].Text);
                        continue;
                    }
                    else
                    {
                        // <Literal field>
                        if (literalSB.Length != 0)
                        {
                            // Adjacent PrimaryKey tokens share one MaskLiteralField, because the
                            // buffer is flushed only before a non-literal token.
                            var field = new MaskLiteralField();
                            DependencyHelper.SetPropertyValue(field, MaskField.TextProperty,
                                typeof(MaskField), literalSB.ToString());
                            literalSB.Remove(0, literalSB.Length);
                            lst.Add(field);
                        }
                    }

                    // Match nessesary or optional pattern.
                    if (items[i].cimoo == PatternRuleSets.PatternSymbols.BracketKey ||
                        items[i].cimoo == PatternRuleSets.PatternSymbols.TextKey)
                    {
                        // Without a following brace token, the field accepts exactly one
                        // character: the minimum and maximum both default to 1.
                        int minLength = 1;
                        int maxLength = 1;
                        string pattern = items[i].Text;

                        // Match min lenght / max length
                        if (i + 1 < items.Count)
                        {
                            // A BraceKey directly after the pattern is consumed here through ++i,
                            // so the outer loop does not visit it again.
                            if(items[i + 1].cimoo == PatternRuleSets.PatternSymbols.BraceKey)
                            {
                                DealWithLengthString(items[++i].Text, out minLength, out maxLength);
                            }
                        }
                        var field = new MaskPatternField();
                        DependencyHelper.SetPropertyValue(field, MaskPatternField.PatternProperty,
                            typeof(MaskPatternField), pattern);
                        DependencyHelper.SetPropertyValue(field, MaskPatternField.MaxLengthProperty,
                            typeof(MaskPatternField), maxLength);
                        DependencyHelper.SetPropertyValue(field, MaskPatternField.MinLengthProperty,
                            typeof(MaskPatternField), minLength);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == PatternRuleSets.PatternSymbols.ParenKey)
                    {
                        // The parenthesised text is split into the option strings passed to the
                        // MaskEnumerationField constructor.
                        var field = new MaskEnumerationField(DealWithEnumerationField(items[i].Text));
                        lst.Add(field);
                    }
                    else
                    {
                        // Any other token type is invalid, including a BraceKey that does not
                        // directly follow a pattern token, such as a second brace in a row.
                        throw new FormatException(SR.GetString(
                            "FormatException.ValueIsNotVaild", "Format", format));
                    }
                }

                // Literal text after the last token is flushed here, because the loop flushes only
                // when a token follows.
                if (literalSB.Length != 0)
                {
                    var field = new MaskLiteralField();
                    DependencyHelper.SetPropertyValue(field, MaskField.TextProperty,
                        typeof(MaskField), literalSB.ToString());
                    literalSB.Remove(0, literalSB.Length);
                    lst.Add(field);
                }

                if (lst.Count == 0)
                {
                    throw new FormatException(SR.GetString(
                        "FormatException.ValueIsNotVaild", "Format", format));
                }
                // A format of only literal text is rejected, so any returned array holds at least
                // one pattern or enumeration field.
                bool hasNonLiteral = false;
                for (int j = 0; j < lst.Count; j++)
                {
                    if (!(lst[j] is MaskLiteralField))
                    {
                        hasNonLiteral = true;
                        break;
                    }
                }
                if (!hasNonLiteral)
                {
                    throw new FormatException(SR.GetString(
                        "FormatException.ValueIsNotVaild", "Format", format));
                }
                return lst.ToArray();
            }
            catch (Exception ex)
            {
                // FormatExceptions thrown above and the ArgumentNullException from
                // DealWithEnumerationField are all rethrown as ArgumentException, with the
                // original as the inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Deal with format info like {5,10}-{3,6}/{7,20}-{20,20}
        /// </summary>
        private static void DealWithLengthString(string content, out int minLength, out int maxLength)
        {
            // Defaults used when the content is empty: a minimum of 0 and a maximum of
            // ushort.MaxValue, which is 65535.
            minLength = 0;
            maxLength = ushort.MaxValue;
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // match marks that the minimum was read, unboundLength marks that the LiteralKey
            // separator was seen, and maxLengthMatch is checked before the maximum is read.
            bool match = false;
            bool unboundLength = false;
            bool maxLengthMatch = false;
            var items = PatternRuleSets.QuantifierRules.FindAll(content);
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].cimoo == PatternRuleSets.PatternSymbols.PrimaryKey)
                {
                    // A number before the separator sets both bounds, so a single 5 gives min 5
                    // and max 5; a second number before the separator throws.
                    if (!unboundLength)
                    {
                        if (match)
                        {
                            throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
                        }
                        else
                        {
                            try
                            {
                                // Convert.ToInt32 failures, such as text too large for an int, are
                                // turned into FormatException.
                                minLength = Convert.ToInt32(items[i].Text);
                                match = true;
                                maxLength = minLength;
                            }
                            catch
                            {
                                throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
                            }
                        }
                    }
                    else
                    {
                        // A number after the separator sets only the maximum: 5, separator, 10
                        // gives min 5 and max 10.
                        if (maxLengthMatch)
                        {
                            throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
                        }
                        else
                        {
                            try
                            {
                                maxLength = Convert.ToInt32(items[i].Text);
                            }
                            catch
                            {
                                throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
                            }
                        }
                    }
                }
                else if (items[i].cimoo == PatternRuleSets.PatternSymbols.LiteralKey)
                {
                    // The separator resets the maximum to 65535. So 5 followed only by the
                    // separator means min 5 with a 65535 ceiling, and a leading separator leaves
                    // the minimum at 0. A second separator throws.
                    if (unboundLength)
                    {
                        throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
                    }
                    else
                    {
                        unboundLength = true;
                        maxLength = ushort.MaxValue;
                    }
                }
                else
                {
                    // Any other token type inside the braces is invalid.
                    throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
                }
            }

            // The final range check throws for a maximum below the minimum, such as 10 then 5
            // after the separator, or for a zero maximum, such as a single 0.
            if (maxLength < minLength || minLength < 0 || maxLength <= 0)
            {
                throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Pattern", content));
            }
        }

        /// <summary>
        /// Splits enumeration content into option strings: PrimaryKey tokens carry option text, and
        /// LiteralKey tokens separate the options.
        /// </summary>
        private static string[] DealWithEnumerationField(string pattern)
        {
            // Empty content throws ArgumentNullException, which BuildFields rewraps as
            // ArgumentException.
            if (string.IsNullOrEmpty(pattern))
                throw new ArgumentNullException("pattern");

            var enums = new List<string>();
            var sb = new StringBuilder();
            var am = PatternRuleSets.ValidationRules.FindAll(pattern);
            for (int i = 0; i < am.Count; i++)
            {
                # region
                // A separator needs option text on both sides, so a leading, trailing or doubled
                // separator throws before any option is built.
                if (am[i].cimoo == PatternRuleSets.PatternSymbols.LiteralKey
                    && (i == 0 || am[i - 1].cimoo != PatternRuleSets.PatternSymbols.PrimaryKey))
                {
                    throw new FormatException(SR.GetString(
                                "FormatException.ValueIsNotVaild", "Pattern", pattern));
                }
                if (am[i].cimoo == PatternRuleSets.PatternSymbols.LiteralKey
                    && (i >= am.Count - 1 || am[i + 1].cimoo != PatternRuleSets.PatternSymbols.PrimaryKey))
                {
                    throw new FormatException(SR.GetString(
                                "FormatException.ValueIsNotVaild", "Pattern", pattern));
                }
                #endregion
            }

            // Consecutive PrimaryKey texts join into one option, and any other token ends it; for
            // A, separator, B the result is A and B.
            for (int i = 0; i < am.Count; i++)
            {
                if (am[i].cimoo == PatternRuleSets.PatternSymbols.PrimaryKey)
                {
                    sb.Append(am[i].Text);
                }
                else
                {
                    if (sb.Length != 0)
                    {
                        enums.Add(sb.ToString());
                        sb.Remove(0, sb.Length);
                    }
                }
            }

            // The last option has no token after it, so it is added after the loop.
            if (sb.Length != 0)
            {
                enums.Add(sb.ToString());
                sb.Remove(0, sb.Length);
            }
            return enums.ToArray();
        }
    }
}
