// Stand-in for GrapeCity.Spreadsheet.IDataBodyRange (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IDataBodyRange
    {
        int Row { get; }
        int Column { get; }
        object Row2 { get; }
        int Column2 { get; }
        global::GrapeCity.CalcEngine.IReferenceSource Worksheet { get; }
    }
}
