// Stand-in for GrapeCity.Spreadsheet.IndexBitmap (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class IndexBitmap
    {
        public bool IsFilled(int index, int index2) => default!;
        public void Set(int selectedItemIndex) { }
        public bool Get(int i) => default!;
        public global::GrapeCity.Spreadsheet.IndexBitmap Clone() => default!;
        public bool IsEmpty(int max = default, int columnIndex = default) => default!;
        public void Clear(int filterDataIndex) { }
    }
}
