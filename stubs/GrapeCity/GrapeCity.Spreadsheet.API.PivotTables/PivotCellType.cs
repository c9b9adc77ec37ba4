// Stand-in for GrapeCity.Spreadsheet.API.PivotTables.PivotCellType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.API.PivotTables
{
    public enum PivotCellType
    {
        ColumnGrandTotal,
        RowGrandTotal,
        SubtotalLabel,
        ColumnLabels,
        RowLabels,
        DataField,
        DataLabels,
        PivotItem,
        Subtotal,
        CustomSubtotal,
        DataBodyArea,
        Value,
        DataPivotField,
        GrandTotal,
        PivotField,
        FieldHeader,
        FieldItem,
        Grand,
    }
}
