// Stand-in for GrapeCity.Wpf.SpreadSheet.CellStyleInfoCollection (class), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class CellStyleInfoCollection
    {
        public CellStyleInfoCollection(global::System.Windows.Controls.Control arg0) { }
    }
}
