// Stand-in for GrapeCity.Spreadsheet.CellReference (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CellReference
    {
        public static global::GrapeCity.Spreadsheet.CellReference Empty { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public CellReference(object row, object column) { }
        public bool IsEmpty() => default!;
        public global::GrapeCity.CalcEngine.CellRelation Relation { get; set; }
    }
}
