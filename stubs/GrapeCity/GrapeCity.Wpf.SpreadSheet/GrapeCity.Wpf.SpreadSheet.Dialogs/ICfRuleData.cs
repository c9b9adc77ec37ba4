// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.ICfRuleData (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public interface ICfRuleData
    {
        global::GrapeCity.Spreadsheet.Commands.Command Create(global::GrapeCity.Spreadsheet.Worksheet worksheet, params global::GrapeCity.Spreadsheet.Reference[] references);
        string RuleName { get; }
    }
}
