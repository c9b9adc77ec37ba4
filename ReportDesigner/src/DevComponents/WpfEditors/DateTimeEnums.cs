namespace DevComponents.WpfEditors
{

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Automation.Peers;

    #region eDateTimePickerFormat
    /// <summary>
    /// Specifies date format for DateTimePicker control.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
    public enum eDateTimePickerFormat
    {
        /// <summary>
        /// User specifies custom format by setting the DateTimPicker.DisplayFormat property.
        /// </summary>
        Custom,
        /// <summary>
        /// Long date format.
        /// </summary>
        Long,
        /// <summary>
        /// Short date format.
        /// </summary>
        Short,
        /// <summary>
        /// Long date and time format.
        /// </summary>
        LongTime,
        /// <summary>
        /// Short date and time format.
        /// </summary>
        ShortTime
    };
    #endregion
}

namespace DevComponents.WpfEditors.Primitives
{
	using System.Diagnostics.CodeAnalysis;

	#region eDateTimePart
	/// <summary>
	/// Specifies part of date time and value to display.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
	public enum eDateTimePart
	{
		/// <summary>
		/// Specifies year part.
		/// </summary>
		Year,
		/// <summary>
		/// Specifies month part.
		/// </summary>
		Month,
		/// <summary>
		/// Specifies day part.
		/// </summary>
		Day,
		/// <summary>
		/// Specifies day name part.
		/// </summary>
		DayName,
		/// <summary>
		/// Specifies day of year part.
		/// </summary>
		DayOfYear,
		/// <summary>
		/// Specifies hour part.
		/// </summary>
		Hour,
		/// <summary>
		/// Specifies minute part.
		/// </summary>
		Minute,
		/// <summary>
		/// Specifies second part.
		/// </summary>
		Second
	}
	#endregion

	#region eYearDisplayFormat
	/// <summary>
	/// Indicates the format in which number of the year is displayed.
	/// </summary>
	public enum eYearDisplayFormat
	{
		/// <summary>
		/// A year is displayed in four-digits.
		/// </summary>
		FourDigit,
		/// <summary>
		/// A year is displayed as two-digits.
		/// </summary>
		TwoDigit,
		/// <summary>
		/// A year is displayed in one-digit.
		/// </summary>
		OneDigit
	}
	#endregion

	#region eHourPeriod
	/// <summary>
	/// Indicates hour type.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
	public enum eHourPeriod
	{
		/// <summary>
		/// Indicates AM period.
		/// </summary>
		AM,
		/// <summary>
		/// Indicates PM period.
		/// </summary>
		PM
	}
	#endregion
}
