/*
 * Implements the dialog body for creating, editing or duplicating a table style or pivot table
 * style. The constructor fills the element list, builds a small preview workbook and then assigns
 * TableStyle, whose setter copies the source style, or a new empty one, into that preview workbook
 * as _tableStylePreview. The Format and Clear buttons and the stripe size box all write to
 * _tableStylePreview and redraw the preview. In table mode the preview is a real table; in pivot
 * mode it is cells painted by hand on the second sheet. Execute later reads every element back
 * from _tableStylePreview and runs one add or modify command against the real workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using Border = GrapeCity.Spreadsheet.Border;
using Color = GrapeCity.Spreadsheet.Color;
using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
using VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment;
using KnownColor = GrapeCity.Core.KnownColor;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// TableStyleDialogControl.xaml 的互動邏輯
    /// </summary>
    internal partial class TableStyleDialogControl : UserControl, IDialogControl
    {
        /// <summary>
        /// Workbook of the spreadsheet the dialog belongs to. Name checks, the default style lookup
        /// and the command run by Execute all use this workbook, while every edit before Execute
        /// goes to the preview workbook inside previewSpread.
        /// </summary>
        private IWorkbook _workbook;
        /// <summary>
        /// When true, the incoming style serves only as a starting point. The name box gets a
        /// generated unique name, Execute treats the result as a new style and the title shows the
        /// modify text. The passed style must not be null, because the TableStyle setter reads its
        /// name.
        /// </summary>
        private bool _duplicate;
        /// <summary>
        /// Table shown in the preview in table mode. It is assigned only in the constructor's table
        /// branch and stays null in pivot mode, so UpdatePreviewTable returns before touching it
        /// when _isPivotTable is set.
        /// </summary>
        private ITable _previewTable;
        private BelnoRex _spread;
        /// <summary>
        /// Fixed by the constructor. It decides which elements the list shows, which list positions
        /// the TableStyle setter maps to, how the preview is drawn, which resource texts appear and
        /// which command Execute runs.
        /// </summary>
        private bool _isPivotTable;
        private ResourceManager _resource;

        /// <summary>
        /// Style passed in by the caller, or null when a new style is being created. Edits never
        /// write to it; Execute uses only its Name, and the getter of TableStyle returns it rather
        /// than the working copy.
        /// </summary>
        internal ITableStyle _tableStyleSource;
        /// <summary>
        /// Working copy living in the preview workbook. Format, Clear and the stripe size box
        /// change this object, the preview renders it, and Execute reads every element back from it
        /// through GetTableStyleElement.
        /// </summary>
        internal ITableStyle _tableStylePreview;

        /// <summary>
        /// The order of steps matters. The element list must be filled and item 0 selected before
        /// TableStyle is assigned, because the setter addresses list items by position and reads
        /// SelectedItem. The preview workbook must also already hold its table or pivot table,
        /// which the setter looks up as the first one on the first sheet.
        /// </summary>
        public TableStyleDialogControl(BelnoRex spread, ITableStyle tableStyle, bool duplicate = false, bool isPivotTable = false)
        {
            InitializeComponent();
            _spread = spread;
            _isPivotTable = isPivotTable;
            // Copying the theme lets theme colors used by the style resolve in the preview the
            // same way as in the source workbook.
            if (spread.Workbook.Theme != null)
            {
                previewSpread.Workbook.ApplyTheme(spread.Workbook.Theme);
            }
            // This value is handed to the Format Cells dialog in btnFormat_Click as the tab to
            // open on.
            previewSpread.FormatCellsRecentTab = FormatCellsTabs.Font;
            _duplicate = duplicate;

            _workbook = spread.Workbook;
            _resource = ResourceManagers.TableStyle;

            // Other code relies on the order in which items are added here. The TableStyle setter
            // maps each element type to a fixed index, for example TotalRow to index 8 in table
            // mode, and the table list holds 13 items. Reordering or inserting items means
            // changing those indices as well.
            if (!isPivotTable)
            {
                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.WholeTable,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstColumnStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondColumnStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstRowStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondRowStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.LastColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.HeaderRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.TotalRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.TopLeftCell,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.TopRightCell,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.BottomLeftCell,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.BottomRightCell,
                });

            }
            else
            {
                // Pivot mode lists 25 elements, and their positions 0 to 24 must match the indices
                // in the pivot switch of the TableStyle setter.
                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.WholeTable,

                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.PageFieldLabels,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.PageFieldValues,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstColumnStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondColumnStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstRowStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondRowStripe,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.HeaderRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.TopLeftCell,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstSubtotalColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondSubtotalColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.ThirdSubtotalColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstSubtotalRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondSubtotalRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.ThirdSubtotalRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.BlankRow,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstColumnSubheading,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondColumnSubheading,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.ThirdColumnSubheading,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.FirstRowSubheading,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.SecondRowSubheading,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(false)
                {
                    ElementType = TableStyleElementType.ThirdRowSubheading,
                });

                // The last two pivot items, LastColumn and TotalRow at indices 23 and 24, are the
                // only ones built with true.
                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(true)
                {
                    ElementType = TableStyleElementType.LastColumn,
                });

                tableStyleTypeListView.Items.Add(new TableStyleListViewItem(true)
                {
                    ElementType = TableStyleElementType.TotalRow,
                });
            }
            // Selecting index 0 here does not run tableStyleTypeListView_SelectionChanged, because
            // that handler is attached only after TableStyle is assigned. The constructor
            // refreshes the properties text for this item itself.
            tableStyleTypeListView.SelectedIndex = 0;
            if (isPivotTable)
            {
                // The pivot preview uses two sheets. The first holds a 3 by 3 block of 1s in A1:C3
                // as the pivot cache source and a pivot table at E1, which carries the style being
                // edited. The second sheet is the one shown, and UpdatePivotTablePreview paints it
                // cell by cell.
                previewSpread.Sheets.Clear();
                var index = previewSpread.Sheets.Add();
                Worksheet worksheet = (Worksheet)previewSpread.Workbook.Sheets[index];
                worksheet.Cells[0, 0, 2, 2].Value = 1;
                var pivotCache = worksheet.Workbook.PivotCaches.Create("Sheet1!A1:C3");
                var pivotTable = pivotCache.CreatePivotTable(worksheet.Cells["E1"], null);

                index = previewSpread.Sheets.Add();
                worksheet = (Worksheet)previewSpread.Workbook.Sheets[index];

                // ViewOnly keeps the user from editing the preview cells.
                previewSpread.ViewMode = ViewMode.ViewOnly;
                InitPreviewPivotTableWorksheet(worksheet);
                worksheet.Activate();
            }
            else
            {
                // Disable Headers Rows and Columns
                previewSpread.ActiveSheet.ColumnHeader.RowCount = 0;
                previewSpread.ActiveSheet.RowHeader.ColumnCount = 0;
                // Init Preview Table
                previewSpread.ActiveSheet.RowCount = 10;
                // The preview sheet is 10 rows by 8 columns. The table covers zero-based rows 1 to
                // 7 and columns 1 to 6, so one column of margin lies on each side, one row above
                // and two rows below.
                previewSpread.ActiveSheet.ColumnCount = 8;
                previewSpread.ViewMode = ViewMode.ViewOnly;
                // The table is created with headers and both kinds of stripe shown, so stripe and
                // header formatting is visible as soon as it is set. UpdatePreviewTable later
                // switches the first column, last column and totals displays on or off.
                _previewTable = previewSpread.ActiveSheet.Cells[1, 1, 7, 6].CreateTable();
                _previewTable.ShowHeaders = true;
                _previewTable.ShowTableStyleRowStripes = true;
                _previewTable.ShowTableStyleColumnStripes = true;
                // Every cell first gets width and height 3. Then the table columns are widened to
                // 16 and rows 1 to 8 are raised to 12, one row beyond the table's last row 7.
                // Column 0, column 7, row 0 and row 9 stay at 3 as a thin margin.
                previewSpread.ActiveSheet.Cells[0, 0, 8, 7].ColumnWidth = 3;
                previewSpread.ActiveSheet.Cells[0, 0, 8, 7].RowHeight = 3;
                previewSpread.ActiveSheet.Cells[1, 1, 7, 6].ColumnWidth = 16;
                previewSpread.ActiveSheet.Cells[1, 1, 8, 6].RowHeight = 12;
                previewSpread.ActiveSheet.Cells[1, 1, 7, 6].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
                previewSpread.ActiveSheet.Cells[1, 1, 7, 6].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Left;
                previewSpread.ActiveSheet.Cells[1, 1, 7, 6].Font.Size = 4;
                previewSpread.ActiveSheet.Cells[1, 1, 7, 6].Font.Name = "Calibri";
                previewSpread.Workbook.ActiveSheet.View.DisplayGridlines = false;
                // The whole table first gets the same text. Header cells in columns 2 to 6 of row
                // 1 are then overwritten with texts that differ only in trailing spaces, so no two
                // cells of the header row hold equal text. Column 1 keeps the text from the range
                // assignment.
                previewSpread.ActiveSheet.Cells[1, 1, 7, 6].Value = "  >>>>";
                previewSpread.ActiveSheet.Cells[1, 6].Value = "  >>>>   ";
                previewSpread.ActiveSheet.Cells[1, 2].Value = "  >>>>    ";
                previewSpread.ActiveSheet.Cells[1, 3].Value = "  >>>>     ";
                previewSpread.ActiveSheet.Cells[1, 4].Value = "  >>>>      ";
                previewSpread.ActiveSheet.Cells[1, 5].Value = "  >>>>       ";
            }
            // All captions come from the table style resource set through GetResource. The default
            // checkbox uses a separate key in pivot mode.
            lblName.Content = GetResource("NAME");
            lblTableElement.Content = GetResource("TABLE_ELEMENT");
            btnFormat.Content = GetResource("FORMAT");
            btnClear.Content = GetResource("CLEAR");
            lblElementFormatting.Content = GetResource("ELEMENT_FORMATTING");
            lblPreview.Content = GetResource("PREVIEW");
            ckcSetDefault.Content = isPivotTable ? GetResource("PivotTableStyle.SetAsDefault") : GetResource("SET_AS_DEFAULT");

            lblStripeSize.Content = GetResource("STRIPE_SIZE");

            // Label.Target links each label to its control, so the label's access key moves focus
            // to that control.
            lblName.Target = tableStyleName;
            lblTableElement.Target = tableStyleTypeListView;
            lblStripeSize.Target = stripSizeCombobox;

            // Assigning TableStyle runs the setter, which builds _tableStylePreview, fills the
            // name box and marks which list items carry formatting. Only after that is the
            // properties text of item 0 built and the selection handler attached.
            TableStyle = tableStyle;
            UpdateStylePropertiesText((TableStyleListViewItem)tableStyleTypeListView.SelectedItem);
            tableStyleTypeListView.SelectionChanged += tableStyleTypeListView_SelectionChanged;

            // The default checkbox is pre-checked only when an existing style is edited and the
            // workbook's current default style of the matching kind has the same name. For a new
            // or duplicated style it is left as it is.
            if (tableStyle != null && !_duplicate)
            {
                if (_isPivotTable)
                {
                    ckcSetDefault.IsChecked = _workbook.DefaultPivotTableStyle != null ? _workbook.DefaultPivotTableStyle.Name == tableStyle.Name : false;
                }
                else
                {
                    ckcSetDefault.IsChecked = _workbook.DefaultTableStyle != null ? _workbook.DefaultTableStyle.Name == tableStyle.Name : false;
                }
            }
        }

        /// <summary>
        /// Draws the static background of the pivot preview on the given sheet: a 9 by 8 grid with
        /// a frame in the Control color and a white 7 by 6 block at rows 1 to 7 and columns 1 to 6,
        /// the same block UpdatePivotTablePreview paints. It is called once in the constructor and
        /// again before each full repaint after Format or Clear, which resets cell fills and text
        /// to this base state.
        /// </summary>
        private void InitPreviewPivotTableWorksheet(IWorksheet worksheet)
        {
            this.previewSpread.Height = 84;
            this.previewSpread.Width = 104;
            this.previewSpread.Background = new SolidColorBrush(Colors.Transparent);
            // Row and column counts drop to 0 before being set to 9 and 8. Headers and gridlines
            // are turned off, so the sheet shows only the painted grid.
            worksheet.RowCount = 0;
            worksheet.ColumnCount = 0;
            worksheet.View.DisplayGridlines = false;
            worksheet.ColumnHeader.RowCount = 0;
            worksheet.ColumnHeader.Visible = false;
            worksheet.RowHeader.ColumnCount = 0;
            worksheet.RowHeader.Visible = false;
            worksheet.RowCount = 9;
            worksheet.ColumnCount = 8;
            worksheet.Cells[0, 0, 8, 7].Interior.Color = Color.FromKnownColor(KnownColor.Control);
            // Sizes come from the control size set above. With integer division, columns get (104
            // - 4) / 6 = 16 and rows get (84 - 4) / 7 = 11, so six columns and seven rows fill the
            // control. The frame rows and columns are then shrunk to 2.
            worksheet.Cells[0, 0, 8, 7].ColumnWidth = (int)(previewSpread.Width - 4) / 6;
            worksheet.Cells[0, 0, 8, 7].RowHeight = (int)(previewSpread.Height - 4) / 7;
            worksheet.Cells[0, 0, 8, 7].Font.Size = 4;
            worksheet.Cells[0, 0, 8, 7].Font.Name = "Calibri";
            worksheet.Cells[1, 1, 7, 6].Value = ">>>>";
            worksheet.Cells[1, 1, 7, 6].Interior.Color = Color.FromKnownColor(KnownColor.White);
            worksheet.Cells[1, 1, 7, 6].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center;
            worksheet.Cells[1, 1, 7, 6].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
            worksheet.Columns[0].ColumnWidth = 2;
            worksheet.Columns[7].ColumnWidth = 2;
            worksheet.Rows[0].RowHeight = 2;
            worksheet.Rows[8].RowHeight = 2;
        }

        /// <summary>
        /// Selects the whole name text once the template is applied, so typing replaces the
        /// suggested name.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            tableStyleName.SelectAll();
        }

        /// <summary>
        /// Looks up a text by key in the table style resource set assigned in the constructor;
        /// every caption and message of the dialog goes through it.
        /// </summary>
        string GetResource(string key)
        {
            return _resource.GetString(key);
        }

        /// <summary>
        /// The getter returns the caller's style, not the working copy. The setter records the
        /// source and creates _tableStylePreview in the preview workbook. It then attaches that
        /// copy to the preview table or pivot table, fills the name box, refreshes each list item's
        /// element and IsSet flag, and redraws the preview. It depends on the list and preview
        /// workbook built in the constructor.
        /// </summary>
        public ITableStyle TableStyle
        {
            get => _tableStyleSource;
            set
            {
                // An element counts as set when it has any formatting or a stripe size above 1, so
                // a stripe element with size 2 and no format still shows as set.
                bool HasFormat(ITableStyleElement tableStyleElement) => tableStyleElement.HasFormat || tableStyleElement.StripeSize > 1;

                _tableStyleSource = value;

                // Find a new style name
                string styleName;
                // Finds the first free numbered name in the real workbook. With base text B, if B1
                // and B2 exist, the loop stops at i = 3 and B3 is used for a new style. Pivot mode
                // numbers the same way, only with a different base text.
                int i = 1;
                string tableStyleName = _isPivotTable ? GetResource("PIVOTTABLE_STYLE") : GetResource("TABLE_STYLE");
                while (_workbook.TableStyles[tableStyleName + i.ToString()] != null)
                {
                    i++;
                }
                if (_isPivotTable)
                {
                    // In pivot mode the style belongs to the pivot table that the constructor
                    // placed on the first sheet.
                    var pivotTable = previewSpread.Workbook.Worksheets[0].PivotTables[0];
                    if (_tableStyleSource == null)
                    {
                        // A new pivot style is created by running the add and apply commands
                        // directly on the preview workbook, with the generated name and every
                        // element empty with stripe size 1, as GetTableStyleElement(null) returns.
                        // The real workbook is not touched. The preview style is then read back
                        // from the pivot table.
                        GrapeCity.Spreadsheet.Commands.Command commnad = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.AddPivotStyle(pivotTable as GrapeCity.Spreadsheet.PivotTables.IPivotTable, GetTableStyleElement(null), tableStyleName + i.ToString(), false, null, false);
                        commnad.Execute((Workbook)previewSpread.Workbook);
                        commnad = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.ApplyPivotStyle(pivotTable as GrapeCity.Spreadsheet.PivotTables.IPivotTable, tableStyleName + i.ToString());
                        commnad.Execute((Workbook)previewSpread.Workbook);
                        _tableStylePreview = (pivotTable as GrapeCity.Spreadsheet.PivotTables.IPivotTable).TableStyle;
                        styleName = _tableStylePreview.NameLocal;
                    }
                    else
                    {
                        // An existing pivot style is cloned into the preview workbook and
                        // duplicated under the name preview, so edits never reach the source. Each
                        // listed element's font, fill, border and stripe size from the source is
                        // then applied through UpdateStyle, which re-creates gradient fills in the
                        // preview workbook. invalidateLayout is false there, so nothing is
                        // repainted per element.
                        _tableStylePreview = (_tableStyleSource as TableStyle).Clone((Workbook)previewSpread.Workbook).Duplicate("preview");
                        Dictionary<TableStyleElementType, Tuple<StyleFormat, int>> dic = GetTableStyleElement(_tableStyleSource);
                        foreach (KeyValuePair<TableStyleElementType, Tuple<StyleFormat, int>> style in dic)
                        {
                            UpdateStyle(style.Key, style.Value.Item1, style.Value.Item2, true, false);
                        }
                        styleName = _tableStyleSource.NameLocal;
                    }

                }
                else
                {
                    // In table mode a new style is added to the preview workbook under the
                    // generated name, or an existing one is cloned and duplicated as preview.
                    // Either way it is assigned to the preview table so the library renders it,
                    // and _tableStylePreview receives the same value.
                    ITable table = previewSpread.Workbook.Worksheets[0].Tables[0];
                    if (_tableStyleSource == null)
                    {
                        table.TableStyle = _tableStylePreview = previewSpread.Workbook.TableStyles.Add(tableStyleName + i.ToString());
                        styleName = _tableStylePreview.NameLocal;
                    }
                    else
                    {
                        table.TableStyle = _tableStylePreview = (_tableStyleSource as TableStyle).Clone((Workbook)previewSpread.Workbook).Duplicate("preview");
                        styleName = _tableStyleSource.NameLocal;
                    }
                }


                // When duplicating, the workbook's styles generate the suggested name from the
                // source name. Otherwise the box shows the new generated name or the source's
                // local name.
                if (_duplicate)
                {
                    this.tableStyleName.Text = ((Workbook)_workbook).Styles.GenerateUniqueTableStyleName(_tableStyleSource.NameLocal);
                }
                else
                {
                    this.tableStyleName.Text = styleName;
                }

                TableStyleListViewItem listViewItem = null;
                // Walks every value of TableStyleElementType. For each one that appears in the
                // list, it binds the list item at that element's fixed index to the preview
                // style's element and sets its IsSet flag from HasFormat.
                foreach (TableStyleElementType elementType in Enum.GetValues(typeof(TableStyleElementType)))
                {
                    if (_isPivotTable)
                    {
                        // Indices here follow the pivot list built in the constructor, from 0 for
                        // WholeTable through 24 for TotalRow.
                        switch (elementType)
                        {
                            case TableStyleElementType.WholeTable:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[0];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.WholeTable];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.WholeTable]);
                                break;
                            case TableStyleElementType.PageFieldLabels:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[1];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.PageFieldLabels];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.PageFieldLabels]);
                                break;
                            case TableStyleElementType.PageFieldValues:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[2];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.PageFieldValues];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.PageFieldValues]);
                                break;
                            case TableStyleElementType.FirstColumnStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[3];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstColumnStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstColumnStripe]);
                                break;
                            case TableStyleElementType.SecondColumnStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[4];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondColumnStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondColumnStripe]);
                                break;
                            case TableStyleElementType.FirstRowStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[5];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstRowStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstRowStripe]);
                                break;
                            case TableStyleElementType.SecondRowStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[6];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondRowStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondRowStripe]);
                                break;
                            case TableStyleElementType.FirstColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[7];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstColumn]);
                                break;
                            case TableStyleElementType.HeaderRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[8];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.HeaderRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.HeaderRow]);
                                break;
                            case TableStyleElementType.TopLeftCell:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[9];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.TopLeftCell];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.TopLeftCell]);
                                break;
                            case TableStyleElementType.FirstSubtotalColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[10];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstSubtotalColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstSubtotalColumn]);
                                break;
                            case TableStyleElementType.SecondSubtotalColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[11];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondSubtotalColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondSubtotalColumn]);
                                break;
                            case TableStyleElementType.ThirdSubtotalColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[12];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.ThirdSubtotalColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.ThirdSubtotalColumn]);
                                break;
                            case TableStyleElementType.FirstSubtotalRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[13];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstSubtotalRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstSubtotalRow]);
                                break;
                            case TableStyleElementType.SecondSubtotalRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[14];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondSubtotalRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondSubtotalRow]);
                                break;
                            case TableStyleElementType.ThirdSubtotalRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[15];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.ThirdSubtotalRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.ThirdSubtotalRow]);
                                break;
                            case TableStyleElementType.BlankRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[16];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.BlankRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.BlankRow]);
                                break;
                            case TableStyleElementType.FirstColumnSubheading:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[17];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstColumnSubheading];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstColumnSubheading]);
                                break;
                            case TableStyleElementType.SecondColumnSubheading:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[18];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondColumnSubheading];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondColumnSubheading]);
                                break;
                            case TableStyleElementType.ThirdColumnSubheading:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[19];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.ThirdColumnSubheading];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.ThirdColumnSubheading]);
                                break;
                            case TableStyleElementType.FirstRowSubheading:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[20];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstRowSubheading];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstRowSubheading]);
                                break;
                            case TableStyleElementType.SecondRowSubheading:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[21];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondRowSubheading];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondRowSubheading]);
                                break;
                            case TableStyleElementType.ThirdRowSubheading:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[22];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.ThirdRowSubheading];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.ThirdRowSubheading]);
                                break;
                            case TableStyleElementType.LastColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[23];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.LastColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.LastColumn]);
                                break;
                            case TableStyleElementType.TotalRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[24];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.TotalRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.TotalRow]);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Indices here follow the table list built in the constructor, from 0 for
                        // WholeTable through 12 for BottomRightCell.
                        switch (elementType)
                        {
                            case TableStyleElementType.WholeTable:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[0];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.WholeTable];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.WholeTable]);
                                break;
                            case TableStyleElementType.FirstColumnStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[1];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstColumnStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstColumnStripe]);
                                break;
                            case TableStyleElementType.SecondColumnStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[2];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondColumnStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondColumnStripe]);
                                break;
                            case TableStyleElementType.FirstRowStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[3];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstRowStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstRowStripe]);
                                break;
                            case TableStyleElementType.SecondRowStripe:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[4];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.SecondRowStripe];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.SecondRowStripe]);
                                break;
                            case TableStyleElementType.LastColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[5];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.LastColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.LastColumn]);
                                break;
                            case TableStyleElementType.FirstColumn:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[6];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.FirstColumn];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.FirstColumn]);
                                break;
                            case TableStyleElementType.HeaderRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[7];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.HeaderRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.HeaderRow]);
                                break;
                            case TableStyleElementType.TotalRow:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[8];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.TotalRow];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.TotalRow]);
                                break;
                            case TableStyleElementType.TopLeftCell:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[9];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.TopLeftCell];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.TopLeftCell]);
                                break;
                            case TableStyleElementType.TopRightCell:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[10];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.TopRightCell];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.TopRightCell]);
                                break;
                            case TableStyleElementType.BottomLeftCell:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[11];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.BottomLeftCell];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.BottomLeftCell]);
                                break;
                            case TableStyleElementType.BottomRightCell:
                                listViewItem = (TableStyleListViewItem)tableStyleTypeListView.Items[12];
                                listViewItem.TableStyleElement = ((TableStyle)_tableStylePreview)[TableStyleElementType.BottomRightCell];
                                listViewItem.IsSet = HasFormat(_tableStylePreview.TableStyleElements[TableStyleElementType.BottomRightCell]);
                                break;
                            default:
                                break;
                        }
                    }

                    // In pivot mode every call repaints the whole pivot preview. In table mode it
                    // adjusts the table's display switches for that element. For an enum value
                    // without a case, listViewItem still holds the item matched last, so that
                    // element is refreshed again.
                    UpdatePreviewTable(listViewItem.ElementType);
                }

                // Clear is enabled only when the selected element carries formatting. SelectedItem
                // is set here because the constructor selects index 0 before assigning TableStyle.
                var selectedItem = tableStyleTypeListView.SelectedItem as TableStyleListViewItem;
                btnClear.IsEnabled = selectedItem.IsSet;
            }
        }

        /// <summary>
        /// True when any element drawn in the totals row, TotalRow or one of its two corner cells,
        /// has formatting. The table preview shows its totals row only then.
        /// </summary>
        bool HasFormatTotalRange() => ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.TotalRow].HasFormat ||
            ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.BottomLeftCell].HasFormat ||
            ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.BottomRightCell].HasFormat;

        /// <summary>
        /// Turns the preview table's totals row off or on. When hiding, the row at the table's
        /// current last row goes back to height 12, the height the constructor gives rows 1 to 8.
        /// When showing, totals are first switched off and that row is set to height 0. Totals are
        /// then switched on and the totals row is filled with text like the other table cells.
        /// </summary>
        void ShowTotalRange(bool show)
        {
            if (!show)
            {
                _previewTable.ShowTotals = false;
                previewSpread.Workbook.ActiveSheet.Rows[_previewTable.Range.Row2].RowHeight = 12;
                return;
            }

            _previewTable.ShowTotals = false;
            previewSpread.Workbook.ActiveSheet.Rows[_previewTable.Range.Row2].RowHeight = 0;
            _previewTable.ShowTotals = true;
            _previewTable.TotalsRowRange.Value = " >>>>";
        }

        #region public interface member

        public ICommand Command { get; set; }

        public object Value { get; set; }

        #endregion

        /// <summary>
        /// Copies font, fill and border from a StyleFormat into the preview style's element; number
        /// format is not copied. A stripSize of -1 leaves the element's stripe size unchanged, and
        /// any other value replaces it. With invalidateLayout true the preview is redrawn
        /// afterwards: repainted cell by cell in pivot mode, or by invalidating the spread's layout
        /// in table mode.
        /// </summary>
        private void UpdateStyle(TableStyleElementType type, StyleFormat styleFormat, int stripSize = -1, bool privateFormat = true, bool invalidateLayout = true)
        {
            TableStyleElement element = ((TableStyle)_tableStylePreview)[type];

            if (stripSize != -1)
            {
                element.StripeSize = stripSize;
            }

            DifferentialFormat format = element.Formatting;

            format.Font = styleFormat.Font;

            // Gradient fills are handled through each workbook's Styles. The gradient is read from
            // the main spreadsheet's workbook and re-created in the preview workbook, so incoming
            // formats are expected in the main workbook's form. btnFormat_Click converts to that
            // form before calling here.
            if (styleFormat.Fill.HasGradientEffect)
            {
                var gradient = _spread.WorkbookInternal.Styles.GetGradientEffect(styleFormat.Fill);
                format.Fill = previewSpread.WorkbookInternal.Styles.CreateGradientFill(gradient);
            }
            else
            {
                format.Fill = styleFormat.Fill;
            }

            format.Border = styleFormat.Border;
            if (invalidateLayout)
            {
                if (_isPivotTable)
                {
                    UpdatePivotTablePreview();
                    return;
                }
                previewSpread.InvalidateLayout();
            }
        }

        /// <summary>
        /// Opens the Format Cells dialog for the selected element on the preview spread and applies
        /// what the user changed to the preview style. It then updates the element's IsSet flag and
        /// the Clear button and redraws the preview. The properties text is refreshed whether or
        /// not the dialog was confirmed.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void btnFormat_Click(object sender, RoutedEventArgs e)
        {
            TableStyleListViewItem selectedItem = (TableStyleListViewItem)tableStyleTypeListView.SelectedItem;
            StyleFormat format = selectedItem.Format;
            var fill = format.Fill;
            // The current element format and the tab chosen in the constructor are passed in. The
            // dialog runs against previewSpread, so any gradient fill it produces belongs to the
            // preview workbook.
            var dialog = BuiltInDialogs.FormatCells(previewSpread, null, format, previewSpread.FormatCellsRecentTab);
            if (dialog.ShowDialog())
            {
                var designerDialog = dialog as DesignerDialog;
                var dialogControl = designerDialog.DialogControl as FormatCellsControl;
                StyleFormat styleFormat = dialogControl.StyleFormat;
                // Only the parts whose view reports a change replace the element's existing
                // format, so font, border and fill the user did not touch stay as they were. The
                // new fill is built from the original fill captured before the dialog opened.
                if (dialogControl.FontView.IsChanged())
                {
                    format.Font = styleFormat.Font;
                }
                if (dialogControl.BorderView.IsChanged())
                {
                    format.Border = styleFormat.Border;
                }
                if (dialogControl.FillView.IsChanged())
                {
                    format.Fill = dialogControl.FillView.GetFill(fill);
                }

                // A gradient fill is moved from the preview workbook's styles to the main
                // workbook's, because UpdateStyle expects formats in the main workbook's form and
                // converts them back.
                if (format.Fill.HasGradientEffect)
                {
                    var gradient = previewSpread.WorkbookInternal.Styles.GetGradientEffect(format.Fill);
                    format.Fill = _spread.WorkbookInternal.Styles.CreateGradientFill(gradient);
                }

                UpdateStyle(selectedItem.ElementType, format, privateFormat: false, invalidateLayout: true);
                // The element counts as set if its format is not empty or the stripe size box
                // shows a size above 1, that is, an index above 0.
                selectedItem.IsSet = !selectedItem.Format.IsEmpty() || stripSizeCombobox.SelectedIndex > 0;
                btnClear.IsEnabled = selectedItem.IsSet;

                // A pivot preview is repainted from scratch: the background is reset, then every
                // element type is redrawn, and each call repaints all elements in order. A table
                // preview only needs the switches for the edited element adjusted.
                if (_isPivotTable)
                {
                    InitPreviewPivotTableWorksheet(previewSpread.Workbook.Worksheets[1]);
                    foreach (TableStyleElementType elementType in Enum.GetValues(typeof(TableStyleElementType)))
                    {
                        UpdatePreviewTable(elementType);
                    }
                }
                else
                {
                    UpdatePreviewTable(selectedItem.ElementType);
                }

            }

            UpdateStylePropertiesText(selectedItem);
        }

        /// <summary>
        /// Paints the pivot preview on the second sheet from the preview style, over the block at
        /// rows 1 to 7 and columns 1 to 6. Elements are painted in a fixed order, and later ones
        /// overwrite earlier ones where they overlap: whole table, column stripes, row stripes,
        /// header row, first column, row subheadings, top left cell, last column and total row.
        /// </summary>
        private void UpdatePivotTablePreview()
        {
            TableStyle tableStyle = _tableStylePreview as TableStyle;
            Worksheet worksheet = previewSpread.Workbook.Worksheets[1] as GrapeCity.Spreadsheet.Worksheet;
            int r = 1;
            int c = 1;
            int r2 = 7, c2 = 6;
            // Fill, borders and font color of the block are reset first, so formatting removed
            // from the style disappears from the preview.
            worksheet.Cells[r, c, r2, c2].Interior.Color = Color.Auto;
            worksheet.Cells[r, c, r2, c2].Borders.Color = Color.Auto;
            worksheet.Cells[r, c, r2, c2].Borders.LineStyle = BorderLineStyle.None;
            worksheet.Cells[r, c, r2, c2].Font.Color = Color.Empty;
            // Rows 1 to 7 and columns 1 to 6. These place the header row (row 1), first column
            // (column 1), last column (column 6) and total row (row 7) below.
            RangeReference pivotFormat = new RangeReference(r, c, r2, c2);

            // whole table
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.WholeTable].Formatting, r, c, r2, c2);
            // column stripes
            int tempR = c + tableStyle[TableStyleElementType.FirstColumnStripe].StripeSize;
            // Column stripes alternate first and second stripe from column 1, each block as wide
            // as its stripe size and clipped at column 6, with tempR holding the next free column.
            // With sizes 2 and 1, the first stripe covers columns 1 to 2, the second column 3, the
            // first 4 to 5 and the second 6. tempR then reaches 7, so the remaining steps are
            // skipped. Six steps cover all six columns even with size 1 everywhere.
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstColumnStripe].Formatting, r, c, r2, Math.Min(c2, tempR - 1));
            if (tempR <= c2)
            {
                int prevStripSize = tableStyle[TableStyleElementType.SecondColumnStripe].StripeSize;
                tempR += prevStripSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.SecondColumnStripe].Formatting, r, tempR - prevStripSize, r2, Math.Min(c2, (tempR) - 1));
            }
            if (tempR <= c2)
            {
                int nextStripSize = tableStyle[TableStyleElementType.FirstColumnStripe].StripeSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstColumnStripe].Formatting, r, tempR, r2, Math.Min(c2, (tempR + nextStripSize) - 1));
                tempR += nextStripSize;
            }
            if (tempR <= c2)
            {
                int prevStripSize = tableStyle[TableStyleElementType.SecondColumnStripe].StripeSize;
                tempR += prevStripSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.SecondColumnStripe].Formatting, r, tempR - prevStripSize, r2, Math.Min(c2, (tempR) - 1));
            }
            if (tempR <= c2)
            {
                int nextStripSize = tableStyle[TableStyleElementType.FirstColumnStripe].StripeSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstColumnStripe].Formatting, r, tempR, r2, Math.Min(c2, (tempR + nextStripSize) - 1));
                tempR += nextStripSize;
            }
            if (tempR <= c2)
            {
                int prevStripSize = tableStyle[TableStyleElementType.SecondColumnStripe].StripeSize;
                tempR += prevStripSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.SecondColumnStripe].Formatting, r, tempR - prevStripSize, r2, Math.Min(c2, (tempR) - 1));
            }

            // row stripes
            int tempC = r + tableStyle[TableStyleElementType.FirstRowStripe].StripeSize;
            // Row stripes follow the same pattern down rows 1 to 7, with tempC holding the next
            // free row. Seven steps cover all seven rows when both sizes are 1: rows 1, 3, 5 and 7
            // get the first stripe and rows 2, 4 and 6 the second. Because they are painted after
            // the column stripes, row stripe fills win where both are set.
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstRowStripe].Formatting, r, c, Math.Min(r2, tempC - 1), c2);
            if (tempC <= r2)
            {
                int prevStripSize = tableStyle[TableStyleElementType.SecondRowStripe].StripeSize;
                tempC += prevStripSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.SecondRowStripe].Formatting, tempC - prevStripSize, c, Math.Min(r2, (tempC) - 1), c2);
            }
            if (tempC <= r2)
            {
                int nextStripSize = tableStyle[TableStyleElementType.FirstRowStripe].StripeSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstRowStripe].Formatting, tempC, c, Math.Min(r2, (tempC + nextStripSize) - 1), c2);
                tempC += nextStripSize;
            }
            if (tempC <= r2)
            {
                int prevStripSize = tableStyle[TableStyleElementType.SecondRowStripe].StripeSize;
                tempC += prevStripSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.SecondRowStripe].Formatting, tempC - prevStripSize, c, Math.Min(r2, (tempC) - 1), c2);
            }
            if (tempC <= r2)
            {
                int nextStripSize = tableStyle[TableStyleElementType.FirstRowStripe].StripeSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstRowStripe].Formatting, tempC, c, Math.Min(r2, (tempC + nextStripSize) - 1), c2);
                tempC += nextStripSize;
            }
            if (tempC <= r2)
            {
                int prevStripSize = tableStyle[TableStyleElementType.SecondRowStripe].StripeSize;
                tempC += prevStripSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.SecondRowStripe].Formatting, tempC - prevStripSize, c, Math.Min(r2, (tempC) - 1), c2);
            }
            if (tempC <= r2)
            {
                int nextStripSize = tableStyle[TableStyleElementType.FirstRowStripe].StripeSize;
                UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstRowStripe].Formatting, tempC, c, Math.Min(r2, (tempC + nextStripSize) - 1), c2);
                tempC += nextStripSize;
            }

            // update header
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.HeaderRow].Formatting, pivotFormat.Row, pivotFormat.Column, pivotFormat.Row, pivotFormat.Column2);
            // update first column
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstColumn].Formatting, pivotFormat.Row, pivotFormat.Column, pivotFormat.Row2, pivotFormat.Column);
            // update row header
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstRowSubheading].Formatting, pivotFormat.Row + 1, pivotFormat.Column, pivotFormat.Row + 1, pivotFormat.Column2);
            // Row subheading formatting is shown on rows 2 and 5 across the full width. The header
            // row and first column painted just before take row 1 and column 1.
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.FirstRowSubheading].Formatting, pivotFormat.Row + 4, pivotFormat.Column, pivotFormat.Row + 4, pivotFormat.Column2);

            // update header cell
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.TopLeftCell].Formatting, pivotFormat.Row, pivotFormat.Column, pivotFormat.Row, pivotFormat.Column);
            // update grand totals
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.LastColumn].Formatting, pivotFormat.Row, pivotFormat.Column2, pivotFormat.Row2, pivotFormat.Column2);
            // Grand totals are painted last: last column formatting on column 6 for rows 1 to 7,
            // then the total row on row 7. The total row therefore wins at the cell they share.
            UpdateSettingPreview(worksheet, tableStyle[TableStyleElementType.TotalRow].Formatting, pivotFormat.Row2, pivotFormat.Column, pivotFormat.Row2, pivotFormat.Column2);
        }

        /// <summary>
        /// Applies one element's differential format to a cell block. The fill is applied only when
        /// not empty, the font color only when set and not automatic, and the borders always.
        /// </summary>
        private void UpdateSettingPreview(IWorksheet worksheet, DifferentialFormat styleFormat, int r, int c, int r2, int c2)
        {
            if (!styleFormat.Fill.IsEmpty())
                worksheet.Cells[r, c, r2, c2].Interior.ApplyInterior(styleFormat.Fill);
            if (!styleFormat.Font.Color.IsEmpty() && !styleFormat.Font.Color.IsAutoColor())
                worksheet.Cells[r, c, r2, c2].Font.Color = styleFormat.Font.Color;

            UpdateBorderPreview(worksheet, styleFormat, r, c, r2, c2);
        }

        /// <summary>
        /// Applies one border edge. A line of style Array leaves the edge untouched. Any other
        /// style except None is drawn continuous, with the edge's color when that color is set and
        /// not automatic, and None clears the edge. An element painted later with no line on an
        /// edge therefore removes a line an earlier element drew there.
        /// </summary>
        private void UpdateBorderPreview(IWorksheet worksheet, BorderLine border, BordersIndex bordersIndex, int r, int c, int r2, int c2)
        {
            if (border.Style == BorderLineStyle.Array)
            {
                return;
            }
            if (border.Style != BorderLineStyle.None)
            {
                if (!border.Color.IsEmpty() && !border.Color.IsAutoColor())
                    worksheet.Cells[r, c, r2, c2].Borders[bordersIndex].Color = border.Color;
                worksheet.Cells[r, c, r2, c2].Borders[bordersIndex].LineStyle = BorderLineStyle.Continuous;
            }
            else
            {
                worksheet.Cells[r, c, r2, c2].Borders[bordersIndex].LineStyle = BorderLineStyle.None;
            }
        }

        /// <summary>
        /// Applies the four outer edges and both inside lines of an element's border to the block;
        /// diagonal lines are not drawn in the preview.
        /// </summary>
        private void UpdateBorderPreview(IWorksheet worksheet, DifferentialFormat styleFormat, int r, int c, int r2, int c2)
        {
            Border border = styleFormat.Border;
            UpdateBorderPreview(worksheet, border.Top, BordersIndex.EdgeTop, r, c, r2, c2);
            UpdateBorderPreview(worksheet, border.Bottom, BordersIndex.EdgeBottom, r, c, r2, c2);
            UpdateBorderPreview(worksheet, border.Left, BordersIndex.EdgeLeft, r, c, r2, c2);
            UpdateBorderPreview(worksheet, border.Right, BordersIndex.EdgeRight, r, c, r2, c2);
            UpdateBorderPreview(worksheet, border.Horizontal, BordersIndex.InsideHorizontal, r, c, r2, c2);
            UpdateBorderPreview(worksheet, border.Vertical, BordersIndex.InsideVertical, r, c, r2, c2);
        }

        #region preview
        /// <summary>
        /// Updates the table preview's display switches after an element changed. In pivot mode it
        /// repaints the whole pivot preview instead and returns.
        /// </summary>
        private void UpdatePreviewTable(TableStyleElementType tableStyleElementType)
        {
            if (_isPivotTable)
            {
                UpdatePivotTablePreview();
                return;
            }

            // Only the two bottom corner cells and TotalRow affect the totals row, which is shown
            // exactly when HasFormatTotalRange is true. Stripe elements turn their stripes on,
            // which the constructor already did. The other cases change nothing before the column
            // switches below.
            switch (tableStyleElementType)
            {
                case TableStyleElementType.LastColumn:
                case TableStyleElementType.TopRightCell:
                case TableStyleElementType.BottomRightCell:
                    if (tableStyleElementType == TableStyleElementType.BottomRightCell)
                    {
                        bool show = HasFormatTotalRange();
                        ShowTotalRange(show);
                    }
                    break;
                case TableStyleElementType.FirstColumn:
                case TableStyleElementType.TopLeftCell:
                case TableStyleElementType.BottomLeftCell:
                    if (tableStyleElementType == TableStyleElementType.BottomLeftCell)
                    {
                        bool show = HasFormatTotalRange();
                        ShowTotalRange(show);
                    }
                    break;
                case TableStyleElementType.TotalRow:
                    {
                        bool show = HasFormatTotalRange();
                        ShowTotalRange(show);
                    }
                    break;
                case TableStyleElementType.FirstColumnStripe:
                case TableStyleElementType.SecondColumnStripe:
                    _previewTable.ShowTableStyleColumnStripes = true;
                    break;
                case TableStyleElementType.FirstRowStripe:
                case TableStyleElementType.SecondRowStripe:
                    _previewTable.ShowTableStyleRowStripes = true;
                    break;
                default:
                    break;
            }

            // The first and last column displays follow their three elements each. Formatting only
            // BottomLeftCell, for instance, still turns on the first column display.
            _previewTable.ShowTableStyleFirstColumn = ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.TopLeftCell].HasFormat ||
                ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.BottomLeftCell].HasFormat ||
                ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.FirstColumn].HasFormat;

            _previewTable.ShowTableStyleLastColumn = ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.TopRightCell].HasFormat ||
                ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.BottomRightCell].HasFormat ||
                ((ITableStyleElements)_tableStylePreview)[TableStyleElementType.LastColumn].HasFormat;

            _previewTable.ShowHeaders = true;
        }
        #endregion

        /// <summary>
        /// Runs when another element is picked. It refreshes the properties text, shows the stripe
        /// size controls only for the four stripe elements and enables Clear from the item's IsSet
        /// flag.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void tableStyleTypeListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(tableStyleTypeListView.SelectedItem is TableStyleListViewItem selectedItem))
            {
                return;
            }
            UpdateStylePropertiesText(selectedItem);
            switch (selectedItem.ElementType)
            {
                case TableStyleElementType.FirstRowStripe:
                case TableStyleElementType.SecondRowStripe:
                case TableStyleElementType.FirstColumnStripe:
                case TableStyleElementType.SecondColumnStripe:
                    stripSizeContainer.Visibility = Visibility.Visible;
                    lblStripeSize.Visibility = Visibility.Visible;
                    // The box index is the stripe size minus 1, so sizes 1 to 9 map to indices 0
                    // to 8; size 3 selects index 2. Any other size leaves the box with no
                    // selection. Changing SelectedIndex raises stripSizeCombobox_SelectionChanged,
                    // which writes the size back to the element.
                    int selectedIndex = this._tableStylePreview.TableStyleElements[selectedItem.ElementType].StripeSize - 1;
                    if (selectedIndex >= 0 && selectedIndex < 9)
                    {
                        this.stripSizeCombobox.SelectedIndex = selectedIndex;
                    }
                    else
                    {
                        this.stripSizeCombobox.SelectedIndex = -1;
                    }

                    break;
                default:
                    stripSizeContainer.Visibility = Visibility.Collapsed;
                    lblStripeSize.Visibility = Visibility.Collapsed;
                    break;
            }
            btnClear.IsEnabled = selectedItem.IsSet;
        }

        /// <summary>
        /// Builds a one-line description of the item's format: font attributes and color first,
        /// then bordered sides, then shading, with parts joined by a semicolon and a space. It
        /// returns without change when there is no item or no preview style yet.
        /// </summary>
        private void UpdateStylePropertiesText(TableStyleListViewItem item)
        {
            if (item == null || _tableStylePreview == null)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            StyleFormat format = item.Format;
            if (!format.Font.IsEmpty())
            {
                Font font = format.Font;
                // Each font attribute is listed only when the format actually sets it, so an unset
                // attribute is skipped even if its value reads as true.
                if (font.IsSet(FontAttributes.Bold) && font.Bold)
                {
                    sb.Append($"{GetResource("BOLD")} ");
                }
                if (font.IsSet(FontAttributes.Italic) && font.Italic)
                {
                    sb.Append($"{GetResource("ITALIC")} ");
                }
                if (font.IsSet(FontAttributes.Underline) && font.Underline != UnderlineStyle.None)
                {
                    sb.Append(font.Underline == UnderlineStyle.Single ? $"{GetResource("UNDERLINE")} " : $"{GetResource("DOUBLE_UNDERLINE")} ");
                }
                if (font.IsSet(FontAttributes.Strikethrough) && font.Strikethrough)
                {
                    sb.Append($"{GetResource("STRIKETHROUGH")} ");
                }
                if (font.IsSet(FontAttributes.Color) && !font.Color.IsNoDefinedColor())
                {
                    switch (font.Color.Type)
                    {
                        case ColorType.RGB:
                            sb.AppendFormat("RGB({0},{1},{2})", font.Color.R, font.Color.G, font.Color.B);
                            break;
                        case ColorType.Theme:
                            {
                                // Theme colors use the resource keyed by the theme color's name.
                                // For theme colors up to Accent6 a space is inserted before the
                                // last character of that text, so a text X1 becomes X 1.
                                string res = GetResource(font.Color.ToThemeColors().ToString());
                                if (font.Color.ToThemeColors() <= ThemeColors.Accent6)
                                {
                                    res = res.Insert(res.Length - 1, " ");
                                }

                                sb.Append(res);
                                break;
                            }
                    }
                    // Tint is reported as a percentage rounded up, with the resource text used as
                    // the format string. A tint of -0.25 gives 25 with the darker text, and 0.401
                    // gives 41 with the lighter text.
                    if (font.Color.Tint != 0)
                    {
                        if (font.Color.Tint < 0)
                        {
                            sb.AppendFormat(", " + GetResource("DARKER"), Math.Ceiling(Math.Abs(font.Color.Tint) * 100));
                        }
                        else
                        {
                            sb.AppendFormat(", " + GetResource("LIGHTER"), Math.Ceiling(Math.Abs(font.Color.Tint) * 100));
                        }
                    }
                }
            }
            // Each side with a drawn line adds its name and a comma, and diagonal down counts when
            // its flag is set. Sides with style None or Array are skipped.
            if (!format.Border.IsEmpty() && format.Border.IsDisplayable())
            {
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                Border border = format.Border;
                if (border.Left.Style != BorderLineStyle.None && border.Left.Style != BorderLineStyle.Array)
                {
                    sb.Append(GetResource("LEFT") + ", ");
                }
                if (border.Right.Style != BorderLineStyle.None && border.Right.Style != BorderLineStyle.Array)
                {
                    sb.Append(GetResource("RIGHT") + ", ");
                }
                if (border.Top.Style != BorderLineStyle.None && border.Top.Style != BorderLineStyle.Array)
                {
                    sb.Append(GetResource("TOP") + ", ");
                }
                if (border.Bottom.Style != BorderLineStyle.None && border.Bottom.Style != BorderLineStyle.Array)
                {
                    sb.Append(GetResource("BOTTOM") + ", ");
                }
                if (border.DiagonalDown)
                {
                    sb.Append(GetResource("DIAGONAL_DOWN") + ", ");
                }
                if (border.Vertical.Style != BorderLineStyle.None && border.Vertical.Style != BorderLineStyle.Array)
                {
                    sb.Append(GetResource("INSIDE_VERTICAL") + ", ");
                }
                if (border.Horizontal.Style != BorderLineStyle.None && border.Horizontal.Style != BorderLineStyle.Array)
                {
                    sb.Append(GetResource("INSIDE_HORIZONTAL") + ", ");
                }
                // When the text ends with a comma and a space, a marker is appended, and the
                // trailing comma, space and marker are replaced by a space and the borders word.
                // Left, Top, with its trailing comma thus becomes Left, Top followed by that word.
                // When no side was added, the text ends in the semicolon separator instead and is
                // left alone.
                if (sb.Length > 0 && sb[sb.Length - 2] == ',')
                {
                    sb.Append("_");
                    sb.Replace(", _", " " + GetResource("BORDERS"));
                }
            }
            // A fill that is explicitly no fill is reported only when it still carries a
            // background or pattern color. Any other fill with a pattern is reported as shaded.
            if (!format.Fill.IsEmpty())
            {
                if (format.Fill.IsNoFill())
                {
                    if (!format.Fill.BackgroundColor.IsEmpty() || !format.Fill.PatternColor.IsEmpty())
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("; ");
                        }
                        sb.Append(GetResource("NO_SHADING"));
                    }
                }
                else if (format.Fill.PatternType != PatternType.None)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("; ");
                    }
                    sb.Append(GetResource("SHADED"));
                }
            }

            elementFormattingProperties.Text = sb.ToString();
        }

        /// <summary>
        /// Removes all formatting from the selected element. The element on the style attached to
        /// the preview table or pivot table is reset to no fill, empty border, empty font and
        /// stripe size 1, and the preview style's differential format is cleared. The item is then
        /// marked unset and the preview redrawn.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (tableStyleTypeListView.SelectedItem is TableStyleListViewItem selectedItem && _tableStylePreview != null)
            {
                ITableStyleElement element;
                if (_isPivotTable)
                {
                    element = previewSpread.Workbook.Worksheets[0].PivotTables[0].TableStyle.TableStyleElements[selectedItem.ElementType];
                }
                else
                {
                    element = previewSpread.ActiveSheet.Tables[0].TableStyle.TableStyleElements[selectedItem.ElementType];
                }

                element.Interior.ApplyInterior(Fill.NoFill);
                element.Borders.ApplyBorder(Border.Empty);
                element.Font.ApplyFont(Font.Empty);
                element.StripeSize = 1;
                if (_isPivotTable)
                {
                    TableStyle tableStyle = _tableStylePreview as TableStyle;
                    tableStyle[selectedItem.ElementType].Formatting.Clear();
                    InitPreviewPivotTableWorksheet(previewSpread.Workbook.Worksheets[1]);
                    // Resetting the stripe box can raise its selection handler, which recomputes
                    // IsSet. IsSet is set to false right after, so the handler's result does not
                    // remain.
                    stripSizeCombobox.SelectedIndex = 0;
                    selectedItem.IsSet = false;
                    foreach (TableStyleElementType elementType in Enum.GetValues(typeof(TableStyleElementType)))
                    {
                        UpdatePreviewTable(elementType);
                    }
                }
                else
                {
                    previewSpread.ActiveSheet.Tables[0].TableStyle[selectedItem.ElementType].Formatting.Clear();
                    stripSizeCombobox.SelectedIndex = 0;
                    selectedItem.IsSet = false;
                    UpdatePreviewTable(selectedItem.ElementType);
                }
            }

            // The properties text is emptied and Clear is disabled in every case, even when
            // nothing was selected.
            elementFormattingProperties.Text = string.Empty;
            btnClear.IsEnabled = false;
        }

        #region Implementation of IDialogControl

        /// <summary>
        /// Always succeeds here; the name checks are made in Execute, which can still refuse by
        /// returning false.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Collects each list element's format and stripe size from the given style, keyed by
        /// element type, in the shape the add and modify commands take. With a null style each
        /// entry is an empty format with stripe size 1. The keys are exactly the list's element
        /// types, 13 in table mode and 25 in pivot mode.
        /// </summary>
        private Dictionary<TableStyleElementType, Tuple<StyleFormat, int>> GetTableStyleElement(ITableStyle tableStyle)
        {
            Dictionary<TableStyleElementType, Tuple<StyleFormat, int>> dic = new Dictionary<TableStyleElementType, Tuple<StyleFormat, int>>();
            for (int j = 0; j < tableStyleTypeListView.Items.Count; j++)
            {
                var stripSize = 1;
                var listItem = (TableStyleListViewItem)tableStyleTypeListView.Items[j];
                var styleElement = StyleFormat.Empty;
                var gradient = GradientFillEffect.Empty;
                var tableElement = listItem._elementType;

                if (tableStyle != null)
                {
                    var diffFormat = (tableStyle as TableStyle)[tableElement].Formatting;
                    if (diffFormat != null)
                    {
                        // Passing whether the style is the preview copy moves gradient fills from
                        // the preview workbook to the main one. The result is in the main
                        // workbook's form whichever style is read.
                        CopyFromDifferentialFormat((Workbook)_spread.Workbook, diffFormat, ref styleElement, ref gradient, tableStyle == _tableStylePreview);
                        stripSize = tableStyle.TableStyleElements[tableElement].StripeSize;
                    }
                }
                dic.Add(tableElement, new Tuple<StyleFormat, int>(styleElement, stripSize));
            }
            return dic;
        }

        /// <summary>
        /// Copies number format, font, border and fill from a differential format into a
        /// StyleFormat. Gradient fills taken from the preview style are re-created through the main
        /// spreadsheet's styles. Any gradient effect is then read back through the given workbook's
        /// styles into gradientFillEffect.
        /// </summary>
        private void CopyFromDifferentialFormat(Workbook workbook, DifferentialFormat differentialFormat, ref StyleFormat styleFormat, ref GradientFillEffect gradientFillEffect, bool fromPreviewStyle)
        {
            styleFormat.NumberFormat = new NumberFormat(differentialFormat.NumberFormat);
            styleFormat.Font = differentialFormat.Font;
            styleFormat.Border = differentialFormat.Border;
            if (fromPreviewStyle && differentialFormat.Fill.HasGradientEffect)
            {
                gradientFillEffect = this.previewSpread.WorkbookInternal.Styles.GetGradientEffect(differentialFormat.Fill);
                styleFormat.Fill = _spread.WorkbookInternal.Styles.CreateGradientFill(gradientFillEffect);
            }
            else
            {
                styleFormat.Fill = differentialFormat.Fill;
            }
            if (styleFormat.Fill.HasGradientEffect)
            {
                gradientFillEffect = workbook.Styles.GetGradientEffect(styleFormat.Fill);
            }
        }

        /// <summary>
        /// Commits the dialog. It validates the name, gathers all elements from the preview style
        /// and runs one add or modify command on the real workbook through its command manager. It
        /// returns false after showing a warning, and true once the command has run.
        /// </summary>
        public bool Execute()
        {
            // show message box
            if (string.IsNullOrEmpty(tableStyleName.Text))
            {
                MessageBox.Show(GetResource("MSG_EMPTY_NAME"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // A duplicate, or a style with no source, is added as new; otherwise the source is
            // modified and may be renamed.
            bool isNew = _duplicate || (_tableStyleSource == null);
            // The name is checked against the workbook's styles only when it changes or the style
            // is new, so saving an existing style under its own name passes. The comparison is
            // ordinal and case-sensitive, so a change of case alone also triggers the lookup.
            if (isNew || !string.Equals(tableStyleName.Text, _tableStyleSource.Name))
            {
                if (_workbook.TableStyles[tableStyleName.Text] != null)
                {
                    MessageBox.Show(GetResource("MSG_DUP_NAME"), ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }
            // Elements are read from the preview copy, which holds every edit made in the dialog.
            Dictionary<TableStyleElementType, Tuple<StyleFormat, int>> styles = GetTableStyleElement(_tableStylePreview);

            // 執行処理
            GrapeCity.Spreadsheet.Commands.Command command = null;
            if (_isPivotTable)
            {
                // The pivot table comes from the active cell of the real workbook's active sheet
                // and is null when there is no active cell. New styles are added under the entered
                // name. Existing ones are modified under their old name, with the entered name as
                // the new name.
                var pivotTable = _workbook.ActiveSheet.ActiveCell?.PivotTable;

                if (isNew)
                {
                    command = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.AddPivotStyle(pivotTable as GrapeCity.Spreadsheet.PivotTables.IPivotTable, styles, tableStyleName.Text, ckcSetDefault.IsChecked ?? false, null, false);
                }
                else
                {
                    command = GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.ModifyPivotStyle(pivotTable as GrapeCity.Spreadsheet.PivotTables.IPivotTable, styles, _tableStyleSource.Name, ckcSetDefault.IsChecked ?? false, tableStyleName.Text, false);
                }
            }
            else
            {
                // For tables the same command class covers both cases. A new style is created
                // under the entered name, while an existing one is addressed by its old name with
                // the entered name passed as the new name. The default flag comes from the
                // checkbox and counts as unchecked when its state is indeterminate.
                command = new GrapeCity.Spreadsheet.Commands.TableStyleCommand((Workbook)_workbook, isNew ? tableStyleName.Text : _tableStyleSource.Name, styles, isNew, ckcSetDefault.IsChecked ?? false, !isNew ? tableStyleName.Text : null);
            }

            ((Workbook)_workbook).WorkbookSet.CommandManager.Execute(command, _workbook);
            return true;
        }

        public void OnClosing()
        {
        }

        public void OnShown()
        {
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
            // The title reads modify when a source style exists or a duplicate is made, and new
            // otherwise, each with a pivot and a table variant.
            dialog.Title = (_duplicate || _tableStyleSource != null) ? (_isPivotTable ? GetResource("TITLE_MODIFY_PIVOTTABLE") : GetResource("TITLE_MODIFY")) : (_isPivotTable ? GetResource("TITLE_NEW_PIVOTTABLE") : GetResource("TITLE_NEW"));
        }

        #endregion

        /// <summary>
        /// Stores the picked stripe size, index + 1, on the selected stripe element. A size above 1
        /// marks the item as set, while size 1 leaves it set only if the element has formatting.
        /// With formatting, the style is updated through UpdateStyle, which also redraws the
        /// preview. Without it, only the stripe size is written and the preview is not redrawn.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void stripSizeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TableStyleListViewItem selectedItem = tableStyleTypeListView.SelectedItem as TableStyleListViewItem;
            if (stripSizeCombobox.SelectedIndex != 0)
            {
                selectedItem.IsSet = true;
            }
            else
            {
                selectedItem.IsSet = _tableStylePreview.TableStyleElements[selectedItem.ElementType].HasFormat;
            }

            if (_tableStylePreview.TableStyleElements[selectedItem.ElementType].HasFormat)
            {
                UpdateStyle(selectedItem.ElementType, selectedItem.Format, this.stripSizeCombobox.SelectedIndex + 1, privateFormat: true);
            }
            else
            {
                _tableStylePreview.TableStyleElements[selectedItem.ElementType].StripeSize = this.stripSizeCombobox.SelectedIndex + 1;
            }

            btnClear.IsEnabled = selectedItem.IsSet;
        }

        /// <summary>
        /// Swallows wheel events so the preview cannot be scrolled.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void previewSpread_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Marks key presses routed to this handler as handled, so they go no further.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void Border_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Up and Down move the selection by exactly one item, stopping at the first and last item,
        /// and scroll it into view. Marking the keys handled keeps the list's own navigation from
        /// moving the selection again; other keys pass through.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void tableStyleTypeListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListView view = sender as ListView;
            switch (e.Key)
            {
                case Key.Up:
                    if (e.Key == Key.Up && view.SelectedIndex != 0)
                    {
                        ListView listView = view;
                        int selectedIndex = listView.SelectedIndex;
                        listView.SelectedIndex = selectedIndex - 1;
                    }
                    view.ScrollIntoView(view.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Down:
                    if (e.Key == Key.Down && view.SelectedIndex != (view.Items.Count - 1))
                    {
                        ListView listView = view;
                        int selectedIndex = listView.SelectedIndex;
                        listView.SelectedIndex = selectedIndex + 1;
                    }
                    view.ScrollIntoView(view.SelectedItem);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Puts focus in the name box with its text selected when the control loads.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tableStyleName.Focus();
            tableStyleName.SelectAll();
        }

        /// <summary>
        /// Moves focus to the list on any press on an item. A press on an item that is already
        /// selected is marked handled, so it goes no further.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private void TableStyleListViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tableStyleTypeListView.Focus();
            if (sender is ListViewItem listViewItem)
            {
                if (listViewItem.IsSelected)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
