/*
 * A WPF dialog body that lets the user sort a pivot table's field by the values in the selected
 * pivot cell, picking ascending or descending order and a top-to-bottom or left-to-right
 * direction. The constructor stores the sheet control, pivot table and cell, and picks an initial
 * orientation. It then presets and enables the radio buttons from the cell type and any existing
 * auto-sort order, localizes the labels and builds a description sentence. Each radio change
 * updates the orientation field and rebuilds the description. Execute asks
 * PivotTableHelper.GetSortData for the field and data-field indexes and runs a SortField command
 * through the workbook set's command manager.
 */
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.API.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    /// <summary>
    /// PivotTableSortByValue.xaml 的交互逻辑
    /// </summary>
    public partial class PivotTableSortByValue : UserControl, IDialogControl
    {
        /// <summary>
        /// The pivot table, cell and sheet control are assigned only by the three-argument
        /// constructor; the parameterless one leaves them null, so loading, describing and Execute
        /// all need that constructor.
        /// </summary>
        private IPivotTable _pivotTable = null!;
        private IPivotCell _pivotCell = null!;
        private BelnoRex _spread = null!;
        /// <summary>
        /// Direction used by GetSortData in both LoadDescription and Execute; changed only by the
        /// direction radio buttons after construction.
        /// </summary>
        private SortOrientation _sortOrientation;
        private DesignerDialog _designerDialog = null!;
        public PivotTableSortByValue()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates the radio buttons
        /// and labels before the load step touches them.
        /// </summary>
        public PivotTableSortByValue(BelnoRex spread, IPivotTable pivotTable, IPivotCell pivotCell) : this()
        {
            this._spread = spread;
            this._pivotTable = pivotTable;
            this._pivotCell = pivotCell;
            // Starts with RowSort when the table has any row field, otherwise ColumnSort; for
            // example, a table with only column fields starts with ColumnSort.
            this._sortOrientation = (pivotTable.RowFields.Count > 0) ? SortOrientation.RowSort : SortOrientation.ColumnSort;
            this.PivotTableSortByValue_Load();
        }
        /// <summary>
        /// Sets the initial radio states, then wires the change handler, localizes the text and
        /// writes the first description, in that order.
        /// </summary>
        private void PivotTableSortByValue_Load()
        {
            IPivotCell pivotCell = this._pivotCell;
            IPivotTable pivotTable = this._pivotTable;
            // This local starts as RowSort and is only ever set to RowSort, so top-to-bottom is
            // always the initially checked direction.
            GrapeCity.Spreadsheet.SortOrientation sortOrientation = GrapeCity.Spreadsheet.SortOrientation.RowSort;
            FieldSortType fieldSortType = FieldSortType.None;
            PivotCellType pivotCellType = pivotCell.PivotCellType;
            if (pivotCellType == PivotCellType.Value)
            {
                // When the table lacks row fields or lacks column fields, only one sort direction
                // exists, so both direction radios are disabled.
                if (pivotTable.RowFields.Count == 0 || pivotTable.ColumnFields.Count == 0)
                {
                    sortOrientation = SortOrientation.RowSort;
                    this.rdLeftToRight.IsEnabled = false;
                    this.rdTopToBottom.IsEnabled = false;
                }
                if (pivotTable.RowFields.Count > 0)
                {
                    IPivotItems rowItems = pivotCell.RowItems;
                    if (rowItems != null && rowItems.Count > 0)
                    {
                        // The field of the innermost (last) row item is looked up by its index to
                        // see whether it already has an automatic sort order.
                        IPivotField pivotField = pivotTable.PivotFields[rowItems[rowItems.Count - 1].Field.Index];
                        if (pivotField.AutoSortOrder != FieldSortType.None)
                        {
                            fieldSortType = pivotField.AutoSortOrder;
                        }
                    }
                }
                // The column side is consulted only when the row side produced no existing sort
                // order, so a row-field order wins over a column-field order.
                if (fieldSortType == FieldSortType.None && pivotTable.ColumnFields.Count > 0)
                {
                    IPivotItems columnItems = pivotCell.ColumnItems;
                    if (columnItems != null && columnItems.Count > 0)
                    {
                        IPivotField pivotField = pivotTable.PivotFields[columnItems[columnItems.Count - 1].Field.Index];
                        if (pivotField.AutoSortOrder != FieldSortType.None)
                        {
                            fieldSortType = pivotField.AutoSortOrder;
                        }
                    }
                }
                if (fieldSortType == FieldSortType.Descending)
                {
                    this.rdLargestToSmallest.IsChecked = true;
                }
            }
            else if (pivotCellType == PivotCellType.DataPivotField)
            {
                this.rdLeftToRight.IsEnabled = false;
                this.rdTopToBottom.IsEnabled = false;
            }
            // Exactly one order radio ends up checked: descending only for an existing Descending
            // order; None or Ascending both select smallest-to-largest.
            if (fieldSortType == FieldSortType.Descending)
            {
                this.rdLargestToSmallest.IsChecked = true;
                this.rdSmallToLargest.IsChecked = false;
            }
            else
            {
                this.rdSmallToLargest.IsChecked = true;
                this.rdLargestToSmallest.IsChecked = false;
            }
            if (sortOrientation == GrapeCity.Spreadsheet.SortOrientation.RowSort)
            {
                this.rdTopToBottom.IsChecked = true;
                this.rdLeftToRight.IsChecked = false;
            }
            else
            {
                this.rdTopToBottom.IsChecked = false;
                this.rdLeftToRight.IsChecked = true;
            }
            // Handlers are attached only after the initial IsChecked values are set, so those
            // setup assignments do not trigger the handler; LoadDescription is instead called once
            // explicitly below.
            this.rdLargestToSmallest.Checked += RdLargestToSmallest_Checked; ;
            this.rdSmallToLargest.Checked += RdLargestToSmallest_Checked;
            this.rdLeftToRight.Checked += RdLargestToSmallest_Checked; ;
            this.rdTopToBottom.Checked += RdLargestToSmallest_Checked;
            LocalizeControls();
            LoadDescription();
        }

        /// <summary>
        /// Shared by all four radio buttons: the direction radios also change the orientation,
        /// while the order radios only need the description rebuilt, because LoadDescription reads
        /// the order from rdSmallToLargest.
        /// </summary>
        private void RdLargestToSmallest_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender == rdLeftToRight)
            {
                this._sortOrientation = SortOrientation.ColumnSort;
            }
            else if (sender == rdTopToBottom)
            {
                this._sortOrientation = SortOrientation.RowSort;
            }
            LoadDescription();
        }

        /// <summary>
        /// Every read goes through UI.ResourceManagers.PivotTableSortValue, so all lookups in this
        /// dialog use the same resource set.
        /// </summary>
        private System.Resources.ResourceManager resources
        {
            get { return UI.ResourceManagers.PivotTableSortValue; }
        }
        private void LocalizeControls()
        {
            lblSortOption.Content = this.resources.GetString("GroupSortOptions.Text");
            lblSortDirection.Content = this.resources.GetString("GroupSortDirection.Text");
            rdSmallToLargest.Content = this.resources.GetString("RadioSmallestToLargest.Text");
            rdLargestToSmallest.Content = this.resources.GetString("RadioLargestToSmallest.Text");
            rdLeftToRight.Content = this.resources.GetString("RadioLeftToRight.Text");
            rdTopToBottom.Content = this.resources.GetString("RadioTopToBottom.Text");
            lblSummary.Text = this.resources.GetString("LabelSummary.Text");
        }

        /// <summary>
        /// Builds the description by choosing one of several format strings from what GetSortData
        /// reports and from the selected cell's row or column items, then stops at the first case
        /// that applies.
        /// </summary>
        private void LoadDescription()
        {
            IPivotCell pivotCell = this._pivotCell;
            IPivotTable pivotTable = this._pivotTable;
            int pivotFieldIndexByDataField = -1;
            int pivotFieldIndex = -1;
            IWorksheet worksheet = this._spread.ActiveSheet;
            // Only an explicit true counts as ascending; a false or null check state gives
            // Descending.
            FieldSortType fieldSortType = (rdSmallToLargest.IsChecked == true) ? FieldSortType.Ascending : FieldSortType.Descending;
            SortType sortType;
            bool isGrandTotal;
            FarPoint.Win.Spread.PivotTableHelper.GetSortData(pivotTable, pivotCell, this._sortOrientation, out pivotFieldIndex, out pivotFieldIndexByDataField, out sortType, out isGrandTotal);
            string orderText = this.resources.GetString((fieldSortType == FieldSortType.Ascending) ? "lblAscending" : "lblDescending")!;
            // For an index of -2 the caption comes from the data field selected by
            // pivotFieldIndexByDataField; the other branch reads the caption from PivotFields at
            // pivotFieldIndex.
            if (pivotFieldIndex == -2)
            {
                if (this._sortOrientation == SortOrientation.RowSort)
                {
                    // With no data field index only the order can be stated, so the column summary
                    // format gets orderText alone.
                    if (pivotFieldIndexByDataField == -1)
                    {
                        lblDesciption.Text = string.Format(resources.GetString("lblDescriptionColumnSummary")!, orderText);
                        return;
                    }
                    IPivotItems? columnItems = pivotCell.ColumnItems;
                    string itemCaptions = "";
                    string valuesFieldName = "Values";
                    string caption = pivotTable.DataFields[pivotFieldIndexByDataField].Caption;
                    if (columnItems != null && columnItems.Count > 0)
                    {
                        // Column item captions are joined with colons from outermost to innermost;
                        // for example, items East and Q1 give East:Q1.
                        itemCaptions = columnItems[0].Caption;
                        for (int i = 1; i < columnItems.Count; i++)
                        {
                            itemCaptions = itemCaptions + ":" + columnItems[i].Caption;
                        }
                        string format = this.resources.GetString("lblDescriptionRow")!;
                        lblDesciption.Text = string.Format(format, caption, orderText, itemCaptions, valuesFieldName);
                        return;
                    }
                    // For a grand total the data field caption fills both of the first two
                    // placeholders.
                    if (isGrandTotal)
                    {
                        string dataFieldCaption = pivotTable.DataFields[pivotFieldIndexByDataField].Caption;
                        string format2 = this.resources.GetString("lblDescriptionSortTotalFor")!;
                        lblDesciption.Text = string.Format(format2, dataFieldCaption, dataFieldCaption, orderText, valuesFieldName);
                        return;
                    }
                    string format3 = this.resources.GetString("lblDescriptionTopBottom")!;
                    lblDesciption.Text = string.Format(format3, valuesFieldName, caption, orderText);
                    return;
                }
                else
                {
                    if (pivotFieldIndexByDataField == -1)
                    {
                        lblDesciption.Text = string.Format(resources.GetString("lblDescriptionColumnSummary")!, orderText);
                        return;
                    }
                    string valuesFieldName = "Values";
                    string caption = pivotTable.DataFields[pivotFieldIndexByDataField].Caption;
                    IPivotItems? rowItems = pivotCell.RowItems;
                    string itemCaptions = "";
                    if (rowItems != null && rowItems.Count > 0)
                    {
                        // Reads the cell at the selected cell's row and the pivot table's first
                        // column, the row label for that row; if it is a subtotal its displayed
                        // text is used in place of the joined item captions.
                        IPivotCell rowLabelCell = worksheet.Cells[pivotCell.Range.Row, this._pivotTable.TableRange1.Column].PivotCell;
                        if (rowLabelCell.PivotCellType == PivotCellType.Subtotal)
                        {
                            string format = this.resources.GetString("lblDescriptionColumn")!;
                            lblDesciption.Text = string.Format(format, caption, orderText, rowLabelCell.Range.Text, valuesFieldName);
                            return;
                        }
                        itemCaptions = rowItems[0].Caption;
                        for (int i = 1; i < rowItems.Count; i++)
                        {
                            itemCaptions = itemCaptions + ":" + rowItems[i].Caption;
                        }
                        string format2 = this.resources.GetString("lblDescriptionColumn")!;
                        lblDesciption.Text = string.Format(format2, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText, itemCaptions, valuesFieldName);
                        return;
                    }
                    else if (isGrandTotal)
                    {
                        string dataFieldCaption = pivotTable.DataFields[pivotFieldIndexByDataField].Caption;
                        string format3 = this.resources.GetString("lblDescriptionSortTotalFor")!;
                        lblDesciption.Text = string.Format(format3, dataFieldCaption, dataFieldCaption, orderText, valuesFieldName);
                        return;
                    }
                    string format4 = this.resources.GetString("lblDescriptionTopBottom")!;
                    lblDesciption.Text = string.Format(format4, valuesFieldName, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                    return;
                }
            }
            else
            {
                // PivotFields is indexed directly with pivotFieldIndex, so this branch relies on
                // GetSortData returning a valid field index.
                string caption = pivotTable.PivotFields[pivotFieldIndex].Caption;
                if (this._sortOrientation == SortOrientation.RowSort)
                {
                    IPivotItems? columnItems = pivotCell.ColumnItems;
                    if (columnItems != null && columnItems.Count > 0)
                    {
                        bool subtotalFound = false;
                        // Scans one header row per column field, starting at the table's top row,
                        // in the selected cell's column; for example, with two column fields it
                        // checks rows Row and Row+1, and the first subtotal found supplies the
                        // item text.
                        int row = this._pivotTable.TableRange1.Row;
                        int i = 0;
                        int count = this._pivotTable.ColumnFields.Count;
                        while (i < count)
                        {
                            IPivotCell columnHeaderCell = worksheet.Cells[row + i, pivotCell.Range.Column].PivotCell;
                            if (columnHeaderCell.PivotCellType == PivotCellType.Subtotal)
                            {
                                string format = this.resources.GetString("lblDescriptionRow")!;
                                lblDesciption.Text = string.Format(format, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText, columnHeaderCell.Range.Text, caption);
                                subtotalFound = true;
                                break;
                            }
                            i++;
                        }
                        // When no subtotal header is found, the colon-joined column item captions
                        // describe the sorted column instead.
                        if (!subtotalFound)
                        {
                            string itemCaptions = columnItems[0].Caption;
                            for (int j = 1; j < columnItems.Count; j++)
                            {
                                itemCaptions = itemCaptions + ":" + columnItems[j].Caption;
                            }
                            string format2 = this.resources.GetString("lblDescriptionRow")!;
                            lblDesciption.Text = string.Format(format2, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText, itemCaptions, caption);
                        }
                        return;
                    }
                    // A grand total cell is described with the sort-total-by format, which takes
                    // only the data field caption and the order.
                    if (isGrandTotal)
                    {
                        string format3 = this.resources.GetString("lblDescriptionSortTotalBy")!;
                        lblDesciption.Text = string.Format(format3, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                        return;
                    }
                    IPivotField? dataPivotField = pivotTable.DataPivotField;
                    if (dataPivotField != null && dataPivotField.Orientation == PivotFieldOrientation.RowField)
                    {
                        IPivotItems? rowItems = pivotCell.RowItems;
                        IPivotField? pivotField = pivotCell.PivotField;
                        if (rowItems != null)
                        {
                            int rowItemCount = rowItems.Count;
                            // The sort-for text is used only when the innermost row item's field
                            // sits one position before the data pivot field and the selected cell
                            // itself belongs to a data field.
                            if (rowItemCount > 0 && rowItems[rowItemCount - 1].Field.Position == dataPivotField.Position - 1 && pivotField != null && pivotField.Orientation == PivotFieldOrientation.DataField)
                            {
                                string itemCaptions = rowItems[0].Caption;
                                for (int k = 1; k < rowItemCount; k++)
                                {
                                    itemCaptions = itemCaptions + ":" + rowItems[k].Caption;
                                }
                                string format4 = this.resources.GetString("lblDescriptionSortFor")!;
                                lblDesciption.Text = string.Format(format4, "Values", itemCaptions, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                                return;
                            }
                        }
                        string format5 = this.resources.GetString("lblDescriptionTopBottom")!;
                        lblDesciption.Text = string.Format(format5, caption, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                        return;
                    }
                    string format6 = this.resources.GetString("lblDescriptionTopBottom")!;
                    lblDesciption.Text = string.Format(format6, caption, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                    return;
                }
                else
                {
                    // For column sorting the row items of the selected cell name the sorted row;
                    // their captions are joined with colons as in the other branches.
                    IPivotItems? rowItems = pivotCell.RowItems;
                    if (rowItems != null && rowItems.Count > 0)
                    {
                        string itemCaptions = "";
                        if (rowItems != null)
                        {
                            int rowItemCount = rowItems.Count;
                            if (rowItemCount > 0)
                            {
                                itemCaptions = rowItems[0].Caption;
                                for (int l = 1; l < rowItemCount; l++)
                                {
                                    itemCaptions = itemCaptions + ":" + rowItems[l].Caption;
                                }
                            }
                        }
                        string format7 = this.resources.GetString("lblDescriptionColumn")!;
                        lblDesciption.Text = string.Format(format7, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText, itemCaptions, caption);
                        return;
                    }
                    if (isGrandTotal)
                    {
                        string format8 = this.resources.GetString("lblDescriptionSortTotalBy")!;
                        lblDesciption.Text = string.Format(format8, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                        return;
                    }
                    // Looks at the row label cell in the table's first column; when it is a grand
                    // total, its displayed text names the row being sorted.
                    IPivotCell rowLabelCell = worksheet.Cells[pivotCell.Range.Row,this._pivotTable.TableRange1.Column].PivotCell;
                    if (rowLabelCell.PivotCellType == PivotCellType.GrandTotal)
                    {
                        string format9 = this.resources.GetString("lblDescriptionColumn")!;
                        lblDesciption.Text = string.Format(format9, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText, rowLabelCell.Range.Text, caption);
                        return;
                    }
                    // Fallback when the cell has no row items, is not a grand total and its row
                    // label is not a grand total.
                    string format10 = this.resources.GetString("lblDescriptionTopBottom")!;
                    lblDesciption.Text = string.Format(format10, caption, pivotTable.DataFields[pivotFieldIndexByDataField].Caption, orderText);
                }

            }
        }

        #region IDialogControl
        /// <summary>
        /// Neither Command nor Value carries data for this dialog: the getters return null and the
        /// setters ignore their input.
        /// </summary>
        System.Windows.Input.ICommand IDialogControl.Command
        {
            get { return null!; }
            set { }
        }

        object IDialogControl.Value
        {
            get { return null!; }
            set { }
        }
        /// <summary>
        /// The radio buttons always hold a valid choice, so there is nothing to validate and this
        /// always returns true.
        /// </summary>
        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Recomputes the sort data from the current orientation rather than reusing values from
        /// LoadDescription, so the command matches the latest radio choices.
        /// </summary>
        bool IDialogControl.Execute()
        {
            IPivotCell pivotCell = this._pivotCell;
            IPivotTable pivotTable = this._pivotTable;
            int pivotFieldIndexByDataField = -1;
            int pivotFieldIndex = -1;
            // The order is read with the same rule as in LoadDescription, so the executed order
            // matches the description shown.
            FieldSortType order = (rdSmallToLargest.IsChecked == true) ? FieldSortType.Ascending : FieldSortType.Descending;
            SortType sortType;
            bool isGrandTotal;
            FarPoint.Win.Spread.PivotTableHelper.GetSortData(pivotTable, pivotCell, this._sortOrientation, out pivotFieldIndex, out pivotFieldIndexByDataField, out sortType, out isGrandTotal);
            GrapeCity.Spreadsheet.Commands.Command command = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.SortField(this._pivotTable, pivotFieldIndex, order, pivotFieldIndexByDataField, sortType);
            // The command runs through the workbook set's command manager, and its Success flag
            // becomes the result of Execute.
            GrapeCity.Spreadsheet.Commands.CommandResult commandResult = this._spread.Workbook.WorkbookSet.CommandManager.Execute(command, this._spread.Workbook, true);
            return commandResult.Success;
        }

        void IDialogControl.OnClosing()
        {
        }

        /// <summary>
        /// Puts keyboard focus on the smallest-to-largest option when the dialog appears.
        /// </summary>
        void IDialogControl.OnShown()
        {
            this.rdSmallToLargest.Focus();
        }

        /// <summary>
        /// A null dialog is ignored; any other dialog is cast to DesignerDialog, so a different
        /// DesignerDialogBase subtype throws an InvalidCastException.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            if (dialog != null)
            {
                this._designerDialog = (DesignerDialog)dialog;
                dialog.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                // Min and max width are both 370, which fixes the width, while height comes from
                // the content with a floor of 200.
                dialog.MinWidth = 370.0;
                dialog.MaxWidth = 370.0;
                dialog.MinHeight = 200.0;
                dialog.IsKeyboardNavigationDefault = true;
                dialog.Title = this.resources.GetString("Title.Text");
            }
        }
        #endregion

    }
}
