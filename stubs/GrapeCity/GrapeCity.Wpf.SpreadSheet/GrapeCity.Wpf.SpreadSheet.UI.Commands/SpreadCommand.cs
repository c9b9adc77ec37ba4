// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.Commands.SpreadCommand (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI.Commands
{
    public class SpreadCommand : global::System.Windows.Input.ICommand
    {
        public SpreadCommand(string arg0, global::System.Func<object, global::GrapeCity.Wpf.SpreadSheet.BelnoRex, bool> autoSortAvailableCanExecute = default, global::System.Action<object, global::GrapeCity.Wpf.SpreadSheet.BelnoRex> sortSelectionCommandExecute = default, global::System.Func<object, global::GrapeCity.Wpf.SpreadSheet.BelnoRex, global::GrapeCity.Spreadsheet.Commands.Command> getDeleteCommand = default) { }
        public bool CanExecute(object parameter, global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread) => default!;
        public void Execute(object parameter, global::GrapeCity.Wpf.SpreadSheet.BelnoRex targetSpread) { }
        protected virtual bool CanExecuteCore(object parameter, global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread) => default!;
        protected virtual void ExecuteCore(object parameter, global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread) { }
        public bool IncludeShapes { get; set; }
        bool global::System.Windows.Input.ICommand.CanExecute(object parameter) => default!;
        void global::System.Windows.Input.ICommand.Execute(object parameter) { }
        event global::System.EventHandler global::System.Windows.Input.ICommand.CanExecuteChanged { add { } remove { } }
    }
}
