/*
 * Declares four visual worksheet functions. Each reads a sample path, and three of them also read
 * a compound name, then packs these with the calling cell's position into a VisualizationData
 * object stored as the cell result. Each one registers a PlotVisualizer of the matching PlotKind,
 * which later draws from that data. The slot count passed to the factory is 3, 5, 4 or 6 by
 * function, and the factory setters fill the slots for all but VSample.
 */
using Spreado.Functions.Abstractions;
using GrapeCity.CalcEngine;


namespace Spreado.Functions.Visual;

/// <summary>
/// Renders a plot for a single sample file.
/// </summary>
public sealed class VSampleFunction : ValrebexVisualFunctionBase
{
    public const string FunctionName = "Q.VSample";

    public VSampleFunction()
        : base(FunctionName, 1, 1, new PlotVisualizer(PlotKind.Sample))
    {
    }

    protected override void EvaluateVisual(IArguments arguments, IValue result)
    {
        var ctx = arguments.EvaluationContext!;
        var samplePath = ReadSamplePath(arguments, 0, ctx);

        // Resolve the row/column that this cell occupies.
        var row = ctx.ContextRow + ctx.ArrayRowOffset;
        var col = ctx.ContextColumn + ctx.ArrayColumnOffset;

        // There are three slots, filled here directly in order: row, column, sample path. Row and
        // column are stored as doubles.
        var visualizationDataPlot = ValrebexVisualizationFactory.Create(3);
        ((IPrimitiveValue)visualizationDataPlot.Parameters[0]).SetValue(ctx, (double)row);
        ((IPrimitiveValue)visualizationDataPlot.Parameters[1]).SetValue(ctx, (double)col);
        ((IPrimitiveValue)visualizationDataPlot.Parameters[2]).SetValue(ctx, samplePath);
        ((IPrimitiveValue)result).SetValue(visualizationDataPlot, true);
    }
}

/// <summary>
/// Renders a plot for one compound in a sample.
/// </summary>
public sealed class VCompoundFunction : ValrebexVisualFunctionBase
{
    public const string FunctionName = "Q.VCompound";

    public VCompoundFunction()
        : base(FunctionName, 2, 3, new PlotVisualizer(PlotKind.Compound))
    {
    }

    protected override void EvaluateVisual(IArguments arguments, IValue result)
    {
        var ctx = arguments.EvaluationContext!;
        var samplePath = ReadSamplePath(arguments, 0, ctx);
        var compoundName = ReadCompoundName(arguments, 1, ctx);
        // The third argument is optional. When it is omitted, useArea is false; otherwise it is
        // read as a logical.
        var useArea = arguments.Count > 2 && ((IReadonlyPrimitiveValue)arguments[2]).GetLogical(ctx, true);
        var row = ctx.ContextRow + ctx.ArrayRowOffset;
        var col = ctx.ContextColumn + ctx.ArrayColumnOffset;

        var visualizationDataPlot = ValrebexVisualizationFactory.Create(5);
        ValrebexVisualizationFactory.SetCompoundParameters(
            visualizationDataPlot, ctx, row, col, samplePath, compoundName, useArea);
        ((IPrimitiveValue)result).SetValue(visualizationDataPlot, true);
    }
}

/// <summary>
/// Renders the calibration plot of a compound.
/// </summary>
public sealed class VCalibrationFunction : ValrebexVisualFunctionBase
{
    public const string FunctionName = "Q.VCalibration";

    public VCalibrationFunction()
        : base(FunctionName, 2, 2, new PlotVisualizer(PlotKind.Calibration))
    {
    }

    protected override void EvaluateVisual(IArguments arguments, IValue result)
    {
        var ctx = arguments.EvaluationContext!;
        var samplePath = ReadSamplePath(arguments, 0, ctx);
        var compoundName = ReadCompoundName(arguments, 1, ctx);
        var row = ctx.ContextRow + ctx.ArrayRowOffset;
        var col = ctx.ContextColumn + ctx.ArrayColumnOffset;

        // There are four slots. SetCalibrationParameters fills them from row, column, sample path
        // and compound name; this function takes no area flag.
        var visualizationDataPlot = ValrebexVisualizationFactory.Create(4);
        ValrebexVisualizationFactory.SetCalibrationParameters(
            visualizationDataPlot, ctx, row, col, samplePath, compoundName);
        ((IPrimitiveValue)result).SetValue(visualizationDataPlot, true);
    }
}

/// <summary>
/// Renders the qualifier plot of a compound.
/// </summary>
public sealed class VQualifierFunction : ValrebexVisualFunctionBase
{
    public const string FunctionName = "Q.VQualifier";

    public VQualifierFunction()
        : base(FunctionName, 3, 3, new PlotVisualizer(PlotKind.Qualifier))
    {
    }

    protected override void EvaluateVisual(IArguments arguments, IValue result)
    {
        var ctx = arguments.EvaluationContext!;
        var samplePath = ReadSamplePath(arguments, 0, ctx);
        var compoundName = ReadCompoundName(arguments, 1, ctx);
        // The int cast truncates toward zero, so 2.9 becomes 2. Without a third argument, the
        // qualifier number is 0.
        var numQual = arguments.Count > 2
            ? (int)((IReadonlyPrimitiveValue)arguments[2]).GetNumber(ctx, true)
            : 0;
        var row = ctx.ContextRow + ctx.ArrayRowOffset;
        var col = ctx.ContextColumn + ctx.ArrayColumnOffset;

        // There are six slots, filled by SetQualifierParameters with the qualifier number added to
        // the row, column, sample path and compound name inputs.
        var visualizationDataPlot = ValrebexVisualizationFactory.Create(6);
        ValrebexVisualizationFactory.SetQualifierParameters(
            visualizationDataPlot, ctx, row, col, samplePath, compoundName, numQual);
        ((IPrimitiveValue)result).SetValue(visualizationDataPlot, true);
    }
}
