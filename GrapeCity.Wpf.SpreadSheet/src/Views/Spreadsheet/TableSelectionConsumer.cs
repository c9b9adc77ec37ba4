/*
 * Extends the base mouse-start handling: when a table selection in Move mode is started without
 * Shift or Ctrl, the consumer switches to a DragCellRangeAdapter.
 */
using System.Windows;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using GrapeCity.Spreadsheet.Wpf;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class TableSelectionConsumer : SelectionLayerConsumer
    {
        public TableSelectionConsumer(UILayer selectionLayer, SelectionAdapterBase adapter) : base(selectionLayer, adapter)
        {
        }

        protected override void StartMouseProcessingCore(ConsumerInfo consumerInfo)
        {
            base.StartMouseProcessingCore(consumerInfo);

            if (_adapter is TableSelectionAdapter)
            {
                var TableSelectionAdapter = this._adapter as TableSelectionAdapter;

                // Only a plain press in Move mode qualifies; with Shift or Ctrl held, the table
                // adapter stays in place.
                if (TableSelectionAdapter.TableSelectionMode == TableSelection.Move &&
                    !TableSelectionAdapter._isShiftPress && !TableSelectionAdapter._isCtrlPress)
                {
                    // The new adapter is built from the table adapter, and the spread's
                    // ProcessingAction is set to match it.
                    _adapter = new DragCellRangeAdapter(TableSelectionAdapter);
                    _selectionLayer.Viewport.Spread.ProcessingAction = ProcessingAction.DragCellRange;
                }
            }
        }
    }
}
