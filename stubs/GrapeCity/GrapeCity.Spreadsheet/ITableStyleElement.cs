// Stand-in for GrapeCity.Spreadsheet.ITableStyleElement (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITableStyleElement
    {
        bool HasFormat { get; }
        int StripeSize { get; set; }
        global::GrapeCity.Spreadsheet.IInterior Interior { get; }
        global::GrapeCity.Spreadsheet.IBorders Borders { get; }
        global::GrapeCity.Spreadsheet.IFont Font { get; }
    }
}
