// Stand-in for GrapeCity.Spreadsheet.Charts.DataLabelPosition (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public enum DataLabelPosition
    {
        Reserved,
        BestFit,
        Bottom,
        Center,
        InsideBase,
        InsideEnd,
        Left,
        OutsideEnd,
        Right,
        Top,
    }
}
