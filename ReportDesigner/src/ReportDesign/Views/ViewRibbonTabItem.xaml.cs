/*
 * Drives the View ribbon tab of the report designer: it localizes the tab's controls, then turns
 * clicks into changes on the spreadsheet control owned by the hosting MainWindow. Show/hide
 * checkboxes flip workbook or active-sheet view flags, the color galleries write the gridline and
 * focus-cell colors, and the freeze and split commands set the sheet's split row, split column,
 * FreezePanes and Split flags. The freeze gallery's first item is shared state: its drop-down
 * handler rewrites that item's tag to freeze or unfreeze, and the click handler switches on the
 * tag. The file also holds a combo box whose parameter string joins its name and selection, and a
 * shell32 interop declaration.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fluent;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using ReportDesign.Common;
using ReportDesign.Controls;
using ReportDesign.Wrappers;

namespace ReportDesign.Views
{
    [DesignTimeVisible(false)]
    internal partial class ViewRibbonTabItem : RibbonTabItem, INotifyPropertyChanged
    {
        /// <summary>
        /// InitializeComponent must run first because both init methods use named XAML elements.
        /// Setting DataContext to this lets XAML bindings such as DisplayZero resolve against this
        /// tab.
        /// </summary>
        public ViewRibbonTabItem()
        {
            InitializeComponent();

            this.InitFreezePanes();
            this.InitializeResource();

            DataContext = this;
        }

        /// <summary>
        /// Set once the gridline gallery's colors have been generated, so later Loaded events skip
        /// regeneration.
        /// </summary>
        private bool _attachColor = false;

        /// <summary>
        /// Looked up on every access through the window that hosts btnFreeze. It is null while the
        /// tab is not hosted in a MainWindow.
        /// </summary>
        private MainWindow mainWindow
        {
            get
            {
                return Window.GetWindow(this.btnFreeze) as MainWindow;
            }
        }

        /// <summary>
        /// Re-read through mainWindow on every use, so every handler below needs the tab to be
        /// hosted in a MainWindow.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.BelnoRex Spread
        {
            get { return mainWindow.MainSpread; }
        }

        /// <summary>
        /// Bound from XAML through DataContext. The getter reports false when there is no active
        /// sheet.
        /// </summary>
        public bool DisplayZero
        {
            get
            {
                var sheet = Spread.Workbook.ActiveSheet;
                return sheet != null && sheet.View.DisplayZeros;
            }
            set
            {
                Spread.Workbook.ActiveSheet.View.DisplayZeros = value;
            }
        }

        /// <summary>
        /// A null property name tells WPF bindings that every property changed, so DisplayZero is
        /// re-read, for example after the active sheet switches.
        /// </summary>
        public void NotifyChange()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Every header and tooltip comes from ResourceHelper. Tooltip title and text are filled
        /// only when the XAML tooltip is a ScreenTip; otherwise that step is skipped. Both group
        /// tooltips are replaced with new EnhancedToolTip objects.
        /// </summary>
        private void InitializeResource()
        {
            this.grpShow.Header = ResourceHelper.GetString("Ribbon_View_ShowHide");
            this.grpShow.ToolTip = new EnhancedToolTip { Content = ResourceHelper.GetString("Ribbon_View_ShowHide") };
            this.chkGridLines.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_Gridlines");
            var gridLinesTip = this.chkGridLines.ToolTip as ScreenTip;
            if (gridLinesTip != null)
            {
                gridLinesTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_Gridlines_ToolTip_Title");
                gridLinesTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_Gridlines_ToolTip_Text");
            }
            this.chkFormulaBar.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_FormulaBar");
            var formulaBarTip = this.chkFormulaBar.ToolTip as ScreenTip;
            if (formulaBarTip != null)
            {
                formulaBarTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_FormulaBar");
                formulaBarTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_FormulaBar_ToolTip_Text");
            }
            this.chkHeadings.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_Headings");
            var headingsTip = this.chkHeadings.ToolTip as ScreenTip;
            if (headingsTip != null)
            {
                headingsTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_Headings_ToolTip_Title");
                headingsTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_Headings_ToolTip_Text");
            }
            this.btnGridlinesColor.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_GridlinesColor");
            var colorScreenTip = this.btnGridlinesColor.ToolTip as ScreenTip;
            if (colorScreenTip != null)
            {
                colorScreenTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_GridlinesColor");
                colorScreenTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_GridlinesColor_ToolTip_Text");
            }
            // The gridline color label shares its text key with the button header above.
            lblGridLinesColor.Content = ResourceHelper.GetString("Ribbon_View_ShowHide_GridlinesColor");
            this.chkSheetTabs.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_SheetTabs");
            var sheetTabsTip = this.chkSheetTabs.ToolTip as ScreenTip;
            if (sheetTabsTip != null)
            {
                sheetTabsTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_SheetTabs");
                sheetTabsTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_SheetTabs_ToolTip_Text");
            }
            this.chkHorScrollbars.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_HorScrollbars");
            var horScrollbarsTip = this.chkHorScrollbars.ToolTip as ScreenTip;
            if (horScrollbarsTip != null)
            {
                horScrollbarsTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_HorScrollbars");
                horScrollbarsTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_HorScrollbars_ToolTip_Text");
            }
            this.chkVerScrollbars.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_VerScrollbars");
            var verScrollbarsTip = this.chkVerScrollbars.ToolTip as ScreenTip;
            if (verScrollbarsTip != null)
            {
                verScrollbarsTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_VerScrollbars");
                verScrollbarsTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_VerScrollbars_ToolTip_Text");
            }

            this.chkDisplayZero.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_DisplayZero");
            var displayZeroTip = this.chkDisplayZero.ToolTip as ScreenTip;
            if (displayZeroTip != null)
            {
                displayZeroTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_DisplayZero");
                displayZeroTip.Text = ResourceHelper.GetString("Ribbon_View_Display_Zeros_ToolTip_Text");
            }

            this.btnFocusCell.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCell");
            var focusCellTip = this.btnFocusCell.ToolTip as ScreenTip;
            if (focusCellTip != null)
            {
                focusCellTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCell");
                focusCellTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCell_ToolTip_Text");
            }
            // The child focus-cell button reuses the parent button's tooltip keys, so both show
            // the same tip.
            this.btnFocusCell_Child.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCell_Child");
            var focusCellChildTip = this.btnFocusCell_Child.ToolTip as ScreenTip;
            if (focusCellChildTip != null)
            {
                focusCellChildTip.Title = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCell");
                focusCellChildTip.Text = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCell_ToolTip_Text");
            }
            // The focus-cell color button gets a header only; no tooltip text is set here.
            this.btnFocusCellColor.Header = ResourceHelper.GetString("Ribbon_View_ShowHide_FocusCellColor");

            this.grpWindow.Header = ResourceHelper.GetString("Ribbon_View_Windows");
            this.grpWindow.ToolTip = new EnhancedToolTip() { Content = ResourceHelper.GetString("Ribbon_View_Windows") };
            this.btnFreeze.Header = ResourceHelper.GetString("Ribbon_View_Freeze");
            var freezeTip = this.btnFreeze.ToolTip as ScreenTip;
            if (freezeTip != null)
            {
                freezeTip.Title = ResourceHelper.GetString("Ribbon_View_Freeze");
                freezeTip.Text = ResourceHelper.GetString("Ribbon_View_Freeze_Tooltip");
            }
            this.btnSplit.Header = ResourceHelper.GetString("Ribbon_View_Window_Split");
            var splitTip = this.btnSplit.ToolTip as ScreenTip;
            if (splitTip != null)
            {
                splitTip.Title = ResourceHelper.GetString("Ribbon_View_Window_Split");
                splitTip.Text = ResourceHelper.GetString("Ribbon_View_Window_Split_ToolTip_Text");
            }
        }

        /// <summary>
        /// Clearing ItemsSource leaves the picker with no items, so the next Color_DropDownOpened
        /// sees a count of 0 and regenerates the colors for the new theme.
        /// </summary>
        internal void OnThemeChanged()
        {
            if (mainWindow != null && Spread != null)
            {
                focusCellColorGallery.themedColor.colorPicker.ListItem.ItemsSource = null;
            }
        }

        /// <summary>
        /// Colors are generated lazily on the first open, or again after OnThemeChanged clears
        /// them. On every open the selection is synced to the spread's current focus-cell color.
        /// </summary>
        private void Color_DropDownOpened(object sender, System.EventArgs e)
        {
            if (this.focusCellColorGallery.themedColor.colorPicker.ListItem.Items.Count == 0)
            {
                focusCellColorGallery.GenerateColorCollection(Spread, false, false, false);
            }
            focusCellColorGallery.SelectedColor = FarPoint.Win.Spread.UIUtilities.FromFocusCellColor(Spread.Workbook, Spread.FocusCellColor);
        }

        /// <summary>
        /// Picking a color closes the drop-down. If the focus cell is hidden, it is switched to
        /// AlwaysDisplay and both buttons are checked, so the chosen color shows. The designer is
        /// then marked dirty through the workbook set's UI manager.
        /// </summary>
        private void focusCellColorGallery_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            btnFocusCell.IsDropDownOpen = false;
            if (Spread.FocusCellMode == FocusCellMode.DisplayNone)
            {
                Spread.FocusCellMode = FocusCellMode.AlwaysDisplay;
                btnFocusCell.IsChecked = btnFocusCell_Child.IsChecked = true;
            }

            Spread.FocusCellColor = FarPoint.Win.Spread.UIUtilities.CreateFocusCellColor(Spread.Workbook, (GrapeCity.Spreadsheet.Color)focusCellColorGallery.SelectedColor);
            DesignerUIManager manager = (DesignerUIManager)Spread.Workbook.WorkbookSet.UIManager;
            manager.SetDirty(true);
        }

        #region Freeze
        /// <summary>
        /// Builds the freeze gallery in a fixed order. btnFreeze_DropDownOpened rewrites the item
        /// at index 0, so the freeze-panes item must stay first. Each Tag must match a case in
        /// MenuItem_Click; go by the tags, not the local variable names. The key tips are F, R and
        /// C.
        /// </summary>
        private void InitFreezePanes()
        {
            FreezeItem fitTopRows = new FreezeItem(
                ResourceHelper.GetString("Ribbon_View_Freeze_FreezePanes"),
                ResourceHelper.GetImageFullPath("FreezeRowsColumns32.png"),
                ResourceHelper.GetString("Ribbon_View_Freeze_FreezePanes_Description"))
            { Tag = "FreezePanes" };
            FreezeItem fitLeftColumn = new FreezeItem(
                ResourceHelper.GetString("Ribbon_View_Freeze_FreezeTopRow"),
                ResourceHelper.GetImageFullPath("FreezeRow32.png"),
                ResourceHelper.GetString("Ribbon_View_Freeze_FreezeTopRow_Description"))
            { Tag = "TopRow" };
            FreezeItem fitFirstColumn = new FreezeItem(
                ResourceHelper.GetString("Ribbon_View_Freeze_FreezeFirstColumn"),
                ResourceHelper.GetImageFullPath("FreezeColumn32.png"),
                ResourceHelper.GetString("Ribbon_View_Freeze_FreezeFirstColumn_Description"))
            { Tag = "FirstColumn" };

            var menuFreezePanes = new Fluent.MenuItem { DataContext = fitTopRows };
            this.galleryFreeze.Items.Add(menuFreezePanes);
            Fluent.KeyTip.SetKeys(menuFreezePanes, "F");

            var menuTopRows = new Fluent.MenuItem { DataContext = fitLeftColumn };
            this.galleryFreeze.Items.Add(menuTopRows);
            Fluent.KeyTip.SetKeys(menuTopRows, "R");

            var firstColumnRows = new Fluent.MenuItem { DataContext = fitFirstColumn };
            this.galleryFreeze.Items.Add(firstColumnRows);
            Fluent.KeyTip.SetKeys(firstColumnRows, "C");

        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Handles all three freeze menu items. The action is chosen by the item's string Tag,
            // which btnFreeze_DropDownOpened may have changed to "UnFreezePanes" for the first
            // item.
            var sheet = Spread.Workbook.ActiveSheet;
            if (sheet == null)
            {
                return;
            }
            var item = (sender as Fluent.MenuItem).DataContext as FreezeItem;
            if (item == null || item.Tag == null)
            {
                return;
            }
            var view = sheet.View;
            var str_Tag = (string)item.Tag;
            switch (str_Tag)
            {
                // Unfreezing returns at once and leaves the split indices and the Split flag
                // untouched.
                case "UnFreezePanes":
                    view.FreezePanes = false;
                    return;
                // The row split is always the first row, whatever the active cell. This gives
                // SplitRow 1 and SplitColumn 0.
                case "TopRow":
                    {
                        view.SplitRow = 1;
                        view.SplitColumn = 0;
                        break;
                    }
                // This mirrors the row case: it gives SplitRow 0 and SplitColumn 1.
                case "FirstColumn":
                    {
                        view.SplitRow = 0;
                        view.SplitColumn = 1;
                        break;
                    }
                // Reached by the "FreezePanes" tag. If a split is already showing, its SplitRow
                // and SplitColumn are kept and turned into a freeze.
                default:
                    {
                        if (view.Split)
                        {
                            break;
                        }

                        // With no split, the active cell decides the indices: active row 3, column
                        // 2 gives SplitRow 3 and SplitColumn 2. With the active cell at row 0,
                        // column 0, the method returns without freezing.
                        int row = sheet.ActiveCell.Row;
                        int column = sheet.ActiveCell.Column;
                        if (column == 0 && row == 0)
                        {
                            return;
                        }
                        view.SplitRow = row;
                        view.SplitColumn = column;
                        break;
                    }
            }
            view.FreezePanes = true;
            //split与freeze只有其中一个可用，所以这里设为false
            view.Split = false;
        }

        /// <summary>
        /// Runs before the gallery shows and relabels the first item. thaw is true when the sheet
        /// is frozen and at least one split index is positive. For example, FreezePanes true with
        /// SplitRow 0 and SplitColumn 0 gives false, so the item still offers Freeze Panes.
        /// </summary>
        private void btnFreeze_DropDownOpened(object sender, System.EventArgs e)
        {
            var sheet = Spread.Workbook.ActiveSheet;
            if (sheet == null || this.galleryFreeze.Items.Count == 0)
            {
                return;
            }
            var spread = SpreadUtility.GetDesignSpread(this.btnFreeze);
            bool ifFrozen = sheet.View.FreezePanes;
            bool thaw = (ifFrozen && sheet.View.SplitRow > 0) || (ifFrozen && sheet.View.SplitColumn > 0);
            // 设置冻结项的标题,描述以及tag
            var item = (this.galleryFreeze.Items[0] as Fluent.MenuItem).DataContext as FreezeItem;
            if (thaw)
            {
                item.Name = ResourceHelper.GetString("Ribbon_View_Freeze_UnfreezePanes");
                item.Text = ResourceHelper.GetString("Ribbon_View_Freeze_UnfreezePanes_Description");
                item.Tag = "UnFreezePanes";
            }
            else
            {
                item.Name = ResourceHelper.GetString("Ribbon_View_Freeze_FreezePanes");
                item.Text = ResourceHelper.GetString("Ribbon_View_Freeze_FreezePanes_Description");
                item.Tag = "FreezePanes";
            }
        }

        /// <summary>
        /// A toggle button. Unchecking clears both FreezePanes and Split. Checking with the active
        /// cell at row 0, column 0 unchecks the button again and changes nothing.
        /// </summary>
        private void btnSplit_Click(object sender, RoutedEventArgs e)
        {
            var sheet = Spread.Workbook.ActiveSheet;
            if (this.btnSplit.IsChecked == false)
            {
                sheet.View.FreezePanes = false;
                sheet.View.Split = false;
                return;
            }

            var row = sheet.ActiveCell.Row;
            var col = sheet.ActiveCell.Column;
            //当拆分的分割线处在 单元格边界线 或者 顶部 时不生效
            if (row == 0 && col == 0)
            {
                btnSplit.IsChecked = false;
                return;
            }
            // If panes are frozen, the split reuses the freeze indices rather than the active
            // cell, and the freeze is turned off. The row 0, column 0 check above still tested the
            // active cell, not these indices.
            bool ifFreeze = Spread.Workbook.ActiveSheet.View.FreezePanes;
            if (ifFreeze)
            {
                row = sheet.View.SplitRow;
                col = sheet.View.SplitColumn;
                sheet.View.FreezePanes = false;
                sheet.View.Split = true;
            }
            else
            {
                sheet.View.SplitRow = row;
                sheet.View.SplitColumn = col;
                sheet.View.Split = true;
            }

            //解决拆分后无法调整宽度
            if (col > 0)
            {
                var ws = ((GrapeCity.Spreadsheet.Worksheet)sheet);
                // The layout manager is updated only for a positive index. A split at row 4,
                // column 0 calls only SetPaneRow(1, 4).
                ws.LayoutManager.SetPaneColumn(1, col);
            }
            if (row > 0)
            {
                var ws = ((GrapeCity.Spreadsheet.Worksheet)sheet);
                ws.LayoutManager.SetPaneRow(1, row);
            }
        }
        #endregion

        /// <summary>
        /// The sheet's stored index is shifted down by ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE
        /// before it becomes an indexed color. With no active sheet, the gallery is given
        /// Color.Empty.
        /// </summary>
        private void btnGridlinesColor_DropDownOpened(object sender, System.EventArgs e)
        {
            var sheet = (GrapeCity.Spreadsheet.Worksheet)Spread.Workbook.ActiveSheet;
            var color = sheet == null
                ? GrapeCity.Spreadsheet.Color.Empty
                : GrapeCity.Spreadsheet.Color.FromIndexedColor(sheet.View.GridlineColorIndex - ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE);
            btnGridlinesColorGallery.SetSelectedColor(color);
        }

        /// <summary>
        /// Raised only by NotifyChange.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Generates the gridline gallery's colors on its first Loaded event only; _attachColor
        /// blocks later loads from repeating it.
        /// </summary>
        private void btnGridlinesColorGallery_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_attachColor)
            {
                btnGridlinesColorGallery.GenerateColorCollection(Spread, true);
                _attachColor = true;
            }
        }

        /// <summary>
        /// A shared handler that finds its split button through the gallery's Parent and returns
        /// quietly if the parent is not a SplitButton. The auto-color flag and the gallery's
        /// SelectedIndex go to the active sheet's view. The button swatch is repainted using the
        /// button's Tag string. The drop-down closes even when there is no active sheet.
        /// </summary>
        private void ColorGallery_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            var gallery = sender as ColorSelectorControl;
            if (gallery == null) return;
            var splitButton = (gallery as ColorSelectorControl).Parent as SplitButton;
            if (splitButton == null) return;

            var sheet = (GrapeCity.Spreadsheet.Worksheet)Spread.Workbook.ActiveSheet;
            if (sheet != null)
            {
                var view = sheet.View;
                view.DefaultGridlineColor = gallery.IsAutoColorSelected;
                view.GridlineColorIndex = gallery.SelectedIndex;
                ColorHelper.SetButtonColor(splitButton, splitButton.Tag.ToString(), gallery.GetMediaColor(Spread));
            }
            splitButton.IsDropDownOpen = false;
        }

        /// <summary>
        /// Shared by both scrollbar checkboxes and told apart by Name. The workbook flag is toggled
        /// rather than read from IsChecked, so the checkbox and the flag must start out in
        /// agreement.
        /// </summary>
        private void Scrollbars_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as Fluent.CheckBox;
            if (chk == null) return;
            if (chk.Name.Equals(chkHorScrollbars.Name))
            {
                Spread.Workbook.ShowHorizontalScroll = !Spread.Workbook.ShowHorizontalScroll;
            }
            else if (chk.Name.Equals(chkVerScrollbars.Name))
            {
                Spread.Workbook.ShowVerticalScroll = !Spread.Workbook.ShowVerticalScroll;
            }
        }

        /// <summary>
        /// Toggles the workbook flag instead of reading IsChecked, like the scrollbar handler.
        /// </summary>
        private void chkSheetTabs_Click(object sender, RoutedEventArgs e)
        {
            Spread.Workbook.ShowSheetTabs = !Spread.Workbook.ShowSheetTabs;
        }

        /// <summary>
        /// Toggles the active sheet's gridline flag and does nothing when there is no active sheet.
        /// </summary>
        private void chkGridLines_Click(object sender, RoutedEventArgs e)
        {
            var sheet = (GrapeCity.Spreadsheet.Worksheet)Spread.Workbook.ActiveSheet;
            if (sheet != null)
            {
                var view = sheet.View;
                view.DisplayGridlines = !view.DisplayGridlines;
            }
        }

        /// <summary>
        /// Same toggle pattern as gridlines, applied to the row and column headings.
        /// </summary>
        private void chkHeadings_Click(object sender, RoutedEventArgs e)
        {
            var sheet = (GrapeCity.Spreadsheet.Worksheet)Spread.Workbook.ActiveSheet;
            if (sheet != null)
            {
                var view = sheet.View;
                view.DisplayHeadings = !view.DisplayHeadings;
            }
        }

        /// <summary>
        /// Unlike the other checkboxes, this one reads IsChecked directly and shows or collapses
        /// the main window's formula bar.
        /// </summary>
        private void chkFormulaBar_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.formulaBar.Visibility = this.chkFormulaBar.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Any mode other than DisplayNone counts as on, so a click from any such mode hides the
        /// focus cell. Both the button and its child are kept checked or unchecked together, and
        /// the designer is marked dirty.
        /// </summary>
        private void btnFocusCell_Click(object sender, RoutedEventArgs e)
        {
            if (Spread.FocusCellMode == FocusCellMode.DisplayNone)
            {
                Spread.FocusCellMode = FocusCellMode.AlwaysDisplay;
                btnFocusCell.IsChecked = btnFocusCell_Child.IsChecked = true;
            }
            else
            {
                Spread.FocusCellMode = FocusCellMode.DisplayNone;
                btnFocusCell.IsChecked = btnFocusCell_Child.IsChecked = false;
            }
            DesignerUIManager manager = (DesignerUIManager)Spread.Workbook.WorkbookSet.UIManager;
            manager.SetDirty(true);
        }
    }

    /// <summary>
    /// A combo box whose command parameter carries its own Name, so one handler can tell width and
    /// height boxes apart.
    /// </summary>
    internal class WidthHeightCombobox : BaseComboBox
    {
        /// <summary>
        /// Joins Name and the selected item with a comma: Name "a" with selection "10" gives
        /// "a,10". A null selection gives "a,". The string cast means the selected item must be a
        /// string.
        /// </summary>
        protected override object Parameter
        {
            get
            {
                return this.Name + "," + (string)this.SelectedItem;
            }
        }

        /// <summary>
        /// On Enter, the current Text is copied into the base class's _backUpText before the base
        /// class handles the key.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                _backUpText = this.Text;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Declared without override, so it hides the base Text. Reads through this type return the
        /// selected item's string when there is one, otherwise the typed text. Writes go straight
        /// to the base.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.SelectedItem != null)
                {
                    return this.SelectedItem.ToString();
                }
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }
    }

    /// <summary>
    /// Interop declarations for the shell file-info call and its icon flags.
    /// </summary>
    internal class Win32
    {
        /// <summary>
        /// Fills psfi by reference; cbSizeFileInfo is the byte size of SHFILEINFO, and uFlags takes
        /// the SHGFI constants below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;    // get small icon
    }
}
