// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.IMouseDownIconCommand (interface), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    internal interface IMouseDownIconCommand
    {
        void Execute(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread);
        bool CanExecute(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ConsumerInfo info);
    }
}
