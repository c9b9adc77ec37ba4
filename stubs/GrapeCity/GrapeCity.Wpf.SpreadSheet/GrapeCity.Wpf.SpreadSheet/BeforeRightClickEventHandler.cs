// Stand-in for GrapeCity.Wpf.SpreadSheet.BeforeRightClickEventHandler (delegate), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Valrebex.WPF.Views; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public delegate void BeforeRightClickEventHandler(object sender, global::GrapeCity.Wpf.SpreadSheet.BeforeRightClickEventArgs e);
}
