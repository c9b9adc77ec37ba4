// Stand-in for GrapeCity.Spreadsheet.IBuiltInStyleNames (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IBuiltInStyleNames
    {
        object this[int index] { get; set; }
    }
}
