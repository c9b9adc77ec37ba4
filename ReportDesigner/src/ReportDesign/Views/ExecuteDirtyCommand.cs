/*
 * Always-enabled command that finds the MainWindow hosting its owner element and sets IsDirtied on
 * it; it does nothing when the owner is not inside a MainWindow.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ReportDesign.Views;

internal class ExecuteDirtyCommand(UIElement owner) : ICommand
{
    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter)
    {
        var window = Window.GetWindow(owner) as MainWindow;
        if (window == null)
            return;

        window.IsDirtied = true;
    }
}
