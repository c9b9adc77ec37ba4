/*
 * Paints a calibration curve cell as a static image: it resolves the client rectangle, builds and
 * configures a fresh chart at logical size, renders it to a bitmap and draws that.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Grid;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Passive read-only renderer.</summary>
public sealed class CalibrationCurveCellViewer : ICellViewer
{
    /// <summary>
    /// A null value in a column typed as CalibrationCurveCell passes here but draws nothing in
    /// Render.
    /// </summary>
    public bool CanRender(Type valueType, object? value)
        => value is CalibrationCurveCell || valueType == typeof(CalibrationCurveCell);

    public void Render(DrawingContext dc, Rect bounds, CellRenderContext ctx)
    {
        if (ctx.Value is not CalibrationCurveCell cell) return;

        if (!FastCompactChartSupport.TryGetEditorClientRect(
                bounds, ctx,
                out var drawRect,
                out var width,
                out var height,
                out var padX,
                out var padY,
                out var zoom,
                out var scale))
        {
            return;
        }

        var chart = CalibrationCurveChartHost.CreateChart();
        // Logical sizes are the pixel sizes divided by scale.
        CalibrationCurveChartHost.ConfigureCompact(chart, cell, height / scale, padX, padY, cellLogicalWidth: width / scale);

        var bmp = FastCompactChartSupport.RenderBitmap(chart, width, height, zoom, scale);
        if (bmp != null)
            dc.DrawImage(bmp, drawRect);
    }

    /// <summary>
    /// Preferred content size is fixed at 220 by 120.
    /// </summary>
    public Size MeasureContent(CellRenderContext ctx) => new(220, 120);
}
