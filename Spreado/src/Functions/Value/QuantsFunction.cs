/*
 * Lists the distinct QntKey values of non-deleted quants under non-deleted analytes. Null keys
 * become empty strings, so they collapse into one entry.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class QuantsFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.Quants";

    public QuantsFunction()
        : base(FunctionName)
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method) => method
        .AnalyteList
        .Where(a => !a.IsDeleted)
        .SelectMany(a => a.QuantList)
        .Where(q => !q.IsDeleted)
        .Select(q => q.QntKey ?? string.Empty)
        .Distinct();
}
