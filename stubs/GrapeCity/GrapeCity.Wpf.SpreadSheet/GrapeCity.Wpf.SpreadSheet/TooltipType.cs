// Stand-in for GrapeCity.Wpf.SpreadSheet.TooltipType (enum), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public enum TooltipType
    {
        ChartElement,
        Others,
    }
}
