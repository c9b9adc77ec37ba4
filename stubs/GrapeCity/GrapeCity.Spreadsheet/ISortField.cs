// Stand-in for GrapeCity.Spreadsheet.ISortField (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISortField
    {
        void Delete();
        object SortOnValue { get; set; }
        global::GrapeCity.Spreadsheet.SortOn SortOn { get; set; }
        global::GrapeCity.Spreadsheet.SortOrder Order { get; set; }
        global::GrapeCity.Spreadsheet.Reference Key { get; }
        void ModifyKey(int value);
        global::GrapeCity.Spreadsheet.SortDataOption DataOption { get; set; }
        int Priority { get; }
    }
}
