// Stand-in for GrapeCity.Spreadsheet.IUIManager (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IUIManager
    {
        void SheetActivateChanged();
        event global::System.Action<object, global::GrapeCity.Spreadsheet.UI.StateEventArgs> StateChanged;
        void NotifyDataChanged();
        event global::System.EventHandler<global::GrapeCity.Spreadsheet.Drawing.ShapeEventArgs> ShapeChanged;
    }
}
