// Stand-in for GrapeCity.Wpf.SpreadSheet.CellTypes.IContextMenuProvider (interface), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellTypes
{
    public interface IContextMenuProvider
    {
        global::System.Windows.Controls.ContextMenu GetContextMenu();
    }
}
