// Stand-in for GrapeCity.Spreadsheet.Outline (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Outline
    {
        public int MaxOutlineLevel { get; set; }
        public int GetFirstBlock(int arg0, out int block1, out int position1, out int block2, out int position2, out bool collapsed) { block1 = default!; position1 = default!; block2 = default!; position2 = default!; collapsed = default!; return default!; }
        public global::GrapeCity.Spreadsheet.SummaryRow SummaryRow { get; set; }
        public global::GrapeCity.Spreadsheet.SummaryColumn SummaryColumn { get; set; }
        public int GetNextBlock(int block, out int block1, out int position1, out int block2, out int position2, out bool collapsed) { block1 = default!; position1 = default!; block2 = default!; position2 = default!; collapsed = default!; return default!; }
    }
}
