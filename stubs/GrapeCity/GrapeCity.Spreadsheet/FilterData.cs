// Stand-in for GrapeCity.Spreadsheet.FilterData (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class FilterData
    {
        public global::GrapeCity.Spreadsheet.FilterDataType Type { get; set; }
        public static global::GrapeCity.Spreadsheet.FilterData CreateEmpty() => default!;
        public global::GrapeCity.Spreadsheet.IDateTimeFormatter DateTimeFormatter { get; set; }
        public string[] Texts { get; set; }
        public bool Blanks { get; set; }
        public global::GrapeCity.Spreadsheet.Fill[] Fills { get; set; }
        public global::GrapeCity.Spreadsheet.Color[] FontColors { get; set; }
        public bool IsMaximumItems { get; set; }
        public global::GrapeCity.Spreadsheet.CfIcon[] Icons { get; set; }
        public global::GrapeCity.Spreadsheet.FilterData.DateTimeItem[] DateValues { get; set; }
        public class DateTimeItem
        {
            public global::System.DateTime Value { get; set; }
            public global::System.Collections.Generic.IEnumerable<global::GrapeCity.Spreadsheet.IFormatter> GetFormatters() => default!;
        }
    }
}
