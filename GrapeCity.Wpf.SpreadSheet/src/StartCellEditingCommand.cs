/*
 * Singleton command that starts in-cell editing on the spread, allowed only while the spread is
 * neither processing nor already editing.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
	internal sealed class StartCellEditingCommand : SpreadCommand
	{
		public static readonly StartCellEditingCommand Instance;
		static StartCellEditingCommand()
		{
			Instance = new StartCellEditingCommand();
		}
		private StartCellEditingCommand()
			: base("StartCellEditingCommand")
		{
		}
		protected override bool CanExecuteCore(object parameter, BelnoRex spread)
		{
			return !spread.IsProcessing && !spread.IsEditing;
		}

		/// <summary>
		/// CanExecute is checked again here, so a direct call while editing is already under way
		/// does nothing.
		/// </summary>
		protected override void ExecuteCore(object parameter, BelnoRex spread)
		{
			if (this.CanExecute(parameter, spread))
			{
				spread.StartCellEditing(parameter);
				// When editing was started by a key press, pending Background-priority dispatcher
				// work is completed before returning.
				if (parameter is KeyEventArgs)
				{
					ControlUIHelper.CompleteBackgroundOperations(spread.Dispatcher, System.Windows.Threading.DispatcherPriority.Background);
				}
			}
		}
	}
}
