/*
 * A WPF options panel for one pivot table. It copies the table's current settings into the tabbed
 * controls, records which options the user touches, and turns only those into a single options
 * command run through the workbook's command manager. The constructor's order matters: controls
 * are removed and localized first, then filled by SetData, and change handlers are attached only
 * afterwards, so the initial fill does not count as an edit. Execute validates the inputs, builds
 * the command from the touched options, lets the command check itself with BeforeExecute, and then
 * runs it. Keyboard handlers make the two field-list radio buttons act as one tab stop and add Alt
 * shortcuts into the error and empty-cell text boxes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.Commands.PivotTables;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class PivotTableOptions : UserControl, IDialogControl
    {
        #region [PrivateConstant]

        private const int TAB_SPACE_LEFT_RIGHT = 2;

        #endregion

        #region [PrivateField]
        /// <summary>
        /// Set after the first MeasureOverride pass, so combo box widths are fixed only once.
        /// </summary>
        private bool _measured;
        /// <summary>
        /// Backing store for the internal Value property; IDialogControl.Value does not read it.
        /// </summary>
        private object _value;
        /// <summary>
        /// Supplies the workbook whose command manager runs the options command in Execute.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// The table being edited; SetData reads from it and Execute passes it to
        /// PivotTableCommand.Options.
        /// </summary>
        private readonly IPivotTable _pivotTable;
        /// <summary>
        /// Each of the following flags belongs to one option and is set by that control's change
        /// handler. Execute copies an option into the command only if its flag is true. Apart from
        /// _pageFieldOrderChanged, which MeasureOverride clears, the flags are never reset. An
        /// option switched away and back is still sent, carrying its original value.
        /// </summary>
        private bool _mergeLabelsChanged;
        private bool _pageFieldWrapCountChanged;
        private bool _compactRowIndentChanged;
        private bool _pageFieldOrderChanged;
        private bool _displayErrorStringChanged;
        private bool _errorStringChanged;
        private bool _displayNullStringChanged;
        private bool _nullStringChanged;
        private bool _hasAutoFormatChanged;
        private bool _columnGrandChanged;
        private bool _rowGrandChanged;
        private bool _allowMultipleFiltersChanged;
        private bool _showDrillIndicatorsChanged;
        private bool _displayFieldCaptionsChanged;
        private bool _fieldListSortChanged;
        private bool _printDrillIndicatorsChanged;
        private bool _repeatItemsChanged;
        private bool _enableDrilldownChanged;
        private bool _saveDataChanged;
        private bool _refreshOnFileOpenChanged;
        private bool _summaryChanged;
        private bool _alternativeTextChanged;
        private bool _showValuesRowChanged;
        private bool _nameChanged;


        #endregion
        #region [InternalProperty]
        /// <summary>
        /// All labels, the dialog title and the message texts are looked up through this manager by
        /// resource key.
        /// </summary>
        private System.Resources.ResourceManager resourceManager
        {
            get { return UI.ResourceManagers.PivotTableOptions; }
        }

        #endregion

        /// <summary>
        /// The call order is required. Controls must exist before they are removed or labelled, and
        /// the combo box items added in LocalizeControls must exist before SetData picks an index.
        /// SetData must run before InitEvents, or filling the controls would raise change events
        /// and mark every option as edited.
        /// </summary>
        internal PivotTableOptions(BelnoRex spread, IPivotTable pivotTable)
        {
            InitializeComponent();
            UnsupportedFeatures();
            LocalizeControls();
            _spread = spread;
            _pivotTable = pivotTable;
            // The pivot table field must be assigned before this call, because SetData reads every
            // value from it.
            SetData();
            InitEvents();
            // Both spinners are parsed from their Text later by ValidateNumericBox, which checks
            // range and empty input itself.
            tabLayoutAndFormat_txtCharacter.SuppressParseTextOnLostFocus = true;
            tabLayoutAndFormat_txtReportFilter.SuppressParseTextOnLostFocus = true;
        }

        public ICommand Command { get; set; }

        /// <summary>
        /// Plain read/write holder for _value; nothing shown here reads it.
        /// </summary>
        internal object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// The dialog-interface view of Value always returns null, and assignments through it are
        /// discarded.
        /// </summary>
        object IDialogControl.Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        #region [Private Methods]

        /// <summary>
        /// Removes controls for options this panel does not apply from their tab grids. The
        /// controls stay alive as fields, so LocalizeControls can still assign their text without
        /// error.
        /// </summary>
        private void UnsupportedFeatures()
        {
            //Data
            Grid grid = ((Grid)(this.tabData.Content));
            // Each tab's Content is cast to Grid, so the XAML must keep a Grid as the direct
            // content of these tabs, or the cast throws.
            grid.Children.Remove(this.tabData_lblRetainDeletedItems);
            grid.Children.Remove(this.tabData_lblNumberOfItems);
            grid.Children.Remove(this.tabData_cbbNumberOfItems);
            grid.Children.Remove(this.tabData_lblWhatIf);
            grid.Children.Remove(this.tabData_chkEnableCellEditing);

            //Layout & Format
            grid = ((Grid)(this.tabLayoutAndFormat.Content));
            grid.Children.Remove(this.tabLayoutAndFormat_chkPreserveCellFormat);

            //Total & Filter
            grid = ((Grid)(this.tabTotalsAndFilters.Content));
            grid.Children.Remove(this.tabTotalsAndFilters_lblSorting);
            grid.Children.Remove(this.tabTotalsAndFilters_chkUseCustomList);
            grid.Children.Remove(this.tabTotalsAndFilters_chkSubtotal);

            //Display
            grid = ((Grid)(this.tabDisplay.Content));
            grid.Children.Remove(this.tabDisplay_separator1);
            grid.Children.Remove(this.tabDisplay_chkShowContext);
            grid.Children.Remove(this.tabDisplay_chkShowProp);
            grid.Children.Remove(this.tabDisplay_separator2);
            grid.Children.Remove(this.tabDisplay_chkClassicLayout);
            grid.Children.Remove(this.tabDisplay_separator3);
            grid.Children.Remove(this.tabDisplay_chkShowItemNoDataRow);
            grid.Children.Remove(this.tabDisplay_chkShowItemNoDataCol);
            grid.Children.Remove(this.tabDisplay_separator4);
            grid.Children.Remove(this.tabDisplay_chkDisplayItemLabel);
            // These margins keep spacing even among the checkboxes left on the Display tab once
            // their neighbours and separators are removed.
            this.tabDisplay_chkShowExpandCollapse.Margin = new Thickness(0, 4, 0, 4);
            this.tabDisplay_chkDisplayFieldCap.Margin = new Thickness(0, 4, 0, 4);
        }

        /// <summary>
        /// Assigns every caption from the resource manager by key. Combo box items are added here
        /// too, and their order decides what each SelectedIndex means elsewhere in the class.
        /// </summary>
        private void LocalizeControls()
        {
            //MainDialog
            this.lblTableName.Content = this.resourceManager.GetString("lblTableName.Text");

            //Tab
            this.tabPrinting.Header = this.resourceManager.GetString("tabPrinting.Text");
            this.tabData.Header = this.resourceManager.GetString("tabData.Text");
            this.tabAltText.Header = this.resourceManager.GetString("tabAltText.Text");
            this.tabLayoutAndFormat.Header = this.resourceManager.GetString("tabLayoutAndFormat.Text");
            this.tabTotalsAndFilters.Header = this.resourceManager.GetString("tabTotalsAndFilters.Text");
            this.tabDisplay.Header = this.resourceManager.GetString("tabDisplay.Text");

            // Printing
            this.tabPrinting_lblPrinting.Text = this.resourceManager.GetString("tabPrinting_lblPrinting.Text");
            this.tabPrinting_chkPrintExpandCollapse.Content = this.resourceManager.GetString("tabPrinting_chkPrintExpandCollapse.Text");

            // Data
            this.tabData_lblPivotTableData.Text = this.resourceManager.GetString("tabData_lblPivotTableData.Text");
            this.tabData_chkRefreshData.Content = this.resourceManager.GetString("tabData_chkRefreshData.Text");
            this.tabData_lblRetainDeletedItems.Text = this.resourceManager.GetString("tabData_lblRetainDeletedItems.Text");
            this.tabData_lblNumberOfItems.Content = this.resourceManager.GetString("tabData_lblNumberOfItems.Text");
            // Three items are added in a fixed order, so the indexes are 0, 1 and 2.
            this.tabData_cbbNumberOfItems.Items.Add(this.resourceManager.GetString("tabData_cbbNumberOfItems.Automatic.Text"));
            this.tabData_cbbNumberOfItems.Items.Add(this.resourceManager.GetString("tabData_cbbNumberOfItems.None.Text"));
            this.tabData_cbbNumberOfItems.Items.Add(this.resourceManager.GetString("tabData_cbbNumberOfItems.Max.Text"));
            this.tabData_lblWhatIf.Text = this.resourceManager.GetString("tabData_lblWhatIf.Text");
            this.tabData_chkEnableCellEditing.Content = this.resourceManager.GetString("tabData_chkEnableCellEditing.Text");

            // Alt Text
            this.tabAltText_lblTitle.Content = this.resourceManager.GetString("tabAltText_lblTitle.Text");
            this.tabAltText_lblDescription.Content = this.resourceManager.GetString("tabAltText_lblDescription.Text");
            this.tabAltText_lblInformation.Text = this.resourceManager.GetString("tabAltText_lblInformation.Text");

            // Layout And Format 
            this.tabLayoutAndFormat_lblLayout.Text = this.resourceManager.GetString("tabLayoutAndFormat_lblLayout.Text");
            this.tabLayoutAndFormat_chkMergeAndCenter.Content = this.resourceManager.GetString("tabLayoutAndFormat_chkMergeAndCenter.Text");
            this.tabLayoutAndFormat_lblCharacter.Content = this.resourceManager.GetString("tabLayoutAndFormat_lblCharacter.Text");
            this.tabLayoutAndFormat_lblCharacterSuffix.Content = this.resourceManager.GetString("tabLayoutAndFormat_lblCharacterSuffix.Text");
            this.tabLayoutAndFormat_lblDisplayField.Content = this.resourceManager.GetString("tabLayoutAndFormat_lblDisplayField.Text");
            // Index 0 must be the down-then-over entry and index 1 over-then-down. SetData and
            // Execute both map the selection by that position.
            this.tabLayoutAndFormat_cbbDisplayField.Items.Add(this.resourceManager.GetString("tabLayoutAndFormat_cbbDisplayField.DownThenOver.Text"));
            this.tabLayoutAndFormat_cbbDisplayField.Items.Add(this.resourceManager.GetString("tabLayoutAndFormat_cbbDisplayField.OverThenDown.Text"));
            // The column form of the label is the starting text. SetData calls
            // UpdateReportFilterText again once the real order is known.
            this.tabLayoutAndFormat_lblReportFilter.Content = this.resourceManager.GetString("tabLayoutAndFormat_lblReportFilter_Col.Text");
            this.tabLayoutAndFormat_lblFormat.Text = this.resourceManager.GetString("tabLayoutAndFormat_lblFormat.Text");
            this.tabLayoutAndFormat_chkForError.Content = this.resourceManager.GetString("tabLayoutAndFormat_chkForError.Text");
            this.tabLayoutAndFormat_chkForEmpty.Content = this.resourceManager.GetString("tabLayoutAndFormat_chkForEmpty.Text");
            this.tabLayoutAndFormat_chkAutoFitCol.Content = this.resourceManager.GetString("tabLayoutAndFormat_chkAutoFitCol.Text");
            this.tabLayoutAndFormat_chkPreserveCellFormat.Content = this.resourceManager.GetString("tabLayoutAndFormat_chkPreserveCellFormat.Text");

            // Totals And Filters
            this.tabTotalsAndFilters_lblGrandTotals.Text = this.resourceManager.GetString("tabTotalsAndFilters_lblGrandTotals.Text");
            this.tabTotalsAndFilters_chkShowForRows.Content = this.resourceManager.GetString("tabTotalsAndFilters_chkShowForRows.Text");
            this.tabTotalsAndFilters_chkShowForCols.Content = this.resourceManager.GetString("tabTotalsAndFilters_chkShowForCols.Text");
            this.tabTotalsAndFilters_lblFilters.Text = this.resourceManager.GetString("tabTotalsAndFilters_lblFilters.Text");
            this.tabTotalsAndFilters_chkSubtotal.Content = this.resourceManager.GetString("tabTotalsAndFilters_chkSubtotal.Text");
            this.tabTotalsAndFilters_chkAllowMultipleFilters.Content = this.resourceManager.GetString("tabTotalsAndFilters_chkAllowMultipleFilters.Text");
            this.tabTotalsAndFilters_lblSorting.Text = this.resourceManager.GetString("tabTotalsAndFilters_lblSorting.Text");
            this.tabTotalsAndFilters_chkUseCustomList.Content = this.resourceManager.GetString("tabTotalsAndFilters_chkUseCustomList.Text");

            // Display
            this.tabDisplay_lblDisplay.Text = this.resourceManager.GetString("tabDisplay_lblDisplay.Text");
            this.tabDisplay_chkShowExpandCollapse.Content = this.resourceManager.GetString("tabDisplay_chkShowExpandCollapse.Text");
            this.tabDisplay_chkShowContext.Content = this.resourceManager.GetString("tabDisplay_chkShowContext.Text");
            this.tabDisplay_chkShowProp.Content = this.resourceManager.GetString("tabDisplay_chkShowProp.Text");
            this.tabDisplay_chkDisplayFieldCap.Content = this.resourceManager.GetString("tabDisplay_chkDisplayFieldCap.Text");
            this.tabDisplay_chkClassicLayout.Content = this.resourceManager.GetString("tabDisplay_chkClassicLayout.Text");
            this.tabDisplay_chkShowValuesRow.Content = this.resourceManager.GetString("tabDisplay_chkShowValuesRow.Text");
            this.tabDisplay_chkShowItemNoDataRow.Content = this.resourceManager.GetString("tabDisplay_chkShowItemNoDataRow.Text");
            this.tabDisplay_chkShowItemNoDataCol.Content = this.resourceManager.GetString("tabDisplay_chkShowItemNoDataCol.Text");
            this.tabDisplay_chkDisplayItemLabel.Content = this.resourceManager.GetString("tabDisplay_chkDisplayItemLabel.Text");
            this.tabDisplay_lblFieldList.Text = this.resourceManager.GetString("tabDisplay_lblFieldList.Text");
            this.tabDisplay_rdoSortA2Z.Content = this.resourceManager.GetString("tabDisplay_rdoSortA2Z.Text");
            this.tabDisplay_rdoSortInSourceOrder.Content = this.resourceManager.GetString("tabDisplay_rdoSortInSourceOrder.Text");
        }

        /// <summary>
        /// Copies the pivot table's current values into the controls. It runs before handlers are
        /// attached, so no change flag is set here.
        /// </summary>
        private void SetData()
        {
            //Main
            txtTableName.Text = _pivotTable.Name;

            //Layout And Format
            tabLayoutAndFormat_chkMergeAndCenter.IsChecked = _pivotTable.MergeLabels;
            tabLayoutAndFormat_txtCharacter.Value = _pivotTable.CompactRowIndent;
            // Any order other than DownThenOver selects index 1, over-then-down.
            tabLayoutAndFormat_cbbDisplayField.SelectedIndex = _pivotTable.PageFieldOrder == GrapeCity.Spreadsheet.Printing.Order.DownThenOver ? 0 : 1;
            // Called after the selection is set, so the label matches the table's order, not the
            // default column text.
            UpdateReportFilterText();
            tabLayoutAndFormat_txtReportFilter.Value = _pivotTable.PageFieldWrapCount;
            tabLayoutAndFormat_chkForError.IsChecked = _pivotTable.DisplayErrorString;
            tabLayoutAndFormat_txtForError.Text = _pivotTable.ErrorString;
            tabLayoutAndFormat_chkForEmpty.IsChecked = _pivotTable.DisplayNullString;
            tabLayoutAndFormat_txtForEmpty.Text = _pivotTable.NullString;
            tabLayoutAndFormat_chkAutoFitCol.IsChecked = _pivotTable.HasAutoFormat;

            //Totals And Filters
            tabTotalsAndFilters_chkShowForCols.IsChecked = _pivotTable.ColumnGrand;
            tabTotalsAndFilters_chkShowForRows.IsChecked = _pivotTable.RowGrand;
            tabTotalsAndFilters_chkAllowMultipleFilters.IsChecked = _pivotTable.AllowMultipleFilters;

            // Display
            tabDisplay_chkShowExpandCollapse.IsChecked = _pivotTable.ShowDrillIndicators;
            tabDisplay_chkDisplayFieldCap.IsChecked = _pivotTable.DisplayFieldCaptions;
            tabDisplay_chkShowValuesRow.IsChecked = _pivotTable.ShowValuesRow;
            // Exactly one of the two radio buttons is checked. The ascending flag picks sort
            // A-to-Z, otherwise sort in source order.
            if (_pivotTable.FieldListSortAscending)
            {
                tabDisplay_rdoSortA2Z.IsChecked = true;
            }
            else
            {
                tabDisplay_rdoSortInSourceOrder.IsChecked = true;
            }

            // Printing
            tabPrinting_chkPrintExpandCollapse.IsChecked = _pivotTable.PrintDrillIndicators;

            // Data
            tabData_chkRefreshData.IsChecked = _pivotTable.PivotCache.RefreshOnFileOpen;

            // Alt Text
            tabAltText_txtDescription.Text = _pivotTable.Summary;
            tabAltText_txtTitle.Text = _pivotTable.AlternativeText;

            // The CheckedChanged handlers normally keep these text boxes enabled in step with
            // their checkboxes. Those handlers are not attached yet, so the starting state is set
            // directly here.
            this.tabLayoutAndFormat_txtForError.IsEnabled = this.tabLayoutAndFormat_chkForError.IsChecked == true;
            this.tabLayoutAndFormat_txtForEmpty.IsEnabled = this.tabLayoutAndFormat_chkForEmpty.IsChecked == true;
        }
        #endregion

        #region [Event]
        /// <summary>
        /// Subscribes the change handlers that set the dirty flags, plus the keyboard and
        /// enable-state handlers. This must be called only after SetData.
        /// </summary>
        private void InitEvents()
        {
            this.PreviewKeyDown += PivotTableOptions_PreviewKeyDown;
            this.txtTableName.TextChanged += TxtTableName_TextChanged;
            // Turning classic layout on disables the values-row checkbox; see
            // TabDisplay_chkClassicLayout_CheckedChanged.
            this.tabDisplay_chkClassicLayout.Checked += TabDisplay_chkClassicLayout_CheckedChanged;
            this.tabDisplay_chkClassicLayout.Unchecked += TabDisplay_chkClassicLayout_CheckedChanged;
            // The Preview handlers on both radio buttons replace the default arrow-key and Tab
            // behaviour for this pair.
            this.tabDisplay_rdoSortA2Z.PreviewGotKeyboardFocus += TabDisplay_rdoSortA2Z_PreviewGotKeyboardFocus;
            this.tabDisplay_rdoSortA2Z.PreviewKeyDown += TabDisplay_rdoSortA2Z_PreviewKeyDown;
            this.tabDisplay_rdoSortInSourceOrder.PreviewGotKeyboardFocus += TabDisplay_rdoSortInSourceOrder_PreviewGotKeyboardFocus;
            this.tabDisplay_rdoSortInSourceOrder.PreviewKeyDown += TabDisplay_rdoSortInSourceOrder_PreviewKeyDown;
            this.tabLayoutAndFormat_chkMergeAndCenter.Checked += TabLayoutAndFormat_chkMergeAndCenter_CheckedChanged;
            this.tabLayoutAndFormat_chkMergeAndCenter.Unchecked += TabLayoutAndFormat_chkMergeAndCenter_CheckedChanged;
            this.tabLayoutAndFormat_txtCharacter.ValueChanged += TabLayoutAndFormat_txtCharacter_ValueChanged;
            this.tabLayoutAndFormat_cbbDisplayField.SelectionChanged += TabLayoutAndFormat_cbbDisplayField_SelectionChanged;
            this.tabLayoutAndFormat_txtReportFilter.ValueChanged += TabLayoutAndFormat_txtReportFilter_ValueChanged;
            this.tabLayoutAndFormat_chkForError.Checked += TabLayoutAndFormat_chkForError_CheckedChanged;
            this.tabLayoutAndFormat_chkForError.Unchecked += TabLayoutAndFormat_chkForError_CheckedChanged;
            this.tabLayoutAndFormat_txtForError.TextChanged += TabLayoutAndFormat_txtForError_TextChanged;
            this.tabLayoutAndFormat_chkForEmpty.Checked += TabLayoutAndFormat_chkForEmpty_CheckedChanged;
            this.tabLayoutAndFormat_chkForEmpty.Unchecked += TabLayoutAndFormat_chkForEmpty_CheckedChanged;
            this.tabLayoutAndFormat_txtForEmpty.TextChanged += TabLayoutAndFormat_txtForEmpty_TextChanged;
            this.tabLayoutAndFormat_chkAutoFitCol.Checked += TabLayoutAndFormat_chkAutoFitCol_CheckedChanged;
            this.tabLayoutAndFormat_chkAutoFitCol.Unchecked += TabLayoutAndFormat_chkAutoFitCol_CheckedChanged;

            this.tabTotalsAndFilters_chkShowForCols.Checked += TabTotalsAndFilters_chkShowForCols_CheckedChanged;
            this.tabTotalsAndFilters_chkShowForCols.Unchecked += TabTotalsAndFilters_chkShowForCols_CheckedChanged;
            this.tabTotalsAndFilters_chkShowForRows.Checked += TabTotalsAndFilters_chkShowForRows_CheckedChanged;
            this.tabTotalsAndFilters_chkShowForRows.Unchecked += TabTotalsAndFilters_chkShowForRows_CheckedChanged;
            this.tabTotalsAndFilters_chkAllowMultipleFilters.Checked += TabTotalsAndFilters_chkAllowMultipleFilters_CheckedChanged;
            this.tabTotalsAndFilters_chkAllowMultipleFilters.Unchecked += TabTotalsAndFilters_chkAllowMultipleFilters_CheckedChanged;

            this.tabDisplay_chkShowExpandCollapse.Checked += TabDisplay_chkShowExpandCollapse_CheckedChanged;
            this.tabDisplay_chkShowExpandCollapse.Unchecked += TabDisplay_chkShowExpandCollapse_CheckedChanged;
            this.tabDisplay_chkDisplayFieldCap.Checked += TabDisplay_chkDisplayFieldCap_CheckedChanged;
            this.tabDisplay_chkDisplayFieldCap.Unchecked += TabDisplay_chkDisplayFieldCap_CheckedChanged;
            this.tabDisplay_chkShowValuesRow.Checked += TabDisplay_chkShowValuesRow_CheckedChanged;
            this.tabDisplay_chkShowValuesRow.Unchecked += TabDisplay_chkShowValuesRow_CheckedChanged;
            // Both buttons raise Checked or Unchecked on a switch, but they set the same single
            // flag.
            this.tabDisplay_rdoSortA2Z.Checked += FieldListSortAscendingChanged;
            this.tabDisplay_rdoSortA2Z.Unchecked += FieldListSortAscendingChanged;
            this.tabDisplay_rdoSortInSourceOrder.Checked += FieldListSortAscendingChanged;
            this.tabDisplay_rdoSortInSourceOrder.Unchecked += FieldListSortAscendingChanged;
            this.tabDisplay_chkClassicLayout.Checked += TabDisplay_chkClassicLayout_CheckedChanged;
            this.tabDisplay_chkClassicLayout.Unchecked += TabDisplay_chkClassicLayout_CheckedChanged;

            this.tabPrinting_chkPrintExpandCollapse.Checked += TabPrinting_chkPrintExpandCollapse_CheckedChanged;
            this.tabPrinting_chkPrintExpandCollapse.Unchecked += TabPrinting_chkPrintExpandCollapse_CheckedChanged;

            this.tabData_chkRefreshData.Checked += TabData_chkRefreshData_CheckedChanged;
            this.tabData_chkRefreshData.Unchecked += TabData_chkRefreshData_CheckedChanged;

            // The description box feeds Summary and the title box feeds AlternativeText.
            this.tabAltText_txtDescription.TextChanged += TabAltText_rtxDescription_TextChanged;
            this.tabAltText_txtTitle.TextChanged += TabAltText_txtTitle_TextChanged;
        }

        /// <summary>
        /// Marks the name as edited. Execute sends the new name only when this flag is set, and
        /// ValidateValue rejects an empty name first.
        /// </summary>
        private void TxtTableName_TextChanged(object sender, EventArgs e)
        {
            _nameChanged = true;
        }

        /// <summary>
        /// Up or Down on the source-order button checks the A-to-Z button and moves focus there.
        /// Marking the key handled stops the default navigation, so with two buttons the arrows
        /// simply toggle between them.
        /// </summary>
        private void TabDisplay_rdoSortInSourceOrder_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                this.tabDisplay_rdoSortA2Z.IsChecked = true;
                e.KeyboardDevice.Focus(this.tabDisplay_rdoSortA2Z);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keeps the radio pair as a single tab stop on the checked button. If this button is
        /// already checked, focus lands normally. If focus arrives from the sibling, it is passed
        /// on in the Tab direction, backwards when Shift is held. Otherwise it is redirected to the
        /// sibling.
        /// </summary>
        private void TabDisplay_rdoSortInSourceOrder_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tabDisplay_rdoSortInSourceOrder.IsChecked == true)
            {
                return;
            }
            // With Alt held, the focus change is let through unchanged, for example for an
            // access-key jump.
            bool tabKeyPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
            if (tabKeyPressed)
            {
                return;
            }
            // Example: Tab pressed while A-to-Z is checked and focused reaches this unchecked
            // button, so focus moves on to the next control instead.
            if (e.OldFocus == this.tabDisplay_rdoSortA2Z)
            {
                FocusNavigationDirection direction = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
                (sender as UIElement)?.MoveFocus(new TraversalRequest(direction));
                e.Handled = true;
                return;
            }
            // Focus arriving from elsewhere while this button is unchecked is sent to the sibling,
            // which is then the checked one.
            this.tabDisplay_rdoSortA2Z.Focus();
            e.Handled = true;
        }

        private void TabDisplay_rdoSortA2Z_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                this.tabDisplay_rdoSortInSourceOrder.IsChecked = true;
                e.KeyboardDevice.Focus(this.tabDisplay_rdoSortInSourceOrder);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirror of the source-order focus handler, with the two buttons' roles swapped.
        /// </summary>
        private void TabDisplay_rdoSortA2Z_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tabDisplay_rdoSortA2Z.IsChecked == true)
            {
                return;
            }
            bool tabKeyPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
            if (tabKeyPressed)
            {
                return;
            }
            if (e.OldFocus == this.tabDisplay_rdoSortInSourceOrder)
            {
                FocusNavigationDirection direction = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
                (sender as UIElement)?.MoveFocus(new TraversalRequest(direction));
                e.Handled = true;
                return;
            }
            this.tabDisplay_rdoSortInSourceOrder.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Alt+E and Alt+S on the whole panel jump from the error and empty-cell checkboxes into
        /// their text boxes. While Alt is down, WPF reports the pressed letter in SystemKey, not in
        /// Key.
        /// </summary>
        private void PivotTableOptions_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftAlt))
            {
                // Only the left Alt key is checked, so right Alt does not trigger these shortcuts.
                switch (e.SystemKey)
                {
                    case Key.E:
                        e.Handled = HandleShortcut(this.tabLayoutAndFormat_chkForError, this.tabLayoutAndFormat_txtForError);
                        break;
                    case Key.S:
                        e.Handled = HandleShortcut(this.tabLayoutAndFormat_chkForEmpty, this.tabLayoutAndFormat_txtForEmpty);
                        break;
                }
            }
        }

        /// <summary>
        /// Moves focus to the text box and selects its text only when the checkbox already has
        /// focus and is checked. Returning false leaves the key unhandled, so normal access-key
        /// processing still runs.
        /// </summary>
        private bool HandleShortcut(CheckBox checkBox, TextBox textBox)
        {
            if (checkBox.IsFocused)
            {
                if (checkBox.IsChecked == true)
                {
                    textBox.Focus();
                    textBox.SelectAll();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the label for the filter-fields-per-line spinner from the selected order. Index
        /// 0, down-then-over, uses the column text; any other index uses the row text.
        /// </summary>
        private void UpdateReportFilterText()
        {
            if (tabLayoutAndFormat_cbbDisplayField.SelectedIndex == 0)
            {
                this.tabLayoutAndFormat_lblReportFilter.Content = this.resourceManager.GetString("tabLayoutAndFormat_lblReportFilter_Col.Text");
            }
            else
            {
                this.tabLayoutAndFormat_lblReportFilter.Content = this.resourceManager.GetString("tabLayoutAndFormat_lblReportFilter_Row.Text");
            }
        }

        /// <summary>
        /// Also raised by MeasureComboboxWidth as it cycles the selection. MeasureOverride clears
        /// this flag afterwards.
        /// </summary>
        private void TabLayoutAndFormat_cbbDisplayField_SelectionChanged(object sender, EventArgs e)
        {
            _pageFieldOrderChanged = true;
            UpdateReportFilterText();
        }

        /// <summary>
        /// Values-row is disabled whenever classic layout is checked. A null (indeterminate) state
        /// counts as not checked.
        /// </summary>
        private void TabDisplay_chkClassicLayout_CheckedChanged(object sender, RoutedEventArgs e)
        {
            this.tabDisplay_chkShowValuesRow.IsEnabled = this.tabDisplay_chkClassicLayout.IsChecked != true;
        }


        /// <summary>
        /// Besides marking the option, this keeps the empty-cell text box editable only while its
        /// checkbox is checked.
        /// </summary>
        private void TabLayoutAndFormat_chkForEmpty_CheckedChanged(object sender, RoutedEventArgs e)
        {
            _displayNullStringChanged = true;
            this.tabLayoutAndFormat_txtForEmpty.IsEnabled = this.tabLayoutAndFormat_chkForEmpty.IsChecked == true;
        }

        private void TabLayoutAndFormat_chkForError_CheckedChanged(object sender, RoutedEventArgs e)
        {
            _displayErrorStringChanged = true;
            this.tabLayoutAndFormat_txtForError.IsEnabled = this.tabLayoutAndFormat_chkForError.IsChecked == true;
        }

        /// <summary>
        /// Text edits are tracked apart from the checkbox, so Execute can send the string without
        /// the display flag and the other way round.
        /// </summary>
        private void TabLayoutAndFormat_txtForEmpty_TextChanged(object sender, EventArgs e)
        {
            _nullStringChanged = true;
        }

        private void TabLayoutAndFormat_txtForError_TextChanged(object sender, EventArgs e)
        {
            _errorStringChanged = true;
        }

        private void TabLayoutAndFormat_chkAutoFitCol_CheckedChanged(object sender, EventArgs e)
        {
            _hasAutoFormatChanged = true;
        }

        private void TabAltText_txtTitle_TextChanged(object sender, EventArgs e)
        {
            _alternativeTextChanged = true;
        }

        private void TabAltText_rtxDescription_TextChanged(object sender, EventArgs e)
        {
            _summaryChanged = true;
        }

        private void TabData_chkRefreshData_CheckedChanged(object sender, EventArgs e)
        {
            _refreshOnFileOpenChanged = true;
        }

        /// <summary>
        /// Sets a flag that Execute does not read; it has no effect on the command built there.
        /// </summary>
        private void TabData_chkEnableShowDetail_CheckedChanged(object sender, EventArgs e)
        {
            _enableDrilldownChanged = true;
        }


        /// <summary>
        /// Has no body, so calling it changes no state.
        /// </summary>
        private void TabPrinting_chkPrintTitle_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void TabPrinting_chkRepeatRowLabels_CheckedChanged(object sender, EventArgs e)
        {
            _repeatItemsChanged = true;
        }

        private void TabPrinting_chkPrintExpandCollapse_CheckedChanged(object sender, EventArgs e)
        {
            _printDrillIndicatorsChanged = true;
        }


        /// <summary>
        /// One flag covers both radio buttons. Execute reads the choice from the A-to-Z button
        /// alone.
        /// </summary>
        private void FieldListSortAscendingChanged(object sender, EventArgs e)
        {
            _fieldListSortChanged = true;
        }

        private void TabDisplay_chkDisplayFieldCap_CheckedChanged(object sender, EventArgs e)
        {
            _displayFieldCaptionsChanged = true;
        }

        private void TabDisplay_chkShowExpandCollapse_CheckedChanged(object sender, EventArgs e)
        {
            _showDrillIndicatorsChanged = true;
        }

        private void TabDisplay_chkShowValuesRow_CheckedChanged(object sender, RoutedEventArgs e)
        {
            _showValuesRowChanged = true;
        }

        private void TabTotalsAndFilters_chkAllowMultipleFilters_CheckedChanged(object sender, EventArgs e)
        {
            _allowMultipleFiltersChanged = true;
        }

        /// <summary>
        /// Set by the spinner's ValueChanged. Execute casts the spinner value to int when it builds
        /// the command.
        /// </summary>
        private void TabLayoutAndFormat_txtCharacter_ValueChanged(object sender, EventArgs e)
        {
            _compactRowIndentChanged = true;
        }

        private void TabLayoutAndFormat_txtReportFilter_ValueChanged(object sender, EventArgs e)
        {
            _pageFieldWrapCountChanged = true;
        }

        private void TabLayoutAndFormat_chkMergeAndCenter_CheckedChanged(object sender, EventArgs e)
        {
            _mergeLabelsChanged = true;
        }

        private void TabTotalsAndFilters_chkShowForRows_CheckedChanged(object sender, EventArgs e)
        {
            _rowGrandChanged = true;
        }

        private void TabTotalsAndFilters_chkShowForCols_CheckedChanged(object sender, EventArgs e)
        {
            _columnGrandChanged = true;
        }

        private void TabData_chkSaveSourceData_CheckedChanged(object sender, EventArgs e)
        {
            _saveDataChanged = true;
        }
        #endregion

        #region PublicMethod

        /// <summary>
        /// Checks inputs in a fixed order (name, indent spinner, filter-count spinner) and stops at
        /// the first failure. Each failing check shows its own message and moves focus to the bad
        /// control.
        /// </summary>
        public bool ValidateValue()
        {
            if (this.txtTableName.Text.Length == 0)
            {
                MessageBox.Show(this.resourceManager.GetString("InvalidPivotTableName"), UI.ResourceManagers.Constants.DefaultDialogTitle);
                this.txtTableName.Focus();
                return false;
            }
            // An empty indent box is not an error: ValidateNumericBox fills it with 1 and accepts
            // it.
            if (!ValidateNumericBox(this.tabLayoutAndFormat_txtCharacter, 1))
            {
                return false;
            }
            // With NaN as the default, an empty filter-count box gets no fill-in. It fails the
            // integer parse and shows the range message.
            if (!ValidateNumericBox(this.tabLayoutAndFormat_txtReportFilter, double.NaN))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts the spinner text only if it parses as an int within the spinner's Minimum and
        /// Maximum. Example: with min 0 and max 255, "300" and "1.5" both fail, and the message is
        /// formatted with 0 and 255. A non-NaN default is written into an empty box and counts as
        /// valid.
        /// </summary>
        private bool ValidateNumericBox(Spinner spinner, double defaultValueWhenEmpty = double.NaN)
        {
            // NaN marks "no default", so only a real number triggers the empty-text fill-in.
            if (String.IsNullOrEmpty(spinner.Text) && !Double.IsNaN(defaultValueWhenEmpty))
            {
                spinner.Value = defaultValueWhenEmpty;
                return true;
            }
            double max = spinner.Maximum;
            double min = spinner.Minimum;
            int currentValue;
            // The parse uses the text, not the spinner's Value, so whatever is typed is what gets
            // checked.
            bool success = int.TryParse(spinner.Text, out currentValue);
            if (!success || currentValue > max || currentValue < min)
            {
                spinner.Focus();
                spinner.SelectAll();
                MessageBox.Show(String.Format(this.resourceManager.GetString("invalidMessageForNumbericBox"), min, max),
                    UI.ResourceManagers.Constants.DefaultDialogTitle);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when validation passes, the command's own BeforeExecute check
        /// succeeds, and the command has been handed to the command manager. Validation failures
        /// and BeforeExecute failures both return false after showing a message.
        /// </summary>
        public bool Execute()
        {
            if (ValidateValue())
            {
                // A new options command bound to this pivot table. Only properties whose dirty
                // flag is set are assigned below, so untouched options are not given values.
                var pivotTableOptionsCommand = PivotTableCommand.Options(this._pivotTable);
                if (_nameChanged)
                {
                    pivotTableOptionsCommand.Name = this.txtTableName.Text;
                }
                if (_mergeLabelsChanged)
                {
                    pivotTableOptionsCommand.MergeLabels = this.tabLayoutAndFormat_chkMergeAndCenter.IsChecked;
                }
                if (_compactRowIndentChanged)
                {
                    pivotTableOptionsCommand.CompactRowIndent = (int)this.tabLayoutAndFormat_txtCharacter.Value;
                }
                if (_pageFieldOrderChanged)
                {
                    // The inverse of the mapping in SetData: index 0 is DownThenOver, anything
                    // else OverThenDown.
                    pivotTableOptionsCommand.PageFieldOrder = this.tabLayoutAndFormat_cbbDisplayField.SelectedIndex == 0 ? GrapeCity.Spreadsheet.Printing.Order.DownThenOver : GrapeCity.Spreadsheet.Printing.Order.OverThenDown;
                }
                if (_pageFieldWrapCountChanged)
                {
                    pivotTableOptionsCommand.PageFieldWrapCount = (int)this.tabLayoutAndFormat_txtReportFilter.Value;
                }
                if (_displayErrorStringChanged)
                {
                    pivotTableOptionsCommand.DisplayErrorString = this.tabLayoutAndFormat_chkForError.IsChecked;
                }
                if (_errorStringChanged)
                {
                    pivotTableOptionsCommand.ErrorString = this.tabLayoutAndFormat_txtForError.Text;
                }
                if (_displayNullStringChanged)
                {
                    pivotTableOptionsCommand.DisplayNullString = this.tabLayoutAndFormat_chkForEmpty.IsChecked;
                }
                if (_nullStringChanged)
                {
                    pivotTableOptionsCommand.NullString = this.tabLayoutAndFormat_txtForEmpty.Text;
                }
                if (_hasAutoFormatChanged)
                {
                    pivotTableOptionsCommand.HasAutoFormat = this.tabLayoutAndFormat_chkAutoFitCol.IsChecked;
                }
                if (_columnGrandChanged)
                {
                    pivotTableOptionsCommand.ColGrand = this.tabTotalsAndFilters_chkShowForCols.IsChecked;
                }
                if (_rowGrandChanged)
                {
                    pivotTableOptionsCommand.RowGrand = this.tabTotalsAndFilters_chkShowForRows.IsChecked;
                }
                if (_allowMultipleFiltersChanged)
                {
                    pivotTableOptionsCommand.AllowMultipleFilters = this.tabTotalsAndFilters_chkAllowMultipleFilters.IsChecked;
                }
                if (_showDrillIndicatorsChanged)
                {
                    pivotTableOptionsCommand.ShowDrillIndicators = this.tabDisplay_chkShowExpandCollapse.IsChecked;
                }
                if (_displayFieldCaptionsChanged)
                {
                    pivotTableOptionsCommand.DisplayFieldCaptions = this.tabDisplay_chkDisplayFieldCap.IsChecked;
                }
                if (_showValuesRowChanged)
                {
                    pivotTableOptionsCommand.ShowValuesRow = this.tabDisplay_chkShowValuesRow.IsChecked;
                }
                // The A-to-Z button's checked state alone gives the ascending value; the
                // source-order button is not read.
                if (_fieldListSortChanged)
                {
                    pivotTableOptionsCommand.FieldListSortAscending = this.tabDisplay_rdoSortA2Z.IsChecked;
                }
                if (_printDrillIndicatorsChanged)
                {
                    pivotTableOptionsCommand.PrintDrillIndicators = this.tabPrinting_chkPrintExpandCollapse.IsChecked;
                }
                if (_refreshOnFileOpenChanged)
                {
                    pivotTableOptionsCommand.RefreshOnFileOpen = this.tabData_chkRefreshData.IsChecked;
                }

                if (_summaryChanged)
                {
                    pivotTableOptionsCommand.Summary = this.tabAltText_txtDescription.Text;
                }
                if (_alternativeTextChanged)
                {
                    pivotTableOptionsCommand.AlternativeText = this.tabAltText_txtTitle.Text;
                }

                // The command's own check runs before it is executed; its result decides between
                // running the command and warning.
                var result = pivotTableOptionsCommand.BeforeExecute();
                if (result.Success)
                {
                    // Execution goes through the workbook set's command manager, not by changing
                    // the pivot table directly.
                    _spread.Workbook.WorkbookSet.CommandManager.Execute(pivotTableOptionsCommand, _spread.Workbook, true);
                    return true;
                }
                else
                {
                    // On failure, the result's CustomData is shown as the warning text, and the
                    // panel reports failure so the caller can keep it open.
                    MessageBox.Show(result.CustomData.ToString(), UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            // Reached when ValidateValue fails; nothing is executed.
            return false;
        }

        #region [IDialogControl]
        /// <summary>
        /// Sets the host window's title from the "$this.Text" resource and removes its icon. A null
        /// dialog is ignored.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                dialog.Title = this.resourceManager.GetString("$this.Text");
                IconHelper.RemoveIcon(dialog);
            }
        }

        /// <summary>
        /// Nothing needs releasing when the host window closes.
        /// </summary>
        void IDialogControl.OnClosing()
        {
        }

        #endregion

        /// <summary>
        /// Puts focus in the name box with its text selected, so typing replaces the current name.
        /// </summary>
        public void OnShown()
        {
            this.txtTableName.Focus();
            this.txtTableName.SelectAll();
        }

        #endregion
        /// <summary>
        /// On the first measure pass only, widens both combo boxes to fit their longest item.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (!_measured)
            {
                MeasureComboboxWidth(this.tabLayoutAndFormat_cbbDisplayField, availableSize);
                MeasureComboboxWidth(this.tabData_cbbNumberOfItems, availableSize);
                // Measuring cycles each combo box's selection, which fires its SelectionChanged
                // handler. Clearing the flag here keeps that internal cycling from counting as a
                // user edit of the page field order.
                _pageFieldOrderChanged = false;
                _measured = true;
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Selects each item in turn, measures the combo box, and keeps the widest DesiredSize. The
        /// width is then fixed so the box does not resize with the selection. Example: item widths
        /// of 120 and 150 give a fixed Width of 150.
        /// </summary>
        private void MeasureComboboxWidth(ComboBox combobox, Size availableSize)
        {
            double maxWidth = 0;
            int cacheIndex = combobox.SelectedIndex;
            // The selection has to change for each item, because the closed combo box measures
            // only the selected item's content.
            for (int i = 0, count = combobox.Items.Count; i < count; ++i)
            {
                combobox.SelectedIndex = i;
                combobox.Measure(availableSize);
                maxWidth = Math.Max(maxWidth, combobox.DesiredSize.Width);
            }
            // Restores the earlier selection after the loop, which raises SelectionChanged once
            // more.
            combobox.SelectedIndex = cacheIndex;
            combobox.Width = maxWidth;
        }
    }
}
