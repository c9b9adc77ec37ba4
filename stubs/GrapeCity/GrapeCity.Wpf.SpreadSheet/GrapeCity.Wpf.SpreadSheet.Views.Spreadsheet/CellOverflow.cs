// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.CellOverflow (enum), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public enum CellOverflow
    {
        Clip,
        Overflow,
        TopMost,
        None,
    }
}
