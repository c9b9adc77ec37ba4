// Stand-in for GrapeCity.Spreadsheet.DataValidationType (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum DataValidationType
    {
        None,
        List,
        WholeNumber,
        Decimal,
        Date,
        Time,
        TextLength,
        Custom,
    }
}
