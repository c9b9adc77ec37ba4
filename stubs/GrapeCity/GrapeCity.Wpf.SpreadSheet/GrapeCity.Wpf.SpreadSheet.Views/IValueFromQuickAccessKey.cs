// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.IValueFromQuickAccessKey (interface), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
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
