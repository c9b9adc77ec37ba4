// Stand-in for GrapeCity.Wpf.SpreadSheet.Core.ResolveExtensionEventHandler (delegate), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Core
{
    public delegate object ResolveExtensionEventHandler(object sender, global::GrapeCity.Wpf.SpreadSheet.Core.ResolveExtensionEventArgs e);
}
