/*
 * Code-behind for a pivot-table ribbon tab that fills in the localized text of its Actions group
 * and opens the move-pivot-table dialog. The ribbon is disabled while the modeless dialog is open.
 * When the dialog closes, the ribbon is enabled again and the main window is activated.
 */
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using ReportDesign.Common;
using ReportDesign.ViewModels;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ReportDesign.Views
{

    internal partial class PivotTableAnalyzeRibbonTabItem
    {
        /// <summary>
        /// Resolved from the hosting window on every access. The tab must sit inside a MainWindow,
        /// because the result of the cast is dereferenced without a check.
        /// </summary>
        BelnoRex Spread
        {
            get { return (Window.GetWindow(this) as MainWindow).MainSpread; }
        }

        public PivotTableAnalyzeRibbonTabItem()
        {
            InitializeComponent();
            // Resource text is applied after InitializeComponent because the named controls exist
            // only once the XAML has loaded.
            InitializeResource();
        }

        private void InitializeResource()
        {
            grpActions.Header = ResourceHelper.GetString("PivotTableAnalyze.Actions.Text");
            btnMovePivotTable.Header = ResourceHelper.GetString("PivotTableAnalyze.Actions.MovePivotTable.Text");
            // The tooltip is expected to be a Fluent ScreenTip declared in XAML; its title reuses
            // the button caption.
            var tip = btnMovePivotTable.ToolTip as Fluent.ScreenTip;
            tip.Title = ResourceHelper.GetString("PivotTableAnalyze.Actions.MovePivotTable.Text");
            tip.Text = ResourceHelper.GetString("PivotTableAnalyze.Actions.MovePivotTable.ToolTip.Text");
            // Frames[1] takes the second image stored in the .ico file, so the icon must contain
            // at least two frames.
            btnMovePivotTable.LargeIcon = BitmapDecoder.Create(new Uri("pack://application:,,,/ReportDesigner;component/Images/Tabs/PivotTableAnalyze/Actions/MovePivotTable.ico"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[1];
        }
        private void btnMovePivotTable_Click(object sender, RoutedEventArgs e)
        {
            SpreadUtility.GetDesignMainWindow(Spread).ChangeRibbonBarState(false);
            var dialog = BuiltInDialogs.MovePivotTable(Spread);
            // When the dialog is not created, the ribbon is enabled again before returning.
            if (dialog == null)
            {
                SpreadUtility.GetDesignMainWindow(Spread).ChangeRibbonBarState(true);
                return;
            }
            ((Window)dialog).Closed += MovePivotTable_Closed;
            dialog.Show();
        }
        private void MovePivotTable_Closed(object sender, EventArgs e)
        {
            var mainWindow = SpreadUtility.GetDesignMainWindow(Spread);
            mainWindow.Activate();
            mainWindow.ChangeRibbonBarState(true);
        }
    }
}
