/*
 * Shows showcase chart cells in a wrapping flow beneath four toolbar rows. The data provider and
 * options are fixed at construction. Layout, selection and label edits call Rebuild, which asks
 * the provider for a dataset, keeps only the cells that hold a chart and hands them to the flow.
 * The chart checks instead set display properties on the flow directly, without rebuilding.
 * Rebuild also runs through the live refresh hook attached at the end of the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Fast.Flow;
using Fast.Wpf;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    /// <summary>
    /// Flow of chart cells (sample signals or calibration curves), one cell per dataset item that
    /// holds a chart, wrapped left to right, with toolbars for layout, selection, labels and the
    /// chart options of the cells.
    /// </summary>
    public sealed class ShowcaseFlowView : System.Windows.Controls.UserControl
    {
        private readonly IShowcaseDataProvider _provider;
        private readonly ShowcaseOptions _options;
        private readonly FlowControl _flow;
        private readonly Label _status;

        public ShowcaseFlowView(ShowcaseKind kind)
            : this(new ShowcaseDataProvider(), ShowcaseOptions.ForFlow(kind))
        {
        }

        public ShowcaseFlowView(IShowcaseDataProvider provider, ShowcaseOptions options)
        {
            _provider = provider;
            _options = options;

            // The app services are initialized before the first Attach call in this constructor.
            FastAppServices.Initialize();
            _flow = FastAppServices.Attach(new FlowControl { Services = new ChromatogramFlowServices(), CellSizing = FlowCellSizing.AutoSize });
            // These three options start on; the chart checks below read the flow's current values
            // as their initial state, so these must be set before the checks are added.
            _flow.ShowAxes = true;
            _flow.ShowExpectedRtLine = true;
            _flow.ShowRtRecognitionWindow = true;
            _status = FastAppServices.Attach(new Label { IsMuted = true, Text = "Load a batch to populate the flow." });

            var scopeBar = FastAppServices.Attach(new ToolBarStrip());
            var selectionBar = FastAppServices.Attach(new ToolBarStrip());
            var labelBar = FastAppServices.Attach(new ToolBarStrip());
            var chartBar = FastAppServices.Attach(new ToolBarStrip());
            scopeBar.AddIcon("\uE72C", "ToolBar.Refresh", "Rebuild from current selection", Rebuild);
            scopeBar.AddSeparator();
            // The flow's layout options leave out transpose.
            ShowcaseToolbar.AddLayout(scopeBar, _options, Rebuild, includeTranspose: false);
            scopeBar.AddSeparator();
            scopeBar.AddControl(_status);
            ShowcaseToolbar.AddSelectionRadios(selectionBar, _options, Rebuild);
            ShowcaseToolbar.AddLabelChecks(labelBar, _options, Rebuild);
            // Each chart check writes straight to a flow property and does not call Rebuild.
            chartBar.AddCheck("Showcase.Axes", "Axes", _flow.ShowAxes, v => _flow.ShowAxes = v);
            chartBar.AddCheck("Showcase.AxisTitles", "Axis titles", _flow.ShowAxisTitles, v => _flow.ShowAxisTitles = v);
            chartBar.AddCheck("Showcase.TitleOneLine", "Title on one line", _flow.TitleOnOneLine, v => _flow.TitleOnOneLine = v);
            chartBar.AddCheck("Showcase.PeakLabels", "Peak labels", _flow.ShowPeakLabels, v => _flow.ShowPeakLabels = v);
            chartBar.AddCheck("Showcase.AvoidOverlap", "Avoid label overlap", _flow.AvoidPeakLabelOverlap, v => _flow.AvoidPeakLabelOverlap = v);
            chartBar.AddCheck("Showcase.ExpectedRt", "Expected RT", _flow.ShowExpectedRtLine, v => _flow.ShowExpectedRtLine = v);
            chartBar.AddCheck("Showcase.RtWindow", "RT window", _flow.ShowRtRecognitionWindow, v => _flow.ShowRtRecognitionWindow = v);

            var toolbars = new System.Windows.Controls.StackPanel();
            toolbars.Children.Add(scopeBar);
            toolbars.Children.Add(selectionBar);
            toolbars.Children.Add(labelBar);
            toolbars.Children.Add(chartBar);
            // The flow, added last, fills the space left below the toolbars docked on top.
            var root = new System.Windows.Controls.DockPanel { LastChildFill = true };
            System.Windows.Controls.DockPanel.SetDock(toolbars, System.Windows.Controls.Dock.Top);
            root.Children.Add(toolbars);
            root.Children.Add(_flow);
            Content = root;
            ShowcaseLiveRefresh.Attach(this, Rebuild);
        }

        /// <summary>Cells in row order; dataset items without a chart are left out.</summary>
        public void Rebuild()
        {
            // Cells are collected row by row and then across the columns, so the flow follows the
            // dataset's row-major order. With 2 rows and 3 columns, cell [1,0] comes fourth.
            ShowcaseDataset dataset = _provider.Build(_options);
            var items = new List<ShowcaseDatasetItem>();
            for (int r = 0; r < dataset.RowKeys.Count; r++)
                for (int c = 0; c < dataset.ColumnKeys.Count; c++)
                    if (dataset.Cells[r, c] is { CellValue: not null } item)
                        items.Add(item);
            // The flow services' cache is cleared before the new items are set, so nothing cached
            // for the previous items carries over.
            _flow.Services?.InvalidateCache();
            _flow.ItemsSource = items;
            // Twelve charts give the display title followed by ": 12 cells". If no cell held a
            // chart, the no-data message is shown instead.
            _status.Text = items.Count == 0
                ? "No data for the current sample / analyte selection."
                : $"{_options.DisplayTitle}: {items.Count} cells";
        }
    }
}
