// Stand-in for GrapeCity.Spreadsheet.IClone (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IClone
    {
        global::GrapeCity.Spreadsheet.ITableStyle Duplicate(string arg0);
    }
}
