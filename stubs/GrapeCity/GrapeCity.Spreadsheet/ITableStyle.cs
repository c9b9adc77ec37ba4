// Stand-in for GrapeCity.Spreadsheet.ITableStyle (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITableStyle : global::GrapeCity.Spreadsheet.IDefaultTableStyle
    {
        string NameLocal { get; }
        global::GrapeCity.Spreadsheet.ITableStyleElements TableStyleElements { get; }
        string Name { get; }
        global::GrapeCity.Spreadsheet.IITableStyleItem this[global::GrapeCity.Spreadsheet.TableStyleElementType elementType] { get; set; }
        bool BuiltIn { get; set; }
        void Delete();
        bool ShowAsAvailablePivotTableStyle { get; set; }
        bool ShowAsAvailableTableStyle { get; set; }
        global::GrapeCity.Spreadsheet.ITableStyle Duplicate(string name);
    }
}
