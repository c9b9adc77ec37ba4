/*
 * Turns a date-time format string into an ordered array of DateField objects. BuildFields runs the
 * format through DateTokenRules.DateTokenizer and walks the matches in order. It buffers text
 * tagged DefaultMatchValue and creates one typed field per date token. Before each token field,
 * the buffered text is flushed as a single DateLiteralField, and it is flushed once more after the
 * loop, so literals keep their place between fields. Field properties are set through
 * DependencyHelper.SetPropertyValue. Every failure, including the method's own FormatExceptions,
 * leaves as an ArgumentException that carries the original message and inner exception.
 */
using GrapeCity.Windows.Text.Filters;
using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Provide methods to build <see cref="DateField"/>.
    /// </summary>
    public abstract class DateFieldsBuilder
    {
        /// <summary>
        /// Build a array of <see cref="DateField"/> with specific date time format.
        /// </summary>
        /// <param name="format">A specific date time format string.</param>
        /// <returns>A array of <see cref="DateField"/>.</returns>
        public static DateField[] BuildFields(string format)
        {
            // A null or empty format is not an error and yields an empty array, whereas a
            // non-empty format that yields no usable fields throws.
            if (string.IsNullOrEmpty(format))
            {
                return new DateField[0];
            }

            try
            {
                var lst = new List<DateField>();
                // Buffers consecutive literal matches, so adjacent literal pieces merge into one
                // DateLiteralField.
                var literalSB = new StringBuilder();
                var items = DateTokenRules.DateTokenizer.FindAll(format);
                for (int i = 0; i < items.Count; i++)
                {
                    // Literal text only extends the buffer, and continue skips the token dispatch
                    // below.
                    if (items[i].cimoo == PatternMatcher.DefaultMatchValue)
                    {
                        literalSB.Append(items[i].Text);
                        continue;
                    }
                    else
                    {
                        // <Literal field>
                        if (literalSB.Length != 0)
                        {
                            var field = new DateLiteralField();
                            DependencyHelper.SetPropertyValue(field, DateLiteralField.TextProperty,
                                typeof(DateLiteralField), literalSB.ToString());
                            lst.Add(field);
                            // Clearing the buffer after the flush keeps the next literal run from
                            // repeating this text.
                            literalSB.Remove(0, literalSB.Length);
                        }
                    }

                    // Match four/two-digit year.
                    if (items[i].cimoo == DateTokenRules.DateTokenNames.FourDigitYear)
                    {
                        // FourDigitYear comes from three or more y letters and TwoDigitYear from
                        // one or two, so the field records only the digit type, not the run
                        // length.
                        var field = new DateYearField();
                        DependencyHelper.SetPropertyValue(field, DateYearField.YearDigitProperty,
                            typeof(DateYearField), YearDigitType.FourDigitYear);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.TwoDigitYear)
                    {
                        var field = new DateYearField();
                        DependencyHelper.SetPropertyValue(field, DateYearField.YearDigitProperty,
                            typeof(DateYearField), YearDigitType.TwoDigitYear);
                        lst.Add(field);
                    }
                    // Match date (English) format month.
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.DigitMonth)
                    {
                        // DigitMonth, AbbreviativeLiteralMonth and LiteralMonth map to
                        // MonthPattern.Number, AbbreviatedMonthName and MonthName; only the
                        // pattern differs between the three fields.
                        var field = new DateMonthField();
                        DependencyHelper.SetPropertyValue(field, DateMonthField.PatternProperty,
                            typeof(DateMonthField), MonthPattern.Number);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.AbbreviativeLiteralMonth)
                    {
                        var field = new DateMonthField();
                        DependencyHelper.SetPropertyValue(field, DateMonthField.PatternProperty,
                            typeof(DateMonthField), MonthPattern.AbbreviatedMonthName);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.LiteralMonth)
                    {
                        var field = new DateMonthField();
                        DependencyHelper.SetPropertyValue(field, DateMonthField.PatternProperty,
                            typeof(DateMonthField), MonthPattern.MonthName);
                        lst.Add(field);
                    }
                    // Match date (English) format day.
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.Day)
                    {
                        // Day, hour, minute, second and era-year fields are added with no property
                        // set, so the run length of the d, H, h, m, s or e letters is not carried
                        // into the field: d and dd give the same field.
                        var field = new DateDayField();
                        lst.Add(field);
                    }
                    // Match time (English) shortHour/hour/minute/seconds.
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.ShortHour)
                    {
                        var field = new DateShortHourField();
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.Hour)
                    {
                        var field = new DateHourField();
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.Minute)
                    {
                        var field = new DateMinuteField();
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.Second)
                    {
                        var field = new DateSecondField();
                        lst.Add(field);
                    }
                    // Match time (Japanese) format AmPm
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.AbbreviativeAmPm)
                    {
                        // A single t maps to AbbreviatedAmPmDesignator, and two or more t letters
                        // map to AmPmDesignator.
                        var field = new DateAmPmField();
                        DependencyHelper.SetPropertyValue(field, DateAmPmField.PatternProperty,
                            typeof(DateAmPmField), AmPmPattern.AbbreviatedAmPmDesignator);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.AmPm)
                    {
                        var field = new DateAmPmField();
                        DependencyHelper.SetPropertyValue(field, DateAmPmField.PatternProperty,
                            typeof(DateAmPmField), AmPmPattern.AmPmDesignator);
                        lst.Add(field);
                    }
                    // Match date (Japanese) format era.
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.SymbolEra)
                    {
                        // The era forms g, gg and three or more g map to Symbol,
                        // AbbreviatedEraName and EraName.
                        var field = new DateEraField();
                        DependencyHelper.SetPropertyValue(field, DateEraField.PatternProperty,
                            typeof(DateEraField), EraPattern.Symbol);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.AbbreviativeLiteralEra)
                    {
                        var field = new DateEraField();
                        DependencyHelper.SetPropertyValue(field, DateEraField.PatternProperty,
                            typeof(DateEraField), EraPattern.AbbreviatedEraName);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.LiteralEra)
                    {
                        var field = new DateEraField();
                        DependencyHelper.SetPropertyValue(field, DateEraField.PatternProperty,
                            typeof(DateEraField), EraPattern.EraName);
                        lst.Add(field);
                    }
                    else if (items[i].cimoo == DateTokenRules.DateTokenNames.EraYear)
                    {
                        var field = new DateEraYearField();
                        lst.Add(field);
                    }
                    else
                    {
                        // A match tag that none of the branches recognise makes the whole format
                        // invalid.
                        throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Format", format));
                    }
                }

                // Literal text after the last token is flushed here, because the loop flushes only
                // when a token follows.
                if (literalSB.Length != 0)
                {
                    var field = new DateLiteralField();
                    DependencyHelper.SetPropertyValue(field, DateLiteralField.TextProperty,
                        typeof(DateLiteralField), literalSB.ToString());
                    lst.Add(field);
                    literalSB.Remove(0, literalSB.Length);
                }

                // An empty list means the tokenizer yielded nothing usable, and it is rejected
                // like an all-literal format.
                if (lst.Count == 0)
                {
                    throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Format", format));
                }
                // A format whose matches were all literal text is rejected, so any returned array
                // holds at least one non-literal field.
                bool hasNonLiteral = false;
                for (int j = 0; j < lst.Count; j++)
                {
                    if (!(lst[j] is DateLiteralField))
                    {
                        hasNonLiteral = true;
                        break;
                    }
                }
                if (!hasNonLiteral)
                {
                    throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Format", format));
                }
                return lst.ToArray();
            }
            catch (Exception ex)
            {
                // Wrapping keeps the message but changes the type, so callers must catch
                // ArgumentException, not FormatException, for bad formats.
                throw new ArgumentException(ex.Message, ex);
            }
        }
    }
}
