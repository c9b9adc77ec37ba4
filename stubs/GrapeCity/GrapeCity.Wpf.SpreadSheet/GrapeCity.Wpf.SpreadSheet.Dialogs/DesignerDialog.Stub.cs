// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Dialogs.DesignerDialog, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    partial class DesignerDialog
    {
        public T FindChild<T>(string arg0) => default!;
    }
}
