// Stand-in for GrapeCity.Spreadsheet.PageSetup (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Holds page setup values as plain auto-properties, but PrintArea and every explicit
    /// IPageSetup member return a default and drop any value set, so reading CenterHorizontally,
    /// CenterVertically, AlignMarginsHeaderFooter or ScaleWithDocHeaderFooter through the interface
    /// never sees what the public property of the same name holds; GetHeaderFooter returns null for
    /// either argument.
    /// </summary>
    public class PageSetup : global::GrapeCity.Spreadsheet.Printing.IPageSetup
    {
        public bool DifferentFirstPageHeaderFooter { get; set; }
        public global::GrapeCity.Spreadsheet.PageSetup FirstPage { get; set; }
        public bool OddAndEvenPagesHeaderFooter { get; set; }
        public global::GrapeCity.Spreadsheet.PageSetup EvenPage { get; set; }
        public bool Draft { get; set; }
        public bool PrintGridlines { get; set; }
        public bool BlackAndWhite { get; set; }
        public bool PrintHeadings { get; set; }
        public global::GrapeCity.Spreadsheet.Reference PrintTitleRows { get; set; }
        public global::GrapeCity.Spreadsheet.Reference PrintTitleColumns { get; set; }
        public string GetHeaderFooter(bool isHeader) => default!;
        public bool ScaleWithDocHeaderFooter { get; set; }
        public int FirstPageNumber { get; set; }
        public double TopMargin { get; set; }
        public double LeftMargin { get; set; }
        public double BottomMargin { get; set; }
        public double RightMargin { get; set; }
        public double HeaderMargin { get; set; }
        public double FooterMargin { get; set; }
        public bool? CenterHorizontally { get; set; }
        public bool? CenterVertically { get; set; }
        public int FitToPagesWide { get; set; }
        public int FitToPagesTall { get; set; }
        public string LeftHeader { get; set; }
        public string CenterHeader { get; set; }
        public string RightHeader { get; set; }
        public string LeftFooter { get; set; }
        public string CenterFooter { get; set; }
        public string RightFooter { get; set; }
        public global::GrapeCity.Spreadsheet.IGraphic LeftFooterPicture { get; set; }
        public global::GrapeCity.Spreadsheet.IGraphic CenterFooterPicture { get; set; }
        public global::GrapeCity.Spreadsheet.IGraphic RightFooterPicture { get; set; }
        public global::GrapeCity.Spreadsheet.IGraphic LeftHeaderPicture { get; set; }
        public global::GrapeCity.Spreadsheet.IGraphic CenterHeaderPicture { get; set; }
        public global::GrapeCity.Spreadsheet.IGraphic RightHeaderPicture { get; set; }
        public bool? AlignMarginsHeaderFooter { get; set; }
        public global::GrapeCity.Spreadsheet.Printing.PageOrientation Orientation { get; set; }
        public bool FitToPages { get; set; }
        public int Zoom { get; set; }
        public global::GrapeCity.Spreadsheet.Printing.PaperSize PaperSize { get; set; }
        global::GrapeCity.Spreadsheet.Printing.PrintErrors global::GrapeCity.Spreadsheet.Printing.IPageSetup.PrintErrors { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.Printing.IPageSetup.AlignMarginsHeaderFooter { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.Printing.IPageSetup.CenterHorizontally { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.Printing.IPageSetup.CenterVertically { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.Reference PrintArea { get => default!; set { } }
        int global::GrapeCity.Spreadsheet.Printing.IPageSetup.NumberOfCopies { get => default!; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup global::GrapeCity.Spreadsheet.Printing.IPageSetup.FirstPage { get => default!; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup global::GrapeCity.Spreadsheet.Printing.IPageSetup.EvenPage { get => default!; }
        global::GrapeCity.Spreadsheet.Printing.Order global::GrapeCity.Spreadsheet.Printing.IPageSetup.Order { get => default!; set { } }
        bool? global::GrapeCity.Spreadsheet.Printing.IPageSetup.ScaleWithDocHeaderFooter { get => default!; set { } }
    }
}
