// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.IMouseDownIconCommand (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal interface IMouseDownIconCommand
    {
        void Execute(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread);
        bool CanExecute(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ConsumerInfo info);
    }
}
