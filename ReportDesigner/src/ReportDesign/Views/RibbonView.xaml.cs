/*
 * Keeps the ribbon, its quick access buttons and the File backstage in step with the main
 * spreadsheet's active sheet, selection, shapes, clipboard and editing state. On construction it
 * publishes itself as IRibbonService. Spreadsheet events reach it through UpdateRibbonBar,
 * UpdateRibbonItems, CorrectRibbonTabVisibility, OnShapeChanged and OnClipboardChanged. These
 * refresh the selected tab, or every tab, through one Update method per tab. The contextual table,
 * pivot design and chart design tabs are shown, hidden and selected automatically.
 * _currentTableName and _currentPivotTableName make that selection happen only when the cursor
 * enters a different object. Selecting the tab named "runtimeTabItem" switches the main window to
 * runtime display, and leaving it switches back.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommonResources = ReportDesign.Common.ResourceHelper;
using System.Windows.Documents;
using Color = GrapeCity.Spreadsheet.Color;
using Table = GrapeCity.Spreadsheet.Table;
using Fluent;
using ReportDesign.ViewModels;
using ReportDesign.Common;
using ReportDesign.Services;
using System.Windows.Media;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for RibbonView.xaml
    /// </summary>
    internal partial class RibbonView : UserControl, IRibbonService
    {
        #region Fields

        /// <summary>
        /// Reflects _lastIsRuntimeTab, which only OnRibbonSelecedTabChanged writes, as the
        /// selection enters or leaves the "runtimeTabItem" tab.
        /// </summary>
        internal bool LastIsRuntimeTab
        {
            get { return _lastIsRuntimeTab; }
        }

        private bool _isDesignTime = false;
        /// <summary>
        /// Setting this always forwards the value to HasBehindSpread, so design time also shows the
        /// Apply buttons.
        /// </summary>
        public bool IsDesignTime
        {
            get
            {
                return _isDesignTime;
            }
            set
            {
                if (_isDesignTime != value)
                {
                    _isDesignTime = value;
                }
                // This runs outside the change check on purpose. HasBehindSpread has its own
                // guard, so repeated sets do nothing there.
                this.HasBehindSpread = value;
            }
        }

        private bool _hasBehindSpread = false;
        /// <summary>
        /// Controls whether the Apply and Apply-and-Exit backstage buttons are shown.
        /// RibbonViewLoaded also reads it to decide whether Save is enabled.
        /// </summary>
        public bool HasBehindSpread
        {
            get
            {
                return _hasBehindSpread;
            }

            set
            {
                // Because the field starts false, setting false before any true leaves both
                // buttons at their markup visibility.
                if (_hasBehindSpread == value)
                    return;
                _hasBehindSpread = value;
                ApplyButton.Visibility = _hasBehindSpread ? Visibility.Visible : Visibility.Collapsed;
                ApplyandExitButton.Visibility = _hasBehindSpread ? Visibility.Visible : Visibility.Collapsed;
                
            }
        }

        /// <summary>
        /// Yields null whenever DataContext is not a RibbonViewModel.
        /// </summary>
        private ReportDesign.ViewModels.RibbonViewModel CurrentRibbonViewModel
        {
            get
            {
                return this.DataContext as ReportDesign.ViewModels.RibbonViewModel;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters. InitializeComponent creates the named elements that
        /// InitializeResource and the event subscriptions below use.
        /// </summary>
        public RibbonView()
        {
            InitializeComponent();

            this.InitializeResource();
            // Takes the theme style dictionary from MainWindow, so this control uses the same
            // styles as the window.
            this.rsDictionary.Source = MainWindow.GetThemeResourceStyles();
            Services.IServiceHost serviceHost = EditingContext.Instance.Services;
            // Registers this control in the shared service host, so other code can reach it as
            // IRibbonService, for example to call ActivateHomeRibbon.
            serviceHost.Publish<IRibbonService>(this);

            this.ribbon.SelectedTabChanged += this.OnRibbonSelecedTabChanged;
            this.mainMenuBackstage.IsOpenChanged += MainMenuBackstageIsOpenChanged;
            this.mainMenuTabControl.SelectionChanged += MainMenuTabControlSelectionChanged;
            this.Loaded += RibbonViewLoaded;
            this.PreviewMouseLeftButtonDown += RibbonView_PreviewMouseLeftButtonDown;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// While AllRibbonItemsDisabled is set, swallows left clicks that land on Run text, inside
        /// a RibbonGroupBox, or on the groups container or a ScrollViewer. Clicks elsewhere, such
        /// as tab headers, pass through. For example, with all items disabled, a click on a button
        /// in a group finds a RibbonGroupBox parent and is marked handled. When the flag is false
        /// the method returns at once.
        /// </summary>
        void RibbonView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.AllRibbonItemsDisabled ||
                (!(e.OriginalSource is Run) &&
                ((TreeHelper.FindVisualParrent<RibbonGroupBox>(e.OriginalSource as DependencyObject)) == null) &&
                !(e.OriginalSource is RibbonGroupsContainer) &&
                !(e.OriginalSource is ScrollViewer)))
                return;
            e.Handled = true;
        }

        /// <summary>
        /// Loads localized headers and tool tips from ResourceHelper for the quick access buttons,
        /// the ribbon tabs and the backstage items. It needs the elements created by
        /// InitializeComponent.
        /// </summary>
        private void InitializeResource()
        {
            //FluentRibbon define 
            newQuickAccessButton.Header = ResourceHelper.GetString("Ribbon_QuickAccess_New", false);
            // Tool tips are wrapped in EnhancedToolTip objects rather than assigned as plain
            // strings.
            newQuickAccessButton.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_QuickAccess_New_ToolTip_Title", false)};
            openQuickAccessMenuItem.Header = ResourceHelper.GetString("Ribbon_QuickAccess_Open", false);
            openQuickAccessButton.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_QuickAccess_Open_ToolTip", false)};
            saveQuickAccessButton.Header = ResourceHelper.GetString("Ribbon_QuickAccess_Save", false);
            saveQuickAccessButton.ToolTip = new GrapeCity.Wpf.SpreadSheet.EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_QuickAccess_Save_ToolTip", false) };
           

            
            homeTabItem.Header = ResourceHelper.GetString("Ribbon_Home", false);
            pageLayoutTabItem.Header = ResourceHelper.GetString("Ribbon_PageLayout", false);
            insertTabItem.Header = ResourceHelper.GetString("Ribbon_Insert_Title", false);
            dataTabItem.Header = ResourceHelper.GetString("Ribbon_Data", false);
            formulasTabItem.Header = ResourceHelper.GetString("Ribbon_Formulas", false);
            viewTabItem.Header = ResourceHelper.GetString("Ribbon_View", false);
            tableTabItem.Header = ResourceHelper.GetString("Ribbon_Table", false);
            chartDesignTabItem.Header = ResourceHelper.GetString("Ribbon_ChartDesign", false);
            designTabItem.Header = ResourceHelper.GetString("Design.Text", false);

            // The File backstage header is localized separately from its tab items below.
            mainMenuBackstage.Header = ResourceHelper.GetString("Ribbon_File_Main", false);
            
            //BackstageTabControl define 
            ApplyButton.Header = ResourceHelper.GetString("Ribbon_File_Apply", false);
            ApplyandExitButton.Header = ResourceHelper.GetString("Ribbon_File_ApplyExit", false);
            NewButton.Header = ResourceHelper.GetString("Ribbon_File_New", false);
            OpenButton.Header = ResourceHelper.GetString("Ribbon_File_Open", false);
            SaveButton.Header = ResourceHelper.GetString("Ribbon_File_Save", false);
            SaveAsButton.Header = ResourceHelper.GetString("Ribbon_File_SaveAs", false);
            recentItem.Header = ResourceHelper.GetString("Ribbon_File_Recent", false);
            printItem.Header = ResourceHelper.GetString("Ribbon_File_Print", false);
            ExitButton.Header = ResourceHelper.GetString("Ribbon_File_Exit", false);
        }


        /// <summary>
        /// Save, in both the backstage and quick access bar, is enabled only when neither
        /// IsDesignTime nor HasBehindSpread is set. This is evaluated once, at Loaded, so later
        /// changes to those flags do not re-evaluate it here.
        /// </summary>
        private void RibbonViewLoaded(object sender, RoutedEventArgs e)
        {
            SaveButton.IsEnabled = saveQuickAccessButton.IsEnabled = !IsDesignTime && !this.HasBehindSpread;
        }

        /// <summary>
        /// Resolves the hosting window on each access. It is null when this control is not inside a
        /// MainWindow, and many members below dereference it without checking.
        /// </summary>
        MainWindow MainWindow
        {
            get { return Window.GetWindow(this) as MainWindow; }
        }

        /// <summary>
        /// switch ribbon between SpreadsheetTabs and DesignModeTabs
        /// </summary>
        private void OnRibbonSelecedTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Lets dispatcher work queued at Loaded priority run before the newly selected tab is
            // read.
            DevComponents.WPF.Controls.DispatcherHelper.WaitForPriority(System.Windows.Threading.DispatcherPriority.Loaded);
            if (this.ribbon.SelectedTabItem == null)
            {
                return;
            }
            // Recorded so ActiveCellInTable and UpdateDesignTabRibbonBar can tell whether the user
            // was on a contextual tab when that tab disappears.
            this.LastRibbonTabActived = this.ribbon.SelectedTabItem;

            // The flag turns this into a transition check. ShowRuntime runs only on entering the
            // runtime tab and HideRuntime only on leaving it. For example, Home to runtime calls
            // ShowRuntime, runtime to Insert calls HideRuntime, and Insert to View calls neither.
            if (!_lastIsRuntimeTab)
            {
                if (this.ribbon.SelectedTabItem.Name == "runtimeTabItem")
                {
                    var mainWindow = this.MainWindow;
                    if (mainWindow != null)
                    {
                        mainWindow.ShowRuntime();
                    }
                    // The flag flips even when no MainWindow is found, so a missed ShowRuntime is
                    // not retried on the next tab change.
                    _lastIsRuntimeTab = true;
                }
            }
            else
            {
                if (this.ribbon.SelectedTabItem.Name != "runtimeTabItem")
                {
                    var mainWindow = this.MainWindow;
                    if (mainWindow != null)
                    {
                        this.MainWindow.HideRuntime();
                    }
                    _lastIsRuntimeTab = false;
                }
            }

            // The newly selected tab is enabled only when the spreadsheet is not editing a cell.
            // Otherwise UpdateRibbonItems disables every group.
            this.UpdateRibbonItems(!this.MainSpread.IsEditing, this.MainSpread);

            if (!MainWindow.MainSpread.IsKeyboardFocusWithin && !MainWindow.formulaBar.IsKeyboardFocusWithin)
                this.MainSpread.Focus();//It is important to keep MainSpread focused otherwise all keys of ribbon buttons will be disabled as workaround of blank space issue of when spreadsheet is put into Ribbon.
        }

        /// <summary>
        /// Explicit interface implementation, so callers reach it through the published
        /// IRibbonService rather than through this class.
        /// </summary>
        void IRibbonService.ActivateHomeRibbon()
        {
            SetRibbonActiveTab(homeTabItem);
        }

        #endregion

        /// <summary>
        /// Toggles every group on eight tabs (home, insert, page layout, formulas, data, view,
        /// table and design) plus the Print backstage item, and records the inverse in
        /// AllRibbonItemsDisabled. The chart design, pivot analyze and runtime tabs are not touched
        /// here.
        /// </summary>
        private void SetAllRibbonBarGroupState(bool enable)
        {
            SetRibbonBarGroupState(this.homeTabItem, enable);
            SetRibbonBarGroupState(this.insertTabItem, enable);
            SetRibbonBarGroupState(this.pageLayoutTabItem, enable);
            SetRibbonBarGroupState(this.formulasTabItem, enable);
            SetRibbonBarGroupState(this.dataTabItem, enable);
            SetRibbonBarGroupState(this.viewTabItem, enable);
            SetRibbonBarGroupState(this.tableTabItem, enable);
            SetRibbonBarGroupState(this.designTabItem, enable);
            this.printItem.IsEnabled = enable;
            // This flag drives click swallowing in RibbonView_PreviewMouseLeftButtonDown and the
            // no-sheet check in UpdateRibbonItems.
            AllRibbonItemsDisabled = !enable;
        }

        #region Item Updating

        /// <summary>
        /// Update the status of ribbon items accorrding to <see cref="MainSpread"/>
        /// </summary>
        internal void UpdateRibbonItems(bool enable, BelnoRex spread)
        {
            // Disables everything when enable is false, or when there is no active sheet while
            // items are still enabled. With no sheet and items already disabled, the call falls
            // through to the per-tab update, and each of those returns on a null sheet. This
            // method never re-enables groups; that happens through SetRibbonBarState (via
            // UpdateRibbonBar) or NewButton_Click.
            if ((spread.Workbook.ActiveSheet == null && !AllRibbonItemsDisabled) || !enable)
            {
                SetAllRibbonBarGroupState(false);
                return;
            }
            if (!enable)
            {
                return;
            }
            if (ribbon.SelectedTabItem == null)
            {
                return;
            }
            // Dispatches on the selected tab's element name. Names not listed here, such as chart
            // design or runtime, fall to the default case and refresh the Home tab.
            // "shapeFormatTabItem" is deliberately left without a refresh.
            switch (ribbon.SelectedTabItem.Name)
            {
                case "insertTabItem":
                    UpdateInsertTabRibbonBar(spread);
                    break;
                case "pageLayoutTabItem":
                    UpdatePagelayoutTabRibbonBar(spread);
                    break;
                case "formulasTabItem":
                    UpdateFormulasTabRibbonBar(spread);
                    break;
                case "dataTabItem":
                    UpdateDataTabRibbonBar(spread);
                    break;
                case "viewTabItem":
                    UpdateViewTabRibbonBar(spread);
                    break;
                case "tableTabItem":
                    UpdateTableTabRibbonBar(spread);
                    break;
                case "designTabItem":
                    UpdateDesignTabRibbonBar(spread);
                    break;
                case "pivotTableAnalyzeTabItem":
                    UpdatePivotTableAnalyzeRibbonBar(spread);
                    break;
                case "shapeFormatTabItem":
                    break;
                case "homeTabItem":
                default:
                    UpdateHomeTabRibbonBar(spread);
                    break;
            }
        }

        /// <summary>
        /// Returns whether the active cell is inside a table, and keeps the table tab in step. The
        /// first time the cursor enters a given table, the tab is shown with key tip "JT" and
        /// selected. When the cursor leaves all tables, the tab is hidden, and if it was the last
        /// active tab the ribbon falls back to Home. For example: A1 in Table1 shows and selects
        /// the tab; A2 in the same table does nothing; a cell outside any table hides it.
        /// </summary>
        private bool ActiveCellInTable(BelnoRex spread)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null)
                return false;
            var table = sheet.ActiveCell?.Table;
            var ret = table != null;
            if (ret)
            {
                if (tableTabItem.Visibility != System.Windows.Visibility.Visible)
                {
                    tableTabItem.Visibility = System.Windows.Visibility.Visible;
                    KeyTip.SetKeys(tableTabItem, "JT");
                }
                // Because the name matches, moving within the same table leaves the user on
                // whatever tab they switched to, instead of forcing the table tab again.
                if (_currentTableName == table.Name)
                    return ret;

                _currentTableName = table.Name;
                SetRibbonActiveTab(tableTabItem);
                
            }
            else
            {
                _currentTableName = null;
                if (tableTabItem.Visibility != System.Windows.Visibility.Collapsed)
                {
                    tableTabItem.Visibility = System.Windows.Visibility.Collapsed;
                    // The key tip is cleared together with hiding, so the "JT" shortcut is only
                    // assigned while the tab is visible.
                    KeyTip.SetKeys(tableTabItem, null);
                }
                if (LastRibbonTabActived == tableTabItem)
                    SetRibbonActiveTab(homeTabItem);
            }
            return ret;
        }

        /// <summary>
        /// Works in two modes. When drawing objects are selected, it hides the table and pivot
        /// design tabs and resets their remembered names, so they are selected again on next entry.
        /// If a chart is active, it also shows, selects and refreshes chart design. Otherwise it
        /// hides chart design and refreshes every tab, not only the selected one. ActiveCellInTable
        /// runs first so table tab visibility is settled before the other updates.
        /// </summary>
        internal void CorrectRibbonTabVisibility(BelnoRex spread)
        {
            if (IsContainsSelectedDrawingObjects)
            {
                if (tableTabItem.Visibility != System.Windows.Visibility.Collapsed)
                {
                    tableTabItem.Visibility = System.Windows.Visibility.Collapsed;
                    KeyTip.SetKeys(tableTabItem, null);
                    // The remembered table name is reset only when the tab was visible, which is
                    // the only state in which it can be non-null after ActiveCellInTable.
                    _currentTableName = null;
                }
                if (designTabItem.Visibility != System.Windows.Visibility.Collapsed)
                {
                    this.designTabItem.Visibility = System.Windows.Visibility.Collapsed;
                    _currentPivotTableName = null;
                }
                // With shapes selected but no active chart, chart design keeps its current
                // visibility and nothing else is refreshed.
                if (spread.Workbook.ActiveChart == null)
                    return;

                if (chartDesignTabItem.Visibility != System.Windows.Visibility.Visible)
                {
                    chartDesignTabItem.Visibility = System.Windows.Visibility.Visible;
                }
                SetRibbonActiveTab(chartDesignTabItem);
                this.UpdateChartDesignTabItem(spread);
            }
            else
            {
                if (chartDesignTabItem.Visibility != System.Windows.Visibility.Collapsed)
                {
                    chartDesignTabItem.Visibility = System.Windows.Visibility.Collapsed;
                }
                this.ActiveCellInTable(spread);
                this.UpdateInsertTabRibbonBar(spread);
                this.UpdatePagelayoutTabRibbonBar(spread);
                this.UpdateFormulasTabRibbonBar(spread);
                this.UpdateDataTabRibbonBar(spread);
                this.UpdateViewTabRibbonBar(spread);
                this.UpdateTableTabRibbonBar(spread);
                this.UpdateHomeTabRibbonBar(spread);
                this.UpdateDesignTabRibbonBar(spread);
                this.UpdatePivotTableAnalyzeRibbonBar(spread);
   
            }
        }

        /// <summary>
        /// Unlike calling UpdateRibbonItems alone, this path first sets the quick access buttons
        /// and all groups to enable, so it can also re-enable a ribbon that was disabled.
        /// </summary>
        internal void UpdateRibbonBar(bool enable, BelnoRex spread)
        {
            SetRibbonBarState(enable);
            this.UpdateRibbonItems(enable, spread);
        }

        /// <summary>
        /// Only the Home tab holds the paste button. On other tabs the paste state is refreshed
        /// later, when UpdateHomeTabRibbonBar runs.
        /// </summary>
        internal void OnClipboardChanged(BelnoRex spread)
        {
            if (ribbon.SelectedTabItem != homeTabItem)
                return;
            this.UpdatePasteButton(spread);
        }

        /// <summary>
        /// Always reports false, so in UpdateInsertTabRibbonBar the insert controls depend only on
        /// sheet size and selection count.
        /// </summary>
        private bool HasSelectedDrawingObjects()
        {
            return false;
        }

        internal void UpdateNamedStyles()
        {
            homeTabItem.UpdateNamedStyles();
        }

        /// <summary>
        /// Applies the enabled state to the Save, New and Open quick access buttons, then to all
        /// tab groups through SetAllRibbonBarGroupState.
        /// </summary>
        private void SetRibbonBarState(bool enabled)
        {
            saveQuickAccessButton.IsEnabled = newQuickAccessButton.IsEnabled = openQuickAccessButton.IsEnabled = enabled;
            SetAllRibbonBarGroupState(enabled);
        }

        /// <summary>
        /// Writes IsEnabled only where it differs and skips null entries. The group count is read
        /// once, before the loop.
        /// </summary>
        private void SetRibbonBarGroupState(RibbonTabItem ribbonTab, bool enabled)
        {
            int count = ribbonTab.Groups.Count;
            for (int i = 0; i < count; i++)
            {
                if (ribbonTab.Groups[i] != null && ribbonTab.Groups[i].IsEnabled != enabled)
                {
                    ribbonTab.Groups[i].IsEnabled = enabled;
                }
            }
        }

        /// <summary>
        /// Paste is enabled when the workbook set holds a pending in-workbook copy, or when the
        /// clipboard offers one numeric format id or either of the two named formats checked here.
        /// Otherwise it is disabled. Nothing happens without an active sheet.
        /// </summary>
        private void UpdatePasteButton(BelnoRex spread)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;
            // The cast requires the active sheet to be the concrete Worksheet type.
            if (((Worksheet)sheet).WorkbookSet.CopyingWorkbook != null ||
                GrapeCity.Spreadsheet.UI.Clipboard.IsAvailable(13) ||
                GrapeCity.Spreadsheet.UI.Clipboard.IsAvailable("Biff12") ||
                GrapeCity.Spreadsheet.UI.Clipboard.IsAvailable("Excel 2007 Internal Shape"))
            {
                homeTabItem.pasteButton.IsEnabled = true;
            }
            else
                homeTabItem.pasteButton.IsEnabled = false;          
        }

        /// <summary>
        /// Reads the raw style format at the cell's row and column, then passes it by ref to the
        /// workbook's Styles.Normalize so the caller gets the normalized form. Font, alignment and
        /// cell type on the Home tab all come from this value.
        /// </summary>
        private StyleFormat GetCellStyleFormat(IRange cell)
        {
            Worksheet sheet = (Worksheet)cell.Worksheet;
            Styles styles = sheet.Workbook.Styles;
            StyleFormat styleFormat = sheet.GetStyleFormat(cell.Row, cell.Column, false);
            styles.Normalize(ref styleFormat);
            return styleFormat;
        }

        /// <summary>
        /// Refreshes Home from the active cell. Groups are enabled only when the sheet has rows and
        /// columns. Then it refreshes paste and command states, font name and size, bold, italic
        /// and underline, alignment, merge, wrap, cell type and style name, and finally the sort
        /// and filter buttons on both Home and Data.
        /// </summary>
        private void UpdateHomeTabRibbonBar(BelnoRex spread)
        {

            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;
            // A sheet with zero rows or zero columns disables every Home group, and the rest of
            // the refresh is skipped.
            var hasSheet = sheet.RowCount > 0 && sheet.ColumnCount > 0;
            homeTabItem.Clipboard.IsEnabled = hasSheet;
            homeTabItem.grpFont.IsEnabled = hasSheet;
            homeTabItem.grpAlignment.IsEnabled = hasSheet;
            homeTabItem.grpNumber.IsEnabled = hasSheet;
            homeTabItem.grpCellType.IsEnabled = hasSheet;
            homeTabItem.grpStyles.IsEnabled = hasSheet;
            homeTabItem.tabEditing.IsEnabled = hasSheet;

            if (!hasSheet)
                return;

            this.UpdatePasteButton(spread);

            // Command states are re-queried except while the IME editor, a dynamic array expansion
            // or the frame cell editor is in progress.
            if (spread.ProcessingAction != ProcessingAction.EditingIMECellEditor &&
                spread.ProcessingAction != ProcessingAction.ExpandingDynamicArray &&
                spread.ProcessingAction != ProcessingAction.EditingframeCellEditor
                )
            {
                ((IInvokableCanExecuteChanged)this.homeTabItem.copyButton.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.cutButton.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.btnEditingClearContents.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.btnPasteAll.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.btnPasteValues.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.btnPasteValuesAndNumberFormatting.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.btnPasteFormating.Command).InvalidateState();
                ((IInvokableCanExecuteChanged)this.homeTabItem.btnPasteFormulas.Command).InvalidateState();
            }


            //Font
            IRange cell = sheet.ActiveCell;
            // Only the active cell's style is shown, not a merged view of the whole selection.
            StyleFormat styleFormat = this.GetCellStyleFormat(cell);
            GrapeCity.Spreadsheet.Font font = styleFormat.Font;
            double fontSize = font.Size;
            homeTabItem.GetDefaultFont(spread.Workbook);
            FontSizeCombobox cmbFontSize = homeTabItem.cmbFontSize;
            // Programmatic writes to the combo boxes are bracketed by InSilentMode true and then
            // false. New writes to these combos should stay inside that bracket.
            cmbFontSize.InSilentMode = true;
            cmbFontSize.SelectedValue = fontSize;
            cmbFontSize.Text = fontSize.ToString();
            cmbFontSize.InSilentMode = false;

            FontNameCombobox cmbFontName = homeTabItem.cmbFontName;
            cmbFontName.InSilentMode = true;
            string fontName = styleFormat.Font.Name;
            cmbFontName.Text = fontName;
            cmbFontName.InSilentMode = false;

            homeTabItem.buttonBold.IsChecked = styleFormat.Font.Bold;
            homeTabItem.buttonItalic.IsChecked = styleFormat.Font.Italic;

            this.homeTabItem.InitComboBoxNumberFormat();
            this.homeTabItem.InitAccountingNFSplitButton();

            // Only single and single-accounting underline count as checked. Any other underline
            // style, such as double, shows the button unchecked.
            if (styleFormat.Font.Underline != UnderlineStyle.Single && styleFormat.Font.Underline != UnderlineStyle.SingleAccounting)
                homeTabItem.buttonUnderline.IsChecked = false;
            else
                homeTabItem.buttonUnderline.IsChecked = true;

            //Alignment
            Alignment align = styleFormat.Alignment;
            // A top, center or bottom value checks only the matching button. Any other vertical
            // value sets all three to null, the indeterminate state.
            switch (align.VAlignment)
            {
                case GrapeCity.Spreadsheet.VerticalAlignment.Top:
                    homeTabItem.buttonTop.IsChecked = true;
                    break;
                case GrapeCity.Spreadsheet.VerticalAlignment.Center:
                    homeTabItem.buttonMiddle.IsChecked = true;
                    break;
                case GrapeCity.Spreadsheet.VerticalAlignment.Bottom:
                    homeTabItem.buttonBottom.IsChecked = true;
                    break;
                default:
                    homeTabItem.buttonTop.IsChecked = null;
                    homeTabItem.buttonMiddle.IsChecked = null;
                    homeTabItem.buttonBottom.IsChecked = null;
                    break;
            }

            align = styleFormat.Alignment;
            // Same pattern for horizontal alignment. Values other than left, center or right, such
            // as general, put all three buttons into the null state.
            switch (align.HAlignment)
            {
                case GrapeCity.Spreadsheet.HorizontalAlignment.Left:
                    homeTabItem.buttonLeft.IsChecked = true;
                    break;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Center:
                    homeTabItem.buttonCenter.IsChecked = true;
                    break;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Right:
                    homeTabItem.buttonRight.IsChecked = true;

                    break;
                default:
                    homeTabItem.buttonLeft.IsChecked = null;
                    homeTabItem.buttonCenter.IsChecked = null;
                    homeTabItem.buttonRight.IsChecked = null;
                    break;
            }

            // Merge is disabled whenever IsSelectionsUnmergable finds a table or array formula in
            // the selection.
            homeTabItem.buttonMergeCenter.IsEnabled = !this.IsSelectionsUnmergable(ref spread);

            // Reset here and then set for real from ShouldEnableButton further down.
            homeTabItem.btnEditingSortFilter.IsEnabled = false;

            homeTabItem.buttonWrapText.IsChecked = styleFormat.Alignment.WrapText;
            IRange activeSelection = spread.Workbook.ActiveSheet.Selection;
            if (activeSelection != null)
            {
                homeTabItem.buttonMergeCenter.IsChecked = activeSelection.MergeCells;
            }

            // Cell type
            ICellType cellType = styleFormat.NumberFormat.CellType;
            // The first matching type wins, so the order of these checks decides the result if one
            // cell type derives from another. The final branch clears all ten toggles, including
            // General and RadioGroup, which no branch above sets to checked.
            if (cellType is ButtonCellType)
                homeTabItem.CellType_Button.IsChecked = true;
            else if (cellType is CheckBoxCellType)
                homeTabItem.CellType_CheckBox.IsChecked = true;
            else if (cellType is TextCellType)
                homeTabItem.CellType_TextBox.IsChecked = true;
            else if (cellType is DateTimeCellType)
                homeTabItem.CellType_DateTime.IsChecked = true;
            else if (cellType is ComboBoxCellType)
                homeTabItem.CellType_ComboBox.IsChecked = true;
            else if (cellType is MaskCellType)
                homeTabItem.CellType_Mask.IsChecked = true;
            else if (cellType is NumberCellType)
                homeTabItem.CellType_Number.IsChecked = true;
            else if (cellType is ImageCellType)
                homeTabItem.CellType_Image.IsChecked = true;
            else
            {
                homeTabItem.CellType_Button.IsChecked = null;
                homeTabItem.CellType_CheckBox.IsChecked = null;
                homeTabItem.CellType_ComboBox.IsChecked = null;
                homeTabItem.CellType_DateTime.IsChecked = null;
                homeTabItem.CellType_General.IsChecked = null;
                homeTabItem.CellType_Image.IsChecked = null;
                homeTabItem.CellType_Mask.IsChecked = null;
                homeTabItem.CellType_Number.IsChecked = null;
                homeTabItem.CellType_RadioGroup.IsChecked = null;
                homeTabItem.CellType_TextBox.IsChecked = null;
            }


            // Cell Styles
            this.homeTabItem.btnNamedStyle.Tag = cell.Style?.Name;

            bool hasFilter;
            bool allowedToEnableFilter;
            // One call gives three answers: whether sort/filter should be enabled, whether a
            // filter is present (which sets the toggle's check), and whether filtering may be
            // switched on.
            bool shouldEnableButton = this.ShouldEnableButton(spread, out hasFilter, out allowedToEnableFilter);
            homeTabItem.btnEditingSortFilter.IsEnabled = shouldEnableButton;
            homeTabItem.btnEditingApplyFilter.IsChecked = hasFilter;

            // Sorting is enabled only when ShouldEnableButton allows it and the sheet's protection
            // mode equals SheetWithoutUserInterface. The same flag drives the Data tab and Home
            // tab sort buttons.
            var sortEnabled = shouldEnableButton && sheet.ProtectionMode == ProtectionMode.SheetWithoutUserInterface;
            dataTabItem.btnSort.IsEnabled = sortEnabled;
            dataTabItem.btnSortASC.IsEnabled = sortEnabled;
            dataTabItem.btnSortDES.IsEnabled = sortEnabled;

            homeTabItem.btnEditingSortASC.IsEnabled = sortEnabled;
            homeTabItem.btnEditingSortDES.IsEnabled = sortEnabled;
            homeTabItem.btnEditingSortCustom.IsEnabled = sortEnabled;

            // The filter toggle's enabled state comes from canEnableFilter alone, independent of
            // shouldEnableButton.
            homeTabItem.btnEditingApplyFilter.IsEnabled = allowedToEnableFilter;

        }

        /// <summary>
        /// Looks only at the first selection area. If it lies within, or equals, a single table,
        /// the result is true and hasFilter reflects that table's header autofilter; filtering is
        /// blocked when a slicer cache is bound to the table. With no table, pivot ranges require
        /// an active pivot cell and pivot change permission, and all other ranges give true.
        /// Multiple tables, or partial overlap, fall back to checking for existing sort fields at
        /// the active cell. For example, table A1:C10 with selection B2:B5 gives true; with B2:E5,
        /// corner E5 lies outside, so the fallback decides.
        /// </summary>
        private bool ShouldEnableButton(BelnoRex spread, out bool hasFilter, out bool canEnableFilter)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            hasFilter = false;
            // These defaults are what callers receive on every early return: no filter present,
            // and filtering allowed.
            canEnableFilter = true;
            if (sheet == null)
                return false;

            hasFilter = false;
            Worksheet ws = (Worksheet)sheet;
            if (ws.RowCount == 0 || ws.ColumnCount == 0)
                return false;
            Reference range = ws.View.GetSelection(0);

            Table[] tables = ws.Tables.Query(range.Row, range.Column, range.Row2, range.Column2, true);
            if (tables.Length == 1)
            {
                var slicerCaches = sheet.Workbook.SlicerCaches;
                if (slicerCaches != null && slicerCaches.Count > 0)
                {
                    for (int i = 0, count = slicerCaches.Count; i < count; i++)
                    {
                        if (slicerCaches[i].ListObject == tables[0])
                        {
                            canEnableFilter = false;
                            break;
                        }
                    }
                }

                bool partlyInTable = false;
                Reference tRange = tables[0].Range.IntersectWith(ref range);
                if (!tRange.IsEmpty())
                {
                    tRange = tables[0].Range;
                    // Partial means the selection differs from the table range and at least one
                    // selection corner falls outside it.
                    partlyInTable = !tRange.Equals(range) &&
                        (!tRange.Contains(range.Row, range.Column) || !tRange.Contains(range.Row2, range.Column2));
                }
                if (!partlyInTable)
                {
                    hasFilter = tables[0].ShowHeaders && ((ITable)tables[0]).ShowAutoFilter;
                    return true;
                }
            }
            else if (tables.Length == 0)
            {
                hasFilter = ws.AutoFilter != null;
                if (PivotTableHelper.IsPivotTableAvailable(sheet, range.Row, range.Column, range.Row2, range.Column2))
                {
                    if (sheet.ActiveCell == null || sheet.ActiveCell.PivotCell == null)
                        return false;

                    canEnableFilter = false;
                    // On a pivot cell, filtering through this button is never offered, and sorting
                    // depends on whether pivot table changes are allowed on the sheet.
                    return BelnoRex.IsAllowedTo(ws, WorksheetLocks.AllowPivotTablesChange);
                }
                else
                    return true;
            }

            // Fallback for multiple tables or partial overlap. Enabled only when the table at the
            // active cell, or the sheet autofilter when there is no table, already has sort
            // fields.
            int row, column;
            ws.View.GetActiveCell(out row, out column);

            Table[] tableCell = ws.Tables.Query(row, column, row, column, true);
            if (tableCell.Length != 0 && tableCell[0].AutoFilter != null)
            {
                Sort sort = tableCell[0].AutoFilter.Sort;
                if (sort != null && ((ISort)sort).SortFields.Count > 0)
                    return true;
            }

            if (tableCell.Length == 0 && sheet.AutoFilter != null)
            {
                Sort autoFilterSort = ws.AutoFilter.Sort;
                if (autoFilterSort != null)
                    return ((ISort)autoFilterSort).SortFields.Count > 0;
            }

            return false;
        }

        /// <summary>
        /// Escape pressed inside the backstage, or inside a UserControl hosted directly by a
        /// BackstageTabItem such as the Recent or Print pages, gets the base handling and then
        /// returns focus to the spreadsheet. Every other key, and Escape pressed elsewhere, returns
        /// without calling the base method.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }

            if (TreeHelper.FindVisualParrent<BackstageTabControl>(e.OriginalSource as DependencyObject) == null)
            {
                var u = TreeHelper.FindVisualParrent<UserControl>(e.OriginalSource as DependencyObject);
                if (u == null || !(u.Parent is BackstageTabItem))
                {
                    return;
                }
            }
            base.OnPreviewKeyDown(e);
            this.MainSpread.Focus();
        }

        /// <summary>
        /// True when any table overlaps the range, even partly.
        /// </summary>
        private bool IsSelectionHasAnyTable(Reference range, ITables wsTables)
        {
            ITable[] tables = ((Tables)wsTables).Query(range.Row, range.Column, range.Row2, range.Column2, true);
            return tables.Length != 0;
        }

        /// <summary>
        /// Merge is refused when the active cell is in a table, when any selection area contains an
        /// array formula, or when any area overlaps a table. It is allowed when no selection areas
        /// come back. It requires a non-null active sheet and active cell. The ref parameter is
        /// never reassigned.
        /// </summary>
        private bool IsSelectionsUnmergable(ref BelnoRex spread)
        {
            if (spread.Workbook.ActiveSheet.ActiveCell.Table != null)
                return true;

            Reference[] reference = ((WorksheetView)spread.Workbook.ActiveSheet.View).GetSelections(false);
            // not support merge on empty sheet & table cell
            bool Unmergable = false;
            if (reference != null && reference.Length > 0)
            {
                Tables wsTables = (Tables)spread.Workbook.ActiveSheet.Tables;
                for (int i = 0, count = reference.Length; i < count; i++)
                {
                    if (((Worksheet)spread.Workbook.ActiveSheet).ContainsArrayFormula(reference[i]))
                    {
                        return true;
                    }

                    if (wsTables.Query(reference[i].Row, reference[i].Column, reference[i].Row2, reference[i].Column2, true).Length != 0)
                    {
                        Unmergable = true;
                        break;
                    }
                }
            }
            return Unmergable;
        }

        /// <summary>
        /// Switch Row/Column is disabled for pie, pie-of-pie, bar-of-pie and donut charts. Add
        /// Chart Element and the style gallery need at least one visible series, so a chart with no
        /// series disables them.
        /// </summary>
        private void UpdateChartDesignTabItem(BelnoRex spread)
        {
            if (spread.Workbook.ActiveSheet == null)
                return;
            var chart = spread.Workbook.ActiveChart;
            if (chart == null)
                return;
            switch (chart.ChartType)
            {
                case ChartType.Pie:
                case ChartType.Pie_Exploded:
                case ChartType.Pie_3D:
                case ChartType.Pie_3D_Exploded:
                case ChartType.Bar_of_Pie:
                case ChartType.Pie_of_Pie:
                case ChartType.Donut:
                    chartDesignTabItem.btnSwitchRowColumn.IsEnabled = false;
                    break;
                default:
                    chartDesignTabItem.btnSwitchRowColumn.IsEnabled = true;
                    break;
            }
            var series = chart.Series;
            bool hasVisibleSeries = false;
            for (int i = 0; i < series.Count; i++)
            {
                if (series[i].Visible)
                {
                    hasVisibleSeries = true;
                    break;
                }
            }
            chartDesignTabItem.btnAddChartElement.IsEnabled = hasVisibleSeries;
            chartDesignTabItem.UpdateChartStyleGallery(hasVisibleSeries);
        }

        /// <summary>
        /// The Tables group is off while drawing objects are selected or the sheet is empty. The
        /// remaining insert controls also need a single selection area. For example, two ranges
        /// picked with Ctrl give SelectionCount 2, which disables them.
        /// </summary>
        private void UpdateInsertTabRibbonBar(BelnoRex spread)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;
            var hasSheet = sheet.RowCount > 0 && sheet.ColumnCount > 0;
            insertTabItem.rgbTables.IsEnabled = !IsContainsSelectedDrawingObjects & hasSheet;
            if (!hasSheet)
                return;

            IRange range = sheet.Selection;
            bool enables = !this.HasSelectedDrawingObjects();
            if (enables)
            {
                enables = spread.Workbook.ActiveSheet.ColumnCount != 0 && spread.Workbook.ActiveSheet.RowCount != 0 && !((spread.Workbook.ActiveSheet as Worksheet).View.SelectionCount > 1);
            }
            insertTabItem.SetControlEnable(enables);
        }

        /// <summary>
        /// Reads the calculation engine shared by the workbook set. Auto and Manual each check only
        /// on an exact match, so any other mode leaves both unchecked. Dynamic Array follows its
        /// flag bit in CalcFeatures.
        /// </summary>
        private void UpdateFormulasTabRibbonBar(BelnoRex spread)
        {
            formulasTabItem.btnbtnCalculationAuto.IsChecked = spread.Workbook.WorkbookSet.CalculationEngine.Calculation == Calculation.Auto;
            formulasTabItem.btnCalculationManual.IsChecked = spread.Workbook.WorkbookSet.CalculationEngine.Calculation == Calculation.Manual;
            formulasTabItem.btnDynamicArray.IsChecked = (spread.Workbook.WorkbookSet.CalculationEngine.CalcFeatures & CalcFeatures.DynamicArray) != 0;
        }

        /// <summary>
        /// The page layout tab reads everything it needs from the spreadsheet itself.
        /// </summary>
        private void UpdatePagelayoutTabRibbonBar(BelnoRex spread)
        {
            pageLayoutTabItem.UpdateRibbonItems(spread);
        }

        /// <summary>
        /// Split and Freeze need rows and columns. The check boxes mirror workbook and sheet view
        /// flags, and the formula bar check mirrors MainWindow's formula bar visibility.
        /// </summary>
        private void UpdateViewTabRibbonBar(BelnoRex spread)
        {
            // A null active sheet casts to null, so the check below still catches it.
            Worksheet sheet = (Worksheet)spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;
            viewTabItem.btnSplit.IsEnabled = viewTabItem.btnFreeze.IsEnabled = sheet.RowCount > 0 && sheet.ColumnCount > 0;
            viewTabItem.chkSheetTabs.IsChecked = spread.Workbook.ShowSheetTabs;
            viewTabItem.chkHorScrollbars.IsChecked = spread.Workbook.ShowHorizontalScroll;
            viewTabItem.chkVerScrollbars.IsChecked = spread.Workbook.ShowVerticalScroll;
            viewTabItem.chkGridLines.IsChecked = sheet.View.DisplayGridlines;
            // A fixed indexed color is used while the sheet keeps its default gridline color. A
            // custom gridline color index replaces it. Both are shifted by
            // ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE before lookup.
            Color color = Color.FromIndexedColor((22 - ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE), 0);
            if (!sheet.View.DefaultGridlineColor)
            {
                color = Color.FromIndexedColor((sheet.View.GridlineColorIndex - ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE), 0);
            }
            // The resolved color is passed as a nullable media color. It is null when the shared
            // objects return a different type.
            ColorHelper.SetButtonColor(viewTabItem.btnGridlinesColor,
                viewTabItem.btnGridlinesColor.Tag.ToString(),
                spread.SharedObjects.GetColor(ref color) as System.Windows.Media.Color?);
            viewTabItem.chkHeadings.IsChecked = sheet.View.DisplayHeadings;
            viewTabItem.chkFormulaBar.IsChecked = this.MainWindow.formulaBar.Visibility == Visibility.Visible;
            viewTabItem.btnSplit.IsChecked = sheet.View.Split;
            viewTabItem.btnFocusCell.IsChecked = viewTabItem.btnFocusCell_Child.IsChecked = spread.FocusCellMode != FocusCellMode.DisplayNone;

            // Called last so listeners see the view tab after all its values are set.
            viewTabItem.NotifyChange();
        }

        /// <summary>
        /// tableName is overwritten only when the active cell is in a table. Outside a table the
        /// stored name stays, so enabling depends on whether any table name has been stored on the
        /// tab.
        /// </summary>
        private void UpdateTableTabRibbonBar(BelnoRex spread)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;
            var table = sheet.ActiveCell?.Table;
            if (table != null)
                tableTabItem.tableName = table.Name;
            tableTabItem.SetControlEnable(tableTabItem.tableName != null);
            tableTabItem.TableNameToControl();
        }

        private void UpdatePivotTableAnalyzeRibbonBar(BelnoRex spread)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null || sheet.ActiveCell?.PivotTable == null)
                return;
            var enabled = BelnoRex.IsAllowedTo((Worksheet)sheet, WorksheetLocks.AllowPivotTablesChange);
        }

        /// <summary>
        /// Entering a different pivot table shows the design tab only if pivot changes are allowed,
        /// and selects it, or Home when it is hidden. While the tab is visible, its items are
        /// refreshed and its groups are enabled only under SheetWithoutUserInterface protection.
        /// Leaving pivots hides the tab and falls back to Home if it was the last active tab.
        /// </summary>
        private void UpdateDesignTabRibbonBar(BelnoRex spread)
        {
            IWorksheet sheet = spread.Workbook.ActiveSheet;
            if (sheet == null)
                return;
            IPivotTable pivotTable = sheet.ActiveCell?.PivotTable;
            if (pivotTable != null)
            {
                string name = pivotTable.Name;
                // Comparing names keeps the automatic tab switch to the first cell of each pivot
                // table, so the user's own tab choice survives moves within it.
                if (_currentPivotTableName != name)
                {
                    _currentPivotTableName = name;
                    var v = BelnoRex.IsAllowedTo((Worksheet)sheet, WorksheetLocks.AllowPivotTablesChange) ?
                        Visibility.Visible : Visibility.Collapsed;
                    if (designTabItem.Visibility != v)
                    {
                        designTabItem.Visibility = v;
                    }
                    // Passing null makes SetRibbonActiveTab select Home.
                    this.SetRibbonActiveTab((designTabItem.Visibility == Visibility.Visible) ? designTabItem : null);
                }

                if (designTabItem.Visibility != System.Windows.Visibility.Visible)
                    return;

                designTabItem.UpdateItemState();
                SetRibbonBarGroupState(designTabItem, sheet.ProtectionMode == ProtectionMode.SheetWithoutUserInterface);
            }
            else
            {
                _currentPivotTableName = null;
                if (designTabItem.Visibility != System.Windows.Visibility.Collapsed)
                {
                    this.designTabItem.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (LastRibbonTabActived != designTabItem)
                    return;

                this.SetRibbonActiveTab(homeTabItem);
            }
        }

        /// <summary>
        /// Dereferences MainWindow without a check, so it needs this control to be inside a
        /// MainWindow.
        /// </summary>
        internal BelnoRex MainSpread
        {
            get { return MainWindow.MainSpread; }
        }

        /// <summary>
        /// Builds a shape range from the drawing objects the active sheet is currently processing.
        /// It is null when there is no active sheet or no such objects.
        /// </summary>
        private IShapeRange SelectedShapeRange
        {
            get
            {
                BelnoRex _MainSpread = this.MainSpread;
                IShapeRange range = null;
                if (_MainSpread.Workbook.ActiveSheet != null)
                {
                    IWorksheet sheet = _MainSpread.Workbook.ActiveSheet;

                    DrawingObject[] drawingObjects = ((WorksheetDrawing)sheet.Shapes).GetProcessingDrawingObjects();
                    if (drawingObjects != null && drawingObjects.Length != 0)
                    {
                        // Array covariance lets the DrawingObject array be passed where
                        // Shapes.Range expects object[].
                        object[] shapes = drawingObjects;
                        range = sheet.Shapes.Range(shapes);
                    }
                }
                return range;
            }
        }

        /// <summary>
        /// False without an active sheet. Otherwise it asks the sheet's drawing layer whether any
        /// drawing object is selected.
        /// </summary>
        private bool IsContainsSelectedDrawingObjects
        {
            get
            {
                if (this.MainSpread.Workbook.ActiveSheet == null)
                    return false;
                return ((WorksheetDrawing)this.MainSpread.Workbook.ActiveSheet.Shapes).ContainsSelectedDrawingObjects;
            }
        }

        /// <summary>
        /// Handles shape changes on the active sheet only; events from other sheets are ignored.
        /// Any change type other than the enum's default marks the window dirty. The ribbon is then
        /// refreshed through MainWindow, enabled only when no cell is being edited.
        /// </summary>
        internal void OnShapeChanged(object sender, ShapeEventArgs e)
        {
            BelnoRex _MainSpread = this.MainSpread;
            IWorksheet sheet = _MainSpread.Workbook.ActiveSheet;
            if (sender != sheet)
                return;
            this.MainWindow.IsDirtied |= e.Type != default(ShapeChangeType);
            IShapeRange shapes = this.SelectedShapeRange;
            ShapeChangeType type = e.Type;
            bool hide = false;
            if (shapes != null)
            {
                for (int i = 0, count = shapes.Count; i < count; i++)
                {
                    if (shapes[i] != null && shapes[i].Selected)
                    {
                        hide = true;
                        break;
                    }
                }
            }

            int length = (int)_MainSpread.Workbook.ActiveSheet.Selection.Count;
            if (!hide && length > 0)
            {
                var tag = sheet.Selection[length - 1];
            }
            if (e.Type == ShapeChangeType.Add || e.Type == ShapeChangeType.Rotate || e.Type == ShapeChangeType.Move)
            {
                this.MainWindow.IsDirtied = true;
            }
            // Goes through MainWindow.UpdateRibbonItems rather than this class's own method, so
            // the refresh runs through the window's code.
            this.MainWindow.UpdateRibbonItems(!this.MainWindow.MainSpread.IsEditing);
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Sets both the index and the item so they agree, and records the tab in
        /// LastRibbonTabActived. A null tab means Home.
        /// </summary>
        private void SetRibbonActiveTab(RibbonTabItem tab)
        {
            if (tab == null)
            {
                ribbon.SelectedTabIndex = ribbon.Tabs.IndexOf(homeTabItem);
                ribbon.SelectedTabItem = homeTabItem;
                this.LastRibbonTabActived = homeTabItem;
            }
            else
            {
                ribbon.SelectedTabIndex = ribbon.Tabs.IndexOf(tab);
                ribbon.SelectedTabItem = tab;
                this.LastRibbonTabActived = tab;
            }
        }

        /// <summary>
        /// Moves every group from source to destination, preserving order by always taking index 0.
        /// Each group is removed before it is added, since a WPF element can have only one parent.
        /// </summary>
        private void TransferRibbonTabItem(RibbonTabItem source, RibbonTabItem destination)
        {
            while (source.Groups.Count > 0)
            {
                RibbonGroupBox ribbonGroupBox = source.Groups[0];
                source.Groups.RemoveAt(0);
                destination.Groups.Add(ribbonGroupBox);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each open or close resets the backstage to Recent. On open, the selection handler is
        /// called directly, because setting IsSelected on an already selected item raises no
        /// SelectionChanged.
        /// </summary>
        private void MainMenuBackstageIsOpenChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.recentItem.IsSelected = true;
            if (!mainMenuBackstage.IsOpen)
                return;

            MainMenuTabControlSelectionChanged(null, null);
        }

        /// <summary>
        /// The Recent and Print pages are created on first display and reused afterwards.
        /// InitializeOnShown runs on every display. Other backstage items are left alone.
        /// </summary>
        private void MainMenuTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (recentItem.IsSelected)
            {
                if (recentItem.Content == null)
                {
                    recentItem.Content = new RecentBackstageTabItem();
                }
                (recentItem.Content as RecentBackstageTabItem).InitializeOnShown();
            }
            else
            {
                if (!printItem.IsSelected)
                    return;

                if (printItem.Content == null)
                {
                    printItem.Content = new PrintBackstageTabItem();
                }
                (printItem.Content as PrintBackstageTabItem).InitializeOnShown();
            }
        }

        /// <summary>
        /// Apply and Apply-and-Exit delegate to the OpenSaveFileHelper singleton.
        /// </summary>
        private void ApplyandExitButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSaveFileHelper.Instance.RibbonViewApplyExit_Execute();
        }

        private void RevertButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSaveFileHelper.Instance.RibbonViewApply_Execute();
        }

        /// <summary>
        /// After a new workbook is created, print settings are reset if the Print page exists, the
        /// style galleries are reloaded, and all groups are re-enabled in case an earlier state
        /// disabled them.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSaveFileHelper.Instance.OnExecuteNew();
            (printItem.Content as PrintBackstageTabItem)?.ResetSettings();

            homeTabItem.UpdateNamedStyles();
            tableTabItem.UpdateTableStyle();
            SetAllRibbonBarGroupState(true);
        }

        /// <summary>
        /// After opening, styles and the name box are refreshed, and contextual tabs are
        /// re-evaluated for the loaded workbook's active cell.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSaveFileHelper.Instance.OnExecuteOpen(null, false);
            homeTabItem.UpdateNamedStyles();
            tableTabItem.UpdateTableStyle();
            this.MainWindow.UpdateNameBox();
            this.CorrectRibbonTabVisibility(this.MainSpread);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSaveFileHelper.Instance.OnExecuteSave(false);
        }

        private void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSaveFileHelper.Instance.OnExecuteSave(true);
        }

        /// <summary>
        /// Closing goes through the window, so any close handling in MainWindow runs.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainWindow.Close();
        }


        #endregion

        /// <summary>
        /// True while the runtime tab is selected. Written only in OnRibbonSelecedTabChanged.
        /// </summary>
        bool _lastIsRuntimeTab = false;

        /// <summary>
        /// Last tab selected by the user or by SetRibbonActiveTab. Read to decide whether hiding a
        /// contextual tab should return the ribbon to Home.
        /// </summary>
        RibbonTabItem LastRibbonTabActived;

        /// <summary>
        /// Mirrors the last SetAllRibbonBarGroupState call.
        /// </summary>
        bool AllRibbonItemsDisabled = false;

        /// <summary>
        /// Name of the table or pivot whose tab was last auto-selected. Null when the active cell
        /// is outside such objects or after a drawing selection.
        /// </summary>
        string _currentTableName = null;
        string _currentPivotTableName = null;
        /// <summary>
        /// Before the backstage opens, ends cell editing and sheet tab renaming. It returns early
        /// when there is no window, nothing is being edited, or there is no active sheet. Any
        /// exception from the stop commands is caught here, and the finally block decides from the
        /// resulting state.
        /// </summary>
        private void mainMenuBackstage_PreviewMouseLeftButtonDownn(object sender, MouseButtonEventArgs e)
        {
            if (this.MainWindow == null)
                return;
            if (!(this.MainWindow.MainSpread.IsEditing || BuiltInCommands.StopSheetTabEditing.CanExecute(false, this.MainWindow.MainSpread))
                || this.MainWindow.MainSpread == null)
                return;
            if (this.MainWindow.MainSpread.Workbook.ActiveSheet == null)
                return;
            try
            {
                if (this.MainWindow.MainSpread.IsEditing)
                    BuiltInCommands.StopEditing.Execute(null, this.MainWindow.MainSpread);
                if (!BuiltInCommands.StopSheetTabEditing.CanExecute(false, this.MainWindow.MainSpread))
                    return;
                BuiltInCommands.StopSheetTabEditing.Execute(false, this.MainWindow.MainSpread);
            }
            catch (Exception)
            {
            }
            finally
            {
                // If editing is still active after the attempt, for example when StopEditing
                // leaves the cell in edit mode, the click is consumed and Home is selected instead
                // of opening the backstage.
                if (this.MainWindow.MainSpread.IsEditing || BuiltInCommands.StopSheetTabEditing.CanExecute(false, this.MainWindow.MainSpread))
                {
                    e.Handled = true;
                    this.homeTabItem.IsSelected = true;
                }
            }
        }
    }
}
