// Stand-in for GrapeCity.Spreadsheet.PredefinedNumberFormats (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum PredefinedNumberFormats
    {
        Decimal,
        Number = Decimal,
        Currency,
        Accounting,
        ShortDate,
        LongDate,
        Time,
        Percentage,
        Fraction,
        Scientific,
        Text,
        PhoneNumber,
        Time24,
    }
}
