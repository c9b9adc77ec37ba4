// Stand-in for GrapeCity.Spreadsheet.CfValueType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum CfValueType
    {
        Number,
        Formula,
        Min,
        Percentile,
        Max,
        Percent,
        AutoMin,
        AutoMax,
        LowestValue,
        HighestValue,
        Error,
        NoData,
        CellValue,
        Undefined,
    }
}
