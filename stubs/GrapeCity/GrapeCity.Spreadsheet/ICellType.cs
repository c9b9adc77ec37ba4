// Stand-in for GrapeCity.Spreadsheet.ICellType (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICellType
    {
        object Parse(string str);
        global::GrapeCity.Spreadsheet.IFormatter GetFormatter(global::System.Globalization.CultureInfo culture);
        global::GrapeCity.Spreadsheet.NumberFormat ToNumberFormat();
    }
}
