// Stand-in for GrapeCity.Spreadsheet.Commands.ISelection (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public interface ISelection
    {
        int Row { get; }
        int Column { get; }
        int Row2 { get; }
        int Column2 { get; }
    }
}
