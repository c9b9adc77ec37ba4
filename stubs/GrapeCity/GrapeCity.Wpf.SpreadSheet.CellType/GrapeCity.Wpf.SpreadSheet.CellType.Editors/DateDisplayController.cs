// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateDisplayController (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DateDisplayController : global::DisplayController2
    {
        internal DateDisplayController(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateTimeFieldsEditor arg0) { }
        public bool IsTextStateActive { get; set; }
    }
}
