// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSelection (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class DateSelection : global::DateRangeCollection
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar p_t { get; set; }
        public bool p_bai { get; set; }
        public void m_baf() { }
        public void m_bag() { }
        public void m_bah() { }
        public void m_bf() { }
        public bool IsChanging { get; set; }
        public void BeginChange() { }
        public void CancelChange() { }
        public void EndChange() { }
        public DateSelection(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar arg0) { }
        public void Refresh() { }
    }
}
