// Stand-in for GrapeCity.Spreadsheet.IAxis (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IAxis
    {
        string CategoryNamesFormula { get; set; }
        string CategoryNamesFormulaR1C1 { get; set; }
        bool HasMajorGridlines { get; set; }
        bool HasMinorGridlines { get; set; }
        bool HasTitle { get; set; }
    }
}
