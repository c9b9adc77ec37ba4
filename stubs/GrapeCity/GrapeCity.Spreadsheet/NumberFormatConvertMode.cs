// Stand-in for GrapeCity.Spreadsheet.NumberFormatConvertMode (enum) of the spreadsheet engine: the mode IFormatter.Parse takes; 015's cell types only pass it on.
namespace GrapeCity.Spreadsheet
{
    public enum NumberFormatConvertMode
    {
    }
}
