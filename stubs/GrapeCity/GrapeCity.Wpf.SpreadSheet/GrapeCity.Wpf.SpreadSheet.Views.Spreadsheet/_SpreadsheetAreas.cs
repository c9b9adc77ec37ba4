// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet._SpreadsheetAreas (enum), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public enum _SpreadsheetAreas
    {
        Corner,
        ColumnHeader,
        RowHeader,
        HorizontalOutline,
        VerticalOutline,
        Column,
        Row,
        Window,
        Panes,
        Pane,
        HorizontalPane,
        VerticalPane,
        TabStrip,
        TabStripButton,
        TabStripResizer,
        HorizontalScrollBars,
        HorizontalScrollBar,
        VerticalScrollBars,
        VerticalScrollBar,
    }
}
