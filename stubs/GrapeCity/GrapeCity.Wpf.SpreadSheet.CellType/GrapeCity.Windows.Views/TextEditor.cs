// Stand-in for GrapeCity.Windows.Views.TextEditor (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Views
{
    internal class TextEditor : global::GrapeCity.Windows.Views.TextEditorBase
    {
        public global::System.Windows.SizeChangedEventHandler OnContentSizeChanged { get; set; }
        public static void RegisterTextBoxCommandHandlers(global::System.Type @type) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox TextBox { get; set; }
        public void SyncUpdateDecoratorVisual() { }
        public void ProcessPendingNavigationCommand(int inputStartPosition, global::System.Windows.Input.RoutedCommand lastCommand) { }
        public void OnInputContainerTextChanged(global::System.Windows.Controls.TextChangedEventArgs e) { }
        public void OnInputContainerSelectionChanged() { }
        public void OnInputContainerMouseDown() { }
        public void OnInputContainerMouseMove(global::System.Windows.Input.MouseEventArgs e) { }
        public void OnInputContainerMouseLeave() { }
        public static bool IsForwardNavigationCommand(global::System.Windows.Input.RoutedCommand command) => default!;
        public static bool IsBackwardNavigationCommand(global::System.Windows.Input.RoutedCommand command) => default!;
        public bool IsTextInputCompleted { get; set; }
        public static bool IsDeleteCommand(global::System.Windows.Input.RoutedCommand command) => default!;
        public void ProcessDeleteCommandDuringTextInput(global::System.Windows.Input.RoutedCommand command) { }
        public void OnInputContainerKeyboardFocusChanged(global::System.Windows.DependencyPropertyChangedEventArgs e) { }
        public void OnInputContainerKeyDown(global::System.Windows.Input.KeyEventArgs e) { }
        public void OnContentAlignmentChanged() { }
        public bool MultiLine { get; set; }
        public void OnTextWrappingChanged() { }
    }
}
