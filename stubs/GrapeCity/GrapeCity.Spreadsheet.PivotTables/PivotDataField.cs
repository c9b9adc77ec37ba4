// Stand-in for GrapeCity.Spreadsheet.PivotTables.PivotDataField (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public class PivotDataField
    {
        public PivotDataField(int fieldIndex) { }
        public global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction Function { get; set; }
        public string Name { get; set; }
        public global::GrapeCity.Spreadsheet.PivotTables.PivotFieldCalculation Calculation { get; set; }
        public int BaseField { get; set; }
        public int BaseItem { get; set; }
        public int Position { get; set; }
    }
}
