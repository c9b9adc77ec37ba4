/*
 * Connects the ribbon's conditional-formatting actions to the spreadsheet and supplies two helpers
 * for ribbon controls. The spread command bindings enable their rule commands only when a main
 * spread exists and its active sheet has a selection. The plain ICommand classes take a tuple
 * parameter and open the built-in conditional formatting dialog, owned by the window that hosts
 * the control passed in. BaseComboBox keeps a backup of its text so Escape can restore it, and
 * runs its Command on Enter. ButtonCommandHelper is an attached property that keeps one connector
 * in a Fluent button's Tag, which forwards clicks to the command and refreshes IsEnabled when
 * CanExecute changes.
 */
using System.Windows;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using Fluent;
using ReportDesign.Controls;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using System;
using GrapeCity.Spreadsheet.Data;
using System.Drawing;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet.UI;

namespace ReportDesign.Views
{
  internal class AddDataBarRuleCommandBinding : SpreadCommandBinding
  {
    public AddDataBarRuleCommandBinding()
    {
      base.Command = DesignerCommands.AddDataBarRuleCommand;
    }

    /// <summary>
    /// Enabled only when the active sheet's view reports at least one selected range; with no main
    /// spread the command stays disabled.
    /// </summary>
    protected override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      BelnoRex mainSpread = SpreadUtility.GetMainSpread();
      if (mainSpread != null)
      {
        e.CanExecute = (mainSpread.Workbook.ActiveSheet as Worksheet).View.SelectionCount > 0;
      }
      else
      {
        e.CanExecute = false;
      }
    }

    protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ConditionalFormatMenuItems.DataBarInfo parameter = e.Parameter as ConditionalFormatMenuItems.DataBarInfo;

      var color = System.Windows.Media.Color.FromRgb(99, 142, 198);
      var isGradient = false;

      if (parameter == null) return;

      color = parameter.color;
      isGradient = parameter.isGradient;
    }
  }
  /// <summary>
  /// Always executable; the parameter must be a Tuple of the calling UserControl, the condition
  /// type and the operator.
  /// </summary>
  internal class AddHightLightCellsRuleCommand : ICommand
  {
    /// <summary>
    /// Required by ICommand; CanExecute returns a constant, so nothing here raises this event.
    /// </summary>
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }
    public void Execute(object parameter)
    {
      var p = parameter as Tuple<UserControl, FormatConditionType, FormatConditionOperator>;
      // Window.GetWindow walks up from the control to its host window, and the cast requires that
      // window to be a MainWindow; its MainSpread is the target, and the same window becomes the
      // dialog owner.
      IDialog dialog = BuiltInDialogs.ConditionalFormatting(((MainWindow)Window.GetWindow(p.Item1)).MainSpread, false, p.Item2, p.Item3);
      dialog.Owner = Window.GetWindow(p.Item1);
      dialog.Show();
    }
  }
  internal class AddIconSetRuleCommandBinding : SpreadCommandBinding
  {
    public AddIconSetRuleCommandBinding()
    {
      base.Command = DesignerCommands.AddIconSetRule;
    }

    protected override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      BelnoRex mainSpread = SpreadUtility.GetMainSpread();
      if (mainSpread != null)
      {
        e.CanExecute = (mainSpread.Workbook.ActiveSheet as Worksheet).View.SelectionCount > 0;
      }
      else
      {
        e.CanExecute = false;
      }
    }

    protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      IconSetType iconSetType = (IconSetType)e.Parameter;
    }
  }
  internal class AddThreeColorRuleCommandBinding : SpreadCommandBinding
  {
    public AddThreeColorRuleCommandBinding()
    {
      base.Command = DesignerCommands.AddThreeColorRuleCommand;
    }

    protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      BuiltInThreeColorType colorType = (BuiltInThreeColorType)e.Parameter;
    }
  }
  /// <summary>
  /// Parameter must be Tuple&lt;BelnoRex, bool, TopBottom, bool&gt;; its last three items go
  /// to the Top10 dialog after the type and operator.
  /// </summary>
  internal class AddTopBottmRuleCommand : ICommand
  {
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      return true;
    }
    public void Execute(object parameter)
    {
      var p = parameter as Tuple<BelnoRex, bool, TopBottom, bool>;
      // Type and operator are fixed to Top10 and Equal; the tuple's spread supplies the dialog's
      // target and, through GetWindow, its owner.
      IDialog dialog = BuiltInDialogs.ConditionalFormatting(p.Item1, false, FormatConditionType.Top10, FormatConditionOperator.Equal, p.Item2, p.Item3, p.Item4);
      dialog.Owner = Window.GetWindow(p.Item1);
      dialog.Show();
    }
  }
  internal class AddTwoColorRuleCommandBinding : SpreadCommandBinding
  {
    public AddTwoColorRuleCommandBinding()
    {
      base.Command = DesignerCommands.AddTwoColorRuleCommand;
    }

    protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      BuiltInTwoColorType colorType = (BuiltInTwoColorType)e.Parameter;
    }
  }

  class BaseComboBox:Fluent.ComboBox
  {

    /// <summary>
    /// Run with Parameter when Enter is pressed; when null, Enter falls through to the Fluent combo
    /// box's own key handling.
    /// </summary>
    public DirectlyExecuteCommand Command;

    /// <summary>
    /// True only while Command.Execute runs for an Enter press; exposed through IsChanging.
    /// </summary>
    private bool _isChanging;


    internal bool IsChanging
    {
      get { return _isChanging; }
      set { _isChanging = value; }
    }

    /// <summary>
    /// Passed to Command on Enter; null unless a subclass overrides it.
    /// </summary>
    protected virtual object Parameter { get; }

    /// <summary>
    /// Up and Down are always consumed here; Tab, Escape, and Enter without a command still reach
    /// the base handler after the branches below.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Tab:
          // Tab on an empty box with no selection restores the backup text; otherwise the current
          // text becomes the new backup.
          if (SelectedIndex == -1 && string.IsNullOrEmpty(Text))
            Text = _backUpText;
          else
            _backUpText = Text;
          break;
        case Key.Enter:
          if (Command != null)
          {
            _isChanging = true;
            Command.Execute(Parameter);
            e.Handled = true;
            _isChanging = false;
            return;
          }
          break;
        case Key.Escape:
          Text = _backUpText;
          break;
        // Up and Down clamp at the ends: with 5 items, Up at index 0 stays at 0, Up with nothing
        // selected jumps to index 4, and Down at index 4 stays there.
        case Key.Up:
          if (SelectedIndex == 0)
          {
            e.Handled = true;
            return;
          }
          if (SelectedIndex < 0)
          {
            SelectedIndex = Items.Count - 1;
            e.Handled = true;
            return;
          }
          SelectedIndex--;
          e.Handled = true;
          return;
        case Key.Down:
          // With no items, Count - 1 is -1, so Down is consumed here because -1 >= -1 and the
          // selection never changes.
          if (SelectedIndex >= Items.Count - 1)
          {
            e.Handled = true;
            return;
          }
          if (SelectedIndex < 0)
          {
            SelectedIndex = 0;
            e.Handled = true;
            return;
          }
          SelectedIndex++;
          e.Handled = true;
          return;
      }
      base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// When true, selection changes are stopped before the base class, so the SelectionChanged
    /// event is not raised; as a bool field it starts false.
    /// </summary>
    [System.ComponentModel.DefaultValue(false)]
    public bool InSilentMode;

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {

      // Selection changes are also stopped while the box is not inside any Window.
      if (InSilentMode || Window.GetWindow(this) == null)
        return;
      base.OnSelectionChanged(e);
    }
    /// <summary>
    /// Last committed text: refreshed on focus, on drop-down opening and on Tab, and written back
    /// by Escape.
    /// </summary>
    internal string _backUpText;

    protected override void OnGotFocus(RoutedEventArgs e)
    {
      _backUpText = Text;
      base.OnGotFocus(e);
    }

    protected override void OnDropDownOpened(EventArgs e)
    {
      _backUpText = Text;
      base.OnDropDownOpened(e);
    }
  }
  /// <summary>
  /// The connector is stored in the button's Tag, so Tag cannot hold anything else on buttons that
  /// use this property.
  /// </summary>
  class ButtonCommandHelper
  {
    public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command",
                typeof(ICommand), typeof(ButtonCommandHelper), new PropertyMetadata(CommandPropertyChanged));

    public static ICommand GetCommand(DependencyObject obj)
    {
      return (ICommand)obj.GetValue(CommandProperty);
    }

    public static void SetCommand(DependencyObject d, ICommand value)
    {
      d.SetValue(CommandProperty, value);
    }

    /// <summary>
    /// Setting a command disposes any previous connector before attaching a new one; setting null
    /// disposes the existing connector. Elements that are not Fluent buttons are ignored.
    /// </summary>
    private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var button = d as Fluent.Button;
      if (button == null)
        return;
      var command = GetCommand(button);
      if (command != null)
      {
        var oldConnector = button.Tag as ButtonCommandConnector;
        if (oldConnector != null)
          oldConnector.Dispose();
        button.Tag = new ButtonCommandConnector(button, command);
      }
      else
      {
        var connector = button.Tag as ButtonCommandConnector;
        if (connector == null)
          return;
        connector.Dispose();
      }
    }

    private class ButtonCommandConnector : IDisposable
    {
      private Fluent.Button _button;
      private ICommand _command;
      private EventHandler _eventHandler;
      private System.Windows.Threading.DispatcherOperation _dispatcherOperation;

      public ButtonCommandConnector(Fluent.Button button, ICommand command)
      {
        _button = button;
        _command = command;
        _button.Click += ButtonClick;
        _eventHandler = CommandCanExecuteChanged;
        _command.CanExecuteChanged += _eventHandler;
      }

      private void ButtonClick(object sender, RoutedEventArgs e)
      {
        CommandHelper.ExecuteCommand(_command, _button.CommandParameter, _button);
      }

      /// <summary>
      /// Coalesces bursts of CanExecuteChanged: while a refresh queued at SystemIdle is still
      /// pending, further notifications are dropped, so IsEnabled is recomputed once after the
      /// dispatcher of the raising thread goes idle.
      /// </summary>
      void CommandCanExecuteChanged(object sender, EventArgs e)
      {
        if (_dispatcherOperation != null && _dispatcherOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Pending)
          return;
        _dispatcherOperation = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(RefreshStatus));
      }

      void RefreshStatus()
      {
        _button.IsEnabled = CommandHelper.CanExecuteCommand(_command, _button.CommandParameter, _button);
      }

      /// <summary>
      /// Aborts any pending refresh and detaches both handlers, so the command no longer holds a
      /// reference back to this connector through its event.
      /// </summary>
      public void Dispose()
      {
        if (_dispatcherOperation != null)
        {
          _dispatcherOperation.Abort();
          _dispatcherOperation = null;
        }
        _button.Click -= ButtonClick;
        _command.CanExecuteChanged -= _eventHandler;
        _eventHandler = null;
      }
    }
  }

  class ButtonCommandParameter : IButtonCommandParameter
  {
    public bool IsChecked
    {
      get;
      set;
    }
    public object InternalParameter
    {
      get;
      set;
    }
  }
}
