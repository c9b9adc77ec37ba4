// Stand-in for DevComponents.WpfEditors.MonthCalendarDayLabel (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class MonthCalendarDayLabel : global::System.Windows.Controls.Primitives.ToggleButton
    {
        public global::System.DateTime Date { get; set; }
        public bool IsToday { get; set; }
        public static readonly global::System.Windows.DependencyProperty IsTodayProperty = global::System.Windows.DependencyProperty.Register("IsToday", typeof(object), typeof(MonthCalendarDayLabel));
        public bool IsTrailing { get; set; }
        public static bool IsWeekend(global::System.DateTime d1) => default!;
        public bool Selectable { get; set; }
        public static readonly global::System.Windows.DependencyProperty SelectableProperty = global::System.Windows.DependencyProperty.Register("Selectable", typeof(object), typeof(MonthCalendarDayLabel));
    }
}
