/*
 * Tests and converts strings as numbers of a chosen numeric type. Double and decimal parsing use
 * NumberStyles.Any with the current UI culture, while the integer and float cases use each type's
 * default TryParse style. The two method families treat blank input differently. IsNumber rejects
 * null or empty strings. ToNumber turns null, empty or whitespace-only text into a boxed int 0 and
 * returns null when parsing fails.
 */
using System;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
	public static class StringExtensions
	{
		public static bool IsNumber(this string str, bool integer = false)
		{
			if (string.IsNullOrEmpty(str))
				return false;

			// Even with integer set, the text is parsed into a double, so integer text too large
			// for long still counts as a number. NumberStyles.Integer only rules out decimal
			// points, exponents and thousands separators.
			var styles = integer ? NumberStyles.Integer : NumberStyles.Any;
			double d;
			return double.TryParse(str, styles, CultureInfo.CurrentUICulture, out d);
		}

		public static bool IsNumber(this string str, Type numberType)
		{
			if (string.IsNullOrEmpty(str))
				return false;

			if (numberType == null)
			{
				// A null type falls back to the general double check, without the integer
				// restriction.
				return str.IsNumber();
			}

			TypeCode tc = Type.GetTypeCode(numberType);
			switch (tc)
			{
				case TypeCode.SByte:
					sbyte sb;
					return sbyte.TryParse(str, out sb);

				case TypeCode.Byte:
					byte b;
					return byte.TryParse(str, out b);

				case TypeCode.Int16:
					short sh;
					return short.TryParse(str, out sh);

				case TypeCode.UInt16:
					ushort ush;
					return ushort.TryParse(str, out ush);

				case TypeCode.Int32:
					int i;
					return int.TryParse(str, out i);

				case TypeCode.UInt32:
					uint ui;
					return uint.TryParse(str, out ui);

				case TypeCode.Int64:
					long l;
					return long.TryParse(str, out l);

				case TypeCode.UInt64:
					ulong ul;
					return ulong.TryParse(str, out ul);

				case TypeCode.Single:
					float f;
					return float.TryParse(str, out f);

				case TypeCode.Double:
					double d;
					return double.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out d);

				case TypeCode.Decimal:
					decimal dc;
					return decimal.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out dc);

				default:
					// Non-numeric type codes such as String or Boolean throw rather than returning
					// false.
					throw new ArgumentException($"{numberType} is not a valid number type.");
			}
		}

		/// <summary>
		/// When str is blank, the boxed int 0 is converted to T. When str is unparsable, the
		/// null result becomes default(T).
		/// </summary>
		public static T ToNumber<T>(this string str)
		{
			object value = str.ToNumber(typeof(T));
			// Convert.ChangeType turns the boxed result into T; for example, the int 0 from a
			// blank string becomes 0.0 when T is double.
			return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
		}

		public static object ToNumber(this string str, Type numberType)
		{
			if (string.IsNullOrWhiteSpace(str))
			{
				// Returns a boxed int whatever numberType asks for, and does so before numberType
				// is checked, so blank text never throws, even for non-numeric types.
				return 0;
			}
			if (numberType == null)
			{
				numberType = typeof(double);
			}
			switch (Type.GetTypeCode(numberType))
			{
				case TypeCode.SByte:
					sbyte sb;
					if (sbyte.TryParse(str, out sb))
					{
						return sb;
					}
					break;

				case TypeCode.Byte:
					byte b;
					if (byte.TryParse(str, out b))
					{
						return b;
					}
					break;

				case TypeCode.Int16:
					short sh;
					if (short.TryParse(str, out sh))
					{
						return sh;
					}
					break;

				case TypeCode.UInt16:
					ushort ush;
					if (ushort.TryParse(str, out ush))
					{
						return ush;
					}
					break;

				case TypeCode.Int32:
					int i;
					if (int.TryParse(str, out i))
					{
						return i;
					}
					break;

				case TypeCode.UInt32:
					uint ui;
					if (uint.TryParse(str, out ui))
					{
						return ui;
					}
					break;

				case TypeCode.Int64:
					long l;
					if (long.TryParse(str, out l))
					{
						return l;
					}
					break;

				case TypeCode.UInt64:
					ulong ul;
					if (ulong.TryParse(str, out ul))
					{
						return ul;
					}
					break;

				case TypeCode.Single:
					float f;
					if (float.TryParse(str, out f))
					{
						return f;
					}
					break;

				case TypeCode.Double:
					double d;
					if (double.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out d))
					{
						return d;
					}
					break;

				case TypeCode.Decimal:
					decimal dc;
					if (decimal.TryParse(str, NumberStyles.Any, CultureInfo.CurrentUICulture, out dc))
					{
						return dc;
					}
					break;

				default:
					throw new ArgumentException($"{numberType} is not a valid number type.");
			}

			// Reached only after a failed parse; a whitespace-only string such as "  " never gets
			// here because it already returned 0.
			return null;
		}
	}
}
