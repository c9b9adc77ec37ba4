// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ClickDateEventArgs (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ClickDateEventArgs : global::System.Windows.RoutedEventArgs
    {
        public ClickDateEventArgs(global::System.DateTime startDate, global::System.Windows.RoutedEvent clickDateEvent, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar arg2) { }
    }
}
