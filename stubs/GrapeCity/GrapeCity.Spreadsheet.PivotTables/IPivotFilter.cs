// Stand-in for GrapeCity.Spreadsheet.PivotTables.IPivotFilter (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IPivotFilter
    {
        global::GrapeCity.Spreadsheet.PivotTables.PivotFilterType FilterType { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IDataField DataField { get; }
        global::GrapeCity.CalcEngine.IReadonlyPrimitiveValue Value1 { get; }
        global::GrapeCity.CalcEngine.IReadonlyPrimitiveValue Value2 { get; }
        bool? WholeDayFilter { get; }
        global::GrapeCity.Spreadsheet.AutoFilter AutoFilter { get; }
    }
}
