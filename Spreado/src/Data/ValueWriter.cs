/*
 * Writes any CLR value into a CalcEngine cell, choosing the SetValue call by runtime type. Null
 * and NaN become empty text, and all integer types and decimal become double. Non-finite values
 * that NumericText formats become text. Booleans, dates and time spans use their own overloads,
 * while enums and everything else are written as strings.
 */
using GrapeCity.CalcEngine;
using Valrebex.Core.Extensions;

namespace Spreado.Data;

/// <summary>
/// Converts CLR values into CalcEngine cell values.
/// </summary>
internal static class ValueWriter
{
    public static void SetCellValue(IPrimitiveValue cell, object? value)
    {
        switch (value)
        {
            case null:
                cell.SetValue(string.Empty, calculateOnlyIfDirty: true);
                break;
            case double d:
                // NaN is caught first, so it never reaches TryFormatNonFinite and always leaves
                // the cell empty.
                if (double.IsNaN(d))
                {
                    cell.SetValue(string.Empty, calculateOnlyIfDirty: true);
                    break;
                }
                // When TryFormatNonFinite succeeds, the value is stored as its text output instead
                // of a number.
                if (NumericText.TryFormatNonFinite(d, out var infNan))
                {
                    cell.SetValue(infNan, calculateOnlyIfDirty: true);
                    break;
                }
                cell.SetValue(d, calculateOnlyIfDirty: false);
                break;
            case int i:
                cell.SetValue((double)i, calculateOnlyIfDirty: false);
                break;
            // Values above 2^53 lose precision in the double cast; for example, 9007199254740993
            // becomes 9007199254740992. The same holds for ulong below.
            case long l:
                cell.SetValue((double)l, calculateOnlyIfDirty: false);
                break;
            case short s:
                cell.SetValue((double)s, calculateOnlyIfDirty: false);
                break;
            case byte b:
                cell.SetValue((double)b, calculateOnlyIfDirty: false);
                break;
            case uint ui:
                cell.SetValue((double)ui, calculateOnlyIfDirty: false);
                break;
            case ulong ul:
                cell.SetValue((double)ul, calculateOnlyIfDirty: false);
                break;
            case ushort us:
                cell.SetValue((double)us, calculateOnlyIfDirty: false);
                break;
            case sbyte sb:
                cell.SetValue((double)sb, calculateOnlyIfDirty: false);
                break;
            // The decimal-to-double cast can round; for example, 0.1m becomes the nearest double.
            case decimal dec:
                cell.SetValue((double)dec, calculateOnlyIfDirty: false);
                break;
            case float f:
                if (float.IsNaN(f))
                {
                    cell.SetValue(string.Empty, calculateOnlyIfDirty: true);
                    break;
                }
                if (NumericText.TryFormatNonFinite(f, out var infF))
                {
                    cell.SetValue(infF, calculateOnlyIfDirty: true);
                    break;
                }
                cell.SetValue(f, calculateOnlyIfDirty: false);
                break;
            case bool flag:
                cell.SetValue(flag);
                break;
            case DateTime dt:
                cell.SetValue(dt);
                break;
            case TimeSpan ts:
                cell.SetValue(ts);
                break;
            // An enum is written by name, so PlotKind.Compound becomes "Compound". An undefined
            // value is written as its number.
            case Enum enumValue:
                cell.SetValue(enumValue.ToString(), calculateOnlyIfDirty: true);
                break;
            // Strings land here unchanged. A null from ToString falls back to empty text.
            default:
                cell.SetValue(Convert.ToString(value) ?? string.Empty, calculateOnlyIfDirty: true);
                break;
        }
    }
}
