// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.IDisplayRowLayoutItems (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views
{
    internal interface IDisplayRowLayoutItems
    {
        global::GrapeCity.Wpf.SpreadSheet.Views.LayoutItem[] this[int paneRow] { get; set; }
    }
}
