/*
 * Text box editor for cells of a text cell type. It exposes caret, alignment and wrapping details
 * through ITextEditor and reports edits through DirtyStateChanged. The constructor validates the
 * license, registers key-down and text-changed handlers that also run for events already marked
 * handled, and binds Enter, Shift+Enter and F2 to NotACommand. Mouse or touch arguments stored
 * through ITextEditor before layout are used in ArrangeOverride to place the caret where the user
 * clicked or touched. CellType must be set before an Alt+Enter key-down arrives, because that
 * handler reads it directly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GrapeCity.Common;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

[LicenseProvider(typeof (SpreadLicenseProvider))]
internal class CellTextEditor : GcTextBox, ITextEditor, IEditElement, ICellEditor2, IEditElementInternal
{
	private TextCellType _cellType;
	private MouseEventArgs _mouseEventArgs;
	private TouchEventArgs _touchEventArgs;
	private ProcessNavigationKeys _processNavigationKeys;
	private bool _isDirty;
	private EventHandler _dirtyStateChanged;

  public CellTextEditor() : base(null)
  {
    SpreadLicenseProvider.ValidateLicense(this, GetType());
    DefaultStyleKey = typeof(CellTextEditor);
    // Registered with handledEventsToo, so Alt+Enter is still seen after the base text box has
    // marked the key as handled.
    AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDownHandled), true);
    AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(OnTextChangedHandled), true);
    // Shift+Enter, Enter and F2 resolve to NotACommand at the editor itself, a command that
    // performs no action.
    InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand,
      new KeyGesture(Key.Enter, ModifierKeys.Shift)));
    InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.Enter)));
    InputBindings.Add(new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F2)));
  }

  internal TextCellType CellType
  {
    get => _cellType;
    set => _cellType = value;
  }

  private void OnKeyDownHandled(object sender, KeyEventArgs e)
  {
    // With Alt held, WPF reports Enter as Key.System and puts the real key in SystemKey. The
    // newline replaces the current selection only for multiline, editable editors whose cell type
    // accepts returns.
    if (CellType.AcceptsReturn && !IsReadOnly && Multiline && Keyboard.Modifiers == ModifierKeys.Alt &&
        e.Key == Key.System && e.SystemKey == Key.Enter)
    {
      SelectedText = Environment.NewLine;
    }
  }

  MouseEventArgs ITextEditor.MouseEventArgs
  {
    get => _mouseEventArgs;
    set => _mouseEventArgs = value;
  }

  TouchEventArgs ITextEditor.TouchEventArgs
  {
    get => _touchEventArgs;
    set => _touchEventArgs = value;
  }

  public ProcessNavigationKeys ProcessNavigationKeys
  {
    get => _processNavigationKeys;
    set => _processNavigationKeys = value;
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    // Caret placement runs after the base arrange, so the text layout it measures against is
    // already in place. Mouse arguments are cleared after use so a later arrange does not move the
    // caret again. Touch arguments are left as they were set.
    var result = base.ArrangeOverride(finalSize);
    if (((ITextEditor) this).MouseEventArgs != null)
    {
      CaretPlacement.StartMouseCaretPlacement(this, _mouseEventArgs);
      _mouseEventArgs = null;
    }
    else
    {
      if (((ITextEditor) this).TouchEventArgs != null)
      {
        CaretPlacement.StartTouchCaretPlacement(this, ((ITextEditor) this).TouchEventArgs);
      }
    }

    return result;
  }

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    VisualTreeFinder.TransferFocus(this, EditorPart);
  }

  bool ITextEditor.CanGetCharacterIndexFromPoint => true;

  bool ITextEditor.CanGetLineIndexFromCharacterIndex => true;

  TextAlignment ITextEditor.TextAlignment
  {
    get
    {
      // Stretch and any value not listed map to left alignment.
      switch (HorizontalContentAlignment)
      {
        case HorizontalAlignment.Stretch:
        case HorizontalAlignment.Left:
          return TextAlignment.Left;
        case HorizontalAlignment.Center:
          return TextAlignment.Center;
        case HorizontalAlignment.Right:
          return TextAlignment.Right;
        default:
          return TextAlignment.Left;
      }
    }
  }

  DependencyProperty ITextEditor.CaretBrushDependenceProperty => EditBase.CaretBrushProperty;

  public bool IsDirty
  {
    get => _isDirty;
    set => _isDirty = value;
  }

  public event EventHandler DirtyStateChanged
  {
    add
    {
      // Lock-free add: the handler is combined with a snapshot of the field and published only if
      // the field still holds that snapshot. If another thread changed the field in between, the
      // loop retries with the newer value.
      EventHandler eventHandler = _dirtyStateChanged;
      EventHandler previous;
      do
      {
        previous = eventHandler;
        var updated = (EventHandler)Delegate.Combine(previous, value);
        eventHandler = System.Threading.Interlocked.CompareExchange(ref _dirtyStateChanged, updated, previous);
      } while (eventHandler != previous);
    }
    remove
    {
      // Uses the same compare-and-swap retry as add, removing the handler from the latest
      // snapshot.
      EventHandler eventHandler = _dirtyStateChanged;
      EventHandler previous;
      do
      {
        previous = eventHandler;
        var updated = (EventHandler)Delegate.Remove(previous, value);
        eventHandler = System.Threading.Interlocked.CompareExchange(ref _dirtyStateChanged, updated, previous);
      } while (eventHandler != previous);
    }
  }

  protected virtual void RaiseDirtyStateChanged(EventArgs e)
  {
    if (_dirtyStateChanged != null)
    {
      _dirtyStateChanged(this, e);
    }
  }

  object IEditElement.GetValue()
  {
    return Text;
  }


  void IEditElementInternal.ForceUpdateBinding(bool force)
  {
    // The force argument is not consulted. Any pending text input in the editor part is committed
    // whenever that part exists.
    if (EditorPart != null)
    {
      EditorPart.CompleteTextInput();
    }
  }



  internal override void ApplyEditContext(CellEditContext context)
  {
  }

  protected override void OnTextChanged(TextChangedEventArgs e)
  {
    base.OnTextChanged(e);
    RaiseDirtyStateChanged(EventArgs.Empty);
  }

  private void OnTextChangedHandled(object sender, RoutedEventArgs e)
  {
    // Registered with handledEventsToo, so it runs even for TextChanged events already marked
    // handled. The OnTextChanged override raises the same notification.
    RaiseDirtyStateChanged(EventArgs.Empty);
  }

  TextWrapping ITextEditor.TextWrappingForMeasure
  {
    get
    {
      // Single-line editors measure without wrapping. Multiline editors use the cell type's
      // wrapping and fall back to the editor's own TextWrapping when no cell type is set.
      if (Multiline)
      {
        if (CellType != null)
        {
          return CellType.TextWrapping;
        }

        return TextWrapping;
      }

      return TextWrapping.NoWrap;
    }
  }

  FlowDirection ITextEditor.FlowDirection => FlowDirection;

	internal bool Multiline { get; set; }
}
