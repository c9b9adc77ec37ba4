/*
 * Base for visual worksheet functions. Evaluate skips all work while no batch is open and runs
 * EvaluateVisual inside a catch-all. EvaluateCellValue calls EvaluateVisual directly, with no
 * batch check and no exception guard. Derived classes read sample and compound arguments through
 * the two helpers, which take the argument's text at the current array offset, resolve it through
 * SelectionContext, and fall back to an empty string.
 */
using GrapeCity.CalcEngine;
using Spreado.Data;

namespace Spreado.Functions.Abstractions;

/// <summary>
/// Base for visual Spreado functions (<c>=Function(...)</c>).
/// </summary>
public abstract class ValrebexVisualFunctionBase : VisualFunction
{
    /// <summary>
    /// Fixes the function attributes for every subclass; only the name, the argument counts and the
    /// visualizer vary.
    /// </summary>
    protected ValrebexVisualFunctionBase(
        string functionName,
        int minArgs,
        int maxArgs,
        IFunctionVisualizer visualizer)
        : base(
            functionName,
            minArgs,
            maxArgs,
            FunctionAttributes.GridScenariosSupported
            | FunctionAttributes.HandlesExpandReference
            | FunctionAttributes.MacroScenariosSupported,
            visualizer)
    {
    }

    /// <inheritdoc />
    protected override bool IsArrayParameter(int argIndex) => false;

    /// <inheritdoc />
    protected override bool Evaluate(IArguments arguments, IValue result)
    {
        if (BatchAccess.CurrentBatch == null)
            return true; // no open batch — leave cell empty and complete

        try
        {
            EvaluateVisual(arguments, result);
        }
        catch
        {
            // Avoid taking down the CalcEngine workbook calc on evaluation failures.
        }

        // Returns true on every path, including after a swallowed failure.
        return true;
    }

    /// <inheritdoc />
    protected override void EvaluateCellValue(IArguments arguments, IValue result) =>
        EvaluateVisual(arguments, result);

    protected abstract void EvaluateVisual(IArguments arguments, IValue result);

    protected static string ReadSamplePath(IArguments arguments, int index, IEvaluationContext ctx) =>
        SelectionContext.ResolveSamplePath(
            arguments[index].ToObjectTable(ctx).GetString(ctx.ArrayRowOffset, ctx.ArrayColumnOffset))
        ?? string.Empty;

    protected static string ReadCompoundName(IArguments arguments, int index, IEvaluationContext ctx) =>
        SelectionContext.ResolveCompoundName(
            arguments[index].ToObjectTable(ctx).GetString(ctx.ArrayRowOffset, ctx.ArrayColumnOffset))
        ?? string.Empty;
}
