using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet.Data;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Represents information about a control borderline.
    /// </summary>
    internal class FormulaSelectionInfo
    {
        /// <summary>
        /// Index into the feature's FormulaSelectionItems at hit time. Later edits to that list can
        /// make it stale.
        /// </summary>
        internal int SelectionItemIndex { get; set; }
        public PositionSelection Position { get; set; }
        public bool CanMove
        {
            // The corners are not in this list, so a hit there resizes instead of moving.
            get { return Position == PositionSelection.Center || Position == PositionSelection.Left || Position == PositionSelection.Right || Position == PositionSelection.Top || Position == PositionSelection.Bottom; }
        }
    }
}
