/*
 * Splits worksheets into printed pages and supplies the data each page needs. Paginate must run
 * first. It resets the per-sheet lists and works on the given worksheet, or on every sheet of the
 * workbook. For each sheet it picks a print area, may widen it for overflowing text, and stores
 * the row and column segments, their sizes, the repeated title ranges, the zoom and the printable
 * area at that sheet's index. GetPageArea and GetPageCount then read those lists to map a page
 * number to a sheet and a cell range. GetHeaderFooterImage decodes header and footer pictures into
 * arrays sized by Paginate, and Data exports the calculated workbook to an in-memory stream once.
 */
namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.IO;
    using System.Windows.Media.Imaging;

    using GrapeCity.Spreadsheet;
    using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
    using GrapeCity.Spreadsheet.IO;
    using GrapeCity.Spreadsheet.IO.OpenXml;
    using GrapeCity.Spreadsheet.Printing;
    using GrapeCity.Wpf.SpreadSheet.Views;
    using IGraphic = GrapeCity.Spreadsheet.IGraphic;
    using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
    using GrapeCity.Wpf.SpreadSheet.UI;
    using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
    using ViewportType = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType;

    internal sealed class WorksheetPaginator
    {
        /// <summary>
        /// Cached result of Data; null until the first read, after which the same stream is
        /// returned on every read.
        /// </summary>
        MemoryStream _data;
        PrintSettings _printSettings;
        /// <summary>
        /// Spread control consulted by CalculateOverflowArea for the cell-overflow switch and for
        /// the first pane used to measure text.
        /// </summary>
        BelnoRex _spread;
        /// <summary>
        /// Printer's printable rectangle on the paper. CalculatePrintingAreas combines it with the
        /// page margins, and the fit-to-pages zoom estimate divides its height and width.
        /// </summary>
        private Rect _printableAreaRect;
        private Size _paperSize;
        /// <summary>
        /// Per-sheet lists: after Paginate, index i of the segment, size, title and zoom lists all
        /// describe sheet i. Every sheet path appends exactly one entry to each list, either at the
        /// end of the inner Paginate or in PaginateNoPage. Each Chunk is a run of view indexes
        /// printed on one page.
        /// </summary>
        private List<List<Chunk>> _rowSegments;
        private List<List<Chunk>> _columnSegments;
        /// <summary>
        /// Sizes of the chunks in the matching segment list, measured with the layout models of the
        /// zoom finally chosen for that sheet; empty chunks measure 0.
        /// </summary>
        private List<List<double>> _rowHeights;
        private List<List<double>> _columnWidths;
        /// <summary>
        /// Repeated title rows and columns per sheet, already converted to view indexes, or
        /// Reference.Empty when there are none; _tileHeights and _tileWidths hold their total size.
        /// </summary>
        private List<Reference> _tileRowRefs;
        private List<Reference> _tileColumnRefs;
        private List<double> _tileHeights;
        private List<double> _tileWidths;
        /// <summary>
        /// Zoom used for each sheet. It is the clamped estimate under fit-to-pages, the page setup
        /// zoom otherwise (0 read as 100), and 100 for sheets without pages.
        /// </summary>
        private List<int> _zooms;
        /// <summary>
        /// Printable area and header/footer margins are added once per sheet in the outer Paginate,
        /// before visibility is checked, so hidden sheets also have an entry.
        /// </summary>
        private List<Rect> _pagePrintableAreas;
        private List<double> _pageHeaderMargins;
        private List<double> _pageFooterMargins;

        /// <summary>
        /// Bit masks per sheet index that record which header/footer sections have already been
        /// looked up, one mask each for normal, even and first pages. A set bit means the matching
        /// cache slot holds the final answer, which may be null.
        /// </summary>
        int[] _imageFlags;
        int[] _evenImageFlags;
        int[] _firstImageFlags;

        /// <summary>
        /// Decoded picture caches, one slot per sheet index, for pages that are neither first nor
        /// even; the Even and First groups below serve the other two variants.
        /// </summary>
        BitmapImage[] _leftHeaderImage;
        BitmapImage[] _centerHeaderImage;
        BitmapImage[] _rightHeaderImage;
        BitmapImage[] _leftFooterImage;
        BitmapImage[] _centerFooterImage;
        BitmapImage[] _rightFooterImage;

        BitmapImage[] _leftHeaderImageEven;
        BitmapImage[] _centerHeaderImageEven;
        BitmapImage[] _rightHeaderImageEven;
        BitmapImage[] _leftFooterImageEven;
        BitmapImage[] _centerFooterImageEven;
        BitmapImage[] _rightFooterImageEven;

        BitmapImage[] _leftHeaderImageFirst;
        BitmapImage[] _centerHeaderImageFirst;
        BitmapImage[] _rightHeaderImageFirst;
        BitmapImage[] _leftFooterImageFirst;
        BitmapImage[] _centerFooterImageFirst;
        BitmapImage[] _rightFooterImageFirst;

        /// <summary>
        /// One empty segment list and one empty size list shared by every sheet that produces no
        /// pages; both are added as row and column data, so they must stay empty.
        /// </summary>
        private List<Chunk> _noPageSegments;
        private List<double> _noPageSize;

        internal PrintDocumentPaginator _printDocumentPaginator;

        /// <summary>
        /// Only stores its arguments; no layout work happens until Paginate is called. A null
        /// worksheet makes Paginate cover every sheet of the workbook.
        /// </summary>
        public WorksheetPaginator(PrintDocumentPaginator printDocumentPaginator, Workbook workbook, Worksheet worksheet, PrintSettings printSettings, Size paperSize, Rect printableAreaRect, BelnoRex spread)
        {
            _printDocumentPaginator = printDocumentPaginator;
            Workbook = workbook;
            Worksheet = worksheet;
            _printSettings = printSettings;
            _paperSize = paperSize;
            _printableAreaRect = printableAreaRect;
            _spread = spread;
        }

        public MemoryStream Data
        {
            get
            {
                // The export runs once. The workbook is recalculated and saved with print
                // preparation disabled, either through the WPF UI manager or directly as an
                // OpenXML workbook, and the stream is cached for later reads.
                var data = _data;
                if (data != null)
                {
                    return data;
                }
                data = new MemoryStream();
                var exportContext = new ExportContext(null, null);
                // The compound OR adds the flag while keeping any options the context already
                // carries.
                exportContext.Options |= ExportOptions.DisablePrintPreparation;

                Workbook workbook = Workbook;
                // Calculating first means the values written to the stream reflect a fresh
                // calculation.
                workbook.Calculate();
                // When the workbook set has no UIManager, the branch below saves directly as an
                // OpenXML workbook.
                var wpfUIManager = ((WpfUIManager) workbook.WorkbookSet.UIManager);
                if (wpfUIManager != null)
                    wpfUIManager.SaveAs(data, workbook, exportContext);
                else
                    workbook.SaveAs(data, FileFormat.OpenXMLWorkbook, null, exportContext);
                _data = data;
                return data;
            }
        }

        /// <summary>
        /// Returns the decoded picture for one header or footer section on a page of sheet
        /// sheetIndex, and the source graphic through graphic. Paginate must have sized the caches,
        /// and sheetIndex must lie within that size. An unknown section returns null, with graphic
        /// set to null, before any cache is touched.
        /// </summary>
        public BitmapImage GetHeaderFooterImage(HeaderFooterParser.Section section, bool isHeader, int sheetIndex, int pageNumber, IPageSetup pageSetup, out IGraphic graphic)
        {
            // Each section gets its own bit, so all six share one int per sheet and variant:
            // headers use 0x01, 0x02 and 0x04 and footers use 0x08, 0x10 and 0x20 for left, center
            // and right.
            int sectionBit;
            switch (section)
            {
                case HeaderFooterParser.Section.Left:
                    sectionBit = isHeader ? 0x01 : 0x08;
                    break;
                case HeaderFooterParser.Section.Center:
                    sectionBit = isHeader ? 0x02 : 0x10;
                    break;
                case HeaderFooterParser.Section.Right:
                    sectionBit = isHeader ? 0x04 : 0x20;
                    break;
                default:
                    graphic = null;
                    return null;
            }

            // Page 0 is treated as the first page, so an odd index such as 1 is the second,
            // even-numbered page. The even variant applies only when the page setup separates odd
            // and even headers and footers.
            bool isEven = (pageNumber & 0x01) == 0x01 && pageSetup.OddAndEvenPagesHeaderFooter;
            // Index 0 is never odd, so isFirst and isEven cannot both be true.
            bool isFirst = pageNumber == 0 && pageSetup.DifferentFirstPageHeaderFooter;

            // Pick the flag word of the variant whose cache arrays are read and written below.
            int flags;
            if (isFirst)
            {
                flags = _firstImageFlags[sheetIndex];
            }
            else if (isEven)
            {
                flags = _evenImageFlags[sheetIndex];
            }
            else
            {
                flags = _imageFlags[sheetIndex];
            }

            // graphic is taken from the page setup on every call with a known section, whether or
            // not the picture is already cached.
            switch (section)
            {
                case HeaderFooterParser.Section.Left:
                    graphic = isHeader ? pageSetup.LeftHeaderPicture : pageSetup.LeftFooterPicture;
                    break;
                case HeaderFooterParser.Section.Center:
                    graphic = isHeader ? pageSetup.CenterHeaderPicture : pageSetup.CenterFooterPicture;
                    break;
                default:
                    graphic = isHeader ? pageSetup.RightHeaderPicture : pageSetup.RightFooterPicture;
                    break;
            }

            // First request for this section, sheet and variant: decode the picture if there is
            // one. The bit is set afterwards even when there is no graphic, no data, or decoding
            // throws. Each combination is therefore decoded at most once, and later calls return
            // the cached value, possibly null.
            if ((flags & sectionBit) == 0)
            {
                if (graphic != null)
                {
                    Stream stream = graphic.Data;
                    if (stream != null)
                    {
                        // Any decoding error is swallowed, and the cache slot keeps its null.
                        try
                        {
                            BitmapImage image = ControlUIHelper.GetBitmapImage(stream, true, true);

                            // Store the picture in the array that matches the section, header or
                            // footer, and page variant. These branches mirror the lookup switch at
                            // the end and must stay in step with it.
                            switch (section)
                            {
                                case HeaderFooterParser.Section.Left:
                                    if (isHeader)
                                    {
                                        if (isFirst)
                                        {
                                            _leftHeaderImageFirst[sheetIndex] = image;
                                        }
                                        else if (isEven)
                                        {
                                            _leftHeaderImageEven[sheetIndex] = image;
                                        }
                                        else
                                        {
                                            _leftHeaderImage[sheetIndex] = image;
                                        }
                                    }
                                    else
                                    {
                                        if (isFirst)
                                        {
                                            _leftFooterImageFirst[sheetIndex] = image;
                                        }
                                        else if (isEven)
                                        {
                                            _leftFooterImageEven[sheetIndex] = image;
                                        }
                                        else
                                        {
                                            _leftFooterImage[sheetIndex] = image;
                                        }
                                    }
                                    break;
                                case HeaderFooterParser.Section.Center:
                                    if (isHeader)
                                    {
                                        if (isFirst)
                                        {
                                            _centerHeaderImageFirst[sheetIndex] = image;
                                        }
                                        else if (isEven)
                                        {
                                            _centerHeaderImageEven[sheetIndex] = image;
                                        }
                                        else
                                        {
                                            _centerHeaderImage[sheetIndex] = image;
                                        }
                                    }
                                    else
                                    {
                                        if (isFirst)
                                        {
                                            _centerFooterImageFirst[sheetIndex] = image;
                                        }
                                        else if (isEven)
                                        {
                                            _centerFooterImageEven[sheetIndex] = image;
                                        }
                                        else
                                        {
                                            _centerFooterImage[sheetIndex] = image;
                                        }
                                    }
                                    break;
                                default:
                                    if (isHeader)
                                    {
                                        if (isFirst)
                                        {
                                            _rightHeaderImageFirst[sheetIndex] = image;
                                        }
                                        else if (isEven)
                                        {
                                            _rightHeaderImageEven[sheetIndex] = image;
                                        }
                                        else
                                        {
                                            _rightHeaderImage[sheetIndex] = image;
                                        }
                                    }
                                    else
                                    {
                                        if (isFirst)
                                        {
                                            _rightFooterImageFirst[sheetIndex] = image;
                                        }
                                        else if (isEven)
                                        {
                                            _rightFooterImageEven[sheetIndex] = image;
                                        }
                                        else
                                        {
                                            _rightFooterImage[sheetIndex] = image;
                                        }
                                    }
                                    break;
                            }
                        }
                        catch { }
                    }
                }

                // Mark the section as resolved in the same variant's flag word that was read
                // above.
                if (isFirst)
                {
                    _firstImageFlags[sheetIndex] = flags | sectionBit;
                }
                else if (isEven)
                {
                    _evenImageFlags[sheetIndex] = flags | sectionBit;
                }
                else
                {
                    _imageFlags[sheetIndex] = flags | sectionBit;
                }
            }

            // Read back from the array the store step uses: first-page arrays when isFirst, even
            // arrays when isEven, otherwise the normal ones.
            switch (section)
            {
                case HeaderFooterParser.Section.Left:
                    if (isHeader)
                    {
                        if (!isFirst)
                        {
                            return isEven ? _leftHeaderImageEven[sheetIndex] : _leftHeaderImage[sheetIndex];
                        }

                        return _leftHeaderImageFirst[sheetIndex];
                    }
                    if (!isFirst)
                    {
                        return isEven ? _leftFooterImageEven[sheetIndex] : _leftFooterImage[sheetIndex];
                    }

                    return _leftFooterImageFirst[sheetIndex];
                case HeaderFooterParser.Section.Center:
                    if (isHeader)
                    {
                        if (!isFirst)
                        {
                            return isEven ? _centerHeaderImageEven[sheetIndex] : _centerHeaderImage[sheetIndex];
                        }

                        return _centerHeaderImageFirst[sheetIndex];
                    }
                    if (!isFirst)
                    {
                        return isEven ? _centerFooterImageEven[sheetIndex] : _centerFooterImage[sheetIndex];
                    }

                    return _centerFooterImageFirst[sheetIndex];
                default:
                    if (isHeader)
                    {
                        if (!isFirst)
                        {
                            return isEven ? _rightHeaderImageEven[sheetIndex] : _rightHeaderImage[sheetIndex];
                        }

                        return _rightHeaderImageFirst[sheetIndex];
                    }
                    if (!isFirst)
                    {
                        return isEven ? _rightFooterImageEven[sheetIndex] : _rightFooterImage[sheetIndex];
                    }

                    return _rightFooterImageFirst[sheetIndex];
            }
        }

        public Workbook Workbook { get; private set; }
        public Worksheet Worksheet { get; private set; }
        /// <summary>
        /// Number of sheets paginated, taken from the per-sheet segment list: 1 in single-worksheet
        /// mode, and 0 until Paginate has added an entry.
        /// </summary>
        private int SheetCount { get { return _rowSegments.Count; } }

        /// <summary>
        /// A sheet's pages form the grid of its row segments by its column segments. For example, 3
        /// row segments and 2 column segments give 6 pages. Sheets filled by PaginateNoPage give 0.
        /// </summary>
        public int GetPageCount(int sheetIndex)
        {
            return _rowSegments[sheetIndex].Count * _columnSegments[sheetIndex].Count;
        }

        /// <summary>
        /// Each side's margin is the larger of the printer's unprintable edge and the page setup
        /// margin, and the result is the rounded rectangle left between them. Example: with paper
        /// width 850, printable left 20 and printable width 800, the right edge is 30. With page
        /// margins of 70 left and 50 right, the area starts at 70 and is 850 − 70 − 50 = 730 wide.
        /// </summary>
        private Rect CalculatePrintingAreas(Worksheet worksheet, Size paperSize, Rect printableAreaRect, out double headerMargin, out double footerMargin)
        {
            IPageSetup pageSetup = worksheet.PageSetup;

            double left = Math.Max(printableAreaRect.Left, pageSetup.LeftMargin);
            double top = Math.Max(printableAreaRect.Top, pageSetup.TopMargin);
            // The right and bottom unprintable edges are how far the paper extends beyond the
            // printable rectangle's far sides.
            double right = Math.Max(paperSize.Width - printableAreaRect.Width - printableAreaRect.Left, pageSetup.RightMargin);
            double bottom = Math.Max(paperSize.Height - printableAreaRect.Height - printableAreaRect.Top, pageSetup.BottomMargin);

            // The header margin is never smaller than the printer's top unprintable edge.
            headerMargin = Math.Max(printableAreaRect.Top, pageSetup.HeaderMargin);
            footerMargin = Math.Max(printableAreaRect.Top, pageSetup.FooterMargin);

            return new Rect(
                Math.Round(left),
                Math.Round(top),
                Math.Round(paperSize.Width - left - right),
                Math.Round(paperSize.Height - top - bottom));
        }

        /// <summary>
        /// Rebuilds all pagination state and TotalsPageCount. When Worksheet is set, only that
        /// sheet is laid out, at index 0. Otherwise every sheet of Workbook gets an entry at its
        /// own index. Hidden sheets get empty entries unless IncludeHiddenSheets is on.
        /// </summary>
        public void Paginate()
        {
            PrintSettings printSettings = _printSettings;
            Worksheet worksheet = Worksheet;

            // The lists are replaced rather than cleared, so a repeated call starts from scratch.
            _rowSegments = new List<List<Chunk>>();
            _columnSegments = new List<List<Chunk>>();
            _rowHeights = new List<List<double>>();
            _columnWidths = new List<List<double>>();
            _tileColumnRefs = new List<Reference>();
            _tileRowRefs = new List<Reference>();
            _tileHeights = new List<double>();
            _tileWidths = new List<double>();
            _pagePrintableAreas = new List<Rect>();
            _pageHeaderMargins = new List<double>();
            _pageFooterMargins = new List<double>();
            _zooms = new List<int>();

            if (worksheet != null)
            {
                // Single-sheet mode has one cache slot, so GetHeaderFooterImage must be called
                // with sheetIndex 0.
                InitHeaderFooterCacheImageList(1);

                double headerMargin;
                double footerMargin;
                _pagePrintableAreas.Add(CalculatePrintingAreas(worksheet, _paperSize, _printableAreaRect, out headerMargin, out footerMargin));
                _pageHeaderMargins.Add(headerMargin);
                _pageFooterMargins.Add(footerMargin);

                IPageSetup pageSetup = worksheet.PageSetup;
                // Print area priority: the print settings' area, then the page setup's area, then
                // the sheet's preferred area. When all three are empty, nothing is paginated and
                // TotalsPageCount keeps its previous value.
                Reference printArea = printSettings.PrintArea;
                if (printArea.IsEmpty())
                {
                    printArea = pageSetup.PrintArea;
                    if (printArea.IsEmpty())
                    {
                        printArea = worksheet.GetPreferredPrintArea();
                        if (printArea.IsEmpty())
                        {
                            return;
                        }
                    }
                }

                // A negative Row is replaced by the full range 0..RowCount − 1, and a negative
                // Column by 0..ColumnCount − 1 below.
                if (printArea.Row < 0)
                {
                    printArea.Row = 0;
                    printArea.Row2 = worksheet.RowCount - 1;
                }
                if (printArea.Column < 0)
                {
                    printArea.Column = 0;
                    printArea.Column2 = worksheet.ColumnCount - 1;
                }
                // Overflow widening has to run before Paginate so the added columns are included
                // in the column segments.
                CalculateOverflowArea(worksheet, 0, ref printArea, pageSetup);
                Paginate(worksheet, 0, ref printArea, pageSetup);

                TotalsPageCount = _rowSegments[0].Count * _columnSegments[0].Count;
                return;
            }

            // Workbook mode: every sheet first gets its printable area and margins, then either
            // pages or an empty entry, so all per-sheet lists stay indexed by sheet position.
            ISheets sheets = Workbook.Sheets;
            int sheetCount = sheets.Count;

            InitHeaderFooterCacheImageList(sheetCount);

            bool includeHiddenSheets = _printSettings.IncludeHiddenSheets;
            int pageCount = 0;
            for (int i = 0; i < sheetCount; i++)
            {
                // Every entry of Sheets is cast to Worksheet.
                Worksheet excelSheet = (Worksheet)sheets[i];
                IPageSetup pageSetup = excelSheet.PageSetup;
                double headerMargin;
                double footerMargin;
                _pagePrintableAreas.Add(CalculatePrintingAreas(excelSheet, _paperSize, _printableAreaRect, out headerMargin, out footerMargin));
                _pageHeaderMargins.Add(headerMargin);
                _pageFooterMargins.Add(footerMargin);

                // Sheets skipped here still get an entry through PaginateNoPage, which contributes
                // 0 pages.
                if (includeHiddenSheets || excelSheet.Visible == SheetVisibility.Visible)
                {
                    Reference printArea = printSettings.PrintArea;
                    if (printArea.IsEmpty())
                    {
                        printArea = pageSetup.PrintArea;
                        if (printArea.IsEmpty())
                        {
                            // Unlike single-sheet mode, a preferred area with a negative row or
                            // column gives the sheet an empty entry instead of being expanded to
                            // the whole sheet.
                            printArea = excelSheet.GetPreferredPrintArea();
                            if (printArea.Row < 0 || printArea.Column < 0)
                            {
                                PaginateNoPage();
                                continue;
                            }
                        }
                    }

                    if (printArea.Row < 0)
                    {
                        printArea.Row = 0;
                        printArea.Row2 = excelSheet.RowCount - 1;
                    }
                    if (printArea.Column < 0)
                    {
                        printArea.Column = 0;
                        printArea.Column2 = excelSheet.ColumnCount - 1;
                    }
                    CalculateOverflowArea(excelSheet, i, ref printArea, pageSetup);
                    Paginate(excelSheet, i, ref printArea, pageSetup);

                    // The workbook total is the sum of each printed sheet's row segments times
                    // column segments.
                    pageCount += _rowSegments[i].Count * _columnSegments[i].Count;
                }
                else
                {
                    PaginateNoPage();
                }
            }
            TotalsPageCount = pageCount;
        }

        /// <summary>
        /// Widens printArea.Column2 so that text overflowing past the last printed column is also
        /// printed. It measures with a viewport and painting context built from the spread's first
        /// pane. It uses the same zoom and column width cap as the inner Paginate. For each visible
        /// row it checks the first and last non-empty cells in the area against their horizontal
        /// alignment. Nothing changes when the spread disallows cell overflow.
        /// </summary>
        private void CalculateOverflowArea(Worksheet worksheet, int sheetIndex, ref Reference printArea, IPageSetup pageSetup)
        {
            if (!_spread.AllowCellOverflow)
            {
                return;
            }

            LayoutManager layoutManager = _spread.ActiveSheet.LayoutManager;
            var spreadsheetPane = (SpreadsheetPane) _spread.GetPane(0,0);
            var viewport = new Viewport(_spread, spreadsheetPane, worksheet);
            PaintingContext paintingContext = new PaintingContext(viewport);

            // A zoom of 0 is read as 100, as in the inner Paginate, so both lay out at the same
            // scale.
            int zoom = pageSetup.Zoom;
            if (zoom == 0)
            {
                zoom = 100;
            }

            bool isDraft = pageSetup.Draft;
            double maxLayoutColumnWidth = _pagePrintableAreas[sheetIndex].Width;

            // Printed row headings take part of the page width, so the widest allowed column is
            // reduced by their visible size.
            if (!isDraft && pageSetup.PrintHeadings && worksheet.RowHeader.Visible)
            {
                maxLayoutColumnWidth -= ((SubWorksheet) worksheet.RowHeader).LayoutManager.GetTotalVisibleSize();
            }
            LayoutData layoutData = GetLayoutData(worksheet, sheetIndex, zoom, maxLayoutColumnWidth);
            LayoutModel rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);

            int column1 = printArea.Column;
            int column2 = printArea.Column2;

            // Only visible rows are walked. NextVisibleRow(Row − 1) gives the first visible row at
            // or after Row, and PreviousVisibleRow(Row2 + 1) gives the last one at or before Row2.
            int startRow = worksheet.LayoutManager.NextVisibleRow(printArea.Row - 1);
            int endRow = worksheet.LayoutManager.PreviousVisibleRow(printArea.Row2 + 1);

            for (int row = startRow; row <= endRow; row = worksheet.LayoutManager.NextVisibleRow(row))
            {
                // nextCol is the first non-empty column found after column1 − 1, so the search
                // includes column1; a negative value means the row has no such cell.
                var nextCol = worksheet.NextNonEmptyColumnInRow(row, column1 - 1);
                CellData cellData;
                if (nextCol >= 0)
                {
                    cellData = LayoutData.CreateCellDataFromModelIndexes(worksheet, row, nextCol, false);
                    var format = cellData.CellFormatInternal.Format;
                    int col1;
                    int col2;

                    // Center-aligned text can spill both ways, but its right edge counts only if
                    // this first cell is also the last non-empty cell up to column2; otherwise
                    // another cell stands to its right. Right-aligned text spills only left. Other
                    // alignments spill right, and only from the row's last non-empty cell; the
                    // continue then skips the last-cell check below.
                    switch (format.Alignment.HAlignment)
                    {
                        case HorizontalAlignment.Center:
                            CalculateOverflowIndices(worksheet, paintingContext, cellData, rowLayoutModel, columnLayoutModel, row, nextCol, out col1, out col2);
                            column1 = Math.Min(col1, column1);
                            var prevCol = worksheet.PreviousNonEmptyColumnInRow(row, column2 + 1, false);
                            if (prevCol != nextCol)
                            {
                                break;
                            }
                            column2 = Math.Max(col2, column2);
                            break;
                        case HorizontalAlignment.Right:
                            CalculateOverflowIndices(worksheet, paintingContext, cellData, rowLayoutModel, columnLayoutModel, row, nextCol, out col1, out col2);
                            column1 = Math.Min(col1, column1);
                            break;
                        default:
                            prevCol = worksheet.PreviousNonEmptyColumnInRow(row, column2 + 1, false);
                            if (prevCol != nextCol)
                            {
                                break;
                            }
                            CalculateOverflowIndices(worksheet, paintingContext, cellData, rowLayoutModel, columnLayoutModel, row, nextCol, out col1, out col2);
                            column2 = Math.Max(col2, column2);
                            continue;
                    }
                }
                // The last non-empty cell up to column2 can still spill right unless it is
                // right-aligned. Requiring prev > nextCol keeps the first cell from being measured
                // a second time.
                var prev = worksheet.PreviousNonEmptyColumnInRow(row, column2 + 1, false);
                if (prev > nextCol)
                {
                    cellData = LayoutData.CreateCellDataFromModelIndexes(worksheet, row, prev, false);
                    var format = cellData.CellFormatInternal.Format;
                    if (format.Alignment.HAlignment != HorizontalAlignment.Right)
                    {
                        int col1;
                        int col2;
                        CalculateOverflowIndices(worksheet, paintingContext, cellData, rowLayoutModel, columnLayoutModel, row, prev, out col1, out col2);
                        column2 = Math.Max(col2, column2);
                    }
                }
            }
            // The print area only grows; a smaller column2 leaves it unchanged.
            printArea.Column2 = Math.Max(printArea.Column2, column2);
        }

        /// <summary>
        /// Finds the columns an overflowing cell's text reaches. Both outputs stay at columnIndex
        /// when the text fits, or when the cell's type is not a WPF CellTypeBase. The preferred
        /// width comes from the cell type and the rendered style, normalized after conditional
        /// formatting, and is compared with the column's laid-out size.
        /// </summary>
        private void CalculateOverflowIndices(Worksheet worksheet, PaintingContext paintingContext, CellData cellData, LayoutModel rowLayoutModel, LayoutModel columnLayoutModel, int row, int columnIndex, out int column1, out int column2)
        {
            column1 = column2 = columnIndex;

            var workbook = worksheet.Workbook;
            var styles = workbook.Styles;

            if (styles.GetRenderStyle(worksheet, row, columnIndex, CellRenderOptions.None, out CfExecutedResult executedResult))
            {
                styles.Normalize(ref executedResult);
            }

            // Cells without their own WPF cell type are measured with the workbook's universal
            // cell type; any other non-null cell type ends the measurement with no overflow.
            GrapeCity.Wpf.SpreadSheet.CellType.CellTypeBase cellType = ((WpfWorkbook) Workbook).UniversalCellType;
            if (executedResult.Format.NumberFormat.CellType is GrapeCity.Wpf.SpreadSheet.CellType.CellTypeBase cellTypeBase)
            {
                cellType = cellTypeBase;
            }
            else if (executedResult.Format.NumberFormat.CellType != null)
            {
                return;
            }

            double rowSize = rowLayoutModel.GetSize(row);
            double width = cellType.GetPreferredWidth(paintingContext, worksheet.GetValue(row, columnIndex),
                ref executedResult, rowSize);
            double layoutColumnSize = columnLayoutModel.GetSize(columnIndex);

            // Center and Distributed split the excess evenly. Width 150 in a column of size 50
            // gives size (150 − 50) / 2 + 50 = 100, searched both backward and forward from the
            // cell. Right searches only backward with the full width, and every other alignment
            // only forward with the full width.
            if (width > layoutColumnSize)
            {
                var format = cellData.CellFormatInternal.Format;
                PlainTextCell cell = new PlainTextCell(paintingContext, row, columnIndex, cellData.Value,
                    ref cellData.CellFormatInternal);
                switch (format.Alignment.HAlignment)
                {
                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.Distributed:
                        var size = (width - layoutColumnSize) / 2 + layoutColumnSize;
                        column1 = columnLayoutModel.FindIndexBackward(columnIndex, size);
                        column2 = columnLayoutModel.FindIndex(columnIndex, size);
                        break;
                    default:
                        size = width;
                        column2 = columnLayoutModel.FindIndex(columnIndex, size);
                        break;
                    case HorizontalAlignment.Right:
                        size = width;
                        column1 = columnLayoutModel.FindIndexBackward(columnIndex, size);
                        break;
                }
            }
        }

        /// <summary>
        /// Allocates every picture cache and flag array with one slot per sheet; the new arrays
        /// drop all pictures and flags cached earlier.
        /// </summary>
        private void InitHeaderFooterCacheImageList(int count)
        {
            _leftFooterImage = new BitmapImage[count];
            _leftFooterImageEven = new BitmapImage[count];
            _leftFooterImageFirst = new BitmapImage[count];

            _leftHeaderImage = new BitmapImage[count];
            _leftHeaderImageEven = new BitmapImage[count];
            _leftHeaderImageFirst = new BitmapImage[count];

            _centerFooterImage = new BitmapImage[count];
            _centerFooterImageEven = new BitmapImage[count];
            _centerFooterImageFirst = new BitmapImage[count];

            _centerHeaderImage = new BitmapImage[count];
            _centerHeaderImageEven = new BitmapImage[count];
            _centerHeaderImageFirst = new BitmapImage[count];

            _rightFooterImage = new BitmapImage[count];
            _rightFooterImageEven = new BitmapImage[count];
            _rightFooterImageFirst = new BitmapImage[count];

            _rightHeaderImage = new BitmapImage[count];
            _rightHeaderImageEven = new BitmapImage[count];
            _rightHeaderImageFirst = new BitmapImage[count];

            _imageFlags = new int[count];
            _evenImageFlags = new int[count];
            _firstImageFlags = new int[count];
        }

        /// <summary>
        /// Each call builds a fresh LayoutData, so a zoom change needs a new call and new row and
        /// column models taken from it.
        /// </summary>
        private LayoutData GetLayoutData(Worksheet worksheet, int sheetIndex, int zoom, double maxLayoutColumnWidth)
        {
            return new LayoutData(worksheet, zoom, maxLayoutColumnWidth);
        }

        /// <summary>
        /// Lays out one sheet's print area into page segments and appends one entry to each
        /// per-sheet list. When the area has no visible rows or columns, PaginateNoPage adds an
        /// empty entry instead. Under fit-to-pages the zoom starts from a computed estimate and
        /// drops by one until both segment counts fit the requested page counts or the zoom reaches
        /// 10.
        /// </summary>
        private void Paginate(Worksheet worksheet, int sheetIndex, ref Reference printArea, IPageSetup pageSetup)
        {
            int zoom = pageSetup.Zoom;
            if (zoom == 0)
            {
                zoom = 100;
            }

            bool isDraft = pageSetup.Draft;
            // Same column width cap as in CalculateOverflowArea: the printable width, less the row
            // headings when they are printed and the page is not draft.
            double maxLayoutColumnWidth = _pagePrintableAreas[sheetIndex].Width;

            if (!isDraft && pageSetup.PrintHeadings && worksheet.RowHeader.Visible)
            {
                maxLayoutColumnWidth -= ((SubWorksheet) worksheet.RowHeader).LayoutManager.GetTotalVisibleSize();
            }

            LayoutData layoutData = GetLayoutData(worksheet, sheetIndex, zoom, maxLayoutColumnWidth);
            LayoutModel rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);

            int rangeRow = printArea.Row;
            int rangeRow2 = printArea.Row2;
            // GetViewIndexes converts the model range to view indexes in place and returns false
            // when none of it is visible.
            if(rowLayoutModel.GetViewIndexes(ref rangeRow, ref rangeRow2))
            {
                int rangeColumn = printArea.Column;
                int rangeColumn2 = printArea.Column2;
                if(columnLayoutModel.GetViewIndexes(ref rangeColumn, ref rangeColumn2))
                {
                    bool isSheet = true;
                    int wide;
                    int tall;
                    int newZoom;
                    if (pageSetup.FitToPages)
                    {
                        // wide receives FitToPagesTall and limits the number of row segments; tall
                        // receives FitToPagesWide and limits column segments. A value of 0 leaves
                        // that direction unlimited, with a ratio of 1.
                        wide = pageSetup.FitToPagesTall;
                        tall = pageSetup.FitToPagesWide;
                        double heightZoom;
                        if (wide > 0)
                        {
                            // Zoom estimate: printable size divided by content size per page.
                            // Example: rows totalling 2000 on 2 pages with a printable height of
                            // 800 give 800 / 1000 = 0.8. That is zoom 80 if the width ratio is not
                            // smaller, and the result is clamped to 10..100.
                            double total = rowLayoutModel.GetSize(rangeRow, rangeRow2);
                            heightZoom = (_printableAreaRect.Height / (total / wide));
                        }
                        else
                        {
                            heightZoom = 1;
                        }

                        double widthZoom;
                        if (tall > 0)
                        {
                            double total = columnLayoutModel.GetSize(rangeColumn, rangeColumn2);
                            widthZoom = (_printableAreaRect.Width / (total / tall));
                        }
                        else
                        {
                            widthZoom = 1;
                        }

                        newZoom = Math.Min(100, Math.Max(10, (int)(Math.Min(heightZoom, widthZoom) * 100)));

                        // Fit-to-pages ignores the sheet's manual page breaks (isSheet false). The
                        // layout is rebuilt only when the estimate differs from the setup zoom.
                        isSheet = false;
                        if (newZoom != zoom)
                        {
                            layoutData = GetLayoutData(worksheet, sheetIndex, newZoom, maxLayoutColumnWidth);
                            rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                            columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                        }
                    }
                    else
                    {
                        wide = 0;
                        tall = 0;

                        newZoom = zoom;
                    }

                    // calculate ranges converted from printed pages
                    LayoutManager layoutManager = worksheet.LayoutManager;
                    // Title rows are converted to view indexes. If none are visible they are
                    // dropped, so titleRow1 < 0 means no rows repeat.
                    Reference printTitleRows = pageSetup.PrintTitleRows;
                    int titleRow1 = printTitleRows.Row;
                    int titleRow2 = printTitleRows.Row2;
                    if (titleRow1 >= 0)
                    {
                        if (rowLayoutModel.GetViewIndexes(ref titleRow1, ref titleRow2))
                        {
                            printTitleRows = new Reference(titleRow1, -1, titleRow2, -1);
                        }
                        else
                        {
                            titleRow1 = -1;
                            printTitleRows = Reference.Empty;
                        }
                    }

                    // Title columns get the same treatment; titleColumn1 < 0 afterwards means no
                    // repeated columns.
                    Reference printTitleColumns = pageSetup.PrintTitleColumns;
                    int titleColumn1 = printTitleColumns.Column;
                    int titleColumn2 = printTitleColumns.Column2;
                    if (titleColumn1 >= 0)
                    {
                        if (columnLayoutModel.GetViewIndexes(ref titleColumn1, ref titleColumn2))
                        {
                            printTitleColumns = new Reference(-1, titleColumn1, -1, titleColumn2);
                        }
                        else
                        {
                            titleColumn1 = -1;
                            printTitleColumns = Reference.Empty;
                        }
                    }

                    // Each pass segments rows, then columns, at the current zoom. Under
                    // fit-to-pages, too many segments in either direction lowers the zoom by one
                    // and restarts the pass with rebuilt models. The title sizes are then
                    // re-measured at the new zoom.
                    while (true)
                    {
                        double verticalTitleHeight = titleRow1 < 0 ? 0 : rowLayoutModel.GetSize(titleRow1, titleRow2);
                        double horizontalTitleWidth = titleColumn1 < 0 ? 0 : columnLayoutModel.GetSize(titleColumn1, titleColumn2);

                        Rect printableAreaRect = _pagePrintableAreas[sheetIndex];
                        double maxSegmentSize = printableAreaRect.Height;
                        if (pageSetup.PrintHeadings)
                        {
                            // Printed column headings take a band at the top of each page, so they
                            // reduce the height left for rows.
                            maxSegmentSize -= layoutData.GetRowLayoutModel(ViewportType.ColumnHeader).TotalSize;
                        }

                        // Manual row breaks apply only when isSheet is true; otherwise an empty
                        // PageBreaks adds no forced breaks.
                        PageBreaks pageBreaks = (isSheet) ? layoutManager.RowBreaks : new PageBreaks();
                        List<Chunk> rowSegments = CalculateSegments(rangeRow, rangeRow2, rowLayoutModel, pageBreaks,
                            maxSegmentSize, printTitleRows.Row, printTitleRows.Row2, verticalTitleHeight);

                        if (newZoom > 10 && wide > 0 && rowSegments.Count > wide)
                        {
                            if (newZoom <= 1)
                            {
                                break;
                            }
                            --newZoom;
                            layoutData = GetLayoutData(worksheet, sheetIndex, newZoom, maxLayoutColumnWidth);
                            rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                            columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                            continue;
                        }

                        // Columns are fitted to the printable width, less the row headings when
                        // they are printed and the page is not draft.
                        maxSegmentSize = printableAreaRect.Width;
                        if (!isDraft && pageSetup.PrintHeadings)
                        {
                            maxSegmentSize -= layoutData.GetColumnLayoutModel(ViewportType.RowHeader).TotalSize;
                        }

                        if (isSheet)
                        {
                            pageBreaks = layoutManager.ColumnBreaks;
                        }
                        List<Chunk> columnSegments = CalculateSegments(rangeColumn, rangeColumn2, columnLayoutModel, pageBreaks,
                            maxSegmentSize, printTitleColumns.Column, printTitleColumns.Column2, horizontalTitleWidth);

                        if (newZoom > 10 && tall > 0 && columnSegments.Count > tall)
                        {
                            if (newZoom > 1)
                            {
                                --newZoom;
                                layoutData = GetLayoutData(worksheet, sheetIndex, newZoom, maxLayoutColumnWidth);
                                rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                                columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                                continue;
                            }
                            break;
                        }

                        // Results are stored only once both directions fit, with sizes measured by
                        // the final models so they match the zoom recorded alongside.
                        _rowSegments.Add(rowSegments);
                        _rowHeights.Add(CalculateSegmentSizes(rowSegments, rowLayoutModel));
                        _columnSegments.Add(columnSegments);
                        _columnWidths.Add(CalculateSegmentSizes(columnSegments, columnLayoutModel));
                        _tileRowRefs.Add(printTitleRows);
                        _tileColumnRefs.Add(printTitleColumns);
                        _tileHeights.Add(verticalTitleHeight);
                        _tileWidths.Add(horizontalTitleWidth);
                        _zooms.Add(newZoom);
                        return;
                    }
                }
            }
            PaginateNoPage();
        }

        /// <summary>
        /// Appends an entry for a sheet with no pages: empty segment and size lists, no titles and
        /// zoom 100. GetPageCount then gives 0, and later sheet indexes stay aligned. The empty
        /// lists are created once and shared by all such sheets.
        /// </summary>
        internal void PaginateNoPage()
        {
            if (_noPageSegments == null)
            {
                _noPageSegments = new List<Chunk>();
            }
            _rowSegments.Add(_noPageSegments);
            _columnSegments.Add(_noPageSegments);

            if (_noPageSize == null)
            {
                _noPageSize = new List<double>();
            }
            _rowHeights.Add(_noPageSize);
            _columnWidths.Add(_noPageSize);

            _tileRowRefs.Add(Reference.Empty);
            _tileColumnRefs.Add(Reference.Empty);
            _tileHeights.Add(0);
            _tileWidths.Add(0);
            _zooms.Add(100);
        }

        /// <summary>
        /// Measures each chunk in the given layout model. A chunk whose Index exceeds Index2, as
        /// CalculateSegments adds for a repeated break, counts as 0.
        /// </summary>
        private List<double> CalculateSegmentSizes(List<Chunk> segments, LayoutModel layoutModel)
        {
            int count = segments.Count;
            List<double> segmentLengths = new List<double>(count);
            for (int i = 0; i < count; i++)
            {
                Chunk chunk = segments[i];
                if (chunk.Index <= chunk.Index2)
                {
                    segmentLengths.Add(layoutModel.GetSize(chunk.Index, chunk.Index2));
                }
                else
                {
                    segmentLengths.Add(0);
                }
            }
            return segmentLengths;
        }

        /// <summary>
        /// Maps a page number across all paginated sheets to its sheet, cell range, content size,
        /// printable area, margins and zoom. A number past the last page returns Reference.Empty,
        /// sheetIndex −1 and zeroed outputs.
        /// </summary>
        public Reference GetPageArea(int pageNumber, out Worksheet worksheet, out int sheetIndex, out double width, out double height, out Rect pagePrintableArea, out double headerMargin, out double footerMargin, out int zoom)
        {
            int sheetCount = SheetCount;
            if (sheetCount == 1)
            {
                sheetIndex = 0;
                // With a single paginated sheet, the page number is used directly, and the
                // worksheet falls back to the active sheet when none was given.
                worksheet = Worksheet ?? Workbook.ActiveSheet;
            }
            else
            {
                worksheet = null;
                sheetIndex = -1;
                // Subtract each sheet's page count until the number falls inside one. Example:
                // with counts 3, 0 and 4, page 5 becomes 2 after sheet 0, stays 2 after the empty
                // sheet 1, and lands on page 2 of sheet 2.
                for (int i = 0; i < sheetCount; i++)
                {
                    int count = GetPageCount(i);
                    if (pageNumber < count)
                    {
                        sheetIndex = i;
                        worksheet = (Worksheet)Workbook.Sheets[i];
                        break;
                    }

                    pageNumber -= count;
                }
                if (worksheet == null)
                {
                    headerMargin = footerMargin = width = height = 0;
                    pagePrintableArea = new Rect();
                    zoom = 0;
                    sheetIndex = -1;
                    return Reference.Empty;
                }
            }

            IPageSetup pageSetup = worksheet.PageSetup;
            int row;
            int column;
            // OverThenDown: the quotient by the column segment count picks the row segment, and
            // the remainder picks the column segment. For 2 row and 3 column segments, page 4
            // gives row segment 1 and column segment 1. Otherwise the quotient by the row segment
            // count picks the column segment: page 4 gives column segment 2 and row segment 0.
            if (pageSetup.Order == Order.OverThenDown)
            {
                column = Math.DivRem(pageNumber, _columnSegments[sheetIndex].Count, out row);
            }
            else
            {
                row = Math.DivRem(pageNumber, _rowSegments[sheetIndex].Count, out column);
            }

            // Here column indexes _rowSegments and row indexes _columnSegments, matching how the
            // two were computed above.
            Chunk rowValues = _rowSegments[sheetIndex][column];
            Chunk columnValues = _columnSegments[sheetIndex][row];

            height = _rowHeights[sheetIndex][column];
            Reference tileRef = _tileRowRefs[sheetIndex];
            // A page that starts after the repeated title rows also prints those rows, so their
            // height is added; pages that already contain them keep the plain height.
            if (tileRef.Row >= 0)
            {
                if (rowValues.Index > tileRef.Row2)
                {
                    height += _tileHeights[sheetIndex];
                }
            }

            width = _columnWidths[sheetIndex][row];
            tileRef = _tileColumnRefs[sheetIndex];
            // Likewise, repeated title columns add their width to pages that start to the right of
            // them.
            if (tileRef.Column >= 0)
            {
                if (columnValues.Index > tileRef.Column2)
                {
                    width += _tileWidths[sheetIndex];
                }
            }

            pagePrintableArea = _pagePrintableAreas[sheetIndex];
            headerMargin = _pageHeaderMargins[sheetIndex];
            footerMargin = _pageFooterMargins[sheetIndex];
            zoom = _zooms[sheetIndex];
            // The returned range spans the chosen row chunk by the chosen column chunk, in view
            // indexes.
            return new Reference(rowValues.Index, columnValues.Index, rowValues.Index2, columnValues.Index2);
        }

        /// <summary>
        /// Splits view indexes index..index2 into consecutive chunks that each fit maxSize. A new
        /// chunk starts at each page break, and any single item of maxSize or more gets a chunk of
        /// its own. When a title range is given, chunks starting after it get tileSize less room,
        /// because the titles are printed above them.
        /// </summary>
        private List<Chunk> CalculateSegments(int index, int index2, LayoutModel layoutModel, PageBreaks breaks, double maxSize, int tileIndex, int tileIndex2, double tileSize)
        {
            List<Chunk> segments = new List<Chunk>();

            int modelwleft;
            // modelwleft holds the model index of the next page break; an item at or past it
            // starts a new chunk.
            int pagebreak = breaks.NextBreakFromId(index, out modelwleft);

            double segLen = 0;
            double max = maxSize;
            bool isTile = tileIndex >= 0;
            // The first chunk already loses the title size if the range begins after the title
            // range.
            if (isTile)
            {
                if (index > tileIndex2)
                {
                    maxSize -= tileSize;
                }
            }

            for (int i = index; i <= index2; i++)
            {
                int modelwleft2 = layoutModel.GetModelIndex(i);
                // At a break, close the open chunk before item i, and reset the running length
                // only when that chunk was non-empty.
                if (modelwleft2 >= modelwleft)
                {
                    if (index < i)
                    {
                        segments.Add(new Chunk(index, i - 1));
                        segLen = 0;
                    }
                    // A chunk that would start inside the title range starts at the title range's
                    // first index instead.
                    if (i <= tileIndex2 && i >= tileIndex)
                    {
                        index = tileIndex;
                    }
                    else
                    {
                        index = i;
                    }
                    if (isTile)
                    {
                        if (index > tileIndex2)
                        {
                            maxSize = max - tileSize;
                        }
                    }

                    pagebreak = breaks.NextBreak(pagebreak, out modelwleft);
                    // When the following break falls on the same model index, an empty chunk
                    // (Index2 = Index − 1) is added and the break after it is fetched.
                    if (modelwleft2 == modelwleft)
                    {
                        segments.Add(new Chunk(index, index - 1));
                        pagebreak = breaks.NextBreak(pagebreak, out modelwleft);
                    }
                }

                double s = layoutModel.GetSize(i);
                // An item at least as large as the room closes the open chunk and takes a page
                // alone; the next chunk starts after it with a zero length.
                if (s >= maxSize)
                {
                    if (index < i)
                    {
                        segments.Add(new Chunk(index, i - 1));
                    }
                    segments.Add(new Chunk(i, i));
                    index = i + 1;

                    if (isTile)
                    {
                        if (index > tileIndex2)
                        {
                            maxSize = max - tileSize;
                        }
                    }

                    segLen = 0;
                    continue;
                }

                // Accumulate lengths. Example: room 100 and items of 40 each give 40 and then 80.
                // The third item would make 120, so the chunk closes before it and the new chunk
                // starts at length 40. A sum exactly equal to the room closes the chunk including
                // the item.
                double t = segLen + s;
                if (t > maxSize)
                {
                    segments.Add(new Chunk(index, i - 1));
                    index = i;
                    if (isTile)
                    {
                        if (index > tileIndex2)
                        {
                            maxSize = max - tileSize;
                        }
                    }
                    segLen = s;
                }
                else if (t == maxSize)
                {
                    segments.Add(new Chunk(index, i));
                    index = i + 1;
                    if (isTile)
                    {
                        if (index > tileIndex2)
                        {
                            maxSize = max - tileSize;
                        }
                    }
                    segLen = 0;
                }
                else
                {
                    segLen = t;
                }
            }
            // Whatever remains after the last item forms the final chunk; nothing is added when
            // the last chunk ended exactly at index2.
            if (index <= index2)
            {
                segments.Add(new Chunk(index, index2));
            }
            return segments;
        }

        /// <summary>
        /// Pages across all paginated sheets, set by Paginate.
        /// </summary>
        public int TotalsPageCount { get; private set; }
    }
}
