using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;

using GrapeCity.Spreadsheet;
using System.Windows.Threading;

#pragma warning disable CS1572
#pragma warning disable CS1573
#pragma warning disable CS1574

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	/// <summary>
	/// Formula selection adapter used while a modeless window picks cell ranges.
	/// </summary>
	internal class ModellessSelectionAddapter : FormulaSelectionAdapter
	{
		#region Members

		private ModelessWindow _window;

		#endregion

		#region CTOR

		/// <summary>
		/// Initializes a new instance of the ModellessSelectionAddapter class.
		/// </summary>
		/// <param name="window"></param>
		/// <param name="selectionAdapterMode"></param>
		public ModellessSelectionAddapter(ModelessWindow window, SelectionAdapterMode selectionAdapterMode = SelectionAdapterMode.Any) : base(window._spread)
		{
			this._window = window;
			// Marks the base adapter as serving a modeless window, with the given selection mode
			// for the picks.
			this._isModelessMode = true;
			this._selectionMode = selectionAdapterMode;
		}
		#endregion

		#region Override methods
		/// <summary>
		/// Occurs after start cell selecting.
		/// </summary>
		/// <param name="info"></param>
		protected override void OnAfterStartCellSelecting(ConsumerInfo info)
		{
			base.OnAfterStartCellSelecting(info);
		}

		/// <summary>
		/// Compacts the window, then continues cell selecting.
		/// </summary>
		/// <param name="modelRow"></param>
		/// <param name="modelColumn"></param>
		/// <param name="originalModelRow"></param>
		/// <param name="originalModelColumn"></param>
		/// <param name="mousePositionOnCell"></param>
		protected override void ProcessContinueCellSelecting(int modelRow, int modelColumn, int originalModelRow, int originalModelColumn, MousePositionOnCellPart mousePositionOnCell)
		{
            // Dragging over cells compacts the window first, so the reference box is the only
            // visible part while the range grows.
            _window.StartSelecting();
			base.ProcessContinueCellSelecting(modelRow, modelColumn, originalModelRow, originalModelColumn, mousePositionOnCell);
		}

		/// <summary>
		/// Stop cell selecting.
		/// </summary>
		protected override void ProcessStopCellSelecting(ConsumerInfo consumerInfo)
		{
			// The base finishes the selection before the window restores, so the final range is in
			// the box when the full dialog returns.
			base.ProcessStopCellSelecting(consumerInfo);
			_window.StopSelecting();
		}
		#endregion
	}
}
