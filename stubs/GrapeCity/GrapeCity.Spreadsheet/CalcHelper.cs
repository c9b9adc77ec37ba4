// Stand-in for GrapeCity.Spreadsheet.CalcHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CalcHelper
    {
        public static bool IsNumericValue(object cellValue) => default!;
        public static bool TryToDate(double result, bool arg1, bool arg2, out object date) { date = default!; return default!; }
        public static global::GrapeCity.Spreadsheet.IToDate ToDate(double doubleValue, bool date1904, object excelDateTimeCompatible) => default!;
    }
}
