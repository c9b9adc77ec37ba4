// Stand-in for GrapeCity.Spreadsheet.IFormatCondition (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IFormatCondition
    {
        global::GrapeCity.Spreadsheet.Font Font { get; }
        global::GrapeCity.Spreadsheet.IBorders Borders { get; }
        global::GrapeCity.Spreadsheet.IInterior Interior { get; }
        string NumberFormat { get; set; }
    }
}
