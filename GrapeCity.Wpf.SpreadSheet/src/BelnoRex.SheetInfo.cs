/*
 * Keeps one sheet's settings and can move them onto a GrapeCity.Spreadsheet.Worksheet. While
 * Worksheet is null, each property reads and writes its own field. Once attached, getters read the
 * worksheet, and setters write both the worksheet and the field. AttachTo replays the stored
 * fields onto a new worksheet inside one BeginUpdate/EndUpdate pair, and assigns Worksheet only
 * after the replay. Columns, Selections, Sort, View and Styles are created on first access with
 * this sheet as owner, and they receive back-references to it when attached.
 */
using System;
using System.ComponentModel;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class SheetInfo
    {
        /// <summary>
        /// Created by the Columns getter; ActualCount limits the ColumnCount setter and Count
        /// limits AttachColumns, so both are 0 while this is null.
        /// </summary>
        private ColumnInfoCollection _columns;
        private SelectionInfoCollection _selections;
        private SortInfo _sort;
        /// <summary>
        /// Data source kept while detached; AttachColumns passes it to the DataManager only when it
        /// is non-null.
        /// </summary>
        private object _itemSource;
        private bool _dataAllowAddNew;
        private bool _autoGenerateColumns;
        /// <summary>
        /// Null means no explicit row count; when set, the attached RowCount getter reports at
        /// least this many rows.
        /// </summary>
        private int? _rowCount;
        private int? _columnCount;
        private string _name;
        /// <summary>
        /// Starts at the enum's default value; AttachTo writes it to the worksheet even if it was
        /// never set.
        /// </summary>
        private GrapeCity.Spreadsheet.SheetVisibility _visible;
        /// <summary>
        /// Null means never set: the detached getter then reports Below, and AttachTo leaves the
        /// worksheet's outline setting alone.
        /// </summary>
        private GrapeCity.Spreadsheet.SummaryRow? _summaryRow;
        private GrapeCity.Spreadsheet.SummaryColumn? _summaryColumn;
        private SheetView _view;
        private SheetStyles _sheetStyles;
        private GrapeCity.Spreadsheet.Behaviors _behaviors;


        /// <summary>
        /// Builds a detached sheet whose AutoGenerateColumns and Behaviors start at the values
        /// their DefaultValue attributes name; every other field keeps its type default.
        /// </summary>
        public SheetInfo()
        {
            _autoGenerateColumns = true;
            _behaviors = GrapeCity.Spreadsheet.Behaviors.All;
        }

        [DefaultValue(GrapeCity.Spreadsheet.SummaryRow.Below)]
        public GrapeCity.Spreadsheet.SummaryRow SummaryRow
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return ((GrapeCity.Spreadsheet.IWorksheet)this.Worksheet).Outline.SummaryRow;
                }

                // A detached sheet with no stored value reports Below, the same value as the
                // DefaultValue attribute.
                return _summaryRow.HasValue ? _summaryRow.Value : Spreadsheet.SummaryRow.Below;
            }
            set
            {
                if (this.Worksheet != null)
                {
                    ((GrapeCity.Spreadsheet.IWorksheet)this.Worksheet).Outline.SummaryRow = value;
                }
                // The field is written even when attached, so a later AttachTo onto another
                // worksheet replays the latest value.
                _summaryRow = value;
            }
        }

        [DefaultValue(GrapeCity.Spreadsheet.SummaryColumn.Right)]
        public GrapeCity.Spreadsheet.SummaryColumn SummaryColumn
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return ((GrapeCity.Spreadsheet.IWorksheet)this.Worksheet).Outline.SummaryColumn;
                }

                return _summaryColumn.HasValue ? _summaryColumn.Value : Spreadsheet.SummaryColumn.Right;
            }
            set
            {
                if (this.Worksheet != null)
                {
                    ((GrapeCity.Spreadsheet.IWorksheet)this.Worksheet).Outline.SummaryColumn = value;
                }
                _summaryColumn = value;
            }
        }

        /// <summary>
        /// Wraps an existing worksheet and copies its two counts into the fields; every other field
        /// keeps its type default, since the getters read the worksheet while it is set.
        /// </summary>
        internal SheetInfo(GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            this.Worksheet = worksheet;
            _columnCount = worksheet.ColumnCount;
            _rowCount = worksheet.RowCount;
        }

        /// <summary>
        /// Null means detached; SheetInfoCollection sets it in its indexer and clears it in
        /// RemoveAt.
        /// </summary>
        internal GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }

        internal bool IsAttached { get { return this.Worksheet != null; } }

        public string Name
        {
            get
            {
                // The getter caches the worksheet's name, so after Worksheet is cleared the last
                // name read is still returned.
                if (this.Worksheet != null)
                { _name = this.Worksheet.Name; }

                return _name;
            }

            set
            {
                if (this.Worksheet != null)
                {
                    ((GrapeCity.Spreadsheet.ISheet)this.Worksheet).Name = value;
                }
                _name = value;
            }
        }

        [DefaultValue(GrapeCity.Spreadsheet.SheetVisibility.Visible)]
        public GrapeCity.Spreadsheet.SheetVisibility Visible
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return this.Worksheet.Visible;
                }

                return _visible;
            }

            set
            {
                if (this.Worksheet != null)
                {
                    this.Worksheet.Visible = value;
                }
                _visible = value;
            }
        }

        [DefaultValue(GrapeCity.Spreadsheet.Behaviors.All)]
        public GrapeCity.Spreadsheet.Behaviors Behaviors
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return this.Worksheet.Behaviors;
                }

                return _behaviors;
            }
            set
            {
                if (this.Worksheet != null)
                {
                    this.Worksheet.Behaviors = value;
                }

                _behaviors = value;
            }
        }

        [DefaultValue(null)]
        public int? ColumnCount
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return this.Worksheet.ColumnCount;
                }

                return _columnCount;
            }
            set
            {
                // A null value only clears the field; the worksheet keeps its current column
                // count.
                if (this.Worksheet != null && value.HasValue)
                {
                    // The worksheet never gets fewer columns than the Columns collection holds:
                    // ActualCount 5 and value 3 give the worksheet 5 columns, while the field
                    // stores 3 and the getter then reports 5.
                    int count = Math.Max(_columns != null ? _columns.ActualCount : 0, value.HasValue ? value.Value : 0);
                    this.Worksheet.ColumnCount = count;
                }

                _columnCount = value;
            }
        }

        [DefaultValue(null)]
        public int? RowCount
        {
            get
            {
                if (this.Worksheet != null)
                {
                    // With _rowCount 100 and a worksheet of 40 rows, the getter returns 100; with
                    // _rowCount null it returns the worksheet's 40.
                    if (_rowCount.HasValue)
                    {
                        return Math.Max(this.Worksheet.RowCount, _rowCount.Value);
                    }

                    return this.Worksheet.RowCount;
                }

                return _rowCount;
            }
            set
            {
                // Rows are not raised to any minimum here, and a null value leaves the worksheet's
                // row count unchanged.
                if (this.Worksheet != null && value.HasValue)
                {
                    this.Worksheet.RowCount = value.Value;
                }

                _rowCount = value;
            }
        }

        [Category("DataBinding")]
        [DefaultValue(true)]
        public bool AutoGenerateColumns
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return this.Worksheet.DataManager.AutoGenerateColumns;
                }

                return _autoGenerateColumns;
            }
            set
            {
                if (this.Worksheet != null)
                {
                    this.Worksheet.DataManager.AutoGenerateColumns = value;
                }

                _autoGenerateColumns = value;
            }
        }

        [Category("DataBinding")]
        [DefaultValue(null)]
        public object DataSource
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return this.Worksheet.DataManager.DataSource;
                }

                return _itemSource;
            }
            set
            {
                if (this.Worksheet != null)
                {
                    this.Worksheet.DataManager.DataSource = value;
                }
                _itemSource = value;
            }
        }

        [Category("DataBinding")]
        [DefaultValue(false)]
        public bool DataAllowAddNew
        {
            get
            {
                if (this.Worksheet != null)
                {
                    return this.Worksheet.DataManager.DataAllowAddNew;
                }

                return _dataAllowAddNew;
            }
            set
            {
                if (this.Worksheet != null)
                {
                    this.Worksheet.DataManager.DataAllowAddNew = value;
                }

                _dataAllowAddNew = value;
            }
        }

        /// <summary>
        /// Created on first access with this sheet as owner; AttachColumns only visits columns once
        /// this collection exists.
        /// </summary>
        public ColumnInfoCollection Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new ColumnInfoCollection(this);
                }
                return _columns;
            }
        }

        public SelectionInfoCollection Selections
        {
            get
            {
                if (_selections == null)
                {
                    _selections = new SelectionInfoCollection(this);
                }

                return _selections;
            }
        }

        [NotifyParentProperty(true)]
        public SortInfo Sort
        {
            get
            {
                if (_sort == null)
                {
                    _sort = new SortInfo(this);
                }

                return _sort;
            }
            set
            {
                // While detached, the new value is only stored. When attached, null clears the
                // worksheet's sort, and any other value is applied at once.
                if (this.IsAttached)
                {
                    if (value == null)
                    {
                        this.Worksheet.Sort.Clear();
                    }
                    else
                    {
                        AttachSort(this.Worksheet, value);
                        value._sheet = this;
                    }
                }
                _sort = value;
            }
        }

        [NotifyParentProperty(true)]
        public SheetView View
        {
            get
            {
                if (_view == null)
                {
                    _view = new SheetView(this);
                }

                return _view;
            }
            set
            {
                if (this.IsAttached)
                {
                    if (value == null)
                    {
                        // A null view resets the worksheet's view instead of copying settings.
                        this.Worksheet.View.Reset();
                    }
                    else
                    {
                        AttachView(this.Worksheet, value);
                        value._sheet = this;
                    }
                }
                _view = value;
            }
        }

        [NotifyParentProperty(true)]
        public SheetStyles Styles
        {
            get
            {
                if (_sheetStyles == null)
                {
                    _sheetStyles = new SheetStyles(this);
                }

                return _sheetStyles;
            }
            set
            {
                if (this.IsAttached)
                {
                    // A null Styles empties both alternating collections by setting their counts
                    // to 0; a non-null one is applied through AttachStyles, which also sets its
                    // Sheet.
                    if (value == null)
                    {
                        ((GrapeCity.Spreadsheet.IWorksheet)this.Worksheet).Styles.AlternatingColumns.Count = 0;
                        ((GrapeCity.Spreadsheet.IWorksheet)this.Worksheet).Styles.AlternatingRows.Count = 0;
                    }
                    else
                    {
                        AttachStyles(this.Worksheet, value);
                    }
                }
                _sheetStyles = value;
            }
        }

        /// <summary>
        /// The worksheet must be non-null; the counts are applied before AttachColumns and
        /// AttachSort because AttachSort builds its default range from the worksheet's row and
        /// column counts.
        /// </summary>
        internal void AttachTo(GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            worksheet.WorkbookSet.BeginUpdate();
            GrapeCity.Spreadsheet.IWorksheet worksheetInterface = worksheet;

            // A null or empty stored name keeps the worksheet's own name.
            if (!string.IsNullOrEmpty(_name))
            { worksheet.Name = _name; }

            if (_summaryRow.HasValue)
            {
                worksheetInterface.Outline.SummaryRow = _summaryRow.Value;
            }
            if (_summaryColumn.HasValue)
            {
                worksheetInterface.Outline.SummaryColumn = _summaryColumn.Value;
            }

            worksheet.Visible = _visible;
            worksheet.Behaviors = _behaviors;

            // Without a stored row count, the worksheet keeps its rows, which is 0 when called
            // from SheetInfoCollection's insert path.
            if (_rowCount.HasValue)
            {
                worksheet.RowCount = _rowCount.Value;
            }

            AttachColumns(worksheet);

            AttachSort(worksheet, _sort);
            AttachStyles(worksheet, _sheetStyles);
            AttachView(worksheet, _view);
            AttachSelections(worksheet);

            // Written after AttachColumns, which has already assigned the data source.
            worksheet.DataManager.DataAllowAddNew = _dataAllowAddNew;

            // IsAttached stays false for the whole replay above, so getters called during it do
            // not read from the new worksheet.
            this.Worksheet = worksheet;

            worksheet.WorkbookSet.EndUpdate();
        }

        /// <summary>
        /// Does nothing if Selections was never read. Otherwise it clears the worksheet's
        /// selections, makes the first selection's top-left cell active, and adds every selection
        /// in order. An empty collection only clears the worksheet.
        /// </summary>
        private void AttachSelections(GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            if (_selections != null)
            {
                worksheet.View.ClearSelections(false);
                int count = _selections.Count;
                if (count > 0)
                {
                    SelectionInfo info = _selections[0];
                    worksheet.View.SetActiveCell(info.Row, info.Column, false, false);
                    for (int i = 0; i < count; i++)
                    {
                        info = _selections[i];
                        worksheet.View.AddSelection(info.Row, info.Column, info.Row2, info.Column2, false, false);
                        info._sheet = this;
                        // Each selection records its position and the Sheet kind, so later edits
                        // can find it again on the worksheet.
                        info._selectionIndex = i;
                        info._type = SelectionType.Sheet;
                    }

                    // The collection's owner is set only when there was at least one selection.
                    _selections._sheet = this;
                }
            }
        }

        /// <summary>
        /// A null sheetStyles leaves the worksheet's styles untouched, unlike assigning null to
        /// Styles, which empties them.
        /// </summary>
        private void AttachStyles(GrapeCity.Spreadsheet.Worksheet worksheet, SheetStyles sheetStyles)
        {
            if (sheetStyles != null)
            {
                sheetStyles.AlternatingColumns.Attach(this, worksheet);
                sheetStyles.AlternatingRows.Attach(this, worksheet);
                sheetStyles.Sheet = this;
            }
        }

        /// <summary>
        /// Copies each view setting onto the worksheet's view; a null view leaves that view as it
        /// is.
        /// </summary>
        private void AttachView(GrapeCity.Spreadsheet.Worksheet worksheet, SheetView view)
        {
            if (view != null)
            {
                var sheetView = worksheet.View;
                sheetView.DefaultGridlineColor = view.DefaultGridlineColor;
                sheetView.DisplayGridlines = view.DisplayGridlines;
                sheetView.DisplayOutline = view.DisplayOutline;
                sheetView.DisplayZeros = view.DisplayZeros;
                sheetView.DisplayHeadings = view.DisplayHeadings;
                sheetView.GridlineColorIndex = view.GridlineColorIndex;
                sheetView.ZoomScale = view.ZoomScale;

                // The assignment copies FreezePanes and then branches on the copied value. Frozen
                // panes take the split row and column positions; otherwise the Split flag and the
                // two split amounts are copied.
                if (sheetView.FreezePanes = view.FreezePanes)
                {
                    sheetView.SplitColumn = view.SplitColumn;
                    sheetView.SplitRow = view.SplitRow;
                }
                else
                {
                    sheetView.Split = view.Split;
                    sheetView.SplitHorizontal = view.SplitHorizontal;
                    sheetView.SplitVertical = view.SplitVertical;
                }

                sheetView.TabSelected = view.TabSelected;

                view._sheet = this;
            }
        }

        /// <summary>
        /// A null sort leaves the worksheet's sort untouched.
        /// </summary>
        private void AttachSort(GrapeCity.Spreadsheet.Worksheet worksheet, SortInfo sort)
        {
            if (sort != null)
            {
                SelectionInfo selection = sort.Range;
                if (selection == null)
                {
                    // Without an explicit Range, the whole sheet is used: 10 rows by 4 columns
                    // give (0,0)-(9,3), and 0 rows by 0 columns give (0,0)-(0,0) because Math.Max
                    // keeps each corner at 0 or more.
                    selection = new SelectionInfo(0, 0, Math.Max(0, worksheet.RowCount - 1), Math.Max(0, worksheet.ColumnCount - 1));
                }
                // A range with a negative start or with reversed corners is skipped entirely; no
                // sort settings or fields are applied, but the back-references below are still
                // set.
                if (selection.Row >= 0 && selection.Column >= 0 && selection.Row <= selection.Row2 && selection.Column <= selection.Column2)
                {
                    worksheet.Sort.Range = new Spreadsheet.Reference(selection.Row, selection.Column, selection.Row2, selection.Column2);
                    worksheet.Sort.Header = sort.Header;
                    worksheet.Sort.MatchCase = sort.MatchCase;
                    worksheet.Sort.Orientation = sort.Orientation;
                    worksheet.Sort.SortMethod = sort.SortMethod;
                    if (sort._sortFields != null)
                    {
                        GrapeCity.Spreadsheet.ISortFields worksheetSortFields = worksheet.Sort;
                        if (worksheetSortFields != null)
                        {
                            // Fields are added to the worksheet in list order, and each one
                            // records its position. A field for which Add returns null keeps its
                            // earlier index and worksheet.
                            for (int i = sort._sortFields.Count, index = 0; index < i; index++)
                            {
                                var sortField = sort._sortFields[index];
                                var field = worksheetSortFields.Add(sortField.Key, sortField.SortOn, sortField.Order, sortField.DataOption);
                                if (field != null)
                                {
                                    field.SortOnValue = SortFieldInfo.GetSortOnValue(sortField);
                                    sortField._index = index;
                                    sortField._worksheet = worksheet;
                                }
                            }
                            sort._sortFields._sortInfo = sort;
                        }
                    }
                }
                // Back-references go only to an explicit Range, not to the whole-sheet range built
                // above.
                if (sort.Range != null)
                {
                    sort.Range._sheet = this;
                    sort.Range._type = SelectionType.Sort;
                }
                sort._sheet = this;
            }
        }

        /// <summary>
        /// Sets the column count and data binding, then attaches each column.
        /// </summary>
        private void AttachColumns(GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            int? columnCount = _columnCount;
            if (_columns != null)
            {
                // The column count used is the larger of _columnCount and Columns.Count. With 10
                // stored and 3 columns it is 10; with 2 stored and 5 columns it is 5; with none
                // stored and 3 columns it is 3.
                if (!columnCount.HasValue || _columns.Count > columnCount.Value)
                {
                    columnCount = _columns.Count;
                }
            }
            if (columnCount.HasValue)
            {
                worksheet.ColumnCount = columnCount.Value;
            }
            // AutoGenerateColumns is written before the data source is assigned.
            worksheet.DataManager.AutoGenerateColumns = _autoGenerateColumns;

            var hasItemSource = _itemSource != null;
            if (hasItemSource)
            {
                worksheet.DataManager.DataSource = _itemSource;
            }
            
            if (_columns != null)
            {
                foreach (var column in _columns)
                {
                    // A negative Index falls back to the column's position in the collection; a
                    // column that is not found there is skipped.
                    int index = column.Index;
                    if (index < 0)
                    {
                        index = _columns.IndexOf(column);
                        if (index < 0)
                        {
                            continue;
                        }
                    }

                    column.Attach(worksheet);
                    column._worksheet = worksheet;
                    // Each column keeps the worksheet column at the resolved index as its live
                    // range.
                    column._range = worksheet.Columns[index];
                }
            }
        }
    }
}
