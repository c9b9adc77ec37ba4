// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.IValueFromQuickAccessKey (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views
{
    public interface IValueFromQuickAccessKey
    {
        int Size { get; }
        int Index2 { get; }
        int Index { get; }
        global::GrapeCity.Spreadsheet.MergePolicy MergePolicy { get; }
    }
}
