/*
 * Q.Doses: yields the dose names of the Method that MethodNameListFunction passes in. Only deleted
 * doses are skipped, and a null name is returned as an empty string.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class DosesFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.Doses";

    public DosesFunction()
        : base("Q.Doses")
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method)
        => method.DoseList
                 .Where(static d => !d.IsDeleted)
                 .Select(static d => d.Name ?? string.Empty);
}
