// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarModeChangedEventArgs (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class CalendarModeChangedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public CalendarModeChangedEventArgs(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode oldMode, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode newMode, global::System.Windows.RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            OldMode = oldMode;
            NewMode = newMode;
        }

        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode OldMode { get; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode NewMode { get; }
    }
}
