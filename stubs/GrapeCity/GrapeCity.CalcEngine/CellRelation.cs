// Stand-in for GrapeCity.CalcEngine.CellRelation (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public enum CellRelation
    {
        AllRelative,
        CellToCell_ColumnToColumn,
        CellToCell_RowToRow,
        AbsoluteRow,
        AbsoluteColumn,
        None,
        Relative,
        Absolute,
        Full,
        Both,
        Row,
        Column,
    }
}
