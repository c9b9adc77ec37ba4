/*
 * Defines the Q.AcqKeys list function, which yields the acquisition key names from a method's key
 * list.
 */
using Spreado.Functions.Abstractions;
using Valrebex.Core.Models.Method;

namespace Spreado.Functions.Value;

/// <summary>
/// All acquisition key names from the batch method.
/// </summary>
public sealed class AcqKeysFunction : MethodNameListFunction
{
    public const string FunctionName = "Q.AcqKeys";

    public AcqKeysFunction() : base(FunctionName)
    {
    }

    /// <summary>
    /// Deleted keys are skipped, and a null name becomes an empty string, so there is exactly one
    /// entry for each kept key.
    /// </summary>
    protected override IEnumerable<string> EnumerateNames(Method method)
        => method.AcqKeyList
            .Where(a => !a.IsDeleted)
            .Select(a => a.Name ?? string.Empty);
}
