/*
 * Converts a value to a bound property's type and returns null instead of throwing when it cannot,
 * which CellBinding.SetValue treats as a failed write when the input was not null. Nullable
 * targets are unwrapped first, so int? is handled as int. A value already of the target type
 * passes through unchanged. Enums and several types parsed from text get explicit handling, string
 * targets use ToString, and everything else goes through Convert.ChangeType in the current
 * culture.
 */
using System.Globalization;

namespace Fast.Model;

/// <summary>
/// Coerces values between editor/text representations and bound property types.
/// </summary>
public static class ValueConversion
{
	public static object? ConvertTo(object? value, Type targetType)
	{
		if (value is null)
		{
			return null;
		}
		var nullable = Nullable.GetUnderlyingType(targetType) ?? targetType;
		if (nullable.IsInstanceOfType(value))
		{
			return value;
		}
		if (nullable.IsEnum)
		{
			if (value is string s)
			{
				// Enum names match case-insensitively; a non-string value is read as a 64-bit
				// integer and mapped onto the enum.
				return Enum.TryParse(nullable, s, ignoreCase: true, out var enumValue) ? enumValue : null;
			}
			try
			{
				return Enum.ToObject(nullable, Convert.ToInt64(value, CultureInfo.CurrentCulture));
			}
			catch
			{
				return null;
			}
		}
		if (value is string text)
		{
			if (nullable == typeof(bool))
			{
				return bool.TryParse(text, out var b) ? b : null;
			}
			if (nullable == typeof(DateTime))
			{
				return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt) ? dt : null;
			}
			if (nullable == typeof(TimeSpan))
			{
				return TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out var ts) ? ts : null;
			}
			if (nullable == typeof(FastColor))
			{
				return FastColor.FromHex(text);
			}
			if (nullable == typeof(CsvText))
			{
				return new CsvText(text);
			}
			// Parse numeric text in the current culture explicitly.
			if (nullable == typeof(int))
			{
				return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var i) ? i : null;
			}
			if (nullable == typeof(long))
			{
				return long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var l) ? l : null;
			}
			if (nullable == typeof(double))
			{
				// Thousands separators are allowed, so in an en-US culture "1,234.5" parses to
				// 1234.5.
				return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var d) ? d : null;
			}
			if (nullable == typeof(decimal))
			{
				return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var m) ? m : null;
			}
		}
		if (nullable == typeof(string))
		{
			return value.ToString();
		}
		try
		{
			return Convert.ChangeType(value, nullable, CultureInfo.CurrentCulture);
		}
		catch
		{
			return null;
		}
	}
}
