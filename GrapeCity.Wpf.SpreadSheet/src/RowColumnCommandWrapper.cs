/*
 * Wraps a RowColumnActionsCommand so that execute, redo, undo and undo-state saving all run on
 * that inner command, while this wrapper raises the spread's axis-changed notification afterwards.
 * One constructor takes pane-indexed range lists, the other an explicit action and a flat range
 * array. FireEvent reads whichever of the two was supplied, so each instance carries either
 * _lstRanges or _ranges, never both.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;

namespace GrapeCity.Wpf.SpreadSheet
{
	//this command is mainlly for the sheet commands MoveRows，MoveColumns，CopyRows，CopyColumns
	internal class RowColumnCommandWrapper:GrapeCity.Spreadsheet.Commands.Command
	{
		/// <summary>
		/// Set only by the action constructor; FireEvent wraps it as a single tuple paired with 0.
		/// </summary>
		private GrapeCity.Spreadsheet.Reference[] _ranges = null;
		/// <summary>
		/// Set only by the pane constructor and passed unchanged to OnAxisChanged.
		/// </summary>
		private System.Collections.Generic.List<Tuple<GrapeCity.Spreadsheet.Reference[], int>> _lstRanges;
		private bool _isColumn;
		private GrapeCity.Spreadsheet.Commands.Command _command = null;
		public RowColumnCommandWrapper(bool isColumn,GrapeCity.Spreadsheet.Worksheet worksheet,int paneIndex,System.Collections.Generic.List<Tuple<GrapeCity.Spreadsheet.Reference[],int>> data):
			base((GrapeCity.Spreadsheet.IWorksheet)worksheet)
		{
			_lstRanges = data;
			_isColumn = isColumn;
			_command = new GrapeCity.Spreadsheet.Commands.RowColumnActionsCommand(isColumn, worksheet, paneIndex, data);
		}
		public RowColumnCommandWrapper(GrapeCity.Spreadsheet.Commands.RowColumnActionsCommand.Actions action,bool isColumn,GrapeCity.Spreadsheet.IWorksheet worksheet,GrapeCity.Spreadsheet.Reference[] ranges):base(worksheet)
		{
			_ranges = ranges;
			_isColumn = isColumn;
			_command = new GrapeCity.Spreadsheet.Commands.RowColumnActionsCommand(action, isColumn, worksheet, ranges);
		}

		protected override GrapeCity.Spreadsheet.Commands.CommandResult BeforeExecute(bool redo)
		{
			return base.BeforeExecute(redo);
		}

		protected override void SaveUndoStateCore()
		{
			// The inner command records its own state first, then the base class records the
			// wrapper's.
			_command.SaveUndoState();
			base.SaveUndoStateCore();
		}

		public override UndoSupport UndoSupport
		{
			get
			{
				return base.UndoSupport;
			}
			set
			{
				base.UndoSupport = value;
			}
		}

		/// <summary>
		/// The undo result comes from the inner command, and the axis event is raised only when
		/// that undo succeeded.
		/// </summary>
		public override CommandResult Undo(bool fireEvent)
		{
			var result = _command.Undo(fireEvent);
			if (result.Success)
			{
				FireEvent();
			}
			return result;
		}
		/// <summary>
		/// A first run calls Execute and a redo calls Redo on the inner command; the event then
		/// depends on the commandResult passed in, not on anything the inner call returns.
		/// </summary>
		protected override void ExecuteCore(ref CommandResult commandResult,bool redo)
		{
			if (!redo)
			{
				_command.Execute((Workbook)this.Worksheet.Workbook);
			}
			else
			{
				_command.Redo((Workbook)this.Worksheet.Workbook);
			}
			if (commandResult.Success)
			{
				FireEvent();
			}
		}
		private void FireEvent()
		{
			// When the workbook is not a WpfWorkbook, no event is raised and the command still
			// completes.
			var wb = this.Worksheet.Workbook as GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook;
			if (wb != null)
			{
				//fire event
				if(_lstRanges!=null && _lstRanges.Count>0)
					wb.Spread.OnAxisChanged(Worksheet, _lstRanges, _isColumn);
				else if(_ranges!=null && _ranges.Length>0)
					wb.Spread.OnAxisChanged(Worksheet, new List<Tuple<Reference[], int>>() { new Tuple<Reference[], int>(_ranges,0) }, _isColumn);
			}
		}



	}
}
