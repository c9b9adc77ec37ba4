// Stand-in for GrapeCity.Spreadsheet.UI.StateEventArgs (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    public class StateEventArgs : global::System.EventArgs
    {
        public global::GrapeCity.Spreadsheet.UI.StateType Type { get; set; }
    }
}
