/*
 * Lays out one printed worksheet page as a WPF panel that holds a non-interactive copy of the
 * workbook showing this page's cell range, plus up to six header and footer text blocks. The
 * paginator constructor asks the WorksheetPaginator for the page's area, printable rectangle,
 * margins, viewport size and zoom. Nothing visual exists until the first MeasureOverride calls
 * CreateControls, which re-imports the paginator's serialized workbook into a new BelnoRex,
 * chooses the page setup for this page number, applies print options, and scrolls panes to the
 * page's first row and column. Measure and Arrange then place headers and footers between the
 * margins and the spread inside the printable area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Reference = GrapeCity.Spreadsheet.Reference;
using GrapeCity.Wpf.SpreadSheet.Views;
using System.IO;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Interaction.Hyperlinks;
using GrapeCity.Wpf.SpreadSheet.Actions;
using GrapeCity.Wpf.SpreadSheet.Interaction;
using ViewportType = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;


namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    internal sealed class PrintPage : Panel
    {
        /// <summary>
        /// Source of the page's area, layout values, total page count and the serialized workbook
        /// stream that CreateControls re-imports.
        /// </summary>
        internal WorksheetPaginator _worksheetPaginator;

        private Worksheet _printWorksheet;

        internal int _printSheetIndex;

        /// <summary>
        /// BelnoRex whose font, rendering and resource settings are copied onto the new BelnoRex
        /// built for this page.
        /// </summary>
        private BelnoRex _printingSpread;

        /// <summary>
        /// Created in CreateControls and assumed non-null by MeasureOverride and ArrangeOverride.
        /// </summary>
        private BelnoRexContainer _spread;

        private TextBlock _leftHeader;

        private TextBlock _centerHeader;

        private TextBlock _rightHeader;

        private TextBlock _leftFooter;

        private TextBlock _centerFooter;

        private TextBlock _rightFooter;

        /// <summary>
        /// Viewport size reported by the paginator; CreateControls widens and heightens it by the
        /// heading sizes when headings are displayed.
        /// </summary>
        private double _viewportWidth;

        private double _viewportHeight;

        /// <summary>
        /// Zoom reported by the paginator; it is applied to the sheet view and, when
        /// ScaleWithDocHeaderFooter is set, to the header and footer blocks.
        /// </summary>
        private int _zoom;

        public Worksheet Worksheet => _printWorksheet;

        public int PageNumber { get; set; }

        #region PMS15102

        private Reference PrintArea { get; set; }

        #endregion

        /// <summary>
        /// Falls back to 1 when the page was built without a paginator.
        /// </summary>
        public int TotalsPageCount
        {
            get
            {
                if (_worksheetPaginator != null)
                    return _worksheetPaginator.TotalsPageCount;
                return 1;
            }
        }

        public Size PageSize { get; set; }

        public Rect PagePrintableArea { get; private set; }

        public double HeaderMargin { get; private set; }

        public double FooterMargin { get; private set; }

        /// <summary>
        /// Caches everything the paginator computes for this page so that layout and CreateControls
        /// never have to query it again.
        /// </summary>
        public PrintPage(BelnoRex printingSpread, int pageNumber,WorksheetPaginator worksheetPaginator)
        {
            _printingSpread = printingSpread;
            PageNumber = pageNumber;
            _worksheetPaginator = worksheetPaginator;

            Rect rect;
            double header, footer;
            int zoom;
            Reference printArea = worksheetPaginator.GetPageArea(pageNumber, out _printWorksheet, out _printSheetIndex, out _viewportWidth, out _viewportHeight,
                out rect, out header, out footer, out zoom);
            PrintArea = printArea;
            PagePrintableArea = rect;
            HeaderMargin = header;
            FooterMargin = footer;
            _zoom = zoom;
        }

        /// <summary>
        /// Records only the page number and setup; the paginator-derived fields are left at their
        /// defaults.
        /// </summary>
        public PrintPage(int pageNumber,PageSetup pageSetup)
        {
            PageNumber = pageNumber;
            PageSetup = pageSetup;
        }

        /// <summary>
        /// Builds the children lazily on the first measure. Headers and footers are measured
        /// against a box that starts at HeaderMargin and ends FooterMargin above the bottom. For
        /// example, PagePrintableArea.Y = 72 and HeaderMargin = 30 gives header = 42, so y becomes
        /// 30. The result is always PageSize, whatever size is offered.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            UIElementCollection children = base.Children;
            if (children.Count == 0)
            {
                CreateControls();
            }
            Rect pagePrintableArea = PagePrintableArea;
            double y = pagePrintableArea.Y;
            double width = pagePrintableArea.Width;
            double header = y - HeaderMargin;
            y -= header;
            IPageSetup pageSetup = _printWorksheet.PageSetup;
            // When header and footer are not aligned to the page margins, they span the page width
            // minus a fixed 0.75 inch on each side, converted to pixels.
            if (!pageSetup.AlignMarginsHeaderFooter)
            {
                double pixels = UnitConverter.InchesToPixels(0.75);
                width = PageSize.Width - 2.0 * pixels;
            }
            Size size = new Size(width, availableSize.Height - y - FooterMargin);
            _leftHeader?.Measure(size);
            _centerHeader?.Measure(size);
            _rightHeader?.Measure(size);
            _leftFooter?.Measure(size);
            _centerFooter?.Measure(size);
            _rightFooter?.Measure(size);
            // The spread gets the full available size; its Width and Height set in CreateControls
            // decide its desired size.
            _spread.Measure(availableSize);
            return PageSize;
        }

        /// <summary>
        /// Relies on MeasureOverride having created _spread. The spread is centered within the
        /// printable area on each axis the setup asks for. For example, X = 50, Width = 600 and a
        /// desired width of 400 place it at 50 + (600 - 400) / 2 = 150. Headers and footers all
        /// share one rectangle, and each block's own alignment picks its corner.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection children = base.Children;
            Size pageSize = PageSize;
            IPageSetup pageSetup = _printWorksheet.PageSetup;
            Rect pagePrintableArea = PagePrintableArea;
            double x = pagePrintableArea.X;
            double y = pagePrintableArea.Y;
            double width = pagePrintableArea.Width;
            double height = pagePrintableArea.Height;
            Size desiredSize = _spread.DesiredSize;
            Rect rect = new Rect(pageSetup.CenterHorizontally ? (x + (width - desiredSize.Width) / 2.0) : x, pageSetup.CenterVertically ? (y + (height - desiredSize.Height) / 2.0) : y, desiredSize.Width, desiredSize.Height);
            // Same reduction as in MeasureOverride: y ends up equal to HeaderMargin.
            double header = y - HeaderMargin;
            y -= header;
            if (!pageSetup.AlignMarginsHeaderFooter)
            {
                x = UnitConverter.InchesToPixels(0.75);
                width = pageSize.Width - 2.0 * x;
            }
            Rect headerFooterRect = new Rect(x, y, width, finalSize.Height - y - FooterMargin);
            _leftHeader?.Arrange(headerFooterRect);
            _centerHeader?.Arrange(headerFooterRect);
            _rightHeader?.Arrange(headerFooterRect);
            _leftFooter?.Arrange(headerFooterRect);
            _centerFooter?.Arrange(headerFooterRect);
            _rightFooter?.Arrange(headerFooterRect);
            _spread.Arrange(rect);
            return pageSize;
        }

        public PageSetup PageSetup { get; private set; }

        /// <summary>
        /// Rebuilds the page from scratch: imports a fresh workbook copy, configures the view for
        /// printing, sets panes to the page's start, sizes the spread, then adds the header, footer
        /// and spread children. The PageSetup property is assigned here, before RenderHeaderFooter
        /// reads it.
        /// </summary>
        private void CreateControls()
        {
            Worksheet printWorksheet = _printWorksheet;
            Workbook workbook = printWorksheet.Workbook;

            BelnoRex printSpread = new BelnoRex();
            CopyPrintSettings(_printingSpread, printSpread);
            #region PMS13321
            printSpread.Focusable = false;
            printSpread.IsHitTestVisible = false;
            printSpread.SpreadSkin = new PrintSpreadSkin();
            printSpread.Background = null;
            printSpread.ViewMode = ViewMode.Print;
            #endregion

            Workbook printWorkbook;
            Worksheet printSheet;

            WorksheetPaginator paginator = _worksheetPaginator;
            MemoryStream ms = paginator.Data;
            // Rewinds the shared stream so each page's import reads the whole workbook from the
            // beginning, even after an earlier page has consumed it.
            ms.Seek(0, SeekOrigin.Begin);
            var importContext = new UI.WpfImportContext(printSpread);
            importContext.Options = ImportOptions.DoNotCompress;
            printSpread.OpenExcel(ms, importContext);
            printSpread.SelectionStyle = SelectionStyle.None;
            printWorkbook = printSpread.WorkbookInternal;

            printWorkbook.Name = paginator.Workbook.Name;
            printWorkbook.Path = paginator.Workbook.Path;
            // Makes the target sheet visible in the copy so that it can become the active sheet
            // and render.
            printWorkbook.Sheets[printWorksheet.Index].Visible = SheetVisibility.Visible;
            printWorkbook.ActiveSheetIndex = printWorksheet.Index;
            printSheet = printWorkbook.ActiveSheet;
            printWorkbook.ShowSheetTabs = false;
            printWorkbook.ShowHorizontalScroll = false;
            printWorkbook.ShowVerticalScroll = false;

            PageSetup pageSetup = ((Worksheet)printSpread.WorkbookInternal.Sheets[printWorksheet.Index]).PageSetup;
            // PageNumber 0 is the first page. An odd PageNumber such as 1 is the second printed
            // page, so it takes the even-page setup when odd and even headers differ.
            if (PageNumber == 0 && pageSetup.DifferentFirstPageHeaderFooter)
            {
                pageSetup = pageSetup.FirstPage;
            }
            else
            {
                pageSetup = ((PageNumber & 1) != 0 && pageSetup.OddAndEvenPagesHeaderFooter) ? pageSetup.EvenPage : pageSetup;
            }
            PageSetup = pageSetup;

            IWorksheetView view = printSheet.View;
            view.ZoomScale = _zoom;
            view.FreezePanes = false;
            view.Split = false;
            view.DisplayOutline = false;

            view.DisplayHeadings = pageSetup.PrintHeadings;
            bool isDraft = pageSetup.Draft;
            #region PMS14326
            // Draft mode suppresses gridlines even when PrintGridlines is set.
            bool hasGridlines = !isDraft && pageSetup.PrintGridlines;
            #endregion
            if (view.DisplayGridlines = (!isDraft && hasGridlines))
            {
                // Sets the gridline color index to 0 when the default color or black-and-white
                // output is requested, then marks the color as non-default so that index is used.
                if (view.DefaultGridlineColor || pageSetup.BlackAndWhite)
                {
                    view.GridlineColorIndex = 0;
                }
                view.DefaultGridlineColor = false;
            }

            // Draft output hides the column header's gridlines and the row header.
            if (isDraft)
            {
                ((Worksheet)printSheet.ColumnHeader).View.DisplayGridlines = false;
                printSheet.RowHeader.Visible = false;
            }

            if (isDraft || pageSetup.BlackAndWhite)
            {
                // must be applied before UI data was created
                printSpread.SharedObjects = new BlackAndWhiteSharedObjects(printSpread, 
                    pageSetup.BlackAndWhite);
            }

            // Bound columns only get their captions into the copied header when headings are
            // printed.
            if (pageSetup.PrintHeadings && printWorksheet.IsBindingData())
            {
                CopyBindingData(printWorksheet, printSheet);
            }

            // column width limit
            LayoutData layout = printSpread.LayoutData;
            // Caps any column width at the printable width left after the row header, floored at
            // 0. For example, 600 - 40 gives 560; a row header wider than the page gives 0.
            layout.MaxLayoutColumnWidth = printSpread._maxLayoutColumnWidth = Math.Max(0, PagePrintableArea.Width - layout.GetColumnLayoutModel(ViewportType.RowHeader).TotalSize);

            Reference printArea = PrintArea;
            int row = printArea.Row;
            int column = printArea.Column;
            // Print area coordinates are mapped through the cell layout models' GetModelIndex
            // before they are used as pane starts.
            row = layout.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(row);
            column = layout.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(column);

            // Limits the visible cells to the print area's last row and column.
            var uiData = WorksheetUIData.Get(printSpread, printSheet, true);
            uiData.MaxViewColumn = printArea.Column2;
            uiData.MaxViewRow = printArea.Row2;

            // auto pane modifications
            LayoutManager layoutManager = printSheet.LayoutManager;
            Reference printTitleRows = pageSetup.PrintTitleRows;
            // Title rows are frozen only when this page starts below them. For example, with title
            // rows 0–1 and a page starting at row 40: SplitRow = 2, pane 0 shows row 0 and pane 1
            // starts at row 40. When the page starts within or above the titles, pane 0 simply
            // starts at the page row.
            if (printTitleRows.Row >= 0 && row > printTitleRows.Row2)
            {
                view.FreezePanes = true;
                view.SplitRow = printTitleRows.Row2 + 1;
                layoutManager.SetPaneRow(0, printTitleRows.Row);
                layoutManager.SetPaneRow(1, row);
                layoutManager.SetPaneOffsetY(1, 0);
            }
            else
            {
                layoutManager.SetPaneRow(0, row);
            }
            // Clears any partial-row scroll so the first row is drawn from its top edge.
            layoutManager.SetPaneOffsetY(0, 0);

            Reference printTitleColumns = pageSetup.PrintTitleColumns;
            // Same rule as title rows, applied to columns and the horizontal pane.
            if (printTitleColumns.Column >= 0 && column > printTitleColumns.Column2)
            {
                view.FreezePanes = true;
                view.SplitColumn = printTitleColumns.Column2 + 1;
                layoutManager.SetPaneColumn(0, printTitleColumns.Column);
                layoutManager.SetPaneColumn(1, column);
                layoutManager.SetPaneOffsetX(1, 0);
            }
            else
            {
                layoutManager.SetPaneColumn(0, column);
            }
            layoutManager.SetPaneOffsetX(0, 0);

            printSpread.ClipToBounds = false;
            printSpread.HorizontalAlignment = HorizontalAlignment.Left;
            printSpread.VerticalAlignment = VerticalAlignment.Top;
            double viewportWidth = _viewportWidth;
            double viewportHeight = _viewportHeight;
            // Heading strips are added on top of the cell viewport so they do not eat into the
            // page's cells.
            if (printSheet.View.DisplayHeadings)
            {
                if (printSheet.ColumnHeader.Visible)
                {
                    viewportHeight += layout.GetRowLayoutModel(ViewportType.ColumnHeader).TotalSize;
                }
                if (printSheet.RowHeader.Visible)
                {
                    viewportWidth += layout.GetColumnLayoutModel(ViewportType.RowHeader).TotalSize;
                }
            }
            printSpread.Width = viewportWidth;
            printSpread.Height = viewportHeight;

            UIElementCollection children = base.Children;

            // Each null block is skipped, so the panel only has children for sections that have
            // content.
            RenderHeaderFooter(printSheet, true, out _leftHeader, out _centerHeader, out _rightHeader);
            if (_leftHeader != null)
            {
                children.Add(_leftHeader);
            }

            if (_centerHeader != null)
            {
                children.Add(_centerHeader);
            }

            if (_rightHeader != null)
            {
                children.Add(_rightHeader);
            }

            RenderHeaderFooter(printSheet, false, out _leftFooter, out _centerFooter, out _rightFooter);
            if (_leftFooter != null)
            {
                children.Add(_leftFooter);
            }

            if (_centerFooter != null)
            {
                children.Add(_centerFooter);
            }

            if (_rightFooter != null)
            {
                children.Add(_rightFooter);
            }

            // The second argument is 1 only outside draft mode when gridlines or headings are
            // printed, and 0 otherwise.
            children.Add(_spread = new BelnoRexContainer(printSpread, !isDraft && (hasGridlines || pageSetup.PrintHeadings) ? 1 : 0));
            if (hasGridlines || pageSetup.PrintHeadings)
            {
                printSpread.ClipToBounds = true;
            }
        }

        /// <summary>
        /// Copies text styling, layout rounding, pixel snapping and resources from the source
        /// BelnoRex, and shares its function resolver, so the printed copy renders and evaluates
        /// like the source.
        /// </summary>
        private void CopyPrintSettings(BelnoRex printingSpread, BelnoRex spread)
        {
            spread.Foreground = printingSpread.Foreground;
            spread.FontFamily = printingSpread.FontFamily;
            spread.FontSize = printingSpread.FontSize;
            spread.FontStretch = printingSpread.FontStretch;
            spread.FontStyle = printingSpread.FontStyle;
            spread.FontWeight = printingSpread.FontWeight;
            spread.UseLayoutRounding = printingSpread.UseLayoutRounding;
            spread.SnapsToDevicePixels = printingSpread.SnapsToDevicePixels;
            spread.Resources.MergedDictionaries.Add(printingSpread.Resources);
            spread._functionResolver = printingSpread._functionResolver;
        }

        /// <summary>
        /// Loops over the source sheet's column count and writes each bound column's data caption
        /// into the last row of the copy's column header. Unbound columns keep their imported
        /// header values.
        /// </summary>
        private void CopyBindingData(Worksheet printWorksheet, Worksheet worksheet)
        {
            DataManager dataManager = printWorksheet.DataManager;
            int columnCount = printWorksheet.ColumnCount;
            IColumnHeader columnHeader = worksheet.ColumnHeader;
            int lastHeaderRow = columnHeader.RowCount - 1;
            IRange cells = columnHeader.Cells;
            for (int i = 0; i < columnCount; i++)
            {
                if (dataManager.IsColumnBound(i))
                {
                    cells[lastHeaderRow, i].Value = dataManager.GetDataColumnCaption(i);
                }
            }
        }

        /// <summary>
        /// Reads the PageSetup property, so it must run after CreateControls assigns it. An empty
        /// or null header/footer string yields three nulls. Otherwise the parser splits the left,
        /// center and right sections, and each non-empty section becomes a wrapped TextBlock
        /// aligned to its side and to the top for headers or the bottom for footers.
        /// </summary>
        private void RenderHeaderFooter(Worksheet worksheet, bool isHeader, out TextBlock left, out TextBlock center, out TextBlock right)
        {
            string headerFooter = PageSetup.GetHeaderFooter(isHeader);
            if (string.IsNullOrEmpty(headerFooter))
            {
                left = (center = (right = null));
            }
            else
            {
                ScaleTransform scaleTransform = null;
                // Without ScaleWithDocHeaderFooter the zoom is fixed at 100, so no transform is
                // applied.
                int zoom = PageSetup.ScaleWithDocHeaderFooter ? _zoom : 100;
                PrintHeaderFooterParser printHeaderFooterParser = new PrintHeaderFooterParser(worksheet.Workbook, headerFooter, isHeader, this);
                printHeaderFooterParser.ParseSection(HeaderFooterParser.Section.Left | HeaderFooterParser.Section.Center | HeaderFooterParser.Section.Right);
                left = ScaleHeaderFooter(printHeaderFooterParser.LeftRenderElement, zoom, ref scaleTransform);
                if (left != null)
                {
                    left.TextWrapping = TextWrapping.Wrap;
                    left.TextAlignment = TextAlignment.Left;
                    left.HorizontalAlignment = HorizontalAlignment.Left;
                    left.VerticalAlignment = (isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom);
                }
                center = ScaleHeaderFooter(printHeaderFooterParser.CenterRenderElement, zoom, ref scaleTransform);
                if (center != null)
                {
                    center.TextWrapping = TextWrapping.Wrap;
                    center.TextAlignment = TextAlignment.Center;
                    center.HorizontalAlignment = HorizontalAlignment.Center;
                    center.VerticalAlignment = (isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom);
                }
                right = ScaleHeaderFooter(printHeaderFooterParser.RightRenderElement, zoom, ref scaleTransform);
                if (right != null)
                {
                    right.TextWrapping = TextWrapping.Wrap;
                    right.TextAlignment = TextAlignment.Right;
                    right.HorizontalAlignment = HorizontalAlignment.Right;
                    right.VerticalAlignment = (isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom);
                }
            }
        }

        /// <summary>
        /// Returns null for a missing block or one with no inlines, which keeps empty sections off
        /// the panel. The ScaleTransform is created once per call of RenderHeaderFooter and shared
        /// by its blocks. For example, a zoom of 75 gives a scale of 0.75 on both axes.
        /// </summary>
        private TextBlock ScaleHeaderFooter(TextBlock left, int zoom, ref ScaleTransform scaleTransform)
        {
            if (left != null && left.Inlines.Count > 0)
            {
                if (zoom != 100)
                {
                    if (scaleTransform == null)
                    {
                        double scale = (double)zoom / 100.0;
                        scaleTransform = new ScaleTransform(scale, scale);
                    }
                    left.LayoutTransform = scaleTransform;
                }
                return left;
            }
            return null;
        }
    }
}
