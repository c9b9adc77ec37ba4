// Stand-in for GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    [System.Flags]
    public enum ConsolidationFunction
    {
        Sum = 1,
        Count = 1 << 1,
        Average = 1 << 2,
        Max = 1 << 3,
        Min = 1 << 4,
        Product = 1 << 5,
        Automatic = 1 << 6,
        None = 0,
        StdDevP = 1 << 7,
        Unknown = 1 << 8,
        StdDev = 1 << 9,
    }
}
