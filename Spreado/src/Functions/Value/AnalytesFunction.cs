/*
 * Q.Analytes: for the Method given by MethodNameListFunction, yields the names of analytes that
 * are not deleted and whose name is not null, empty or whitespace.
 */
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

public sealed class AnalytesFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.Analytes";

    public AnalytesFunction()
        : base("Q.Analytes")
    {
    }

    protected override IEnumerable<string> EnumerateNames(Method method)
        => method.AnalyteList
                 .Where(static a => !a.IsDeleted && !string.IsNullOrWhiteSpace(a.Name))
                 .Select(static a => a.Name!);
}
