/*
 * Builds the print page of the backstage, where the user picks the print area, page range, paper
 * size, orientation, margins and scaling for the active worksheet, watches a live preview and
 * prints. InitializeOnShown is the entry point each time the page is shown. It captures the
 * sheet's page setup in InitializeControls, fills the combo boxes from it while the _isInitilized
 * guard blocks the selection handlers, then queues a preview rebuild. Each selection handler
 * writes its choice back into the captured page setup, queues a preview rebuild through
 * ReLoadPrintPreviewer and marks the designer dirty. The page setup dialog reports back through
 * ShowPrintDialogCommandBinding_Closed, which re-reads every setting with the handlers detached.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Fluent;
using GrapeCity.Spreadsheet.IO.OpenXml;
using Border = System.Windows.Controls.Border;
using BuiltInCommands = GrapeCity.Wpf.SpreadSheet.BuiltInCommands;
using Button = System.Windows.Controls.Button;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using ComboBox = System.Windows.Controls.ComboBox;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using ContentControl = System.Windows.Controls.ContentControl;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Control = System.Windows.Controls.Control;
using Cursors = System.Windows.Input.Cursors;
using DocumentViewer = System.Windows.Controls.DocumentViewer;
using FrameworkElement = System.Windows.FrameworkElement;
using BelnoRex = GrapeCity.Wpf.SpreadSheet.BelnoRex;
using Grid = System.Windows.Controls.Grid;
using IInputElement = System.Windows.IInputElement;
using IPageSetup = GrapeCity.Spreadsheet.Printing.IPageSetup;
using ItemsControl = System.Windows.Controls.ItemsControl;
using KeyboardNavigation = System.Windows.Input.KeyboardNavigation;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using Orientation = System.Windows.Controls.Orientation;
using PageOrientation = GrapeCity.Spreadsheet.Printing.PageOrientation;
using PrintSettings = GrapeCity.Wpf.SpreadSheet.Printing.PrintSettings;
using Selector = System.Windows.Controls.Primitives.Selector;
using Separator = System.Windows.Controls.Separator;
using Spinner = GrapeCity.Wpf.SpreadSheet.Controls.Spinner;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;
using ToolBar = System.Windows.Controls.ToolBar;
using UserControl = System.Windows.Controls.UserControl;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using ReportDesign.ViewModels;
using System.Reflection;
using ReportDesign.Common;
using System.Windows.Controls;
using System.Windows.Media;

namespace ReportDesign.Views
{
    internal partial class PrintBackstageTabItem : UserControl
    {
        #region ------------------------------成员变量初始化----------------------------------

        /// <summary>
        /// Page setup of the active sheet, captured by InitializeControls. Handlers write into this
        /// object directly, and each of them returns early while it is still null.
        /// </summary>
        private IPageSetup?  _pageSetup;
        /// <summary>
        /// Selected index of the print area combo box, kept between showings so
        /// InitMenuPrintSettings can restore it. ResetSettings puts it back to 0.
        /// </summary>
        private int          _printArea;
        /// <summary>
        /// First page of the print range, or -1 when none was entered. The same -1 convention holds
        /// for _endPage.
        /// </summary>
        private int          _startPage = -1;
        private int          _endPage   = -1;
        /// <summary>
        /// Cached paper size list. The same instance serves as the combo box source and as the list
        /// searched for the sheet's paper size, so the indexes found there match the displayed
        /// items.
        /// </summary>
        private List<PaperSizeCombBoxItem>? _printSizeList;
        /// <summary>
        /// Pending preview rebuild. It lets ReLoadPrintPreviewer coalesce repeated requests, and it
        /// is aborted when the main window closes.
        /// </summary>
        private DispatcherOperation? _dispatcherOperation;
        /// <summary>
        /// True only while InitializeControls is filling the controls. While it is set, selection
        /// handlers and ReLoadPrintPreviewer return at once, so setting selections from code
        /// neither writes back to the page setup nor rebuilds the preview.
        /// </summary>
        private bool         _isInitilized;

        #endregion


        /// <summary>
        /// Named controls exist only after InitializeComponent, so it must run first. Handlers are
        /// wired last, but they still do nothing until a page setup has been captured.
        /// </summary>
        public PrintBackstageTabItem()
        {
            InitializeComponent();
            InitMenuPrintDataSource();
            rsDictionary!.Source            = MainWindow.GetThemeResourceStyles();
            lblSetting.Content              = ResourceHelper.GetString("Ribbon_File_Print_Setting");
            btnPrint.Header                 = ResourceHelper.GetString("Ribbon_File_Print_Print");
            lblPagesFrom.Content            = ResourceHelper.GetString("Ribbon_File_Print_Pages");
            lblPagesTo.Content              = ResourceHelper.GetString("Ribbon_File_Print_PagesTo");
            PageSetup_Hyperlink!.Inlines.Add(ResourceHelper.GetString("Ribbon_File_Print_PageSetup"));
            AddRemoveEvent(true);
        }

        #region -------------------------Sub, Function, Property---------------------------------

        /// <summary>
        /// Resolved on every access. It is null when the control is not hosted in a MainWindow.
        /// </summary>
        private RibbonViewModel? CurrentRibbonViewModel => DataContext as RibbonViewModel;
        private MainWindow?      MainWindow             => Window.GetWindow(this) as MainWindow;
        /// <summary>
        /// Dereferences MainWindow without a check, so it throws when the control is not inside a
        /// MainWindow. Most members below depend on this.
        /// </summary>
        internal BelnoRex   MainSpread             => MainWindow!.MainSpread;
        /// <summary>
        /// Attaches or detaches every selection handler as a set.
        /// ShowPrintDialogCommandBinding_Closed detaches them while it reloads the controls and
        /// attaches them again afterwards.
        /// </summary>
        private void AddRemoveEvent(bool isAdd = true)
        {
            if (isAdd)
            {
                PrintArea.SelectionChanged      += PrintArea_SelectionChanged;
                PrintMargin.SelectionChanged    += PrintMargin_SelectionChanged;
                PrintOrientation.SelectionChanged += PrintOrientation_SelectionChanged;
                PrintPaperSize.SelectionChanged += PrintPaperSize_SelectionChanged;
                PrintScaling.SelectionChanged   += PrintScaling_SelectionChanged;
                PrintPreviewer.Loaded           += PrintPreviewer_Loaded;
            }
            else
            {
                PrintArea.SelectionChanged      -= PrintArea_SelectionChanged;
                PrintMargin.SelectionChanged    -= PrintMargin_SelectionChanged;
                PrintOrientation.SelectionChanged -= PrintOrientation_SelectionChanged;
                PrintPaperSize.SelectionChanged -= PrintPaperSize_SelectionChanged;
                PrintScaling.SelectionChanged   -= PrintScaling_SelectionChanged;
                PrintPreviewer.Loaded           -= PrintPreviewer_Loaded;
            }
        }
        /// <summary>
        /// Marking the tunnelling right-button events handled before the base call stops
        /// descendants from reacting to right clicks, including opening any context menus inside
        /// this page.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnPreviewMouseRightButtonUp(e);
        }
        /// <summary>
        /// Clears only the remembered area and page range. The paper, orientation, margin and
        /// scaling choices live in the worksheet's page setup and are not touched.
        /// </summary>
        internal void ResetSettings()
        {
            _startPage = -1;
            _endPage = -1;
            _printArea = 0;
        }
        /// <summary>
        /// Unsubscribing before subscribing keeps exactly one Closed handler even when the control
        /// is loaded several times.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow!.Closed -= MainWindow_Closed;
            MainWindow!.Closed += MainWindow_Closed;
            {
                // The custom margin and custom scaling buttons sit inside each combo box's
                // template under MainGrid and SubGrid. Their headers are localized here because
                // they can only be reached after the template has been applied. A missing part is
                // skipped silently.
                Grid? child = MyHelper.FindChild<Grid>(PrintMargin, "MainGrid");
                if (child != null)
                {
                    Fluent.Button? child2 = MyHelper.FindChild<Fluent.Button>(((FrameworkElement)child).FindName("SubGrid") as DependencyObject, "btnCustomMargin");
                    if (child2 != null)
                    {
                        child2.Header = ResourceHelper.GetString("Print_Margins_Custom");
                    }
                }
            }
            {
                Grid? child3 = MyHelper.FindChild<Grid>(PrintScaling, "MainGrid");
                if (child3 != null)
                {
                    Fluent.Button? child4 = MyHelper.FindChild<Fluent.Button>(((FrameworkElement)child3).FindName("SubGrid") as DependencyObject, "btnCustomScale");
                    if (child4 != null)
                    {
                        child4.Header = ResourceHelper.GetString("Print_Scaling_Custom");
                    }
                }
            }
        }

        /// <summary>
        /// Aborting the queued rebuild stops it from running against a spread whose window has
        /// already closed.
        /// </summary>
        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            if (_dispatcherOperation != null)
            {
                _dispatcherOperation.Abort();
                _dispatcherOperation = null;
            }
        }

        /// <summary>
        /// The early return makes the method non-reentrant. The flag is set for the duration of
        /// InitMenuPrintSettings and cleared again, so it marks "filling in progress" rather than
        /// "done".
        /// </summary>
        private void InitializeControls()
        {
            if (_isInitilized)
            {
                return;
            }
            _isInitilized = true;
            if (MainSpread != null)
            {
                // Always takes the page setup of whichever sheet is active at this moment, so
                // switching sheets between showings is picked up.
                _pageSetup = ((Worksheet)MainSpread.Workbook.ActiveSheet).PageSetup;
            }
            InitMenuPrintSettings();
            _isInitilized = false;
        }

        /// <summary>
        /// The paper size list is created once and reused, while the area, orientation and scaling
        /// lists are rebuilt on every call. This method also runs again after the page setup dialog
        /// closes.
        /// </summary>
        private void InitMenuPrintDataSource()
        {
            _printSizeList ??= PaperSizeCombBoxItem.GetList();
            PrintPaperSize!.ItemsSource = _printSizeList;
            PrintArea!.ItemsSource      = PrintAreaCombBoxItem.GetList();
            PrintOrientation!.ItemsSource = PrintOrientationCombBoxItem.GetList();
            PrintScaling!.ItemsSource   = IconHeaderContentCombBoxItem.GetPrintScalingData();
        }

        /// <summary>
        /// Copies the captured page setup into the controls. It does nothing when no page setup has
        /// been captured. The caller must keep the selection handlers from firing, either with
        /// _isInitilized or by detaching them, or the values being loaded would be written straight
        /// back.
        /// </summary>
        private void InitMenuPrintSettings()
        {
            if (_pageSetup == null)
            {
                return;
            }
            // A value of -1 means no range was entered, so the spinner is reset instead of showing
            // -1.
            if (_startPage == -1)
            {
                PagesFrom.ResetText(true);
            }
            else
            {
                PagesFrom.Value = _startPage;
            }
            if (_endPage == -1)
            {
                PagesTo.ResetText(true);
            }
            else
            {
                PagesTo.Value = _endPage;
            }
            _printSizeList ??= PaperSizeCombBoxItem.GetList();
            // Selects the first list entry whose paper size equals the sheet's. When none matches,
            // index stays 0 and the first paper size is shown.
            int index = 0;
            for (int i = 0; i < _printSizeList.Count; i++)
            {
                if (_pageSetup.PaperSize == _printSizeList[i].PaperSize)
                {
                    index = i;
                    break;
                }
            }
            PrintPaperSize!.SelectedIndex = index;
            // A negative remembered area falls back to the first entry.
            PrintArea!.SelectedIndex = (_printArea < 0) ? 0 : _printArea;
            // Asks the default print queue for its ticket. It is used only to resolve the sheet's
            // Automatic orientation, and it is null when no queue is available.
            PrintTicket? printTicket = new PrintDialog().PrintQueue?.DefaultPrintTicket;
            // Portrait when the sheet says Portrait, or when it says Automatic and the default
            // ticket is Portrait or ReversePortrait. Every other case, including Automatic with no
            // ticket, counts as landscape. Index 0 is portrait and 1 is landscape.
            int isPortrait = (_pageSetup.Orientation == PageOrientation.Portrait ||
                        (_pageSetup.Orientation == PageOrientation.Automatic 
                        && ((printTicket != null && 
                             printTicket.PageOrientation == System.Printing.PageOrientation.Portrait) ||
                             printTicket?.PageOrientation == System.Printing.PageOrientation.ReversePortrait)))
                        ? 1 : 0;
            PrintOrientation!.SelectedIndex = ((isPortrait != 0) ? 0 : 1);
            
            // 找到匹配的边距配置并确定要选中的索引
            int selectedMarginIndex = -1;
            PrintMarginsCombBoxItem? selectedMarginItem = null;
            List<PrintMarginsCombBoxItem> marginList = PrintMarginsCombBoxItem.GetList();
            
            // 从列表末尾向前搜索，找到匹配的配置
            for (int marginIndex = marginList.Count - 1; marginIndex >= 0; marginIndex--)
            {
                PrintMarginsCombBoxItem item = marginList[marginIndex];
                // Sheet margins are stored in inches and list items in pixels, so each sheet
                // margin is converted at 96 pixels per inch before comparing. For example, a 0.75
                // inch top margin becomes 72 pixels. All six margins must match.
                if (PageSetupHelper.IsEqual(item.HeaderMargin, 
                        UnitConverter.InchesToPixels(_pageSetup.HeaderMargin, 96.0)) && 
                    PageSetupHelper.IsEqual(item.FooterMargin, 
                        UnitConverter.InchesToPixels(_pageSetup.FooterMargin, 96.0)) && 
                    PageSetupHelper.IsEqual(item.Margin.Top, 
                        UnitConverter.InchesToPixels(_pageSetup.TopMargin, 96.0)) && 
                    PageSetupHelper.IsEqual(item.Margin.Left, 
                        UnitConverter.InchesToPixels(_pageSetup.LeftMargin, 96.0)) && 
                    PageSetupHelper.IsEqual(item.Margin.Right, 
                        UnitConverter.InchesToPixels(_pageSetup.RightMargin, 96.0)) && 
                    PageSetupHelper.IsEqual(item.Margin.Bottom, 
                        UnitConverter.InchesToPixels(_pageSetup.BottomMargin, 96.0)))
                {
                    selectedMarginIndex = marginIndex;
                    selectedMarginItem = item;
                    break;
                }
            }
            
            // 先设置新数据源
            PrintMargin.ClearValue(ItemsControl.ItemsSourceProperty);
            // Clearing the source before assigning a fresh list makes the combo box rebuild its
            // items from the new list.
            PrintMargin.ItemsSource = marginList;
            
            // 如果没有找到匹配的配置，使用索引0并更新自定义项
            if (selectedMarginIndex == -1)
            {
                // When no preset matches, item 0 is passed by reference to UpdateCustomMarginsItem
                // together with the page setup, and the returned item is the one selected.
                selectedMarginIndex = 0;
                selectedMarginItem = PrintMargin.Items[selectedMarginIndex] as PrintMarginsCombBoxItem;
                PageSetupHelper.UpdateCustomMarginsItem(ref selectedMarginItem, _pageSetup);
            }
            
            // Both the index and the item are set, because the item may have been replaced by
            // UpdateCustomMarginsItem.
            PrintMargin.SelectedIndex = selectedMarginIndex;
            PrintMargin.SelectedItem = selectedMarginItem;
            
            // 手动调用更新函数，确保显示正确
            UpdateSelectedItemMargin(selectedMarginItem);
            
            // Scaling index mapping: 0 means no fitting. 1 means 1 page wide by 1 page tall. 2
            // means 1 wide with tall -4105. 3 means wide -4105 with 1 tall. Any other fit
            // combination, such as 2 wide by 3 tall, selects a fifth, custom entry.
            if (!_pageSetup.FitToPages)
            {
                PrintScaling.SelectedIndex = 0;
            }
            else if (_pageSetup.FitToPagesTall == 1 && _pageSetup.FitToPagesWide == 1 && _pageSetup.FitToPages)
            {
                PrintScaling.SelectedIndex = 1;
            }
            else if (_pageSetup.FitToPagesTall == -4105 && _pageSetup.FitToPagesWide == 1 && _pageSetup.FitToPages)
            {
                PrintScaling.SelectedIndex = 2;
            }
            else if (_pageSetup.FitToPagesTall == 1 && _pageSetup.FitToPagesWide == -4105 && _pageSetup.FitToPages)
            {
                PrintScaling.SelectedIndex = 3;
            }
            else
            {
                // The scaling source is expected to be a List of IconHeaderContentCombBoxItem,
                // because the cast throws otherwise. Any existing fifth entry is dropped first and
                // a fresh one is appended, so at most one custom entry exists.
                List<IconHeaderContentCombBoxItem> scalingItems = (List<IconHeaderContentCombBoxItem>)PrintScaling.ItemsSource;
                if (scalingItems.Count > 4)
                {
                    scalingItems.RemoveAt(4);
                }
                if (scalingItems.Count == 4)
                {
                    scalingItems.Add(new IconHeaderContentCombBoxItem
                    {
                        Icon   = "pack://application:,,,/ReportDesigner;component\\Images\\Print32.png",
                        Header = ResourceHelper.GetString("Print_Scaling_Custom_ITEM")
                    });
                }
                PrintScaling.SelectedIndex = 4;
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree that collapses the first Button with the given
        /// name and stops. It returns whether such a button was found.
        /// </summary>
        private bool HiddenButton(DependencyObject dObject, string buttonName)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(dObject);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dObject, i);
                    if (child is Button button && button.Name == buttonName)
                    {
                        button.Visibility = Visibility.Collapsed;
                        return true;
                    }
                    if (HiddenButton(child, buttonName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first search for the first ToolBar with a logical parent. It makes the Grid around
        /// that parent's content control unfocusable and removes it from Tab navigation, then
        /// stops. It returns false for a null start or when no toolbar is found.
        /// </summary>
        private bool HiddenToolBarFocus(DependencyObject? dObject)
        {
            if (dObject == null)
            {
                return false;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(dObject);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dObject, i);
                    if (child is ToolBar toolBar && toolBar.Parent != null)
                    {
                        if (((ContentControl)toolBar.Parent).Parent is Grid)
                        {
                            if (((ContentControl)toolBar.Parent).Parent is Grid grid)
                            {
                                grid.Focusable = false;
                                KeyboardNavigation.SetTabNavigation(grid, KeyboardNavigationMode.None);
                            }
                        ((Grid)((ContentControl)toolBar.Parent).Parent).Focusable = false;
                        }
                        return true;
                    }
                    if (HiddenToolBarFocus(child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Depth-first search that stores the first Border with the given name in border and
        /// returns true. When nothing matches, border is left unchanged and false is returned.
        /// </summary>
        private bool FindNamedBorder(DependencyObject dObject, string borderName, ref Border border)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(dObject);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dObject, i);
                    if (child is Border childBorder && childBorder.Name == borderName)
                    {
                        border = childBorder;
                        return true;
                    }
                    if (FindNamedBorder(child, borderName, ref border))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Collapses only the first Separator met in depth-first order, not every separator under
        /// the element.
        /// </summary>
        private bool HiddenFirstSeparator(DependencyObject dObject)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(dObject);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dObject, i);
                    if (child is Separator separator)
                    {
                        separator.Visibility = Visibility.Collapsed;
                        return true;
                    }
                    if (HiddenFirstSeparator(child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Depth-first search for the button named PageWidthButton, giving it keyboard focus once
        /// found.
        /// </summary>
        private bool FocusFitWidthButton(DependencyObject dObject)
        {
            string strA = "PageWidthButton";
            int childrenCount = VisualTreeHelper.GetChildrenCount(dObject);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dObject, i);
                    if (child is Button button && button.Name == strA)
                    {
                        button.Focus();
                        return true;
                    }
                    if (FocusFitWidthButton(child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Schedules one preview rebuild at ApplicationIdle priority. A request made while another
        /// is still pending is dropped. Because the rebuild reads the current settings when it
        /// runs, a burst of changes, such as paper size then orientation, produces a single
        /// document that reflects both.
        /// </summary>
        private void ReLoadPrintPreviewer()
        {
            if (_isInitilized || _dispatcherOperation != null && 
                _dispatcherOperation.Status == DispatcherOperationStatus.Pending)
            {
                return;
            }
            // The document is built from the active sheet's current page setup with preview
            // settings. Page ranges are therefore ignored, and the whole area is rendered.
            _dispatcherOperation = base.Dispatcher.BeginInvoke(new Action(delegate
            {
                // Any failure while building or laying out the preview is swallowed, leaving the
                // previous document on screen.
                try
                {
                    int sheetIndex;
                    PrintSettings printSettings = CreatePrintSettings(true, out sheetIndex);
                    PrintPreviewer.Document = MainSpread.PrintToDocument(sheetIndex, printSettings);
                    PrintPreviewer.FitToWidth();
                    FocusFitWidthButton(PrintPreviewer);
                }
                catch
                {
                }
            }), DispatcherPriority.ApplicationIdle, Array.Empty<object>());
        }

        /// <summary>
        /// Runs each time the page is shown. An active cell edit or sheet-tab rename is committed
        /// first, so the settings and preview reflect the finished edit. Failures from those
        /// commands are ignored.
        /// </summary>
        internal void InitializeOnShown()
        {
            if (MainSpread != null && MainWindow != null && 
                (MainWindow.MainSpread.IsEditing || 
                 BuiltInCommands.StopSheetTabEditing.CanExecute(false, MainWindow.MainSpread)) && 
                MainWindow.MainSpread != null && 
                MainWindow.MainSpread.Workbook.ActiveSheet != null)
            {
                try
                {
                    if (MainWindow.MainSpread.IsEditing)
                    {
                        BuiltInCommands.StopEditing.Execute(null, MainWindow.MainSpread);
                    }
                    if (BuiltInCommands.StopSheetTabEditing.CanExecute(false, MainWindow.MainSpread))
                    {
                        BuiltInCommands.StopSheetTabEditing.Execute(false, MainWindow.MainSpread);
                    }
                }
                catch
                {
                }
            }
            // Filling the controls must come before the rebuild request, otherwise the rebuild
            // would be skipped while the guard is set.
            InitializeControls();
            ReLoadPrintPreviewer();
            // Focus moves to the Print button at Background priority, after pending layout and
            // higher-priority work have run.
            base.Dispatcher.BeginInvoke(new Action(delegate
            {
                btnPrint!.Focus();
            }), DispatcherPriority.Background, new object[0]);
        }

        private void PrintArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pageSetup == null || _isInitilized)
            {
                return;
            }
            // Only the index is remembered. CreatePrintSettings maps it to a sheet index and print
            // area when the preview or print job is built.
            _printArea = PrintArea.SelectedIndex;
            ReLoadPrintPreviewer();
            SpreadUtility.SetDesignerDirty(MainSpread);
            e.Handled = true;
        }
        [Obfuscation(Exclude = true)]
        private void PagesFrom_ValueChanged(object sender, RoutedEventArgs e)
        {
            ProcessPageRangeChange();
        }

        [Obfuscation(Exclude = true)]
        private void PagesFrom_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving the box with empty text resets the spinner instead of keeping a blank entry.
            // The same rule holds for PagesTo below.
            if (e.OldFocus is TextBox textBox && string.IsNullOrEmpty(textBox.Text))
            {
                PagesFrom.ResetText(true);
            }
        }
        [Obfuscation(Exclude = true)]
        private void PagesTo_ValueChanged(object sender, RoutedEventArgs e)
        {
            ProcessPageRangeChange();
        }

        [Obfuscation(Exclude = true)]
        private void PagesTo_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus is TextBox textBox && string.IsNullOrEmpty(textBox.Text))
            {
                PagesTo.ResetText(true);
            }
        }
        /// <summary>
        /// Records the page range in the fields that InitMenuPrintSettings restores, converting
        /// each value with an int cast. A null value becomes -1. The preview is not rebuilt because
        /// preview settings ignore page ranges.
        /// </summary>
        private void ProcessPageRangeChange()
        {
            if (_isInitilized || _pageSetup == null)
            {
                return;
            }
            _startPage = ((PagesFrom.Value == null) ? -1 : ((int)PagesFrom.Value.Value));
            _endPage = ((PagesTo.Value == null) ? -1 : ((int)PagesTo.Value.Value));
            SpreadUtility.SetDesignerDirty(MainSpread);
        }

        private void PrintOrientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pageSetup == null || _isInitilized)
            {
                return;
            }
            // Index 0 writes Portrait and any other index writes Landscape. As a result, a sheet
            // set to Automatic is stored as a fixed orientation once the user changes it.
            _pageSetup.Orientation = (((ComboBox)sender).SelectedIndex == 0) ? PageOrientation.Portrait : PageOrientation.Landscape;
            ReLoadPrintPreviewer();
            SpreadUtility.SetDesignerDirty(MainSpread);
            e.Handled = true;
        }

        private void PrintPaperSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pageSetup == null || _isInitilized)
            {
                return;
            }
            // Throws if the selection is cleared, because SelectedItem is cast without a null
            // check.
            var paperSize = ((PaperSizeCombBoxItem)((ComboBox)sender).SelectedItem).PaperSize;
            _pageSetup.PaperSize = paperSize;
            ReLoadPrintPreviewer();
            SpreadUtility.SetDesignerDirty(MainSpread);
            e.Handled = true;
        }

        private void PrintScaling_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pageSetup == null || _isInitilized)
            {
                return;
            }
            ComboBox comboBox = (ComboBox)sender;
            // Index 4, the custom entry, matches no case, so choosing it leaves the page setup's
            // fit values unchanged.
            switch (comboBox.SelectedIndex)
            {
            case 0:
                _pageSetup.FitToPagesTall = 1;
                _pageSetup.FitToPagesWide = 1;
                _pageSetup.Zoom           = 100;
                _pageSetup.FitToPages     = false;
                break;

            case 1:
                _pageSetup.FitToPagesTall = 1;
                _pageSetup.FitToPagesWide = 1;
                _pageSetup.FitToPages     = true;
                _pageSetup.Zoom           = 100;
                break;

            case 2:
                _pageSetup.FitToPages     = true;
                _pageSetup.FitToPagesWide = 1;
                _pageSetup.FitToPagesTall = -4105;
                _pageSetup.Zoom           = 100;
                break;

            case 3:
                _pageSetup.FitToPages     = true;
                _pageSetup.FitToPagesWide = -4105;
                _pageSetup.FitToPagesTall = 1;
                _pageSetup.Zoom           = 100;
                break;
            }
            // Picking any of the four presets removes the custom fifth entry, if present, so it
            // appears only while the sheet actually has custom scaling.
            if (comboBox.SelectedIndex < 4)
            {
                List<IconHeaderContentCombBoxItem>? list = comboBox.ItemsSource as List<IconHeaderContentCombBoxItem>;
                if (list != null && list.Count == 5)
                {
                    list.RemoveAt(4);
                }
            }
            ReLoadPrintPreviewer();
            SpreadUtility.SetDesignerDirty(MainSpread);
            e.Handled = true;
        }

        /// <summary>
        /// Writes a one-line summary of the item's top, bottom, left, right, header and footer
        /// values into the selectedItemContent text block of the margin combo box template. Each
        /// part is its header text followed by its content, separated by spaces. Nothing happens
        /// when either the item or the text block is missing.
        /// </summary>
        private void UpdateSelectedItemMargin(PrintMarginsCombBoxItem? marginItem)
        {
            TextBlock? child = MyHelper.FindChild<TextBlock>(PrintMargin, "selectedItemContent");
            if (child == null || marginItem == null)
            {
                return;
            }
            child.Text = marginItem.TopHeader + marginItem.TopContent + " ";
            child.Text = child.Text + marginItem.BottomHeader + marginItem.BottomContent + " ";
            child.Text = child.Text + marginItem.LeftHeader + marginItem.LeftContent + " ";
            child.Text = child.Text + marginItem.RightHeader + marginItem.RightContent + " ";
            child.Text = child.Text + marginItem.HeaderHeader + marginItem.HeaderContent + " ";
            child.Text = child.Text + marginItem.FooterHeader + marginItem.FooterContent;
        }

        private void PrintMargin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_pageSetup == null || _isInitilized)
            {
                return;
            }
            PrintMarginsCombBoxItem? printMarginsCombBoxItem = PrintMargin!.SelectedItem as PrintMarginsCombBoxItem;
            UpdateSelectedItemMargin(printMarginsCombBoxItem);
            if (printMarginsCombBoxItem != null)
            {
                // Item margins are in pixels and are converted back to inches before being stored
                // in the page setup.
                _pageSetup.FooterMargin = UnitConverter.PixelsToInches(printMarginsCombBoxItem.FooterMargin);
                _pageSetup.HeaderMargin = UnitConverter.PixelsToInches(printMarginsCombBoxItem.HeaderMargin);
                _pageSetup.BottomMargin = UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Bottom);
                _pageSetup.TopMargin    = UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Top);
                _pageSetup.LeftMargin   = UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Left);
                _pageSetup.RightMargin  = UnitConverter.PixelsToInches(printMarginsCombBoxItem.Margin.Right);
            }
            // A preset (index below 4) chosen while a fifth custom entry exists removes that
            // entry. The source is cleared and reassigned because a plain List does not notify the
            // combo box. The chosen item is then selected again, since resetting the source loses
            // the selection.
            if (PrintMargin.SelectedIndex < 4 && PrintMargin.Items.Count == 5)
            {
                List<PrintMarginsCombBoxItem> list = (List<PrintMarginsCombBoxItem>)PrintMargin.ItemsSource;
                list.RemoveAt(4);
                PrintMargin.ClearValue(ItemsControl.ItemsSourceProperty);
                PrintMargin.ItemsSource = list;
                PrintMargin.SelectedItem = printMarginsCombBoxItem;
            }
            ReLoadPrintPreviewer();
            SpreadUtility.SetDesignerDirty(MainSpread);
            e.Handled = true;
        }

        private void PageSetup_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenPageSetupWindow(GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.Page);
        }

        /// <summary>
        /// Adjusts the viewer's template once it is loaded: the copy and print buttons are hidden,
        /// the first separator inside MainPanelBorder is collapsed, the toolbar's host grid is
        /// taken out of keyboard focus, and the find toolbar host is collapsed.
        /// </summary>
        private void PrintPreviewer_Loaded(object sender, RoutedEventArgs e)
        {
            HiddenButton(PrintPreviewer, "CopyButton");
            HiddenButton(PrintPreviewer, "PrintButton");
            Border border = null!;
            FindNamedBorder(PrintPreviewer, "MainPanelBorder", ref border);
            HiddenFirstSeparator(border);
            HiddenToolBarFocus(PrintPreviewer);
            ContentControl? control = PrintPreviewer.Template.FindName("PART_FindToolBarHost", PrintPreviewer) as ContentControl;
            control!.Visibility = Visibility.Collapsed;
            // Refreshes the margin summary here, because the summary text block may not have
            // existed when the margins were first loaded.
            UpdateSelectedItemMargin(PrintMargin.SelectedItem as PrintMarginsCombBoxItem);
        }
        private void ShowPrintDialogCommandBinding_Closed(object? sender, EventArgs e)
        {
            // The window is looked up before the early return, so the handler is always detached
            // from the dialog even when the spread has no window.
            Window? window = Window.GetWindow(MainSpread);
            ((Window)sender!).Closed -= ShowPrintDialogCommandBinding_Closed;
            if (window == null)
            {
                return;
            }
            object? dialogValue = ((GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog)sender!).Value;
            // The dialog counts as accepted when its value is true, or when it is any non-null
            // value that is not a bool. For example, false or null leaves the controls and preview
            // as they were.
            if (dialogValue is bool flag ? flag : dialogValue != null)
            {
                SpreadUtility.SetDesignerDirty(MainSpread);
                IPageSetup pageSetup = ((Worksheet)MainSpread.Workbook.ActiveSheet).PageSetup;
                // Stores the sheet's new margins, converted to pixels at 96 per inch, as the last
                // custom margins, before the margin list is rebuilt below.
                PrintMarginsCombBoxItem.UpdateLastCustomMargins(new Thickness(UnitConverter.InchesToPixels(pageSetup.LeftMargin, 96.0), 
                                                                              UnitConverter.InchesToPixels(pageSetup.TopMargin, 96.0), 
                                                                              UnitConverter.InchesToPixels(pageSetup.RightMargin, 96.0), 
                                                                              UnitConverter.InchesToPixels(pageSetup.BottomMargin, 96.0)), 
                                                    UnitConverter.InchesToPixels(pageSetup.HeaderMargin, 96.0), 
                                                    UnitConverter.InchesToPixels(pageSetup.FooterMargin, 96.0));
                // Handlers are detached rather than guarded with _isInitilized while the controls
                // are refilled, so the reloaded selections are not written back into the page
                // setup. The preview is then rebuilt once with the handlers attached again.
                AddRemoveEvent(false);
                InitMenuPrintDataSource();
                InitMenuPrintSettings();
                AddRemoveEvent();
                ReLoadPrintPreviewer();
            }
            // Returns activation to the spread's window after the dialog, whether or not it was
            // accepted.
            window.Activate();
        }
        private void OpenPageSetupWindow(GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab activeTab)
        {
            // The dialog is opened on the spread returned by SpreadUtility rather than on
            // MainSpread. When that call returns null, no dialog opens, but focus is still moved
            // back to the Print button.
            BelnoRex? mainSpread = SpreadUtility.GetMainSpread();
            if (mainSpread != null)
            {
                GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog dialog = GrapeCity.Wpf.SpreadSheet.Dialogs.BuiltInDialogs.PageSetup(mainSpread, activeTab, true);
                if (dialog != null)
                {
                    ((Window)(object)dialog).Closed += ShowPrintDialogCommandBinding_Closed;
                    dialog.Show(double.NaN, double.NaN);
                }
            }
           ((DispatcherObject)btnPrint!).Dispatcher.BeginInvoke(new Action(delegate
           {
                btnPrint.Focus();
           }), DispatcherPriority.Background, Array.Empty<object>());
        }
        /// <summary>
        /// Builds the settings used by both preview and print. Area index 2 prints the current
        /// selection, index 1 passes sheet index -1 instead of the active sheet's index, and every
        /// other index uses the active sheet. Preview always passes -1 for both page bounds.
        /// Printing passes the spinner values, or -1 where one is empty.
        /// </summary>
        private PrintSettings CreatePrintSettings(bool isPreview, out int sheetIndex)
        {
            sheetIndex = -1;
            Worksheet worksheet = (Worksheet)MainSpread.Workbook.ActiveSheet;
            PrintSettings printSettings = new PrintSettings();
            if (PrintArea.SelectedIndex == 2)
            {
                printSettings.PrintArea = worksheet.View.GetSelection(0);
            }
            sheetIndex = ((PrintArea.SelectedIndex != 1) ? MainSpread.Workbook.ActiveSheet.Index : -1);
            int fromPage;
            if (isPreview || PagesFrom.Value == null)
            {
                fromPage = -1;
            }
            else
            {
                fromPage = (int)PagesFrom.Value.Value;
            }
            printSettings.FromPage = fromPage;
            printSettings.ToPage = ((isPreview || PagesTo.Value == null) ? -1 : ((int)PagesTo.Value.Value));
            return printSettings;
        }

        /// <summary>
        /// Reuses CreatePrintSettings in print mode, so the entered page range takes effect here
        /// even though the preview ignores it.
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            int sheetIndex;
            PrintSettings printSettings = CreatePrintSettings(false, out sheetIndex);
            MainSpread.Print(sheetIndex, printSettings, true);
        }

        /// <summary>
        /// The Custom Margins button opens the dialog on its Margins tab. Custom scaling and more
        /// paper sizes open it on the Page tab.
        /// </summary>
        private void CustomMargins_Click(object sender, RoutedEventArgs e)
        {
            OpenPageSetupWindow(GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.Margins);
        }

        private void CustomScaling_Click(object sender, RoutedEventArgs e)
        {
            OpenPageSetupWindow(GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.Page);
        }

        private void MorePageSizes_Click(object sender, RoutedEventArgs e)
        {
            OpenPageSetupWindow(GrapeCity.Wpf.SpreadSheet.Dialogs.PageSetupTab.Page);
        }

        #endregion
    }
}
