using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views
{
    /// <summary>
    /// A ribbon command that can be run directly and told to re-evaluate its state.
    /// </summary>
    internal interface IInvokableCommand : ICommand, IInvokableCanExecuteChanged
    {
    }
}
