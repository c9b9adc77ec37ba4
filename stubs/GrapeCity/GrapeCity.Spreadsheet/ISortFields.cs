// Stand-in for GrapeCity.Spreadsheet.ISortFields (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISortFields : global::GrapeCity.Spreadsheet.ISort
    {
        global::GrapeCity.Spreadsheet.IAdd Add(int key, global::GrapeCity.Spreadsheet.SortOn sortOn, global::GrapeCity.Spreadsheet.SortOrder order, global::GrapeCity.Spreadsheet.SortDataOption dataOption);
        int Count { get; }
        global::GrapeCity.Spreadsheet.ISortField this[int i] { get; set; }
        void Clear();
    }
}
