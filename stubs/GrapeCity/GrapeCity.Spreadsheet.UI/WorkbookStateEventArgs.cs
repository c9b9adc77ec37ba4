// Stand-in for GrapeCity.Spreadsheet.UI.WorkbookStateEventArgs (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public class WorkbookStateEventArgs : global::GrapeCity.Spreadsheet.UI.StateEventArgs
    {
        public bool Style { get; set; }
        public bool Styles { get; set; }
        public bool ThemeColors { get; set; }
        public bool ThemeFonts { get; set; }
    }
}
