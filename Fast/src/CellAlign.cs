using System;

namespace Fast;

/// <summary>
/// Default horizontal alignment for grid cells. Derived from the <b>definition</b>
/// (column value type) — never from the concrete value — so every row of a column
/// aligns the same and header/body never split across renders. Null value types
/// with no hint stay <see cref="HAlign.Left"/>.
/// </summary>
public static class CellAlign
{
    /// <summary>From a column value type (preferred), else the erased value.</summary>
    public static HAlign For(Type? valueType, object? value = null)
    {
        // The column type wins, and the value's type is used only when no column type is given.
        // Nullable<T> is reduced to T, so int? aligns like int.
        var t = Strip(valueType) ?? Strip(value?.GetType());
        if (t is null) return HAlign.Left;

        if (t == typeof(bool)) return HAlign.Center;
        if (t.IsEnum) return HAlign.Center;
        // The value check covers a RowNumber held in a column of another type, such as object.
        if (t == typeof(Model.RowNumber) || value is Model.RowNumber) return HAlign.Right;
        if (IsNumeric(t)) return HAlign.Right;
        if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(TimeOnly) || t == typeof(TimeSpan))
            return HAlign.Right;

        return HAlign.Left;
    }

    /// <summary>When only the value is available (no column type).</summary>
    public static HAlign ForValue(object? value) => For(value?.GetType(), value);

    static Type? Strip(Type? type)
    {
        if (type is null) return null;
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    /// <summary>
    /// Only exact matches count. Types not listed, such as Half or BigInteger, align left.
    /// </summary>
    static bool IsNumeric(Type t) =>
        t == typeof(sbyte) || t == typeof(byte) || t == typeof(short) || t == typeof(ushort)
        || t == typeof(int) || t == typeof(uint) || t == typeof(long) || t == typeof(ulong)
        || t == typeof(float) || t == typeof(double) || t == typeof(decimal)
        || t == typeof(nint) || t == typeof(nuint);
}
