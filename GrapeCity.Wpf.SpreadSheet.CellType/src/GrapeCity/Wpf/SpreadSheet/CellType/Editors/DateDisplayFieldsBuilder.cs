/*
 * Turns a date format string into an ordered array of date display fields. A one-character format
 * listed in DateFormatCodes.SystemFormatChars becomes a single system-format field. Any other
 * format is split into tokens by the shared DateFormatCodes.TokenList matcher and walked in order:
 * consecutive literal tokens merge into one literal field, and each date token maps to one field
 * type whose properties are set through DependencyHelper. Every failure, including an unknown
 * token or a format that yields no fields, leaves the method as an ArgumentException wrapping the
 * original error.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Date Display fields Builder
    /// </summary>
    public abstract class DateDisplayFieldsBuilder
    {
        /// <summary>
        /// Build Fields
        /// </summary>
        /// <param name="format">format</param>
        /// <returns>fields</returns>
        public static DateDisplayField[] BuildFields(string format)
        {
            // Null or empty returns an empty array instead of throwing, unlike a non-empty format
            // that produces no field, which fails further down.
            if (string.IsNullOrEmpty(format))
            {
                return new DateDisplayField[0];
            }
            try
            {
                // fields collects the result in format order; literalText holds literal token text
                // that has not yet become a field.
                List<DateDisplayField> fields = new List<DateDisplayField>();
                StringBuilder literalText = new StringBuilder();
                PatternMatcher.PatternMatchCollection tokens;
                // Only a format of exactly one character takes this path, so "d" alone becomes a
                // system-format field holding "d", while the same letter inside a longer format
                // comes out of the matcher as an UnfixedDay token.
                if (format.Length == 1 && DateFormatCodes.SystemFormatChars.IndexOf(format[0]) != -1)
                {
                    DateSystemFormatDisplayField field = new DateSystemFormatDisplayField();

                    // The Pattern property receives the format character itself, for example "D".
                    DependencyHelper.SetPropertyValue(field, DateSystemFormatDisplayField.PatternProperty,
                        typeof(DateSystemFormatDisplayField), format);
                    fields.Add(field);

                    // Returns at once: no tokenizing happens and no literal field can arise on
                    // this path.
                    return fields.ToArray();
                }

                // Each match carries its tag in cimoo and its matched characters in Text; the tags
                // are compared below by reference with the DateTokenNames fields.
                tokens = DateFormatCodes.TokenList.FindAll(format);
                for (int i = 0; i < tokens.Count; i++)
                {
                    // Literal tokens are not turned into fields at once but collected, so several
                    // in a row end up in one literal field.
                    if (tokens[i].cimoo == PatternMatcher.DefaultMatchValue)
                    {
                        literalText.Append(tokens[i].Text);
                    }
                    else
                    {
                        // A pending literal is flushed before the date field is added, which keeps
                        // every literal in its place between fields. Tokens tagged
                        // FixedFourDigitYear, literal, literal, FixedDigitMonth give a year field,
                        // one literal field holding both texts joined, and a month field.
                        if (literalText.Length != 0)
                        {
                            DateLiteralDisplayField field = new DateLiteralDisplayField();

                            DependencyHelper.SetPropertyValue(field, DateLiteralDisplayField.TextProperty,
                                typeof(DateLiteralDisplayField), literalText.ToString());
                            fields.Add(field);

                            // Empties the builder so the next run of literal tokens starts fresh.
                            literalText.Remove(0, literalText.Length);
                        }
                        // Fixed tags set ShowLeadingZero to true and Unfixed tags to false; the
                        // TwoDigit or FourDigit part of the tag picks YearDigit. The same
                        // Fixed/Unfixed rule for ShowLeadingZero holds below for numeric month,
                        // day, hour, short hour, minute, second and era year.
                        if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedTwoDigitYear)
                        {
                            DateYearDisplayField field = new DateYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateYearDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.YearDigitProperty,
                                typeof(DateYearDisplayField), YearDigitType.TwoDigitYear);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedTwoDigitYear)
                        {
                            DateYearDisplayField field = new DateYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateYearDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.YearDigitProperty,
                                typeof(DateYearDisplayField), YearDigitType.TwoDigitYear);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedFourDigitYear)
                        {
                            // UnfixedFourDigitYear comes from the three-letter "yyy" literal rule,
                            // so it is a four-digit year shown without a leading zero.
                            DateYearDisplayField field = new DateYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateYearDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.YearDigitProperty,
                                typeof(DateYearDisplayField), YearDigitType.FourDigitYear);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedFourDigitYear)
                        {
                            // FixedFourDigitYear comes from the RepeatPattern rule registered for
                            // y.
                            DateYearDisplayField field = new DateYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateYearDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateYearDisplayField.YearDigitProperty,
                                typeof(DateYearDisplayField), YearDigitType.FourDigitYear);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedDigitMonth)
                        {
                            // Both numeric month tags use MonthPattern.Number and differ only in
                            // ShowLeadingZero.
                            DateMonthDisplayField field = new DateMonthDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.ShowLeadingZeroProperty,
                                typeof(DateMonthDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.PatternProperty,
                                typeof(DateMonthDisplayField), MonthPattern.Number);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedDigitMonth)
                        {
                            DateMonthDisplayField field = new DateMonthDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.ShowLeadingZeroProperty,
                                typeof(DateMonthDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.PatternProperty,
                                typeof(DateMonthDisplayField), MonthPattern.Number);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.AbbreviativeLiteralMonth)
                        {
                            // The two name patterns both set ShowLeadingZero to false; the
                            // abbreviated tag picks AbbreviatedMonthName and the literal tag the
                            // full MonthName.
                            DateMonthDisplayField field = new DateMonthDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.ShowLeadingZeroProperty,
                                typeof(DateMonthDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.PatternProperty,
                                typeof(DateMonthDisplayField), MonthPattern.AbbreviatedMonthName);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.LiteralMonth)
                        {
                            DateMonthDisplayField field = new DateMonthDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.ShowLeadingZeroProperty,
                                typeof(DateMonthDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateMonthDisplayField.PatternProperty,
                                typeof(DateMonthDisplayField), MonthPattern.MonthName);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.AbbreviativeWeekDay)
                        {
                            // Weekday fields receive only a Pattern, abbreviated or full name; no
                            // leading-zero flag is set for them.
                            DateWeekdayDisplayField field = new DateWeekdayDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateWeekdayDisplayField.PatternProperty,
                                typeof(DateWeekdayDisplayField), WeekdayPattern.AbbreviatedWeekdayName);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.WeekDay)
                        {
                            // WeekDay comes from the d RepeatPattern rule, AbbreviativeWeekDay
                            // from the "ddd" literal.
                            DateWeekdayDisplayField field = new DateWeekdayDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateWeekdayDisplayField.PatternProperty,
                                typeof(DateWeekdayDisplayField), WeekdayPattern.WeekdayName);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedDay)
                        {
                            // Day fields receive only ShowLeadingZero.
                            DateDayDisplayField field = new DateDayDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateDayDisplayField.ShowLeadingZeroProperty,
                                typeof(DateDayDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedDay)
                        {
                            DateDayDisplayField field = new DateDayDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateDayDisplayField.ShowLeadingZeroProperty,
                                typeof(DateDayDisplayField), true);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedHour)
                        {
                            // Both 24-hour cases set MidnightAs24 to false, so ShowLeadingZero
                            // alone distinguishes them.
                            DateHourDisplayField field = new DateHourDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateHourDisplayField.ShowLeadingZeroProperty,
                                typeof(DateHourDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateHourDisplayField.MidnightAs24Property,
                                typeof(DateHourDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedHour)
                        {
                            DateHourDisplayField field = new DateHourDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateHourDisplayField.ShowLeadingZeroProperty,
                                typeof(DateHourDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateHourDisplayField.MidnightAs24Property,
                                typeof(DateHourDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedShortHour)
                        {
                            // Both 12-hour cases use Hour12Mode.Hour0As12 and differ only in
                            // ShowLeadingZero.
                            DateShortHourDisplayField field = new DateShortHourDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateShortHourDisplayField.ShowLeadingZeroProperty,
                                typeof(DateShortHourDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateShortHourDisplayField.Hour12ModeProperty,
                                typeof(DateShortHourDisplayField), Hour12Mode.Hour0As12);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedShortHour)
                        {
                            DateShortHourDisplayField field = new DateShortHourDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateShortHourDisplayField.ShowLeadingZeroProperty,
                                typeof(DateShortHourDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateShortHourDisplayField.Hour12ModeProperty,
                                typeof(DateShortHourDisplayField), Hour12Mode.Hour0As12);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedMinute)
                        {
                            // Minute and second fields receive only ShowLeadingZero.
                            DateMinuteDisplayField field = new DateMinuteDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateMinuteDisplayField.ShowLeadingZeroProperty,
                                typeof(DateMinuteDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedMinute)
                        {
                            DateMinuteDisplayField field = new DateMinuteDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateMinuteDisplayField.ShowLeadingZeroProperty,
                                typeof(DateMinuteDisplayField), true);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedSecond)
                        {
                            DateSecondDisplayField field = new DateSecondDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateSecondDisplayField.ShowLeadingZeroProperty,
                                typeof(DateSecondDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedSecond)
                        {
                            DateSecondDisplayField field = new DateSecondDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateSecondDisplayField.ShowLeadingZeroProperty,
                                typeof(DateSecondDisplayField), true);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.AbbreviativeAmPm)
                        {
                            // AbbreviativeAmPm maps to the abbreviated designator and AmPm to the
                            // full one.
                            DateAmPmDisplayField field = new DateAmPmDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateAmPmDisplayField.PatternProperty,
                                typeof(DateAmPmDisplayField), AmPmPattern.AbbreviatedAmPmDesignator);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.AmPm)
                        {
                            DateAmPmDisplayField field = new DateAmPmDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateAmPmDisplayField.PatternProperty,
                                typeof(DateAmPmDisplayField), AmPmPattern.AmPmDesignator);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.SymbolEra)
                        {
                            // The three era tags map one to one onto EraPattern.Symbol,
                            // AbbreviatedEraName and EraName.
                            DateEraDisplayField field = new DateEraDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraDisplayField.PatternProperty,
                                typeof(DateEraDisplayField), EraPattern.Symbol);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.AbbreviativeLiteralEra)
                        {
                            DateEraDisplayField field = new DateEraDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraDisplayField.PatternProperty,
                                typeof(DateEraDisplayField), EraPattern.AbbreviatedEraName);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.LiteralEra)
                        {
                            DateEraDisplayField field = new DateEraDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraDisplayField.PatternProperty,
                                typeof(DateEraDisplayField), EraPattern.EraName);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnfixedEraYear)
                        {
                            // The four era-year cases combine ShowLeadingZero, true for the Fixed
                            // tags, with ShowTraditionalFirstYear, true only for the FirstAsStart
                            // tags.
                            DateEraYearDisplayField field = new DateEraYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateEraYearDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowTraditionalFirstYearProperty,
                                typeof(DateEraYearDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedEraYear)
                        {
                            DateEraYearDisplayField field = new DateEraYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateEraYearDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowTraditionalFirstYearProperty,
                                typeof(DateEraYearDisplayField), false);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.UnFixedEraYearFirstAsStart)
                        {
                            DateEraYearDisplayField field = new DateEraYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateEraYearDisplayField), false);
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowTraditionalFirstYearProperty,
                                typeof(DateEraYearDisplayField), true);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.FixedEraYearFirstAsStart)
                        {
                            DateEraYearDisplayField field = new DateEraYearDisplayField();
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowLeadingZeroProperty,
                                typeof(DateEraYearDisplayField), true);
                            DependencyHelper.SetPropertyValue(field, DateEraYearDisplayField.ShowTraditionalFirstYearProperty,
                                typeof(DateEraYearDisplayField), true);
                            fields.Add(field);
                        }
                        else if (tokens[i].cimoo == DateFormatCodes.DateTokenNames.BCAD)
                        {
                            // This is the only field added with no properties set, so it keeps its
                            // own defaults.
                            fields.Add(new DateADDisplayField());
                        }
                        else
                        {
                            // Reached for a non-literal tag that none of the branches above
                            // handles; the catch below rethrows this FormatException as an
                            // ArgumentException.
                            throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Format", format));
                        }
                    }
                }

                // Literal text after the last date token would otherwise be lost, so the builder
                // is flushed once more after the loop.
                if (literalText.Length != 0)
                {
                    DateLiteralDisplayField field = new DateLiteralDisplayField();

                    DependencyHelper.SetPropertyValue(field, DateLiteralDisplayField.TextProperty,
                        typeof(DateLiteralDisplayField), literalText.ToString());

                    fields.Add(field);
                    literalText.Remove(0, literalText.Length);
                }

                // Rejects a non-empty format that still produced no field.
                if (fields.Count == 0)
                {
                    throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "Format", format));
                }

                // A new array is built on each call; apart from the shared TokenList, the method
                // keeps no state between calls.
                return fields.ToArray();
            }
            catch (Exception e)
            {
                // Every exception raised in this block, including the FormatExceptions above,
                // becomes an ArgumentException with the same message and the original as
                // InnerException.
                throw new ArgumentException(e.Message, e);
            }
        }
    }
}
