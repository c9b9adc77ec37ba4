// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.ImageCellType (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType (BuiltinCellTypeBase) and the report designer (ReportDesigner, which names it in this namespace and matches it as a cell type); not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public class ImageCellType : global::GrapeCity.Spreadsheet.ICellType
    {
        object global::GrapeCity.Spreadsheet.ICellType.Parse(string str) => default!;
        global::GrapeCity.Spreadsheet.IFormatter global::GrapeCity.Spreadsheet.ICellType.GetFormatter(global::System.Globalization.CultureInfo culture) => default!;
        global::GrapeCity.Spreadsheet.NumberFormat global::GrapeCity.Spreadsheet.ICellType.ToNumberFormat() => default!;
    }
}
