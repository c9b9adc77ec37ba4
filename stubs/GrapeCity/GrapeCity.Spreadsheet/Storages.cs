// Stand-in for GrapeCity.Spreadsheet.Storages (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class Storages
    {
        public class MergedCellStorage
        {
            public MergedCellStorage(int arg0) { }
            public void Merge(ref global::GrapeCity.Spreadsheet.Reference arg0) { }
            public void Merge(int rs, int cs, int re, int ce) { }
        }
    }
}
