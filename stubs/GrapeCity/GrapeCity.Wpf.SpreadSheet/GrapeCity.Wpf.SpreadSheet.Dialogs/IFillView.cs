// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.IFillView (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public interface IFillView
    {
        bool IsChanged();
        global::GrapeCity.Spreadsheet.Fill GetFill(global::GrapeCity.Spreadsheet.Fill fill);
    }
}
