/*
 * Partial BelnoRex code that exposes workbook-level settings and raises the control's cell, edit,
 * axis-size and drag-fill events. Several properties forward straight to WorkbookInternal. The
 * scroll and tab flags are nullable dependency properties that fall back to the workbook's own
 * value when null. Sheets, Styles and Names are created lazily on first read. A separate new-row
 * selection is kept in _newRowSelection, _newRowAnchorColumn and the new-row-selected flag:
 * SelectNewRow sets it up, the MoveNewRowAnchorColumn overloads move the anchor inside it, and
 * GetActiveCell and CreateCellEditCommand redirect to that anchor while it is active.
 */
namespace GrapeCity.Wpf.SpreadSheet
{
    using GrapeCity.Common;
    using GrapeCity.Core;
    using GrapeCity.Spreadsheet;
    using GrapeCity.Spreadsheet.Commands;
    using GrapeCity.Wpf.SpreadSheet.CellType;
    using GrapeCity.Wpf.SpreadSheet.Controls;
    using GrapeCity.Wpf.SpreadSheet.UI;
    using GrapeCity.Wpf.SpreadSheet.UI.Commands;
    using GrapeCity.Wpf.SpreadSheet.Views;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class BelnoRex
    {
        /// <summary>
        /// Uses explicit accessors over the _dragFillCompleted delegate field, which
        /// FireDragFillCompleted invokes.
        /// </summary>
        public event EventHandler<EventArgs> DragFillCompleted
        {
            add
            {
                this._dragFillCompleted += value;
            }
            remove
            {
                this._dragFillCompleted -= value;
            }
        }

        /// <summary>
        /// Raises the routed BeforeRightClick event. Returns null when a handler set Cancel;
        /// otherwise returns the menu as handlers left it, which may differ from the one passed in.
        /// </summary>
        internal ContextMenu OnBeforeRightClick(ContextMenu contextMenu)
        {
            var e = new BeforeRightClickEventArgs(this, contextMenu);
            RaiseEvent(e);
            return e.Cancel ? null : e.ContextMenu;
        }

        /// <summary>
        /// Returns true when a handler cancelled leaving the cell. This is the opposite sense to
        /// OnEditStarting, which returns true to continue.
        /// </summary>
        internal bool OnLeaveCell(int row, int column, int newRow, int newColumn)
        {
            var e = new LeaveCellEventArgs(this, ActiveSheet, row, column, newRow, newColumn);
            RaiseEvent(e);
            return e.Cancel;
        }

        internal void OnEnterCell(int row, int column)
        {
            var e = new EnterCellEventArgs(this, ActiveSheet, row, column);
            RaiseEvent(e);
        }

        /// <summary>
        /// With no _editStarting handler, editing is allowed; otherwise the result is the negation
        /// of the handler's Cancel.
        /// </summary>
        internal bool OnEditStarting()
        {
            if (_editStarting != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                _editStarting(this, e);
                return !e.Cancel;
            }

            return true;
        }

        internal void OnEndEdit()
        {
            if (this._endEdit != null)
            {
                this._endEdit(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The index array is only built when a row-height handler is attached; the row ranges are
        /// flattened by GetArrIndex.
        /// </summary>
        internal void OnRowHeightChanged(List<Tuple<Reference[], int>> lstRange, IWorksheet worksheet)
        {
            if (this._rowHeightChanged != null)
            {
                var e = new AxisSizeChangedEventArgs(worksheet, GetArrIndex(lstRange, false));
                this._rowHeightChanged(this, e);
            }
        }

        /// <summary>
        /// isColumn picks the column-width or the row-height event. If no handler is attached for
        /// that axis, nothing is raised, even when the other axis has a handler.
        /// </summary>
        internal void OnAxisChanged(IWorksheet worksheet, List<Tuple<Reference[], int>> lstRange, bool isColumn)
        {
            if (isColumn && this._columnWidthChanged != null)
            {
                var e = new AxisSizeChangedEventArgs(worksheet, GetArrIndex(lstRange, true));
                this._columnWidthChanged(this, e);
            }
            else if (!isColumn && this._rowHeightChanged != null)
            {
                var e = new AxisSizeChangedEventArgs(worksheet, GetArrIndex(lstRange, false));
                this._rowHeightChanged(this, e);
            }
        }

        /// <summary>
        /// Flattens every Reference in every tuple into row or column indexes and ignores each
        /// tuple's Item2. Order follows the list and then each array, and duplicates are kept: rows
        /// 2..4 followed by rows 3..3 give [2,3,4,3]. An empty list gives an empty array, and a
        /// Reference whose end is below its start adds nothing.
        /// </summary>
        private int[] GetArrIndex(List<Tuple<Reference[], int>> lst, bool isColumn)
        {
            List<int> c = new List<int>();
            foreach (var tp in lst)
            {
                var ranges = tp.Item1;
                foreach (var r in ranges)
                {
                    if (isColumn)
                    {
                        for (int i = r.Column; i <= r.Column2; i++)
                        {
                            c.Add(i);
                        }
                    }
                    else
                    {
                        for (int i = r.Row; i <= r.Row2; i++)
                        {
                            c.Add(i);
                        }
                    }
                }
            }

            return c.ToArray();
        }

        /// <summary>
        /// Chooses the drag-fill source range and gives the starting handler a chance to cancel.
        /// When there is exactly one selection and it contains the active cell, the whole selection
        /// is the source. In every other case, including several selections or an active cell
        /// outside the only selection, the source is just the active cell. Returns false only when
        /// a handler cancels.
        /// </summary>
        internal bool StartingDragFill()
        {
            bool showContextMenu = true;
            WorksheetView view = this.ActiveSheet.View;
            int row, column;
            view.GetActiveCell(out row, out column);
            Reference srcRange;
            // Example: with a single selection covering rows 0..2 and columns 0..2 and the active
            // cell at (1,1), the source is that block. With the active cell at (5,5), the source
            // becomes the single cell (5,5).
            if (view.SelectionCount == 1)
            {
                srcRange = view.GetSelection(0);
                if (!srcRange.Contains(row, column))
                {
                    srcRange = new Reference(row, column);
                }
            }
            else
            {
                srcRange = new Reference(row, column);
            }

            if (this._dragFillStarting != null)
            {
                DragFillEventArgs e = new DragFillEventArgs();
                e.SourceRange = srcRange;
                // Defaults to showing the menu, so handlers must opt out. Without any handler,
                // showContextMenu also stays true.
                e.ShowContextMenu = true;
                this._dragFillStarting(this, e);
                if (e.Cancel)
                {
                    return false;
                }

                showContextMenu = e.ShowContextMenu;
            }

            // DragFillingData is only replaced when the menu is to be shown, so with
            // ShowContextMenu false any earlier DragFillingData is left as it was.
            if(showContextMenu)
            {
                this.DragFillingData = new DragFillOptionData();
                this.DragFillingData.SourceRange = srcRange;
            }

            return true;
        }

        /// <summary>
        /// Passes showContextMenu in and copies the handler's choice back through the ref
        /// parameter. Returns false when a handler cancels. With no handler it returns true and
        /// leaves showContextMenu unchanged.
        /// </summary>
        internal bool FireDragFillStarted(Reference sourceRange, Reference fillRange, ref bool showContextMenu)
        {
            if (this._dragFillStarted != null)
            {
                DragFillEventArgs e = new DragFillEventArgs();
                e.SourceRange = sourceRange;
                e.FillRange = fillRange;
                e.ShowContextMenu = showContextMenu;
                this._dragFillStarted(this, e);
                showContextMenu = e.ShowContextMenu;
                return !e.Cancel;
            }

            return true;
        }

        internal void FireDragFillCompleted()
        {
            if (this._dragFillCompleted != null)
            {
                this._dragFillCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Created on first read. IsSheetsInitialized lets callers test for the collection without
        /// this getter forcing its creation.
        /// </summary>
        [Category("Workbook")]
        public SheetInfoCollection Sheets
        {
            get
            {
                if (this._sheets == null)
                {
                    this._sheets = new SheetInfoCollection(this);
                }

                return this._sheets;
            }
        }

        internal bool IsSheetsInitialized()
        {
            return this._sheets != null;
        }

        /// <summary>
        /// Created lazily like Sheets; the first read returns the value of the assignment itself.
        /// </summary>
        [Category("Workbook")]
        public CellStyleInfoCollection Styles
        {
            get
            {
                if (this._styles == null)
                {
                    return this._styles = new CellStyleInfoCollection(this);
                }

                return this._styles;
            }
        }

        [Bindable(true)]
        [Category("Workbook")]
        public FocusCellMode FocusCellMode
        {
            get
            {
                return (FocusCellMode)this.GetValue(FocusCellMode_Property);
            }
            set
            {
                this.SetValue(FocusCellMode_Property, value);
            }
        }

        [Bindable(true)]
        [Category("Workbook")]
        [Browsable(false)]
        public SchemeColor FocusCellColor
        {
            get
            {
                return (SchemeColor)this.GetValue(FocusCellColor_Property);
            }
            set
            {
                this.SetValue(FocusCellColor_Property, value);
            }
        }

        /// <summary>
        /// The dependency property is read as bool?. A null value means no local choice, and the
        /// workbook's ShowHorizontalScroll is returned instead. Any set stores a non-null value,
        /// which then takes precedence.
        /// </summary>
        [Bindable(true)]
        [Category("Workbook")]
        public bool ShowHorizontalScroll
        {
            get
            {
                var value = (bool?)GetValue(ShowHorizontalScroll_Property);
                return value ?? WorkbookInternal.ShowHorizontalScroll;
            }
            set
            {
                SetValue(ShowHorizontalScroll_Property, value);
            }
        }

        /// <summary>
        /// Moves the new-row anchor one column left or right inside _newRowSelection, wrapping from
        /// one edge of the selection to the other; any other direction returns without changes.
        /// When the target column has no view position, the negative GetViewIndex result is
        /// complemented to find a neighbouring view position, and the model column at that position
        /// is used.
        /// </summary>
        internal void MoveNewRowAnchorColumn(Direction direction)
        {
            var modelIndexModel = LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
            int column = this._newRowAnchorColumn;
            int viewIndex;
            int row;
            int col;
            switch (direction)
            {
                // Example: with selection columns 3..7 and anchor 3, the step gives 2, which is
                // below 3 and wraps to 7. If GetViewIndex(7) then returns -6, ~(-6) is 5, the
                // previous view position 4 is used, and the column becomes the model index at view
                // 4. A position below 0 wraps to the last view position.
                case Direction.Left:
                    column--;
                    if (column < this._newRowSelection.Column)
                    {
                        column = this._newRowSelection.Column2;
                    }
                    viewIndex = modelIndexModel.GetViewIndex(column);
                    if (viewIndex < 0)
                    {
                        viewIndex = ~viewIndex - 1;
                        if (viewIndex < 0)
                        {
                            viewIndex = modelIndexModel.Count - 1;
                        }
                        column = modelIndexModel.GetModelIndex(viewIndex);
                    }
                    break;
                // Mirrors Left, except that ~viewIndex itself is taken as the next view position,
                // and running past Count wraps to view position 0.
                case Direction.Right:
                    column++;
                    if (column > this._newRowSelection.Column2)
                    {
                        column = this._newRowSelection.Column;
                    }
                    viewIndex = modelIndexModel.GetViewIndex(column);
                    if (viewIndex < 0)
                    {
                        viewIndex = ~viewIndex;
                        if (viewIndex >= modelIndexModel.Count)
                        {
                            viewIndex = 0;
                        }
                        column = modelIndexModel.GetModelIndex(viewIndex);
                    }
                    break;
                default:
                    return;
            }

            // After the anchor is stored, selection-changed is raised, the active pane scrolls to
            // row RowCount at the chosen column, and the selections are repainted.
            this._newRowAnchorColumn = column;
            OnSelectionChanged(ActiveSheet);
            ActiveSheet.LayoutManager.GetActivePane(out row, out col);
            ScrollToCell(row, col, this.ActiveSheet.RowCount, column, ScrollMode.Nearest, false, false);
            InvalidateSelections(false);
        }

        /// <summary>
        /// Steps the new-row anchor one column left with wrap-around; a one-column selection leaves
        /// everything untouched. Leaving the first column jumps to Column2; otherwise the column is
        /// decremented.
        /// </summary>
        internal void MoveNewRowAnchorColumn()
        {
            Reference selection = this._newRowSelection;
            if (selection.Column == selection.Column2)
            {
                return;
            }
            int newRowAnchorColumn = this._newRowAnchorColumn;
            if (newRowAnchorColumn == selection.Column)
            {
                newRowAnchorColumn = selection.Column2;
            }
            else
            {
                newRowAnchorColumn--;
            }
            var modelIndexModel = LayoutData.GetColumnLayoutModel(Views.Spreadsheet.ViewportType.Cell);
            var viewIndex = modelIndexModel.GetViewIndex(newRowAnchorColumn);
            // For a column with no view position, ~viewIndex is the next view position and the one
            // before it is used. When that next position is view 0, the column is set to -1 so the
            // check below wraps to Column2. Column2 is itself replaced by the preceding view
            // column if it has no view position.
            if (viewIndex < 0)
            {
                viewIndex = ~viewIndex;
                newRowAnchorColumn = viewIndex == 0 ? -1 : modelIndexModel.GetModelIndex(viewIndex - 1);
                if (newRowAnchorColumn < selection.Column)
                {
                    newRowAnchorColumn = selection.Column2;
                    viewIndex = modelIndexModel.GetViewIndex(newRowAnchorColumn);
                    if (viewIndex < 0)
                    {
                        newRowAnchorColumn = modelIndexModel.GetModelIndex(~viewIndex - 1);
                    }
                }
            }

            this._newRowAnchorColumn = newRowAnchorColumn;
            OnSelectionChanged(ActiveSheet);
            int row, col;
            ActiveSheet.LayoutManager.GetActivePane(out row, out col);
            ScrollToCell(row, col, this.ActiveSheet.RowCount, newRowAnchorColumn, ScrollMode.Nearest, false, false);
            InvalidateSelections(false);
        }

        /// <summary>
        /// Selects columns column..column2 of the new row, stored with the fixed row index
        /// int.MaxValue - 1. A negative anchorColumn keeps the current anchor, and an anchor
        /// outside the range is reset to column. The invalidate flag records whether the anchor
        /// changed; when it is set, the formula bar text is refreshed at the end.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SelectNewRow(int column, int column2, int anchorColumn = -1)
        {
            bool invalidate;
            if (anchorColumn < 0)
            {
                anchorColumn = this._newRowAnchorColumn;
                invalidate = false;
            }
            else
            {
                if (invalidate = anchorColumn != this._newRowAnchorColumn)
                {
                    this._newRowAnchorColumn = anchorColumn;
                }
            }

            bool wasNewRowSelected = !IsNewRowSelected;
            IsNewRowSelected = true;
            this._newRowSelection = new Reference(int.MaxValue - 1, column, int.MaxValue - 1, column2);
            // Example: SelectNewRow(2, 5, 9) first stores 9, then finds 9 outside 2..5, so old is
            // 9 and the anchor becomes 2. With Both or Color selection style, the span from column
            // 2 to column 9 of that row is passed to Invalidate.
            if (anchorColumn < column || anchorColumn > column2)
            {
                invalidate = true;
                int old = this._newRowAnchorColumn;
                this._newRowAnchorColumn = column;
                if (this._selectionStyle == SelectionStyle.Both || this._selectionStyle == SelectionStyle.Color)
                {
                    Invalidate(ActiveSheet, Int32.MaxValue - 1, Math.Min(old, this._newRowSelection.Column), Int32.MaxValue - 1,
                        Math.Max(old, this._newRowSelection.Column2), true, GrapeCity.Spreadsheet.UI.ActionCategory.Edit | GrapeCity.Spreadsheet.UI.ActionCategory.System);
                }
                else
                {
                    // Selection-changed is raised here only when the new row was not selected
                    // before this call; the in-range branch below raises it every time.
                    if (wasNewRowSelected)
                    {
                        OnSelectionChanged(ActiveSheet);
                    }

                    InvalidateSelections(false);
                }
            }
            else
            {
                OnSelectionChanged(ActiveSheet);
                InvalidateSelections(false);
            }

            if (invalidate)
            {
                this.FormulaBar?.UpdateCellText();
            }
        }

        /// <summary>
        /// Clears the new-row flag and refreshes the formula bar text; the stored range and anchor
        /// column stay in place.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DeselectNewRow()
        {
            IsNewRowSelected = false;
            this.FormulaBar?.UpdateCellText();
        }

        /// <summary>
        /// Reads the _isNewRowSelected field directly. Returns true only while the new row is
        /// selected and column is the anchor.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsActiveNewCell(int column)
        {
            return _isNewRowSelected && this._newRowAnchorColumn == column;
        }

        [Bindable(true)]
        [Category("Workbook")]
        public bool ShowVerticalScroll
        {
            get
            {
                var value = (bool?)GetValue(ShowVerticalScroll_Property);
                return value ?? WorkbookInternal.ShowVerticalScroll;
            }
            set
            {
                SetValue(ShowVerticalScroll_Property, value);
            }
        }

        [Bindable(true)]
        [Category("Workbook")]
        public bool ShowSheetTabs
        {
            get
            {
                var value = (bool?)GetValue(ShowSheetTabs_Property);
                return value ?? WorkbookInternal.ShowSheetTabs;
            }
            set
            {
                SetValue(ShowSheetTabs_Property, value);
            }
        }

        /// <summary>
        /// UpdateLinks, SaveLinkValues, Date1904 and WorkbookName keep no state here; each one
        /// reads and writes the matching WorkbookInternal member.
        /// </summary>
        [Category("Workbook")]
        public UpdateLinks UpdateLinks
        {
            get
            {
                return this.WorkbookInternal.UpdateLinks;
            }
            set
            {
                this.WorkbookInternal.UpdateLinks = value;
            }
        }

        [Category("Workbook")]
        public bool SaveLinkValues
        {
            get
            {
                return this.WorkbookInternal.SaveLinkValues;
            }
            set
            {
                this.WorkbookInternal.SaveLinkValues = value;
            }
        }

        [Category("Workbook")]
        public bool Date1904
        {
            get
            {
                return this.WorkbookInternal.Date1904;
            }
            set
            {
                this.WorkbookInternal.Date1904 = value;
            }
        }

        [Category("Workbook")]
        public string WorkbookName
        {
            get
            {
                return this.WorkbookInternal.Name;
            }
            set
            {
                this.WorkbookInternal.Name = value;
            }
        }

        /// <summary>
        /// Each read builds a new FeaturesInfo over this control. Setting null resets
        /// AutoFormatting to true. Otherwise only AutoFormatting is copied to the workbook, and the
        /// passed object is tied to this control through Spread.
        /// </summary>
        [Category("Workbook")]
        public FeaturesInfo Features
        {
            get
            {
                return new FeaturesInfo(this);
            }
            set
            {
                if (value == null)
                {
                    this.WorkbookInternal.Features.AutoFormatting = true;
                }
                else
                {
                    this.WorkbookInternal.Features.AutoFormatting = value.AutoFormatting;
                    value.Spread = this;
                }
            }
        }

        [Category("Workbook")]
        [Browsable(false)]
        internal IColorPalette Colors
        {
            get
            {
                return ((IWorkbook)this.WorkbookInternal).Colors;
            }
            set
            {
                ((IWorkbook)this.WorkbookInternal).Colors = value;
            }
        }

        [Category("Workbook")]
        public NameInfoCollection Names
        {
            get
            {
                if (this._names == null)
                {
                    this._names = new NameInfoCollection(this);
                }

                return this._names;
            }
        }

        [Category("Workbook")]
        internal DocumentProperties BuiltinDocumentProperties
        {
            get
            {
                return this.WorkbookInternal.BuiltinDocumentProperties;
            }
            set
            {
                this.WorkbookInternal.BuiltinDocumentProperties = value;
            }
        }

        public void Refresh()
        {
            Invalidate(false, false);
        }

        /// <summary>
        /// A non-empty formula takes precedence over value. While the new row is selected, the
        /// command targets the anchor column as both its start and end column. Otherwise the cell
        /// type of the active cell builds the command.
        /// </summary>
        public Command CreateCellEditCommand(object value, string formula = null)
        {
            EditingData data = string.IsNullOrEmpty(formula) ? EditingData.FromValue(value) : EditingData.FromFormula(formula);
            if (this._isNewRowSelected)
            {
                int column = this._newRowAnchorColumn;
                return new NewDataRowCellEditCommand((WpfWorksheet)ActiveSheet, column, column, data);
            }
            var sheet = ActiveSheet;
            int row, col;
            sheet.View.GetActiveCell(out row, out col);
            return CellType.CellTypeBase.GetEditingCommand(sheet, row, col, false, ref data);
        }

        /// <summary>
        /// While the new row is selected, activeRow is -1 when the new row sits at the top and
        /// RowCount otherwise, for example 100 on a 100-row sheet, and activeColumn is the anchor.
        /// The active pane is reported in both cases.
        /// </summary>
        internal void GetActiveCell(out int paneRow, out int paneColumn, out int activeRow, out int activeColumn)
        {
            var sheet = ActiveSheet;
            sheet.LayoutManager.GetActivePane(out paneRow, out paneColumn);
            if (this._isNewRowSelected)
            {
                activeRow = sheet.DataManager.NewRowPosition == NewRowPosition.Top ? -1 : sheet.RowCount;
                activeColumn = this._newRowAnchorColumn;
                return;
            }
            var view = sheet.View;
            view.GetActiveCell(out activeRow, out activeColumn);
        }

        /// <summary>
        /// Before the pane controls exist, volatile cells are triggered directly on the calculation
        /// engine rather than through a pane.
        /// </summary>
        internal void RefreshVolatileCells(int paneRow, int paneColumn)
        {
            if (ControlsCreated)
            {
                GetPane(paneRow, paneColumn).RefreshVolatileCells();
            }
            else
            {
                this.WorkbookInternal.WorkbookSet.CalculationEngine.TriggerVolatileCells();
            }
        }

        /// <summary>
        /// Derives the horizontal DPI as 96 times M11 of the device transform, so 150% scaling (M11
        /// = 1.5) gives 144. When the control has no presentation source, 96 is used.
        /// </summary>
        private void SynchronizeDpi()
        {
            var ps = PresentationSource.FromVisual(this);
            if (ps != null)
            {
                Matrix matrix = ps.CompositionTarget.TransformToDevice;
                const double c = 96;
                this._dpiX = c * matrix.M11;
            }
            else
            {
                this._dpiX = 96;
            }
        }

        /// <summary>
        /// NaN marks a value not yet computed. The first read computes it, and later reads reuse it
        /// until _dpiX is set back to NaN.
        /// </summary>
        internal double DpiX
        {
            get
            {
                double v = this._dpiX;
                if (double.IsNaN(v))
                {
                    SynchronizeDpi();
                    return this._dpiX;
                }

                return v;
            }
        }

        internal static bool IsAllowedTo(Worksheet worksheet, WorksheetLocks locks)
        {
            return worksheet.ProtectionMode == ProtectionMode.Chart ||
                ((int)locks == 0x2000 && (worksheet.Locks & locks) == 0);
        }
    }
}
