// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateTextController (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class AlternateTextController
    {
        public void StopDisplayingTime() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IDocument Document { get; set; }
        public void UpdateText() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IHelperDigital HelperDigital { get; set; }
        internal AlternateTextController(global::GrapeCity.Windows.Views.FieldsEditor arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AlternateTextDocument arg1) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IDisplayController DisplayController { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IController Controller { get; set; }
        public void m_r() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_v p_v { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_u p_u { get; set; }
        public bool IsAlternateText(string value) => default!;
        public bool m_q(string arg0) => default!;
        public void Hide() { }
    }
}
