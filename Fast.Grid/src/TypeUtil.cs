namespace Fast.Grid;

/// <summary>Small type helpers reused across the grid internals.</summary>
internal static class TypeUtil
{
    /// <summary>Returns the non-nullable underlying type of <paramref name="type"/> when it is a nullable value
    /// type; otherwise returns <paramref name="type"/> unchanged (including <c>null</c>).</summary>
    public static Type? Strip(Type? type) => type == null
        ? null : Nullable.GetUnderlyingType( type ) ?? type;
}
