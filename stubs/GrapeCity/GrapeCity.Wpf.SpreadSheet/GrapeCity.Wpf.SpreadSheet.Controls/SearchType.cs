// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.SearchType (enum), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public enum SearchType
    {
        None,
        All,
        Year,
        Month,
        Date,
        Hour,
        Minute,
        Second,
    }
}
