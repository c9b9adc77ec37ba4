// Stand-in for GrapeCity.Spreadsheet.Printing.IPageSetup (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Printing
{
    public interface IPageSetup
    {
        bool BlackAndWhite { get; set; }
        bool Draft { get; set; }
        global::GrapeCity.Spreadsheet.Printing.PrintErrors PrintErrors { get; set; }
        bool PrintGridlines { get; set; }
        bool PrintHeadings { get; set; }
        bool AlignMarginsHeaderFooter { get; set; }
        bool CenterHorizontally { get; set; }
        bool CenterVertically { get; set; }
        bool OddAndEvenPagesHeaderFooter { get; set; }
        bool DifferentFirstPageHeaderFooter { get; set; }
        double LeftMargin { get; set; }
        double TopMargin { get; set; }
        double RightMargin { get; set; }
        double BottomMargin { get; set; }
        double HeaderMargin { get; set; }
        double FooterMargin { get; set; }
        global::GrapeCity.Spreadsheet.Reference PrintArea { get; set; }
        int Zoom { get; set; }
        bool FitToPages { get; set; }
        int FitToPagesTall { get; set; }
        int FitToPagesWide { get; set; }
        global::GrapeCity.Spreadsheet.Reference PrintTitleRows { get; set; }
        global::GrapeCity.Spreadsheet.Reference PrintTitleColumns { get; set; }
        int NumberOfCopies { get; }
        global::GrapeCity.Spreadsheet.Printing.PaperSize PaperSize { get; set; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup FirstPage { get; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup EvenPage { get; }
        string LeftHeader { get; set; }
        string CenterHeader { get; set; }
        string RightHeader { get; set; }
        string LeftFooter { get; set; }
        string CenterFooter { get; set; }
        string RightFooter { get; set; }
        global::GrapeCity.Spreadsheet.IGraphic LeftHeaderPicture { get; }
        global::GrapeCity.Spreadsheet.IGraphic CenterHeaderPicture { get; }
        global::GrapeCity.Spreadsheet.IGraphic RightHeaderPicture { get; }
        global::GrapeCity.Spreadsheet.IGraphic LeftFooterPicture { get; }
        global::GrapeCity.Spreadsheet.IGraphic CenterFooterPicture { get; }
        global::GrapeCity.Spreadsheet.IGraphic RightFooterPicture { get; }
        global::GrapeCity.Spreadsheet.Printing.Order Order { get; set; }
        global::GrapeCity.Spreadsheet.Printing.PageOrientation Orientation { get; set; }
        bool? ScaleWithDocHeaderFooter { get; set; }
    }
}
