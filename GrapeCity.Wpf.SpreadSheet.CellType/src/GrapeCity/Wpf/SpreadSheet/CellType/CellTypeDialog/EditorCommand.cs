/*
 * Adapts a pair of handler delegates to WPF's ICommand. CanExecute and Execute pass the stored
 * Target control and the command parameter to those handlers. Without a can-execute handler the
 * command is never available, and without an execute handler Execute does nothing.
 * CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF re-queries
 * availability on its own schedule, and OnCommandCanExecutedChanged forces a re-query.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Security;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog {
  public class EditorCommand : ICommand {
    private string _text;
    private string _name;
    private System.Type _ownerType;
    private System.Windows.Controls.UserControl _target;
    private global::CanExecuteHandler _canExecuteHandler;
    private ExecuteHandler _executedHandler;

    /// <summary>
    /// Rejects a null text, a null or empty name and a null owner type. Either handler may be null.
    /// </summary>
    internal EditorCommand(string text, string name, System.Type ownerType, global::CanExecuteHandler canExecuteHandler, ExecuteHandler executedHandler) {
      if (text == null) {
        throw new ArgumentNullException("text");
      }
      if (name == null) {
        throw new ArgumentNullException("name");
      }
      if (name.Length == 0) {
        throw new ArgumentException("ArgumentException.StringEmpty");
      }
      if (ownerType == (Type)null) {
        throw new ArgumentNullException("ownerType");
      }
      Name = name;
      OwnerType = ownerType;
      Text = text;
      CanExecuteHandler = canExecuteHandler;
      ExecutedHandler = executedHandler;
    }

    public string Name {
      get {
        return _name;
      }
      set {
        _name = value;
      }
    }

    internal System.Type OwnerType {
      get {
        return _ownerType;
      }
      private set {
        _ownerType = value;
      }
    }

    public string Text {
      get {
        return _text;
      }
      set {
        // Text stays non-null after construction as well.
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        _text = value;
      }
    }

    internal System.Windows.Controls.UserControl Target {
      get {
        return _target;
      }
      set {
        _target = value;
      }
    }

    private global::CanExecuteHandler CanExecuteHandler {
      get {
        return _canExecuteHandler;
      }
      set {
        _canExecuteHandler = value;
      }
    }

    private ExecuteHandler ExecutedHandler {
      get {
        return _executedHandler;
      }
      set {
        _executedHandler = value;
      }
    }

    public bool CanExecute(object parameter) {
      // Short-circuits, so a null handler yields false without being invoked.
      return CanExecuteHandler != null
          && CanExecuteHandler(Target, parameter);
    }

    public void Execute(object parameter) {
      if (ExecutedHandler != null) {
        ExecutedHandler(Target, parameter);
      }
    }

    public event EventHandler CanExecuteChanged {
      add {
        // Subscribers join the global RequerySuggested event rather than a per-command one, so
        // they are notified whenever WPF suggests a requery for any command.
        System.Windows.Input.CommandManager.RequerySuggested += value;
      }
      remove {
        System.Windows.Input.CommandManager.RequerySuggested -= value;
      }
    }

    public static void OnCommandCanExecutedChanged() {
      // Call this after a change that the handlers' checks depend on, so bound controls refresh
      // their enabled state.
      System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }
  }
}
