// Stand-in for GrapeCity.Spreadsheet.NumberFormatConvertMode (enum) of the spreadsheet engine: the mode IFormatter.Parse takes; the cell types of GrapeCity.Wpf.SpreadSheet.CellType only pass it on.
namespace GrapeCity.Spreadsheet
{
    public enum NumberFormatConvertMode
    {
    }
}
