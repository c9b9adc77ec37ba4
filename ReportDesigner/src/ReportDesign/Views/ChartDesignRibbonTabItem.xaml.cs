/*
 * Backs the chart design ribbon tab. It fills localized captions and tooltips, builds the
 * add-element menu and the quick layout gallery when their drop-downs open, and turns clicks into
 * chart commands run on the spreadsheet control reached through the hosting MainWindow. The chart
 * style gallery shows small live previews: each preview is a disabled copy of the active chart
 * with one style applied. The gallery Tag holds a key of chart ID, chart type, chart color and
 * series visibility. When that key changes, the copy commands of the old previews are undone
 * before new previews are built.
 */
using Fluent;
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Drawing;
using ReportDesign.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    internal partial class ChartDesignRibbonTabItem : RibbonTabItem
    {
        /// <summary>
        /// Chart quick layout and styles 
        /// </summary>
        #region [+] Chart Designer & Fromat

        #region [+] Resource

        private string rsTooltipTitle;

        /// <summary>
        /// Filled once by InitializeResource from keys under the quick layout "Layout" resource
        /// prefix; they start out null until the constructor has run.
        /// </summary>
        private string firstRow;
        private string chartTitle;
        private string legend;
        private string horizontalAxis;
        private string horizontalAxisTitle;
        private string verticalAxis;
        private string verticalAxisTitle;
        private string verticalAxisMajorGridlines;
        private string depthAxis;
        private string depthAxisMajorGridlines;
        private string majorGridlines;
        private string minorGridlines;
        private string dataLabelsOnLastSeries;
        private string dataLabelsOnLastCategory;
        private string legendTop;
        private string legendLeft;
        private string legendRight;
        private string legendBottom;
        private string dataLabels;
        private string dataLabelsCenter;
        private string dataLabelsRight;
        private string dataLabelsOutsideEnd;
        private string dataLabelsInsideEnd;
        private string dataLabelsInsideBase;
        private string dataTable;
        private string seriesLines;
        private string dropLines;
        private string highLowLines;
        private string line11;
        private string bestFit;
        private string categoryDataLabel;
        private string percentageDataLabel;
        private string categoryDataLabels;
        private string categoryLabels;
        private string valueAndPercentageDataLabel;
        private string categoryAndValueDataLabel;
        private string categoryAndPercentageDataLabel;
        private string lagerSizedPie;
        private string equalSizedPie;
        private string largeSizedBar;
        private string equalSizedBar;
        private string xAndYDataLabels;
        private string seriesTrendline;
        private string horizontalAxisMajorAndMinorGridlines;
        private string verticalAxisMajorAndMinorGridlines;
        private string horizontalAxisMajorGridlines;
        private string xDataLabels;
        private string seriesTrendlineWithEquation;
        private string majorAndMinorGridlines;
        private string radarAxis;
        private string branchDataLabels;
        private string overlapping;
        private string banner;
        private string connectorLines;

        #endregion

        private const int PALETTE_COLORFULL_COUNT = 4; //Color Variation Pallete Item Count Per Row(Colorful).
        private const int PALETTE_MONO_COUNT = 13; //Color Variation Pallete Item Count Per Row(Monochrome).
        private const int PALETTE_ITEM_WIDTH = 185; //Color Variation Pallete Item Width.
        private const int PALETTE_ITEM_HEIGHT = 25; //Color Variation Pallete Item Height.

        private GrapeCity.Core.Theme _cachedTheme = null;

        // resource file
        private const string ICON_RESOURCE_PATH =
        "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\ChartDesign\\ChartLayouts\\QuickLayout";

        /// <summary>
        /// InitializeComponent must run first, because InitializeResource and the handler
        /// registration both touch controls that the XAML creates.
        /// </summary>
        public ChartDesignRibbonTabItem()
        {
            this.InitializeComponent();
            InitializeResource();
            // Passing true for handledEventsToo makes ChartStyle_Click run even when the gallery
            // has already marked the item click as handled.
            galleryChartStyles.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(ChartStyle_Click), true);
        }

        #region [Event]

        private void btnSelectData_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional means nothing opens when the dialog helper returns null; Show
            // keeps this dialog modeless, unlike the chart type dialog below.
            BuiltInDialogs.ChartSelectDataSource(Spread)?.Show();
        }

        private void ChangeChartType_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the change-chart-type dialog closes.
            BuiltInDialogs.ChangeChartType(Spread)?.ShowDialog();
        }

        private void SwitchRowColumn_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the workbook set's command manager like the other chart actions, but
            // with a null context argument where the others pass the workbook.
            Spread.Workbook.WorkbookSet.CommandManager.Execute(
                ChartCommand.SwitchRowColumn(Spread.Workbook.ActiveChart), null);
        }

        #endregion

        #region [Method]

        /// <summary>
        /// Requires the tab to sit inside a MainWindow; the `as` cast yields null for any other
        /// window, so MainSpread would be read from null.
        /// </summary>
        private BelnoRex Spread => (Window.GetWindow(this) as MainWindow).MainSpread;

        private MainWindow MainWindow => Window.GetWindow(this) as MainWindow;

        /// <summary>
        /// Applies localized text to the group headers, buttons and ScreenTips, then caches the
        /// quick layout strings in the Resource fields. ToolTip values that are not ScreenTips are
        /// left alone by the `as` checks.
        /// </summary>
        private void InitializeResource()
        {
            grpChartLayouts.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts");
            btnAddChartElement.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement");

            var scSelectAll = btnAddChartElement.ToolTip as ScreenTip;
            if (scSelectAll != null)
            {
                scSelectAll.Text =
                    ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_AddChartElement");
            }

            btnQuickLayout.Header = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout");
            var btnQuickLayoutTooltip = btnQuickLayout.ToolTip as ScreenTip;
            if (btnQuickLayoutTooltip != null)
            {
                // The title reuses the header text just assigned, so both always show the same
                // localized string.
                btnQuickLayoutTooltip.Title = (string)btnQuickLayout.Header;
                btnQuickLayoutTooltip.Text = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Tooltip.Text");
            }

            grpChartStyles.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles");
            btnChangeColors.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors");
            var btnChangeColorsTooltip = btnChangeColors.ToolTip as ScreenTip;
            if (btnChangeColorsTooltip != null)
            {
                btnChangeColorsTooltip.Title = ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors.Tooltip.Title");
                btnChangeColorsTooltip.Text = ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors.Tooltip.Text");
            }
            grpData.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_Data");
            btnSwitchRowColumn.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_Data_SwitchRowColumn");
            btnSelectData.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_Data_SelectData");

            var btnSwitchRowColumnTooltip = btnSwitchRowColumn.ToolTip as ScreenTip;
            if (btnSwitchRowColumnTooltip != null)
            {
                btnSwitchRowColumnTooltip.Title = ResourceHelper.GetString("Ribbon_ChartDesign_Data_SwitchRowColumn");
                btnSwitchRowColumnTooltip.Text = ResourceHelper.GetString("Ribbon_ChartDesign_Data_SwitchRowColumn.Tooltip.Text");
            }
            var btnSelectDataTooltip = btnSelectData.ToolTip as ScreenTip;
            if (btnSelectDataTooltip != null)
            {
                btnSelectDataTooltip.Title = (string)btnSelectData.Header;
                btnSelectDataTooltip.Text = ResourceHelper.GetString("Ribbon_ChartDesign_Data_SelectData.Tooltip.Text");
            }
            grpType.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_Type");
            btnChangeChartType.Header =
                ResourceHelper.GetString("Ribbon_ChartDesign_Type_ChangeChartType");
            var btnChangeChartTypeTooltip = btnChangeChartType.ToolTip as ScreenTip;
            if (btnChangeChartTypeTooltip != null)
            {
                btnChangeChartTypeTooltip.Title = (string)btnChangeChartType.Header;
                btnChangeChartTypeTooltip.Text = ResourceHelper.GetString("Ribbon_ChartDesign_Type_ChangeChartType.Tooltip.Text");
            }


            // From here on, nothing is shown on screen; the strings are only stored in fields, one
            // resource key per field.
            rsTooltipTitle = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.Tooltip.Title");

            firstRow = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.FirstRow");
            chartTitle = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ChartTitle");
            legend = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ChartLegend");
            horizontalAxis = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.HorizontalAxis");
            horizontalAxisTitle = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.HorizontalAxisTitle");
            verticalAxis = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.VerticalAxis");
            verticalAxisTitle = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.VerticalAxisTitle");
            verticalAxisMajorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.VerticalAxisMajorGridlines");
            depthAxis = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DepthAxis");
            depthAxisMajorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DepthAxisMajorGridlines");
            majorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.MajorGridlines");
            minorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.MinorGridlines");
            dataLabelsOnLastSeries = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabelsOnLastSeries");
            dataLabelsOnLastCategory = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabelsOnLastCategory");
            legendTop = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ChartLegend.Top");
            legendLeft = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ChartLegend.Left");
            legendRight = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ChartLegend.Right");
            legendBottom = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ChartLegend.Bottom");
            dataLabels = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabels");
            dataLabelsCenter = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabels.Center");
            dataLabelsRight = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabels.Right");
            dataLabelsOutsideEnd = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabels.OutsideEnd");
            dataLabelsInsideEnd = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabels.InsideEnd");
            dataLabelsInsideBase = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataLabels.InsideBase");
            dataTable = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DataTable");
            seriesLines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.SeriesLines");
            dropLines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.DropLines");
            highLowLines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.HighLowLines");
            line11 = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.Line11");
            bestFit = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.BestFit");
            categoryDataLabel = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.CategoryDataLabel");
            percentageDataLabel = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.PercentageDataLabel");
            categoryDataLabels = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.CategoryDataLabels");
            categoryLabels = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.CategoryLabels");
            valueAndPercentageDataLabel = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ValueAndPercentageDataLabel");
            categoryAndPercentageDataLabel = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.CategoryAndPercentageDataLabel");
            categoryAndValueDataLabel = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.CategoryAndValueDataLabel");
            lagerSizedPie = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.LagerSizedPie");
            equalSizedPie = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.EqualSizedPie");
            largeSizedBar = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.LargeSizedBar");
            equalSizedBar = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.EqualSizedBar");
            xAndYDataLabels = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.XandYDataLabels");
            seriesTrendline = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.SeriesTrendline");
            horizontalAxisMajorAndMinorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.HorizontalAxisMajorAndMinorGridlines");
            verticalAxisMajorAndMinorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.VerticalAxisMajorAndMinorGridlines");
            horizontalAxisMajorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.HorizontalAxisMajorGridlines");
            xDataLabels = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.XDataLabels");
            seriesTrendlineWithEquation = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.SeriesTrendlineWithEquation");
            majorAndMinorGridlines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.MajorAndMinorGridlines");
            radarAxis = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.RadarAxis");
            branchDataLabels = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.BranchDataLabels");
            overlapping = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.BranchDataLabels.Overlapping");
            banner = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.BranchDataLabels.Banner");
            connectorLines = ResourceHelper.GetString("Ribbon_ChartDesign_ChartLayouts_QuickLayout.Layout.ConnectorLines");
        }

        /// <summary>
        /// Builds the element menu lazily on the first open only: an empty Items collection is the
        /// signal that the menu has not been built yet. Each later open just refreshes the check
        /// and enabled state against the active chart.
        /// </summary>
        private void btnAddChartElement_DropDownOpened(object sender, EventArgs e)
        {
            if (btnAddChartElement.Items.Count == 0)
            {
                var elementMenus = new ChartElementMenuItems(btnAddChartElement);
                // The builder is kept in Tag so later opens can call UpdateStateElements on it
                // without rebuilding the menu.
                btnAddChartElement.Tag = elementMenus;
                // Items are removed from the builder's collection before being added to the
                // button, because a WPF element can belong to only one items host at a time.
                // Always taking index 0 drains the list in its original order.
                while (elementMenus.menuItems.Items.Count > 0)
                {
                    var item = elementMenus.menuItems.Items[0];
                    elementMenus.menuItems.Items.RemoveAt(0);
                    btnAddChartElement.Items.Add(item);
                }
            }

            // With no active chart, the menu keeps whatever state it had, and only the layout pass
            // below runs.
            var chart = this.Spread.Workbook.ActiveChart;
            if (chart != null)
            {
                ((ChartElementMenuItems)btnAddChartElement.Tag).UpdateStateElements(chart);
                btnAddChartElement.Items.Refresh();
            }
            btnAddChartElement.UpdateLayout();
        }

        /// <summary>
        /// Rebuilds the quick layout gallery for the active chart's type each time it opens; with
        /// no active chart the previous items stay as they were.
        /// </summary>
        private void btnQuickLayout_DropDownOpened(object sender, EventArgs e)
        {
            var chart = this.Spread.Workbook.ActiveChart;
            if (chart == null)
            {
                return;
            }

            ChartType chartType = chart.ChartType;
            // A mixed chart takes its layouts from its first series; a mixed chart with no series
            // keeps ChartType.Mixed.
            if (chartType == ChartType.Mixed && chart.Series.Count > 0)
            {
                chartType = chart.Series[0].ChartType;
            }

            galQuickLayout.ItemsSource =
                this.GetQuickLayoutItemSource(chartType);
            galQuickLayout.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(ChartItem_Click), true);
        }

        /// <summary>
        /// The clicked GalleryItem's CommandParameter holds the layout number as a boxed int, which
        /// is passed on to ApplyLayout.
        /// </summary>
        private void ChartItem_Click(object sender, RoutedEventArgs e)
        {
            var gallery = (Gallery)sender;
            if (gallery.SelectedItem != null)
            {
                Execute_ApplyLayoutChart((int)((GalleryItem)gallery.SelectedItem).CommandParameter);
            }
            // Clearing the selection leaves no layout highlighted, so the same layout can be
            // picked again on a later click.
            gallery.SelectedIndex = -1;
        }

        /// <summary>
        /// Does nothing when no chart is active; otherwise the layout number goes unchanged into
        /// ChartCommand.ApplyLayout, executed with the workbook as context.
        /// </summary>
        private void Execute_ApplyLayoutChart(int cmdParam)
        {
            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
            {
                return;
            }

            Spread.Workbook.WorkbookSet.CommandManager.Execute(
                ChartCommand.ApplyLayout(chart, cmdParam), Spread.Workbook);
        }

        /// <summary>
        /// Builds a 48 by 48 icon from the QuickLayout folder, for example groupName "Column" and
        /// name "Layout1" give the path ending in QuickLayout\Column\Layout1.ico. Any exception
        /// while building the URI or bitmap is swallowed, and null is returned instead.
        /// </summary>
        private Image GetImageItem(string groupName, string name)
        {
            try
            {
                var image = new Image();
                image.Source =
                    new BitmapImage(
                        new Uri($@"{ICON_RESOURCE_PATH}\{groupName}\{name}.ico", UriKind.RelativeOrAbsolute));
                image.Width = image.Height = 48;

                return image;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Rebuilds the style previews only when the key of chart ID, type, color and
        /// hasVisibleSeries differs from the key stored in Tag. For example, a change of ChartColor
        /// alone on the same chart yields a new tuple that is not Equal to the old one, which
        /// forces a rebuild. Otherwise only the selected index is synced to the chart's current
        /// style.
        /// </summary>
        internal void UpdateChartStyleGallery(bool hasVisibleSeries)
        {
            var chart = (Spread.Workbook.ActiveChart);
            // When the active chart is not itself a ChartObject, its Shapes value is cast to
            // ChartObject to get the ID used in the key.
            var chartObject = chart as ChartObject;
            if (chartObject == null)
            {
                chartObject = (ChartObject)chart.Shapes;
            }
            var newTag = new Tuple<int, ChartType, int, bool>(chartObject.ID, chart.ChartType, chart.ChartColor, hasVisibleSeries);

            var oldTag = galleryChartStyles.Tag as Tuple<int, ChartType, int, bool>;
            // A rebuild happens when Tag is empty or holds a differing tuple; a non-null Tag of
            // some other type makes oldTag null and skips the rebuild.
            if (galleryChartStyles.Tag == null || (oldTag != null && !oldTag.Equals(newTag)))
            {
                // Each preview's Tag holds the copy-to-new-workbook command from
                // CreateChartStyleSpreadPreview; undoing it drops that copied workbook before the
                // previews are replaced.
                if (galleryChartStyles.ItemsSource != null)
                {
                    var items = (List<GalleryItem>)galleryChartStyles.ItemsSource;
                    for (int i = 0, count = items.Count; i < count; i++)
                    {
                        var spread = items[i].Content as BelnoRex;
                        if (spread != null)
                        {
                            var command = (Command)spread.Tag;
                            command.Undo(false);
                        }
                    }
                }
                // ItemsSource is cleared before the new list is assigned, so the gallery drops the
                // old containers even if the new source were the same instance.
                galleryChartStyles.ItemsSource = null;
                galleryChartStyles.ItemsSource = (System.Collections.IEnumerable)CreateChartStyleGalleryItems(true);
                galleryChartStyles.Tag = newTag;

                galleryChartStyles.UpdateLayout();
            }
            else if (galleryChartStyles.SelectedItem != null)
            {
                // When the selected preview's style number already matches the chart, the method
                // returns early and skips the index search below.
                int chartStyle = (int)((FrameworkElement)galleryChartStyles.SelectedItem).Tag;
                if ((int)chart.ChartStyle == chartStyle) return;
            }
            // The index comes from FindChartStyleGalleryItemIndex; a result of -1 leaves no
            // preview selected.
            galleryChartStyles.SelectedIndex = FindChartStyleGalleryItemIndex();
        }

        /// <summary>
        /// Linear search that compares each item's Tag, read as an int style number, with the
        /// active chart's ChartStyle. Returns the first match, or -1 when no item matches or the
        /// gallery is empty.
        /// </summary>
        private int FindChartStyleGalleryItemIndex()
        {
            int chartStype = (int)Spread.Workbook.ActiveChart.ChartStyle;
            for (int i = 0, count = galleryChartStyles.Items.Count; i < count; i++)
            {
                if ((int)((FrameworkElement)galleryChartStyles.Items[i]).Tag == chartStype)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Ignores clicks with no selected item or no active chart. Otherwise it applies the style
        /// number stored in the item's CommandParameter through the command manager, with the
        /// workbook as context.
        /// </summary>
        private void ChartStyle_Click(object sender, RoutedEventArgs e)
        {
            var gallery = (Gallery)sender;
            if (gallery.SelectedItem == null)
            {
                return;
            }

            var chart = Spread.Workbook.ActiveChart;
            if (chart == null)
            {
                return;
            }
            Spread.Workbook.WorkbookSet.CommandManager.Execute(ChartCommand.ApplyChartStyle(chart, (int)((GalleryItem)gallery.SelectedItem).CommandParameter),
                Spread.Workbook);
        }

        /// <summary>
        /// Returns a thumbnail spreadsheet showing a copy of the active chart in style styleIndex,
        /// or null on any failure. On success, the copy command is stored in the thumbnail's Tag,
        /// so the caller owns it and must undo it when the preview is discarded.
        /// </summary>
        private BelnoRex CreateChartStyleSpreadPreview(int styleIndex = 0)
        {
            try
            {
                var spread = new BelnoRex();
                // The chart is copied into a separate workbook, so that applying a preview style
                // never changes the real chart.
                var command = ChartCommand.CopyToNewWorkbook(Spread.Workbook.WorkbookSet, Spread.Workbook.ActiveChart);
                var result = command.Execute(Spread.WorkbookInternal);
                if (!result.Success)
                {
                    return null;
                }

                // The copy command hands back the new workbook through CustomData; the cast to
                // WpfWorkbook assumes the WPF workbook type.
                var wb = (IWorkbook)result.CustomData;
                var sheet = wb.ActiveSheet;
                spread.WorkbookInternal = (GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook)wb;
                spread.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                // Disabling the control and hiding scrolling, tabs, headers, gridlines and splits
                // turns the copy into a static picture that cannot be interacted with.
                spread.IsEnabled = false;
                spread.ShowHorizontalScroll = false;
                spread.ShowVerticalScroll = false;
                spread.HorizontalScrollable = false;
                spread.VerticalScrollable = false;
                spread.ShowSheetTabs = false;
                sheet.ColumnFooter.Visible = false;
                sheet.ColumnHeader.Visible = false;
                sheet.RowHeader.Visible = false;
                spread.VerticalAlignment = VerticalAlignment.Stretch;
                spread.HorizontalAlignment = HorizontalAlignment.Stretch;
                spread.ViewMode = ViewMode.Preview;
                var view = sheet.View;
                view.DisplayGridlines = false;
                view.FreezePanes = false;
                view.SplitRow = 0;
                view.SplitColumn = 0;
                // The main workbook's theme is copied before the style is applied, so the preview
                // is styled under the same theme as the real chart.
                spread.Workbook.Theme = Spread.Workbook.Theme;

                // If the copy produced no chart, the copy command is undone at once, so no orphan
                // workbook is left behind.
                if (sheet.ChartObjects == null || sheet.ChartObjects.Count == 0)
                {
                    command.Undo(false);
                    return null;
                }
                var chartObject = sheet.ChartObjects[0];
                chartObject.PrintObject = true;
                var forStyleCmd = ChartCommand.ApplyChartStyle(chartObject.Chart, styleIndex);
                // IsUIAction is cleared, and the command is executed directly on the preview
                // workbook rather than through the main command manager.
                forStyleCmd.IsUIAction = false;
                if (forStyleCmd.Execute(spread.WorkbookInternal).Success)
                {
                    var shape = sheet.Shapes[0];
                    shape.Placement = Placement.Move;
                    shape.Unselect();
                    // The preview is fixed at 94 by 58 with a 4-unit margin. The shape is sized in
                    // unzoomed units so that, after zooming, it fills the area inside that margin.
                    int padding = 4;
                    spread.Height = 58;
                    spread.Width = 94;

                    // Zoom percent is the smaller fit ratio, floored. For example, a 600 wide by
                    // 360 high chart gives min(58/360, 94/600) = min(0.161, 0.157), so ratio is
                    // 15. Then display is 0.15, Left and Top are 4/0.15 ≈ 26.7, Height is 50/0.15
                    // ≈ 333.3 and Width is 86/0.15 ≈ 573.3. At 15% zoom, that renders as 86 by 50
                    // at offset 4.
                    int ratio = (int)System.Math.Floor(100.0 * System.Math.Min(spread.Height / shape.Height,
                                                           spread.Width / shape.Width));
                    var display = ratio / 100.0;
                    shape.Left = padding / display;
                    shape.Top = padding / display;
                    shape.Height = (spread.Height - padding * 2) / display;
                    shape.Width = (spread.Width - padding * 2) / display;
                    spread.ActiveSheet.View.SetZoomScale(ratio);
                    // Keeping the copy command here lets UpdateChartStyleGallery undo it when the
                    // gallery is rebuilt.
                    spread.Tag = command;

                    return spread;
                }

                // A style that fails to apply also undoes the copy, so every failure path releases
                // the copied workbook.
                command.Undo(false);
                return null;
            }
            catch (Exception)
            {
            }

            // Reached only when an exception was caught; any command that already ran is not
            // undone on this path.
            return null;
        }
        #endregion

        #endregion
    }
}
