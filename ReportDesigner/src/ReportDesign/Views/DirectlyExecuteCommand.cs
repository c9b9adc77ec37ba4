/*
 * Wraps a SpreadCommand as a WPF ICommand tied to one BelnoRex instance. CanExecute and Execute
 * forward the parameter plus that instance, Execute then focuses it unless isSpreadFocus is false,
 * and InvalidateState raises CanExecuteChanged with null sender and arguments.
 */
using System;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;

namespace ReportDesign.Views;

internal class DirectlyExecuteCommand(SpreadCommand spreadCommand, BelnoRex spread, bool isSpreadFocus = true)
    : ICommand, IInvokableCanExecuteChanged, IInvokableCommand
{
    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter)
    {
        return spreadCommand.CanExecute(parameter, spread);
    }

    public void Execute(object? parameter)
    {
        spreadCommand.Execute(parameter, spread);

        if (!isSpreadFocus)
            return;

        Keyboard.Focus(spread);
    }

    public void InvalidateState()
    {
        CanExecuteChanged?.Invoke(null, null);
    }
}
