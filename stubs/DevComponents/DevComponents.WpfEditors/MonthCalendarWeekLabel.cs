// Stand-in for DevComponents.WpfEditors.MonthCalendarWeekLabel (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class MonthCalendarWeekLabel : global::System.Windows.Controls.ContentControl
    {
    }
}
