/*
 * Lists the names of analyte sum groups that are not deleted and have a non-blank name. Duplicates
 * are kept, in list order.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class SumGroupsFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.SumGroups";

    public SumGroupsFunction()
        : base(FunctionName)
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method) => method
        .AnalyteSumGroupList
        .Where(g => !g.IsDeleted && !string.IsNullOrWhiteSpace(g.Name))
        .Select(g => g.Name!);
}
