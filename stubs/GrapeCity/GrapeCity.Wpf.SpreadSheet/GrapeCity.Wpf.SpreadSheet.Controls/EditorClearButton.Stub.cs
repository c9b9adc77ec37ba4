// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Controls.EditorClearButton, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    partial class EditorClearButton
    {
        public event global::System.EventHandler<global::System.Windows.RoutedEventArgs> Click;
    }
}
