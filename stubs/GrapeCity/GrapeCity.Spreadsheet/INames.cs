// Stand-in for GrapeCity.Spreadsheet.INames (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface INames
    {
        global::GrapeCity.Spreadsheet.IName Add(string name, string refersTo);
        global::GrapeCity.Spreadsheet.IName Get(string name);
        global::GrapeCity.Spreadsheet.IName[] GetNames(global::GrapeCity.Spreadsheet.FilterOptions arg0, global::GrapeCity.Spreadsheet.FilterScopes arg1);
        global::GrapeCity.Spreadsheet.IP25Item this[string name, global::GrapeCity.Spreadsheet.IWorksheet sheet = default] { get; set; }
        global::GrapeCity.Spreadsheet.IName Add(string name, string refersTo, string comment, int row = default, int column = default, object arg5 = default);
    }
}
