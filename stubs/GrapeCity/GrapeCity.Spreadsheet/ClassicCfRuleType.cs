// Stand-in for GrapeCity.Spreadsheet.ClassicCfRuleType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum ClassicCfRuleType
    {
        AboveAverage,
        Top10,
        ContainsBlanks,
        NotContainsBlanks,
        CellIs,
        ContainsErrors,
        NotContainsErrors,
        BeginsWith,
        EndsWith,
        ContainsText,
        NotContainsText,
        UniqueValues,
        DuplicateValues,
        Expression,
        TimePeriod,
    }
}
