// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverSupport (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public interface IBackgroundHoverSupport
    {
        global::GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverManager HoverManager { get; set; }
        void Clear();
        void Highlight();
    }
}
