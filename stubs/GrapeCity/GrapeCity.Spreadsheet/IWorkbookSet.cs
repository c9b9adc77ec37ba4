// Stand-in for GrapeCity.Spreadsheet.IWorkbookSet (interface) of the spreadsheet engine: declarations written from the callers in Valrebex.WPF.Views; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorkbookSet
    {
        global::GrapeCity.Spreadsheet.CalculationEngine CalculationEngine { get; }
        void BeginUpdate();
        void EndUpdate();
    }
}
