/*
 * Q.AnalyteTypes: for the Method given by MethodNameListFunction, yields the names of analyte
 * types that are not deleted and whose name is not null, empty or whitespace.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class AnalyteTypesFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.AnalyteTypes";

    public AnalyteTypesFunction()
        : base("Q.AnalyteTypes")
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method)
        => method.AnalyteTypeList
                 .Where(static t => !t.IsDeleted && !string.IsNullOrWhiteSpace(t.Name))
                 .Select(static t => t.Name!);
}
