// Stand-in for GrapeCity.Spreadsheet.DataRestrictions (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum DataRestrictions
    {
        None,
        InvalidDate,
        ExternalReference,
        RanagesOrArrays,
        MultiSheet,
        InvalidReference,
        NameNotFound,
        ListStringTooLong,
        InvalidNumericValue,
        NotIntegerNumber,
        InvalidDateTimeValue,
        NumberSmallZero,
        ValueEmpty,
    }
}
