// Stand-in for GrapeCity.Spreadsheet.SortCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Clear and every SortBy overload return null rather than a built command, whatever arguments
    /// they get.
    /// </summary>
    public class SortCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public static global::GrapeCity.Spreadsheet.Commands.Command Clear(global::GrapeCity.Spreadsheet.Sort sort) => default!;
        public static global::GrapeCity.Spreadsheet.SortCommand SortBy(global::GrapeCity.Spreadsheet.Sort sort, global::GrapeCity.Spreadsheet.Reference range, int[] indexes, global::GrapeCity.Spreadsheet.SortOn[] sortOns, object[] values, global::GrapeCity.Spreadsheet.SortOrder[] orders, bool hasHeader, bool matchCase, global::GrapeCity.Spreadsheet.SortOrientation orientation) => default!;
        public static global::GrapeCity.Spreadsheet.SortCommand SortBy(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference range, int[] indexes, global::GrapeCity.Spreadsheet.SortOn[] sortOns, object[] values, global::GrapeCity.Spreadsheet.SortOrder[] orders, bool hasHeader, bool matchCase, global::GrapeCity.Spreadsheet.SortOrientation orientation) => default!;
        public static global::GrapeCity.Spreadsheet.SortCommand SortBy(global::GrapeCity.Spreadsheet.Sort sort, int index, global::GrapeCity.Spreadsheet.SortOn sortOn, object sortOnValue, global::GrapeCity.Spreadsheet.SortOrder order, global::GrapeCity.Spreadsheet.SortOrientation orientation) => default!;
        public static global::GrapeCity.Spreadsheet.SortCommand SortBy(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference range, object sortOnValue) => default!;
    }
}
