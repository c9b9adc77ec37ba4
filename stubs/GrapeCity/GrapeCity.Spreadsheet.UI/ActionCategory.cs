// Stand-in for GrapeCity.Spreadsheet.UI.ActionCategory (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public enum ActionCategory
    {
        Edit,
        System,
        CellOverflow,
        DisplayAreaAfterMeasure,
        DataValidation,
        Shape,
        Selection,
        RelayoutPlus,
        StringFormat,
        Header,
        Merge,
        Table,
        Action,
        Print,
        Data,
        CellProperty,
        Filter,
        SelectionChanged,
        StylesName,
    }
}
