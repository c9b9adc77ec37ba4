using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Spreado.Reporting.Configuration;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Fills the flag grid of the define report and define export dialogs: one column per flag under
/// its group and format headers, one row of check boxes per sheet.
/// </summary>
internal static class SpreadDesignerFlagGrid
{
    internal static void ConfigureReport(ItemsControl host, IReadOnlyList<SpreadDesignerSheetFlagRow> rows, IReadOnlyList<ReportFlagColumn> columns)
    {
        // The action row shows the first letter, C for Create and P for Print, as the legend says.
        Configure(host, rows, new[]
                              {
                                  columns.Select(column => column.Group).ToArray(),
                                  columns.Select(column => column.Format).ToArray(),
                                  columns.Select(column => column.Action.Substring(0, 1)).ToArray()
                              });
    }

    internal static void ConfigureExport(ItemsControl host, IReadOnlyList<SpreadDesignerSheetFlagRow> rows, IReadOnlyList<ExportFlagColumn> columns)
    {
        Configure(host, rows, new[]
                              {
                                  columns.Select(column => column.Group).ToArray(),
                                  columns.Select(column => column.Format.ToUpperInvariant() == "TSV" ? "TSV" : column.Format).ToArray()
                              });
    }

    /// <summary>
    /// Header rows merge neighbouring equal labels that also share the labels of the rows above,
    /// so "Excel" under "Batch" and "Excel" under "Sample" stay two headers.
    /// </summary>
    private static void Configure(ItemsControl host, IReadOnlyList<SpreadDesignerSheetFlagRow> rows, string[][] headers)
    {
        var columnCount = headers.Length == 0 ? 0 : headers[0].Length;
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        for (var c = 0; c < columnCount; c++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        for (var h = 0; h < headers.Length; h++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var start = 0;
            while (start < columnCount)
            {
                var end = start + 1;
                while (end < columnCount && Enumerable.Range(0, h + 1).All(level => headers[level][end] == headers[level][start]))
                {
                    end++;
                }

                var label = new TextBlock { Text = headers[h][start], Margin = new Thickness(4, 0, 4, 2), HorizontalAlignment = HorizontalAlignment.Center };
                Grid.SetRow(label, h);
                Grid.SetColumn(label, start + 1);
                Grid.SetColumnSpan(label, end - start);
                grid.Children.Add(label);
                start = end;
            }
        }

        for (var r = 0; r < rows.Count; r++)
        {
            var row = rows[r];
            var gridRow = headers.Length + r;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var name = new TextBlock { Text = row.SheetName, Margin = new Thickness(0, 2, 8, 2) };
            Grid.SetRow(name, gridRow);
            grid.Children.Add(name);
            for (var c = 0; c < columnCount; c++)
            {
                var index = c;
                var box = new CheckBox { IsChecked = row[index], HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4, 2, 4, 2) };
                box.Click += (_, _) => row[index] = box.IsChecked == true;
                Grid.SetRow(box, gridRow);
                Grid.SetColumn(box, index + 1);
                grid.Children.Add(box);
            }
        }

        host.Items.Clear();
        host.Items.Add(grid);
    }
}
