/*
 * Command binding for DesignerCommands.CircleInvalid. When executed, it ends any cell edit in the
 * main spreadsheet view and asks the active sheet to circle invalid data. It does nothing when
 * there is no main view or no active sheet.
 */
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Commands;
using System.Windows;
using System.Windows.Input;


namespace ReportDesign.Views
{
    internal class CircleInvalidCommandBinding : SpreadCommandBinding
    {
        public CircleInvalidCommandBinding()
        {
            this.Command = DesignerCommands.CircleInvalid;
        }

        protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            base.OnExecuted(sender, e);

            var spreadView = SpreadUtility.GetMainSpread();
            if (spreadView == null || spreadView.Workbook.ActiveSheet == null)
            {
                return;
            }

            BuiltInCommands.StopEditing.Execute(null, spreadView);
            spreadView.Workbook.ActiveSheet.CircleInvalid();
        }
    }
}
