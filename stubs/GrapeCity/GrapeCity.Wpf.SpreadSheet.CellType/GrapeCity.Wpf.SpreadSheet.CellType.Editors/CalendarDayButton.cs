// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarDayButton (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class CalendarDayButton : global::System.Windows.Controls.Button
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DayInfo DayInfo { get; set; }
        public int Index { get; set; }
        public void RestoreVisibility() { }
        public void ClearIsSelected() { }
        public void SetIsSelected(bool isSelected) { }
        public void SetDayInfo(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarInfo arg0) { }
    }
}
