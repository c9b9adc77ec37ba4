/*
 * Serves the pages of one worksheet to WPF printing and preview as a DynamicDocumentPaginator,
 * limited to a page range taken from the print settings. A WorksheetPaginator, created on first
 * use, lays out the sheet and reports the total page count. GetPage offsets the caller's page
 * index by the range start, builds a measured and arranged PrintPage, and wraps it in a
 * DocumentPage. When caching is enabled, Paginate must run before GetPage, because it creates the
 * page dictionary and clears any pages cached from an earlier layout.
 */
using GrapeCity.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    internal sealed class PrintDocumentPaginator : DynamicDocumentPaginator
    {
        private BelnoRex _spread;
        private Workbook _workbook;

        private Worksheet _worksheet;
        private PrintSettings _printSettings;
        private Size _paperSize;
        private Rect _printableAreaRect;
        private double _headerMargin, _footerMargin;

        /// <summary>
        /// First page to print, kept at 1 or more. A _toPage of 0 means through the last page.
        /// </summary>
        private int _fromPage;
        private int _toPage;

        private WorksheetPaginator _paginator;

        Dictionary<int, PrintPage> _pages;

        bool _cacheEnabled;

        public PrintDocumentPaginator(BelnoRex spread, Worksheet worksheet, PrintSettings printSettings, Size paperSize, Rect printableAreaRect, bool cacheEnabled)
        {
            _cacheEnabled = cacheEnabled;
            _spread = spread;
            _workbook = spread.WorkbookInternal;
            _worksheet = worksheet;
            _printSettings = printSettings;
            _paperSize = paperSize;
            _printableAreaRect = printableAreaRect;
            SetPageRange(printSettings.FromPage, printSettings.ToPage);
        }

        private void SetPageRange(int startPage, int endPage)
        {
            // A reversed range such as 5 to 2 is swapped to 2 to 5. The swap only happens when
            // both ends are positive, so 0 keeps its open-ended meaning.
            if (startPage > 0 && endPage > 0 && startPage > endPage)
            {
                Spreadsheet.Utils.Swap(ref startPage, ref endPage);
            }

            // The start is clamped to at least 1 and the end to at least 0, so a negative start
            // means the first page and a negative end means the last page.
            _fromPage = Math.Max(1, startPage);
            _toPage = Math.Max(0, endPage);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private double PointsToPixels(double pt)
        {
            // Converts 72 points per inch to 96 units per inch, so 36 pt becomes 48.
            return pt * 96.0 / 72.0;
        }


        private WorksheetPaginator Paginator => _paginator ?? (_paginator = new WorksheetPaginator(this, _workbook, _worksheet, _printSettings, _paperSize, _printableAreaRect, _spread));

        public override bool IsPageCountValid => true;

        public override int PageCount
        {
            get
            {
                var fromPage = _fromPage;
                if (fromPage == 0)
                {
                    fromPage = 1;
                }
                var toPage = _toPage;
                // An end of 0, or one past the sheet's pages, is capped at the total. With a range
                // of 3 to 0 and 10 pages the count is 10-3+1=8, and a start beyond the total gives
                // a negative count that is floored to 0.
                if (toPage == 0 || toPage > Paginator.TotalsPageCount)
                {
                    toPage = Paginator.TotalsPageCount;
                }
                return Math.Max(0, toPage - fromPage + 1);
            }
        }

        /// <summary>
        /// The setter discards any assignment, so the page size stays the paper size given at
        /// construction.
        /// </summary>
        public override Size PageSize { get => _paperSize; set { } }

        public override IDocumentPaginatorSource Source => null;

        public FlowDirection FlowDirection { get; internal set; }

        public bool SupportNativeColorPrinting { get; internal set; }

        public bool InPreview { get; internal set; }

        public override ContentPosition GetObjectPosition(object value)
        {
            return ContentPosition.Missing;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            PrintPage page;
            if(_cacheEnabled)
            {
                // Relies on the dictionary that Paginate creates. Pages are cached under the index
                // the caller passes, not the offset sheet page.
                if(!_pages.TryGetValue(pageNumber, out page))
                {
                    page = PrintPage(pageNumber);
                    _pages.Add(pageNumber, page);
                }
            }
            else
            {
                page = PrintPage(pageNumber);
            }

            // The printable area serves as both the bleed box and the content box.
            return new DocumentPage(page, _paperSize, _printableAreaRect, _printableAreaRect);
        }

        private PrintPage PrintPage(int pageNumber)
        {
            var paginator = Paginator;
            var startPage = _fromPage;

            // With FromPage 3, index 0 becomes 2 and index 1 becomes 3, while a start of 1 or less
            // adds nothing.
            var page = new PrintPage(_spread, pageNumber + (startPage <= 1 ? 0 : startPage - 1), paginator);
            page.PageSize = _paperSize;

            // Measuring and arranging at the paper size lays out the page visual before it is
            // handed to the printing system.
            page.Measure(PageSize);
            page.Arrange(new Rect(new Point(), PageSize));
            return page;
        }

        public void Paginate()
        {
            if (_pages == null)
            {
                _pages = new Dictionary<int, PrintPage>();
            }
            else
            {
                _pages.Clear();
            }
            var paginator = Paginator;
            // Layout is rerun on the shared WorksheetPaginator after the cache is dropped, so
            // pages cached afterwards match the new layout.
            paginator.Paginate();
        }

        public override int GetPageNumber(ContentPosition contentPosition)
        {
            return 0;
        }

        public override ContentPosition GetPagePosition(DocumentPage page)
        {
            return ContentPosition.Missing;
        }
    }
}
