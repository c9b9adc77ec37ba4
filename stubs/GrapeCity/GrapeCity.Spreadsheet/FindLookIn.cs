// Stand-in for GrapeCity.Spreadsheet.FindLookIn (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{

    public enum FindLookIn
    {
        Formulas,
        Values,
    }
}
