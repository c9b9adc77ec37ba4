/*
 * Edits how a chart treats hidden and empty cells. The constructor stores the chart. InitData then
 * copies the chart's DisplayBlanksAs, DisplayValueNotAvailableAsBlank and PlotVisibleOnly settings
 * into radio buttons and check boxes, and disables options that the chart type cannot use. The
 * hosting dialog calls AttachToDialogWindow to set the localized title and captions. Execute
 * writes the control states back to the chart.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Dialogs;

using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// HiddenAndEmptyCellSettings.xaml 的交互逻辑
    /// </summary>
    public partial class HiddenAndEmptyCellSettings : UserControl, IDialogControl
    {
        /// <summary>
        /// Set from the dialog passed to AttachToDialogWindow, where the cast requires that dialog
        /// to be a ModelessWindow.
        /// </summary>
        private ModelessWindow _designerDialog;
        private IChart _chart;

        public HiddenAndEmptyCellSettings(IChart chart)
        {
            // _chart must be set before InitData runs, because InitData reads it. InitData must
            // follow InitializeComponent, because it reads and sets the named controls that
            // InitializeComponent creates.
            _chart = chart;
            InitializeComponent();
            this.InitData();
        }
        public ICommand Command { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Every localized caption in AttachToDialogWindow is read by key from this resource
        /// manager.
        /// </summary>
        private System.Resources.ResourceManager resourceManager { get { return GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ChartSelectDataSource; } }
               
        #region IDialog inherited members


        public bool ValidateValue()
        {
            return true;
        }

        public bool Execute()
        {
            GrapeCity.Spreadsheet.DisplayBlanksAs displayBlanksAs;
            bool displayValueNotAvailableAsBlank = cbShowNA.IsChecked ?? false;
            // The check box is the inverse of PlotVisibleOnly: checked gives false and unchecked
            // gives true. Because ! lifts over bool?, an indeterminate (null) state gives null,
            // and ?? then turns it into false.
            bool plotVisibleOnly = !cbShowData.IsChecked ?? false;

            // Gaps wins over Zero. If neither radio button is checked, ConnectDataPoint is
            // written, and this also happens when InitData matched none of its three cases and
            // left every button unchecked.
            if (rbGaps.IsChecked ?? false)
                displayBlanksAs = GrapeCity.Spreadsheet.DisplayBlanksAs.NotPlotted;
            else if (rbZero.IsChecked ?? false)
                displayBlanksAs = GrapeCity.Spreadsheet.DisplayBlanksAs.Zero;
            else
                displayBlanksAs = GrapeCity.Spreadsheet.DisplayBlanksAs.ConnectDataPoint;

            // All three chart properties are assigned on every Execute, even when the user changed
            // nothing.
            _chart.DisplayBlanksAs = displayBlanksAs;
            _chart.DisplayValueNotAvailableAsBlank = displayValueNotAvailableAsBlank;
            _chart.PlotVisibleOnly = plotVisibleOnly;

            return true;
        }

        public void OnClosing()
        {
        }

        public void OnShown()
        {
        }

        private void InitData()
        {
            GrapeCity.Spreadsheet.DisplayBlanksAs blanksAs = _chart.DisplayBlanksAs;
            bool showNa = _chart.DisplayValueNotAvailableAsBlank;
            bool showData = _chart.PlotVisibleOnly;
            // Inverted to mirror Execute, so opening the dialog and applying it without edits
            // writes the same PlotVisibleOnly value back.
            cbShowData.IsChecked = !showData;
            cbShowNA.IsChecked = showNa;

            // A DisplayBlanksAs value other than these three leaves every radio button unchecked.
            switch (blanksAs) {
                case GrapeCity.Spreadsheet.DisplayBlanksAs.NotPlotted:
                    rbGaps.IsChecked = true;
                    break;
                case GrapeCity.Spreadsheet.DisplayBlanksAs.Zero:
                    rbZero.IsChecked = true;
                    break;
                case GrapeCity.Spreadsheet.DisplayBlanksAs.ConnectDataPoint:
                    rbConnectDataPoint.IsChecked = true;
                    break;
            }

            // Line, area, radar, XY and stock types keep all three options, as do unlisted types
            // through default. Pie types lose connect-data-points. Column and bar types lose both
            // gaps and connect-data-points, which leaves only Zero.
            ChartType type = _chart.ChartType;
            switch(type)
            {
                case GrapeCity.Spreadsheet.Charts.ChartType.Area:
                case GrapeCity.Spreadsheet.Charts.ChartType.AreaStacked:
                case GrapeCity.Spreadsheet.Charts.ChartType.AreaStacked100:
                case GrapeCity.Spreadsheet.Charts.ChartType.Line:
                case GrapeCity.Spreadsheet.Charts.ChartType.LineMarkers:
                case GrapeCity.Spreadsheet.Charts.ChartType.LineMarkersStacked:
                case GrapeCity.Spreadsheet.Charts.ChartType.LineMarkersStacked100:
                case GrapeCity.Spreadsheet.Charts.ChartType.LineStacked:
                case GrapeCity.Spreadsheet.Charts.ChartType.LineStacked100:
                case GrapeCity.Spreadsheet.Charts.ChartType.Radar:
                case GrapeCity.Spreadsheet.Charts.ChartType.RadarFilled:
                case GrapeCity.Spreadsheet.Charts.ChartType.RadarMarkers:
                case GrapeCity.Spreadsheet.Charts.ChartType.XY:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYConnected:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYConnectedScatter:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYMarkers:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYScatter:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYSmooth:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYSmoothScatter:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYStraight:
                case GrapeCity.Spreadsheet.Charts.ChartType.XYStraightScatter:
                case GrapeCity.Spreadsheet.Charts.ChartType.StockHLC:
                case GrapeCity.Spreadsheet.Charts.ChartType.StockOHLC:
                case GrapeCity.Spreadsheet.Charts.ChartType.StockVHLC:
                case GrapeCity.Spreadsheet.Charts.ChartType.StockVOHLC:
                    break;
                case GrapeCity.Spreadsheet.Charts.ChartType.Pie:
                case GrapeCity.Spreadsheet.Charts.ChartType.PieBar:
                case GrapeCity.Spreadsheet.Charts.ChartType.PieDoughnut:
                case GrapeCity.Spreadsheet.Charts.ChartType.PieExploded:
                case GrapeCity.Spreadsheet.Charts.ChartType.PieStacked:
                case GrapeCity.Spreadsheet.Charts.ChartType.PieStacked100:
                    rbConnectDataPoint.IsEnabled = false;
                    break;
                case GrapeCity.Spreadsheet.Charts.ChartType.Column:
                case GrapeCity.Spreadsheet.Charts.ChartType.ColumnClustered:
                case GrapeCity.Spreadsheet.Charts.ChartType.ColumnStacked:
                case GrapeCity.Spreadsheet.Charts.ChartType.ColumnStacked100:
                case GrapeCity.Spreadsheet.Charts.ChartType.Bar:
                case GrapeCity.Spreadsheet.Charts.ChartType.BarClustered:
                case GrapeCity.Spreadsheet.Charts.ChartType.BarOfBar:
                case GrapeCity.Spreadsheet.Charts.ChartType.BarOfPie:
                    rbGaps.IsEnabled = false;
                    rbConnectDataPoint.IsEnabled = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reachable only through IDialogControl. The cast throws InvalidCastException if the
        /// dialog is not a ModelessWindow. The captions are set here, not in the constructor.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            _designerDialog = (ModelessWindow)dialog;
            dialog.Title = resourceManager.GetString("HiddenAndEmptyCell_Title");
            lblShowEmptyCell.Content = resourceManager.GetString("lbShowEmptyCell");
            rbGaps.Content = resourceManager.GetString("txtRbGaps");
            rbZero.Content = resourceManager.GetString("txtRbZero");
            rbConnectDataPoint.Content = resourceManager.GetString("txtRbConnectDataPoint");
            cbShowNA.Content = resourceManager.GetString("txtCbShowNA");
            cbShowData.Content = resourceManager.GetString("txtCbShowData");
        }
        #endregion
    }
}
