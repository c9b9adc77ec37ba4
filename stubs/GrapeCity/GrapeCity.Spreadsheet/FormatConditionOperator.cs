// Stand-in for GrapeCity.Spreadsheet.FormatConditionOperator (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum FormatConditionOperator
    {
        Greater,
        Between,
        NotBetween,
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
        Equal,
        Less,
        EqualOrGreater,
        EqualOrLess,
        NotEqual,
        Equals,
    }
}
