/*
 * Turns a number format into an ordered array of number display fields. The one-string overload
 * splits its input at commas, takes the last four parts as affixes and passes the rejoined rest as
 * the pattern to the five-argument overload. That overload emits an optional leading sign field,
 * then the body, then an optional trailing sign field. The body is a field for one of four fixed
 * DBNum general patterns, a money pattern recognized by MoneyPatternDetector, or digit fields
 * built by ParsePattern through DigitPatternParser. Failures surface as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// NumberDisplayFieldsBuilder
    /// </summary>
    public abstract class NumberDisplayFieldsBuilder
    {
        /// <summary>
        /// Build Fields
        /// </summary>
        /// <param name="format">format</param>
        /// <returns>fields</returns>
        public static NumberDisplayField[] BuildFields(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return new NumberDisplayField[0];
            }

            try
            {
                char split = ',';
                // The last four parts are always positive prefix, positive suffix, negative prefix
                // and negative suffix, and everything before them is rejoined with commas, so the
                // pattern may itself contain commas. Example: "#,##0.00,+,,-," splits into six
                // parts, giving the pattern "#,##0.00", positive prefix "+", negative prefix "-"
                // and both suffixes empty.
                string[] expFormat = format.Split(new char[] { split });
                if (expFormat.Length >= 5)
                {
                    StringBuilder sb = new StringBuilder();
                    // Appends each part before the fifth-from-last followed by a comma, then that
                    // part without one, which restores the commas inside the pattern.
                    for (int i = 0; i < expFormat.Length - 5; i++)
                    {
                        sb.Append(expFormat[i]);
                        sb.Append(split);
                    }
                    sb.Append(expFormat[expFormat.Length - 5]);

                    return BuildFields(sb.ToString(),
                        expFormat[expFormat.Length - 4],
                        expFormat[expFormat.Length - 3],
                        expFormat[expFormat.Length - 2],
                        expFormat[expFormat.Length - 1]);
                }
                else
                {
                    // Fewer than five parts cannot supply a pattern plus four affixes; the catch
                    // just below wraps this again, so the caller gets an ArgumentException whose
                    // inner exception is also one.
                    throw new ArgumentException(SR.GetString("NumberDisplayFieldsBuilder.BuildFieldsFormat"));
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }

        public static NumberDisplayField[] BuildFields(string pattern, string positivePrefix, string positiveSuffix, string negativePrefix, string negativeSuffix)
        {
            // An empty pattern returns no fields even when affixes are given.
            if (string.IsNullOrEmpty(pattern))
            {
                return new NumberDisplayField[0];
            }

            try
            {
                List<NumberDisplayField> fields = new List<NumberDisplayField>();

                // A sign field is added when at least one of the two prefixes is non-empty; the
                // other is stored as given, null or empty included.
                if (!(string.IsNullOrEmpty(positivePrefix) && string.IsNullOrEmpty(negativePrefix)))
                {
                    NumberSignDisplayField field = new NumberSignDisplayField();
                    DependencyHelper.SetPropertyValue(field, NumberSignDisplayField.PositivePatternProperty,
                            typeof(NumberSignDisplayField), positivePrefix);
                    DependencyHelper.SetPropertyValue(field, NumberSignDisplayField.NegativePatternProperty,
                            typeof(NumberSignDisplayField), negativePrefix);

                    fields.Add(field);
                }

                // These four exact, case-sensitive strings select a general-format field; any
                // other pattern goes on to money or digit parsing.
                if (pattern == "[DBNum1]G")
                {
                    NumberDecimalGeneralFormatDisplayField field = new NumberDecimalGeneralFormatDisplayField();
                    DependencyHelper.SetPropertyValue(field, NumberDecimalGeneralFormatDisplayField.PatternProperty,
                            typeof(NumberDecimalGeneralFormatDisplayField), DecimalGeneralFormat.DBNum1_G);

                    fields.Add(field);
                }
                else if (pattern == "[DBNum2]G")
                {
                    NumberDecimalGeneralFormatDisplayField field = new NumberDecimalGeneralFormatDisplayField();
                    DependencyHelper.SetPropertyValue(field, NumberDecimalGeneralFormatDisplayField.PatternProperty,
                            typeof(NumberDecimalGeneralFormatDisplayField), DecimalGeneralFormat.DBNum2_G);

                    fields.Add(field);
                }

                else if (pattern == "[DBNum3]G")
                {
                    NumberDecimalGeneralFormatDisplayField field = new NumberDecimalGeneralFormatDisplayField();
                    DependencyHelper.SetPropertyValue(field, NumberDecimalGeneralFormatDisplayField.PatternProperty,
                            typeof(NumberDecimalGeneralFormatDisplayField), DecimalGeneralFormat.DBNum3_G);

                    fields.Add(field);
                }
                else if (pattern == "[DBNum4]G")
                {
                    NumberDecimalGeneralFormatDisplayField field = new NumberDecimalGeneralFormatDisplayField();
                    DependencyHelper.SetPropertyValue(field, NumberDecimalGeneralFormatDisplayField.PatternProperty,
                            typeof(NumberDecimalGeneralFormatDisplayField), DecimalGeneralFormat.DBNum4_G);

                    fields.Add(field);
                }
                else
                {
                    MoneyPatternDetector parser = new MoneyPatternDetector(pattern);
                    // When p_acf is set, the whole pattern is kept as text on one money-pattern
                    // field. Otherwise it is parsed into digit fields, and any FormatException
                    // from that parsing is wrapped by the catch below.
                    if (parser.p_acf)
                    {
                        NumberMoneyPatternDisplayField field = new NumberMoneyPatternDisplayField();
                        DependencyHelper.SetPropertyValue(field, NumberMoneyPatternDisplayField.PatternProperty,
                                typeof(NumberMoneyPatternDisplayField), pattern);

                        fields.Add(field);
                    }
                    else
                    {
                        fields.AddRange(ParsePattern(pattern));
                    }
                }

                // The suffix field follows the body and is added under the same rule as the prefix
                // field.
                if (!(string.IsNullOrEmpty(positiveSuffix) && string.IsNullOrEmpty(negativeSuffix)))
                {
                    NumberSignDisplayField field = new NumberSignDisplayField();
                    DependencyHelper.SetPropertyValue(field, NumberSignDisplayField.PositivePatternProperty,
                            typeof(NumberSignDisplayField), positiveSuffix);
                    DependencyHelper.SetPropertyValue(field, NumberSignDisplayField.NegativePatternProperty,
                            typeof(NumberSignDisplayField), negativeSuffix);

                    fields.Add(field);
                }

                return fields.ToArray();
            }
            catch (Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }

        /// <summary>
        /// Adds an integer-part field and, only when the pattern has a decimal separator, a
        /// separator field and a decimal-part field. With '.' and ',' as separators, "#,##0.00"
        /// gives an integer field with MinDigits 1 and GroupSizes {3, 0}, a separator field, and a
        /// decimal field with MinDigits 2 and MaxDigits 2.
        /// </summary>
        private static NumberDisplayField[] ParsePattern(string pattern)
        {
            int minIntDigits;
            int maxIntDigits;
            int[] intLengths;
            bool hasDecimalPart;
            int minDecimalDigits;
            int maxDecimalDigits;
            DigitPatternParser.ParsePattern(pattern,
                out minIntDigits, out maxIntDigits, out intLengths,
                out hasDecimalPart,
                out minDecimalDigits, out maxDecimalDigits);

            List<NumberDisplayField> fields = new List<NumberDisplayField>();

            NumberIntegerPartDisplayField intPartField = new NumberIntegerPartDisplayField();
            DependencyHelper.SetPropertyValue(intPartField, NumberIntegerPartDisplayField.MinDigitsProperty,
                typeof(NumberIntegerPartDisplayField), minIntDigits);
            System.Collections.ObjectModel.ObservableCollection<IntegerItem> integers =
                new System.Collections.ObjectModel.ObservableCollection<IntegerItem>();
            // Each group size is converted to IntegerItem in the order DigitPatternParser produced
            // it: the group nearest the decimal point first, ending with the 0 it appends.
            foreach (var item in intLengths)
            {
                integers.Add((IntegerItem)item);
            }
            intPartField.GroupSizes = integers;
            fields.Add(intPartField);

            if (hasDecimalPart)
            {
                fields.Add(new NumberDecimalSeparatorDisplayField());

                NumberDecimalPartDisplayField decPartField = new NumberDecimalPartDisplayField();

                decPartField.MinDigits = minDecimalDigits;
                decPartField.MaxDigits = maxDecimalDigits;
                fields.Add(decPartField);
            }

            return fields.ToArray();
        }
    }
}
