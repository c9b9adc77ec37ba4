// Stand-in for DevComponents.WpfEditors.Primitives.EditorGroup (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors.Primitives
{
    public class EditorGroup : global::System.Windows.Controls.Control
    {
        /// <summary>The parts of the group (input box and buttons) in display order.</summary>
        public global::System.Collections.ObjectModel.ObservableCollection<global::System.Windows.UIElement> Items { get; } = new();
        public bool FocusFirstInput() => default!;
    }
}
