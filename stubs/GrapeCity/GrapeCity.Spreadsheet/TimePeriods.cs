// Stand-in for GrapeCity.Spreadsheet.TimePeriods (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum TimePeriods
    {
        Today,
        Yesterday,
        Last7Days,
        ThisWeek,
        LastWeek,
        LastMonth,
        Tomorrow,
        NextWeek,
        NextMonth,
        ThisMonth,
    }
}
