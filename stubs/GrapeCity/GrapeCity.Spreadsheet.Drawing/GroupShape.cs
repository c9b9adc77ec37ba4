// Stand-in for GrapeCity.Spreadsheet.Drawing.GroupShape (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class GroupShape : global::GrapeCity.Spreadsheet.Drawing.Shape
    {
        public global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing WorksheetDrawing { get; set; }
        public bool ContainsSelectedChild() => default!;
        public global::GrapeCity.Spreadsheet.Drawing.Shape[] GetSelectedChilds() => default!;
    }
}
