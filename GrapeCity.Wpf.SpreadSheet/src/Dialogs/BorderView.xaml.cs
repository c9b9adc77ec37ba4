/*
 * Edits the border lines of a FormatCellStyleInfo and draws them in a small embedded spreadsheet
 * preview (SpreadBorderEditor). The constructor copies the theme, styles and gridline colour from
 * the source sheet, then LoadInfo sets the buttons, colour picker and line list from the style and
 * ends by calling UpdatePreview. Preset buttons, edge buttons and Alt shortcuts write into
 * CellStyleInfo using _currentLineStyle, whose style comes from the selected list item and whose
 * colour comes from the picker; most handlers then redraw the preview. The cached RowCount and
 * ColumnCount, taken from the range's areas, choose one of four preview layouts: a 2x2 grid, two
 * rows, two columns or a single cell. Any edit sets _isChanged for IsChanged callers.
 */
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Color = GrapeCity.Spreadsheet.Color;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class BorderView : UserControl, IDialogControl
    {
        /// <summary>
        /// The line that the preset and edge buttons apply. The list handler replaces only its
        /// style and the colour handler replaces only its colour, each building a new BorderLine
        /// that keeps the other half.
        /// </summary>
        private BorderLine _currentLineStyle;
        /// <summary>
        /// Source control. Its active sheet supplies the gridline settings, its workbook supplies
        /// the theme, styles and colour mapping, and its SharedObjects go to the colour converter.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// The range whose areas give RowCount and ColumnCount; it is not read when _isCF is set.
        /// </summary>
        private IRange _range;
        /// <summary>
        /// When set, the short list lineStyle2 is shown instead of lineStyle1, the counts stay at
        /// 1x1 and the Clear button is visible.
        /// </summary>
        private bool _isCF;
        /// <summary>
        /// When set, the preview always uses the 4x4 grid with the diagonal controls disabled, the
        /// inside buttons are not disabled by count, and SetLineInfo writes both inside lines
        /// whatever the counts are.
        /// </summary>
        private bool _isDxf;
        /// <summary>
        /// Zero means the count has not been computed yet. GetRowColumnCount never returns less
        /// than 1, so after the first call the cached value is not recomputed.
        /// </summary>
        private int _rowCount;
        private int _columnCount;
        /// <summary>
        /// Set to true by every handler that edits a border, colour or line style, and by
        /// BtnClear_Click; IsChanged reports it.
        /// </summary>
        private bool _isChanged;

        /// <summary>
        /// Supplies the localized label texts and the preview text drawn in the sample cells.
        /// </summary>
        private System.Resources.ResourceManager resourceManager
        {
            get { return ResourceManagers.BorderView; }
        }

        /// <summary>
        /// The order matters. InitializeComponent must run before any named element is touched.
        /// CellStyleInfo must be assigned before InitResources and LoadInfo, because LoadInfo and
        /// UpdatePreview read its border lines. The change handlers are subscribed only after
        /// LoadInfo, so the selections LoadInfo makes do not run these subscriptions or set
        /// _isChanged.
        /// </summary>
        public BorderView(BelnoRex spread, IRange range, FormatCellStyleInfo style, bool isCF = false, bool isDxf = false)
        {
            _spread = spread;
            _range = range;
            _isCF = isCF;
            _isDxf = isDxf;

            InitializeComponent();

            // Only one of the two style lists is visible. LoadInfo maps the first seven styles,
            // indices 0 to 6, onto both lists, and the medium, thick and double styles onto
            // lineStyle1 only.
            if (_isCF)
            {
                lineStyle1.Visibility = Visibility.Collapsed;
                lineStyle2.Visibility = Visibility.Visible;
            }
            else
            {
                lineStyle1.Visibility = Visibility.Visible;
                lineStyle2.Visibility = Visibility.Collapsed;
            }

            // The picker starts at Auto. The gridline check below may replace that value, and
            // LoadInfo may replace it again with the colour of an existing line.
            borderColor.AttachSpread(_spread, true);
            borderColor.SelectedColor = Color.Auto;

            // The preview workbook takes the source theme and merged styles, so theme-based
            // colours in the border lines resolve the same way in the preview as in the sheet.
            if (_spread != null)
            {
                this.SpreadBorderEditor.Workbook.ApplyTheme(_spread.Workbook.Theme);

                this.SpreadBorderEditor.Workbook.Styles.Merge(_spread.Workbook, YesNoCancel.No);
            }

            // When the sheet uses a non-default gridline colour whose index is not 0x40, the
            // picker starts on that colour and the converter's AutoColor is set to it. The index
            // is shifted down by 8 before FromIndexedColor, so an index of 10 becomes indexed
            // colour 2.
            Worksheet worksheet = spread.ActiveSheet;
            WorksheetView worksheetView = worksheet.View;
            if (!worksheetView.DefaultGridlineColor)
            {
                ColorManager colorManager = worksheet.WorkbookSet.ColorManager;
                int colorIndex2 = worksheet.View.GridlineColorIndex;
                if (colorIndex2 != 0x40)
                {
                    Color gridlineColor2 = Color.FromIndexedColor(colorIndex2 - 8);
                    // SameAsAutoColor is turned on only while the picker receives the gridline
                    // colour and is turned off again once the converter also holds that colour.
                    borderColor.SameAsAutoColor = true;
                    borderColor.SelectedColor = gridlineColor2;
                    ButtonToColorConverter converter = (ButtonToColorConverter)this.Resources["ButtonToColorConverter"];
                    converter.AutoColor = gridlineColor2;
                    borderColor.SameAsAutoColor = false;
                }
            }

            // The style object is edited in place. Handlers assign its border properties directly,
            // so whoever holds the same reference sees every change without a separate commit
            // step.
            this.CellStyleInfo = style;
            InitResources();
            LoadInfo();
            this.borderColor.SelectedColorChanged += borderColor_SelectedColorChanged;
            this.lineStyle1.SelectionChanged += lineStyle_SelectionChanged;
            this.lineStyle2.SelectionChanged += lineStyle_SelectionChanged;
            // Clear starts enabled only when the incoming style already has a border. Every
            // editing handler enables it again afterwards.
            this.btnClear.IsEnabled = !this.CellStyleInfo._styleFormat.Border.IsEmpty();
            this.btnClear.Click += BtnClear_Click;
        }

        /// <summary>
        /// Lets the host dialog tell whether the user touched any border setting, including a bare
        /// selection change in the style list.
        /// </summary>
        internal bool IsChanged()
        {
            return _isChanged;
        }

        /// <summary>
        /// Lazy. Reading either RowCount or ColumnCount fills both cached fields through the one
        /// GetRowColumnCount call.
        /// </summary>
        private int RowCount
        {
            get
            {
                if (_rowCount == 0)
                {
                    GetRowColumnCount(out _rowCount, out _columnCount);
                }

                return _rowCount;
            }
        }

        private int ColumnCount
        {
            get
            {
                if (_columnCount == 0)
                {
                    GetRowColumnCount(out _rowCount, out _columnCount);
                }

                return _columnCount;
            }
        }

        /// <summary>
        /// Returns the largest row count and the largest column count over all areas, starting from
        /// 1 and 1. For example, areas A1:C2 and E1:E5 give rows max(1,2,5)=5 and columns
        /// max(1,3,1)=3. When _isCF is set, when the range is null or when there are no areas, the
        /// result stays 1x1.
        /// </summary>
        private void GetRowColumnCount(out int rowCount, out int columnCount)
        {
            rowCount = columnCount = 1;

            if (!_isCF && _range != null)
            {
                IAreas areas = _range.Areas;
                Int32 areasCount = areas.Count;

                for (int areaIndex = 0; areaIndex < areasCount; areaIndex++)
                {
                    IRange rg = areas[areaIndex];
                    if (rg.MergeCells)
                    {
                        // An area counts as a single merged cell only when the merge area of its
                        // top-left cell spans exactly the same rows and columns. Such an area is
                        // skipped, so a fully merged B2:D4 acts as 1x1. An area holding several
                        // merges, or a merge plus other cells, still counts at its full size.
                        IRange rgMergeArea = rg.Cells[0, 0].MergeArea;
                        if (rgMergeArea != null && rgMergeArea.RowCount == rg.RowCount && rgMergeArea.ColumnCount == rg.ColumnCount)
                        {
                            continue;
                        }
                    }

                    rowCount = Math.Max(rowCount, rg.RowCount);
                    columnCount = Math.Max(columnCount, rg.ColumnCount);
                }
            }
        }

        /// <summary>
        /// Resets the line list to nothing selected and the colour to Auto, then clears every
        /// border through SetNone and ClearBorder. Passing through -1 makes the later selection of
        /// index 6 (Thin in LoadInfo's mapping) a real change, so SelectionChanged runs and
        /// _currentLineStyle takes that item's style. The Clear button is disabled last, after any
        /// handlers raised by these resets have enabled it again.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            this.lineStyle1.SelectedIndex = this.lineStyle2.SelectedIndex = -1;
            this.borderColor.SelectedColor = Color.Auto;

            this.SetNone();
            // In the single-cell layout, the UpdatePreview inside SetNone collapses these markers
            // because the lines are no longer Mixed. Setting them here, after that refresh, leaves
            // them shown until the next UpdatePreview.
            UnsetOneCell_Left.Visibility = Visibility.Visible;
            UnsetOneCell_Right.Visibility = Visibility.Visible;
            UnsetOneCell_Top.Visibility = Visibility.Visible;
            UnsetOneCell_Bottom.Visibility = Visibility.Visible;
            this.CellStyleInfo.ClearBorder();
            this.lineStyle1.SelectedIndex = this.lineStyle2.SelectedIndex = 6;

            this.btnClear.IsEnabled = false;
            _isChanged = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None)
            {
                if (e.Key == Key.N)
                {
                    SetNone();
                    _isChanged = true;
                }
                else if (e.Key == Key.O)
                {
                    SetOutline(this._currentLineStyle);
                    _isChanged = true;
                }
                else if (e.Key == Key.I)
                {
                    SetInside(this._currentLineStyle);
                    _isChanged = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        public ICommand Command
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }

        /// <summary>
        /// The style being edited, as passed to the constructor. Every border read or write in the
        /// methods below goes through this object.
        /// </summary>
        private FormatCellStyleInfo CellStyleInfo
        {
            get;
            set;
        }

        #region IDialogControl interface

        /// <summary>
        /// No input here can be invalid, so the dialog is never stopped at validation by this page.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// A Mixed line, which differs across the selection, is treated like no line here. It
        /// leaves the matching button unchecked and is never picked as the line that seeds the
        /// style list and colour.
        /// </summary>
        private bool IsNoneBorder(BorderLine bl)
        {
            return (bl.Style == BorderLineStyle.None || bl.Style == BorderLineStyle.Mixed);
        }

        /// <summary>
        /// Rebuilds the whole preview from CellStyleInfo on each call. It copies the gridline
        /// settings, hides headers, scroll bars and tabs, sizes the sheet to 3 or 4 rows and
        /// columns, then wipes the cells and draws one of four layouts. The outer rows and columns
        /// are 11-unit margins around the sample cells. Edges whose style is Mixed are not drawn; a
        /// marker overlay is shown for them instead.
        /// </summary>
        private void UpdatePreview()
        {
            this.SpreadBorderEditor.ActiveSheet.View.DefaultGridlineColor = _spread.ActiveSheet.View.DefaultGridlineColor;
            this.SpreadBorderEditor.ActiveSheet.View.GridlineColorIndex = _spread.ActiveSheet.View.GridlineColorIndex;
            this.SpreadBorderEditor.ViewMode = ViewMode.ViewOnly;
            this.SpreadBorderEditor.ActiveSheet.ColumnHeader.Visible = false;
            this.SpreadBorderEditor.ActiveSheet.RowHeader.Visible = false;
            this.SpreadBorderEditor.Workbook.ShowHorizontalScroll = false;
            this.SpreadBorderEditor.Workbook.ShowVerticalScroll = false;
            this.SpreadBorderEditor.Workbook.ShowSheetTabs = false;
            // Four rows are needed only for two sample rows. A two-row selection gives 4 rows by 3
            // columns, and a one-row, two-column selection gives 3 rows by 4 columns.
            this.SpreadBorderEditor.ActiveSheet.RowCount = _isDxf || (RowCount > 1) ? 4 : 3;
            this.SpreadBorderEditor.ActiveSheet.ColumnCount = _isDxf || (ColumnCount > 1) ? 4 : 3;
            // Drawing below only adds lines, so values, styles and borders are wiped first.
            // Without this, an edge that was just turned off would stay visible from the previous
            // call.
            this.SpreadBorderEditor.ActiveSheet.Cells.Clear(ManipulationOptions.Value | ManipulationOptions.Font | ManipulationOptions.MergedCell | ManipulationOptions.Style);
            this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, this.SpreadBorderEditor.ActiveSheet.RowCount - 1, this.SpreadBorderEditor.ActiveSheet.ColumnCount - 1].Interior.ApplyInterior(new Fill(PatternType.Solid, Color.FromKnownColor(KnownColor.System_Window), default(Color)));
            this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, this.SpreadBorderEditor.ActiveSheet.RowCount - 1, this.SpreadBorderEditor.ActiveSheet.ColumnCount - 1].Borders.ApplyBorder(GrapeCity.Spreadsheet.Border.NoBorder);
            // Each refresh applies the same fixed black 11-point font, so the preview text does
            // not pick up the font of the merged workbook styles.
            GrapeCity.Spreadsheet.Font edf = new GrapeCity.Spreadsheet.Font("Calibri", 11, GrapeCity.Spreadsheet.FontStyle.None, GrapeCity.Spreadsheet.Color.FromArgb(0, 0, 0), UnderlineStyle.Unknown, VerticalTextAlignment.Unknown, ThemeFont.Unknown);
            this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, this.SpreadBorderEditor.ActiveSheet.RowCount - 1, this.SpreadBorderEditor.ActiveSheet.ColumnCount - 1].Font.ApplyFont(edf);
            this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, this.SpreadBorderEditor.ActiveSheet.RowCount - 1, this.SpreadBorderEditor.ActiveSheet.ColumnCount - 1].Orientation = 0;

            // Chosen when the selection has several rows and several columns, or always when
            // _isDxf is set. Cells [1..2, 1..2] form a 2x2 sample ringed by margins in rows 0 and
            // 3 and columns 0 and 3.
            if ((!_isCF && RowCount > 1 && ColumnCount > 1) || _isDxf)
            {
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, 0, 0].RowHeight = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[3, 0, 3, 3].RowHeight = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, 0, 0].ColumnWidth = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 3, 3, 3].ColumnWidth = 11;
                // The two sample rows split the editor height left after the two 11-unit margins.
                // A height of 100 gives (100 - 22) / 2 = 39 for each row; the int cast truncates,
                // so 101 also gives 39.
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 0, 2, 3].RowHeight = (int)((this.SpreadBorderEditor.Height - 22) / 2);
                // The columns also leave 7 more units. A width of 120 gives (120 - 22 - 7) / 2 =
                // 45.5, which truncates to 45.
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 1, 3, 2].ColumnWidth = (int)((this.SpreadBorderEditor.Width - 22 - 7) / 2);
                // For each edge the pattern is the same: a Mixed style shows its marker, and any
                // other style copies the colour and then the style onto the matching outer side of
                // the 2x2 sample. Left goes on column 1, right on column 2, top on row 1 and
                // bottom on row 2.
                if (this.CellStyleInfo.BorderLeft.Style == BorderLineStyle.Mixed)
                {
                    UnsetMulti_Left.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetMulti_Left.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeLeft].Color = this.CellStyleInfo.BorderLeft.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeLeft].LineStyle = this.CellStyleInfo.BorderLeft.Style;
                }

                if (this.CellStyleInfo.BorderRight.Style == BorderLineStyle.Mixed)
                {
                    UnsetMulti_Right.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetMulti_Right.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2, 2, 2].Borders[BordersIndex.EdgeRight].Color = this.CellStyleInfo.BorderRight.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2, 2, 2].Borders[BordersIndex.EdgeRight].LineStyle = this.CellStyleInfo.BorderRight.Style;
                }

                if (this.CellStyleInfo.BorderTop.Style == BorderLineStyle.Mixed)
                {
                    UnsetMulti_Top.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetMulti_Top.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeTop].Color = this.CellStyleInfo.BorderTop.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeTop].LineStyle = this.CellStyleInfo.BorderTop.Style;
                }

                if (this.CellStyleInfo.BorderBottom.Style == BorderLineStyle.Mixed)
                {
                    UnsetMulti_Bottom.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetMulti_Bottom.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1, 2, 2].Borders[BordersIndex.EdgeBottom].Color = this.CellStyleInfo.BorderBottom.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1, 2, 2].Borders[BordersIndex.EdgeBottom].LineStyle = this.CellStyleInfo.BorderBottom.Style;
                }

                // The inside horizontal line is drawn as the bottom edge of sample row 1, which is
                // the line between the two sample rows.
                if (this.CellStyleInfo.BorderInsideH.Style == BorderLineStyle.Mixed)
                {
                    UnsetMulti_Horiziontal.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetMulti_Horiziontal.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeBottom].Color = this.CellStyleInfo.BorderInsideH.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeBottom].LineStyle = this.CellStyleInfo.BorderInsideH.Style;
                }

                // The inside vertical line is drawn as the right edge of sample column 1, which is
                // the line between the two sample columns.
                if (this.CellStyleInfo.BorderInsideV.Style == BorderLineStyle.Mixed)
                {
                    UnsetMulti_Vertical.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetMulti_Vertical.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeRight].Color = this.CellStyleInfo.BorderInsideV.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeRight].LineStyle = this.CellStyleInfo.BorderInsideV.Style;
                }

                // All diagonal markers are hidden first, so a marker shown by an earlier refresh
                // does not stay after the diagonal stops being Mixed.
                UsetMulti_DiagnalUp1.Visibility = Visibility.Collapsed;
                UsetMulti_DiagnalUp2.Visibility = Visibility.Collapsed;
                UsetMulti_DiagnalUp3.Visibility = Visibility.Collapsed;
                UsetMulti_DiagnalDown1.Visibility = Visibility.Collapsed;
                UsetMulti_DiagnalDown2.Visibility = Visibility.Collapsed;
                UsetMulti_DiagnalDown3.Visibility = Visibility.Collapsed;

                // One diagonal line is shared by both directions. When it has a real style and the
                // down flag is set, it is drawn in all four sample cells. A Mixed diagonal shows
                // three markers instead, and a None diagonal draws nothing.
                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonalDown)
                {
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 2].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 2].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }
                else if (this.CellStyleInfo.BorderDiagonal.Style == BorderLineStyle.Mixed)
                {
                    UsetMulti_DiagnalDown1.Visibility = Visibility.Visible;
                    UsetMulti_DiagnalDown2.Visibility = Visibility.Visible;
                    UsetMulti_DiagnalDown3.Visibility = Visibility.Visible;
                }

                // Same rule as the down diagonal, driven by the up flag. Both diagonals can be
                // drawn in the same cells at once.
                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonalUp)
                {
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 2].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 2].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }
                else if (this.CellStyleInfo.BorderDiagonal.Style == BorderLineStyle.Mixed)
                {
                    UsetMulti_DiagnalUp1.Visibility = Visibility.Visible;
                    UsetMulti_DiagnalUp2.Visibility = Visibility.Visible;
                    UsetMulti_DiagnalUp3.Visibility = Visibility.Visible;
                }

                // The text is assigned to the whole sample block and centred, so every sample cell
                // shows the localized preview text.
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 2].Text = resourceManager.GetString("FormatCellsDialog_Border_PreviewText.Text");
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 2].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 2].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center;

                // Decorations that belong to the single-cell, two-column and two-row layouts are
                // hidden, since an earlier refresh may have used a different layout.
                DiagonalDownOneCell1.Visibility = Visibility.Collapsed;
                DiagonalDownOneCell2.Visibility = Visibility.Collapsed;
                DiagonalUpOneCell1.Visibility = Visibility.Collapsed;
                DiagonalUpOneCell2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn1.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn3.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn4.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn1.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn2.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn3.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn4.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow1.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow3.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow4.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow1.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow2.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow3.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow4.Visibility = Visibility.Collapsed;
                UnsetTwoColumn.Visibility = Visibility.Collapsed;
                UnsetTwoRow.Visibility = Visibility.Collapsed;
                UnsetOneCell.Visibility = Visibility.Collapsed;

                // With _isDxf set, every diagonal marker and decoration is collapsed, including
                // Mixed markers shown just above, and both diagonal buttons are disabled.
                // Diagonals therefore cannot be changed in this mode.
                if (_isDxf)
                {
                    UnsetOneCell_DiagnalDown1.Visibility = Visibility.Collapsed;
                    UnsetOneCell_DiagnalUp1.Visibility = Visibility.Collapsed;
                    UsetMulti_DiagnalUp1.Visibility = Visibility.Collapsed;
                    UsetMulti_DiagnalUp2.Visibility = Visibility.Collapsed;
                    UsetMulti_DiagnalUp3.Visibility = Visibility.Collapsed;
                    UsetMulti_DiagnalDown1.Visibility = Visibility.Collapsed;
                    UsetMulti_DiagnalDown2.Visibility = Visibility.Collapsed;
                    UsetMulti_DiagnalDown3.Visibility = Visibility.Collapsed;
                    DiagonalDown1.Visibility = Visibility.Collapsed;
                    DiagonalDown2.Visibility = Visibility.Collapsed;
                    DiagonalDown3.Visibility = Visibility.Collapsed;
                    DiagonalDown4.Visibility = Visibility.Collapsed;
                    DiagonalDown5.Visibility = Visibility.Collapsed;
                    DiagonalDown6.Visibility = Visibility.Collapsed;
                    DiagonalDown7.Visibility = Visibility.Collapsed;
                    DiagonalDown8.Visibility = Visibility.Collapsed;
                    DiagonalUp1.Visibility = Visibility.Collapsed;
                    DiagonalUp2.Visibility = Visibility.Collapsed;
                    DiagonalUp3.Visibility = Visibility.Collapsed;
                    DiagonalUp4.Visibility = Visibility.Collapsed;
                    DiagonalUp5.Visibility = Visibility.Collapsed;
                    DiagonalUp6.Visibility = Visibility.Collapsed;
                    DiagonalUp7.Visibility = Visibility.Collapsed;
                    DiagonalUp8.Visibility = Visibility.Collapsed;

                    DiagonalDown.IsEnabled = false;
                    DiagonalUp.IsEnabled = false;
                }
                else
                {
                    // In the normal grid mode the grid's Mixed overlay and the eight down and
                    // eight up diagonal decorations are shown.
                    UnsetMulti.Visibility = Visibility.Visible;
                    DiagonalDown1.Visibility = Visibility.Visible;
                    DiagonalDown2.Visibility = Visibility.Visible;
                    DiagonalDown3.Visibility = Visibility.Visible;
                    DiagonalDown4.Visibility = Visibility.Visible;
                    DiagonalDown5.Visibility = Visibility.Visible;
                    DiagonalDown6.Visibility = Visibility.Visible;
                    DiagonalDown7.Visibility = Visibility.Visible;
                    DiagonalDown8.Visibility = Visibility.Visible;
                    DiagonalUp1.Visibility = Visibility.Visible;
                    DiagonalUp2.Visibility = Visibility.Visible;
                    DiagonalUp3.Visibility = Visibility.Visible;
                    DiagonalUp4.Visibility = Visibility.Visible;
                    DiagonalUp5.Visibility = Visibility.Visible;
                    DiagonalUp6.Visibility = Visibility.Visible;
                    DiagonalUp7.Visibility = Visibility.Visible;
                    DiagonalUp8.Visibility = Visibility.Visible;
                }
            }
            else if (!_isCF && RowCount > 1)
            {
                // Two-row layout: 4 rows by 3 columns, with margins in rows 0 and 3 and columns 0
                // and 2. Sample cells [1,1] and [2,1] share one column.
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, 0, 2].RowHeight = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[3, 0, 3, 2].RowHeight = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, 3, 0].ColumnWidth = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 2, 3, 2].ColumnWidth = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 0, 2, 2].RowHeight = (int)((this.SpreadBorderEditor.Height - 22) / 2);
                // The single sample column takes the width left after the margins and 8 more
                // units; a width of 120 gives 120 - 22 - 8 = 90.
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 1, 3, 1].ColumnWidth = (int)(this.SpreadBorderEditor.Width - 22 - 8);

                if (this.CellStyleInfo.BorderLeft.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_Left.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoRow_Left.Visibility = Visibility.Collapsed;
                    // Left and right edges span both sample rows of the single column, so each
                    // draws as one continuous line.
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeLeft].Color = this.CellStyleInfo.BorderLeft.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeLeft].LineStyle = this.CellStyleInfo.BorderLeft.Style;
                }

                if (this.CellStyleInfo.BorderRight.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_Right.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoRow_Right.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeRight].Color = this.CellStyleInfo.BorderRight.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Borders[BordersIndex.EdgeRight].LineStyle = this.CellStyleInfo.BorderRight.Style;
                }

                if (this.CellStyleInfo.BorderTop.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_Top.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoRow_Top.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeTop].Color = this.CellStyleInfo.BorderTop.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeTop].LineStyle = this.CellStyleInfo.BorderTop.Style;
                }

                if (this.CellStyleInfo.BorderBottom.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_Bottom.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoRow_Bottom.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1, 2, 1].Borders[BordersIndex.EdgeBottom].Color = this.CellStyleInfo.BorderBottom.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1, 2, 1].Borders[BordersIndex.EdgeBottom].LineStyle = this.CellStyleInfo.BorderBottom.Style;
                }

                // Only the horizontal inside line matters here. With a single column there is no
                // vertical line between cells, so InsideV is not drawn in this layout.
                if (this.CellStyleInfo.BorderInsideH.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_Horiziontal.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoRow_Horiziontal.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeBottom].Color = this.CellStyleInfo.BorderInsideH.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeBottom].LineStyle = this.CellStyleInfo.BorderInsideH.Style;
                }

                // The two-row diagonal markers are reset before the down and up checks below. A
                // real diagonal is drawn in both sample cells, and a Mixed diagonal shows two
                // markers per direction.
                UnsetTwoRow_DiagnalDown1.Visibility = Visibility.Collapsed;
                UnsetTwoRow_DiagnalDown2.Visibility = Visibility.Collapsed;
                UnsetTwoRow_DiagnalUp1.Visibility = Visibility.Collapsed;
                UnsetTwoRow_DiagnalUp2.Visibility = Visibility.Collapsed;
                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonalDown)
                {
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }
                else if (this.CellStyleInfo.BorderDiagonal.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_DiagnalDown1.Visibility = Visibility.Visible;
                    UnsetTwoRow_DiagnalDown2.Visibility = Visibility.Visible;
                }

                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonalUp)
                {
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[2, 1].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }
                else if (this.CellStyleInfo.BorderDiagonal.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoRow_DiagnalUp1.Visibility = Visibility.Visible;
                    UnsetTwoRow_DiagnalUp2.Visibility = Visibility.Visible;
                }

                // The preview text goes into both stacked sample cells.
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].Text = resourceManager.GetString("FormatCellsDialog_Border_PreviewText.Text");
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 2, 1].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center;

                // Only the two-row diagonal decorations and the two-row Mixed overlay stay
                // visible. All other layouts' decorations and overlays are collapsed.
                DiagonalDown1.Visibility = Visibility.Collapsed;
                DiagonalDown2.Visibility = Visibility.Collapsed;
                DiagonalDown3.Visibility = Visibility.Collapsed;
                DiagonalDown4.Visibility = Visibility.Collapsed;
                DiagonalDown5.Visibility = Visibility.Collapsed;
                DiagonalDown6.Visibility = Visibility.Collapsed;
                DiagonalDown7.Visibility = Visibility.Collapsed;
                DiagonalDown8.Visibility = Visibility.Collapsed;
                DiagonalUp1.Visibility = Visibility.Collapsed;
                DiagonalUp2.Visibility = Visibility.Collapsed;
                DiagonalUp3.Visibility = Visibility.Collapsed;
                DiagonalUp4.Visibility = Visibility.Collapsed;
                DiagonalUp5.Visibility = Visibility.Collapsed;
                DiagonalUp6.Visibility = Visibility.Collapsed;
                DiagonalUp7.Visibility = Visibility.Collapsed;
                DiagonalUp8.Visibility = Visibility.Collapsed;
                DiagonalDownOneCell1.Visibility = Visibility.Collapsed;
                DiagonalDownOneCell2.Visibility = Visibility.Collapsed;
                DiagonalUpOneCell1.Visibility = Visibility.Collapsed;
                DiagonalUpOneCell2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn1.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn3.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn4.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn1.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn2.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn3.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn4.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow1.Visibility = Visibility.Visible;
                DiagonalDownTwoRow2.Visibility = Visibility.Visible;
                DiagonalDownTwoRow3.Visibility = Visibility.Visible;
                DiagonalDownTwoRow4.Visibility = Visibility.Visible;
                DiagonalUpTwoRow1.Visibility = Visibility.Visible;
                DiagonalUpTwoRow2.Visibility = Visibility.Visible;
                DiagonalUpTwoRow3.Visibility = Visibility.Visible;
                DiagonalUpTwoRow4.Visibility = Visibility.Visible;

                UnsetMulti.Visibility = Visibility.Collapsed;
                UnsetTwoColumn.Visibility = Visibility.Collapsed;
                UnsetTwoRow.Visibility = Visibility.Visible;
                UnsetOneCell.Visibility = Visibility.Collapsed;
            }
            else if (!_isCF && ColumnCount > 1)
            {
                // Two-column layout: 3 rows by 4 columns. The single sample row [1, 1..2] takes
                // the full height left after the margins, and the two sample columns split the
                // width as in the grid layout.
                UnsetTwoColumn.Visibility = Visibility.Visible;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, 0, 3].RowHeight = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 0, 1, 3].RowHeight = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 0, 2, 0].ColumnWidth = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 3, 2, 3].ColumnWidth = 11;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 0, 1, 3].RowHeight = (int)(this.SpreadBorderEditor.Height - 22);
                this.SpreadBorderEditor.ActiveSheet.Cells[0, 1, 2, 2].ColumnWidth = (int)((this.SpreadBorderEditor.Width - 22 - 7) / 2);

                if (this.CellStyleInfo.BorderLeft.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_Left.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoColumn_Left.Visibility = Visibility.Collapsed;
                    // Left goes on cell [1,1] and right on cell [1,2]. Top and bottom span both
                    // cells, so each draws as one continuous line.
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeLeft].Color = this.CellStyleInfo.BorderLeft.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeLeft].LineStyle = this.CellStyleInfo.BorderLeft.Style;
                }

                if (this.CellStyleInfo.BorderRight.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_Right.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoColumn_Right.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2, 1, 2].Borders[BordersIndex.EdgeRight].Color = this.CellStyleInfo.BorderRight.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2, 1, 2].Borders[BordersIndex.EdgeRight].LineStyle = this.CellStyleInfo.BorderRight.Style;
                }

                if (this.CellStyleInfo.BorderTop.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_Top.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoColumn_Top.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeTop].Color = this.CellStyleInfo.BorderTop.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeTop].LineStyle = this.CellStyleInfo.BorderTop.Style;
                }

                if (this.CellStyleInfo.BorderBottom.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_Bottom.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoColumn_Bottom.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeBottom].Color = this.CellStyleInfo.BorderBottom.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Borders[BordersIndex.EdgeBottom].LineStyle = this.CellStyleInfo.BorderBottom.Style;
                }

                // Only the vertical inside line matters here. It is drawn as the right edge of
                // cell [1,1], between the two sample columns.
                if (this.CellStyleInfo.BorderInsideV.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_Vertical.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetTwoColumn_Vertical.Visibility = Visibility.Collapsed;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeRight].Color = this.CellStyleInfo.BorderInsideV.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeRight].LineStyle = this.CellStyleInfo.BorderInsideV.Style;
                }

                // The two-column diagonal markers are reset before the checks. A real diagonal is
                // drawn in both sample cells, and a Mixed one shows two markers per direction.
                UnsetTwoColumn_DiagnalDown1.Visibility = Visibility.Collapsed;
                UnsetTwoColumn_DiagnalDown2.Visibility = Visibility.Collapsed;
                UnsetTwoColumn_DiagnalUp1.Visibility = Visibility.Collapsed;
                UnsetTwoColumn_DiagnalUp2.Visibility = Visibility.Collapsed;
                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonalDown)
                {
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }
                else if (this.CellStyleInfo.BorderDiagonal.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_DiagnalDown1.Visibility = Visibility.Visible;
                    UnsetTwoColumn_DiagnalDown2.Visibility = Visibility.Visible;
                }

                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonalUp)
                {
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    this.SpreadBorderEditor.ActiveSheet.Cells[1, 2].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }
                else if (this.CellStyleInfo.BorderDiagonal.Style == BorderLineStyle.Mixed)
                {
                    UnsetTwoColumn_DiagnalUp1.Visibility = Visibility.Visible;
                    UnsetTwoColumn_DiagnalUp2.Visibility = Visibility.Visible;
                }

                // The preview text goes into both side-by-side sample cells.
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
                this.SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 2].Text = resourceManager.GetString("FormatCellsDialog_Border_PreviewText.Text");

                // Only the two-column diagonal decorations and overlay stay visible, matching the
                // branch above.
                DiagonalDown1.Visibility = Visibility.Collapsed;
                DiagonalDown2.Visibility = Visibility.Collapsed;
                DiagonalDown3.Visibility = Visibility.Collapsed;
                DiagonalDown4.Visibility = Visibility.Collapsed;
                DiagonalDown5.Visibility = Visibility.Collapsed;
                DiagonalDown6.Visibility = Visibility.Collapsed;
                DiagonalDown7.Visibility = Visibility.Collapsed;
                DiagonalDown8.Visibility = Visibility.Collapsed;
                DiagonalUp1.Visibility = Visibility.Collapsed;
                DiagonalUp2.Visibility = Visibility.Collapsed;
                DiagonalUp3.Visibility = Visibility.Collapsed;
                DiagonalUp4.Visibility = Visibility.Collapsed;
                DiagonalUp5.Visibility = Visibility.Collapsed;
                DiagonalUp6.Visibility = Visibility.Collapsed;
                DiagonalUp7.Visibility = Visibility.Collapsed;
                DiagonalUp8.Visibility = Visibility.Collapsed;
                DiagonalDownOneCell1.Visibility = Visibility.Collapsed;
                DiagonalDownOneCell2.Visibility = Visibility.Collapsed;
                DiagonalUpOneCell1.Visibility = Visibility.Collapsed;
                DiagonalUpOneCell2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn1.Visibility = Visibility.Visible;
                DiagonalDownTwoColumn2.Visibility = Visibility.Visible;
                DiagonalDownTwoColumn3.Visibility = Visibility.Visible;
                DiagonalDownTwoColumn4.Visibility = Visibility.Visible;
                DiagonalUpTwoColumn1.Visibility = Visibility.Visible;
                DiagonalUpTwoColumn2.Visibility = Visibility.Visible;
                DiagonalUpTwoColumn3.Visibility = Visibility.Visible;
                DiagonalUpTwoColumn4.Visibility = Visibility.Visible;
                DiagonalDownTwoRow1.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow3.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow4.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow1.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow2.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow3.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow4.Visibility = Visibility.Collapsed;

                UnsetMulti.Visibility = Visibility.Collapsed;
                UnsetTwoColumn.Visibility = Visibility.Visible;
                UnsetTwoRow.Visibility = Visibility.Collapsed;
                UnsetOneCell.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Single-cell layout: 3 rows by 3 columns with one sample cell [1,1]. This branch
                // is used for 1x1 selections and whenever _isCF is set without _isDxf.
                UnsetMulti.Visibility = Visibility.Collapsed;
                UnsetTwoColumn.Visibility = Visibility.Collapsed;
                UnsetTwoRow.Visibility = Visibility.Collapsed;
                UnsetOneCell.Visibility = Visibility.Visible;

                SpreadBorderEditor.ActiveSheet.Cells[0, 0, 0, 0].RowHeight = 11;
                SpreadBorderEditor.ActiveSheet.Cells[2, 0, 2, 2].RowHeight = 11;
                SpreadBorderEditor.ActiveSheet.Cells[0, 0, 0, 0].ColumnWidth = 11;
                SpreadBorderEditor.ActiveSheet.Cells[0, 2, 2, 2].ColumnWidth = 11;
                // The sample cell takes the full height less the margins. A width of 120 gives 120
                // - 22 - 8 = 90 for the sample column.
                SpreadBorderEditor.ActiveSheet.Cells[1, 0, 1, 2].RowHeight = (int)(SpreadBorderEditor.Height - 22);
                SpreadBorderEditor.ActiveSheet.Cells[0, 1, 2, 1].ColumnWidth = (int)(SpreadBorderEditor.Width - 22 - 8);

                // The same Mixed-or-draw rule applies to the four outer edges of the one sample
                // cell.
                if (this.CellStyleInfo.BorderLeft.Style == BorderLineStyle.Mixed)
                {
                    UnsetOneCell_Left.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetOneCell_Left.Visibility = Visibility.Collapsed;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeLeft].Color = CellStyleInfo.BorderLeft.Color;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeLeft].LineStyle = CellStyleInfo.BorderLeft.Style;
                }

                if (this.CellStyleInfo.BorderRight.Style == BorderLineStyle.Mixed)
                {
                    UnsetOneCell_Right.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetOneCell_Right.Visibility = Visibility.Collapsed;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeRight].Color = CellStyleInfo.BorderRight.Color;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeRight].LineStyle = CellStyleInfo.BorderRight.Style;
                }

                if (this.CellStyleInfo.BorderTop.Style == BorderLineStyle.Mixed)
                {
                    UnsetOneCell_Top.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetOneCell_Top.Visibility = Visibility.Collapsed;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeTop].Color = CellStyleInfo.BorderTop.Color;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeTop].LineStyle = CellStyleInfo.BorderTop.Style;
                }

                if (this.CellStyleInfo.BorderBottom.Style == BorderLineStyle.Mixed)
                {
                    UnsetOneCell_Bottom.Visibility = Visibility.Visible;
                }
                else
                {
                    UnsetOneCell_Bottom.Visibility = Visibility.Collapsed;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeBottom].Color = CellStyleInfo.BorderBottom.Color;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Borders[BordersIndex.EdgeBottom].LineStyle = CellStyleInfo.BorderBottom.Style;
                }

                // Both single-cell diagonal markers are collapsed. This layout draws a diagonal
                // only when it has a real style and its direction flag is set, and it shows no
                // marker for a Mixed diagonal.
                this.UnsetOneCell_DiagnalDown1.Visibility = Visibility.Collapsed;
                this.UnsetOneCell_DiagnalUp1.Visibility = Visibility.Collapsed;
                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonalDown)
                {
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalDown].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }

                if (this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.Mixed && this.CellStyleInfo.BorderDiagonal.Style != BorderLineStyle.None && this.CellStyleInfo.BorderDiagonalUp)
                {
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].Color = this.CellStyleInfo.BorderDiagonal.Color;
                    SpreadBorderEditor.ActiveSheet.Cells[1, 1].Borders[BordersIndex.DiagonalUp].LineStyle = this.CellStyleInfo.BorderDiagonal.Style;
                }

                SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].Text = resourceManager.GetString("FormatCellsDialog_Border_PreviewText.Text");
                SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment.Center;
                SpreadBorderEditor.ActiveSheet.Cells[1, 1, 1, 1].HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Center;

                // Only the single-cell diagonal decorations stay visible.
                DiagonalDown1.Visibility = Visibility.Collapsed;
                DiagonalDown2.Visibility = Visibility.Collapsed;
                DiagonalDown3.Visibility = Visibility.Collapsed;
                DiagonalDown4.Visibility = Visibility.Collapsed;
                DiagonalDown5.Visibility = Visibility.Collapsed;
                DiagonalDown6.Visibility = Visibility.Collapsed;
                DiagonalDown7.Visibility = Visibility.Collapsed;
                DiagonalDown8.Visibility = Visibility.Collapsed;
                DiagonalUp1.Visibility = Visibility.Collapsed;
                DiagonalUp2.Visibility = Visibility.Collapsed;
                DiagonalUp3.Visibility = Visibility.Collapsed;
                DiagonalUp4.Visibility = Visibility.Collapsed;
                DiagonalUp5.Visibility = Visibility.Collapsed;
                DiagonalUp6.Visibility = Visibility.Collapsed;
                DiagonalUp7.Visibility = Visibility.Collapsed;
                DiagonalUp8.Visibility = Visibility.Collapsed;
                DiagonalDownOneCell1.Visibility = Visibility.Visible;
                DiagonalDownOneCell2.Visibility = Visibility.Visible;
                DiagonalUpOneCell1.Visibility = Visibility.Visible;
                DiagonalUpOneCell2.Visibility = Visibility.Visible;
                DiagonalDownTwoColumn1.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn3.Visibility = Visibility.Collapsed;
                DiagonalDownTwoColumn4.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn1.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn2.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn3.Visibility = Visibility.Collapsed;
                DiagonalUpTwoColumn4.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow1.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow2.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow3.Visibility = Visibility.Collapsed;
                DiagonalDownTwoRow4.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow1.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow2.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow3.Visibility = Visibility.Collapsed;
                DiagonalUpTwoRow4.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Finds the first line that is set, checking Left, Top, Right, Bottom, InsideH, InsideV
        /// and then Diagonal, and returns it through the out parameter. The bool is true when the
        /// other set lines fit with it. Outer edges after the first must be equal to it. Inside and
        /// diagonal lines may be unset or equal. For example, with Left unset and Top, Right and
        /// Bottom all Thin red, the result is true with the Top line. With Left unset, Top Thin and
        /// Right unset, the result is false.
        /// </summary>
        private bool IsExistOneLineStyle(out BorderLine line)
        {
            FormatCellStyleInfo cellStyleInfo = this.CellStyleInfo;

            line = cellStyleInfo.BorderLeft;
            if (IsNoneBorder(line))
            {
                // Left is unset, so the Top line becomes the candidate. If Top is set, Right and
                // Bottom must both equal it.
                line = cellStyleInfo.BorderTop;
                if (IsNoneBorder(line))
                {
                    // Left and Top are unset. If Right is set, Bottom must equal it, and the
                    // inside and diagonal lines must be unset or equal.
                    line = cellStyleInfo.BorderRight;
                    if (IsNoneBorder(line))
                    {
                        // Only Bottom, the inside lines and the diagonal remain. If Bottom is set,
                        // those lines must be unset or equal to it.
                        line = cellStyleInfo.BorderBottom;
                        if (IsNoneBorder(line))
                        {
                            // With every outer edge unset, InsideH is the candidate. If it is set,
                            // InsideV and Diagonal must be unset or equal.
                            line = cellStyleInfo.BorderInsideH;
                            if (IsNoneBorder(line))
                            {
                                line = cellStyleInfo.BorderInsideV;
                                if (IsNoneBorder(line))
                                {
                                    // Reached only when all six non-diagonal lines are unset, so
                                    // the diagonal alone decides. An unset diagonal still returns
                                    // true, with an unset out line.
                                    line = cellStyleInfo.BorderDiagonal;
                                }

                                // When InsideV is the candidate, it passes if the diagonal is
                                // unset or equal to it. When the diagonal is the candidate, the
                                // equality test compares it with itself.
                                return IsNoneBorder(line) || IsNoneBorder(cellStyleInfo.BorderDiagonal) || Equals(cellStyleInfo.BorderDiagonal, line);
                            }
                            else if ((IsNoneBorder(cellStyleInfo.BorderInsideV) || Equals(cellStyleInfo.BorderInsideV, line))
                                && (IsNoneBorder(cellStyleInfo.BorderDiagonal) || Equals(cellStyleInfo.BorderDiagonal, line)))
                            {
                                //InsideH
                                return true;
                            }
                        }
                        else if ((IsNoneBorder(cellStyleInfo.BorderInsideH) || Equals(cellStyleInfo.BorderInsideH, line))
                            && (IsNoneBorder(cellStyleInfo.BorderInsideV) || Equals(cellStyleInfo.BorderInsideV, line))
                            && (IsNoneBorder(cellStyleInfo.BorderDiagonal) || Equals(cellStyleInfo.BorderDiagonal, line)))
                        {
                            //Bottom
                            return true;
                        }
                    }
                    else if (Equals(cellStyleInfo.BorderBottom, line)
                        && (IsNoneBorder(cellStyleInfo.BorderInsideH) || Equals(cellStyleInfo.BorderInsideH, line))
                        && (IsNoneBorder(cellStyleInfo.BorderInsideV) || Equals(cellStyleInfo.BorderInsideV, line))
                        && (IsNoneBorder(cellStyleInfo.BorderDiagonal) || Equals(cellStyleInfo.BorderDiagonal, line)))
                    {
                        //Right
                        return true;
                    }
                }
                else if (Equals(cellStyleInfo.BorderRight, line)
                    && Equals(cellStyleInfo.BorderBottom, line)
                    && (IsNoneBorder(cellStyleInfo.BorderInsideH) || Equals(cellStyleInfo.BorderInsideH, line))
                    && (IsNoneBorder(cellStyleInfo.BorderInsideV) || Equals(cellStyleInfo.BorderInsideV, line))
                    && (IsNoneBorder(cellStyleInfo.BorderDiagonal) || Equals(cellStyleInfo.BorderDiagonal, line)))
                {
                    //Top
                    return true;
                }
            }
            else
            {
                // Left is set, so Right, Top and Bottom must be exactly equal to it. The inside
                // and diagonal lines below may be unset or equal.
                if (!IsNoneBorder(line) && Equals(cellStyleInfo.BorderRight, line) && Equals(cellStyleInfo.BorderTop, line) && Equals(cellStyleInfo.BorderBottom, line))
                {
                    if (IsNoneBorder(cellStyleInfo.BorderInsideH) || Equals(cellStyleInfo.BorderInsideH, line))
                    {
                        if (IsNoneBorder(cellStyleInfo.BorderInsideV) || Equals(cellStyleInfo.BorderInsideV, line))
                        {
                            if (IsNoneBorder(cellStyleInfo.BorderDiagonal) || Equals(cellStyleInfo.BorderDiagonal, line))
                            {
                                // Left
                                return true;
                            }
                        }
                    }
                }
            }

            // Every path that did not return true ends here, and the out parameter still holds the
            // last candidate line examined.
            return false;
        }

        /// <summary>
        /// Fills the controls from CellStyleInfo. It picks a default line, disables inside buttons
        /// that cannot apply, sets the edge and diagonal check states, and seeds the colour and
        /// style list from the first set line. UpdatePreview sits in the finally block, so the
        /// preview is built even when a step throws; the exception still reaches the constructor.
        /// </summary>
        private void LoadInfo()
        {
            this.LineStylePanel.Height = 130;
            try
            {
                var info = this.CellStyleInfo;
                // Starts with no line. When the sheet has a custom gridline colour, the default
                // becomes a None line in that colour, following the same index shift as the
                // constructor.
                _currentLineStyle = BorderLine.NoLine;
                var sheet = this._spread.ActiveSheet;
                var sheetView = sheet.View;
                if (!sheetView.DefaultGridlineColor)
                {
                    var colorManager = sheet.WorkbookSet.ColorManager;
                    var colorIndex = sheet.View.GridlineColorIndex;
                    if (colorIndex != 64)
                    {
                        var gridlineColor = Color.FromIndexedColor(colorIndex - 8, 0);
                        _currentLineStyle = new BorderLine(BorderLineStyle.None, gridlineColor);
                    }
                }

                // With _isDxf set, every inside button stays enabled whatever the counts are.
                if (!_isDxf)
                {
                    // A 1x1 selection has no inside lines, so every inside button is disabled. One
                    // column with several rows disables only the vertical buttons, and one row
                    // with several columns disables only the horizontal ones.
                    if (RowCount == 1 && ColumnCount == 1)
                    {
                        insideBtn.IsEnabled = false;
                        insideHButton.IsEnabled = false;
                        insideHButton2.IsEnabled = false;
                        insideVButton.IsEnabled = false;
                        insideVButton2.IsEnabled = false;
                    }
                    else if (ColumnCount == 1)
                    {
                        insideVButton.IsEnabled = false;
                        insideVButton2.IsEnabled = false;
                    }
                    else if (RowCount == 1)
                    {
                        insideHButton.IsEnabled = false;
                        insideHButton2.IsEnabled = false;
                    }
                }

                InitBorderDecoration(info);
                // Buttons are checked only for edges whose line has a real style; None and Mixed
                // both leave the button unchecked.
                outlineLeftButton.IsChecked = (!IsNoneBorder(info.BorderLeft));
                outlineTopButton.IsChecked = (!IsNoneBorder(info.BorderTop));
                outlineRightButton.IsChecked = (!IsNoneBorder(info.BorderRight));
                outlineBottomButton.IsChecked = (!IsNoneBorder(info.BorderBottom));
                insideHButton.IsChecked = (!IsNoneBorder(info.BorderInsideH));
                insideVButton.IsChecked = (!IsNoneBorder(info.BorderInsideV));
                // A diagonal button is checked only when its direction flag is set and the shared
                // diagonal line is neither None nor Mixed.
                DiagonalDown.IsChecked = (info.BorderDiagonalDown && !IsNoneBorder(info.BorderDiagonal));
                DiagonalUp.IsChecked = (info.BorderDiagonalUp && !IsNoneBorder(info.BorderDiagonal));
                // The initial value is replaced by the out parameter. The line that
                // IsExistOneLineStyle returns seeds the picker and the list whether or not the
                // other lines match it.
                BorderLine bl = info.BorderLeft;
                bool isExistOneLineStyle = IsExistOneLineStyle(out bl);
                // When a usable line exists, the picker takes its colour and each item in the
                // visible list is painted in that colour. The style label's Target is bound to
                // that list by element name, so its access key moves focus to the list.
                if (!IsNoneBorder(bl))
                {
                    borderColor.SelectedColor = bl.Color;
                    if (_isCF)
                    {
                        for (int i = 0; i < lineStyle2.Items.Count; i++)
                        {
                            var item = ((ListBoxItem)lineStyle2.Items[i]);
                            item.Background = new SolidColorBrush(SpreadsheetHelper.ToPlatformColor(bl.Color, _spread.Workbook));
                        }

                        Binding binding = new Binding();
                        binding.ElementName = "lineStyle2";
                        lblLineStyle.SetBinding(Label.TargetProperty, binding);
                    }
                    else
                    {
                        for (int i = 0; i < lineStyle1.Items.Count; i++)
                        {
                            var item = ((ListBoxItem)lineStyle1.Items[i]);
                            item.Background = new SolidColorBrush(SpreadsheetHelper.ToPlatformColor(bl.Color, _spread.Workbook));
                        }

                        Binding binding = new Binding();
                        binding.ElementName = "lineStyle1";
                        lblLineStyle.SetBinding(Label.TargetProperty, binding);
                    }

                    // Maps the style to its list position. Only the first seven positions exist in
                    // lineStyle2, so the medium, thick and double styles move lineStyle1 alone. A
                    // style not listed leaves the selection as it was.
                    switch (bl.Style)
                    {
                        case BorderLineStyle.None:
                            lineStyle1.SelectedIndex = 0;
                            lineStyle2.SelectedIndex = 0;
                            break;
                        case BorderLineStyle.Hair:
                            lineStyle1.SelectedIndex = 1;
                            lineStyle2.SelectedIndex = 1;
                            break;
                        case BorderLineStyle.Dotted:
                            lineStyle1.SelectedIndex = 2;
                            lineStyle2.SelectedIndex = 2;
                            break;
                        case BorderLineStyle.DashDotDot:
                            lineStyle1.SelectedIndex = 3;
                            lineStyle2.SelectedIndex = 3;
                            break;
                        case BorderLineStyle.DashDot:
                            lineStyle1.SelectedIndex = 4;
                            lineStyle2.SelectedIndex = 4;
                            break;
                        case BorderLineStyle.Dashed:
                            lineStyle1.SelectedIndex = 5;
                            lineStyle2.SelectedIndex = 5;
                            break;
                        case BorderLineStyle.Thin:
                            lineStyle1.SelectedIndex = 6;
                            lineStyle2.SelectedIndex = 6;
                            break;
                        case BorderLineStyle.MediumDashDotDot:
                            lineStyle1.SelectedIndex = 7;
                            break;
                        case BorderLineStyle.SlantedDashDot:
                            lineStyle1.SelectedIndex = 8;
                            break;
                        case BorderLineStyle.MediumDashDot:
                            lineStyle1.SelectedIndex = 9;
                            break;
                        case BorderLineStyle.MediumDashed:
                            lineStyle1.SelectedIndex = 10;
                            break;
                        case BorderLineStyle.Medium:
                            lineStyle1.SelectedIndex = 11;
                            break;
                        case BorderLineStyle.Thick:
                            lineStyle1.SelectedIndex = 12;
                            break;
                        case BorderLineStyle.Double:
                            lineStyle1.SelectedIndex = 13;
                            break;
                    }

                    // The current line takes the found style with the colour now held by the
                    // picker, which was set from the same line just above.
                    _currentLineStyle = new BorderLine(bl.Style, borderColor.GetGCSelectedColor());
                }
                else
                {
                    // With no usable line, Thin (index 6) is selected, and the current line
                    // becomes Thin in whatever colour the picker holds: Auto or the gridline
                    // colour set in the constructor.
                    lineStyle1.SelectedIndex = 6;
                    lineStyle2.SelectedIndex = 6;
                    _currentLineStyle = new BorderLine(BorderLineStyle.Thin, borderColor.GetGCSelectedColor());
                }
            }
            finally
            {
                UpdatePreview();
            }
        }

        private void InitResources()
        {
            ((ButtonToColorConverter)this.Resources["ButtonToColorConverter"]).SharedObject = _spread.SharedObjects;
            // The converter gets the source SharedObjects before anything is drawn. The Clear
            // button is offered only in the _isCF and _isDxf modes; the label texts below are
            // plain localized strings.
            btnClear.Visibility = (_isCF || _isDxf) ? Visibility.Visible : Visibility.Collapsed;
            btnClear.Content = resourceManager.GetString("FillView.Clear.Text");
            groupBoxLine.Header = resourceManager.GetString("grLine.Text");
            lblLineStyle.Content = resourceManager.GetString("lblStyle.Text");
            textBlockLineColor.Content = resourceManager.GetString("lblColor.Text");
            textBlockPresets.Text = resourceManager.GetString("lblPresets.Text");
            textBlockNoeBorder.Content = resourceManager.GetString("lblNone.Text");
            noneStyle2.Text = resourceManager.GetString("noneStyle.Text");
            noneStyle1.Text = resourceManager.GetString("noneStyle.Text");
            textBlockOutlineBorder.Content = resourceManager.GetString("lblOutline.Text");
            textBlockInSideBorder.Content = resourceManager.GetString("lblInside.Text");
            textBlockBorderLine.Content = resourceManager.GetString("lblBorder.Text");
            textBlockDescription.Text = resourceManager.GetString("lblDescription.Text");
        }

        /// <summary>
        /// Arrow keys cycle through the list with wrap-around and mark the key handled, so the
        /// ListBox's own navigation does not also run. With 14 items, Up on index 0 selects 13 and
        /// Down on 13 selects 0. With nothing selected, Up selects the last item and Down selects
        /// the first.
        /// </summary>
        private void lineStyle_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ListBox lisBox = sender as ListBox;
            if (lisBox != null)
            {
                if (lisBox.HasItems)
                {
                    switch (e.Key)
                    {
                        case Key.Up:
                        case Key.Left:
                            lisBox.SelectedIndex = lisBox.SelectedIndex > 0 ? --lisBox.SelectedIndex : lisBox.Items.Count - 1;
                            e.Handled = true;
                            break;
                        case Key.Down:
                        case Key.Right:
                            lisBox.SelectedIndex = lisBox.SelectedIndex < lisBox.Items.Count - 1 ? ++lisBox.SelectedIndex : 0;
                            e.Handled = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The selected item's Tag names the style, which replaces only the style of the current
        /// line and keeps its colour. When the selection is cleared, as Clear does with -1, there
        /// is no item, so only _isChanged is set. Items without a Tag also leave the current line
        /// unchanged.
        /// </summary>
        void lineStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lisBox = sender as ListBox;
            if (lisBox != null)
            {
                ListBoxItem selectedItem = lisBox.SelectedItem as ListBoxItem;
                if (selectedItem != null)
                {
                    if (selectedItem.Tag != null)
                    {
                        _currentLineStyle = new BorderLine(ConvertToBorderLineStyle(selectedItem.Tag.ToString()), _currentLineStyle.Color);
                        this.btnClear.IsEnabled = true;
                    }
                }
            }

            _isChanged = true;
        }

        /// <summary>
        /// Replaces only the colour of the current line and keeps its style. Lines already applied
        /// keep their old colour until they are applied again.
        /// </summary>
        private void borderColor_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            _currentLineStyle = new BorderLine(_currentLineStyle.Style, borderColor.GetGCSelectedColor());
            this.btnClear.IsEnabled = true;
            _isChanged = true;
        }

        /// <summary>
        /// Removes every border line and both diagonals through SetNone, then records the change.
        /// </summary>
        private void noneButton_Click(object sender, RoutedEventArgs e)
        {
            SetNone();

            this.btnClear.IsEnabled = true;
            _isChanged = true;
        }

        /// <summary>
        /// Applies the current line to all four outer edges, or clears them when its style is None.
        /// </summary>
        private void outlineButton_Click(object sender, RoutedEventArgs e)
        {
            SetOutline(this._currentLineStyle);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
        }

        /// <summary>
        /// Applies the current line to the inside lines that the selection shape allows, or clears
        /// them when its style is None.
        /// </summary>
        private void insideButton_Click(object sender, RoutedEventArgs e)
        {
            SetInside(this._currentLineStyle);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
        }

        /// <summary>
        /// Returns the line an edge button should leave on the edge. When the current style is
        /// None, or the edge already equals the current line, the edge is cleared, which makes a
        /// second click a toggle-off. Otherwise the current line replaces it. With the current line
        /// Thin red, an empty edge becomes Thin red, a second click clears it, and a Thin blue edge
        /// becomes Thin red instead of being cleared.
        /// </summary>
        private BorderLine updateBordeLine(BorderLine borderLine)
        {
            if (_currentLineStyle.Style != BorderLineStyle.None)
            {
                BorderLine bl = new BorderLine(_currentLineStyle.Style, _currentLineStyle.Color);
                if (!bl.Equals(borderLine))
                {
                    return bl;
                }
            }

            return BorderLine.NoLine;
        }

        /// <summary>
        /// The check state is recomputed from the result, not flipped. A click that swaps one line
        /// for another leaves the button checked, and the preview is redrawn after every click.
        /// </summary>
        private void outlineTopButton_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.BorderTop = updateBordeLine(this.CellStyleInfo.BorderTop);
            outlineTopButton.IsChecked = (this.CellStyleInfo.BorderTop.Style != BorderLineStyle.None);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        private void insideVButton_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.BorderInsideV = updateBordeLine(this.CellStyleInfo.BorderInsideV);
            insideVButton.IsChecked = (this.CellStyleInfo.BorderInsideV.Style != BorderLineStyle.None);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        private void outlineBottomButton_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.BorderBottom = updateBordeLine(this.CellStyleInfo.BorderBottom);
            outlineBottomButton.IsChecked = (this.CellStyleInfo.BorderBottom.Style != BorderLineStyle.None);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        private void outlineLeftButton_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.BorderLeft = updateBordeLine(this.CellStyleInfo.BorderLeft);
            outlineLeftButton.IsChecked = (this.CellStyleInfo.BorderLeft.Style != BorderLineStyle.None);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        /// <summary>
        /// The diagonal line is shared by both directions. If it already matches the current style
        /// and colour, the up flag is toggled; otherwise the flag is turned on. Either way the
        /// shared line becomes the current line, so a down diagonal that is already set is restyled
        /// as well. For example, a Thin red diagonal clicked with Thick blue current turns up on,
        /// and both diagonals become Thick blue.
        /// </summary>
        private void DiagonalUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.CellStyleInfo.BorderDiagonal.Color.Equals(_currentLineStyle.Color) && this.CellStyleInfo.BorderDiagonal.Style == _currentLineStyle.Style)
            {
                this.CellStyleInfo.BorderDiagonalUp = !this.CellStyleInfo.BorderDiagonalUp;
            }
            else
            {
                this.CellStyleInfo.BorderDiagonalUp = true;
            }

            this.CellStyleInfo.BorderDiagonal = new BorderLine(_currentLineStyle.Style, _currentLineStyle.Color);
            DiagonalUp.IsChecked = this.CellStyleInfo.BorderDiagonalUp;

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        /// <summary>
        /// Mirrors DiagonalUp_Click for the down flag, with the same shared-line rule.
        /// </summary>
        private void DiagonalDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.CellStyleInfo.BorderDiagonal.Color.Equals(_currentLineStyle.Color) && this.CellStyleInfo.BorderDiagonal.Style == _currentLineStyle.Style)
            {
                this.CellStyleInfo.BorderDiagonalDown = !this.CellStyleInfo.BorderDiagonalDown;
            }
            else
            {
                this.CellStyleInfo.BorderDiagonalDown = true;
            }

            this.CellStyleInfo.BorderDiagonal = new BorderLine(_currentLineStyle.Style, _currentLineStyle.Color);
            DiagonalDown.IsChecked = this.CellStyleInfo.BorderDiagonalDown;

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        /// <summary>
        /// Same toggle-or-replace rule as the outer edge buttons, applied to the horizontal line
        /// between rows.
        /// </summary>
        private void insideHButton_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.BorderInsideH = updateBordeLine(this.CellStyleInfo.BorderInsideH);
            insideHButton.IsChecked = (this.CellStyleInfo.BorderInsideH.Style != BorderLineStyle.None);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        private void outlineRightButton_Click(object sender, RoutedEventArgs e)
        {
            this.CellStyleInfo.BorderRight = updateBordeLine(this.CellStyleInfo.BorderRight);
            outlineRightButton.IsChecked = (this.CellStyleInfo.BorderRight.Style != BorderLineStyle.None);

            this.btnClear.IsEnabled = true;
            _isChanged = true;
            UpdatePreview();
        }

        /// <summary>
        /// Resets every line, both diagonal flags and all edge and diagonal check states, then
        /// redraws. It does not touch _isChanged or the Clear button; its callers handle both.
        /// </summary>
        private void SetNone()
        {
            this.CellStyleInfo.BorderLeft = BorderLine.NoLine;
            this.CellStyleInfo.BorderRight = BorderLine.NoLine;
            this.CellStyleInfo.BorderTop = BorderLine.NoLine;
            this.CellStyleInfo.BorderBottom = BorderLine.NoLine;
            this.CellStyleInfo.BorderInsideV = BorderLine.NoLine;
            this.CellStyleInfo.BorderInsideH = BorderLine.NoLine;
            this.CellStyleInfo.BorderDiagonalDown = false;
            this.CellStyleInfo.BorderDiagonalUp = false;
            this.CellStyleInfo.BorderDiagonal = BorderLine.NoLine;
            DiagonalDown.IsChecked = false;
            DiagonalUp.IsChecked = false;

            outlineLeftButton.IsChecked = false;
            outlineRightButton.IsChecked = false;
            outlineTopButton.IsChecked = false;
            outlineBottomButton.IsChecked = false;
            insideHButton.IsChecked = false;
            insideVButton.IsChecked = false;
            UpdatePreview();
        }

        /// <summary>
        /// Outline only: the four outer edges get the given line, and the inside lines are left
        /// alone.
        /// </summary>
        private void SetOutline(BorderLine lineInfo)
        {
            SetLineInfo(lineInfo, true, false);
        }

        /// <summary>
        /// Inside only: the outer edges are left alone.
        /// </summary>
        private void SetInside(BorderLine lineInfo)
        {
            SetLineInfo(lineInfo, false, true);
        }

        /// <summary>
        /// Writes one line to the outer edges and/or the inside lines and sets the matching check
        /// states. A line whose style is None clears the chosen group to NoLine. Any other style
        /// sets the outer edges unconditionally, and each inside line only where that direction
        /// exists. Both inside buttons are checked in either case. The preview is redrawn at the
        /// end.
        /// </summary>
        private void SetLineInfo(BorderLine lineInfo, bool outline, bool inside)
        {
            if (outline)
            {
                if (lineInfo.Style == BorderLineStyle.None)
                {
                    this.CellStyleInfo.BorderLeft = BorderLine.NoLine;
                    this.CellStyleInfo.BorderRight = BorderLine.NoLine;
                    this.CellStyleInfo.BorderTop = BorderLine.NoLine;
                    this.CellStyleInfo.BorderBottom = BorderLine.NoLine;

                    outlineLeftButton.IsChecked = false;
                    outlineRightButton.IsChecked = false;
                    outlineTopButton.IsChecked = false;
                    outlineBottomButton.IsChecked = false;
                }
                else
                {
                    BorderLineStyle borderLineStyle = lineInfo.Style;
                    GrapeCity.Spreadsheet.Color borderLineColor = lineInfo.Color;

                    this.CellStyleInfo.BorderLeft = new BorderLine(borderLineStyle, borderLineColor);
                    this.CellStyleInfo.BorderRight = new BorderLine(borderLineStyle, borderLineColor);
                    this.CellStyleInfo.BorderTop = new BorderLine(borderLineStyle, borderLineColor);
                    this.CellStyleInfo.BorderBottom = new BorderLine(borderLineStyle, borderLineColor);

                    outlineLeftButton.IsChecked = true;
                    outlineRightButton.IsChecked = true;
                    outlineTopButton.IsChecked = true;
                    outlineBottomButton.IsChecked = true;
                }
            }

            if (inside)
            {
                if (lineInfo.Style == BorderLineStyle.None)
                {
                    this.CellStyleInfo.BorderInsideV = BorderLine.NoLine;
                    this.CellStyleInfo.BorderInsideH = BorderLine.NoLine;

                    insideHButton.IsChecked = false;
                    insideVButton.IsChecked = false;
                }
                else
                {
                    BorderLineStyle borderLineStyle = lineInfo.Style;
                    GrapeCity.Spreadsheet.Color borderLineColor = lineInfo.Color;
                    // A vertical inside line needs several columns and a horizontal one needs
                    // several rows, unless _isDxf is set; otherwise BorderLine.Empty is stored.
                    // For a 1-row by 3-column selection, InsideV gets the line and InsideH gets
                    // Empty.
                    this.CellStyleInfo.BorderInsideV = (this.CellStyleInfo != null && (ColumnCount > 1 || _isDxf)) ? new BorderLine(borderLineStyle, borderLineColor) : BorderLine.Empty;
                    this.CellStyleInfo.BorderInsideH = (this.CellStyleInfo != null && (RowCount > 1 || _isDxf)) ? new BorderLine(borderLineStyle, borderLineColor) : BorderLine.Empty;
                    this.CellStyleInfo.BorderInsideV = (this.CellStyleInfo != null && (ColumnCount > 1 || _isDxf)) ? new BorderLine(borderLineStyle, borderLineColor) : BorderLine.Empty;
                    this.CellStyleInfo.BorderInsideH = (this.CellStyleInfo != null && (RowCount > 1 || _isDxf)) ? new BorderLine(borderLineStyle, borderLineColor) : BorderLine.Empty;
                    insideHButton.IsChecked = true;
                    insideVButton.IsChecked = true;
                }
            }

            UpdatePreview();
        }

        /// <summary>
        /// Sets which of the eight frame marks around the preset diagram are visible. The four
        /// corner marks always show. The top and bottom centre marks need several columns, and the
        /// left and right centre marks need several rows.
        /// </summary>
        private void InitBorderDecoration(FormatCellStyleInfo borderStyleInfo)
        {
            if (RowCount > 1 && ColumnCount > 1)
            {
                TopLeftPath.Visibility = System.Windows.Visibility.Visible;
                TopCenterPath.Visibility = System.Windows.Visibility.Visible;
                TopRightPath.Visibility = System.Windows.Visibility.Visible;
                LeftCenterPath.Visibility = System.Windows.Visibility.Visible;
                RightCenterPath.Visibility = System.Windows.Visibility.Visible;
                BottomLeftPath.Visibility = System.Windows.Visibility.Visible;
                BottomCenterPath.Visibility = System.Windows.Visibility.Visible;
                BottomRightPath.Visibility = System.Windows.Visibility.Visible;
            }
            else if (RowCount > 1)
            {
                TopLeftPath.Visibility = System.Windows.Visibility.Visible;
                TopCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                TopRightPath.Visibility = System.Windows.Visibility.Visible;
                LeftCenterPath.Visibility = System.Windows.Visibility.Visible;
                RightCenterPath.Visibility = System.Windows.Visibility.Visible;
                BottomLeftPath.Visibility = System.Windows.Visibility.Visible;
                BottomCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                BottomRightPath.Visibility = System.Windows.Visibility.Visible;
            }
            else if (ColumnCount > 1)
            {
                TopLeftPath.Visibility = System.Windows.Visibility.Visible;
                TopCenterPath.Visibility = System.Windows.Visibility.Visible;
                TopRightPath.Visibility = System.Windows.Visibility.Visible;
                LeftCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                RightCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                BottomLeftPath.Visibility = System.Windows.Visibility.Visible;
                BottomCenterPath.Visibility = System.Windows.Visibility.Visible;
                BottomRightPath.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                TopLeftPath.Visibility = System.Windows.Visibility.Visible;
                TopCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                TopRightPath.Visibility = System.Windows.Visibility.Visible;
                LeftCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                RightCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                BottomLeftPath.Visibility = System.Windows.Visibility.Visible;
                BottomCenterPath.Visibility = System.Windows.Visibility.Collapsed;
                BottomRightPath.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Parses a list item's Tag into a style. Enum.TryParse is case-sensitive here, so "Thin"
        /// gives Thin and "thin" gives None; text that fails to parse also gives None.
        /// </summary>
        private BorderLineStyle ConvertToBorderLineStyle(string text)
        {
            if (!Enum.TryParse<BorderLineStyle>(text, out BorderLineStyle style))
            {
                return BorderLineStyle.None;
            }

            return style;
        }

        #endregion

        #region IDialogControl Members

        /// <summary>
        /// The edits already live in CellStyleInfo, so this page has nothing to commit and always
        /// lets the dialog proceed.
        /// </summary>
        public bool Execute()
        {
            return true;
        }

        #endregion

        #region IDialogControl Members

        /// <summary>
        /// No link to the hosting dialog window is kept, so there is nothing to attach or release
        /// here or in OnClosing.
        /// </summary>
        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {
        }

        void IDialogControl.OnClosing()
        {
        }

        public void OnShown()
        {
        }

        #endregion

        private enum BorderViewType
        {
            OutlineLeft,
            OutlineRight,
            OutlineTop,
            OutlineBottom,
            InsideH,
            InsideV
        }
    }
}
