// Stand-in for GrapeCity.Spreadsheet.FormatConditionType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum FormatConditionType
    {
        CellValue,
        CellValue_blanks,
        CellValue_nonblanks,
        CellValue_between,
        CellValue_error,
        CellValue_noterror,
        CellValue_text,
        DateTime,
        None,
        Average,
        ContainsText,
        TimePeriod,
        RankTop,
        UniqueValues,
        Blanks,
        Errors,
        NoBlanks,
        NoErrors,
        TextString,
        ContainsBlanks,
        NotContainsBlanks,
        ContainsErrors,
        NotContainsErrors,
        Expression,
        Cell,
        Date,
        ExpressionCondition,
        Text,
        Top10,
        TopBottomRule,
    }
}
