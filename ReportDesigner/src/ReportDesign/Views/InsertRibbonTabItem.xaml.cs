/*
 * Builds the Insert tab of the designer's Fluent ribbon. It localizes headers and screen tips,
 * opens the spreadsheet control's built-in table, pivot table and chart dialogs, and fills each
 * chart drop-down with a gallery the first time it opens. Every handler reaches the spreadsheet
 * through the Spread property, which looks up the MainWindow hosting this tab. Chart gallery items
 * carry a Tuple of an index and a ChartType. Clicking an item or pressing Enter inserts a new
 * chart centered in the active pane, or changes the type of the active chart if there is one, in
 * both cases through the workbook's command manager. SetControlEnable gates the table and pivot
 * buttons on the current selection and the pivot state of the active cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FluentRibbon = Fluent.RibbonTabItem;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.ComponentModel;
using ReportDesign.Common;

using Resources = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using Fluent;
using ScreenTip = Fluent.ScreenTip;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    internal partial class InsertRibbonTabItem : FluentRibbon, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Pack URI root for tab icons. Chart icons are resolved beneath it as Charts\&lt;drop-down
        /// tag&gt;\&lt;chart name&gt;.ico, both for gallery items and for the more-charts menu
        /// item.
        /// </summary>
        private const string ICON_RESOURCE_PATH = "pack://application:,,,/ReportDesigner;component\\Images\\Tabs\\Insert";
        /// <summary>
        /// Width and height of every chart inserted from a gallery. Execute_InsertChart scales them
        /// by zoom only to compare with the viewport's on-screen size when centering; the rectangle
        /// itself uses them unscaled.
        /// </summary>
        private const int CHART_WIDTH = 495;
        private const int CHART_HEIGHT = 305;

        #endregion


        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public InsertRibbonTabItem()
        {
            // InitializeComponent has to run first, because InitializeResource sets headers and
            // screen tips on the named elements it creates, and those are null until then.
            InitializeComponent();
            InitializeResource();
            AttachEvents();
        }
        #endregion
        #region Private Property

        /// <summary>
        /// Returns true if selected cell(s) contains pivot table cell
        /// </summary>
        internal bool ContainsPivotCell
        {
            // Only the active cell is checked, not the rest of the selection. A multi-cell
            // selection whose other cells lie in a pivot table still reports false, and a null
            // active cell also yields false.
            get
            {
                var activeCell = Spread.Workbook.ActiveSheet.ActiveCell;
                if (activeCell == null)
                    return false;
                var pivot = activeCell.PivotCell;
                return pivot != null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Attach event handler
        /// </summary>
        private void AttachEvents()
        {
        }

        /// <summary>
        /// Does nothing when there is no active sheet; otherwise it hands off to
        /// OpenSaveFileHelper.GetDialogPicture.
        /// </summary>
        private void BtnPictures_Click(object sender, RoutedEventArgs e)
        {
            IWorksheet sheet = Spread.Workbook.ActiveSheet;

            if (sheet == null)
                return;

            OpenSaveFileHelper.GetDialogPicture();
        }

        /// <summary>
        /// Closes the drop-down that hosts the shape gallery, found two parent levels above the
        /// sender, before reading the clicked item's Tag. A null or empty tag ends the handler at
        /// that point.
        /// </summary>
        private void Shape_Click(object sender, RoutedEventArgs e)
        {
            GalleryItem tag = e.OriginalSource as GalleryItem;
            Control pShape = (sender as Control).Parent as Control;
            if (pShape != null && pShape.Parent != null)
            {
                DropDownButton btn = pShape.Parent as DropDownButton;
                if (btn != null)
                    btn.IsDropDownOpen = false;
            }

            string strType = tag.Tag != null ? tag.Tag.ToString() : null;
            if (string.IsNullOrEmpty(strType))
                return;
        }

        /// <summary>
        /// Resolved on every access from the window that contains this tab. Before the tab is
        /// attached to a window, GetWindow gives null and any use of Spread throws, so each handler
        /// assumes the tab is already shown inside a MainWindow.
        /// </summary>
        private MainWindow mainWindow => (MainWindow)Window.GetWindow(this);

        /// <summary>
        /// All spreadsheet access in this class goes through this property, so each use repeats the
        /// window lookup above.
        /// </summary>
        private BelnoRex Spread => mainWindow.MainSpread;

        /// <summary>
        /// Initializes resources
        /// </summary>
        private void InitializeResource()
        {
            // The Tables group reuses its header text as its tooltip content.
            this.rgbTables.Header = ResourceHelper.GetString("Ribbon_Insert_Tables");
            this.rgbTables.ToolTip = new EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_Insert_Tables") };
            this.btnCreateTable.Header = ResourceHelper.GetString("Ribbon_Insert_Tables_Table");

            SetScreenTip(
                this.btnCreateTable,
                "Ribbon_Insert_Tables_Table_Tooltip_Title",
                "Ribbon_Insert_Tables_Table_Tooltip_Text");

            this.btnPivotTable.Header = ResourceHelper.GetString("Ribbon_Insert_Tables_PivotTable");

            SetScreenTip(
                this.btnPivotTable,
                "Ribbon_Insert_Tables_PivotTable_Tooltip_Title",
                "Ribbon_Insert_Tables_PivotTable_Tooltip_Text");

            this.rgbCharts.Header = ResourceHelper.GetString("Insert.Charts.InsertChart.Text");
            // The Tag of each chart drop-down is the chart family name. Here it builds the tooltip
            // keys: Tag "Combo" gives "Insert.Charts.Combo.ToolTip.Title". The same Tag later
            // picks the gallery contents in btnCharts_DropDownOpened.
            var arrDropDownButtons = new DropDownButton[] { btnColumnBar, btnLineArea, btnPieDoughnut, btnHierarchy, btnStatistic, btnScatterBubble, btnChartEx, btnCombo };

            foreach (var dropdown in arrDropDownButtons)
            {
                SetScreenTip(dropdown,
                    $"Insert.Charts.{dropdown.Tag}.ToolTip.Title",
                    $"Insert.Charts.{dropdown.Tag}.ToolTip.Text");
            }
        }

        /// <summary>
        /// Only fills in an existing Fluent ScreenTip. If the element's ToolTip is null or of any
        /// other type, the element is left untouched and neither key is read.
        /// </summary>
        private void SetScreenTip(FrameworkElement element, string rsTitle, string rsText)
        {
            if (!(element.ToolTip is ScreenTip screenTip))
                return;
            screenTip.Title = ResourceHelper.GetString(rsTitle);
            screenTip.Text = ResourceHelper.GetString(rsText);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The table button is enabled only when isEnable is true, the selection overlaps no
        /// existing table, and the active cell is not a pivot cell. The pivot button ignores tables
        /// and checks only isEnable and the pivot cell.
        /// </summary>
        internal void SetControlEnable(bool isEnable)
        {
            bool contains_Table = IsSelectionHasAnyTable(Spread.Workbook.ActiveSheet.Selection);
            this.btnCreateTable.IsEnabled = isEnable && !contains_Table && !ContainsPivotCell;
            this.btnPivotTable.IsEnabled = isEnable && !ContainsPivotCell;
        }

        /// <summary>
        /// Queries the active sheet's tables against the selection's bounding box (Row to Row2,
        /// Column to Column2) and reports whether at least one table comes back. A null selection
        /// counts as containing no table.
        /// </summary>
        private bool IsSelectionHasAnyTable(IRange selection)
        {
            IWorksheet sheet = Spread.Workbook.ActiveSheet;
            if (selection != null)
            {
                ITable[] tables = (sheet.Tables as Tables).Query(
                    selection.Row,
                    selection.Column,
                    selection.Row2,
                    selection.Column2,
                    true);
                return tables.Length != 0;
            }

            return false;
        }

        private void btnCreateTable_Click(object sender, RoutedEventArgs e)
        {
            // The ribbon is disabled while the table dialog is open and is turned back on from
            // CreateTable_Closed, or at once when no dialog is created.
            SpreadUtility.GetDesignMainWindow(Spread).ChangeRibbonBarState(false);
            // Show returns without waiting, so the Closed handler, hooked up before Show, is the
            // only point where the ribbon comes back on once a dialog exists.
            IDialog dialog = BuiltInDialogs.CreateTable(Spread);
            if (dialog == null)
            {
                SpreadUtility.GetDesignMainWindow(Spread).ChangeRibbonBarState(true);
                return;
            }
            ((Window)dialog).Closed += new EventHandler(this.CreateTable_Closed);
            dialog.Show(double.NaN, double.NaN);
        }

        private void CreateTable_Closed(object sender, EventArgs e)
        {
            // Activating the main window first returns focus to the designer after the modeless
            // dialog closes; then the ribbon is re-enabled.
            MainWindow mainWindow = SpreadUtility.GetDesignMainWindow(this.Spread);
            mainWindow.Activate();
            mainWindow.ChangeRibbonBarState(true);
        }

        private void btnPivotTable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same pattern as the table dialog: the ribbon stays disabled until
            // btnPivotTable_Closed runs, or is re-enabled at once when no dialog is created.
            SpreadUtility.GetDesignMainWindow(Spread).ChangeRibbonBarState(false);
            IDialog dialog = BuiltInDialogs.CreatePivotTable(Spread);
            if (dialog == null)
            {
                SpreadUtility.GetDesignMainWindow(Spread).ChangeRibbonBarState(true);
                return;
            }
            ((Window)dialog).Closed += new EventHandler(this.btnPivotTable_Closed);
            dialog.Show(double.NaN, double.NaN);
        }

        private void btnPivotTable_Closed(object sender, EventArgs e)
        {
            // Mirrors CreateTable_Closed for the pivot table dialog.
            MainWindow mainWindow = SpreadUtility.GetDesignMainWindow(Spread);
            mainWindow.Activate();
            mainWindow.ChangeRibbonBarState(true);
        }

        #region Charts

        /// <summary>
        /// Builds the drop-down contents lazily on first open; later opens return at once because
        /// the items already exist. The button's Tag picks one of the table sets below, and an
        /// unknown Tag falls to the default set, which matches ColumnBar.
        /// </summary>
        private void btnCharts_DropDownOpened(object sender, EventArgs e)
        {
            DropDownButton button = (DropDownButton)sender;
            if (button.Items.Count > 0)
                return;

            // groupNames, chartNames and chartTypes are parallel arrays: group i uses
            // chartNames[i] and chartTypes[i]. Each pair of inner arrays must have equal length,
            // because GenerateChartGallery indexes the types by each name's position. itemsInRow
            // is the gallery's row width, and cases that do not set it keep 4.
            string typename = (string)button.Tag;
            int itemsInRow = 4;
            string[] groupNames;
            string[][] chartNames;
            ChartType[][] chartTypes;
            switch (typename)
            {
                case "LineArea":
                    {
                        groupNames = new string[]{
                            "Line2D",
                            "Line3D",
                            "Area2D",
                            "Area3D"};
                        chartNames = new string[][]{
                            new string[]{
                                "Line",
                                "StackedLine",
                                "StackedLine100",
                                "LineMarkers",
                                "StackedLineMarkers",
                                "StackedLine100Markers"},
                            new string[]{
                                "Line3D"},
                            new string[]{
                                "Area",
                                "StackedArea",
                                "StackedArea100" },
                            new string[]{
                                "Area3D",
                                "StackedArea3D",
                                "StackedArea1003D"}
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]{
                                ChartType.Line,
                                ChartType.StackedLine,
                                ChartType.StackedLine100,
                                ChartType.LineMarkers,
                                ChartType.StackedLineMarkers,
                                ChartType.StackedLine100Markers },
                            new ChartType[]{
                                ChartType.Line3D },
                            new ChartType[]{
                                ChartType.Area,
                                ChartType.StackedArea,
                                ChartType.StackedArea100 },
                            new ChartType[]{
                                ChartType.Area3D,
                                ChartType.StackedArea3D,
                                ChartType.StackedArea1003D}
                        };
                        itemsInRow = 5;
                    }
                    break;
                case "ColumnBar":
                    {
                        groupNames = new string[]{
                            "Column2D",
                            "Column3D",
                            "Bar2D",
                            "Bar3D"};
                        chartNames = new string[][]{
                            new string[]{
                                "ClusteredColumn",
                                "StackedColumn",
                                "StackedColumn100"},
                            new string[]{
                                "ClusteredColumn3D",
                                "StackedColumn3D",
                                "StackedColumn1003D",
                                "Column3D"},
                            new string[]{
                                "ClusteredBar",
                                "StackedBar",
                                "StackedBar100" },
                            new string[]{
                                "ClusteredBar3D",
                                "StackedBar3D",
                                "StackedBar1003D"}
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]{
                                ChartType.ClusteredColumn,
                                ChartType.StackedColumn,
                                ChartType.StackedColumn100 },
                            new ChartType[]{
                                ChartType.ClusteredColumn3D,
                                ChartType.StackedColumn3D,
                                ChartType.StackedColumn1003D,
                                ChartType.Column3D },
                            new ChartType[]{
                                ChartType.ClusteredBar,
                                ChartType.StackedBar,
                                ChartType.StackedBar100 },
                            new ChartType[]{
                                ChartType.ClusteredBar3D,
                                ChartType.StackedBar3D,
                                ChartType.StackedBar1003D}
                        };
                    }
                    break;
                case "PieDoughnut":
                    {
                        groupNames = new string[]{
                            "Pie2D",
                            "Pie3D",
                            "Doughnut" };
                        chartNames = new string[][]{
                            new string[]{
                                "Pie",
                                "PieOfPie",
                                "BarOfPie"},
                            new string[]{
                                "Pie3D" },
                            new string[]{
                                "Doughnut" }
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]
                            {
                                ChartType.Pie,
                                ChartType.PieOfPie,
                                ChartType.BarOfPie},
                            new ChartType[]{
                                ChartType.Pie3D },
                            new ChartType[]{
                                ChartType.Doughnut }
                        };
                        itemsInRow = 3;
                    }
                    break;
                case "Hierarchy":
                    {
                        groupNames = new string[]{
                            "Treemap",
                            "Sunburst"};
                        chartNames = new string[][]{
                            new string[]{
                                "Treemap"},
                            new string[]{
                                "Sunburst"}
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]{
                                ChartType.Treemap},
                            new ChartType[]{
                                ChartType.Sunburst}
                        };
                        itemsInRow = 1;
                    }
                    break;
                case "Statistic":
                    {
                        groupNames = new string[]{
                            "Histogram",
                            "BoxWhisker"};
                        chartNames = new string[][]{
                            new string[]{
                                "Histogram",
                                "Pareto"},
                            new string[]{
                                "BoxWhisker"}
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]{
                                ChartType.Histogram,
                                ChartType.Pareto},
                            new ChartType[]{
                                ChartType.BoxWhisker}
                        };
                        itemsInRow = 2;
                    }
                    break;
                case "ScatterBubble":
                    {
                        groupNames = new string[]{
                            "Scatter",
                            "Bubble"};
                        chartNames = new string[][]{
                            new string[]{
                                "Scatter",
                                "ScatterSmoothLinesMarkers",
                                "ScatterSmoothLines",
                                "ScatterStraightLinesMarkers",
                                "ScatterStraightLines" },
                            new string[]{
                                "Bubble" ,
                                "Bubble3D"}
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]{
                                ChartType.Scatter,
                                ChartType.ScatterSmoothLinesMarkers,
                                ChartType.ScatterSmoothLines,
                                ChartType.ScatterStraightLinesMarkers,
                                ChartType.ScatterStraightLines},
                            new ChartType[]{
                                ChartType.Bubble,
                                ChartType.Bubble3D}
                        };
                        itemsInRow = 3;
                    }
                    break;

                case "ChartEx":
                    {
                        groupNames = new String[]{
                            "Waterfall",
                            "Funnel",
                            "Stock",
                            "Surface",
                            "Radar"};
                        chartNames = new string[][]{
                            new string[]{ "Waterfall"},
                            new string[]{ "Funnel"},
                            new String[] { "HighLowClose", "OpenHighLowClose", "VolumeHighLowClose", "VolumeOpenHighLowClose" },
                            new string[] { "Surface3D", "Wireframe", "Contour", "WireframeContour"},
                            new string[] { "Radar", "RadarMarkers", "FilledRadar"}
                        };
                        // The Stock group maps to the four stock ChartType members.
                        // Execute_ChangeChartType checks each of them against the active chart's
                        // series count before changing type.
                        chartTypes = new ChartType[][]{
                            new ChartType[]{ChartType.Waterfall},
                            new ChartType[]{ChartType.Funnel},
                            new ChartType[]{ChartType.StockHLC, ChartType.StockOHLC, ChartType.StockVHLC, ChartType.StockVOHLC },
                            new ChartType[]{ChartType.Surface, ChartType.SurfaceWireframe, ChartType.SurfaceContour, ChartType.SurfaceWireframeContour},
                            new ChartType[]{ChartType.Radar,ChartType.RadarMarkers,ChartType.FilledRadar }
                        };
                        itemsInRow = 4;
                    }
                    break;
                case "Combo":
                    {
                        groupNames = new string[] { "Combo" };
                        chartNames = new string[][] {
                            new string[] { "ClusteredColumnLine", "ClusteredColumnLine2ndAxis", "StackedAreaClusteredColumn" },
                        };
                        // All three combo entries share ChartType.Combo. Only their position in
                        // this row tells them apart: GenerateChartGallery stores that position (0,
                        // 1 or 2) as the tuple's index.
                        chartTypes = new ChartType[][] {
                            new ChartType[] { ChartType.Combo, ChartType.Combo, ChartType.Combo },
                        };
                        itemsInRow = 3;
                    }
                    break;

                default:
                    {
                        groupNames = new string[]{
                            "Column2D",
                            "Column3D",
                            "Bar2D",
                            "Bar3D"};
                        chartNames = new string[][]{
                            new string[]{
                                "ClusteredColumn",
                                "StackedColumn",
                                "StackedColumn100"},
                            new string[]{
                                "ClusteredColumn3D",
                                "StackedColumn3D",
                                "StackedColumn1003D",
                                "Column3D"},
                            new string[]{
                                "ClusteredBar",
                                "StackedBar",
                                "StackedBar100" },
                            new string[]{
                                "ClusteredBar3D",
                                "StackedBar3D",
                                "StackedBar1003D"}
                        };
                        chartTypes = new ChartType[][]{
                            new ChartType[]{
                                ChartType.ClusteredColumn,
                                ChartType.StackedColumn,
                                ChartType.StackedColumn100 },
                            new ChartType[]{
                                ChartType.ClusteredColumn3D,
                                ChartType.StackedColumn3D,
                                ChartType.StackedColumn1003D,
                                ChartType.Column3D },
                            new ChartType[]{
                                ChartType.ClusteredBar,
                                ChartType.StackedBar,
                                ChartType.StackedBar100 },
                            new ChartType[]{
                                ChartType.ClusteredBar3D,
                                ChartType.StackedBar3D,
                                ChartType.StackedBar1003D}
                        };
                    }
                    break;
            }

            // The gallery is added first, followed by one menu item that opens the full insert or
            // change-type dialog.
            button.Items.Add(GenerateChartGallery(typename, groupNames, chartNames, chartTypes, itemsInRow));
            //more charts button
            Fluent.MenuItem item = new Fluent.MenuItem();
            // The more-charts item's Tag is the type the insert dialog starts on. It is Combo for
            // the combo menu and StockHLC for ChartEx; otherwise it is the first type of the first
            // group, for example ChartType.Line for LineArea.
            switch (typename)
            {
                case "Combo":
                    item.Tag = ChartType.Combo;
                    break;
                case "ChartEx":
                    item.Tag = ChartType.StockHLC;
                    break;
                default:
                    item.Tag = chartTypes[0][0];
                    break;
            }
            item.Click += new RoutedEventHandler(InsertCharts_Click);

            // The key tip is C on the combo drop-down and M on all the others.
            KeyTip.SetKeys(item, typename == "Combo" ? "C" : "M");
            Image pic = new Image();
            // The icon reuses the first gallery entry's image, for example
            // Charts\LineArea\Line.ico for the LineArea drop-down.
            pic.Source = new BitmapImage(new Uri($"{ICON_RESOURCE_PATH}\\Charts\\{typename}\\{chartNames[0][0]}.ico", UriKind.RelativeOrAbsolute));
            pic.Width = pic.Height = 16;
            item.Icon = pic;
            // Header and screen tip come from keys built from the family name, such as
            // Insert.Charts.PieDoughnut.MoreCharts.Text.
            item.Header = ResourceHelper.GetString("Insert.Charts." + typename + ".MoreCharts.Text");
            item.ToolTip = new Fluent.ScreenTip()
            {
                Text = ResourceHelper.GetString("Insert.Charts." + typename + ".MoreCharts.ToolTip.Text"),
                Title = ResourceHelper.GetString("Insert.Charts." + typename + ".MoreCharts.ToolTip.Title"),
            };

            button.Items.Add(item);
        }

        /// <summary>
        /// Flattens the parallel group arrays into one list of GalleryItem objects. Each item is
        /// tagged with its localized group name, so the gallery can group by the Group property and
        /// wrap rows at itemsInRow.
        /// </summary>
        private Gallery GenerateChartGallery(string name, string[] groupNames, string[][] chartNames, ChartType[][] chartTypes, int itemsInRow, bool moreCharts = true)
        {
            Gallery gallery = new Gallery();
            gallery.Name = name;
            gallery.GroupBy = "Group";
            gallery.MaxItemsInRow = itemsInRow;

            // Both handlers are registered with handledEventsToo set to true. They still fire when
            // an inner element has already marked the click or key event handled.
            gallery.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(ChartItem_Click), true);
            gallery.AddHandler(Gallery.KeyDownEvent, new System.Windows.Input.KeyEventHandler(ChartGallery_PreviewKeyDown), true);

            string path = "Insert.Charts." + name;

            List<GalleryItem> items = new List<GalleryItem>();
            for (int i = 0; i < groupNames.Length; i++)
            {
                string group_name = groupNames[i];
                // Group headers are localized from keys of the form Insert.Charts.<name>.<group>,
                // for example Insert.Charts.ColumnBar.Column2D.
                string group = ResourceHelper.GetString(path + "." + group_name);
                string[] chart_names = chartNames[i];
                ChartType[] chart_types = chartTypes[i];

                for (int j = 0; j < chart_names.Length; j++)
                {
                    GalleryItem item = new GalleryItem(true);
                    item.ToolTip = new ScreenTip()
                    {
                        Title = ResourceHelper.GetString(path + "." + chart_names[j] + ".ToolTip.Title"),
                        Text = ResourceHelper.GetString(path + "." + chart_names[j] + ".ToolTip.Text"),
                    };
                    // Item1 is the item's position within its group for combo entries and -1 for
                    // every other type, so the Combo row yields 0, 1 and 2. Execute_InsertChart
                    // and Execute_ChangeChartType both read both fields of this tuple.
                    item.CommandParameter = new Tuple<int, ChartType>(chart_types[j] == ChartType.Combo ? j : -1, chart_types[j]);
                    item.Group = group;
                    Image image = new Image();
                    // If the icon cannot be loaded, the exception is swallowed and the item stays
                    // in the gallery with an image that has no source.
                    try
                    {
                        image.Source = new BitmapImage(new Uri($"{ICON_RESOURCE_PATH}\\Charts\\{name}\\{chart_names[j]}.ico", UriKind.RelativeOrAbsolute));
                    }
                    catch { }

                    image.Width = image.Height = 44;
                    item.Content = image;
                    item.Margin = new Thickness(10);
                    items.Add(item);
                }
            }
            gallery.ItemsSource = items;

            return gallery;
        }

        /// <summary>
        /// Opens a dialog rather than changing anything itself. With no active chart, the insert
        /// dialog starts on the sender's Tag type, or on ClusteredColumn when the sender is not a
        /// Fluent MenuItem. With an active chart, the change-type dialog opens instead. Any
        /// exception while building or showing either dialog is swallowed.
        /// </summary>
        private void InsertCharts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Spread.Workbook.ActiveChart == null)
                {
                    var ct = ChartType.ClusteredColumn;
                    var item = sender as Fluent.MenuItem;
                    if (item != null)
                        ct = (ChartType)item.Tag;
                    var dlg = BuiltInDialogs.InsertChart(this.Spread, ct);
                    // The null-conditional call skips showing when the dialog factory returns
                    // null.
                    dlg?.ShowDialog(double.NaN, double.NaN);
                }
                else
                {
                    var dlg = BuiltInDialogs.ChangeChartType(this.Spread, false);
                    dlg?.ShowDialog(double.NaN, double.NaN);
                }
            }
            catch
            {
            }
        }   

        /// <summary>
        /// Registered for KeyDown on the gallery, so every key other than Enter is passed over. On
        /// Enter it acts on the selected item the same way ChartItem_Click does, then closes the
        /// hosting drop-down and clears the selection.
        /// </summary>
        private void ChartGallery_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter)
                return;

            //アイテムが未選択の場合はドロップダウンを閉じるだけにしておく
            Gallery gallery = (Gallery)sender;
            if (gallery.SelectedItem != null)
            {
                if (this.Spread.Workbook.ActiveChart == null)
                {
                    this.Execute_InsertChart(((GalleryItem)gallery.SelectedItem).CommandParameter as Tuple<int, ChartType>);
                }
                else
                {
                    this.Execute_ChangeChartType(((GalleryItem)gallery.SelectedItem).CommandParameter as Tuple<int, ChartType>);
                }
            }
            ((DropDownButton)gallery.Parent).IsDropDownOpen = false;
            // Clearing the selection means the next Enter press or click starts with no item
            // selected.
            gallery.SelectedIndex = -1;
        }
        /// <summary>
        /// sender is the gallery because the handler is attached to it, so the chosen entry is read
        /// from SelectedItem rather than from the event source. An active chart turns the click
        /// into a type change; otherwise a new chart is inserted.
        /// </summary>
        private void ChartItem_Click(object sender, RoutedEventArgs e)
        {
            Gallery gallery = (Gallery)sender;
            if (gallery.SelectedItem != null)
            {
                if (this.Spread.Workbook.ActiveChart == null)
                {
                    this.Execute_InsertChart(((GalleryItem)gallery.SelectedItem).CommandParameter as Tuple<int, ChartType>);
                }
                else
                {
                    this.Execute_ChangeChartType(((GalleryItem)gallery.SelectedItem).CommandParameter as Tuple<int, ChartType>);
                }
            }
            gallery.SelectedIndex = -1;
        }

        /// <summary>
        /// Changes the active chart's type by running a ChartCommand. Combo entries apply one
        /// series setting to every series. Stock types are checked against the series count first
        /// and stop with a note when they are incompatible. Any other type goes straight to
        /// ChartCommand.ChangeChartType.
        /// </summary>
        private void Execute_ChangeChartType(Tuple<int, ChartType> cmdParam)
        {
            Worksheet activeWorksheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            IChart activeChart = this.Spread.Workbook.ActiveChart;
            var newType = cmdParam.Item2;

            var resource = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.InsertChart;
            string notCompatibleMessage = null;
            ChartCommand command;
            if (newType == ChartType.Combo)
            {
                // For combo, Item1 from the gallery picks the per-series setting: 1 gives
                // ClusteredColumn on the secondary axis, while 0 or 2 give Line on the primary
                // axis. The same setting is applied to every series index from 0 to Series.Count -
                // 1.
                var index = cmdParam.Item1;
                var targetType = ChartType.ClusteredColumn;
                bool isSeconds = false;
                if (index == 1)
                {
                    isSeconds = true;
                }
                else
                {
                    targetType = ChartType.Line;
                }
                var arrNewChartType = new List<ChartCommand.SeriesChartTypeData> ();
                for (int i = 0, count = activeChart.Series.Count; i < count; i++)
                {
                    arrNewChartType.Add(
                        new ChartCommand.SeriesChartTypeData
                        {
                            SeriesIndex = i,
                            Type = targetType,
                            IsSecondaryAxis = isSeconds,
                        });
                }
                command = ChartCommand.ChangeChartType(activeChart, arrNewChartType.ToArray());
            }
            else
            {
                int seriesCount = activeChart.Series.Count;
                // Only the four stock types are checked. UIHelper.IsCompatibleSeriesCount decides
                // from the current series count, and a failed check stores the note for that stock
                // variant.
                switch (cmdParam.Item2)
                {
                    case ChartType.StockHLC:
                        if (!GrapeCity.Spreadsheet.UI.UIHelper.IsCompatibleSeriesCount(newType, seriesCount))
                        {
                            notCompatibleMessage = resource.GetString("Charts.HighLowClose.Note");
                        }
                        break;
                    case ChartType.StockOHLC:
                        if (!GrapeCity.Spreadsheet.UI.UIHelper.IsCompatibleSeriesCount(newType, seriesCount))
                        {
                            notCompatibleMessage = resource.GetString("Charts.OpenHighLowClose.Note");
                        }
                        break;
                    case ChartType.StockVHLC:
                        if (!GrapeCity.Spreadsheet.UI.UIHelper.IsCompatibleSeriesCount(newType, seriesCount))
                        {
                            notCompatibleMessage = resource.GetString("Charts.VolumeHighLowClose.Note");
                        }
                        break;
                    case ChartType.StockVOHLC:
                        if (!GrapeCity.Spreadsheet.UI.UIHelper.IsCompatibleSeriesCount(newType, seriesCount))
                        {
                            notCompatibleMessage = resource.GetString("Charts.VolumeOpenHighLowClose.Note");
                        }
                        break;
                }
                // An incompatible stock type is reported and no command is executed. The caption
                // comes from the About_VersionPrompt resource string, here and at the end of the
                // method.
                if (!string.IsNullOrEmpty(notCompatibleMessage))
                {
                    MessageBox.Show(
                        notCompatibleMessage,
                        GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ResourceStrings.GetString("About_VersionPrompt"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }
                command = ChartCommand.ChangeChartType(activeChart, newType);
            }

            var result = Spread.Workbook.WorkbookSet.CommandManager.Execute(command, Spread.Workbook, true);

            // If the command fails, the note depends on the requested type: CannotCombineType for
            // a plain type and CustomCombination for Combo. After a successful command,
            // notCompatibleMessage is still null, because the stock check above either returned or
            // left it unset, so no box is shown.
            if (!result.Success)
            {
                notCompatibleMessage = newType != ChartType.Combo
                    ? resource.GetString("Charts.CannotCombineType.Note")
                    : resource.GetString("Charts.CustomCombination.Note");
            }

            if (!string.IsNullOrEmpty(notCompatibleMessage))
            {
                MessageBox.Show(
                    notCompatibleMessage,
                    GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ResourceStrings.GetString("About_VersionPrompt"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Inserts a chart of fixed size CHART_WIDTH by CHART_HEIGHT into the active sheet, placed
        /// in the visible part of its active pane, through the workbook's command manager.
        /// </summary>
        private void Execute_InsertChart(Tuple<int, ChartType> cmdParam)
        {
            BelnoRex spreadSheet = this.Spread;
            Worksheet worksheet = (Worksheet)spreadSheet.Workbook.ActiveSheet;
            int rowSplit;
            int columnSplit;
            // The active pane's split indexes pick which SpreadsheetPane supplies the viewport's
            // scroll offsets and on-screen size.
            worksheet.LayoutManager.GetActivePane(out rowSplit, out columnSplit);
            Viewport viewport = ((SpreadsheetPane)spreadSheet.GetPane(rowSplit, columnSplit)).Viewport;

            double zoom = spreadSheet.LayoutData.Zoom;
            // Offsets are divided by zoom to get sheet coordinates, and the spare on-screen width
            // is halved and unzoomed the same way. At zoom 1 with OffsetX 0 and ActualWidth 1000,
            // left = (1000 - 495) / 2 = 252.5. At zoom 2 with OffsetX 200, left = 100 + (1000 -
            // 990) / 4 = 102.5. When the viewport is narrower than the zoomed chart, Math.Max
            // places the chart at the viewport's left edge.
            double top = viewport.OffsetY / zoom;
            double left = viewport.OffsetX / zoom + Math.Max(0, viewport.ActualWidth - CHART_WIDTH * zoom) / (2 * zoom);
            // bottom holds the y of the chart's upper edge: the vertical offset plus half the
            // spare height. At zoom 1 with OffsetY 100 and ActualHeight 600, it is 100 + (600 -
            // 305) / 2 = 247.5, so the chart spans y 247.5 to 552.5.
            double bottom = top + Math.Max(0, viewport.ActualHeight - CHART_HEIGHT * zoom) / (2 * zoom);

            if (cmdParam.Item2 == ChartType.Combo)
            {
                // For combo entries, Item1 (0, 1 or 2, the position in the Combo row) is cast
                // straight to ChartCommand.ComboChartType. The gallery's order therefore has to
                // line up with that enum's values.
                var textChartType = (ChartCommand.ComboChartType)cmdParam.Item1;
                this.Spread.Workbook.WorkbookSet.CommandManager.Execute(
                      ChartCommand.AddCombo(
                          textChartType,
                          new GrapeCity.Drawing.Rectangle(left, bottom, left + CHART_WIDTH, bottom + CHART_HEIGHT)),
                      this.Spread.Workbook,
                      true);
            }
            else
            {
                // Non-combo types pass Item1, which the gallery sets to -1 for them, together with
                // the type, the rectangle, RowCol.Auto and the active sheet's current selection.
                this.Spread.Workbook.WorkbookSet.CommandManager.Execute(
                       ChartCommand.AddChart(
                           cmdParam.Item1,
                           cmdParam.Item2,
                           new GrapeCity.Drawing.Rectangle(left, bottom, left + CHART_WIDTH, bottom + CHART_HEIGHT),
                           RowCol.Auto,
                           this.Spread.Workbook.ActiveSheet.Selection),
                       this.Spread.Workbook,
                       true);
            }
        }

        #endregion

        #endregion
    }
}
