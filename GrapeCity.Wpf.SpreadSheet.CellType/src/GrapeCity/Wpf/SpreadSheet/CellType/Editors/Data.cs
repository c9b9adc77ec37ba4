/*
 * Two one-way WPF value converters that turn a date or a number into the text a GcDateTime or
 * GcNumber element would display. Each converter keeps its format settings in properties that are
 * checked when set and that raise PropertyChanged only when the stored value really changes.
 * Convert returns one of three results. It returns NullString for null or empty input, and the
 * element's formatted text when the value can be coerced to DateTime or decimal. Otherwise it
 * returns ErrorString, or the input unchanged when ErrorString is null. Formatting works by
 * writing the current settings and the value into one lazily created display element per thread,
 * then reading back its DisplayText; ConvertBack is not supported.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Threading;
using GrapeCity.Common;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 日付を表示文字列に変換する <see cref="IValueConverter" /> の実装です。
    /// </summary>
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class DateFormatConverter : IValueConverter, INotifyPropertyChanged
    {
        #region Constructor

        ///<summary>
        /// <see cref="DateFormatConverter" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public DateFormatConverter()
        {
            // Checks the license against the runtime type of the instance, so a derived converter
            // is validated under its own type rather than DateFormatConverter.
            SpreadLicenseProvider.ValidateLicense(this, this.GetType());
        }

        #endregion

        #region Private Members

        /// <summary>
        /// ThreadStatic gives each thread its own slot that starts out null, so every thread that
        /// converts builds its own element; WPF elements belong to the thread that created them and
        /// cannot be shared across threads.
        /// </summary>
        [ThreadStatic]
        static GcDateTime _control;
        /// <summary>
        /// Created on first access on each thread and reused by every later conversion on that
        /// thread, so TryFormatDate must set all the state it depends on before it reads
        /// DisplayText.
        /// </summary>
        internal static GcDateTime DateDisplayElement
        {
            get
            {
                if (_control == null)
                {
                    // In the designer, when the current license context reports design-time usage,
                    // a DateTimeEditElement is constructed directly instead of going through the
                    // license manager.
                    if (LicenseManager.CurrentContext != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Designtime)
                    {
                        Interlocked.CompareExchange(ref _control, new DateTimeEditElement(), null);
                    }
                    else
                    {
                        // At run time the element is created through LicenseManager with the
                        // current context, and the result is cast to GcDateTime.
                        Interlocked.CompareExchange(ref _control, LicenseManager.CreateWithContext(typeof(GcDateTime), LicenseManager.CurrentContext) as GcDateTime, null);
                    }
                    // A single measure pass with a zero available size runs once, right after the
                    // element is created and before any conversion uses it.
                    _control.Measure(default(Size));
                }
                return _control;
            }
        }

        /// <summary>
        /// Backing delegate for the explicitly implemented PropertyChanged event; setters raise it
        /// after they store a new value.
        /// </summary>
        PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Null until Pattern is assigned; TryFormatDate passes whatever value is here into
        /// DateDisplayFieldSet.
        /// </summary>
        string _formatPattern;
        /// <summary>
        /// Defaults match the DefaultValue attributes: empty NullString and EmptyEraString, and a
        /// null ErrorString that makes Convert echo the input back.
        /// </summary>
        string _formatNullString = string.Empty;
        string _formatErrorString = null;
        string _formatEmptyEraString = string.Empty;

        #endregion


        #region Public Bindable Properties

        /// <summary>
        /// 日付の書式を表す文字列を取得または設定します。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が間違った構文を使用しています。</exception>
        public string Pattern
        {
            get { return _formatPattern; }
            set
            {
                // Setting the same string again skips both validation and notification.
                if (value != _formatPattern)
                {
                    try
                    {
                        // The pattern is parsed only to validate it, and the fields it builds are
                        // thrown away; an ArgumentException leaves the old pattern in place
                        // because the assignment comes after.
                        DateDisplayFieldsBuilder.BuildFields(value);
                    }
                    catch (ArgumentException)
                    {
                        throw;
                    }
                    this._formatPattern = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("Pattern"));
                    }
                }
            }
        }

        /// <summary>
        /// 型 <see cref="DateTime"/> の <see langword="Null" /> 値の書式を表す文字列を取得または設定します。
        /// この文字列は、
        /// <see cref="Convert"/> で文字列に変換される場合に使用されます。
        /// 既定値は String.Empty です。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string NullString
        {
            get { return _formatNullString; }
            set
            {
                // Null is rejected before the newline check, so a null value always produces
                // ArgumentNullException rather than ArgumentException.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (_formatNullString != value)
                {
                    _formatNullString = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("NullString"));
                    }
                }
            }
        }

        /// <summary>
        /// 変換できない場合に返す文字列を取得または設定します。
        /// この文字列は、
        /// <see cref="Convert"/> で文字列に変換される場合に使用されます。
        /// 既定値は <see langword="null" /> で、その場合は変換前の値を返します。
        /// </summary>
        public string ErrorString
        {
            get { return _formatErrorString; }
            set
            {
                // Unlike the other strings, ErrorString is stored without any check; null is a
                // meaningful value that tells Convert to return the original input.
                if (_formatErrorString != value)
                {
                    _formatErrorString = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("ErrorString"));
                    }
                }
            }
        }

        /// <summary>
        /// 元号が空のときの表記を取得または設定します。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string EmptyEraString
        {
            get { return _formatEmptyEraString; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (_formatEmptyEraString != value)
                {
                    _formatEmptyEraString = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("EmptyEraString"));
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private static bool IsValidFormatString(string value)
        {
            // A format string is valid when it is not null and contains none of the characters in
            // NewLineFilter.NewLineChars; for example, a value with an embedded line break is
            // rejected.
            return value != null && value.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) == -1;
        }

        private bool TryFormatDate(object value, CultureInfo culture, out object result)
        {
            result = null;
            DateTime dt;
            // A boxed DateTime is used as it is, without depending on the culture.
            if (value is DateTime)
            {
                dt = (DateTime)value;
            }
            else if (value is IConvertible)
            {
                try
                {
                    // Any other IConvertible is coerced with the binding culture; an Int32, for
                    // example, throws InvalidCastException from ToDateTime, and that becomes a
                    // false result.
                    dt = ((IConvertible)value).ToDateTime(culture);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                // Values that are neither DateTime nor IConvertible cannot be formatted, so result
                // stays null and the caller falls back.
                return false;
            }

            // The element is shared by every conversion on this thread, so the field set, the
            // empty-era watermark and the value are all overwritten on each call before the text
            // is read.
            GcDateTime element = DateDisplayElement;
            // A new field set is built from Pattern on every call, so a Pattern change takes
            // effect on the next conversion.
            element.DisplayFieldSet = new DateDisplayFieldSet(Pattern);
            element.WatermarkDisplayEmptyEra = EmptyEraString;
            element.Value = dt;
            // The element's current display text is the converter's output; the value is assigned
            // just before this read.
            result = element.DisplayText;
            return true;
        }
        #endregion
        #region IValueConverter Members

        /// <summary>
        /// 指定されたカルチャ内で
        /// 日付の値を表示文字列に変換します。
        /// </summary>
        /// <param name="value">変換する値。</param>
        /// <param name="targetType">バインド ターゲット プロパティの型。</param>
        /// <param name="parameter">コンバータで使用するパラメータ。</param>
        /// <param name="culture">コンバーターで使用するカルチャ。</param>
        /// <returns>変換された文字列を返します。<br />値が <see langword="null" /> または空文字の場合は、<see cref="NullString" />。<br />
        /// 変換できない場合は、<see cref="ErrorString" />、または <see cref="ErrorString" /> が <see langword="null" /> のときは変換前の値。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is a string, so the target must accept one; object or string targets
            // pass, while a target such as int goes straight to the error fallback without
            // formatting.
            if (targetType == null || !targetType.IsAssignableFrom(typeof(string)))
            {
                return this.ErrorString == null ?
                    value :
                    this.ErrorString;
            }

            // A null value and an empty string both map to NullString; a whitespace-only string is
            // not empty, so it goes on to formatting.
            if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
            {
                return this.NullString;
            }

            object formatted;
            // A successful format returns the element's text as it is.
            if (TryFormatDate(value, culture, out formatted))
            {
                return formatted;
            }

            // Formatting failed, so return ErrorString if one is set; otherwise the original value
            // goes back unchanged.
            return this.ErrorString == null ?
                value :
                this.ErrorString;
        }

        /// <summary>
        /// この変換はサポートされていません。
        /// </summary>
        /// <param name="value">変換する値。</param>
        /// <param name="targetType">変換する型。</param>
        /// <param name="parameter">コンバータで使用するパラメータ。</param>
        /// <param name="culture">コンバーターで使用するカルチャ。</param>
        /// <returns>値を返しません。</returns>
        /// <exception cref="NotSupportedException">常にスローされます。</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so TwoWay or OneWayToSource bindings that use it will
            // throw on write-back.
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Explicit implementation: subscribers must reach this event through an
        /// INotifyPropertyChanged reference, which is how WPF bindings listen for changes.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { this._propertyChanged += value; }
            remove { this._propertyChanged -= value; }
        }
    }

    /// <summary>
    /// 数値を表示文字列に変換する <see cref="IValueConverter" /> の実装です。
    /// </summary>
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class NumberFormatConverter : IValueConverter, INotifyPropertyChanged
    {
        #region Constructor

        ///<summary>
        /// <see cref="NumberFormatConverter" /> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public NumberFormatConverter()
        {
            // Checks the license against the runtime type of the instance, the same way
            // DateFormatConverter does.
            SpreadLicenseProvider.ValidateLicense(this, this.GetType());
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Backing delegate for the explicitly implemented PropertyChanged event; setters raise it
        /// only after a changed value has been stored.
        /// </summary>
        PropertyChangedEventHandler _propertyChanged;

        string _formatNullString = string.Empty;
        string _formatErrorString = null;
        string _formatZeroString = string.Empty;
        /// <summary>
        /// Null until Digit is assigned; together with the four prefix and suffix strings it is
        /// passed to NumberDisplayFieldsBuilder on every conversion.
        /// </summary>
        string _formatDigit;
        /// <summary>
        /// One GcNumber per thread, created the first time it is read on that thread and reused
        /// afterwards, so each conversion must fully reconfigure it.
        /// </summary>
        [ThreadStatic]
        static GcNumber _cgn;
        internal static GcNumber NumberDisplayElement
        {
            get
            {
                if (_cgn == null)
                {
                    // Uses a directly constructed NumberEditElement in the designer, and the
                    // license manager at run time, the same as the date element.
                    if (LicenseManager.CurrentContext != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Designtime)
                    {
                        Interlocked.CompareExchange(ref _cgn, new GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberEditElement(), null);
                    }
                    else
                    {
                        Interlocked.CompareExchange(ref _cgn, LicenseManager.CreateWithContext(typeof(GcNumber), LicenseManager.CurrentContext) as GcNumber, null);
                    }
                    // One measure pass with zero available size runs right after creation, before
                    // the first conversion reads DisplayText.
                    _cgn.Measure(default(Size));
                }
                return _cgn;
            }
        }
        string _formatPositivePrefix = string.Empty;
        string _formatPositiveSuffix = string.Empty;
        /// <summary>
        /// The negative prefix defaults to a minus sign, matching the DefaultValue attribute, while
        /// the other three affixes default to empty.
        /// </summary>
        string _formatNegativePrefix = "-";
        string _formatNegativeSuffix = string.Empty;
        /// <summary>
        /// Upper bound of 28 nines (9,999,999,999,999,999,999,999,999,999); a parse of digits alone
        /// does not depend on the culture.
        /// </summary>
        static decimal _maxValue = decimal.Parse(new string('9', 28));
        /// <summary>
        /// The lower bound is built with the negative sign of the culture current when the type
        /// initializes, so the same-culture decimal.Parse accepts it and gives minus 28 nines.
        /// </summary>
        static decimal _minValue = decimal.Parse(string.Format("{0}{1}", Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign, new string('9', 28)));

        #endregion


        #region Public Bindable Properties

        /// <summary>
        /// 型 <see langword="decimal" /> の <see langword="null" /> 値の書式を表す文字列を取得または設定します。
        /// この文字列は、
        /// <see cref="Convert" /> で文字列に変換される場合に使用されます。
        /// 既定値は空文字です。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string NullString
        {
            get { return _formatNullString; }
            set
            {
                // Null is rejected first, and a string with a newline character is rejected next;
                // a rejected value leaves the stored string unchanged.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (_formatNullString != value)
                {
                    _formatNullString = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("NullString"));
                    }
                }
            }
        }

        /// <summary>
        /// 変換できない場合に返す文字列を取得または設定します。
        /// この文字列は、
        /// <see cref="Convert"/> で文字列に変換される場合に使用されます。
        /// 既定値は <see langword="null" /> で、その場合は変換前の値を返します。
        /// </summary>
        public string ErrorString
        {
            get { return _formatErrorString; }
            set
            {
                // ErrorString accepts any value, including null, which makes Convert return the
                // unconverted input.
                if (_formatErrorString != value)
                {
                    _formatErrorString = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("ErrorString"));
                    }
                }
            }
        }

        /// <summary>
        ///値が０のときの表示形式を表す文字列を取得または設定します。
        /// この文字列は、
        /// <see cref="Convert"/> で文字列に変換される場合に使用されます。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string ZeroString
        {
            get { return _formatZeroString; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (_formatZeroString != value)
                {
                    _formatZeroString = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("ZeroString"));
                    }
                }
            }
        }

        /// <summary>
        /// 数値の桁の書式を表す文字列を取得または設定します。
        /// </summary>
        public string Digit
        {
            get { return _formatDigit; }
            set
            {
                // An unchanged value skips validation and notification.
                if (_formatDigit != value)
                {
                    try
                    {
                        // Validation builds fields from the new digit format and the current four
                        // affixes, then discards them; an ArgumentException propagates before the
                        // stored value changes.
                        NumberDisplayFieldsBuilder.BuildFields(value, PositivePrefix, PositiveSuffix, NegativePrefix, NegativeSuffix);
                    }
                    catch (ArgumentException)
                    {
                        throw;
                    }

                    // The new value is stored only after the builder has accepted it.
                    _formatDigit = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("Digit"));
                    }
                }
            }
        }

        /// <summary>
        /// 正数の前に付ける文字を取得または設定します。
        /// The default is <em>String.Empty</em>.
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string PositivePrefix
        {
            get { return _formatPositivePrefix; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                // Affix setters store any string without line breaks, and the new value reaches
                // the display at the next conversion because TryFormatNumber rebuilds the fields
                // on every call.
                if (value != _formatPositivePrefix)
                {
                    _formatPositivePrefix = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("PositivePrefix"));
                    }
                }
            }
        }

        /// <summary>
        ///正数の後に付ける文字を取得または設定します。
        ///既定値は <see langword="String.Empty" /> です。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string PositiveSuffix
        {
            get { return _formatPositiveSuffix; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (value != _formatPositiveSuffix)
                {
                    _formatPositiveSuffix = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("PositiveSuffix"));
                    }
                }
            }
        }

        /// <summary>
        ///負数の前に付ける文字を取得または設定します。
        /// 既定値は <c>'-'</c> です。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("-")]
        public string NegativePrefix
        {
            get { return _formatNegativePrefix; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (value != _formatNegativePrefix)
                {
                    _formatNegativePrefix = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("NegativePrefix"));
                    }
                }
            }
        }
        /// <summary>
        ///負数の後に付ける文字を取得または設定します。
        ///既定値は <see langword="String.Empty" /> です。
        /// </summary>
        /// <exception cref="ArgumentNullException">value 引数が <see langword="null" /> です。</exception>
        /// <exception cref="ArgumentException">value 引数が、書式文字列に使用できない文字を含む。</exception>
        [DefaultValue("")]
        public string NegativeSuffix
        {
            get { return _formatNegativeSuffix; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!IsValidFormatString(value))
                {
                    throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", value));
                }

                if (value != _formatNegativeSuffix)
                {
                    _formatNegativeSuffix = value;
                    if (_propertyChanged != null)
                    {
                        _propertyChanged(this, new PropertyChangedEventArgs("NegativeSuffix"));
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Same rule as the date converter: reject null and any string that contains a character
        /// from NewLineFilter.NewLineChars.
        /// </summary>
        private static bool IsValidFormatString(string value)
        {
            return value != null && value.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) == -1;
        }

        private bool TryFormatNumber(object value, CultureInfo culture, out object result)
        {
            result = null;
            decimal decimalNo;
            // A boxed decimal is used as it is; other IConvertible values are converted with the
            // binding culture.
            if (value is decimal)
            {
                decimalNo = (decimal)value;
            }
            else if (value is IConvertible)
            {
                try
                {
                    // Strings that do not parse, or types such as DateTime that cannot become
                    // decimal, throw here and turn into a false result.
                    decimalNo = ((IConvertible)value).ToDecimal(culture);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            GcNumber element = NumberDisplayElement;
            // A new field set is filled from the current Digit and affix values, so every setting
            // change applies without any cached state.
            element.DisplayFieldSet = new NumberDisplayFieldSet();
            element.DisplayFieldSet.DisplayFields.AddRange(NumberDisplayFieldsBuilder.BuildFields(Digit, PositivePrefix, PositiveSuffix, NegativePrefix, NegativeSuffix));
            // The zero watermark is copied in on every call because the element is shared across
            // conversions on this thread.
            element.WatermarkDisplayZero = ZeroString;
            // Values outside plus or minus 28 nines are treated as unconvertible; 10^28, for
            // example, returns false, so Convert yields ErrorString or the original value.
            if (decimalNo > _maxValue || decimalNo < _minValue)
            {
                return false;
            }
            // The value is assigned last, after the field set and the zero watermark, and the text
            // is read immediately after it.
            element.Value = decimalNo;
            result = element.DisplayText;

            return true;
        }
        #endregion



        #region IValueConverter Members

        /// <summary>
        /// 指定されたカルチャ内で
        /// 型 <see langword="decimal" /> の <paramref name="value" /> の数値を表示文字列に変換します。
        /// </summary>
        /// <param name="value">変換する値。</param>
        /// <param name="targetType">バインド ターゲット プロパティの型。</param>
        /// <param name="parameter">コンバータで使用するパラメータ。</param>
        /// <param name="culture">コンバーターで使用するカルチャ。</param>
        /// <returns>変換された文字列を返します。<br />値が <see langword="null" /> または空文字の場合は、<see cref="NullString" />。<br />
        /// 変換できない場合は、<see cref="ErrorString" />、または <see cref="ErrorString" /> が <see langword="null" /> のときは変換前の値。</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target must accept a string; a target such as double gets ErrorString, or the
            // raw value when ErrorString is null.
            if (targetType == null || !targetType.IsAssignableFrom(typeof(string)))
            {
                return this.ErrorString == null ?
                    value :
                    this.ErrorString;
            }

            // Null or an empty string produces NullString before any numeric coercion is tried.
            if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
            {
                return this.NullString;
            }
            object formatted;
            if (TryFormatNumber(value, culture, out formatted))
            {
                return formatted;
            }
            // Returns ErrorString when one is set; otherwise the input passes through unchanged.
            return this.ErrorString == null ?
                value :
                this.ErrorString;
        }

        /// <summary>
        /// この変換はサポートされていません。
        /// </summary>
        /// <param name="value">変換する値。</param>
        /// <param name="targetType">変換する型。</param>
        /// <param name="parameter">コンバータで使用するパラメータ。</param>
        /// <param name="culture">コンバーターで使用するカルチャ。</param>
        /// <returns>値を返しません。</returns>
        /// <exception cref="NotSupportedException">常にスローされます。</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so it cannot be used where a binding writes values back.
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Explicit interface implementation backed by _propertyChanged, so WPF binding can observe
        /// changes to the format properties.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { this._propertyChanged += value; }
            remove { this._propertyChanged -= value; }
        }
    }
}
