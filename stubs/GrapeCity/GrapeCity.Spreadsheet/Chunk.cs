// Stand-in for GrapeCity.Spreadsheet.Chunk (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Chunk
    {
        public int Index2 { get; set; }
        public Chunk(int arg0, int length) { }
        public int Index { get; set; }
    }
}
