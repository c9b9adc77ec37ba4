// Stand-in for GrapeCity.Spreadsheet.ITable (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITable
    {
        string Name { get; set; }
        global::GrapeCity.Spreadsheet.IDataBodyRange DataBodyRange { get; }
        global::GrapeCity.Spreadsheet.IRange Range { get; }
        global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; }
        bool ShowHeaders { get; set; }
        bool ShowTableStyleRowStripes { get; set; }
        bool ShowTableStyleColumnStripes { get; set; }
        global::GrapeCity.Spreadsheet.ITableStyle TableStyle { get; set; }
        bool ShowTotals { get; set; }
        global::GrapeCity.Spreadsheet.ITotalsRowRange TotalsRowRange { get; }
        bool Active { get; }
        bool ShowTableStyleFirstColumn { get; set; }
        bool ShowTableStyleLastColumn { get; set; }
        bool ShowAutoFilterDropDown { get; }
        void Delete(bool arg0);
        void Resize(global::GrapeCity.Spreadsheet.IRange range);
        bool ShowAutoFilter { get; set; }
        global::GrapeCity.Spreadsheet.ITableColumns TableColumns { get; set; }
    }
}
