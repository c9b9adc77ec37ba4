// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.FormulaResizeAdapter (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class FormulaResizeAdapter : global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.SelectionAdapterBase
    {
        internal FormulaResizeAdapter(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.FormulaSelectionInfo data) { }
    }
}
