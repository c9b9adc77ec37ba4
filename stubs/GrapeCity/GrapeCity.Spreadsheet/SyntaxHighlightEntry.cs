// Stand-in for GrapeCity.Spreadsheet.SyntaxHighlightEntry (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SyntaxHighlightEntry
    {
        public int ArgbColor { get; set; }
        public global::GrapeCity.CalcEngine.RangeReference Reference { get; set; }
        public int Count { get; set; }
        public global::GrapeCity.CalcEngine.IReferenceSource FirstSource { get; set; }
        public int CharIndex { get; set; }
        public int CharLength { get; set; }
        public bool IsSpilledCell { get; set; }
        public global::GrapeCity.CalcEngine.IReferenceSource LastSource { get; set; }
        public bool IsDefinedName { get; set; }
        public bool IsStructureReference { get; set; }
    }
}
