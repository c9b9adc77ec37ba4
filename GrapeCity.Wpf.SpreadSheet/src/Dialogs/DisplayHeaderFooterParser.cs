/*
 * Produces the on-screen preview text of a header or footer by overriding how the print parser
 * expands each code. Page fields become fixed values, the sheet name comes from the active sheet,
 * and date and time come from caller-supplied strings when they are non-empty. Picture codes are
 * expanded with the page setup's black-and-white flag cleared for the duration of the call.
 * Section pictures are looked up per side and decoded into bitmaps, with null returned when there
 * is nothing to show.
 */
using System.Linq;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.Printing;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal sealed class DisplayHeaderFooterParser : PrintHeaderFooterParser
    {
        private string _date;

        private string _time;

        private bool _showPagesMark;

        /// <summary>
        /// Leaves the date and time strings null, so Date and Time codes use the base expansion.
        /// </summary>
        public DisplayHeaderFooterParser
            (Workbook workbook, string code, bool isHeader, GrapeCity.Wpf.SpreadSheet.Printing.PrintPage printPage)
            : base(workbook, code, isHeader, printPage)
        {
        }

        /// <summary>
        /// Non-empty date and time strings replace the base formatting. showPagesMark changes how
        /// the total page count is displayed.
        /// </summary>
        public DisplayHeaderFooterParser(
            Workbook workbook,
            string code,
            bool isHeader,
            GrapeCity.Wpf.SpreadSheet.Printing.PrintPage printPage,
            string date,
            string time,
            bool showPagesMark = false)
            : this(workbook, code, isHeader, printPage)
        {
            this._date = date;
            this._time = time;
            this._showPagesMark = showPagesMark;
        }

        protected override void Append(HeaderFooterParser.Codes code)
        {
            switch (code)
            {
                case HeaderFooterParser.Codes.Page:
                    // The preview always shows the current page as 1.
                    this.AppendText("1");
                    return;

                case HeaderFooterParser.Codes.Pages:
                    // With showPagesMark set, the total page count shows as "?". Otherwise it
                    // shows "1", which matches the single page number above.
                    this.AppendText(this._showPagesMark ? "?" : "1");
                    return;

                case HeaderFooterParser.Codes.SheetName:
                    this.AppendText(Workbook.ActiveSheet.Name);
                    return;

                case HeaderFooterParser.Codes.Picture:
                    // The flag is saved and cleared so that base.Append builds the picture in
                    // color. It is restored afterwards, so the sheet's page setup keeps its value
                    // once the call returns.
                    bool blackAndWhite = Workbook.ActiveSheet.PageSetup.BlackAndWhite;
                    Workbook.ActiveSheet.PageSetup.BlackAndWhite = false;
                    base.Append(code);
                    Workbook.ActiveSheet.PageSetup.BlackAndWhite = blackAndWhite;
                    return;

                case HeaderFooterParser.Codes.Date:
                    // A null or empty string falls back to the base date expansion. The Time case
                    // below follows the same rule.
                    if (!string.IsNullOrEmpty(this._date))
                    {
                        this.AppendText(this._date);
                        return;
                    }

                    base.Append(code);
                    return;

                case HeaderFooterParser.Codes.Time:
                    if (!string.IsNullOrEmpty(this._time))
                    {
                        this.AppendText(this._time);
                        return;
                    }

                    base.Append(code);
                    return;

                default:
                    base.Append(code);
                    return;
            }
        }

        protected override System.Windows.Media.Imaging.BitmapImage GetHeaderFooterImage(HeaderFooterParser.Section section, bool isHeader, GrapeCity.Spreadsheet.Printing.IPageSetup pageSetup, out IGraphic graphic)
        {
            // Only Center and Left are matched explicitly. Any other section value, Right
            // included, reads the right-hand picture for the header or footer.
            switch (section)
            {
                case HeaderFooterParser.Section.Center:
                    graphic = (isHeader ? pageSetup.CenterHeaderPicture : pageSetup.CenterFooterPicture) as IGraphic;
                    break;
                case HeaderFooterParser.Section.Left:
                    graphic = (isHeader ? pageSetup.LeftHeaderPicture : pageSetup.LeftFooterPicture) as IGraphic;
                    break;
                default:
                    graphic = (isHeader ? pageSetup.RightHeaderPicture : pageSetup.RightFooterPicture) as IGraphic;
                    break;
            }
            // A section without a media picture yields no image.
            var stream = (graphic as IMedia)?.Data;
            if (stream != null)
            {
                // Any exception from decoding is swallowed, so an unreadable picture gives the
                // same null result as a missing one.
                try
                {
                    return GrapeCity.Wpf.SpreadSheet.ControlUIHelper.GetBitmapImage(stream, true, true);
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
