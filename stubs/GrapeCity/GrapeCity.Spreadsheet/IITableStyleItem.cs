// Stand-in for GrapeCity.Spreadsheet.IITableStyleItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IITableStyleItem : global::GrapeCity.Spreadsheet.ITableStyleElement
    {
        global::GrapeCity.Spreadsheet.IFormatting Formatting { get; }
        bool HasFormat { get; set; }
    }
}
