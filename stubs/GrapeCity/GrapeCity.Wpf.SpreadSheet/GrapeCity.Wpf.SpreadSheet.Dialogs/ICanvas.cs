// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.ICanvas (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public interface ICanvas
    {
        global::System.Windows.Thickness Margin { get; set; }
        double Width { get; set; }
        double Height { get; set; }
    }
}
