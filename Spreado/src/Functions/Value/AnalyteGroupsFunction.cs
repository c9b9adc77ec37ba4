/*
 * Q.AnalyteGroups: for the Method that MethodNameListFunction passes in, yields the names of
 * analyte groups that are not deleted and whose name is not null, empty or whitespace.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class AnalyteGroupsFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.AnalyteGroups";

    public AnalyteGroupsFunction()
        : base("Q.AnalyteGroups")
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method)
        => method.AnalyteGroupList
                 .Where(static g => !g.IsDeleted && !string.IsNullOrWhiteSpace(g.Name))
                 .Select(static g => g.Name!);
}
