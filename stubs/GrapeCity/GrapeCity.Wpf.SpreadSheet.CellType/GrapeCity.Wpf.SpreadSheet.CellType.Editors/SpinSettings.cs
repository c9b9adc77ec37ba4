// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinSettings (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class SpinSettings : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinController
    {
        public global::System.TimeSpan p_axz { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSpinMode p_axy { get; set; }
    }
}
