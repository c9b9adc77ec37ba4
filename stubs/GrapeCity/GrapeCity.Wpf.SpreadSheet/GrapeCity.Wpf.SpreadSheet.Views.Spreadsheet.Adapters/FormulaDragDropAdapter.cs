// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.FormulaDragDropAdapter (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal class FormulaDragDropAdapter : global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.SelectionAdapterBase
    {
        internal FormulaDragDropAdapter(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.FormulaSelectionInfo data) { }
    }
}
