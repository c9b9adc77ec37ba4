/*
 * Draws a cell's plot. When the cell value is VisualizationData, it hands that data and the plot
 * kind fixed at construction to PlotHost.CreateLazyPlot; any other value yields an empty Border.
 */
using Spreado.Plots;
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet;

namespace Spreado.Functions.Visual;

internal sealed class PlotVisualizer : FunctionVisualizer
{
    private readonly PlotKind _kind;

    internal PlotVisualizer(PlotKind kind)
    {
        _kind = kind;
    }

    public override bool IsShowCell(object cellValue)
    {
        return false;
    }

    protected override System.Windows.UIElement PaintContent(PaintingContext paintingContext, CellData cellData)
    {
        if (cellData.Value is not VisualizationData visualizationDataPlot)
        {
            return new System.Windows.Controls.Border();
        }

        return PlotHost.CreateLazyPlot(_kind, visualizationDataPlot);
    }
}
