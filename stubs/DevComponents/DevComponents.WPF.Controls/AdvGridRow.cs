// Stand-in for DevComponents.WPF.Controls.AdvGridRow (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvGridRow : global::DevComponents.WPF.Controls.AdvRowControl
    {
        public AdvGridRow(global::DevComponents.WPF.Controls.AdvGrid owner) { ParentTable = owner; }
        public static readonly global::System.Windows.ComponentResourceKey CellSelectedHeaderForegroundKey = new global::System.Windows.ComponentResourceKey(typeof(AdvGridRow), "CellSelectedHeaderForegroundKey");
        public void DoSelect() { }
        public global::DevComponents.WPF.Controls.ElementFactory ElementFactory { get; set; }
        /// <summary>
        /// Always None in this stub, whatever is selected, while the control reports the row's
        /// actual selection state; DoSelect and PrepareHeader likewise do nothing here.
        /// </summary>
        public global::DevComponents.WPF.Controls.AdvRowControl.RowSelectionState GetSelectionState() => default!;
        public global::System.Windows.UIElement HeaderControl { get; set; }
        public static readonly global::System.Windows.ComponentResourceKey HighlightHeaderForegroundKey = new global::System.Windows.ComponentResourceKey(typeof(AdvGridRow), "HighlightHeaderForegroundKey");
        public void PrepareHeader(global::DevComponents.WPF.Controls.AdvGrid _Owner, object item) { }
        public static readonly global::System.Windows.ComponentResourceKey RowSelectedHeaderForegroundKey = new global::System.Windows.ComponentResourceKey(typeof(AdvGridRow), "RowSelectedHeaderForegroundKey");
        public static readonly global::System.Windows.ComponentResourceKey SelectedInactiveForegroundKey = new global::System.Windows.ComponentResourceKey(typeof(AdvGridRow), "SelectedInactiveForegroundKey");
        public void SetDefaultHeaderContent() { }
    }
}
