/*
 * Draws one pivot table cell as plain text and adds up to two interactive children: a filter
 * drop-down button in the bottom-right corner and an expand/collapse button placed to the left of
 * the text. The constructor decides which children exist. MeasureCore and ArrangeCore size and
 * place them, and VisualChildrenCount with GetVisualChild exposes them to the WPF visual tree. A
 * right-click builds a filter context menu for the pivot fields behind the cell. That menu is
 * first assembled by GeneratePivotContextMenu and its Add* helpers, then filled in with commands,
 * check marks and visibility by the UpdateFilterItems and UpdateContextMenuItems pair; the field
 * combo box reruns that second step whenever the selected field changes. A double-click toggles
 * the detail of the pivot item under the pointer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.API.PivotTables;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Windows.Media.TextFormatting;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable;
using GrapeCity.Wpf.SpreadSheet.PivotTable;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Utilities;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Font = GrapeCity.Spreadsheet.Font;
using PivotCellType = GrapeCity.Spreadsheet.API.PivotTables.PivotCellType;
using PivotTableHelper = GrapeCity.Spreadsheet.PivotTables.PivotTableHelper;
using Style = System.Windows.Style;
using Color = System.Windows.Media.Color;
using Border = System.Windows.Controls.Border;

namespace GrapeCity.Wpf.SpreadSheet.CellTypes
{
    /// <summary>
    /// Cell visual for pivot table cells, built on PlainTextCell so text rendering, padding and
    /// overflow come from the base class. The class adds only the child buttons, the context menu
    /// and the double-click handling.
    /// </summary>
    sealed class PivotTableCell : PlainTextCell, IContextMenuProvider, ICellOverflow, IMouseSupport
    {
        /// <summary>
        /// Null unless the constructor found a filter button at this cell in a non-print view;
        /// VisualChildrenCount, GetVisualChild and the layout overrides all test it for null.
        /// </summary>
        private FilterButton _filterButton;
        /// <summary>
        /// Null unless drill indicators are shown and the cell holds a collapsible pivot item; its
        /// presence changes both the child count and the child index order.
        /// </summary>
        private ExpandCollapseButton _expandCollapseButton;

        /// <summary>
        /// Takes view coordinates, maps them to model coordinates for every sheet and pivot lookup,
        /// renders the text through the base class, and only then creates the child buttons.
        /// TextPadding is set only when drill indicators are on, even in print mode, so printed
        /// text keeps the indent the button would occupy.
        /// </summary>
        public PivotTableCell(PaintingContext paintingContext, int viewRow, int viewColumn, object cellValue, ref CfExecutedResult cellFormat, IPivotTableCellType pivotTableCellType)
        {
            // Print view suppresses the filter button entirely and the expand/collapse button
            // unless the pivot table asks to print drill indicators.
            var isPrint = (paintingContext.Spread.ViewMode == ViewMode.Print);
            var sheet = paintingContext.Worksheet; //BugID=D175301
            var pivotTable = pivotTableCellType.PivotTable; //BugID=D175301
            // Row and column here are model indices; viewRow and viewColumn are kept only for
            // positioning the filter button and for the base renderer, so mixing them up breaks
            // hidden or reordered rows and columns.
            int row = paintingContext.RowLayoutModel.GetModelIndex(viewRow);//BugID=D175301
            int column = paintingContext.ColumnLayoutModel.GetModelIndex(viewColumn);//BugID=D175301

            FormatOptions formatOptions = 0;

            // The data body range may be null, for example when the table has no data area, so the
            // flag below is then never set.
            var cell = pivotTable.DataBodyRange;//BugID=D177557
            //Update BugId 410139
            if (cell != null)
            {
                // Builds an inclusive rectangle from the body's corner cells; e.g. a body of rows
                // 5..9 and columns 2..4 flags a cell at model (7,3) but not one at (4,3).
                var range = new Reference(cell.Row, cell.Column, cell.Row2, cell.Column2);
                if(range.Contains(row,column))
                {
                    // The option is collected before the base call because PlainTextCellInternal
                    // consumes formatOptions during that call; setting it later would have no
                    // effect on formatting.
                    formatOptions |= FormatOptions.PivotTableCell;
                }
            }

            // Must run before TextPadding and Overflow are set below, since the base setup would
            // otherwise be applied after, or over, the pivot-specific values.
            base.PlainTextCellInternal(paintingContext, paintingContext.Spread, viewRow, viewColumn, cellValue, ref cellFormat, formatOptions);

            //UpdateBugId 495212
            bool workbookProtected = BelnoRex.IsAllowedTo((Worksheet)sheet, WorksheetLocks.UsePivotTableReports);
            if (!isPrint && PivotTableHelper.HasFilterButton(sheet, row, column))
            {
                // Reads whether the field is filtered and its sort order so the button icon can
                // show a filter mark and a sort arrow.
                PivotTableHelper.GetFilterButtonState(sheet, row, column, out var isFiltering, out var sortOrder);
                _filterButton = new FilterButton(paintingContext.Spread, paintingContext.WorksheetInternal, null)
                {
                    Row = viewRow,
                    Column = viewColumn,
                    IsFiltering = isFiltering,
                    IsSorting = (sortOrder != FieldSortType.FieldSortManual),
                    SortingOrder = (sortOrder == FieldSortType.FieldSortDescending) ? SortOrder.Descending : SortOrder.Ascending,
                };
                // Registering the child here is what lets VisualChildrenCount count it, so the
                // button is only drawn once both the field and this call are in place.
                AddVisualChild(_filterButton);
                _filterButton.IsEnabled = workbookProtected;
            }
            if (pivotTable.ShowDrillIndicators)
            {
                var cellInternal = sheet.Cells[row, column];//BugID=D175301
                var pivotCell = cellInternal.PivotCell;
                // Only cells whose pivot cell type is PivotItem supply an item; subtotal, data or
                // empty cells pass null to the padding and collapse lookups below.
                var pivotItem = (pivotCell?.PivotCellType == PivotCellType.PivotItem) ? pivotCell.PivotItem : null;

                // The double cast goes through the interface so the concrete cell type can supply
                // GetTextPadding, which makes room on the left for the drill icon.
                PivotTableCellType type = (PivotTableCellType)(IPivotTableCellType)pivotTableCellType;
                //Update BugID=362790
                TextPadding = type.GetTextPadding(paintingContext, pivotItem, row, column, ref cellFormat);

                if (!isPrint || pivotTable.PrintDrillIndicators)
                {
                    // The helper returns the item that the button would expand or collapse, or
                    // null when the cell has nothing to toggle, in which case no button is
                    // created.
                    var collapse = PivotTableHelper.GetCollapsePivotItem(sheet, row, column, pivotItem, false);
                    if (collapse != null)
                    {
                        // The padding grows with the line height of the cell's font, so larger
                        // fonts push the icon further from the text.
                        var padding = FarPoint.Win.Spread.PivotTableHelper.GetIconPadding(GetLineHeight(paintingContext.Spread, cellFormat.Format.Font));
                        // The button starts in the state of pivotItem.ShowDetail and is scaled by
                        // the current zoom so it matches the zoomed text.
                        _expandCollapseButton = new ExpandCollapseButton(pivotItem.ShowDetail, paintingContext.ZoomScale, padding);
                        AddVisualChild(_expandCollapseButton);
                        _expandCollapseButton.IsEnabled = workbookProtected;
                    }
                }
            }
            // Set explicitly so that mouse input reaches the cell and its HitTestCore override.
            base.IsHitTestVisible = true;
            // Overflow into neighbouring cells is allowed only where the pivot helper says so;
            // otherwise the text is kept within its own cell.
            this.Overflow = PivotTableHelper.CanOverflow(sheet, row, column) ? CellOverflow.Overflow : CellOverflow.None;
        }

        /// <summary>
        /// Returns the horizontal room the drill icon needs in device-independent units: the button
        /// size scaled by 96/dpi plus padding on both sides. For example, a button size of 24 at
        /// 192 dpi becomes 12, and with a padding of 3 the total is 12 + 3 * 2 = 18.
        /// </summary>
        internal static double GetIconTotalWidth(double zoomScale, double dpi, BelnoRex spread, Font font)
        {
            //BugID=D313349
            return ExpandCollapseButton.GetBtnSize(zoomScale, dpi) * 96d / dpi + FarPoint.Win.Spread.PivotTableHelper.GetIconPadding(GetLineHeight(spread, font)) * 2;
        }

        /// <summary>
        /// Measures the height of one line of text in the given font, rounded down to whole units.
        /// If the font name is not known to the spread's shared objects, the font passed in is
        /// first renamed to the fallback of the Normal style font, so the measurement uses a font
        /// that actually exists.
        /// </summary>
        private static int GetLineHeight(BelnoRex spread, Font font)
        {
            if (!spread.SharedObjects.IsFontExisted(font.Name))
            {
                var normalStyle = spread.WorkbookInternal.Styles.NormalStyle;
                var normalFont = normalStyle.Font;
                normalFont = normalFont.Fallback();
                font.Name = normalFont.Name;
            }
            //BugID=D313464
            var chars = "Ag";
            // A sample with a tall capital and a descender spans both ascent and descent, so the
            // measured height is a full line rather than lowercase height.
            var text = CreateFormatedText(chars, spread, new GenericTextRunProperties(ref font, spread));
            return (int)text.Height;
        }

        /// <summary>
        /// Between 0 and 2: one for each button that the constructor created.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                int i = 0;
                if (_filterButton != null) i++;
                if (_expandCollapseButton != null) i++;

                return i;
            }
        }

        /// <summary>
        /// With a filter button, index 0 is that button and any other index is the expand/collapse
        /// button. Without it, every index returns the expand/collapse button, which is the only
        /// child possible when the count is 1.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (_filterButton == null)
            {
                return this._expandCollapseButton;
            }

            return (index == 0) ? (Visual)_filterButton : (Visual)_expandCollapseButton;
        }

        /// <summary>
        /// Each child is measured before the base measurement so that their DesiredSize values are
        /// current when ArrangeCore reads them.
        /// </summary>
        protected override Size MeasureCore(Size availableSize)
        {
            if (_filterButton != null)
            {
                // The filter button is a square capped at 17 units and shrunk to fit; e.g. an
                // available size of 40 by 12 gives a 12 by 12 button.
                double size = Math.Min(Math.Min(availableSize.Width, 17), Math.Min(availableSize.Height, 17));
                _filterButton.Measure(new Size(size, size));
            }
            if (_expandCollapseButton != null)
            {
                _expandCollapseButton.Measure(availableSize);
            }
            // The returned size comes from the base text cell, so the buttons never enlarge the
            // cell.
            return base.MeasureCore(availableSize);   // size to fit Children
        }

        protected override void ArrangeCore(Rect finalRect)
        {
            // The base arrangement goes first; the button placement below depends on the text
            // rectangle computed by Render and on the base VisualRect.
            base.ArrangeCore(finalRect);
            if (_filterButton != null)
            {
                // Same 17-unit square as in MeasureCore; the Max(0, ...) keeps the button inside
                // the cell when the cell is narrower or shorter than the button.
                double size = Math.Min(Math.Min(finalRect.Width, 17), Math.Min(finalRect.Height, 17));
                // Anchors the button to the bottom-right corner; for a final rectangle of 80 by 20
                // the button is 17 by 17 at (63, 3).
                _filterButton.Arrange(new Rect(Math.Max(0, finalRect.Width - size), Math.Max(finalRect.Height - size, 0), size, size));
            }
            if (_expandCollapseButton != null)
            {
                Size desiredSize = _expandCollapseButton.DesiredSize;
                Size bufferSize = finalRect.Size;
                // Rendering with no drawing context only computes where the text would go, giving
                // the rectangle the icon is positioned against.
                Rect visualRect = this.Render(null, bufferSize);

                // The clip starts empty and is replaced only for the overflow and clip modes
                // handled in the switch below.
                Rect clip = Rect.Empty;
                var borderThichness = BorderThickness;

                // An empty text rectangle (zero width or height) leaves the button unarranged.
                if (visualRect.Width * visualRect.Height != 0)
                {
                    switch (Overflow)
                    {
                        // When overflowing text has a visible rectangle from the base, that
                        // rectangle bounds the button, so the icon may follow text that spills
                        // into neighbours.
                        case CellOverflow.Overflow when VisualRect.Width > 0:
                            clip = VisualRect;
                            break;
                        case CellOverflow.Overflow:
                        case CellOverflow.Clip:
                            {
                                // Otherwise the button is bounded by the cell's inner area, i.e.
                                // the buffer size minus the four border thicknesses.
                                double width = bufferSize.Width - borderThichness.Left - borderThichness.Right;
                                double height = bufferSize.Height - borderThichness.Top - borderThichness.Bottom;
                                clip = new Rect(borderThichness.Left, borderThichness.Top, width, height);
                                break;
                            }
                    }

                    // Places the button to the left of the text, inside the padding reserved by
                    // GetTextPadding. For example, with text at x = 30, TextPadding 20, a button
                    // 12 wide and IconPadding 3, x = 30 + 20 - 12 - 3 = 35.
                    double x = visualRect.X + TextPadding - desiredSize.Width - _expandCollapseButton.IconPadding;
                    // Centres the button vertically on the text; a 12-high button in a text
                    // rectangle at y = 0 and 20 high sits at y = 4.
                    double y = visualRect.Y + (visualRect.Height - desiredSize.Height) / 2;

                    // Trims the button so it does not pass the clip's right or bottom edge; a
                    // negative result means it lies wholly outside and is skipped below.
                    double width2 = Math.Min(x + desiredSize.Width, clip.Right) - x;
                    double height2 = Math.Min(y + desiredSize.Height, clip.Bottom) - y;

                    if (width2 >= 0 && height2 >= 0)
                    {
                        _expandCollapseButton.Arrange(new Rect(x, y, width2, height2));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the filter menu for the pivot field or fields behind this cell, or null when
        /// there is nothing to show.
        /// </summary>
        ContextMenu IContextMenuProvider.GetContextMenu()
        {
            // Looks up the open pivot table field list window by its name to check its
            // deferred-update option.
            var window = PivotTableContextMenu.GetWindow("FieldListForm");
            //BugID=D293609
            if (window != null && window.Visibility == Visibility.Visible)
            {
                var designerDialog = window as DesignerDialog;
                if (designerDialog != null)
                {
                    var designer = designerDialog.DialogControl as PivotTableFields;
                    if (designer != null)
                    {
                        var value = designer.chkDeferLayoutUpdate.IsChecked;
                        // While that window is visible with deferred layout update checked, no
                        // menu is offered, since filter changes made from the menu would bypass
                        // the deferred update.
                        if (value != null && value.Value)
                        {
                            return null; 
                        }
                    }
                }
            }

            var spread = this.Spread;
            // Resolves this visual to sheet coordinates; the cell and field lookups that follow
            // use the active sheet.
            CellLocation cellLocation = spread.GetCell(this, out int row, out int column);
            var cell = spread.Workbook.ActiveSheet.Cells[(int)cellLocation.Row, (int)cellLocation.Column];

            var pivotTable = cell.PivotTable;
            // Null or an empty array means the cell has no filterable field, and the method
            // returns null.
            var pivotFields = PivotTableHelper.GetFilterPivotFields(spread.Workbook.ActiveSheet, (int)cellLocation.Row, (int)cellLocation.Column);
            if (pivotFields != null)
            {
                int pivotFieldCount = pivotFields.Length;
                if (pivotFieldCount > 0)
                {
                    var pivotField = pivotFields[0];
                    var selectedIndex = 0;
                    // With several candidate fields, the menu preselects the one the active cell
                    // belongs to, if any; otherwise the first field stays selected.
                    if (pivotFieldCount > 1)
                    {
                        var book = spread.WorkbookInternal;
                        var sheet = book.ActiveSheet;
                        var activeCell = sheet.ActiveCell;
                        // Only when the active cell lies in the same pivot table, has the same
                        // orientation as the first candidate and a valid index is it matched; e.g.
                        // candidates with indices [2, 5, 7] and an active field index 5 give
                        // selectedIndex 1.
                        if (activeCell.PivotTable == pivotTable)
                        {
                            var activeField = activeCell.PivotField;
                            if (activeField != null && activeField.Orientation == pivotField.Orientation && activeField.Index >= 0)
                            {
                                var fieldIndex = activeField.Index;
                                for (int i = 0; i < pivotFieldCount; i++)
                                {
                                    if (pivotFields[i].Index == fieldIndex)
                                    {
                                        selectedIndex = i;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    return GeneratePivotContextMenu(spread.WorkbookInternal, pivotTable, pivotFields, selectedIndex);
                }
            }
            return null;
        }

        /// <summary>
        /// Assembles the filter menu for pivotFields[selectedIndex]. A field selector appears at
        /// the top when there is more than one field. Page fields get only the search/checklist
        /// editor; other fields also get sort items, clear, label, date and value filter submenus
        /// and their separators. After assembly, UpdateFilterItems binds commands and states for
        /// the selected field. selectedIndex must be a valid index into a non-empty array.
        /// </summary>
        internal static FilterContextMenu GeneratePivotContextMenu(WpfWorkbook wpfWorkbook, IPivotTable pivotTable, IPivotField[] pivotFields, int selectedIndex = 0)
        {
            var pivotField = pivotFields[selectedIndex];
            var contextMenu = new FilterContextMenu();
            
            var stack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
            var comboText = new TextBlock()
            {
                Text = FilterContextMenuResource.GetString("ContextMenu.SelectField"),
                Margin = new Thickness(3, 0, 0, 3),
                FontSize = 12
            };
            var comboBox = new ComboBox() { Width = 265, Margin = new Thickness(3, 0, 0, 3), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, DisplayMemberPath = "Name", Background = new SolidColorBrush(System.Windows.Media.Colors.White)};
            var count = pivotFields.Length;
            // True for page fields; it decides between the short editor-only menu and the full
            // sort and filter menu.
            var isRowField = pivotField.Orientation == PivotFieldOrientation.PageField;
            for (int i = 0; i < count; i++)
            {
                comboBox.Items.Add(pivotFields[i]);
            }
            // The selector is added only when there are several fields; with one field the combo
            // box is created but never shown.
            if(count > 1)//BugID=D166265
            {
                stack.Children.Add(comboText);
                stack.Children.Add(comboBox);
                // The selector is wrapped in a menu item so it sits inside the menu;
                // StaysOpenOnClick keeps the menu open while the user picks a field.
                var comboBoxItem = new MenuItem();
                comboBoxItem.Header = stack;
                comboBoxItem.StaysOpenOnClick = true;
                // A collapsed zero-size icon leaves the icon column empty for this item.
                comboBoxItem.Icon = new System.Windows.Shapes.Rectangle { Width = 0, Height = 0, Visibility = Visibility.Collapsed };
                comboBoxItem.Style = GetNoHighlightMenuItemStyle();
                contextMenu.Items.Add(comboBoxItem);
                if (count == 1)
                {
                    comboBoxItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    contextMenu.Items.Add(new Separator { Margin = new Thickness(-26, 0, 3, 0) });
                }
            }

            // Selecting before the SelectionChanged handler is attached (at the end) keeps this
            // initial selection from running UpdateFilterItems a second time.
            comboBox.SelectedIndex = selectedIndex;
            var autoFilterEditor = new AutoFilterEditor(wpfWorkbook.Spread);
            var autoFilterEditorItem = new SearchMenuItem();
            autoFilterEditorItem.Header = autoFilterEditor;
            if (isRowField)
            {
                // The negative margin pulls the editor left over the menu's icon column.
                autoFilterEditorItem.Margin = new Thickness(-26, 0, 0, 0); //BugID=D168414
            }
            else
            {
                // Children are added in display order: sort items, sort separator, clear, label,
                // date and value filters, filter separator, then the editor last.
                AddSortItem(contextMenu, false);
                var separatorSort = new Separator();
                // The separators get names because UpdateContextMenuItems finds them by name to
                // hide them for page fields.
                separatorSort.Name = "SortSeparator";
                contextMenu.Items.Add(separatorSort);
                AddClearFilter(contextMenu);
                AddLabelFilter(contextMenu);
                AddDateFilter(contextMenu);
                AddValueFilter(contextMenu);
                var separatorFilter = new Separator();
                separatorFilter.Name = "FilterSeparator";
                contextMenu.Items.Add(separatorFilter);
                // The handler reads the editor, menu and workbook back from this tag to rebuild
                // the menu for a newly chosen field.
                comboBox.Tag = Tuple.Create(autoFilterEditor, contextMenu, wpfWorkbook);
            }

            contextMenu.Items.Add(autoFilterEditorItem);
            // Fills the editor's checklist and binds every menu command for the initial field;
            // until this runs, the filter items have no commands and the sort items still show
            // their placeholder headers.
            UpdateFilterItems(pivotField, autoFilterEditor, contextMenu, wpfWorkbook); //BugID=D167112
            comboBox.SelectionChanged += ComboBox_SelectionChanged;//BugID=D163191
            return contextMenu;
        }

        /// <summary>
        /// Builds the Value Filters submenu. Each comparison item carries its PivotFilterType both
        /// as Name and as Tag; the second UpdateFilterItems overload later dispatches on the Tag
        /// and finds the clear item by its Name "ClearMenuItem".
        /// </summary>
        private static void AddValueFilter(ContextMenu contextMenu)
        {
            var value = new GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ValueFilters")), Name = "ValueFilter" };

            var clear = new MenuItem() { Name = "ClearMenuItem", Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ClearFilter")) };
            value.Items.Add(clear);

            value.Items.Add(new Separator());
            var item = new MenuItem() { Name = PivotFilterType.ValueEqual.ToString(), Tag = PivotFilterType.ValueEqual, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Equals")) };
            value.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.ValueNotEqual.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotEqual")), Tag = PivotFilterType.ValueNotEqual };
            value.Items.Add(item);
            value.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.ValueGreaterThan.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.GreaterThan")), Tag = PivotFilterType.ValueGreaterThan };
            value.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.ValueGreaterThanOrEqualTo.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.GreaterThanOrEqualTo")), Tag = PivotFilterType.ValueGreaterThanOrEqualTo };
            value.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.ValueLessThan.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LessThan")), Tag = PivotFilterType.ValueLessThan };
            value.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.ValueLessThanOrEqualTo.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LessThanOrEqualTo")), Tag = PivotFilterType.ValueLessThanOrEqualTo };
            value.Items.Add(item);
            value.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.ValueBetween.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Between")), Tag = PivotFilterType.ValueBetween };
            value.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.ValueNotBetween.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NotBetween")), Tag = PivotFilterType.ValueNotBetween };
            value.Items.Add(item);
            value.Items.Add(new Separator());
            // Top10 stands for the whole family of top and bottom filters; UpdateFilterItems swaps
            // in the actual type when such a filter is active.
            item = new MenuItem() { Name = PivotFilterType.Top10.ToString(), Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Top10")), Tag = PivotFilterType.Top10 };
            value.Items.Add(item);
            contextMenu.Items.Add(value);
        }

        /// <summary>
        /// Builds the Label Filters submenu in the same Name and Tag pattern as the value filters,
        /// grouped by separators into equality, prefix/suffix, containment, ordering and range
        /// tests.
        /// </summary>
        private static void AddLabelFilter(ContextMenu contextMenu)
        {
            var label = new GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LabelFilters")), Name = "LabelFilter" };

            var clear = new MenuItem() { Name = "ClearMenuItem", Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ClearFilter")) };
            label.Items.Add(clear);

            label.Items.Add(new Separator());
            var item = new MenuItem() { Name = PivotFilterType.CaptionEqual.ToString(), Tag = PivotFilterType.CaptionEqual, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Equals")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionNotEqual.ToString(), Tag = PivotFilterType.CaptionNotEqual, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotEqual")) };
            label.Items.Add(item);
            label.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.CaptionBeginsWith.ToString(), Tag = PivotFilterType.CaptionBeginsWith, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.BeginsWith")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionNotBeginsWith.ToString(), Tag = PivotFilterType.CaptionNotBeginsWith, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotBeginWith")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionEndsWith.ToString(), Tag = PivotFilterType.CaptionEndsWith, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.EndsWith")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionNotEndsWith.ToString(), Tag = PivotFilterType.CaptionNotEndsWith, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotEndWith")) };
            label.Items.Add(item);
            label.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.CaptionContains.ToString(), Tag = PivotFilterType.CaptionContains, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Contains")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionNotContains.ToString(), Tag = PivotFilterType.CaptionNotContains, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.DoesNotContains")) };
            label.Items.Add(item);
            label.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.CaptionGreaterThan.ToString(), Tag = PivotFilterType.CaptionGreaterThan, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.GreaterThan")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionGreaterThanOrEqualTo.ToString(), Tag = PivotFilterType.CaptionGreaterThanOrEqualTo, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.GreaterThanOrEqualTo")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionLessThan.ToString(), Tag = PivotFilterType.CaptionLessThan, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LessThan")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionLessThanOrEqualTo.ToString(), Tag = PivotFilterType.CaptionLessThanOrEqualTo, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LessThanOrEqualTo")) };
            label.Items.Add(item);
            label.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.CaptionBetween.ToString(), Tag = PivotFilterType.CaptionBetween, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Between")) };
            label.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.CaptionNotBetween.ToString(), Tag = PivotFilterType.CaptionNotBetween, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NotBetween")) };
            label.Items.Add(item);
            contextMenu.Items.Add(label);
        }

        /// <summary>
        /// Builds the Date Filters submenu: a clear item, comparisons that open a dialog, fixed
        /// periods relative to the current date that apply at once, a nested submenu of quarters
        /// and months, and a custom filter item that has no Tag and is handled by its Name.
        /// </summary>
        private static void AddDateFilter(ContextMenu contextMenu)
        {
            var date = new GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.PivotTableDateFilter")), Name = "DateFilter" };
            
            var clear = new MenuItem() { Name = "ClearMenuItem", Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ClearFilter")) };
            date.Items.Add(clear);

            date.Items.Add(new Separator());
            var item = new MenuItem() { Name = PivotFilterType.DateEqual.ToString(), Tag = PivotFilterType.DateEqual, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Equals")) };
            date.Items.Add(item);

            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateBefore.ToString(), Tag = PivotFilterType.DateBefore, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Before")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateAfter.ToString(), Tag = PivotFilterType.DateAfter, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.After")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateBetween.ToString(), Tag = PivotFilterType.DateBetween, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Between")) };
            date.Items.Add(item);

            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateTomorrow.ToString(), Tag = PivotFilterType.DateTomorrow, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Tomorrow")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateToday.ToString(), Tag = PivotFilterType.DateToday, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Today")) };
            date.Items.Add(item);
            var yesterdayItem = new MenuItem()
            {
                Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Yesterday")),
                Tag = (PivotFilterType.DateYesterday),
                Name = (PivotFilterType.DateYesterday).ToString()
            };
            item = yesterdayItem;
            date.Items.Add(item);

            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateNextWeek.ToString(), Tag = PivotFilterType.DateNextWeek, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextWeek")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateThisWeek.ToString(), Tag = PivotFilterType.DateThisWeek, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisWeek")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateLastWeek.ToString(), Tag = PivotFilterType.DateLastWeek, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastWeek")) };
            date.Items.Add(item);


            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateNextMonth.ToString(), Tag = PivotFilterType.DateNextMonth, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextMonth")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateThisMonth.ToString(), Tag = PivotFilterType.DateThisMonth, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisMonth")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateLastMonth.ToString(), Tag = PivotFilterType.DateLastMonth, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastMonth")) };
            date.Items.Add(item);


            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateNextQuarter.ToString(), Tag = PivotFilterType.DateNextQuarter, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextQuarter")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateThisQuarter.ToString(), Tag = PivotFilterType.DateThisQuarter, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisQuarter")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateLastQuarter.ToString(), Tag = PivotFilterType.DateLastQuarter, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastQuarter")) };
            date.Items.Add(item);


            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateNextYear.ToString(), Tag = PivotFilterType.DateNextYear, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.NextYear")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateThisYear.ToString(), Tag = PivotFilterType.DateThisYear, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.ThisYear")) };
            date.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateLastYear.ToString(), Tag = PivotFilterType.DateLastYear, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.LastYear")) };
            date.Items.Add(item);


            date.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateYearToDate.ToString(), Tag = PivotFilterType.DateYearToDate, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.YearToDate")) };
            date.Items.Add(item);

            date.Items.Add(new Separator());
            // This nested submenu has no Tag of its own; UpdateFilterItems recognises it by Name
            // and walks its quarter and month items recursively.
            var dateRangeMenu = new GrapeCity.Wpf.SpreadSheet.Controls.FilterContextMenuItem() { Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.AllDatesInThePeroid")), Name = $"AllDatesInThePeriod" };

            item = new MenuItem() { Name = PivotFilterType.DateQuater1.ToString(), Tag = PivotFilterType.DateQuater1, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q1")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateQuater2.ToString(), Tag = PivotFilterType.DateQuater2, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q2")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateQuater3.ToString(), Tag = PivotFilterType.DateQuater3, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q3")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateQuater4.ToString(), Tag = PivotFilterType.DateQuater4, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.Q4")) };
            dateRangeMenu.Items.Add(item);

            dateRangeMenu.Items.Add(new Separator());
            item = new MenuItem() { Name = PivotFilterType.DateJanuary.ToString(), Tag = PivotFilterType.DateJanuary, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M1")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateFebruary.ToString(), Tag = PivotFilterType.DateFebruary, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M2")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateMarch.ToString(), Tag = PivotFilterType.DateMarch, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M3")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateApril.ToString(), Tag = PivotFilterType.DateApril, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M4")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateMay.ToString(), Tag = PivotFilterType.DateMay, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M5")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateJune.ToString(), Tag = PivotFilterType.DateJune, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M6")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateJuly.ToString(), Tag = PivotFilterType.DateJuly, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M7")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateAugust.ToString(), Tag = PivotFilterType.DateAugust, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M8")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateSeptember.ToString(), Tag = PivotFilterType.DateSeptember, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M9")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateOctober.ToString(), Tag = PivotFilterType.DateOctober, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M10")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateNovember.ToString(), Tag = PivotFilterType.DateNovember, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M11")) };
            dateRangeMenu.Items.Add(item);
            item = new MenuItem() { Name = PivotFilterType.DateDecember.ToString(), Tag = PivotFilterType.DateDecember, Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.M12")) };

            dateRangeMenu.Items.Add(item);
            date.Items.Add(dateRangeMenu);

            date.Items.Add(new Separator());
            // Without a Tag, this item is matched by the name "CustomFilterDate" and gets a dialog
            // command whose initial type depends on the active date filter.
            item = new MenuItem() { Name = $"CustomFilterDate", Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.CustomFilter")) };

            date.Items.Add(item);
            contextMenu.Items.Add(date);
        }

        /// <summary>
        /// Rebuilds the menu's states and commands for the field just chosen in the selector, using
        /// the editor, menu and workbook stored in the combo box Tag by GeneratePivotContextMenu.
        /// </summary>
        private static void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            var field = (IPivotField)(((ComboBox)sender)).SelectedItem;
            var tag = (Tuple<AutoFilterEditor, FilterContextMenu, WpfWorkbook>)comboBox.Tag;
            UpdateFilterItems(field, tag.Item1, tag.Item2, tag.Item3);
        }

        /// <summary>
        /// Refreshes the menu for one field: loads the field's items and their visibility bitmap
        /// into the editor, points the editor's command at this field, and for fields other than
        /// page fields updates the sort and filter items using the field's current label and value
        /// filters.
        /// </summary>
        private static void UpdateFilterItems(IPivotField pivotField, AutoFilterEditor autoFilterEditor, ContextMenu contextMenu, Workbook workbook)
        {
            var dataInfo = UIHelper.GetPivotFilterData(pivotField, out var indexBitmap);
            var pivotItems = pivotField.PivotItems;
            var isRowField = pivotField.Orientation == PivotFieldOrientation.PageField;//BugID=D167110
            var multiSelect = pivotField.EnableMultiplePageItems;//BugID=D169037
            // Multiple selection is restricted only for page fields, and there follows
            // EnableMultiplePageItems; every other field always allows it.
            autoFilterEditor.UpdateDataInfo(dataInfo, indexBitmap, isRowField,isRowField? pivotField.EnableMultiplePageItems : true);//BugID=D169037
            //set textbox and button click command//D168938
            autoFilterEditor.Command = new PivotTableFilterCommand(workbook, pivotField.PivotTable, pivotField.Index, (IndexBitmap)null);

            if (!isRowField)//BugID=D293938
            {
                // The helper splits the field's current filters into a label or date filter and a
                // value filter; either may be null.
                FarPoint.Win.Spread.PivotTableHelper.GetFilters(pivotField, out var labelFilter, out var valueFilter);
                UpdateContextMenuItems(contextMenu, pivotField, dataInfo, labelFilter, valueFilter, workbook);
            }
        }

        /// <summary>
        /// Walks the top-level menu items by Name and sets each one's text, icon, command, enabled
        /// state and visibility for the given field. Page fields collapse every sort and filter
        /// item; label filters show only for non-date data and date filters only for date data.
        /// Top-level items that fall through the switch, such as the editor item, are left
        /// untouched.
        /// </summary>
        private static void UpdateContextMenuItems(ContextMenu contextMenu, IPivotField pivotField, FilterData dataInfo,IPivotFilter labelFiler, IPivotFilter valueFilter, Workbook workbook)
        {
            var lightGrayColor = Color.FromRgb(0xC5, 0xC5, 0xC5);
            var grayColor = Color.FromRgb(0x96, 0x96, 0x96);
            // New icon borders are built on each call, so a highlight from a previous field does
            // not carry over when the selector changes.
            var sortAscBorder = new Border() { Child = new System.Windows.Controls.Image() { SnapsToDevicePixels = true, Source = SR.GetImage("SortAscending.png") } };
            var sortDescBorder = new Border() { Child = new System.Windows.Controls.Image() { SnapsToDevicePixels = true, Source = SR.GetImage("SortDescending.png") } };

            var pivotTable = pivotField.PivotTable;
            var isDate = dataInfo.Type == FilterDataType.Date;
            var isRowField = pivotField.Orientation == PivotFieldOrientation.PageField;
            // When the field cannot be sorted, the sort items stay visible but disabled.
            var sortable = PivotTableHelper.IsSortable(pivotField);
            int baseField;
            var isGroupField = IsGroupField(pivotField, out baseField);
            foreach (var item in contextMenu.Items)
            {
                var menuitem = item as MenuItem;
                if (menuitem != null)
                {
                    var name = menuitem.Name;
                    switch (name)
                    {
                        case "SortAtoZ":
                            if (isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }
                            if (isDate)
                            {
                                ((AccessTextControl)(menuitem.Header)).Text = FilterContextMenuResource.GetString("ContextMenu.SortAscendingDate");//BugID=D166288
                            }
                            else if (dataInfo.Type == FilterDataType.Number)
                            {
                                ((AccessTextControl)(menuitem.Header)).Text = FilterContextMenuResource.GetString("ContextMenu.SortAscendingNumber");
                            }
                            else
                            {
                                ((AccessTextControl)(menuitem.Header)).Text = FilterContextMenuResource.GetString("ContextMenu.SortAscendingText");
                            }

                            menuitem.Command = new PivotTableSortCommand(workbook, pivotTable, pivotField.Index, /*BugID=D252661*/FieldSortType.FieldSortAscending);
                            // The current sort direction is marked by framing its icon with a gray
                            // border.
                            if (pivotField.AutoSortOrder == FieldSortType.FieldSortAscending)
                            {
                                sortAscBorder.Background = new SolidColorBrush(lightGrayColor);
                                sortAscBorder.BorderBrush = new SolidColorBrush(grayColor);
                                sortAscBorder.BorderThickness = new Thickness(1);
                            }

                            menuitem.Icon = sortAscBorder;
                            menuitem.IsEnabled = sortable;
                            continue;
                        case "SortZtoA":
                            if (isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }
                            if (isDate)
                            {
                                ((AccessTextControl)(menuitem.Header)).Text = FilterContextMenuResource.GetString("ContextMenu.SortDescendingDate");//BugID=D166288
                            }
                            else if (dataInfo.Type == FilterDataType.Number)
                            {
                                ((AccessTextControl)(menuitem.Header)).Text = FilterContextMenuResource.GetString("ContextMenu.SortDescendingNumber");
                            }
                            else
                            {
                                ((AccessTextControl)(menuitem.Header)).Text = FilterContextMenuResource.GetString("ContextMenu.SortDescendingText");
                            }

                            menuitem.Command = new PivotTableSortCommand(workbook, pivotTable, pivotField.Index, /*BugID=D252661*/FieldSortType.FieldSortDescending);
                            if (pivotField.AutoSortOrder == FieldSortType.FieldSortDescending)
                            {
                                sortDescBorder.Background = new SolidColorBrush(lightGrayColor);
                                sortDescBorder.BorderBrush = new SolidColorBrush(grayColor);
                                sortDescBorder.BorderThickness = new Thickness(1);
                            }

                            menuitem.Icon = sortDescBorder;
                            menuitem.IsEnabled = sortable;
                            continue;
                        case "MoreSortOption":
                            if (isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }

                            menuitem.Command = new PivotTableCusSortCommand(workbook, pivotTable, pivotField);
                            menuitem.IsEnabled = sortable;
                            continue;
                        case "ClearAllFilter":
                            if (isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }

                            // Clearing is possible when any label or value filter exists or when
                            // at least one item is hidden by the checklist.
                            var enableClear = labelFiler != null || valueFilter != null || (pivotField.HiddenItems != null && pivotField.HiddenItems.Count > 0);
                            ((AccessTextControl)(menuitem.Header)).Text = string.Format(FilterContextMenuResource.GetString("ContextMenu.ClearMenuStrip"), pivotField.Name);//BugID=D166296
                            if (enableClear)
                            {
                                menuitem.Icon = new System.Windows.Controls.Image() { Source = SR.GetImage("EnableClearFilter.png") };
                                menuitem.Command = new PivotTableClearFilterCommand(workbook, pivotTable, pivotField.Index, null);
                            }
                            else
                            {
                                menuitem.Icon = new System.Windows.Controls.Image() { Source = SR.GetImage("DisableClearFilter.png") };
                                menuitem.Command = null;
                            }
                            menuitem.IsEnabled = enableClear;
                            continue;
                        case "LabelFilter":
                            if (isDate || isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }
                            UpdateFilterItems(menuitem, pivotField, dataInfo, labelFiler, workbook);
                            menuitem.Visibility = Visibility.Visible;
                            continue;
                        case "ValueFilter":
                            if (isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }

                            // Value filters need at least one data field to compare against, so
                            // with none the submenu stays visible but disabled.
                            if (pivotField.PivotTable.DataFields.Count > 0)
                            {
                                UpdateFilterItems(menuitem, pivotField, dataInfo, valueFilter, workbook);
                                menuitem.IsEnabled = true;
                            }
                            else
                            {
                                menuitem.IsEnabled = false;
                            }
                            continue;
                        case "DateFilter":
                            if (!isDate || isRowField)
                            {
                                menuitem.Visibility = Visibility.Collapsed;
                                continue;
                            }
                            //BugID = D169016 CustomFilter has checked and called UpdateFilterItems and IsChecked reset.
                            var hasLabelFilter = UpdateFilterItems(menuitem, pivotField, dataInfo, labelFiler, workbook);
                            menuitem.Visibility = Visibility.Visible;
                            menuitem.IsChecked = hasLabelFilter;


                            // For a date group field whose base field is a page field, the date
                            // filter is disabled; if the base field cannot be found, the enabled
                            // state is left as it was.
                            if (isGroupField && baseField >= 0)
                            {
                                var bf = pivotField.PivotTable.PivotFields[baseField];
                                if(bf!= null)
                                    menuitem.IsEnabled = !(bf.Orientation == PivotFieldOrientation.PageField); //BugID=D169204
                                continue;
                            }
                            else
                            {
                                menuitem.IsEnabled = true;
                            }
                            continue;
                    }
                    continue;
                }

                var splitter = item as Separator;
                if (splitter != null)
                {
                    // Both named separators are hidden for page fields, matching the collapsed
                    // sort and filter items around them.
                    if (splitter.Name == "FilterSeparator" || splitter.Name == "SortSeparator")
                    {
                        splitter.Visibility = pivotField.Orientation == PivotFieldOrientation.PageField ? Visibility.Collapsed :Visibility.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// True only when the helper reports a grouped field whose grouping is not numeric, such as
        /// a date grouping; baseField is the index of the field it was grouped from.
        /// </summary>
        internal static bool IsGroupField(IPivotField pivotField, out int baseField)
        {
            if (UIHelper.IsGroupField(pivotField, out baseField, out var isNumberGroup) && !isNumberGroup)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the command and check state of every item in one filter submenu and returns whether
        /// the field's current filter matches one of its items. Items with a PivotFilterType Tag
        /// fall into three kinds: text-pattern label tests, which are disabled on group fields;
        /// comparison tests, which open a dialog; and every other type, such as the fixed date
        /// periods, quarters and months, which apply at once. Items without a Tag are handled by
        /// Name, and the nested period submenu is processed recursively.
        /// </summary>
        private static bool UpdateFilterItems(System.Windows.Controls.MenuItem contextMenu, IPivotField pivotField, FilterData dataInfo, IPivotFilter filter, Workbook workbook)
        {
            var pivotTable = pivotField.PivotTable;
            bool customFilter = false;
            int baseField;
            var isGroupField = IsGroupField(pivotField, out baseField);

            foreach (var item in contextMenu.Items)
            {
                var menuitem = item as MenuItem;
                if (menuitem != null)
                {
                    if ((menuitem.Tag is PivotFilterType))
                    {
                        var type = (PivotFilterType)(menuitem.Tag);
                        switch (type)
                        {
                            case PivotFilterType.CaptionBeginsWith:
                            case PivotFilterType.CaptionNotBeginsWith:
                            case PivotFilterType.CaptionEndsWith:
                            case PivotFilterType.CaptionNotEndsWith:
                            case PivotFilterType.CaptionContains:
                            case PivotFilterType.CaptionNotContains:
                                // Prefix, suffix and containment tests are disabled on group
                                // fields and get no command or check state here.
                                if (isGroupField)
                                {
                                    menuitem.IsEnabled = false;
                                    continue;
                                }
                                menuitem.IsEnabled = true;
                                break;
                            case PivotFilterType.Top10:
                                // Relies on the top-N types lying in the enum range from Top10 up
                                // to ValueEqual; e.g. an active top-N filter of another kind in
                                // that range replaces type, so the dialog opens with it and the
                                // item shows checked.
                                if (filter != null && filter.FilterType >= PivotFilterType.Top10 && filter.FilterType < PivotFilterType.ValueEqual)
                                {
                                    type = filter.FilterType;
                                }
                                break;
                            case PivotFilterType.ValueEqual:
                            case PivotFilterType.ValueNotEqual:
                            case PivotFilterType.ValueGreaterThan:
                            case PivotFilterType.ValueGreaterThanOrEqualTo:
                            case PivotFilterType.ValueLessThan:
                            case PivotFilterType.ValueLessThanOrEqualTo:
                            case PivotFilterType.ValueBetween:
                            case PivotFilterType.ValueNotBetween:
                            case PivotFilterType.CaptionEqual:
                            case PivotFilterType.CaptionNotEqual:
                            case PivotFilterType.CaptionGreaterThan:
                            case PivotFilterType.CaptionGreaterThanOrEqualTo:
                            case PivotFilterType.CaptionLessThan:
                            case PivotFilterType.CaptionLessThanOrEqualTo:
                            case PivotFilterType.CaptionBetween:
                            case PivotFilterType.CaptionNotBetween:
                            case PivotFilterType.DateEqual:
                            case PivotFilterType.DateBefore:
                            case PivotFilterType.DateAfter:
                            case PivotFilterType.DateBetween:
                                break;
                            default:
                                // Clicking these items applies the filter directly through
                                // PivotTableFilterCommand instead of a dialog. The submenu's check
                                // state set here is temporary; the final assignment after the loop
                                // decides it.
                                if (filter != null && filter.FilterType == type)
                                {
                                    menuitem.IsChecked = true;
                                    contextMenu.IsChecked = true;
                                    customFilter = true;
                                }
                                else
                                {
                                    menuitem.IsChecked = false;
                                    contextMenu.IsChecked = false;
                                }
                                menuitem.Command = new PivotTableFilterCommand(workbook, pivotTable, pivotField.Index, type, null, null, -1, false);
                                continue;
                        }

                        // Dialog-based items, including the Top10 item, open the filter dialog
                        // preset to their type and are checked when the active filter has that
                        // same type.
                        menuitem.Command = new PivotTableDialogFilterCommand(workbook, pivotTable, pivotField, type);
                        if (filter != null && filter.FilterType == type)
                        {
                            menuitem.IsChecked = true;
                            customFilter = true;
                        }
                        else
                        {
                            menuitem.IsChecked = false;
                        }
                    }
                    else
                    {
                        switch (menuitem.Name)
                        {
                            case "ClearMenuItem":
                                // The clear item is enabled only when this submenu's field has an
                                // active filter, and its command removes exactly that filter.
                                if(filter != null)
                                {
                                    menuitem.IsEnabled = true;
                                    menuitem.Icon = new System.Windows.Controls.Image() { Source = SR.GetImage("EnableClearFilter.png") };
                                    menuitem.Command = new PivotTableClearFilterCommand(workbook, pivotTable, pivotField.Index, filter);
                                    continue;
                                }
                                else  //BugID=D166296
                                {
                                    menuitem.IsEnabled = false;
                                    menuitem.Icon = new System.Windows.Controls.Image() { Source = SR.GetImage("DisableClearFilter.png") };
                                    menuitem.Command = null;
                                    continue;
                                }
                            case "CustomFilterDate":
                                var filterType = PivotFilterType.DateEqual;
                                if (filter != null)
                                {
                                    switch (filter.FilterType)
                                    {
                                        case PivotFilterType.DateEqual:
                                        case PivotFilterType.DateBefore:
                                        case PivotFilterType.DateAfter:
                                        case PivotFilterType.DateBetween:
                                            filterType = filter.FilterType;
                                            menuitem.IsChecked = false;
                                            break;
                                        case PivotFilterType.DateNotEqual:
                                        case PivotFilterType.DateBeforeOrEqualTo:
                                        case PivotFilterType.DateAfterOrEqualTo:
                                        case PivotFilterType.DateNotBetween:
                                            filterType = filter.FilterType;
                                            customFilter = true;
                                            menuitem.IsChecked = true;
                                            break;
                                        default:
                                            menuitem.IsChecked = false;
                                            break;
                                    }
                                }
                                menuitem.Command = new PivotTableDialogFilterCommand(workbook, pivotTable, pivotField, filterType); //D168762
                                continue;
                            case "AllDatesInThePeriod":
                                // A match inside the quarters and months submenu also marks the
                                // whole date submenu as active.
                                if (UpdateFilterItems(menuitem, pivotField, dataInfo, filter, workbook))
                                {
                                    customFilter = true;
                                }
                                continue;
                        }
                    }
                }
                
            }

            // Overwrites any check state left by the loop, so the submenu is checked exactly when
            // one of its items matched.
            contextMenu.IsChecked = customFilter;
            return customFilter;
        }

        /// <summary>
        /// Source of every localized menu string used in this class.
        /// </summary>
        private static System.Resources.ResourceManager FilterContextMenuResource
        {
            get { return ResourceManagers.FilterContextMenu; }
        }

        /// <summary>
        /// Adds the ascending, descending and more-options sort items with the names that
        /// UpdateContextMenuItems looks up. The flag selects an alternate pair of icons. The first
        /// two headers are placeholders that UpdateContextMenuItems replaces.
        /// </summary>
        private static void AddSortItem(ContextMenu contextMenu, bool isOffice2016Black)
        {
            var lightGrayColor = Color.FromRgb(0xC5, 0xC5, 0xC5);
            var grayColor = Color.FromRgb(0x96, 0x96, 0x96);

            var sortAscBorder = new Border();
            var sortDescBorder = new Border();
            if (isOffice2016Black)
            {
                sortAscBorder.Child = new System.Windows.Controls.Image() { Source = SR.GetImage("SortBlackAscending.png") };
                sortDescBorder.Child = new System.Windows.Controls.Image() { Source = SR.GetImage("SortBlackDescending.png") };
            }
            else
            {
                sortAscBorder.Child = new System.Windows.Controls.Image() {SnapsToDevicePixels = true, Source = SR.GetImage("SortAscending.png") };
                sortDescBorder.Child = new System.Windows.Controls.Image() {SnapsToDevicePixels = true, Source = SR.GetImage("SortDescending.png") };
            }
            var item = new MenuItem() { Header = new AccessTextControl("SortAZ"), Icon = sortAscBorder, Name = "SortAtoZ" };
            contextMenu.Items.Add(item);
            item = new MenuItem() { Header = new AccessTextControl("SortZA"), Icon = sortDescBorder, Name = "SortZtoA" };
            contextMenu.Items.Add(item);
            item = new MenuItem() { Name = "MoreSortOption", Header = new AccessTextControl(FilterContextMenuResource.GetString("ContextMenu.MoreSortOption")) };
            contextMenu.Items.Add(item);
        }

        private static void AddClearFilter(ContextMenu contextMenu)
        {
            // The header is replaced with a localized text that includes the field name when the
            // menu is updated.
            var item = new MenuItem() { Name = "ClearAllFilter", Header = new AccessTextControl("Clear filter") };
            contextMenu.Items.Add(item);
        }

        /// <summary>
        /// Builds a menu item style whose template is only a transparent border around the header
        /// content. The item then shows no hover highlight or icon column, which suits the item
        /// that hosts the field selector.
        /// </summary>
        private static Style GetNoHighlightMenuItemStyle()
        {
            var no_highlight_menuitem_style = new Style(typeof(MenuItem));
            no_highlight_menuitem_style.BasedOn = null;
            ControlTemplate controlTemplate = new ControlTemplate(typeof(MenuItem));
            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
            borderFactory.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            borderFactory.SetValue(Border.BorderBrushProperty, System.Windows.Media.Brushes.Transparent);
            FrameworkElementFactory presenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            presenterFactory.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            borderFactory.AppendChild(presenterFactory);
            controlTemplate.VisualTree = borderFactory;
            no_highlight_menuitem_style.Setters.Add(new Setter(Control.TemplateProperty, controlTemplate));

            no_highlight_menuitem_style.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            no_highlight_menuitem_style.Setters.Add(new Setter(Control.BorderBrushProperty, System.Windows.Media.Brushes.Transparent));
            no_highlight_menuitem_style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
            
            return no_highlight_menuitem_style;
        }

        #region IMouseSupport

        /// <summary>
        /// Reports a hit for every tested point, so clicks on transparent parts of the cell still
        /// reach it and its mouse handlers.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            Point hitPoint = hitTestParameters.HitPoint;
            return new PointHitTestResult(this, hitPoint);
        }

        /// <summary>
        /// The original source of a mouse event may not be a Visual, for example a text element
        /// inside a control; in that case the nearest visual ancestor is used, and null is returned
        /// when neither applies.
        /// </summary>
        private Visual GetVisualElement(MouseEventArgs e)
        {
            Visual visual = e.OriginalSource as Visual;
            if (visual == null)
            {
                DependencyObject dependencyObject = e.OriginalSource as DependencyObject;

                if (dependencyObject != null)
                {
                    return TreeHelper.FindVisualParrent<Visual>(dependencyObject);
                }
                return null;
            }
            return visual;
        }

        private IPivotItem GetPivotItem()
        {
            return GetPivotItem(this);
        }

        /// <summary>
        /// Returns the pivot item of the body cell under the given visual, or null for cells
        /// outside the body area. When ignoreSubTotal is set, subtotal and custom subtotal cells
        /// also return null.
        /// </summary>
        public IPivotItem GetPivotItem(Visual cellVisualElement, bool ignoreSubTotal = false)
        {
            //D164510
            var spread = this.Spread;
            var cell = spread.GetCell(cellVisualElement, out var row, out var column);
            if(cell.Area == ViewportArea.Body)
            {
                var c = spread.Workbook.ActiveSheet.Cells[(int)cell.Row, (int)cell.Column];
                if(ignoreSubTotal)
                {
                    var cellType = c.PivotCell.PivotCellType;
                    if (cellType == PivotCellType.Subtotal ||
                        cellType == PivotCellType.CustomSubtotal)
                    {
                        return null;
                    }
                }

                return c.PivotItem;
            }

            return null;
        }

        /// <summary>
        /// Toggles the detail of a collapsible pivot item on double-click and returns true when it
        /// did, so the caller can skip the default double-click behaviour. It returns false when
        /// the sheet lock forbids using pivot table reports, when the click is outside the body
        /// area, or when the cell has nothing to toggle.
        /// </summary>
        public bool OnDoubleClick(MouseEventArgs e)
        {

            var spread = Spread;
            var sheet = spread.ActiveSheet;
            if (!BelnoRex.IsAllowedTo(sheet, WorksheetLocks.UsePivotTableReports))
            {
                return false;
            }
            var visual = GetVisualElement(e);
            CellLocation cell = spread.GetCell(visual, out int row, out int column);
            if (cell.Area == ViewportArea.Body)
            {
                // Unlike the constructor, no item is passed and the last flag is true, which lets
                // the helper find the item from the cell itself.
                var pivotItem = PivotTableHelper.GetCollapsePivotItem(spread.Workbook.ActiveSheet, (int)cell.Row, (int)cell.Column, null, true);
                if(pivotItem != null)
                {
                    ExpandCollapseButton.TogglePivotFieldItem(Spread, pivotItem);
                    return true;
                }
            }
            return false;
        }
        #endregion IMouseSupport
    }
}
