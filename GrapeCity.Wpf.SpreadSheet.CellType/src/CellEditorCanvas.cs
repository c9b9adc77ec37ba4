/*
 * Lays out a cell editor's children and turns a double-click into an edit of the active cell.
 * Measuring offers every child the full available size, and arranging fills the canvas with one
 * child or, with two, sizes a TextBlock to the first child's unused width. A double-click finds
 * the enclosing BelnoRex and runs its edit command unless the worksheet's double-click hook
 * returns true.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using System.Windows;
using System.Windows.Controls;

internal class CellEditorCanvas : Canvas
{
    public CellEditorCanvas()
    {
        this.IsHitTestVisible = true;
    }
    protected override Size MeasureOverride(Size availableSize)
    {
        foreach (FrameworkElement child in Children)
        {
            child.Measure(new Size(availableSize.Width, availableSize.Height));
        }
        return availableSize;
    }
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        var diff = 0.0;
        // With zero or more than two children, none are arranged.
        if (Children.Count == 1)
        {
            Children[0].Arrange(new Rect(0, 0, arrangeSize.Width, arrangeSize.Height));
        }
        else if (Children.Count == 2)
        {
            // For example, width 200 with a first child desiring 120 gives the TextBlock width 80,
            // placed at x 0 over the first child.
            diff = arrangeSize.Width - ((FrameworkElement)Children[0]).DesiredSize.Width;
            ((TextBlock)Children[1]).Width = diff;

            Children[0].Arrange(new Rect(0, 0, arrangeSize.Width, arrangeSize.Height));
            Children[1].Arrange(new Rect(0, 0, diff, arrangeSize.Height));
        }
        
        return arrangeSize;
    }
    protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
        if(e!=null)
        {
            var arg = e;
            if(arg.ClickCount>=2)
            {
                var spread = TreeHelper.FindVisualParrent<BelnoRex>(this);
                var sheet = spread.Workbook.ActiveSheet as Worksheet;
                int row,col;
                sheet.View.GetActiveCell(out row, out col);
                // A true result returns with the event unhandled, so no edit starts.
                if(sheet.OnBeforeDoubleClick(row,col))
                {
                    return;
                }
                if (BuiltInCommands.EditActiveCell.CanExecute(e, spread))
                {
                    BuiltInCommands.EditActiveCell.Execute(e, spread);
                }

                // Marked handled even when the command cannot execute.
                e.Handled = true;
            }
        }
    }
}
