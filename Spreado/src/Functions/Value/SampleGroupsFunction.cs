/*
 * Lists the names of sample groups that are not deleted and have a non-blank name. Duplicates are
 * kept, in list order.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class SampleGroupsFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.SampleGroups";

    public SampleGroupsFunction()
        : base(FunctionName)
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method) => method
        .SampleGroupList
        .Where(g => !g.IsDeleted && !string.IsNullOrWhiteSpace(g.Name))
        .Select(g => g.Name!);
}
