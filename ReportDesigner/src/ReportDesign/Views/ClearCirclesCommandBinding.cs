/*
 * Binds DesignerCommands.ClearCircles so that, after the base handling, the main spreadsheet view
 * leaves edit mode and its active sheet drops its circles; it returns quietly if there is no main
 * view or active sheet.
 */
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Commands;
using System.Windows;
using System.Windows.Input;


namespace ReportDesign.Views
{

    /// <summary>
    /// 清除无效数据的圈释标识
    /// </summary>
    internal class ClearCirclesCommandBinding : SpreadCommandBinding
    {
        public ClearCirclesCommandBinding()
        {
            this.Command = DesignerCommands.ClearCircles;
        }

        protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            base.OnExecuted(sender, e);

            var spreadView = SpreadUtility.GetMainSpread();
            if (spreadView == null || spreadView.Workbook.ActiveSheet == null)
            {
                return;
            }

            // Editing is stopped before the sheet is changed.
            BuiltInCommands.StopEditing.Execute(null, spreadView);
            spreadView.Workbook.ActiveSheet.ClearCircles();
        }
    }
}
