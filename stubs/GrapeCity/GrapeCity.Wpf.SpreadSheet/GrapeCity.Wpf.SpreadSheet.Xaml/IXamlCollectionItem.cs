// Stand-in for GrapeCity.Wpf.SpreadSheet.Xaml.IXamlCollectionItem (interface), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Xaml
{
    public interface IXamlCollectionItem
    {
        int Index { get; }
        void Attach(global::GrapeCity.Spreadsheet.Worksheet worksheet);
        global::GrapeCity.Spreadsheet.Worksheet _worksheet { get; set; }
        global::GrapeCity.Spreadsheet.IRange _range { get; set; }
    }
}
