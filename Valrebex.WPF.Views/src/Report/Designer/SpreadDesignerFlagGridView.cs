/*
 * Code-behind for a user control that fills its FlagGrid with sheet flag rows and either report or
 * export columns, hands grid setup to SpreadDesignerFlagGrid, then shows or hides a legend.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Spreado.Reporting.Configuration;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Interaction logic for SpreadDesignerFlagGridView.xaml.
/// </summary>
internal partial class SpreadDesignerFlagGridView : UserControl
{
    public SpreadDesignerFlagGridView()
    {
        InitializeComponent();
    }

    internal void LoadReportGrid(IReadOnlyList<SpreadDesignerSheetFlagRow> rows, IReadOnlyList<ReportFlagColumn> columns, string? legend)
    {
        SpreadDesignerFlagGrid.ConfigureReport(FlagGrid, rows, columns);
        SetLegend(legend);
    }

    internal void LoadExportGrid(IReadOnlyList<SpreadDesignerSheetFlagRow> rows, IReadOnlyList<ExportFlagColumn> columns, string? legend)
    {
        SpreadDesignerFlagGrid.ConfigureExport(FlagGrid, rows, columns);
        SetLegend(legend);
    }

    private void SetLegend(string? legend)
    {
        // A null, empty or whitespace-only legend collapses the text block and leaves its old text
        // in place.
        if (string.IsNullOrWhiteSpace(legend))
        {
            LegendText.Visibility = Visibility.Collapsed;
            return;
        }

        LegendText.Text = legend;
        // Visibility is set explicitly because an earlier blank-legend load may have collapsed the
        // block.
        LegendText.Visibility = Visibility.Visible;
    }
}
