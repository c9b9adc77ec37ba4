// Stand-in for GrapeCity.Spreadsheet.NewRowPosition (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum NewRowPosition
    {
        LastRow,
        Top,
        BeforeFirstRow,
        InitialNewRow,
        FirstRow,
        Bottom,
        AtTheTop,
        INSIDE,
        AfterData,
    }
}
