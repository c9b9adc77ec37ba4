/*
 * Lays out the spreadsheet's panes as a coordinate panel. Refresh invalidates measurement and asks
 * each child pane to refresh itself. After every arrange pass, each pane in the active sheet's
 * vertical-by-horizontal grid is fetched through BelnoRex and notified.
 */
namespace GrapeCity.Wpf.SpreadSheet.Controls.Layout
{
    using Cells = GrapeCity.Spreadsheet.Cells;
    using GrapeCity.Wpf.SpreadSheet;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class PaneContainer : CoordinatePanel
    {
        private BelnoRex _spread;

        public PaneContainer(BelnoRex spread)
        {
            _spread = spread;

        }

        internal void Refresh()
        {
            InvalidateMeasure();

            var children = Children;
            for (int i = 0, count = children.Count; i < count; i++)
            {
                Pane pane = children[i] as Pane;
                pane.Refresh();
            }
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            var ret = base.ArrangeOverride(arrangeSize);

            var sp = _spread;
            // The pane counts are read from the active sheet's layout manager on every arrange, so
            // the notification loop follows the current split rather than the panel's child count.
            var l = sp.ActiveSheet.LayoutManager;
            int pc = l.GetVerticalPaneCount();
            int ps = l.GetHorizontalPaneCount();
            for (int i = 0; i < pc; i++)
            {
                for (int j = 0; j < ps; j++)
                {
                    sp.GetPane(i, j).OnAfterArranged();
                }
            }

            return ret;
        }
    }


}
