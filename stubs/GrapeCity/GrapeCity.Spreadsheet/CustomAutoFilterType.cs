// Stand-in for GrapeCity.Spreadsheet.CustomAutoFilterType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum CustomAutoFilterType
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Between,
        CustomFilter,
        BeginsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        DoesNotBeginWith,
        DoesNotEndWith,
    }
}
