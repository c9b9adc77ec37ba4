/*
 * Drives a ribbon tab that edits the pivot table under the active cell of the main spreadsheet.
 * The constructor localizes headers and tooltips, then fills four layout galleries with menu
 * items. Each item's integer CommandParameter is mapped by a click handler onto a pivot options
 * command. Every change is built as a command for the active pivot and run through the workbook
 * set's CommandManager rather than by setting pivot properties directly. The style option
 * checkboxes toggle single style flags, and UpdateItemState copies those flags back into the
 * checkboxes. The quick styles drop-down hosts a style viewer whose item actions apply, edit,
 * duplicate or delete table styles, or set one as the default.
 */
using Fluent;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Commands.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using ReportDesign.Common;
using ReportDesign.Controls;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace ReportDesign.Views
{
    /// <summary>
    /// DesignRibbonTabItem.xaml 的交互逻辑
    /// </summary>

    [DesignTimeVisible(false)]
    internal partial class DesignRibbonTabItem : RibbonTabItem, INotifyPropertyChanged
    {
        /// <summary>
        /// The named galleries and checkboxes exist only after InitializeComponent, so both setup
        /// steps must follow it; InitData also reads the subtotals gallery's font to size every
        /// drop-down.
        /// </summary>
        public DesignRibbonTabItem()
        {
            InitializeComponent();
            InitializeResource();

            InitData();
        }

        #region [get]
        /// <summary>
        /// The hosting window is resolved on each access. If the tab is not inside a MainWindow,
        /// the cast yields null and reading MainSpread throws, so these getters work only while the
        /// tab sits in that window.
        /// </summary>
        BelnoRex Spread => (Window.GetWindow(this) as MainWindow).MainSpread;
        MainWindow MainWindow => Window.GetWindow(this) as MainWindow;

        /// <summary>
        /// Finds the pivot table that covers the active cell of the active sheet. It returns null
        /// when there is no active sheet or the cell belongs to no pivot, so callers that
        /// dereference the result need a pivot under the cursor.
        /// </summary>
        IPivotTable ActivePivotTable
        {
            get
            {
                var sheet = this.Spread.ActiveSheet;
                if (sheet == null) return null;
                sheet.View.GetActiveCell(out int row, out int column);
                var cell = sheet.Cells[row, column];
                return cell?.PivotTable;
            }
        }
        #endregion

        #region public event
           
        public event PropertyChangedEventHandler PropertyChanged;
    
        #endregion

        #region event

        [System.Reflection.Obfuscation(Exclude = true)]
        private void tabDesign_Loaded(object sender, RoutedEventArgs e)
        {
                   
        }

        #endregion

        #region function

        /// <summary>
        /// 更新FluentRibbon簡體中文化介面
        /// </summary>
        private void InitializeResource()
        {
            // Group headers take only the plain ".Text" string, while buttons and checkboxes go
            // through SetResources, which also fills their ScreenTip.
            this.grpLayout.Header = ResourceHelper.GetString("Design.Layout.Text");
            SetResources(this.btnSubtotals, "Design.Layout.Subtotals");
            SetResources(this.btnGrandTotals, "Design.Layout.GrandTotals");
            SetResources(this.btnReportLayout, "Design.Layout.ReportLayout");
            SetResources(this.btnBlankRows, "Design.Layout.BlankRows");
            this.grpPivotTableStyleOptions.Header = ResourceHelper.GetString("Design.PivotTableStyleOptions.Text");
            SetResources(this.chkRowHeader, "Design.PivotTableStyleOptions.RowHeaders");
            SetResources(this.chkColumnHeaders, "Design.PivotTableStyleOptions.ColumnHeaders");
            SetResources(this.chkBandedRows, "Design.PivotTableStyleOptions.BandedRows");
            SetResources(this.chkBandedColumns, "Design.PivotTableStyleOptions.BandedColumns");
            this.grpPivotTableStyles.Header = ResourceHelper.GetString("Design.PivotTableStyles.Text");
            SetResources(this.btnQuickStyles, "Design.PivotTableStyles.QuickStyles");
        }

        private void InitData()
        {
            // Fixed padding that GetDropDownWidth adds on top of the widest measured label; all
            // four galleries share it.
            int increaseWidth = 68;
            // The typeface and size of galSubtotals are used to measure the labels of every
            // gallery, so the computed widths assume all galleries render with that font.
            Typeface typeface = new Typeface(this.galSubtotals.FontFamily, this.galSubtotals.FontStyle, this.galSubtotals.FontWeight, this.galSubtotals.FontStretch);
            double fontSize = this.galSubtotals.FontSize;
            var str_name = "Subtotals";
            string[] texts = new string[]
            {
                ResourceHelper.GetString($"Design.Layout.{str_name}.DoNotShow.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.ShowAllAtBottom.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.ShowAllAtTop.Text")
            };
            // The width is measured from the same texts array that supplies the labels, so the
            // item width fits the longest localized label of this gallery.
            this.galSubtotals.ItemWidth = this.GetDropDownWidth(texts, typeface, fontSize, increaseWidth);
            // The last argument becomes the item's CommandParameter, and PivotTableSubtotals_Click
            // switches on it, so 0, 1 and 2 must stay aligned with do-not-show, bottom and top.
            this.Add_LayoutMenuItem(ref this.galSubtotals, texts[0], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\DoNotShow.ico", "D", 0);
            this.Add_LayoutMenuItem(ref this.galSubtotals, texts[1], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\ShowAllAtBottom.ico", "B", 1);
            this.Add_LayoutMenuItem(ref this.galSubtotals, texts[2], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\ShowAllAtTop.ico", "T", 2);
            // Handlers are attached after all items are added, by scanning Items. An item added
            // later would get no handler.
            foreach (var item in this.galSubtotals.Items)
            {
                if (item is MenuItem menuItem)
                {
                    menuItem.Click += PivotTableSubtotals_Click;
                }
            }

            str_name = "GrandTotals";
            texts = new string[]
            {
                ResourceHelper.GetString($"Design.Layout.{str_name}.OffForRowsAndColumns.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.OnForRowsAndColumns.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.OnForRowsOnly.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.OnForColumnsOnly.Text")
            };
            this.galGrandTotals.ItemWidth = this.GetDropDownWidth(texts, typeface, fontSize, increaseWidth);
            // Indices 0 to 3 map to off for both, on for both, rows only and columns only in
            // PivotTableGrandTotals_Click.
            this.Add_LayoutMenuItem(ref this.galGrandTotals, texts[0], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\OffForRowsAndColumns.ico", "F", 0);
            this.Add_LayoutMenuItem(ref this.galGrandTotals, texts[1], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\OnForRowsAndColumns.ico", "N", 1);
            this.Add_LayoutMenuItem(ref this.galGrandTotals, texts[2], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\OnForRowsOnly.ico", "R", 2);
            this.Add_LayoutMenuItem(ref this.galGrandTotals, texts[3], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\OnForColumnsOnly.ico", "C", 3);
            foreach (var item in this.galGrandTotals.Items)
            {
                if (item is MenuItem menuItem)
                {
                    menuItem.Click += PivotTableGrandTotals_Click;
                }
            }

            str_name = "ReportLayout";
            texts = new string[]
            {
                ResourceHelper.GetString($"Design.Layout.{str_name}.ShowInCompactForm.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.ShowInOutlineForm.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.ShowInTabularForm.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.RepeatAllItemLabels.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.DoNotRepeatItemLabels.Text")
            };
            this.galReportLayout.ItemWidth = this.GetDropDownWidth(texts, typeface, fontSize, increaseWidth);
            this.Add_LayoutMenuItem(ref this.galReportLayout, texts[0], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\ShowInCompactForm.ico", "C", 0);
            this.Add_LayoutMenuItem(ref this.galReportLayout, texts[1], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\ShowInOutlineForm.ico", "O", 1);
            this.Add_LayoutMenuItem(ref this.galReportLayout, texts[2], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\ShowInTabularForm.ico", "T", 2);
            // The separator is not a MenuItem, so the wiring loop skips it and it takes no index;
            // the parameters still run 0 to 4 in step with texts.
            this.galReportLayout.Items.Add(new SeparatorGalleryItem());
            this.Add_LayoutMenuItem(ref this.galReportLayout, texts[3], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\RepeatAllItemLabels.ico", "R", 3);
            this.Add_LayoutMenuItem(ref this.galReportLayout, texts[4], $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\DoNotRepeatItemLabels.ico", "N", 4);
            foreach (var item in this.galReportLayout.Items)
            {
                if (item is MenuItem menuItem)
                {
                    menuItem.Click += PivotTableReportLayout_Click;
                }
            }

            str_name = "BlankRows";
            // Here the labels are fetched twice, once for measuring and once for the items, so
            // both lookups must use the same keys to keep width and text in step.
            this.galBlankRows.ItemWidth = this.GetDropDownWidth(new string[] {
                ResourceHelper.GetString($"Design.Layout.{str_name}.InsertBlankLineAfterEachItem.Text"),
                ResourceHelper.GetString($"Design.Layout.{str_name}.RemoveBlankLineAfterEachItem.Text")
            }, typeface, fontSize, increaseWidth);
            // Parameter 0 means insert and 1 means remove; PivotTableBlankRows_Click turns this
            // into InsertBlankLine = (op == 0).
            this.Add_LayoutMenuItem(
                ref this.galBlankRows,
                ResourceHelper.GetString($"Design.Layout.{str_name}.InsertBlankLineAfterEachItem.Text"),
                $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\InsertBlankLineAfterEachItem.ico",
                "I", 0);
            this.Add_LayoutMenuItem(
                ref this.galBlankRows,
                ResourceHelper.GetString($"Design.Layout.{str_name}.RemoveBlankLineAfterEachItem.Text"),
                $@"pack://application:,,,/ReportDesigner;component\Images\Tabs\Design\Layout\{str_name}\RemoveBlankLineAfterEachItem.ico",
                "R", 1);
            foreach (var item in this.galBlankRows.Items)
            {
                if (item is MenuItem menuItem)
                {
                    menuItem.Click += PivotTableBlankRows_Click;
                }
            }

            // These handlers listen to Click rather than to a checked-state change, so setting
            // IsChecked in UpdateItemState does not send a toggle command back to the pivot.
            this.chkRowHeader.Click += this.ChkRowHeader_Click;  
            this.chkColumnHeaders.Click += this.ChkColumnHeaders_Click;
            this.chkBandedRows.Click += this.ChkBandedRows_Click;
            this.chkBandedColumns.Click += this.ChkBandedColumns_Click;
        }

        /// <summary>
        /// Each style checkbox handler does nothing without a pivot. Otherwise it builds a toggle
        /// command for its flag and runs it through the workbook set's CommandManager with the
        /// active worksheet's workbook. The command flips the pivot's current value; it does not
        /// read the checkbox state.
        /// </summary>
        private void ChkBandedColumns_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActivePivotTable == null) return;

            var command = PivotTableOptionsCommand.ToggleTableStyleBannedColumn(this.ActivePivotTable);
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        /// <summary>
        /// Same pattern as the banded columns handler, applied to the row stripes flag.
        /// </summary>
        private void ChkBandedRows_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActivePivotTable == null) return;

            var command = PivotTableOptionsCommand.ToggleTableStyleBannedRow(this.ActivePivotTable);
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        /// <summary>
        /// Same pattern, toggling whether column headers get table style formatting.
        /// </summary>
        private void ChkColumnHeaders_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActivePivotTable == null) return;

            var command = PivotTableOptionsCommand.ToggleTableStyleColumnHeaders(this.ActivePivotTable);
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        /// <summary>
        /// Same pattern, toggling whether row headers get table style formatting.
        /// </summary>
        private void ChkRowHeader_Click(object sender, RoutedEventArgs e)
        {
            if (this.ActivePivotTable == null) return;

            var command = PivotTableOptionsCommand.ToggleTableStyleRowHeaders(this.ActivePivotTable);
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        /// <summary>
        /// Measures each text with FormattedText at one pixel per DIP and keeps the largest width,
        /// then adds the padding. Example: labels measuring 92.4 and 131.7 with padding 68 give
        /// 199.7. An empty array returns just the padding.
        /// </summary>
        private double GetDropDownWidth(string[] texts, Typeface typeface, double fontSize, int increaseWidth = 0)
        {
            double iWidth = 0;
            foreach (string str in texts)
            {
                FormattedText formattedText = new FormattedText(
                    str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, 1d);

                if (iWidth < formattedText.Width)
                {
                    iWidth = formattedText.Width;
                }
            }

            return iWidth + increaseWidth;
        }

        /// <summary>
        /// Wraps the label and icon URI in a LayoutMenuItem set as the item's DataContext for
        /// binding. The integer parameter is what the click handlers read back, and the key tip
        /// sets the keyboard access letter.
        /// </summary>
        private void Add_LayoutMenuItem(ref Gallery gallery, string text, string icon, string keyTip, int parameter)
        {
            var dataItem = new LayoutMenuItem(text, icon);
            var menuItem = new MenuItem() { DataContext = dataItem };
            menuItem.CommandParameter = parameter;
            KeyTip.SetKeys(menuItem, keyTip);
            gallery.Items.Add(menuItem);
        }

        /// <summary>
        /// Looks up "&lt;key&gt;.Text" for the header of a checkbox or drop-down button; other
        /// element types get no header. If the element's ToolTip is a ScreenTip, that text becomes
        /// its title and "&lt;key&gt;.ToolTip.Text" its body. The target must be a
        /// FrameworkElement, or the cast throws.
        /// </summary>
        private void SetResources(object targetElement, string rsBasedKey)
        {
            var text = ResourceHelper.GetString($"{rsBasedKey}.Text");
            if (targetElement is CheckBox ckb)
                {
                    ckb.Header = text;
                }
                else if (targetElement is DropDownButton btn)
                {
                    btn.Header = text;
                }

                if (((FrameworkElement)targetElement).ToolTip is ScreenTip tip)
                {
                    tip.Title = text;
                    tip.Text = ResourceHelper.GetString($"{rsBasedKey}.ToolTip.Text");
                }
        }

        #endregion

        #region [通用事件: 套用函式]

        [System.Reflection.Obfuscation(Exclude = true)]
        private void PivotTableSubtotals_Click(object sender, RoutedEventArgs e)
        {
            // The parameter was stored as a boxed int by Add_LayoutMenuItem, so this unboxing cast
            // succeeds only for items built there.
            int op = (int)((MenuItem)sender).CommandParameter;
            // The options command starts from the current pivot's settings. Only the properties
            // set in the switch change. Case 0 sets HideSubtotals only, and cases 1 and 2 clear it
            // and set the position.
            var command = PivotTableCommand.Options(this.ActivePivotTable);
            switch (op)
            {
                case 0:
                    command.HideSubtotals = true;
                    break;
                case 1:
                    command.HideSubtotals = false;
                    command.ShowSubtotalsAtTop = false;
                    break;
                case 2:
                    command.HideSubtotals = false;
                    command.ShowSubtotalsAtTop = true;
                    break;
            }
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.Workbook.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void PivotTableGrandTotals_Click(object sender, RoutedEventArgs e)
        {
            // Cases 0 and 1 set row and column grand totals together through RowsColumnsGrand.
            // Cases 2 and 3 set the two flags separately, so only one axis shows totals.
            int op = (int)((MenuItem)sender).CommandParameter;
            var command = PivotTableCommand.Options(this.ActivePivotTable);
            switch (op)
            {
                case 0:
                    command.RowsColumnsGrand = false;
                    break;
                case 1:
                    command.RowsColumnsGrand = true;
                    break;
                case 2:
                    command.RowGrand = true;
                    command.ColGrand = false;
                    break;
                case 3:
                    command.RowGrand = false;
                    command.ColGrand = true;
                    break;
            }
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.Workbook.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void PivotTableReportLayout_Click(object sender, RoutedEventArgs e)
        {
            int op = (int)((MenuItem)sender).CommandParameter;
            // Cases 0 to 2 choose the row axis layout form. Cases 3 and 4 change only label
            // repetition, so choosing repeat labels keeps the current compact, outline or tabular
            // form.
            var command = PivotTableCommand.Options(this.ActivePivotTable);
            switch (op)
            {
                case 0:
                    command.RowAxisLayout = LayoutRowType.CompactRow;
                    break;
                case 1:
                    command.RowAxisLayout = LayoutRowType.OutlineRow;
                    break;
                case 2:
                    command.RowAxisLayout = LayoutRowType.TabularRow;
                    break;
                case 3:
                    command.RepeatAllLabels = true;
                    break;
                case 4:
                    command.RepeatAllLabels = false;
                    break;
            }
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.Workbook.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void PivotTableBlankRows_Click(object sender, RoutedEventArgs e)
        {
            int op = (int)((MenuItem)sender).CommandParameter;
            var command = PivotTableCommand.Options(this.ActivePivotTable);
            // Example: the remove item carries 1, so op == 0 is false and blank lines are turned
            // off.
            command.InsertBlankLine = op == 0;
            var sheet = (Worksheet)this.Spread.Workbook.ActiveSheet;
            sheet.Workbook.WorkbookSet.CommandManager.Execute(command, sheet.Workbook, true);
        }

        #endregion

        #region [Event: Pivot Table Quick Styles]

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnQuickStyles_DropDownOpened(object sender, EventArgs e)
        {
            var activeSheet = (Worksheet)this.MainWindow.MainSpread.Workbook.ActiveSheet;
            // Refreshes the viewer's style list and clears any hover preview before marking the
            // pivot's current style as selected, so the opened list reflects the workbook's styles
            // at this moment.
            this.pivotStylesViewerControl.UpdateStyle();
            this.pivotStylesViewerControl.ResetHoverStyle();

            // A pivot must be under the active cell here, because its TableStyle is read without a
            // null check.
            var currTableStyle = this.ActivePivotTable.TableStyle;
            this.pivotStylesViewerControl.SetSelection(currTableStyle, true);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void btnQuickStyles_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Forwards key presses so the style viewer receives keyboard input while the drop-down
            // is open.
            this.pivotStylesViewerControl.ProcessKeyDown(sender, e);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private void pivotStylesViewerControl_OnItemExecute(object sender, EventArgs e)
        {
            // Both the button's drop-down and the group's collapsed drop-down are closed before
            // any dialog or message box opens.
            this.btnQuickStyles.IsDropDownOpen = false;
            this.grpPivotTableStyles.IsDropDownOpen = false;
            var workbook = this.MainWindow.MainSpread.Workbook;
            // The viewer reports the style being acted on by key. The Apply and Duplicate branches
            // allow for a null lookup result; Delete and SetAsDefault read its Name directly.
            var processingStyle = workbook.TableStyles[this.pivotStylesViewerControl.ProcessingTableStyle];

            // The action arrives in the sender argument as a boxed NamedStyleModifyAction value,
            // not as the raising control.
            switch ((NamedStyleModifyAction)sender)
            {
                case NamedStyleModifyAction.ApplyModify:
                case NamedStyleModifyAction.Apply:
                    var name = processingStyle != null ? processingStyle.Name : string.Empty;
                    // Apply uses ApplyPivotStyle and ApplyModify uses ReplacePivotStyle. Both run
                    // through the CommandManager like the layout commands, and both mark the
                    // document as changed.
                    Command command = (NamedStyleModifyAction)sender == NamedStyleModifyAction.Apply
                        ? PivotTableCommand.ApplyPivotStyle(this.ActivePivotTable, name)
                        : PivotTableCommand.ReplacePivotStyle(this.ActivePivotTable, name);
                    workbook.WorkbookSet.CommandManager.Execute(command, workbook, true);
                    this.MainWindow.IsDirtied = true;
                    break;

                case NamedStyleModifyAction.Modify:
                    // The dialog opens on the existing style. Only when it returns true is the
                    // document marked changed and the viewer's list resynchronized from the
                    // workbook's table styles.
                    var modifyStyleDlg = BuiltInDialogs.TableStyle(this.MainWindow.MainSpread, processingStyle, false, true);
                    if (modifyStyleDlg.ShowDialog())
                    {
                        this.MainWindow.IsDirtied = true;
                        pivotStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
                    }
                    break;

                case NamedStyleModifyAction.Duplicate:
                    // With no style under action, the dialog starts from null. Otherwise it starts
                    // from the chosen style with the third argument set to true.
                    var newStyleDlg = processingStyle == null
                        ? BuiltInDialogs.TableStyle(this.MainWindow.MainSpread, null, false, true)
                        : BuiltInDialogs.TableStyle(this.MainWindow.MainSpread, processingStyle, true, true);
                    if (newStyleDlg.ShowDialog())
                    {
                        this.pivotStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
                        this.MainWindow.IsDirtied = true;
                    }
                    break;

                case NamedStyleModifyAction.Delete:
                    // Asks for confirmation, with the style name formatted into a localized
                    // message. Only Yes removes the style; the viewer is then resynchronized so
                    // the deleted entry leaves its list.
                    if (MessageBox.Show(string.Format(ResourceHelper.GetString("CONFIRM_MSG_DELETE_TABLESTYLE"), processingStyle.Name), ResourceHelper.GetString("Message_Title"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        workbook.WorkbookSet.CommandManager.Execute(PivotTableCommand.Remove(workbook, processingStyle.Name), workbook, true);
                        this.pivotStylesViewerControl.SynchorizeTableStyles(this.MainWindow.MainSpread.Workbook.TableStyles);
                        this.MainWindow.IsDirtied = true;
                    }
                    break;

                case NamedStyleModifyAction.SetAsDefault:
                    Workbook wb = (Workbook)workbook;
                    // This command runs with a null context argument, unlike the others, and marks
                    // the document changed without resynchronizing the viewer.
                    var setAsDefaultCommand = TableStyleCommand.SetAsDefault(wb, processingStyle.Name, true);
                    wb.WorkbookSet.CommandManager.Execute(setAsDefaultCommand, null, true);
                    this.MainWindow.IsDirtied = true;
                    break;
            }
        }

        #endregion

        #region code

        private void layoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
                 
        }

        /// <summary>
        /// Copies the active pivot's four style flags into the checkboxes. A pivot must be under
        /// the active cell, since the result is read without a null check.
        /// </summary>
        internal void UpdateItemState()
        {
            var pivot = this.ActivePivotTable;
            this.chkRowHeader.IsChecked = pivot.ShowTableStyleRowHeaders;
            this.chkColumnHeaders.IsChecked = pivot.ShowTableStyleColumnHeaders;
            this.chkBandedRows.IsChecked = pivot.ShowTableStyleRowStripes;
            this.chkBandedColumns.IsChecked = pivot.ShowTableStyleColumnStripes;
        }
        #endregion
    }
}
