namespace Spreado.Data;

/// <summary>
/// The selection resolvers that read a worksheet function's arguments.
/// </summary>
internal static partial class SelectionContext
{
    public static string? ResolveSampleArgument(GrapeCity.CalcEngine.IArguments arguments, int index)
    {
        // A missing optional argument falls back to the active sample.
        if (index >= arguments.Count)
            return ResolveSamplePath(null);

        var ctx = arguments.EvaluationContext;
        return ResolveSamplePath(arguments[index].GetScalarString(ctx));
    }

    public static string? ResolveCompoundArgument(GrapeCity.CalcEngine.IArguments arguments, int index)
    {
        if (index >= arguments.Count)
            return ResolveCompoundName(null);

        var ctx = arguments.EvaluationContext;
        return ResolveCompoundName(arguments[index].GetScalarString(ctx));
    }
}
