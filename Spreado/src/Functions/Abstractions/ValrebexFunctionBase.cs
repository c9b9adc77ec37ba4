using GrapeCity.CalcEngine;
using Valrebex.Core.Infrastructure;
using Spreado.Data;

namespace Spreado.Functions.Abstractions;

/// <summary>
/// Base for Spreado worksheet functions (<c>=Function(...)</c>).
/// Skips evaluation outside an active batch and surfaces VALUE errors in formulas.
/// </summary>
public abstract class ValrebexFunctionBase : Function
{
    /// <summary>
    /// Prefix reserved for internal names, so they stay apart from names a user defines.
    /// </summary>
    public const string InternalPrefix = "_";

    protected ValrebexFunctionBase(
        string name,
        int minArgs,
        int maxArgs,
        FunctionAttributes attributes)
        : base(name, minArgs, maxArgs, attributes)
    {
    }

    /// <inheritdoc />
    protected override void Evaluate(IArguments arguments, IValue result)
    {
        // Check before any argument is read, so every derived function returns blank while no
        // batch is open.
        if (BatchAccess.CurrentBatch == null)
        {
            // No open batch — blank result, no VALUE error.
            result.SetValue(result.CreateValuesArray(0, 0));
            return;
        }

        try
        {
            EvaluateCore(arguments, result);
        }
        catch (Exception ex)
        {
            // Log first, so the failure is recorded even though the cell only ever shows a VALUE
            // error.
            LogEvaluationError(ex);
            // Surface a VALUE error in the cell instead of crashing the calc engine.
            ((IPrimitiveValue)result).SetValue(CalcError.Value);
        }
    }

    private void LogEvaluationError(Exception ex)
    {
        // A stack overflow gets a hint about field paths and no stack dump, since the stack trace
        // would be huge.
        var summary = ex is StackOverflowException
            ? $"{Name}: stack overflow while resolving a field path (check for unknown or circular path segments)"
            : $"{Name}: {ex.GetType().Name}: {ex.Message}";

        Valrebex.Core.Infrastructure.Logging.Error(summary);

        if (ex is not StackOverflowException)
            Valrebex.Core.Infrastructure.Logging.Exception(ex);
    }

    /// <summary>
    /// Runs only while a batch is open; any exception it throws becomes a VALUE error.
    /// </summary>
    protected abstract void EvaluateCore(IArguments arguments, IValue result);
}
