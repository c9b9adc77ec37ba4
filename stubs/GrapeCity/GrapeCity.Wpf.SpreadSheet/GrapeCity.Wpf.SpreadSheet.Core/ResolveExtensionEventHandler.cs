// Stand-in for GrapeCity.Wpf.SpreadSheet.Core.ResolveExtensionEventHandler (delegate), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Core
{
    public delegate object ResolveExtensionEventHandler(object sender, global::GrapeCity.Wpf.SpreadSheet.Core.ResolveExtensionEventArgs e);
}
