/*
 * Packs a visual function's arguments into a VisualizationData parameter list using a fixed
 * positional layout, and reads them back by index. In all three setters, slots 0 to 3 hold the
 * row, column, sample path and compound name. Slot 4 holds either the integration flag or the
 * qualifier overlay, and slot 5, when present, is reset to 0. The readers return -1, null or false
 * for an index past the end, so a shorter list reads as defaults.
 */
using GrapeCity.CalcEngine;

namespace Spreado.Functions.Abstractions;

internal static class ValrebexVisualizationDataExtensions
{
    internal static int GetInt(this VisualizationData data, int index)
    {
        // A slot past the end yields -1; for example, GetInt(data, 5) on a five-parameter list
        // returns -1.
        if (index >= data.Parameters.Count)
            return -1;

        return Convert.ToInt32(data.Parameters[index].GetNumber(null, true));
    }

    internal static string? GetString(this VisualizationData data, int index)
    {
        return index >= data.Parameters.Count
            ? null
            : data.Parameters[index].GetText(null, true);
    }

    internal static bool GetBool(this VisualizationData data, int index)
    {
        return index < data.Parameters.Count && data.Parameters[index].GetLogical(null, true);
    }
}

internal static class ValrebexVisualizationFactory
{
    /// <summary>
    /// The count must cover every slot the matching setter writes: at least 5 for compound and
    /// qualifier data, and at least 4 for calibration data.
    /// </summary>
    internal static VisualizationData Create(int parameterCount) =>
        new("Spreado", parameterCount);

    internal static void SetCompoundParameters(
        VisualizationData data,
        IEvaluationContext ctx,
        int row,
        int column,
        string samplePath,
        string compoundName,
        bool useOriginalIntegration)
    {
        data.Parameters[0].SetValue(ctx, row);
        data.Parameters[1].SetValue(ctx, column);
        data.Parameters[2].SetValue(ctx, samplePath ?? string.Empty);
        data.Parameters[3].SetValue(ctx, compoundName ?? string.Empty);
        // Slots 0 to 3 are set through the context overload, while the flag is set through the
        // other overload.
        data.Parameters[4].SetValue(useOriginalIntegration, true);
    }

    internal static void SetCalibrationParameters(
        VisualizationData data,
        IEvaluationContext ctx,
        int row,
        int column,
        string samplePath,
        string compoundName)
    {
        data.Parameters[0].SetValue(ctx, row);
        data.Parameters[1].SetValue(ctx, column);
        data.Parameters[2].SetValue(ctx, samplePath ?? string.Empty);
        data.Parameters[3].SetValue(ctx, compoundName ?? string.Empty);
    }

    internal static void SetQualifierParameters(
        VisualizationData data,
        IEvaluationContext ctx,
        int row,
        int column,
        string samplePath,
        string compoundName,
        int overlay)
    {
        data.Parameters[0].SetValue(ctx, row);
        data.Parameters[1].SetValue(ctx, column);
        data.Parameters[2].SetValue(ctx, samplePath ?? string.Empty);
        data.Parameters[3].SetValue(ctx, compoundName ?? string.Empty);
        data.Parameters[4].SetValue(overlay, true);

        if (data.Parameters.Count > 5)
            data.Parameters[5].SetValue(0, true);
    }
}
