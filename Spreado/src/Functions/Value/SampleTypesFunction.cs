/*
 * Lists the names of sample types that are not deleted and have a non-blank name. Duplicates are
 * kept, in list order.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class SampleTypesFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.SampleTypes";

    public SampleTypesFunction()
        : base(FunctionName)
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method) => method
        .SampleTypeList
        .Where(t => !t.IsDeleted && !string.IsNullOrWhiteSpace(t.Name))
        .Select(t => t.Name!);
}
