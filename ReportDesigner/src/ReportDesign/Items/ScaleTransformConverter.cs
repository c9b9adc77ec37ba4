using System;
using System.Globalization;
using System.Windows.Media;

namespace ReportDesign.Items
{
	/// <summary>
	/// Converter with respect to object and storing type converter
	/// </summary>
	internal class ScaleTransformConverter : System.Windows.Data.IValueConverter
	{
		#region IValueConverter members
		/// <summary>
		/// value converter
		/// </summary>
		/// <param name="value">object</param>
		/// <param name="targetType">target type</param>
		/// <param name="parameter">parameter</param>
		/// <param name="culture">CultureInfo</param>
		/// <returns>ScaleTransform object</returns>
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// Only a boxed double is accepted. Any other value, including null, throws
			// NotSupportedException.
			if (value is Double)
			{
				var sc = value as Double?;
				// Both axes get the same factor, so scaling is uniform. For example, 1.5 gives
				// ScaleX = ScaleY = 1.5.
				return new ScaleTransform(sc.GetValueOrDefault(1), sc.GetValueOrDefault(1));
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Value convertBack method
		/// </summary>
		/// <param name="value">object value</param>
		/// <param name="targetType">target type</param>
		/// <param name="parameter">parameter</param>
		/// <param name="culture">CultureInfo</param>
		/// <returns>result object</returns>
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// One-way only. Bindings using this converter must not write back.
			throw new NotSupportedException();
		}
		#endregion
	}
}
