/*
 * Models a number editor's display as five fields, a sign prefix, integer part, decimal separator,
 * decimal part and sign suffix, created in that order by the GcNumber constructor that every
 * public constructor chains to. SetFields takes either one comma-separated string or a digit
 * pattern plus four sign strings. The pattern is parsed by DigitPatternParser into digit counts
 * and group sizes for the integer and decimal fields, and the sign strings become the positive and
 * negative patterns of the prefix and suffix. The typed properties read and write the fields
 * through the private NumberFieldCollection, and AddField keeps the collection's lock state while
 * inserting.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Markup;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 表示数字编辑器的字段集。
    /// </summary>
    [ValueSerializer(typeof(NumberFieldSetValueSerializer))]
    [TypeConverter(typeof(NumberFieldSetTypeConverter))]
    public sealed class NumberFieldSet : FieldSet
    {
        /// <summary>
        /// Backing value of IsCustomized; it is only read and written through that property here.
        /// </summary>
        private bool _isdisplayformatting;

        /// <summary>
        /// 初始化<see cref="NumberFieldSet"/>类的新实例。
        /// </summary>
        public NumberFieldSet()
            : this((GcNumber)null)
        {
        }

        /// <summary>
        /// 初始化<see cref="NumberFieldSet"/>类的新实例。
        /// </summary>
        /// <param name="format">格式化字符串。</param>
        public NumberFieldSet(string format)
            : this((GcNumber)null)
        {
            // The chained this((GcNumber)null) has already created the five fields; the cast is
            // needed because null alone would match both this constructor and the GcNumber one.
            SetFields(format);
        }

        /// <summary>
        /// Like the string constructor but takes the pattern and the four sign strings separately,
        /// so no comma splitting is done.
        /// </summary>
        internal NumberFieldSet(string pattern, string positivePrefix, string positiveSuffix, string negativePrefix, string negativeSuffix)
            : this((GcNumber)null)
        {
            SetFields(pattern, positivePrefix, positiveSuffix, negativePrefix, negativeSuffix);
        }
        internal NumberFieldSet(GcNumber editControl)
            : base(editControl)
        {
            // Fields made for a set owned by a control get _ignoreControlStates set to true; sets
            // built without a control leave it false.
            bool hasEditControl = editControl != null;
            AddField(new NumberSignPrefixField() { _ignoreControlStates = hasEditControl });
            AddField(new NumberIntegerPartField() { _ignoreControlStates = hasEditControl });
            AddField(new NumberDecimalSeparatorField() { _ignoreControlStates = hasEditControl });
            AddField(new NumberDecimalPartField() { _ignoreControlStates = hasEditControl });
            AddField(new NumberSignSuffixField() { _ignoreControlStates = hasEditControl });
            // Once the fields exist the integer part gets a minimum of one digit; SetFields
            // replaces it whenever a pattern is parsed.
            IntegerPart.MinDigits = 1;
        }

        internal override FieldCollection CreateFieldsCollection()
        {
            // Supplies the NumberFieldCollection that the private Fields property casts
            // FieldsInternal to.
            return new NumberFieldCollection(this);
        }

        /// <summary>
        /// Private typed view of FieldsInternal; all the public field properties below go through
        /// it.
        /// </summary>
        private NumberFieldCollection Fields
        {
            get { return FieldsInternal as NumberFieldCollection; }
        }

        /// <summary>
        /// 获取或设置表示数字符号项前缀。
        /// </summary>
        public NumberSignPrefixField SignPrefix
        {
            get { return Fields.SignPrefix; }
            set { Fields.SignPrefix = value; }
        }


        /// <summary>
        /// 获取或设置表示数字整数部分项。
        /// </summary>
        public NumberIntegerPartField IntegerPart
        {
            get { return Fields.IntegerPart; }
            set { Fields.IntegerPart = value; }
        }


        /// <summary>
        /// 获取或设置表示数字小数点分隔符项。
        /// </summary>
        public NumberDecimalSeparatorField DecimalSeparator
        {
            get { return Fields.DecimalSeparator; }
            set { Fields.DecimalSeparator = value; }
        }


        /// <summary>
        /// 获取或设置表示数字小数部分项。
        /// </summary>
        public NumberDecimalPartField DecimalPart
        {
            get { return Fields.DecimalPart; }
            set { Fields.DecimalPart = value; }
        }


        /// <summary>
        /// 获取或设置表示数字符号项后缀。
        /// </summary>
        public NumberSignSuffixField SignSuffix
        {
            get { return Fields.SignSuffix; }
            set { Fields.SignSuffix = value; }
        }

        internal bool IsCustomized
        {
            get { return _isdisplayformatting; }
            set { _isdisplayformatting = value; }
        }

        internal void ClearFields()
        {
            // Removes every field, including the five built in the constructor; AddField can put
            // fields back.
            Fields.Clear();
        }

        internal void AddField(NumberField field)
        {
            // Null is rejected with ArgumentNullException and a field already present is silently
            // ignored, so this method never adds one field twice.
            if (field == null)
            {
                throw new ArgumentNullException("field", SR.GetString("ArgumentException.CanNotAddNullItem"));
            }
            else if (!Fields.Contains(field))
            {
                // A locked collection is unlocked just for this one Add and locked again, so
                // callers see the same lock state before and after.
                if (Fields.IsLocked)
                {
                    Fields.Unlock();

                    Fields.Add(field);

                    Fields.Lock();
                }
                else
                {
                    Fields.Add(field);
                }
            }
        }


        /// <summary>
        /// 按逗号分隔的格式化字符串设置字段集合，其格式为：
        /// <para>数字模式,正数前缀,正数后缀,负数前缀,负数后缀</para>
        /// <para>数字模式本身可以包含逗号，最后四项依次为正数前缀、正数后缀、负数前缀、负数后缀。</para>
        /// </summary>
        /// <param name="format">格式化字符串。</param>
        public void SetFields(string format)
        {
            // Null or empty input fails before parsing; every later failure, including the
            // FormatException below and errors from the five-argument overload, is rethrown as
            // ArgumentException with the original as inner exception.
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentException(SR.GetString("ArgumentException.CanNotBeNullOrEmpty", "format"), "format");
            }
            try
            {
                char colon = ',';
                string[] items = format.Split(new char[] { colon });
                // The last four items are always the sign strings, so they can never contain a
                // comma, while the pattern takes everything before them and may. Example:
                // "#,##0.00,+,,-," splits into six items; the loop appends "#," and then "##0.00",
                // giving pattern "#,##0.00", positive prefix "+", positive suffix empty, negative
                // prefix "-" and negative suffix empty.
                if (items.Length >= 5)
                {
                    StringBuilder patternbuilder = new StringBuilder();
                    for (int i = 0; i < items.Length - 5; i++)
                    {
                        patternbuilder.Append(items[i]);
                        patternbuilder.Append(colon);
                    }
                    patternbuilder.Append(items[items.Length - 5]);

                    SetFields(patternbuilder.ToString(),
        items[items.Length - 4],
        items[items.Length - 3],
        items[items.Length - 2],
        items[items.Length - 1]);
                }
                else
                {
                    // Fewer than five items cannot supply a pattern plus four sign strings.
                    throw new FormatException(SR.GetString("FormatException.ValueIsNotVaild", "NumberFields", format));
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
        }
        /// <summary>
        /// 按数字模式以及正数、负数的前缀和后缀设置字段集合。
        /// <para>数字模式指定整数部分的最少、最多位数及分组大小，以及小数部分的最少、最多位数。</para>
        /// <para>数字模式为空时，只设置前缀和后缀。</para>
        /// </summary>
        /// <param name="pattern">格式化字符串。</param>
        /// <param name="positivePrefix">数字为正数时的前缀。</param>
        /// <param name="positiveSuffix">数字为正数时的后缀。</param>
        /// <param name="negativePrefix">数字为负数时的前缀。</param> 
        /// <param name="negativeSuffix">数字为负数时的后缀。</param>
        public void SetFields(string pattern, string positivePrefix, string positiveSuffix, string negativePrefix, string negativeSuffix)
        {
            // A null or empty pattern skips all digit settings; the sign strings below are applied
            // either way.
            if (!string.IsNullOrEmpty(pattern))
            {
                int minIntegerLength = -1;
                int maxIntegerLength = -1;
                int[] groupSizes = null;
                bool hasFractional = false;
                int minFractionalLength = -1;
                int maxFractionalLength = -1;
                try
                {
                    // Parse errors are rethrown as ArgumentException before any field is changed.
                    DigitPatternParser.ParsePattern(pattern, out minIntegerLength, out maxIntegerLength, out groupSizes, out hasFractional, out minFractionalLength, out maxFractionalLength);
                }
                catch (Exception parsePatternEx)
                {
                    throw new ArgumentException(parsePatternEx.Message, parsePatternEx);
                }
                IntegerPart.ResetMaxDigitsToDefault();
                DecimalPart.ResetDigitSettings();
                IntegerPart.MinDigits = minIntegerLength;
                IntegerPart.MaxDigits = maxIntegerLength;

                // Each parsed group size becomes an IntegerItem through its explicit conversion
                // from int, and the new list replaces IntegerPart.GroupSizes as a whole.
                ObservableCollection<IntegerItem> integerItems = new ObservableCollection<IntegerItem>();
                foreach (int gsize in groupSizes)
                {
                    integerItems.Add((IntegerItem)gsize);
                }
                IntegerPart.GroupSizes = integerItems;
                // A pattern without a fractional part fixes the decimal part at exactly zero
                // digits.
                if (hasFractional)
                {
                    DecimalPart.MinDigits = minFractionalLength;
                    DecimalPart.MaxDigits = maxFractionalLength;
                }
                else
                {
                    DecimalPart.MinDigits = 0;
                    DecimalPart.MaxDigits = 0;
                }
            }
            {
                // These four assignments run on every call, so each sign string, null included, is
                // assigned as given.
                SignPrefix.PositivePattern = positivePrefix;
                SignPrefix.NegativePattern = negativePrefix;
                SignSuffix.PositivePattern = positiveSuffix;
                SignSuffix.NegativePattern = negativeSuffix;
            }
        }

        /// <summary>
        /// Applies the values through SetFields, then clears the local value of each sign pattern
        /// whose given string DependencyPropertyHelper2 reports as the property's default, so that
        /// property reads its default instead of holding it as a set local value.
        /// </summary>
        internal void SetFieldsIfNotDefaultValue(string pattern,
            string positivePrefix, string positiveSuffix, string negativePrefix, string negativeSuffix)
        {
            SetFields(pattern, positivePrefix, positiveSuffix, negativePrefix, negativeSuffix);
            if (DependencyPropertyHelper2.IsDefaultValue(NumberSignField.PositivePatternProperty, typeof(NumberSignField), positivePrefix))
            {
                ((DependencyObject)SignPrefix).ClearValue(NumberSignField.PositivePatternProperty);
            }
            if (DependencyPropertyHelper2.IsDefaultValue(NumberSignField.NegativePatternProperty, typeof(NumberSignPrefixField), negativePrefix))
            {
                ((DependencyObject)SignPrefix).ClearValue(NumberSignField.NegativePatternProperty);
            }
            if (DependencyPropertyHelper2.IsDefaultValue(NumberSignField.PositivePatternProperty, typeof(NumberSignField), positiveSuffix))
            {
                ((DependencyObject)SignSuffix).ClearValue(NumberSignField.PositivePatternProperty);
            }
            if (DependencyPropertyHelper2.IsDefaultValue(NumberSignField.NegativePatternProperty, typeof(NumberSignField), negativeSuffix))
            {
                ((DependencyObject)SignSuffix).ClearValue(NumberSignField.NegativePatternProperty);
            }
        }

        /// <summary>
        /// Every field is detached from its render scope, whether or not the set is attached to a
        /// control.
        /// </summary>
        internal override void DetachFieldsFromEditor()
        {
            if (HasFields)
            {
                foreach (Field field in Fields)
                {
                    field.DetachFromRenderScope();
                }
            }
        }

        internal override void AttachFieldsToEditor()
        {
            // Attaching needs both a control and an inner editor of type NumberFieldsEditor;
            // otherwise nothing happens.
            if (IsAttachedToFieldsEditorControl && HasFields)
            {
                NumberFieldsEditor editor = FieldsEditorControl.InnerEditor as NumberFieldsEditor;
                if (editor != null)
                {
                    // Fields are attached from last to first, which with the constructor's order
                    // starts at the sign suffix and ends at the sign prefix.
                    for (int index = Fields.Count - 1; index >= 0; index--)
                    {
                        Fields[index].AttachEditor(editor);
                    }
                }
            }
        }
    }
}
