using System;
using System.Windows.Data;
using System.Windows;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Converts a Thickness to specified double value.
	/// </summary>
	/// <example>
	/// This example will get Top and set it to the left side of the button.
	/// <![CDATA[
	/// <Button ContentTemplate="{Binding Top,Converter
	///     ={StaticResource ThicknessToDoubleConverter},
	///      ConverterParameter=Left}" />
	/// ]]>
	/// </example>
	/// <remarks>
	/// You can specify the required value through the ConverterParameter which can
	/// take one the following values: "Left", "Bottom", "Right", or "Top".
	/// </remarks>
	public class ThicknessToDoubleConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Converts a Thickness to specified double value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a Thickness, including null, throws InvalidCastException here.
			Thickness thick = (Thickness)value;
			switch (parameter as string)
			{
				case "Left":
					return thick.Left;
				case "Top":
					return thick.Top;
				case "Right":
					return thick.Right;
				case "Bottom":
					return thick.Bottom;
			}
			// A missing or unknown parameter falls back to Left; the match is case-sensitive, so
			// "left" also falls back.
			return thick.Left;
		}

		/// <summary>
		///  This method is not supported.
		/// </summary>
		/// <exception cref="NotSupportedException"></exception>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// This converter is one-way only, so it must not be used in a TwoWay binding.
			throw new NotSupportedException();
		}

		#endregion
	}
}
