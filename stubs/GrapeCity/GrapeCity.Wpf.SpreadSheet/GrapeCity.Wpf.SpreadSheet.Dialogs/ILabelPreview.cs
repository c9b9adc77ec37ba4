// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.ILabelPreview (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public interface ILabelPreview
    {
        global::System.Windows.Visibility Visibility { get; set; }
        string Content { get; set; }
    }
}
