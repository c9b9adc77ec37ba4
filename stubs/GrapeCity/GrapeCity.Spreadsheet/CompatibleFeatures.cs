// Stand-in for GrapeCity.Spreadsheet.CompatibleFeatures (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CompatibleFeatures
    {
        public static bool IsModernControl { get; set; }
        public bool AutoRowHeight { get; set; }
        public bool CellOverflow { get; set; }
    }
}
