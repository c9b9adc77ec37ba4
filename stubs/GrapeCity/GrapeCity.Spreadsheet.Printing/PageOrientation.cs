// Stand-in for GrapeCity.Spreadsheet.Printing.PageOrientation (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Printing
{
    public enum PageOrientation
    {
        Landscape,
        Portrait,
        UserDefined,
        Automatic,
    }
}
