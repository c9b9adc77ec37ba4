// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.Commands.SpreadCommandManager (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI.Commands
{
    public class SpreadCommandManager
    {
        public static void ExecuteRoutedCommand(global::System.Windows.Input.RoutedUICommand moveToDocumentEnd, global::System.Windows.FrameworkElement editor) { }
        public bool TranslateInput(global::System.Windows.FrameworkElement editingControl, global::System.Windows.Input.KeyEventArgs e, bool acceptsReturn) => default!;
        public void RegisterInputBinding(global::System.Windows.Input.InputBinding arg0) { }
        public SpreadCommandManager(global::GrapeCity.Wpf.SpreadSheet.BelnoRex arg0) { }
        public void InitializeNormalInputBinding() { }
        public void ExecuteCommand(global::GrapeCity.Wpf.SpreadSheet.UI.Commands.SpreadCommand delete, object clone, global::System.Windows.Input.KeyEventArgs e) { }
        public global::GrapeCity.Wpf.SpreadSheet.UI.Commands.IExecute Execute(object cmd) => default!;
    }
}
