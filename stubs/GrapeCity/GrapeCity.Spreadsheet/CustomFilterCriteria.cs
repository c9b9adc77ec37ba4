// Stand-in for GrapeCity.Spreadsheet.CustomFilterCriteria (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CustomFilterCriteria
    {
        public global::GrapeCity.CalcEngine.IPrimitiveValue Value { get; set; }
        public global::GrapeCity.Spreadsheet.CustomFilterOperator Operator { get; set; }
    }
}
