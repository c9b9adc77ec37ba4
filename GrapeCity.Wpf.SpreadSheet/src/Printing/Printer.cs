/*
 * Turns a worksheet's page setup and the caller's print settings into a WPF print job, a preview
 * window or a fixed document. All three paths go through GetPrintDocumentPaginator. It creates a
 * PrintDialog and copies page range, collation, copies, colour, paper and orientation onto that
 * dialog's print ticket. It can then show the dialog, and finally builds and paginates a
 * PrintDocumentPaginator sized from the print queue's capabilities. Print sends the result through
 * that same configured dialog, while PrintPreview and PrintToDocument wrap it in a
 * PrintFixedDocument with caching enabled.
 */
#nullable enable

using System;
using System.Linq;
using System.Printing;
using Paper = System.Printing.PageMediaSize;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GrapeCity.Spreadsheet.IO.OpenXml;

using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using GrapeCity.Spreadsheet.Printing;
using System.Windows.Threading;
using PrintDialog = System.Windows.Controls.PrintDialog;
using GrapeCity.Wpf.SpreadSheet.Printing.Preview;

namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    internal sealed class Printer
    {
        public Printer(BelnoRex spread)
        {
            Spread = spread;
        }

        /// <summary>
        /// Control whose workbook supplies the active sheet when no worksheet is given, and whose
        /// FlowDirection is copied onto every paginator; it is assigned only by the constructor
        /// here.
        /// </summary>
        public BelnoRex Spread { get; private set; }

        /// <summary>
        /// Prints a worksheet, or the active sheet when worksheet is null, optionally letting the
        /// user confirm or change settings in the print dialog first.
        /// </summary>
        public void Print(Worksheet? worksheet, PrintSettings? printSettings, bool showDialog = false)
        {
            // Caching is off for a direct print; the dialog returned here is the one whose ticket
            // holds the page setup, so it must be the one that prints.
            var paginator = GetPrintDocumentPaginator(worksheet, ref printSettings, showDialog, false, out var dialog);

            // A null paginator means the user cancelled the dialog, and a zero page count means
            // nothing to print; in either case no job is sent.
            if (paginator != null && paginator.PageCount > 0)
            {
                dialog.PrintDocument(paginator, "BelnoRex Printing Document");
            }
        }

        /// <summary>
        /// Creates a preview window. 
        /// This method must be called from the UI thread.
        /// </summary>
        internal PrintPreview PrintPreview(Worksheet? worksheet, PrintSettings printSettings)
        {
            // No dialog is shown here, so the paginator is always built; caching is enabled
            // because the preview may lay out pages more than once.
            var paginator = GetPrintDocumentPaginator(worksheet, ref printSettings, false, true, out var dialog);
            // Marks the paginator as rendering for the preview window rather than for a printer.
            paginator.InPreview = true;
            var previewWindow = new PrintPreview();
            // The document is attached only after the window has loaded, and BeginInvoke at Loaded
            // priority defers it further so that layout has run before the document is set.
            previewWindow.Loaded += (sender, e) => previewWindow.Dispatcher.BeginInvoke(() => 
            {
                try
                {
                    previewWindow.Document = new PrintFixedDocument(paginator);
                    // FitToWidth runs after Document is assigned so that there are pages to
                    // measure.
                    previewWindow.FitToWidth();
                }
                catch
                {
                }
            }, DispatcherPriority.Loaded);

            // Printing from the preview's viewer starts a new, uncached print with no dialog. It
            // reuses printSettings, which the ref call above may have replaced with a default
            // PrintSettings, so the captured value is not null.
            previewWindow.viewer.PrintDocument += (sender, e) =>
            {
                Print(worksheet, printSettings, false);
            };
            return previewWindow;
        }

        /// <summary>
        /// Converts worksheet to document. 
        /// This method must be called from the UI thread.
        /// </summary>
        internal IDocumentPaginatorSource PrintToDocument(Worksheet? worksheet, PrintSettings printSettings)
        {
            // The same no-dialog, cached pagination as the preview, returned as a document source
            // instead of being shown in a window.
            var paginator = GetPrintDocumentPaginator(worksheet, ref printSettings, false, true, out var dialog);

            return new PrintFixedDocument(paginator);
        }

        /// <summary>
        /// Shared pipeline for all outputs. Ticket settings are applied before ShowDialog, so the
        /// dialog opens with the sheet's paper, orientation, copies and range already chosen.
        /// Pagination then uses whatever the user left in the dialog. The method returns null only
        /// when the dialog is shown and not accepted.
        /// </summary>
        private PrintDocumentPaginator? GetPrintDocumentPaginator(Worksheet? worksheet, ref PrintSettings? printSettings, bool showDialog, bool cacheEnabled, out PrintDialog dialog)
        {
            dialog = new System.Windows.Controls.PrintDialog();
            // The page setup comes from the given sheet or, when worksheet is null, from the
            // workbook's active sheet; the returned flag records whether the queue accepted the
            // requested colour mode.
            var isNativeColorPrintingSupported = UpdatePageSetup(dialog, (worksheet ?? Spread.WorkbookInternal.ActiveSheet).PageSetup, printSettings);

            if (!showDialog || dialog.ShowDialog() == true)
            {
                // Because printSettings is passed by ref, a caller that passed null receives the
                // default instance created here.
                printSettings ??= new PrintSettings();
                var paginator = CreateDocumentPaginator(worksheet, printSettings, dialog, cacheEnabled);
                paginator.SupportNativeColorPrinting = isNativeColorPrintingSupported;
                // Paginate runs before returning, so callers can read PageCount and hand the
                // paginator straight to a dialog or document.
                paginator.Paginate();

                return paginator;
            }

            return null;
        }

        /// <summary>
        /// Works out the physical page size and imageable area for the paginator. With a print
        /// queue, both come from the queue's capabilities for the current ticket; without one, the
        /// dialog's printable area is used for both.
        /// </summary>
        private PrintDocumentPaginator CreateDocumentPaginator(
           Worksheet? worksheet, PrintSettings printSettings, PrintDialog printDialog, bool cacheEnabled)
        {
            var spread = Spread;

            double width, height;
            Rect pageSizeInPixels;

            if (printDialog.PrintQueue != null)
            {
                var ticket = printDialog.PrintTicket;
                var capabilities = printDialog.PrintQueue.GetPrintCapabilities(ticket);

                // The imageable area keeps its origin offset, so content can be placed inside the
                // printer's unprintable margins.
                pageSizeInPixels = new Rect(
                   capabilities.PageImageableArea.OriginWidth,
                   capabilities.PageImageableArea.OriginHeight,
                   capabilities.PageImageableArea.ExtentWidth,
                   capabilities.PageImageableArea.ExtentHeight);
                // These are the media dimensions after orientation is applied, so a landscape
                // ticket yields a width greater than the height.
                width = capabilities.OrientedPageMediaWidth!.Value;
                height = capabilities.OrientedPageMediaHeight!.Value;


                // Collation is reapplied here and set only when the queue lists that mode.
                var collated = printSettings.Collated ? Collation.Collated : Collation.Uncollated;
                if (capabilities.CollationCapability.Contains(collated))
                {
                    ticket.Collation = collated;
                }
            }
            else
            {
                width = printDialog.PrintableAreaWidth;
                height = printDialog.PrintableAreaHeight;

                // Without a queue, the whole printable area is treated as imageable, starting at
                // the origin.
                pageSizeInPixels = new Rect(0, 0, width, height);
            }

            var doc = new PrintDocumentPaginator(spread, worksheet, printSettings, new Size(width, height), pageSizeInPixels, cacheEnabled);
            doc.FlowDirection = spread.FlowDirection;

            return doc;
        }

        /// <summary>
        /// Copies the sheet's page setup and the caller's settings onto the dialog's print ticket.
        /// Every ticket value is set only when the queue's capabilities list it, and a value the
        /// queue lacks leaves the ticket as it was. Returns true only when the queue accepted the
        /// requested colour mode.
        /// </summary>
        private bool UpdatePageSetup(PrintDialog dialog, IPageSetup pageSetup, PrintSettings? printSettings)
        {
            var useNativeOutputColor = false;

            if (printSettings != null)
            {
                // The page range is applied only when the dialog allows user ranges. For example,
                // FromPage 0 with ToPage 3 becomes pages 1 to 3, while a ToPage of 0 or less sets
                // no range, so all pages print.
                if (dialog.UserPageRangeEnabled)
                {
                    var from = printSettings.FromPage;
                    if (from <= 0)
                        from = 1;
                    var to = printSettings.ToPage;
                    if (to > 0)
                    {
                        dialog.PageRangeSelection = PageRangeSelection.UserPages;
                        dialog.PageRange = new PageRange(from, to);
                    }
                }
            }

            if (dialog.PrintQueue is { } printQueue)
            {
                var ticket = dialog.PrintTicket;
                var capabilities = printQueue.GetPrintCapabilities(ticket);

                if (printSettings != null)
                {
                    var collated = printSettings.Collated ? Collation.Collated : Collation.Uncollated;
                    if (capabilities.CollationCapability.Contains(collated))
                    {
                        ticket.Collation = collated;
                    }
                }

                // Only counts above one are applied, capped by the queue's maximum; for example, 5
                // copies with a MaxCopyCount of 3 sets 3. When the queue reports no maximum, the
                // copy count is left unchanged.
                var copies = pageSetup.NumberOfCopies;
                if (copies > 1)
                {
                    if (capabilities.MaxCopyCount != null)
                    {
                        ticket.CopyCount = Math.Min(capabilities.MaxCopyCount.Value, copies);
                    }
                }

                // Monochrome is requested when the sheet is set to black and white, otherwise
                // Color. The flag is returned only when the queue lists that mode, so the
                // paginator knows the printer will apply the colour mode itself.
                var outputColor = pageSetup.BlackAndWhite ? OutputColor.Monochrome : OutputColor.Color;
                if (capabilities.OutputColorCapability.Contains(outputColor))
                {
                    ticket.OutputColor = outputColor;
                    useNativeOutputColor = true;
                }

                // GetPageMediaSize returns null for paper sizes it does not map, and in that case
                // the ticket keeps its current media size.
                var pageMediaSize = GetPageMediaSize(pageSetup.PaperSize);
                if (pageMediaSize is not null)
                {
                    // Replaces the requested size with the queue's own entry. When both sides
                    // carry a media name, the names are compared; otherwise the width and height
                    // are compared. If nothing matches, the result is null and the ticket is not
                    // changed.
                    pageMediaSize = capabilities.PageMediaSizeCapability.FirstOrDefault(paperSize =>
                       paperSize.PageMediaSizeName is { } a && pageMediaSize.PageMediaSizeName is { } b
                           ? a == b
                           : paperSize.Width == pageMediaSize.Width && paperSize.Height == pageMediaSize.Height);
                    if (pageMediaSize != null)
                    {
                        ticket.PageMediaSize = pageMediaSize;
                    }
                }

                // Any sheet orientation other than Landscape maps to Portrait.
                var orientation = pageSetup.Orientation == Spreadsheet.Printing.PageOrientation.Landscape ? System.Printing.PageOrientation.Landscape : System.Printing.PageOrientation.Portrait;
                if (capabilities.PageOrientationCapability.Contains(orientation))
                {
                    ticket.PageOrientation = orientation;
                }

            }

            return useNativeOutputColor;
        }

        /// <summary>
        /// Maps the spreadsheet paper enum to a PageMediaSize, converting centimetres or inches to
        /// pixels with UnitConverter. Some entries carry only dimensions and are matched by size,
        /// and CSheet, DSheet and ESheet carry only a name, so they are matched by name. Any
        /// unlisted value returns null.
        /// </summary>
        internal static Paper? GetPageMediaSize(PaperSize pagerSize)
        {
            switch (pagerSize)
            {
                case PaperSize.Paper10x14:
                    return new(PageMediaSizeName.NorthAmerica10x14, UnitConverter.CentimetersToPixels(10), UnitConverter.CentimetersToPixels(14));

                case PaperSize.Paper11x17:
                    return new(PageMediaSizeName.NorthAmerica11x17, UnitConverter.CentimetersToPixels(11), UnitConverter.CentimetersToPixels(17));

                case PaperSize.A3:
                    return new(PageMediaSizeName.ISOA3, UnitConverter.CentimetersToPixels(29.7), UnitConverter.CentimetersToPixels(42));

                case PaperSize.A4:
                    return new(PageMediaSizeName.ISOA4, UnitConverter.CentimetersToPixels(29.7), UnitConverter.CentimetersToPixels(21));

                // No media name is given, so UpdatePageSetup can match this entry only by width
                // and height.
                case PaperSize.A4Small:
                    return new(UnitConverter.CentimetersToPixels(21), UnitConverter.CentimetersToPixels(29.7));

                case PaperSize.A5:
                    return new(PageMediaSizeName.ISOA5, UnitConverter.CentimetersToPixels(14.8), UnitConverter.CentimetersToPixels(21));

                case PaperSize.B4:
                    return new(PageMediaSizeName.ISOB4, UnitConverter.CentimetersToPixels(25), UnitConverter.CentimetersToPixels(35.4));

                case PaperSize.B5:
                    return new(UnitConverter.CentimetersToPixels(17.6), UnitConverter.CentimetersToPixels(25));

                // Only a name is supplied here, so the queue entry is matched by name alone.
                case PaperSize.CSheet:
                    return new Paper(PageMediaSizeName.NorthAmericaCSheet);

                case PaperSize.DSheet:
                    return new Paper(PageMediaSizeName.NorthAmericaDSheet);

                case PaperSize.Envelope10:
                    return new(PageMediaSizeName.NorthAmericaNumber10Envelope, UnitConverter.CentimetersToPixels(10), UnitConverter.CentimetersToPixels(14));

                case PaperSize.Envelope11:
                    return new(PageMediaSizeName.NorthAmericaNumber11Envelope, UnitConverter.CentimetersToPixels(10), UnitConverter.CentimetersToPixels(24.5));

                case PaperSize.Envelope12:
                    return new(PageMediaSizeName.NorthAmericaNumber12Envelope, UnitConverter.CentimetersToPixels(9), UnitConverter.CentimetersToPixels(27.9));

                case PaperSize.Envelope14:
                    return new(PageMediaSizeName.NorthAmericaNumber14Envelope, UnitConverter.CentimetersToPixels(12.7), UnitConverter.CentimetersToPixels(26.7));

                case PaperSize.Envelope9:
                    return new(PageMediaSizeName.NorthAmericaNumber9Envelope, UnitConverter.CentimetersToPixels(5.4), UnitConverter.CentimetersToPixels(18));

                case PaperSize.EnvelopeB4:
                    return new(PageMediaSizeName.ISOB4Envelope, UnitConverter.CentimetersToPixels(25), UnitConverter.CentimetersToPixels(35.4));

                case PaperSize.EnvelopeB5:
                    return new(PageMediaSizeName.ISOB5Envelope, UnitConverter.CentimetersToPixels(17.6), UnitConverter.CentimetersToPixels(25));

                case PaperSize.EnvelopeB6:
                    return new(UnitConverter.CentimetersToPixels(17.6), UnitConverter.CentimetersToPixels(12.5));

                case PaperSize.EnvelopeC3:
                    return new(PageMediaSizeName.ISOC3Envelope, UnitConverter.CentimetersToPixels(32.4), UnitConverter.CentimetersToPixels(45.8));

                case PaperSize.EnvelopeC4:
                    return new(PageMediaSizeName.ISOC4Envelope, UnitConverter.CentimetersToPixels(22.9), UnitConverter.CentimetersToPixels(32.4));

                case PaperSize.EnvelopeC5:
                    return new(PageMediaSizeName.ISOC5Envelope, UnitConverter.CentimetersToPixels(16.5), UnitConverter.CentimetersToPixels(22.9));

                case PaperSize.EnvelopeC6:
                    return new(PageMediaSizeName.ISOC6Envelope, UnitConverter.CentimetersToPixels(11.4), UnitConverter.CentimetersToPixels(16.2));

                case PaperSize.EnvelopeC65:
                    return new(PageMediaSizeName.ISOC6C5Envelope, UnitConverter.CentimetersToPixels(11.4), UnitConverter.CentimetersToPixels(22.9));

                case PaperSize.EnvelopeDL:
                    return new(PageMediaSizeName.ISODLEnvelope, UnitConverter.CentimetersToPixels(11), UnitConverter.CentimetersToPixels(22));

                case PaperSize.EnvelopeItaly:
                    return new(PageMediaSizeName.OtherMetricItalianEnvelope, UnitConverter.CentimetersToPixels(11), UnitConverter.CentimetersToPixels(23));

                case PaperSize.EnvelopeMonarch:
                    return new(PageMediaSizeName.NorthAmericaMonarchEnvelope, UnitConverter.CentimetersToPixels(5.4), UnitConverter.CentimetersToPixels(16.5));

                case PaperSize.EnvelopePersonal:
                    return new(PageMediaSizeName.NorthAmericaPersonalEnvelope, UnitConverter.CentimetersToPixels(6), UnitConverter.CentimetersToPixels(14));

                case PaperSize.ESheet:
                    return new(PageMediaSizeName.NorthAmericaESheet);

                case PaperSize.Executive:
                    return new(PageMediaSizeName.NorthAmericaExecutive, UnitConverter.CentimetersToPixels(16.5), UnitConverter.CentimetersToPixels(24.13));

                case PaperSize.FanfoldLegalGerman:
                    return new(PageMediaSizeName.NorthAmericaGermanLegalFanfold, UnitConverter.CentimetersToPixels(19), UnitConverter.CentimetersToPixels(33));

                case PaperSize.FanfoldStdGerman:
                    return new(PageMediaSizeName.NorthAmericaGermanStandardFanfold, UnitConverter.CentimetersToPixels(19), UnitConverter.CentimetersToPixels(33));

                // These dimensions are given in inches rather than centimetres; the same applies
                // to Ledger and LetterSmall.
                case PaperSize.FanfoldUS:
                    return new(UnitConverter.InchesToPixels(14.875), UnitConverter.InchesToPixels(11));

                case PaperSize.Folio:
                    return new(PageMediaSizeName.OtherMetricFolio, UnitConverter.CentimetersToPixels(19), UnitConverter.CentimetersToPixels(33));

                case PaperSize.Ledger:
                    return new(UnitConverter.InchesToPixels(17), UnitConverter.InchesToPixels(11));

                case PaperSize.Legal:
                    return new(PageMediaSizeName.NorthAmericaLegal, UnitConverter.CentimetersToPixels(19), UnitConverter.CentimetersToPixels(35.5));

                case PaperSize.Letter:
                    return new(PageMediaSizeName.NorthAmericaLetter, UnitConverter.CentimetersToPixels(19), UnitConverter.CentimetersToPixels(27.9));

                case PaperSize.LetterSmall:
                    return new(UnitConverter.InchesToPixels(8.5), UnitConverter.InchesToPixels(11));

                case PaperSize.Note:
                    return new(PageMediaSizeName.NorthAmericaNote, UnitConverter.CentimetersToPixels(19), UnitConverter.CentimetersToPixels(27.9));

                case PaperSize.Quarto:
                    return new(PageMediaSizeName.NorthAmericaQuarto, UnitConverter.CentimetersToPixels(21.5), UnitConverter.CentimetersToPixels(27.5));

                case PaperSize.Statement:
                    return new(PageMediaSizeName.NorthAmericaStatement, UnitConverter.CentimetersToPixels(11.5), UnitConverter.CentimetersToPixels(19));

                case PaperSize.Tabloid:
                    return new(PageMediaSizeName.NorthAmericaTabloid, UnitConverter.CentimetersToPixels(27.9), UnitConverter.CentimetersToPixels(43.2));
            }

            // A null result tells UpdatePageSetup to leave the ticket's media size untouched.
            return null;
        }
    }
}
