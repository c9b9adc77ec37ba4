// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateTextDocument (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface AlternateTextDocument
    {
        bool IsAlternateTextActive { get; }
        void ClearAlternateText();
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateText AlternateTextSource { get; }
        // named so by the number editor; the documents of GrapeCity.Wpf.SpreadSheet.CellType declare no such members, so these answer "not active" and do nothing
        bool IsActive => false;
        void Detach() { }
    }
}
