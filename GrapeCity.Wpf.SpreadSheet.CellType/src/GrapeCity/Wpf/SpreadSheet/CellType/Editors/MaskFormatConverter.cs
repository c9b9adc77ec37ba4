/*
 * One-way WPF value converter that renders a value as text through a mask pattern. Each conversion
 * reuses a mask control held per thread, resetting its field set from Pattern. It tries the value
 * first as the mask's Value and then as its Text, and returns the formatted Text. Null or empty
 * input yields NullString, and input the mask cannot reproduce yields ErrorString, or the original
 * value when ErrorString is null. The three settable properties raise PropertyChanged, and
 * ConvertBack is not supported.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using GrapeCity.Common;
using System.Windows.Automation.Peers;

#pragma warning disable 1591

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

[LicenseProvider(typeof(SpreadLicenseProvider))]
[Localizability(LocalizationCategory.NeverLocalize)]
public class MaskFormatConverter : System.Windows.Data.IValueConverter, INotifyPropertyChanged
{
    private PropertyChangedEventHandler _propertyChanged;

    /// <summary>
    /// Thread-static, so each thread builds and reuses its own control.
    /// </summary>
    [ThreadStatic]
    private static GcMask _maskElement;

    internal static GcMask SharedMask
    {
        get
        {
            if (_maskElement == null)
            {
                // In design mode a MaskEditElement is created directly rather than through the
                // license manager.
                if (LicenseManager.CurrentContext != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Designtime)
                {
                    Interlocked.CompareExchange<GcMask>(ref _maskElement, new MaskEditElement(), null);
                }
                else
                {
                    Interlocked.CompareExchange<GcMask>(ref _maskElement, LicenseManager.CreateWithContext(typeof(GcMask), LicenseManager.CurrentContext) as GcMask, null);
                }

                _maskElement.Measure(default(Size));
            }

            return _maskElement;
        }
    }

    public string Pattern
    {
        get
        {
            return _Pattern;
        }
        set
        {
            if (value != _Pattern)
            {
                // An invalid pattern throws ArgumentException before assignment, so the previous
                // pattern and listeners are left untouched.
                try { MaskFieldsBuilder.BuildFields(value); }
                catch (ArgumentException) { throw; }

                _Pattern = value;
                if (_propertyChanged != null)
                {
                    _propertyChanged(this, new PropertyChangedEventArgs("Pattern"));
                }
            }
        }
    }

    [DefaultValue("")]
    public string NullString
    {
        get
        {
            return _NullString;
        }
        set
        {
            // Null throws ArgumentNullException, and any character from NewLineFilter.NewLineChars
            // throws ArgumentException.
            if (value == null) { throw new ArgumentNullException("value"); }
            if (!IsValidNullString(value)) { throw new ArgumentException(SR.GetString("ArgumentException.ValueShouldNotBe", new object[] { value })); }

            if (_NullString != value)
            {
                _NullString = value;
                if (_propertyChanged != null)
                {
                    _propertyChanged(this, new PropertyChangedEventArgs("NullString"));
                }
            }
        }
    }

    public string ErrorString
    {
        get
        {
            return _ErrorString;
        }
        set
        {
            if (_ErrorString != value)
            {
                _ErrorString = value;
                if (_propertyChanged != null)
                {
                    _propertyChanged(this, new PropertyChangedEventArgs("ErrorString"));
                }
            }
        }
    }

    private static bool IsValidNullString(string nullString)
    {
        return nullString != null && nullString.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) == -1;
    }

    public MaskFormatConverter()
    {
        global::GrapeCity.Common.SpreadLicenseProvider.ValidateLicense(this, this.GetType());
    }

    private string _NullString = string.Empty;
    private string _ErrorString;
    private string _Pattern;

    #region IValueConverter

    /// <summary>Convert</summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a target that can accept a string, such as string or object, is formatted.
        if (targetType == null || !targetType.IsAssignableFrom(typeof(string)))
        {
            if (ErrorString == null) return value;
            return ErrorString;
        }

        if (value == null)
        {
            return NullString;
        }

        if (culture == null) { culture = Thread.CurrentThread.CurrentCulture; }

        string normalValue;
        // IConvertible values use the culture, so a double is written with that culture's decimal
        // separator. A failing ToString(culture) falls back to plain ToString().
        if (value is string) { normalValue = (string)value; }
        else if (value is IConvertible)
        {
            try { normalValue = (value as IConvertible).ToString(culture); }
            catch { normalValue = value.ToString(); }
        }
        else { normalValue = value.ToString(); }

        if (string.IsNullOrEmpty(normalValue))
        {
            return NullString;
        }

        var maskElement = SharedMask;
        // A new field set is built from Pattern on every call, because the shared control may last
        // have been configured by another converter instance.
        maskElement.FieldSet = new MaskFieldSet(Pattern);
        maskElement.Value = normalValue;
        // The comparisons ignore case. If the control does not give the input back as Value, the
        // input is assigned as Text, and if that does not round-trip either, the input is
        // rejected.
        if (string.Compare(maskElement.Value, normalValue, true) != 0)
        {
            maskElement.Text = normalValue;
            if (string.Compare(maskElement.Text, normalValue, true) != 0)
            {
                if (ErrorString == null) return value;
                return ErrorString;
            }
        }

        return maskElement.Text;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
    #endregion IValueConverter

    #region INotifyPropertyChanged

    /// <summary>
    /// Implemented explicitly, so handlers can be attached only through an INotifyPropertyChanged
    /// reference.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add { _propertyChanged += value; }
        remove { _propertyChanged -= value; }
    }
    #endregion INotifyPropertyChanged
}
