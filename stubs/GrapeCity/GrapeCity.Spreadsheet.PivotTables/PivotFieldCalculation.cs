// Stand-in for GrapeCity.Spreadsheet.PivotTables.PivotFieldCalculation (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public enum PivotFieldCalculation
    {
        NoCalculation,
        PercentOfTotal,
        PercentOfColumn,
        PercentOfRow,
        PercentOf,
        PercentOfParentRow,
        PercentOfParentColumn,
        PercentOfParent,
        DifferenceFrom,
        PercentDifferenceFrom,
        RunningTotal,
        PercentRunningTotal,
        RankAscending,
        RankDescending,
        Index,
        RankDecending,
        NoAdditionalCalculation,
    }
}
