// Stand-in for GrapeCity.Spreadsheet.ISelectNeighborNonEmptyCells (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISelectNeighborNonEmptyCells
    {
        bool IsOneCell();
        int Row { get; }
        int Column { get; }
        int Row2 { get; }
        int Column2 { get; }
    }
}
