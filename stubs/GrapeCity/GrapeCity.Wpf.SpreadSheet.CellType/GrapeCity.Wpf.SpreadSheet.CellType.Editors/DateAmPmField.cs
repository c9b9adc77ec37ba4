// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateAmPmField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DateAmPmField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateInputField
    {
        public static readonly global::System.Windows.DependencyProperty AMDesignatorProperty = global::System.Windows.DependencyProperty.RegisterAttached("AMDesignator", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateAmPmField));
        public static readonly global::System.Windows.DependencyProperty PatternProperty = global::System.Windows.DependencyProperty.RegisterAttached("Pattern", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateAmPmField));
        public static readonly global::System.Windows.DependencyProperty PMDesignatorProperty = global::System.Windows.DependencyProperty.RegisterAttached("PMDesignator", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateAmPmField));
        public DateAmPmField(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AmPmPattern abbreviatedAmPmDesignator = default, string arg1 = default, string arg2 = default) { }
        internal override global::CalendarHostBase CreateValueHolder() => default!;
    }
}
