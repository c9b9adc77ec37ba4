// Stand-in for GrapeCity.Spreadsheet.Printing.PrintErrors (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Printing
{
    public enum PrintErrors
    {
        Blank,
        Dash,
        NotAvailable,
        Displayed,
        NA,
    }
}
