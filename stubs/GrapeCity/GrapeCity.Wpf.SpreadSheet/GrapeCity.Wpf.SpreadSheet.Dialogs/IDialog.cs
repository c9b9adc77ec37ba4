// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.IDialog (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public interface IDialog
    {
        object Value { get; set; }
        global::System.Windows.Window Owner { get; set; }
        bool ShowDialog(double x = default, double y = default);
        void Show(double x = default, double y = default);
        void Close();
    }
}
