// Stand-in for GrapeCity.Spreadsheet.ITableStyleElements (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITableStyleElements
    {
        global::GrapeCity.Spreadsheet.ITableStyleElement this[global::GrapeCity.Spreadsheet.TableStyleElementType wholeTable] { get; set; }
    }
}
