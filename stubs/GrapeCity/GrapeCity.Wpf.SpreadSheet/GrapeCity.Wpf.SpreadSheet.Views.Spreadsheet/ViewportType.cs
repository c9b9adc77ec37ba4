// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType (enum), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public enum ViewportType
    {
        RowHeader,
        Cell,
        ColumnHeader,
        World,
        Default,
        Cells,
        Corner,
    }
}
