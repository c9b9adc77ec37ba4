// Stand-in for GrapeCity.Spreadsheet.Alignment (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Alignment
    {
        public int TextRotation { get; set; }
        public bool WrapText { get; set; }
        public bool ShrinkToFit { get; set; }
        public global::GrapeCity.Spreadsheet.HorizontalAlignment HAlignment { get; set; }
        public int Indent { get; set; }
        public global::GrapeCity.Spreadsheet.VerticalAlignment VAlignment { get; set; }
        public void Reset(global::GrapeCity.Spreadsheet.AlignmentAttributes wrapText) { }
        public bool IsSet(global::GrapeCity.Spreadsheet.AlignmentAttributes alignmentOrientation) => default!;
        public bool IsEmpty() => default!;
    }
}
