// Stand-in for GrapeCity.Spreadsheet.RelayCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class RelayCommand<T> : global::System.Windows.Input.ICommand
    {
        public RelayCommand(global::System.Action<object> arg0) { }
        bool global::System.Windows.Input.ICommand.CanExecute(object parameter) => default!;
        void global::System.Windows.Input.ICommand.Execute(object parameter) { }
        event global::System.EventHandler global::System.Windows.Input.ICommand.CanExecuteChanged { add { } remove { } }
    }
}
