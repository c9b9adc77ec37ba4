/*
 * Three ICommand classes that each open one built-in chart dialog (select data source, change
 * chart type, move chart) for the control given at construction. All three use the same enablement
 * rule: an active sheet exists, drawing objects are available on it, and exactly one drawing
 * object is selected and that object is a chart shape. On execution each asks BuiltInDialogs for
 * its dialog and shows it with NaN for both position arguments. Execute does not re-check
 * CanExecute, and the command parameter is never read.
 */
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Chart;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Wpf.SpreadSheet.Commands;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.SpreadFormulaCommands;
using GrapeCity.Wpf.SpreadSheet.MessageSet;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Controls.Primitives.ToggleButton;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    #region ChartSelectDataDialog command

    /// <summary>
    /// Opens the chart select-data-source dialog. Its only state is the control reference.
    /// </summary>
    internal class ChartSelectDataDialogCommand : ICommand
    {
        #region Private fields
        BelnoRex _spread;
        #endregion

        #region Constructor

        internal ChartSelectDataDialogCommand(BelnoRex belnoRex)
        {
            _spread = belnoRex;
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Declared to satisfy ICommand and not raised anywhere in this class.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            var sheet = _spread.ActiveSheet;
            // Short-circuit evaluation means Drawing is read only after IsDrawingObjectAvailable
            // succeeds, and index 0 is read only when the count is exactly 1. Two selected charts,
            // or a chart plus another shape, disable the command.
            if (sheet != null && sheet.IsDrawingObjectAvailable() &&
                sheet.Drawing.SelectedDrawingObjectCount == 1 &&
                sheet.Drawing.SelectedDrawingObjects[0].Type == ShapeType.ChartShape)
                return true;
            else
                return false;
        }

        public void Execute(object parameter)
        {
            // The dialog is built from the control's current state. A null result means there is
            // no dialog to show, and nothing happens.
            var openDialog = Dialogs.BuiltInDialogs.ChartSelectDataSource(_spread);
            if (openDialog != null)
            {
                openDialog.Show(double.NaN, double.NaN);
            }
        }
        #endregion
    }

    /// <summary>
    /// Uses the same single-selected-chart rule as the select-data command, and passes a flag fixed
    /// at construction to the dialog factory.
    /// </summary>
    internal class ChangeChartTypeDialogCommand : ICommand
    {   
        #region Private fields
        BelnoRex _spread;
        /// <summary>
        /// Passed unchanged to BuiltInDialogs.ChangeChartType on every execution and never altered
        /// after construction.
        /// </summary>
        private bool _changeSeriesChart;
        #endregion

        #region Constructor

        internal ChangeChartTypeDialogCommand(BelnoRex belnoRex, bool changeSeriesChart)
        {
            _spread = belnoRex;
            _changeSeriesChart = changeSeriesChart;
        }

        #endregion

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            var sheet = _spread.ActiveSheet;
            if (sheet != null && sheet.IsDrawingObjectAvailable() &&
                sheet.Drawing.SelectedDrawingObjectCount == 1 &&
                sheet.Drawing.SelectedDrawingObjects[0].Type == ShapeType.ChartShape)
                return true;
            else
                return false;           
        }

        public void Execute(object parameter)
        {
            // A null dialog is skipped silently, as in the other two commands.
            var openDialog = Dialogs.BuiltInDialogs.ChangeChartType(_spread, _changeSeriesChart);
            if (openDialog != null)
            {
                openDialog.Show(double.NaN, double.NaN);
            }
        }      

        #endregion
    }

    /// <summary>
    /// Opens the move-chart dialog under the same single-selected-chart condition.
    /// </summary>
    internal class MoveChartDialogCommand : ICommand
    {
        #region Private field
        private BelnoRex _spread;
        #endregion

        #region Constructor

        internal MoveChartDialogCommand(BelnoRex belnoRex)
        {
            _spread = belnoRex;
        }

        #endregion

        #region ICommand Members

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            var sheet = _spread.ActiveSheet;
            if (sheet != null && sheet.IsDrawingObjectAvailable() &&
                sheet.Drawing.SelectedDrawingObjectCount == 1 &&
                sheet.Drawing.SelectedDrawingObjects[0].Type == ShapeType.ChartShape)
                return true;
            else
                return false;
        }

        public void Execute(object parameter)
        {
            // The dialog comes from the control alone; the parameter plays no part.
            var openDialog = Dialogs.BuiltInDialogs.MoveChart(_spread);
            if (openDialog != null)
            {
                openDialog.Show(double.NaN, double.NaN);
            }
        }

        #endregion
    }

    #endregion
}
