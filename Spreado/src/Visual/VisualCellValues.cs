using System.Diagnostics.CodeAnalysis;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;

namespace Spreado.Visual;

/// <summary>
/// Reads the values that the visual Q.V* functions leave in cells: the raw cell value and, for
/// plot cells, their visualization data.
/// </summary>
public static class VisualCellValues
{
    /// <summary>
    /// The cell's value as the engine holds it, before any formatting; null outside the sheet.
    /// </summary>
    public static object? GetRawValue(IWorksheet worksheet, int row, int column)
    {
        if (worksheet is null || row < 0 || column < 0 || row >= worksheet.RowCount || column >= worksheet.ColumnCount)
            return null;

        return worksheet.GetValue(row, column);
    }

    /// <summary>
    /// True when the cell holds the data of a plot, which names the plot's row, column, sample and
    /// compound.
    /// </summary>
    public static bool TryGetVisualizationData(IWorksheet worksheet, int row, int column, [NotNullWhen(true)] out VisualizationData? data)
    {
        data = GetRawValue(worksheet, row, column) as VisualizationData;
        return data is not null;
    }
}
