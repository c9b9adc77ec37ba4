/*
 * Turns a report reference name's sample value into display text. It resolves the raw value and
 * returns empty text for null, NaN or infinite numbers, blank strings and byte arrays. A positive
 * tick count on the ModifiedUtcTicks property becomes a UTC DateTime. Each registration lookup key
 * is then tried in turn, and the first matching registration's format string is applied.
 * Type-based default formatting in the current culture covers the case where no registration
 * matches or the registered format cannot be used.
 */
using System.Globalization;
using Valrebex.WPF.Views.Utilities;
using Spreado.Design;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Formats reference name sample values using field registration (when available), falling back to declared type formatting.
/// </summary>
internal static class ReferenceNameValueFormatter
{
    public static string Format(NameInfo row, string sampleRelativePath, string compoundName)
    {
        object rawValue = ReferenceNameValueResolver.ResolveRaw(row, sampleRelativePath, compoundName);
        if (rawValue == null || IsEmptyValue(rawValue))
        {
            return string.Empty;
        }

        // Normalization runs before any formatting so that a registered date format string applies
        // to a DateTime rather than to the raw tick number.
        rawValue = NormalizeValueForFormat(row, rawValue);

        // Called on every Format call, before the first lookup.
        FieldRegistrationRepository.Initialize();

        // Keys are tried in enumeration order and the first non-null registration wins. If its
        // format string is blank, the value still goes to FormatWithRegistration, which then falls
        // back to default formatting rather than trying the next key.
        foreach ((string source, string property) in ReferenceNameFieldIdentity.EnumerateRegistrationLookupKeys(row.Source, row.Property))
        {
            FieldRegistrationRepository.FieldRegistration registration =
                FieldRegistrationRepository.GetByFieldIdentity(source, property);

            if (registration != null)
            {
                return FormatWithRegistration(rawValue, registration.FormatString);
            }
        }

        return FormatDefault(rawValue);
    }

    /// <summary>
    /// Only the ModifiedUtcTicks property, matched case-insensitively, is rewritten. For example, a
    /// long value of 1 becomes a UTC DateTime one tick after DateTime.MinValue. Zero, negative and
    /// non-integer values pass through unchanged.
    /// </summary>
    private static object NormalizeValueForFormat(NameInfo row, object value)
    {
        if (!row.Property.Equals(
            nameof(Valrebex.Core.Models.Work.DocumentTemplate.ModifiedUtcTicks),
            System.StringComparison.OrdinalIgnoreCase))
        {
            return value;
        }

        if (value is long ticks && ticks > 0)
        {
            return new System.DateTime(ticks, System.DateTimeKind.Utc);
        }

        if (value is int asInt && asInt > 0)
        {
            return new System.DateTime(asInt, System.DateTimeKind.Utc);
        }

        return value;
    }

    private static bool IsEmptyValue(object value)
    {
        switch (value)
        {
            case null:
                return true;
            case double d:
                return double.IsNaN(d) || double.IsInfinity(d);
            case float f:
                return float.IsNaN(f) || float.IsInfinity(f);
            case string text:
                return string.IsNullOrWhiteSpace(text);
            // Any byte array counts as empty, so binary values render as blank text.
            case byte[]:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// A FormatException thrown by a format string the value rejects is swallowed, and the value is
    /// rendered by FormatDefault instead.
    /// </summary>
    private static string FormatWithRegistration(object value, string formatString)
    {
        if (!string.IsNullOrWhiteSpace(formatString) && value is System.IFormattable formattable)
        {
            try
            {
                return formattable.ToString(formatString, CultureInfo.CurrentCulture) ?? string.Empty;
            }
            catch (System.FormatException)
            {
            }
        }

        return FormatDefault(value);
    }

    private static string FormatDefault(object value)
    {
        // Booleans render as "True" or "False" regardless of culture, and enums render by name. A
        // null result from ToString becomes empty text.
        return value switch
        {
            string s => s,
            bool b => b ? "True" : "False",
            System.Enum e => e.ToString(),
            System.IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture) ?? string.Empty,
            _ => System.Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty,
        };
    }
}
