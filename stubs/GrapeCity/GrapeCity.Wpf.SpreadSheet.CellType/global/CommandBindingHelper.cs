// Stand-in for CommandBindingHelper (class) of the maker's input-control library: creates the editors' routed commands on first use and registers
// their class command bindings and key gestures with WPF's CommandManager.
#nullable disable
using System;
using System.Windows.Input;

internal static class CommandBindingHelper
{
    public static RoutedUICommand Command(ref RoutedUICommand command, string text, string name, Type ownerType)
        => command ??= new RoutedUICommand(text ?? name, name, ownerType);

    public static RoutedUICommand EnsureCommand(ref RoutedUICommand command, string text, string name, Type ownerType)
        => Command(ref command, text, name, ownerType);

    public static InputGesture CreateKeyGesture(Key key, ModifierKeys modifiers) => new KeyGesture(key, modifiers);

    /// <summary>A gesture from its text (as "Ctrl+Delete"); null when the text is missing or is no key gesture.</summary>
    public static KeyGesture ParseKeyGesture(string gesture, string displayString)
    {
        if (string.IsNullOrEmpty(gesture)) return null;
        try
        {
            var parsed = new KeyGestureConverter().ConvertFromInvariantString(gesture) as KeyGesture;
            return parsed == null || string.IsNullOrEmpty(displayString) ? parsed : new KeyGesture(parsed.Key, parsed.Modifiers, displayString);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or FormatException)
        {
            return null;
        }
    }

    public static InputGesture CreateKeyGesture(string gesture, string displayString) => ParseKeyGesture(gesture, displayString);

    /// <summary>Registers the handlers of a command for every instance of the type, and the gestures that invoke it.</summary>
    public static void RegisterCommandHandler(Type ownerType, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, params InputGesture[] gestures)
    {
        if (command == null) return;
        CommandManager.RegisterClassCommandBinding(ownerType, canExecute == null ? new CommandBinding(command, executed) : new CommandBinding(command, executed, canExecute));
        if (gestures == null) return;
        foreach (var gesture in gestures)
            if (gesture != null) CommandManager.RegisterClassInputBinding(ownerType, new InputBinding(command, gesture));
    }

    public static void RegisterCommandHandler(Type ownerType, ICommand command, Key key, ModifierKeys modifiers, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        => RegisterCommandHandler(ownerType, command, executed, canExecute, new KeyGesture(key, modifiers));

    public static void RegisterCommand(Type ownerType, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, params InputGesture[] gestures)
        => RegisterCommandHandler(ownerType, command, executed, canExecute, gestures);

    public static void RegisterCommandBinding(Type ownerType, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, params InputGesture[] gestures)
        => RegisterCommandHandler(ownerType, command, executed, canExecute, gestures);

    public static void RegisterClassCommandBinding(Type ownerType, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, params InputGesture[] gestures)
        => RegisterCommandHandler(ownerType, command, executed, canExecute, gestures);

    public static void RegisterClassCommandHandler(Type ownerType, ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, params InputGesture[] gestures)
        => RegisterCommandHandler(ownerType, command, executed, canExecute, gestures);

    public static void RegisterClassCommandHandler(Type ownerType, ICommand command, Key key, ModifierKeys modifiers, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        => RegisterCommandHandler(ownerType, command, key, modifiers, executed, canExecute);

    public static void AddClassCommandBinding(Type ownerType, ICommand command, Key key, ModifierKeys modifiers, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        => RegisterCommandHandler(ownerType, command, key, modifiers, executed, canExecute);

    public static void RegisterCommandHandler(Type ownerType, ICommand command, ExecutedRoutedEventHandler executed, params InputGesture[] gestures)
        => RegisterCommandHandler(ownerType, command, executed, null, gestures);

    public static void RegisterCommandHandler(Type ownerType, ICommand command, Key key, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        => RegisterCommandHandler(ownerType, command, key, ModifierKeys.None, executed, canExecute);

    /// <summary>Runs a routed command on a target when it can run there.</summary>
    public static void ExecuteCommand(RoutedCommand command, object parameter, System.Windows.IInputElement target)
    {
        if (command != null && command.CanExecute(parameter, target)) command.Execute(parameter, target);
    }
}
