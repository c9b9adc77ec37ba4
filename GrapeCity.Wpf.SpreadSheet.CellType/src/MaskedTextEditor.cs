/*
 * Edits the characters typed into a row of character boxes owned by a GcCharMask. Some boxes are
 * editable slots and the rest are fixed literals. The entered characters live in _value, one per
 * filled slot, and InputDirection aligns them to the left or right end of the slots. Text is
 * rebuilt from the boxes' InputText and literal Text. The selection is a pair of box boundaries,
 * _anchor and _caret. The nested commands convert between boundaries, box indexes and value
 * indexes through NormalizeIndex, ToDisplayIndex and ToCaretIndex. They change _value through
 * CaretBias and ReplaceMaskedRange, and then reposition the caret. Static class handlers
 * registered by RegisterCommandBindings find the editor on the element and pass keys, clipboard
 * and routed commands to these commands. EditableCount is recounted only by CommitChanges, so
 * CommitChanges must run after the box layout changes.
 */
using GrapeCity.Windows.Views;
using GrapeCity.Windows.Views.Documents;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Input;

internal class MaskedTextEditor : GrapeCity.Windows.Views.TextEditorBase
{
    /// <summary>
    /// Any nonzero value makes IsInputRestricted true. That blocks CutCommand, CopyCommand and
    /// CanApplyRecommendation, although typing is still accepted.
    /// </summary>
    private char _promptChar;
    /// <summary>
    /// GetEditableOffset returns this for a literal box. It differs from the int.MinValue and
    /// int.MaxValue sentinels, so ToDisplayIndex can tell that it must walk to a neighbouring slot.
    /// </summary>
    private const int NonEditableIndex = -2147483647;
    /// <summary>
    /// Holds the number of editable boxes. Only CommitChanges assigns it. ReplaceMaskedRange and
    /// CaretBias cap _value at this length, so it stays stale until CommitChanges runs after the
    /// boxes change.
    /// </summary>
    private int _editableCount;
    /// <summary>
    /// Selection ends as box boundaries from 0 to CharBoxes.Count. _caret is the active end and may
    /// be less than _anchor. Only SetSelectionRange writes them, apart from the reset to 0 in
    /// CommitChanges.
    /// </summary>
    private int _anchor;
    private int _caret;
    /// <summary>
    /// The value that RecommendedValue and GetCharAt draw on to fill empty slots. SetRawValue turns
    /// null into an empty string, so this is never null.
    /// </summary>
    private string _rawValue = string.Empty;
    /// <summary>
    /// Holds the characters in the filled slots, without literals, and its length is MaskedLength.
    /// In left-to-right input _value[0] sits in the first slot. In right-to-left input the last
    /// character sits in the last slot.
    /// </summary>
    private string _value = string.Empty;
    /// <summary>
    /// Holds Text as it was before a change. The Text getter returns it while _isTextChanging is
    /// set. CommitChanges treats a null or different snapshot as a reason to raise TextChanged.
    /// </summary>
    private string _textSnapshot;
    private bool _insertMode = true;
    private bool _isLocked;
    /// <summary>
    /// Set only around the base OnTextChanging call. Inside TextChanging handlers, Text then
    /// returns the snapshot and IsChangeNotifying is false, so nested edits do not raise
    /// TextChanging again.
    /// </summary>
    private bool _isTextChanging;
    private bool _needRaiseTextChanging;
    /// <summary>
    /// Set by OnBeforeEditing after HighlightText selects everything. OnMouseMove then does not
    /// replace that selection until a left mouse-up or a lost capture clears the flag.
    /// </summary>
    private bool _suppressDrag;
    /// <summary>
    /// When true, RaiseTextChanged and RaiseValueChanged copy Text and Value back to the owner
    /// whenever they differ, with null treated as equal to empty.
    /// </summary>
    private bool _syncWithHost = true;
    /// <summary>
    /// Starts false. TextChanging, TextChanged and ValueChanged reach listeners only while this is
    /// true, but the owner is still synchronized when it is false.
    /// </summary>
    private bool _raiseChangeEvents;
    /// <summary>
    /// While Select runs, SetSelectionRange only records _selectionChangedPending.
    /// EndSelectionBatch then raises SelectionChanged once for the whole start-and-end move.
    /// </summary>
    private bool _selectionBatch;
    /// <summary>
    /// When false, IsIMEProcessing reports true. OnKeyDown then ignores keys, and the select-all,
    /// edit, clear and apply-value handlers refuse. The clipboard handlers do not check it.
    /// </summary>
    private bool _inputEnabled = true;
    private bool _selectionChangedPending;
    /// <summary>
    /// Changing it calls UpdateContents. The apply-recommended-value CanExecute handler and
    /// CanApplyRecommendation both require it to be true.
    /// </summary>
    private bool _contentVisible;
    /// <summary>
    /// Only X is changed by ScrollToCaret, and it is kept at 0 or above. The presenter is asked to
    /// re-arrange after each change.
    /// </summary>
    private Rect _viewOffset;
    /// <summary>
    /// Lists the types that have already received class bindings. A derived type of a listed type
    /// is skipped, and a base type of a listed type is rejected.
    /// </summary>
    private static List<Type> _registeredTypes = new List<Type>();
    private GrapeCity.Windows.Views.Documents.Undo _undo;
    private EditMode _editMode;
    private GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask _owner;
    private ValidatedTextFilter _filter;
    private CharMaskInputDirection _inputDirection;
    /// <summary>
    /// Created on first read of TabNavigationCommand.
    /// </summary>
    private static RoutedUICommand _tabNavigationCommand;
    /// <summary>
    /// True between a left press and the left release, a lost capture or a lost focus. OnKeyDown
    /// and OnTextComposition ignore input while this is set and the left button is held.
    /// </summary>
    private bool _mouseDown;
    private Point _mouseDownPoint = new Point(0.0, 0.0);
    private bool _controlClicked;
    /// <summary>
    /// Records whether the last press fell outside the presenter's bounds. Such a press only
    /// focuses the input, and OnMouseMove does not drag from it.
    /// </summary>
    private bool _outsideClick;
    /// <summary>
    /// Records whether keyboard focus moved into this control's drop-down when it was last lost.
    /// While it is true, selection visuals stay visible.
    /// </summary>
    private bool _focusInDropDown;

    public MaskedTextEditor(GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcCharMask uiScope) : base(uiScope)
    {
        // The same GcCharMask is the base class's UI scope and the owner whose CharBoxes,
        // Presenter and settings every member reads.
        this._owner = uiScope;
    }

    /// <summary>
    /// Removes every occurrence of each listed character. A null s comes back empty once any
    /// character is processed, but with an empty cList it is returned unchanged, even if null.
    /// </summary>
    internal static string RemoveChars(string s, char[] cList)
    {
        foreach (char c in cList)
        {
            s = RemoveChars(s, c);
        }

        return s;
    }

    /// <summary>
    /// Removes one occurrence per recursive call, so the recursion depth equals the number of
    /// occurrences of c in s. For example, "a\r\rb" with '\r' takes two calls and gives "ab".
    /// </summary>
    private static string RemoveChars(string s, char c)
    {
        if (s == null)
        {
            return string.Empty;
        }

        if (s.IndexOf(c) != -1)
        {
            return RemoveChars(s.Remove(s.IndexOf(c), 1), c);
        }

        return s;
    }

    /// <summary>
    /// Registers class-level bindings and mouse handlers for ownerType. If ownerType is a
    /// registered type or derives from one, it returns before binding anything. If a registered
    /// type derives from ownerType, it throws InvalidOperationException. Only the list check runs
    /// under the lock; the bindings are added after it is released.
    /// </summary>
    [SecuritySafeCritical]
    [SecurityCritical]
    public static void RegisterCommandBindings(System.Type ownerType)
    {
        lock (_registeredTypes)
        {
            for (int i = 0; i < _registeredTypes.Count; i++)
            {
                if (_registeredTypes[i].IsAssignableFrom(ownerType))
                {
                    return;
                }

                if (ownerType.IsAssignableFrom(_registeredTypes[i]))
                {
                    throw new InvalidOperationException(SR.GetString("CanNotRegisterCommandHandler", _registeredTypes[i].Name, ownerType.Name));
                }
            }

            _registeredTypes.Add(ownerType);
        }

        // Select-all takes its key gesture and display string from SR resources and not from a
        // fixed Key.
        CommandBindingHelper.RegisterCommandHandler(ownerType, ApplicationCommands.SelectAll, new ExecutedRoutedEventHandler(OnSelectAllExecuted), new CanExecuteRoutedEventHandler(OnSelectAllCanExecute), new InputGesture[1]{CommandBindingHelper.CreateKeyGesture(SR.GetString("KeySelectAll"), SR.GetString("KeySelectAllDisplayString"))});
        // Backspace and Delete share OnDeleteExecuted, which tells them apart by e.Command. Both
        // share OnEditCanExecute, so they need the editor to be enabled, writable and accepting
        // input.
        CommandBindingHelper.RegisterCommandHandler(ownerType, System.Windows.Documents.EditingCommands.Backspace, Key.Back, new ExecutedRoutedEventHandler(OnDeleteExecuted), new CanExecuteRoutedEventHandler(OnEditCanExecute));
        CommandBindingHelper.RegisterCommandHandler(ownerType, System.Windows.Documents.EditingCommands.Delete, Key.Delete, new ExecutedRoutedEventHandler(OnDeleteExecuted), new CanExecuteRoutedEventHandler(OnEditCanExecute));
        // F2 with no modifiers clears the content through OnClearExecuted.
        CommandBindingHelper.RegisterCommandHandler(ownerType, GcCharMask.ClearCommand, Key.F2, ModifierKeys.None, new ExecutedRoutedEventHandler(OnClearExecuted), new CanExecuteRoutedEventHandler(OnEditCanExecute));
        // Copy, Cut and Paste are bound here with only an executed handler and no gesture.
        // RegisterClipboardBindings adds these same three bindings for a type on its own.
        CommandManager.RegisterClassCommandBinding(ownerType, new CommandBinding(ApplicationCommands.Copy, new ExecutedRoutedEventHandler(OnCopyExecuted)));
        CommandManager.RegisterClassCommandBinding(ownerType, new CommandBinding(ApplicationCommands.Cut, new ExecutedRoutedEventHandler(OnCutExecuted)));
        CommandManager.RegisterClassCommandBinding(ownerType, new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(OnPasteExecuted)));
        // The GcTextBox apply command has no gesture. The GcCharMask command registered below gets
        // Ctrl+Enter. Both run OnApplyValueExecuted.
        CommandBindingHelper.RegisterCommandHandler(ownerType, GcTextBox.ApplyRecommendedValueCommand, new ExecutedRoutedEventHandler(OnApplyValueExecuted), new CanExecuteRoutedEventHandler(OnApplyValueCanExecute), Array.Empty<InputGesture>());
        // Tab and Shift+Tab go to ProcessTabKey, which raises KeyExit with Tab or ShiftTab and
        // does not move focus itself.
        CommandBindingHelper.RegisterCommandHandler(ownerType, TabNavigationCommand, new ExecutedRoutedEventHandler(OnTabNavigationExecuted), new InputGesture[2]{new KeyGesture(Key.Tab), new KeyGesture(Key.Tab, ModifierKeys.Shift)});
        CommandBindingHelper.RegisterCommandHandler(ownerType, GcCharMask.ApplyRecommendedValueCommand, new ExecutedRoutedEventHandler(OnApplyValueExecuted), new CanExecuteRoutedEventHandler(OnApplyValueCanExecute), new InputGesture[1]{CommandBindingHelper.CreateKeyGesture(Key.Enter, ModifierKeys.Control)});
        // NextControl and PreviousControl use OnNavigateCanExecute, which looks only at Enabled.
        CommandBindingHelper.RegisterCommandHandler(ownerType, ControlNavigationCommands.NextControl, new ExecutedRoutedEventHandler(OnNextControlExecuted), new CanExecuteRoutedEventHandler(OnNavigateCanExecute), Array.Empty<InputGesture>());
        CommandBindingHelper.RegisterCommandHandler(ownerType, ControlNavigationCommands.PreviousControl, new ExecutedRoutedEventHandler(OnPreviousControlExecuted), new CanExecuteRoutedEventHandler(OnNavigateCanExecute), Array.Empty<InputGesture>());
        // Adds the class-level mouse down and mouse up handlers that forward presses to the owner.
        MaskedTextEditor.MouseEventRouter.RegisterMouseHandlers(ownerType, true);
    }

    /// <summary>
    /// Adds only the Copy, Cut and Paste bindings, with no duplicate-registration check, unlike
    /// RegisterCommandBindings.
    /// </summary>
    public static void RegisterClipboardBindings(System.Type ownerType)
    {
        CommandManager.RegisterClassCommandBinding(ownerType, new CommandBinding(ApplicationCommands.Copy, new ExecutedRoutedEventHandler(OnCopyExecuted)));
        CommandManager.RegisterClassCommandBinding(ownerType, new CommandBinding(ApplicationCommands.Cut, new ExecutedRoutedEventHandler(OnCutExecuted)));
        CommandManager.RegisterClassCommandBinding(ownerType, new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(OnPasteExecuted)));
    }

    internal static RoutedUICommand TabNavigationCommand
    {
        get
        {
            // EnsureCommand receives the field by ref and fills it. Later reads return the stored
            // instance.
            if (_tabNavigationCommand == null)
            {
                return CommandBindingHelper.EnsureCommand(ref _tabNavigationCommand, "TabNavigationCommand", "TabNavigationCommand", typeof(MaskedTextEditor));
            }
            return _tabNavigationCommand;
        }
    }

    /// <summary>
    /// Reads only a locally set InstanceProperty. A missing element, an unset value or a value of
    /// another editor type gives null, and every handler then does nothing.
    /// </summary>
    private static MaskedTextEditor GetEditor(FrameworkElement element) => (element != null) ? element.ReadLocalValue(TextEditorBase.InstanceProperty) as MaskedTextEditor : null;

    internal static void OnSelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // Marks the event handled once these checks pass, for any command routed here, but only
        // the SelectAll command selects.
        if (textEditor != null && textEditor.Enabled && textEditor.IsInputEnabled && textEditor.IsSourceInScope(e.Source))
        {
            e.Handled = true;
            if (e.Command == ApplicationCommands.SelectAll)
            {
                textEditor.SelectAll();
            }
        }
    }

    internal static void OnTabNavigationExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // Raises the exit event without setting e.Handled and without checking the event source.
        if (textEditor != null && textEditor.Enabled && textEditor.IsInputEnabled)
        {
            textEditor.ProcessTabKey();
        }
    }

    internal static void OnSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // When the checks fail, e is left untouched, so the CanExecute query keeps routing.
        if (textEditor != null && textEditor.Enabled && textEditor.IsInputEnabled)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
    }

    internal static void OnEditCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // Shared by Backspace, Delete and Clear. Unlike select-all, it also requires the editor to
        // be writable.
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsInputEnabled)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
    }

    internal static void OnDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // Plain ModifierKeys.None is passed whatever keys are held. Routed deletes therefore take
        // the single-slot delete and backspace paths and not the Ctrl or Shift variants.
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsInputEnabled && textEditor.IsSourceInScope(e.Source))
        {
            e.Handled = true;
            if (e.Command == System.Windows.Documents.EditingCommands.Backspace)
            {
                BackspaceCommand command = new BackspaceCommand(ModifierKeys.None);
                command.Execute(textEditor);
            }
            else if (e.Command == System.Windows.Documents.EditingCommands.Delete)
            {
                DeleteCommand command2 = new DeleteCommand(ModifierKeys.None);
                command2.Execute(textEditor);
            }
        }
    }

    internal static void OnClearExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsSourceInScope(e.Source) && textEditor.IsInputEnabled)
        {
            // ClearCommand replaces the whole value with nothing through CaretBias with isClear
            // set, so Modified is not set.
            textEditor.Clear();
            e.Handled = true;
        }
    }

    internal static void OnApplyValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // Requires ContentVisible, like CanApplyRecommendation. The executed handler below skips
        // that check, but ApplyRecommendedValue checks it again.
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsInputEnabled && textEditor.ContentVisible)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
    }

    internal static void OnApplyValueExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsInputEnabled)
        {
            // The event is marked handled even when CanApplyRecommendation makes
            // ApplyRecommendedValue do nothing.
            textEditor.ApplyRecommendedValue();
            e.Handled = true;
        }
    }

    private static void OnNavigateCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        if (textEditor != null)
        {
            // Sets CanExecute without marking the event handled. ReadOnly and IsInputEnabled play
            // no part here.
            e.CanExecute = textEditor.Enabled;
        }
        else
        {
            e.CanExecute = false;
        }
    }

    private static void OnNextControlExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        if (textEditor != null)
        {
            // Raises KeyExit directly. There is no Enabled or input check here; only
            // OnNavigateCanExecute looks at Enabled.
            textEditor.OnKeyExit(new KeyExitEventArgs(ExitKey.NextControl));
        }
    }

    private static void OnPreviousControlExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        if (textEditor != null)
        {
            textEditor.OnKeyExit(new KeyExitEventArgs(ExitKey.PreviousControl));
        }
    }

    internal static void OnCutExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // IsInputEnabled is not checked for Cut, Paste and Copy, but ReadOnly is. CutCommand
        // itself refuses when IsInputRestricted is true.
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsSourceInScope(e.Source))
        {
            // Any exception from Cut is swallowed, and the event is still marked handled.
            try
            {
                textEditor.Cut();
            }
            catch
            {
            }

            e.Handled = true;
        }
    }

    internal static void OnPasteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        if (textEditor != null && textEditor.Enabled && !textEditor.ReadOnly && textEditor.IsSourceInScope(e.Source))
        {
            try
            {
                // Paste reads the clipboard as PasteCommand is constructed, so a clipboard
                // exception is caught here as well.
                textEditor.Paste();
            }
            catch
            {
            }

            e.Handled = true;
        }
    }

    internal static void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        MaskedTextEditor textEditor = GetEditor(sender as FrameworkElement);
        // Copy does not need a writable editor, so it is available when ReadOnly is true.
        if (textEditor != null && textEditor.Enabled && textEditor.IsSourceInScope(e.Source))
        {
            try
            {
                textEditor.Copy();
            }
            catch
            {
            }

            e.Handled = true;
        }
    }

    public bool AutoConvert
    {
        get
        {
            // Stored on the filter. CharInputCommand reads it to decide whether a typed character
            // may take the next one with it.
            return Filter.AutoConvert;
        }
        set
        {
            if (AutoConvert != value)
            {
                // After a change, the presenter resynchronizes its boxes, if it exists yet.
                Filter.AutoConvert = value;
                if (this._owner.Presenter != null)
                {
                    this._owner.Presenter.SyncCharBox();
                }
            }
        }
    }

    public override bool CanUndo
    {
        get
        {
            // Reports false until the undo buffer has been created by the first recorded edit.
            if (this._undo != null)
            {
                return this._undo.CanUndo;
            }

            return false;
        }
    }

    public bool IsLocked
    {
        get
        {
            return this._isLocked;
        }
        set
        {
            if (this._isLocked != value)
            {
                // Only stored here. IsInputRestricted reads it to block cut, copy and the
                // recommended value.
                this._isLocked = value;
            }
        }
    }

    public override EditMode EditMode
    {
        get
        {
            return this._editMode;
        }
        set
        {
            // A value outside the EditMode enum throws InvalidEnumArgumentException before
            // anything changes.
            if (!Enum.IsDefined(typeof(EditMode), value))
            {
                throw new InvalidEnumArgumentException("value", (int)value, typeof(EditMode));
            }

            if (this._editMode != value)
            {
                this._editMode = value;
                bool wasInsertMode = InsertMode;
                // Insert and FixedInsert turn InsertMode on, and every other mode turns it off.
                // The Fixed modes also stop ProcessInsertKey and InsertToggleCommand from toggling
                // it.
                if (this._editMode == EditMode.FixedInsert || this._editMode == EditMode.Insert)
                {
                    InsertMode = true;
                }
                else
                {
                    InsertMode = false;
                }

                // ChangeEditStatus is called only when InsertMode actually flipped, not on every
                // EditMode change.
                if (wasInsertMode != InsertMode)
                {
                    base.ChangeEditStatus(!OverWrite);
                }
            }
        }
    }

    public ClipContent ClipContent
    {
        get
        {
            // ClipContent.Value makes SelectedText, SelectedContent and Cut use the displayed
            // text, literals included. Any other setting uses only the value characters in the
            // selection.
            return this._owner.ClipContent;
        }
    }

    public Rect ViewOffset
    {
        get
        {
            return this._viewOffset;
        }
        set
        {
            // Nothing here re-arranges the presenter. ScrollToCaret does that itself after writing
            // the offset.
            this._viewOffset = value;
        }
    }

    internal bool SyncWithHost
    {
        get
        {
            return this._syncWithHost;
        }
        set
        {
            this._syncWithHost = value;
        }
    }

    internal bool RaiseChangeEvents
    {
        get
        {
            return this._raiseChangeEvents;
        }
        set
        {
            this._raiseChangeEvents = value;
        }
    }

    public CharMaskInputDirection InputDirection
    {
        get
        {
            return this._inputDirection;
        }
        set
        {
            if (this._inputDirection != value)
            {
                // Text and _textSnapshot both capture the display under the old direction. The
                // snapshot is what handlers see during TextChanging.
                string text = Text;
                this._textSnapshot = Text;
                this._inputDirection = value;
                // Computed after the field changes, so it reflects the same _value re-aligned to
                // the other end of the slots.
                string displayedText = GetDisplayedSubstring(0, this._owner.CharBoxes.Count);
                // TextChanging is raised only for its information; its Cancel is not checked.
                // TextChanged follows only if the display actually moved.
                if (displayedText != text)
                {
                    OnTextChanging(new TextChangingEventArgs(false, displayedText));
                    RaiseTextChanged(EventArgs.Empty);
                }

                // NotifyPropertyChanged resets the caret to the value edge and refreshes the box
                // contents for this property.
                NotifyPropertyChanged(new PropertyChangedEventArgs("InputDirection"));
            }
        }
    }

    public char PromptChar
    {
        get
        {
            return this._promptChar;
        }
        set
        {
            // Stored without further effect. Any nonzero character makes IsInputRestricted true.
            if (value != this._promptChar)
            {
                this._promptChar = value;
            }
        }
    }

    public string Format
    {
        get
        {
            return Filter.Format;
        }
        set
        {
            if (Format != value)
            {
                // Undo history is dropped first, because recorded positions refer to the old
                // format.
                ClearUndo();
                Filter.Format = value;
                string oldValue = this._value;
                string text = string.Empty;
                int index = 0;
                // Re-filters the current _value through the new format. Filter.Check advances
                // index past what it accepted, and i = index - 1 lets the loop's i++ resume there.
                // A rejected character yields an empty string and is skipped. For example, if only
                // "a" of "a1" passes, text becomes "a".
                for (int i = 0; i < oldValue.Length; i++)
                {
                    index = i;
                    string accepted = Filter.Check(oldValue, ref index);
                    if (accepted != null && accepted.Length != 0)
                    {
                        text += accepted;
                        i = index - 1;
                    }
                }

                // SetValue is called with apply false, so a cancelled TextChanging does not stop
                // the re-filtered value. The property change is announced only when the value
                // actually changed.
                if ((oldValue.Length != text.Length || !oldValue.Equals(text)) && SetValue(text, apply: false, editting: false))
                {
                    NotifyPropertyChanged(new PropertyChangedEventArgs("Format"));
                }

                // The presenter resynchronizes its boxes even when the value did not change.
                if (this._owner.Presenter != null)
                {
                    this._owner.Presenter.SyncCharBox();
                }
            }
        }
    }

    public override string Text
    {
        get
        {
            // While TextChanging handlers run, this returns the text from before the change and
            // not the partly updated boxes.
            if (this._isTextChanging)
            {
                return this._textSnapshot;
            }

            // Rebuilt from every box, so it includes literal text as laid out by
            // GetDisplayedSubstring.
            return GetDisplayedSubstring(0, this._owner.CharBoxes.Count);
        }
        set
        {
            // changed is set only when _value was actually rewritten. Together with a display
            // difference, it decides whether the Text property change is announced below.
            bool changed = false;
            string text = Text;
            if (string.IsNullOrEmpty(value))
            {
                // An empty or null value clears everything. A cancellable TextChanging is raised
                // first, only if there was text and notifications are active.
                if (!string.IsNullOrEmpty(text) && IsChangeNotifying)
                {
                    TextChangingEventArgs textChangingEventArgs = new TextChangingEventArgs(false, string.Empty);
                    OnTextChanging(textChangingEventArgs);
                    if (textChangingEventArgs.Cancel)
                    {
                        // On cancel, the owner is pushed back to the old text, because it may
                        // already hold the rejected value.
                        this._owner.SetTextFromEditor(text);
                        return;
                    }
                }

                this._value = string.Empty;
                changed = true;
            }
            else
            {
                string strippedValue = string.Empty;
                // CR, LF and tab are removed before anything else. For example, "12\t34" becomes
                // "1234".
                strippedValue = RemoveChars(value, new char[3]
                {
                '\r',
                '\n',
                '\t'
                });
                string formatted = strippedValue;
                if (Filter.Format == null || Filter.Format.Length == 0)
                {
                    formatted = strippedValue;
                }
                else
                {
                    // With a format, the stripped value is filtered once, only to compare it with
                    // the current display.
                    formatted = ApplyFormat(strippedValue);
                }

                // InsertMaskedText receives the unformatted stripped value and formats each slot
                // character itself. The formatted string only decides whether anything changed.
                if (formatted != Text)
                {
                    if (IsChangeNotifying)
                    {
                        // This is a dry run: TryInsertRange restores _value afterwards, so
                        // TextChanging can carry the prospective text before anything is applied.
                        bool canInsert = TryInsertRange(0, Text.Length, strippedValue, out string newText);
                        if (canInsert && newText != text)
                        {
                            TextChangingEventArgs textChangingEventArgs2 = new TextChangingEventArgs(false, newText);
                            OnTextChanging(textChangingEventArgs2);
                            if (textChangingEventArgs2.Cancel)
                            {
                                this._owner.SetTextFromEditor(text);
                                return;
                            }
                        }
                    }

                    // The whole box range is rewritten. A literal mismatch makes InsertMaskedText
                    // return false and leaves _value as it was.
                    changed = InsertMaskedText(0, this._owner.CharBoxes.Count, strippedValue);
                }
                else
                {
                    // The formatted input equals the display while the raw input differs, for
                    // example because it held characters the format rejects. The owner is reset to
                    // the editor's Text.
                    if (strippedValue != Text)
                    {
                        this._owner.SetTextFromEditor(Text);
                    }

                    return;
                }
            }

            // Synchronizes the owner unless it holds null while the editor shows an empty string;
            // those two count as equal.
            if (this._owner.Text != Text && (this._owner.Text != null || !(Text == string.Empty)))
            {
                this._owner.SetTextFromEditor(Text);
            }

            // The announcement triggers NotifyPropertyChanged, which raises TextChanged and
            // ValueChanged, clears undo and resets the caret.
            if (changed && text != Text)
            {
                NotifyPropertyChanged(new PropertyChangedEventArgs("Text"));
            }
        }
    }

    public string Value
    {
        get
        {
            // The whole of _value, or an empty string when nothing is typed.
            return GetMaskedSubstring(0, MaskedLength);
        }
        set
        {
            // SetValue with apply true lets a cancelled TextChanging stop the change. Its return
            // value also reflects whether the value differed at all.
            if (SetValue(value, apply: true, editting: false))
            {
                NotifyPropertyChanged(new PropertyChangedEventArgs("Value"));
            }
            else if (value != Value)
            {
                this._owner.SetValueFromEditor(Value);
            }
        }
    }

    public bool IsAtMaxLength
    {
        get
        {
            // True once every slot is filled. Caret placement, Home, End and ExitOnLastChar all
            // change behaviour on it.
            return MaskedLength >= EditableCount;
        }
    }

    public int MaskedLength
    {
        get
        {
            return this._value.Length;
        }
    }

    public override bool NeedRaiseTextChangingEvent
    {
        get
        {
            return this._needRaiseTextChanging;
        }
        set
        {
            this._needRaiseTextChanging = value;
        }
    }

    public override int TextLength
    {
        get
        {
            // Measures the display, literals included, not the value length.
            if (!string.IsNullOrEmpty(Text))
            {
                return Text.Length;
            }

            return 0;
        }
    }

    public override int SelectionStart
    {
        get
        {
            // This is a text offset into Text, not a box boundary. ComputeSelectionStart sums box
            // Text lengths up to the selection's left end.
            return ComputeSelectionStart();
        }
        set
        {
            if (value < 0)
            {
                // A negative value throws. A value past the end is handled by MoveSelectionStart
                // stopping at the text's end.
                throw new ArgumentOutOfRangeException("SelectionStart", GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "SelectionStart", value.ToString(), 0));
            }

            // MoveSelectionStart keeps the current selected length and moves it to the new start.
            MoveSelectionStart(value);
        }
    }

    public int CaretPosition
    {
        get
        {
            return this._caret;
        }
    }

    public override int SelectionLength
    {
        get
        {
            // Counts displayed characters between the two ends, including literal text inside the
            // selection.
            return GetDisplayedSubstring(AnchorPosition, CaretPosition).Length;
        }
        set
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("SelectionLength", GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", "SelectionLength", value.ToString(), 0));
            }

            // The start is re-applied at its current text offset so that MoveSelectionEnd measures
            // the new length from a known anchor.
            int selectionStart = ComputeSelectionStart();
            MoveSelectionStart(selectionStart);
            MoveSelectionEnd(selectionStart + value);
        }
    }

    public override string SelectedText
    {
        get
        {
            // The getter matches SelectedContent. With ClipContent.Value it returns displayed text
            // including literals.
            if (ClipContent == ClipContent.Value)
            {
                return GetDisplayedSubstring(AnchorPosition, CaretPosition);
            }

            // The boundaries are converted to value indexes with _v._hw for right-to-left and
            // _v._hv otherwise, and the value characters between them are returned.
            int start = MoveCaretCommand.ToDisplayIndex(this, AnchorPosition, InputDirection == CharMaskInputDirection.RightToLeft ? global::_v._hw : global::_v._hv);
            int end = MoveCaretCommand.ToDisplayIndex(this, CaretPosition, InputDirection == CharMaskInputDirection.RightToLeft ? global::_v._hw : global::_v._hv);
            return GetMaskedSubstring(start, end);
        }
        set
        {
            string input = string.Empty;
            // When the owner's p_dxy flag is set, the unprocessed value is also stored in the
            // owner's p_gcf before filtering.
            if (this._owner.p_dxy)
            {
                this._owner.p_gcf = value;
            }

            // A null value becomes empty here, so assigning null deletes the selection.
            input = RemoveChars(value, new char[3]
            {
                '\r',
                '\n',
                '\t'
            });
            // The format is skipped only when value already has the masked length and equals the
            // whole display.
            if (Filter.Format != null && Filter.Format.Length != 0 && value != null && (MaskedLength != value.Length || Text != value))
            {
                input = ApplyFormat(input);
            }

            // The edit is made only if the result differs from the current selection, so assigning
            // the same text records no undo step.
            if (SelectedContent != input)
            {
                // CaretBias replaces the value characters between the anchor and the caret,
                // enforces EditableCount, records undo and raises events.
                CaretBias command = new CaretBias(AnchorPosition, CaretPosition, input);
                command.Execute(this);
            }
        }
    }

    public string SelectedContent
    {
        get
        {
            // The same conversion as SelectedText. The setter differs only by not touching the
            // owner's p_gcf.
            if (ClipContent == ClipContent.Value)
            {
                return GetDisplayedSubstring(AnchorPosition, CaretPosition);
            }

            int start = MoveCaretCommand.ToDisplayIndex(this, AnchorPosition, InputDirection == CharMaskInputDirection.RightToLeft ? global::_v._hw : global::_v._hv);
            int end = MoveCaretCommand.ToDisplayIndex(this, CaretPosition, InputDirection == CharMaskInputDirection.RightToLeft ? global::_v._hw : global::_v._hv);
            return GetMaskedSubstring(start, end);
        }
        set
        {
            string input = string.Empty;
            // The same stripping and format rule as the SelectedText setter.
            input = RemoveChars(value, new char[3]
            {
                '\r',
                '\n',
                '\t'
            });
            if (Filter.Format != null && Filter.Format.Length != 0 && value != null && (MaskedLength != value.Length || Text != value))
            {
                input = ApplyFormat(input);
            }

            // No edit or undo entry is made when the new text equals the current selection.
            if (SelectedContent != input)
            {
                CaretBias command = new CaretBias(AnchorPosition, CaretPosition, input);
                command.Execute(this);
            }
        }
    }

    public bool ContentVisible
    {
        get
        {
            return this._contentVisible;
        }
        set
        {
            if (this._contentVisible != value)
            {
                this._contentVisible = value;
                // Box contents are refreshed whenever visibility flips, since the editable boxes
                // display from the editor's state.
                UpdateContents();
            }
        }
    }

    public string RawValue
    {
        get
        {
            return this._rawValue;
        }
        set
        {
            // Assigning null stores an empty string. The box contents refresh only while
            // ContentVisible is on.
            SetRawValue(value);
            if (ContentVisible)
            {
                UpdateContents();
            }
        }
    }

    internal int EditableCount
    {
        get
        {
            return this._editableCount;
        }
    }

    internal bool IsChangeNotifying
    {
        get
        {
            // TextChanging is raised only when a caller asked for it and no TextChanging handler
            // is already running.
            return !this._isTextChanging && this._needRaiseTextChanging;
        }
    }

    internal bool IsInputEnabled
    {
        get
        {
            return this._inputEnabled;
        }
        set
        {
            this._inputEnabled = value;
        }
    }

    internal override bool IsIMEProcessing
    {
        get
        {
            // Reported true whenever input is disabled, which makes OnKeyDown return early.
            return !IsInputEnabled;
        }
    }

    private int AnchorPosition
    {
        get
        {
            return this._anchor;
        }
    }

    internal bool InsertMode
    {
        get
        {
            return this._insertMode;
        }
        set
        {
            if (this._insertMode != value)
            {
                this._insertMode = value;
                NotifyPropertyChanged(new PropertyChangedEventArgs("InsertMode"));
            }
        }
    }

    private bool HighlightText
    {
        get
        {
            // Read by OnBeforeEditing to select everything when editing begins.
            return this._owner.HighlightText;
        }
    }

    private bool ControlClicked
    {
        get
        {
            return this._controlClicked;
        }
        set
        {
            this._controlClicked = value;
        }
    }

    private ValidatedTextFilter Filter
    {
        get
        {
            // Created on first use. Format, AutoConvert and every character check go through this
            // one instance.
            if (this._filter == null)
            {
                this._filter = new ValidatedTextFilter();
            }

            return this._filter;
        }
    }

    private CharBoxCollection CharBoxes
    {
        get
        {
            return this._owner.CharBoxes;
        }
    }

    private GrapeCity.Windows.Views.Documents.Undo UndoBuffer
    {
        get
        {
            // Created by the first recorded edit. ClearUndo and CanUndo treat a missing buffer as
            // empty.
            if (this._undo == null)
            {
                this._undo = new GrapeCity.Windows.Views.Documents.Undo();
            }

            return this._undo;
        }
    }

    public override void ClearUndo()
    {
        // Does nothing until the buffer exists.
        if (this._undo != null)
        {
            this._undo.m_vh();
        }
    }

    public override void Undo()
    {
        // UndoCommand replays the inverse of the last entry through CaretBias, which records that
        // inverse as a new undo entry.
        UndoCommand command = new UndoCommand();
        command.Execute(this);
    }

    public override void Copy()
    {
        CopyCommand command = new CopyCommand();
        command.Execute(this);
    }

    public override void Cut()
    {
        CutCommand command = new CutCommand();
        command.Execute(this);
    }

    public override void Paste()
    {
        // PasteCommand's parameterless constructor reads Clipboard.GetText immediately.
        PasteCommand command = new PasteCommand();
        command.Execute(this);
    }

    public override void Select(int start, int length)
    {
        // start and length are text offsets. A negative length is turned into a forward range, and
        // start is clamped to 0. For example, Select(5, -3) selects offsets 2 to 5.
        int end = start + length;
        if (end < start)
        {
            int swap = end;
            end = start;
            start = swap;
        }

        if (start < 0)
        {
            start = 0;
        }

        // The batch makes SelectionChanged fire at most once for both moves. The finally block
        // ends the batch even if a move throws.
        try
        {
            BeginSelectionBatch();
            MoveSelectionStart(start);
            MoveSelectionEnd(end);
        }
        finally
        {
            EndSelectionBatch();
        }
    }

    public void SetSelectionRange(int anchorPosition, int activePosition)
    {
        int low = Math.Min(anchorPosition, activePosition);
        int high = Math.Max(anchorPosition, activePosition);
        // A range outside 0..CharBoxes.Count is ignored silently, and the selection stays as it
        // was.
        if (low < 0 || high > this._owner.CharBoxes.Count)
        {
            return;
        }

        if (low > high)
        {
            return;
        }

        int oldAnchor = this._anchor;
        int oldCaret = this._caret;
        // The anchor keeps the side that anchorPosition named, so a backward selection stays
        // backward.
        if (anchorPosition <= activePosition)
        {
            this._anchor = low;
            this._caret = high;
        }
        else
        {
            this._anchor = high;
            this._caret = low;
        }

        // The caret visual is refreshed even when nothing moved.
        UpdateCaret();
        if (oldAnchor != this._anchor || oldCaret != this._caret)
        {
            NotifySelectionChanged();
        }

        // Box highlight states are recomputed unless the selection was empty before and is empty
        // after.
        if (oldAnchor == oldCaret && this._anchor == this._caret)
        {
            return;
        }

        UpdateSelectionState(low, high);
    }

    public virtual void EnsureCaretValid()
    {
        // With slots, an empty selection goes to the caret index of value index 0 for
        // left-to-right, or of MaskedLength for right-to-left, and the view scrolls there.
        if (EditableCount > 0)
        {
            int position = MoveCaretCommand.ToCaretIndex(this, InputDirection == CharMaskInputDirection.LeftToRight ? 0 : MaskedLength, InputDirection == CharMaskInputDirection.RightToLeft ? global::_v._hw : global::_v._hv);
            SetSelectionRange(position, position);
            ScrollToCaret();
        }
        else
        {
            // Without slots, ExtendSelectionCommand snaps the sentinel to the first or last text
            // boundary. It does nothing if no box has text.
            int edge = (InputDirection == CharMaskInputDirection.LeftToRight) ? int.MinValue : int.MaxValue;
            new ExtendSelectionCommand(edge, edge).Execute(this);
        }
    }

    public virtual void ReselectRange()
    {
        // Re-runs the current selection through ExtendSelectionCommand so that it snaps to that
        // command's text boundaries.
        new ExtendSelectionCommand(AnchorPosition, CaretPosition).Execute(this);
    }

    public override void SelectAll()
    {
        // The sentinels ask ExtendSelectionCommand for the first and last text boundaries.
        new ExtendSelectionCommand(int.MinValue, int.MaxValue).Execute(this);
    }

    public int GetCharIndexFromPoint(Point p)
    {
        // Compares only X against each box's horizontal midpoint. It returns the first box whose
        // midpoint lies right of p, which is the nearest boundary. For example, with 10-wide boxes
        // from 0, X 14 gives 1 and X 16 gives 2.
        for (int i = 0; i < this._owner.CharBoxes.Count; i++)
        {
            Rect rectangle = GetCharBounds(i);
            if (p.X < rectangle.Left + rectangle.Width / 2.0)
            {
                return i;
            }
        }

        // A point past every midpoint maps to the boundary after the last box.
        return this._owner.CharBoxes.Count;
    }

    public int GetCharIndexAtLeft(Point p)
    {
        // Returns the box whose left edge is the last one at or before p.X. X left of box 1 gives
        // 0. With no boxes the fallback below gives -1.
        for (int i = 1; i < this._owner.CharBoxes.Count; i++)
        {
            Rect rectangle = GetCharBounds(i);
            if (p.X < rectangle.Left)
            {
                return i - 1;
            }
        }

        return this._owner.CharBoxes.Count - 1;
    }

    public int NormalizeIndex(int position, global::_v affinity)
    {
        // Maps a caret boundary to a box index: position - 1 for _v._hw, otherwise position. The
        // sentinels are not shifted.
        if (position != int.MinValue && position != int.MaxValue && affinity == global::_v._hw)
        {
            position--;
        }

        // Results outside the boxes become int.MinValue or int.MaxValue. For example, with 5
        // boxes, boundary 5 gives 4 with _v._hw and int.MaxValue with _v._hv.
        if (position < 0)
        {
            return int.MinValue;
        }

        if (position >= this._owner.CharBoxes.Count)
        {
            return int.MaxValue;
        }

        return position;
    }

    /// <summary>
    /// Maps a box index to its ordinal among editable slots. Out-of-range indexes return the
    /// int.MinValue or int.MaxValue sentinels. A box without IsEditable returns NonEditableIndex, which
    /// differs from both sentinels so callers can tell "not a slot" from "off either end".
    /// </summary>
    public int GetEditableOffset(int charIndex)
    {
        // Indexes outside the boxes map to the sentinels before the box is examined.
        if (charIndex < 0)
        {
            return int.MinValue;
        }

        if (charIndex >= this._owner.CharBoxes.Count)
        {
            return int.MaxValue;
        }

        CharBoxBase charBox = this._owner.CharBoxes[charIndex];
        if (!charBox.IsEditable)
        {
            return NonEditableIndex;
        }

        // Left-to-right counts slots from box 0 through charIndex. Right-to-left counts from
        // charIndex to the last box, because values sit against the last slot.
        int first = (InputDirection == CharMaskInputDirection.RightToLeft) ? charIndex : 0;
        int last = (InputDirection == CharMaskInputDirection.RightToLeft) ? (this._owner.CharBoxes.Count - 1) : charIndex;
        if (first < 0)
        {
            first = 0;
        }

        if (last >= this._owner.CharBoxes.Count)
        {
            last = this._owner.CharBoxes.Count - 1;
        }

        int editableCount = 0;
        for (int j = first; j <= last; j++)
        {
            if (this._owner.CharBoxes[j].IsEditable)
            {
                editableCount++;
            }
        }

        // Left-to-right turns the count into a zero-based ordinal, so the first slot gives 0.
        if (InputDirection != CharMaskInputDirection.RightToLeft)
        {
            return editableCount - 1;
        }

        // For example, with 5 all-slot boxes, right-to-left and MaskedLength 2, box 3 counts 2
        // slots to the end and gives 0, so it holds _value[0]. Box 0 counts 5 and gives -3, an
        // empty slot.
        return MaskedLength - editableCount;
    }

    public int ToBoundaryIndex(int index, global::_v affinity)
    {
        // _v._hw adds one before the range check.
        if (affinity == global::_v._hw)
        {
            index++;
        }

        // Results outside 0..MaskedLength become the sentinels, and MaskedLength itself is kept.
        // For example, with MaskedLength 3, index 3 with _v._hw becomes 4 and then int.MaxValue.
        if (index < 0)
        {
            return int.MinValue;
        }

        if (index > MaskedLength)
        {
            return int.MaxValue;
        }

        return index;
    }

    public int ResolveEditableIndex(int charIndex, global::_v affinity)
    {
        // The range checks use the index before the _v._hw decrement, so index 0 with _v._hw
        // returns -1, which FindCharIndexAt then treats as out of range.
        if (charIndex < 0)
        {
            return int.MinValue;
        }

        if (charIndex > MaskedLength)
        {
            return int.MaxValue;
        }

        if (affinity == global::_v._hw)
        {
            charIndex--;
        }

        // An index equal to EditableCount, one past the last slot, is pulled back to the last
        // slot.
        if (charIndex == EditableCount)
        {
            return EditableCount - 1;
        }

        return charIndex;
    }

    public int FindCharIndexAt(int index)
    {
        // The valid ordinals for the direction. Right-to-left ordinals start at MaskedLength -
        // EditableCount, so negative indexes name the empty slots on the left.
        int firstOrdinal = (InputDirection != CharMaskInputDirection.RightToLeft) ? 0 : (MaskedLength - EditableCount);
        int lastOrdinal = (InputDirection != CharMaskInputDirection.RightToLeft) ? (EditableCount - 1) : (MaskedLength - 1);
        if (index < firstOrdinal)
        {
            return int.MinValue;
        }

        if (index > lastOrdinal)
        {
            return int.MaxValue;
        }

        // For example, with 5 all-slot boxes, right-to-left and MaskedLength 2, ordinals run -3 to
        // 1, and index 0 is found at box 3.
        int ordinal = firstOrdinal;
        for (int i = 0; i < this._owner.CharBoxes.Count; i++)
        {
            if (this._owner.CharBoxes[i].IsEditable)
            {
                if (ordinal == index)
                {
                    return i;
                }

                ordinal++;
            }
        }

        return int.MaxValue;
    }

    public int AdvanceIndex(int charIndex, global::_v affinity)
    {
        // Converts a box index back to a boundary: charIndex + 1 for _v._hw, otherwise charIndex.
        // Indexes outside the boxes become sentinels before the shift.
        if (charIndex < 0)
        {
            return int.MinValue;
        }

        if (charIndex >= this._owner.CharBoxes.Count)
        {
            return int.MaxValue;
        }

        if (affinity == global::_v._hw)
        {
            charIndex++;
        }

        if (charIndex < 0)
        {
            charIndex = int.MinValue;
        }

        if (charIndex > this._owner.CharBoxes.Count)
        {
            charIndex = int.MaxValue;
        }

        return charIndex;
    }

    public virtual string GetMaskedSubstring(int start, int end)
    {
        // Any sentinel end yields an empty string, so callers that got a sentinel from
        // ToDisplayIndex get nothing.
        if (end == int.MaxValue || end == int.MinValue || start == int.MaxValue || start == int.MinValue)
        {
            return string.Empty;
        }

        // The ends may come in either order.
        int offset = (start > end) ? end : start;
        int length = (start > end) ? (start - end) : (end - start);
        if (this._value.Length == 0 || this._value == null || offset < 0 || offset >= this._value.Length)
        {
            return string.Empty;
        }

        // The length is cut at the end of _value. For example, with "abc", (3, 1) gives "bc", and
        // (1, 9) gives "bc" as well.
        return this._value.Substring(offset, (offset + length >= this._value.Length) ? (this._value.Length - offset) : length);
    }

    public virtual bool TryReplaceRange(int start, int end, string value, out string newText)
    {
        // This is a dry run. Text is read while the replaced _value is in place, and _value is
        // then restored, so callers can offer the new text in TextChanging before committing.
        string saved = this._value;
        bool replaced = ReplaceMaskedRange(start, end, value);
        newText = Text;
        this._value = saved;
        return replaced;
    }

    public virtual bool ReplaceMaskedRange(int start, int end, string value)
    {
        if (value == null)
        {
            value = string.Empty;
        }

        if (this._value == null)
        {
            this._value = string.Empty;
        }

        // Value indexes are swapped if reversed and clamped to 0..MaskedLength.
        if (start > end)
        {
            int swap = end;
            end = start;
            start = swap;
        }

        if (start < 0)
        {
            start = 0;
        }

        if (start > this._value.Length)
        {
            start = this._value.Length;
        }

        if (end < 0)
        {
            end = 0;
        }

        if (end > this._value.Length)
        {
            end = this._value.Length;
        }

        bool result = false;
        // Removing characters counts as a change. An empty replacement over an empty range returns
        // false.
        if (start != end)
        {
            result = true;
            this._value = this._value.Remove(start, end - start);
        }
        else if (value == string.Empty)
        {
            return false;
        }

        // Insertion is cut so that _value never grows past EditableCount. result becomes false
        // when the value did not fit whole, even if characters were removed.
        if (value != string.Empty)
        {
            result = (EditableCount - this._value.Length >= value.Length);
            // For example, with EditableCount 5 and "abcd", replacing 1..2 with "xyz" removes 'b',
            // leaving 2 free slots, so "xy" is inserted, giving "axycd" and false.
            this._value = this._value.Insert(start, (EditableCount - this._value.Length > value.Length) ? value : value.Substring(0, EditableCount - this._value.Length));
        }

        return result;
    }

    public virtual string GetDisplayedSubstring(int start, int end)
    {
        // Returns the display between two box boundaries. Slots contribute InputText and literals
        // with text contribute Text; only boxes start..end - 1 are emitted.
        if (start < 0)
        {
            start = 0;
        }

        if (end > this._owner.CharBoxes.Count)
        {
            end = this._owner.CharBoxes.Count;
        }

        if (start == end)
        {
            return string.Empty;
        }

        if (start > end)
        {
            int swap = start;
            start = end;
            end = swap;
        }

        // Boundaries become box indexes, with affinity chosen so that each direction's loop
        // condition below covers boxes start..end - 1.
        int first = NormalizeIndex(start, InputDirection == CharMaskInputDirection.RightToLeft ? global::_v._hw : global::_v._hv);
        int last = NormalizeIndex(end, InputDirection == CharMaskInputDirection.LeftToRight ? global::_v._hw : global::_v._hv);
        string value = string.Empty;
        if (InputDirection == CharMaskInputDirection.LeftToRight)
        {
            // Left-to-right walks from box 0. Boxes before first are walked but not emitted, and
            // the walk stops once MaskedLength slots have passed, so empty slots after the value
            // never appear.
            int index = 0;
            int count = 0;
            while (count < MaskedLength && index <= last)
            {
                CharBoxBase charBox = CharBoxes[index];
                if (charBox.IsEditable)
                {
                    if (index >= first)
                    {
                        value += charBox.InputText;
                    }

                    count++;
                }
                else if (charBox.HasText && index >= first)
                {
                    value += charBox.Text;
                }

                index++;
            }

            // Literals that directly follow the last filled slot are added up to the next slot.
            // For example, for slot, '-', slot, '-', slot with one character typed, the result is
            // that character plus "-". With nothing typed, only literals before the first slot
            // appear.
            while (count <= EditableCount && index < CharBoxes.Count && index <= last && !CharBoxes[index].IsEditable)
            {
                CharBoxBase charBox2 = CharBoxes[index];
                if (charBox2.HasText && index >= first)
                {
                    value += charBox2.Text;
                }

                index++;
            }
        }
        else
        {
            // Right-to-left mirrors this from the last box. position counts slots down from
            // EditableCount - 1 and stops after MaskedLength slots, then literals just before the
            // filled run are prepended.
            int index = CharBoxes.Count - 1;
            int position = EditableCount - 1;
            while (position >= EditableCount - MaskedLength && index > first)
            {
                CharBoxBase charBox = CharBoxes[index];
                if (charBox.IsEditable)
                {
                    if (index < last)
                    {
                        value = charBox.InputText + value;
                    }

                    position--;
                }
                else if (charBox.HasText && index < last)
                {
                    value = charBox.Text + value;
                }

                index--;
            }

            // Adds literals directly left of the filled run, stopping at the first slot or at the
            // start of the range.
            while (position >= -1 && index >= 0 && index > first && !CharBoxes[index].IsEditable)
            {
                CharBoxBase charBox2 = CharBoxes[index];
                if (charBox2.HasText && index < last)
                {
                    value = charBox2.Text + value;
                }

                index--;
            }
        }

        return value;
    }

    public virtual bool TryInsertRange(int start, int end, string value, out string newText)
    {
        // This is a dry run of InsertMaskedText. The resulting Text is captured and _value
        // restored, so the Text setter can offer it in TextChanging.
        string saved = this._value;
        bool inserted = InsertMaskedText(start, end, value);
        newText = Text;
        this._value = saved;
        return inserted;
    }

    public virtual bool InsertMaskedText(int start, int end, string value)
    {
        // With no slots nothing can be typed. The call succeeds only if value matches the start of
        // the display (left-to-right) or its end (right-to-left), and nothing changes.
        if (EditableCount <= 0)
        {
            string text = Text;
            if (!string.IsNullOrEmpty(text))
            {
                string displayedPart = text.Substring((InputDirection != CharMaskInputDirection.RightToLeft) ? 0 : (text.Length - value.Length), value.Length);
                if (displayedPart != value)
                {
                    return false;
                }
            }
        }
        else
        {
            int rangeStart = start < end ? start : end;
            int rangeEnd = start < end ? end : start;
            // Boundaries outside the boxes fail without changing anything.
            if (rangeStart < 0 || rangeEnd > this._owner.CharBoxes.Count)
            {
                return false;
            }

            string saved = this._value;
            // Value indexes covered by the range. The characters inside are removed first, and the
            // new ones are inserted at index.
            int valueStart = MoveCaretCommand.ToDisplayIndex(this, rangeStart, global::_v._hw);
            int valueEnd = MoveCaretCommand.ToDisplayIndex(this, rangeEnd, global::_v._hv);
            int index = valueStart > 0 ? valueStart : 0;
            if (valueStart < valueEnd && valueEnd > 0)
            {
                this._value = this._value.Remove(index, (valueEnd - index > this._value.Length) ? (this._value.Length - index) : (valueEnd - index));
            }

            // caretIndex is the boundary of index. begin is the range's first box in input order
            // (rangeStart left-to-right, rangeEnd right-to-left), and startBox is where slot
            // filling begins.
            global::_v affinity = (InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
            int caretIndex = MoveCaretCommand.ToCaretIndex(this, index, affinity);
            int begin = NormalizeIndex((InputDirection != CharMaskInputDirection.RightToLeft) ? rangeStart : rangeEnd, affinity);
            int startBox = NormalizeIndex(caretIndex, affinity);
            int consumed = 0;
            int position;
            if (InputDirection != CharMaskInputDirection.RightToLeft)
            {
                // Literals between the range start and the first slot must open value with their
                // exact text. They are consumed before any slot character, and a mismatch fails
                // and restores _value.
                if (caretIndex != rangeStart)
                {
                    for (int i = begin; i < startBox; i++)
                    {
                        if (!this._owner.CharBoxes[i].IsEditable && this._owner.CharBoxes[i].HasText)
                        {
                            string literal = this._owner.CharBoxes[i].Text;
                            if (consumed + literal.Length > value.Length || value.Substring(consumed, literal.Length) != literal)
                            {
                                this._value = saved;
                                return false;
                            }

                            consumed += literal.Length;
                        }
                    }
                }

                // The loop stops when value is used up, when the boxes run out, or once position
                // passes EditableCount. position starts at MaskedLength and counts accepted
                // characters.
                position = MaskedLength;
                int j = startBox;
                while (consumed < value.Length && position <= EditableCount && j < this._owner.CharBoxes.Count)
                {
                    if (this._owner.CharBoxes[j].IsEditable)
                    {
                        // One input character per slot is passed through the format. A character
                        // the format drops leaves slotText empty.
                        string slotText = value.Substring(consumed, 1);
                        if (Filter.Format != null && Filter.Format.Length != 0)
                        {
                            slotText = ApplyFormat(slotText);
                        }

                        if (slotText.Length > 0)
                        {
                            // Each accepted character is inserted at consumed + index. consumed also
                            // counts literal characters already consumed, so it is the offset into
                            // value, not the slot count.
                            if (!ReplaceMaskedRange(consumed + index, consumed + index, slotText))
                            {
                                this._value = saved;
                                return false;
                            }

                            position++;
                        }
                        else
                        {
                            // A dropped character keeps j on the same slot, because j-- cancels
                            // the j++ below. The next character then tries this slot, while
                            // consumed moves past the dropped one.
                            j--;
                        }

                        consumed++;
                    }
                    else if (this._owner.CharBoxes[j].HasText)
                    {
                        // A literal box must appear in value at this point. If value ends partway,
                        // its remaining tail only needs to be the beginning of the literal's text,
                        // and that counts as consuming it.
                        string literal2 = this._owner.CharBoxes[j].Text;
                        if (consumed + literal2.Length <= value.Length)
                        {
                            if (value.Substring(consumed, literal2.Length) == literal2)
                            {
                                consumed += literal2.Length;
                            }
                            else
                            {
                                this._value = saved;
                                return false;
                            }
                        }
                        else if (literal2.StartsWith(value.Substring(consumed, value.Length - consumed)))
                        {
                            // For example, with literal "-)" and a remaining value of "-",
                            // StartsWith succeeds, consumed jumps by 2 and the loop ends.
                            consumed += literal2.Length;
                        }
                        else
                        {
                            this._value = saved;
                            return false;
                        }
                    }

                    j++;
                }
            }
            else
            {
                // Right-to-left input is matched from the end of value backwards. consumedFromEnd counts
                // characters consumed from the right.
                int consumedFromEnd = 0;
                // capacity is all literal text plus one character per slot. Longer input keeps
                // only its first capacity characters.
                int capacity = 0;
                foreach (CharBoxBase item in this._owner.CharBoxes)
                {
                    if (item is CharBoxLiteral)
                    {
                        capacity += item.Text.Length;
                    }
                }

                capacity += EditableCount;
                if (value.Length > capacity)
                {
                    value = value.Substring(0, capacity);
                }

                // This mirrors the left-to-right literal check, matching literals against the end
                // of value while walking from begin down to startBox.
                if (caretIndex != rangeEnd)
                {
                    for (int boxIndex = begin; boxIndex > startBox; boxIndex--)
                    {
                        if (!this._owner.CharBoxes[boxIndex].IsEditable && this._owner.CharBoxes[boxIndex].HasText)
                        {
                            string literal3 = this._owner.CharBoxes[boxIndex].Text;
                            if (consumedFromEnd + literal3.Length > value.Length || value.Substring(value.Length - consumedFromEnd - literal3.Length, literal3.Length) != literal3)
                            {
                                this._value = saved;
                                return false;
                            }

                            consumedFromEnd += literal3.Length;
                        }
                    }
                }

                // Walks boxes leftward from startBox, taking characters from the end of value.
                // Each slot character is inserted at the same index, and because they arrive
                // last-first the original order is preserved.
                for (int boxIndex = startBox; consumedFromEnd < value.Length; boxIndex--)
                {
                    if (this._owner.CharBoxes[boxIndex].IsEditable)
                    {
                        string slotText = value.Substring(value.Length - consumedFromEnd - 1, 1);
                        if (Filter.Format != null && Filter.Format.Length != 0)
                        {
                            slotText = ApplyFormat(slotText);
                        }

                        if (slotText.Length > 0)
                        {
                            if (!ReplaceMaskedRange(index, index, slotText))
                            {
                                this._value = saved;
                                return false;
                            }
                        }
                        else
                        {
                            // A filtered-out character leaves boxIndex on the same box for the next
                            // character. This mirrors the left-to-right branch.
                            boxIndex++;
                        }

                        consumedFromEnd++;
                    }
                    else if (this._owner.CharBoxes[boxIndex].HasText)
                    {
                        // A literal must match value's characters just before those already
                        // consumed from the end.
                        string literal4 = this._owner.CharBoxes[boxIndex].Text;
                        if (consumedFromEnd + literal4.Length <= value.Length)
                        {
                            if (value.Substring(value.Length - consumedFromEnd - literal4.Length, literal4.Length) == literal4)
                            {
                                consumedFromEnd += literal4.Length;
                            }
                            else
                            {
                                this._value = saved;
                                return false;
                            }
                        }
                        else
                        {
                            // When value runs out inside a literal, what is left of value must
                            // equal the literal's tail.
                            string remaining = value.Substring(0, value.Length - consumedFromEnd);
                            if (remaining == literal4.Substring(literal4.Length - remaining.Length, remaining.Length))
                            {
                                consumedFromEnd += literal4.Length;
                            }
                            else
                            {
                                this._value = saved;
                                return false;
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    public Rect GetEditorBounds()
    {
        // The presenter's actual size placed at the origin, in presenter coordinates.
        // ScrollToCaret tests box and caret rectangles against it.
        Rect result = new Rect(0.0, 0.0, this._owner.Presenter.ActualWidth, this._owner.Presenter.ActualHeight);
        result.X = 0.0;
        result.Y = 0.0;
        result.Width = Math.Max(0.0, result.Width);
        result.Height = Math.Max(0.0, result.Height);
        return result;
    }

    public override void AppendText(string text)
    {
        // Goes through the Text setter, so the combined text is stripped, formatted and fitted to
        // the slots. The selection then collapses at the end of the new text.
        Text += text;
        SelectionStart = Text.Length;
        SelectionLength = 0;
    }

    protected override void ProcessTextInputCore(string input)
    {
        // After the base handling, each non-control character is typed through ProcessInput with
        // the live modifier keys.
        base.ProcessTextInputCore(input);
        ProcessInput(input, Keyboard.Modifiers);
    }

    public override void ScrollToCaret()
    {
        // Nothing scrolls when no box has text, since there is no caret box to bring into view.
        bool hasText = false;
        for (int i = 0; i < this._owner.CharBoxes.Count; i++)
        {
            if (this._owner.CharBoxes[i].HasText)
            {
                hasText = true;
                break;
            }
        }

        if (hasText)
        {
            // In right-to-left overwrite mode, the affinity depends on whether the caret is at or
            // past the caret index of MaskedLength, the same rule CaretBias and MoveCaretCommand
            // use.
            global::_v affinity = (InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
            if (InputDirection == CharMaskInputDirection.RightToLeft && !InsertMode)
            {
                if (CaretPosition >= MoveCaretCommand.ToCaretIndex(this, MaskedLength, global::_v._hw))
                {
                    affinity = global::_v._hv;
                }
                else
                {
                    affinity = global::_v._hw;
                }
            }

            int boxIndex = NormalizeIndex(CaretPosition, affinity);
            // Sentinels and out-of-range results are clamped to the first or last box so that
            // GetCharBounds gets a real index.
            if (boxIndex == int.MaxValue || boxIndex >= this._owner.CharBoxes.Count)
            {
                boxIndex = this._owner.CharBoxes.Count - 1;
            }
            else if (boxIndex == int.MinValue || boxIndex < 0)
            {
                boxIndex = 0;
            }

            Rect charRect = GetCharBounds(boxIndex);
            // Boxes with zero width or height, such as those not yet laid out, leave the view
            // unchanged.
            if (!(charRect.Width == 0.0) && !(charRect.Height == 0.0))
            {
                Rect editorRect = GetEditorBounds();
                Rect caretRect = GetCaretRect();
                // Scrolls only when the box or the caret strip lies partly outside the editor.
                if (!(editorRect.Width == 0.0) && !(editorRect.Height == 0.0) && (!editorRect.Contains(charRect) || !editorRect.Contains(caretRect)))
                {
                    // Starts from the presenter's current layout offset, negated. Each branch
                    // shifts it so that the box's right edge meets the editor's right edge, or its
                    // left edge meets the editor's left edge.
                    double layoutOffset = 0.0 - this._owner.Presenter.RealLayoutOffset;
                    // Scrolls right when the caret is past the right edge, or when the box sticks
                    // out and is narrower than the editor, unless the caret is at the first text
                    // box.
                    if (caretRect.Left > editorRect.Right || ((caretRect.Right > editorRect.Right || (charRect.Right > editorRect.Right && charRect.Width < editorRect.Width)) && CaretPosition != MoveCaretCommand.FindFirstCharStart(this)))
                    {
                        if (InputDirection == CharMaskInputDirection.RightToLeft)
                        {
                            layoutOffset -= charRect.Right - editorRect.Right;
                        }
                        else if (CaretPosition != MoveCaretCommand.FindLastCharEnd(this))
                        {
                            // In left-to-right, a box wider than the editor is aligned by its left
                            // edge, so its start stays visible.
                            if (charRect.Width >= editorRect.Width)
                            {
                                layoutOffset -= charRect.Left - editorRect.Left;
                            }
                            else
                            {
                                // For example, with the box's right edge at 120 and the editor's
                                // at 100, layoutOffset drops by 20, and X below becomes 20 if
                                // there was no prior offset.
                                layoutOffset -= charRect.Right - editorRect.Right;
                            }
                        }
                        else
                        {
                            layoutOffset -= charRect.Right - editorRect.Right;
                        }
                    }
                    else if (caretRect.Right < editorRect.Left || caretRect.Left < editorRect.Left || (charRect.Left < editorRect.Left && charRect.Width < editorRect.Width && CaretPosition != MoveCaretCommand.FindFirstCharStart(this)))
                    {
                        if (InputDirection == CharMaskInputDirection.LeftToRight)
                        {
                            layoutOffset += editorRect.Left - charRect.Left;
                        }
                        else if (CaretPosition != MoveCaretCommand.FindFirstCharStart(this))
                        {
                            // In right-to-left, a box wider than the editor is aligned by its
                            // right edge.
                            if (charRect.Width >= editorRect.Width)
                            {
                                layoutOffset += editorRect.Right - charRect.Right;
                            }
                            else
                            {
                                layoutOffset += editorRect.Left - charRect.Left;
                            }
                        }
                        else
                        {
                            layoutOffset += editorRect.Left - charRect.Left;
                        }
                    }

                    // Y is carried over unchanged; the two negations cancel.
                    double verticalOffset = 0.0 - this._viewOffset.Y;
                    // X is never negative, so the content is never shifted past its own start.
                    this._viewOffset.X = Math.Max(0.0 - layoutOffset, 0.0);
                    this._viewOffset.Y = 0.0 - verticalOffset;
                    this._owner.Presenter.InvalidateArrange();
                }
            }
        }
    }

    public override void Clear()
    {
        // ClearCommand removes every value character through CaretBias with isClear set, so
        // Modified stays unchanged.
        ClearCommand command = new ClearCommand();
        command.Execute(this);
    }

    internal string ApplyFormat(string s)
    {
        if (s == null)
        {
            // Null gives an empty string, not null, so callers can use the result directly.
            return "";
        }

        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        int length = s.Length;
        string text;
        int index;
        ExclusionFilter filter = Filter;
        // Check advances index past what it accepted, and i = index - 1 resumes the loop there. A
        // rejected character returns nothing and is skipped. For example, if the format accepts
        // only digits, "1a2" gives "12".
        for (int i = 0; i < length; i++)
        {
            index = i;
            text = filter.Check(s, ref index);
            if (text != null && text.Length != 0)
            {
                stringBuilder.Append(text);
                i = index - 1;
            }
        }

        return stringBuilder.ToString();
    }

    internal void SetInsertModeFlag(bool overWriteValue)
    {
        // Sets the field without raising PropertyChanged. The arrow and mouse commands use it to
        // force insert mode during a move and restore the saved mode afterwards.
        this._insertMode = overWriteValue;
    }

    internal void MoveSelectionStart(int position)
    {
        // Turns the text offset position into a box boundary, walking boxes from the input's start
        // side and summing each box's Text length.
        bool leftToRight = InputDirection == CharMaskInputDirection.LeftToRight;
        int firstBox = leftToRight ? 0 : this._owner.CharBoxes.Count;
        int lastBox = leftToRight ? this._owner.CharBoxes.Count : 0;
        int startBox = firstBox;
        int startOffset = startBox;
        int step = leftToRight ? 1 : (-1);
        int passedLength = 0;
        int length = Text.Length;
        // An empty display leaves the selection unchanged.
        if (length > 0)
        {
            int i = firstBox;
            while (leftToRight ? (i <= lastBox) : (i >= lastBox))
            {
                if (leftToRight)
                {
                    // Left-to-right stops at the first boundary where the summed text reaches
                    // position or the whole text. For example, with boxes showing "1", "-", "2",
                    // "3", position 2 stops at boundary 2.
                    if (!(passedLength < position && passedLength < length))
                    {
                        startBox = i;
                        startOffset = passedLength;
                        break;
                    }
                }
                else if (passedLength >= length || length - passedLength <= position)
                {
                    startBox = i;
                    startOffset = length - passedLength;
                    break;
                }

                passedLength += this._owner.CharBoxes[NormalizeIndex(i, leftToRight ? global::_v._hv : global::_v._hw)].Text.Length;
                i += step;
            }

            // The current selection is carried over by its text length, so after the move it
            // covers the same number of displayed characters from the new start.
            int selectedLength = SelectedContent.Length;
            int endBox = startBox;
            int extendedLength = 0;
            for (int j = startBox; j <= this._owner.CharBoxes.Count; j++)
            {
                if (startOffset + extendedLength >= length || extendedLength >= selectedLength)
                {
                    endBox = j;
                    break;
                }

                extendedLength += this._owner.CharBoxes[NormalizeIndex(j, global::_v._hw)].Text.Length;
            }

            // ExtendSelectionCommand snaps both ends to text boundaries before setting the
            // selection.
            new ExtendSelectionCommand(startBox, endBox).Execute(this);
        }
    }

    internal void MoveSelectionEnd(int position)
    {
        // The new end is measured from the current anchor and selection start, so this must follow
        // MoveSelectionStart, as it does in Select and the SelectionLength setter.
        int selectionStart = this.ComputeSelectionStart();
        int anchor = this.AnchorPosition;
        int endBox = anchor;
        int length = this.Text.Length;
        int extendedLength = 0;
        for (int i = anchor; i <= this._owner.CharBoxes.Count; i++)
        {
            // Walks boxes from the anchor, adding their text, until the offset reaches position or
            // the end of Text. For example, with the start at offset 2 and position 4 over
            // one-character boxes, it ends two boxes later.
            if (selectionStart + extendedLength >= length || selectionStart + extendedLength >= position)
            {
                endBox = i;
                break;
            }

            extendedLength += this._owner.CharBoxes[this.NormalizeIndex(i, global::_v._hw)].Text.Length;
        }

        new ExtendSelectionCommand(anchor, endBox).Execute(this);
    }

    internal int ComputeSelectionStart()
    {
        // Offset 0 is returned when no box has text.
        int textBoxCount = 0;
        foreach (CharBoxBase charBox in this._owner.CharBoxes)
        {
            if (charBox.HasText)
            {
                textBoxCount++;
                break;
            }
        }

        if (textBoxCount <= 0)
        {
            return 0;
        }

        global::_v affinity = (this.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
        // The walk starts at the caret index of the value's start. For a full right-to-left value
        // it starts at the first text box.
        int firstCaret = MoveCaretCommand.ToCaretIndex(this, int.MinValue, affinity);
        if (this.IsAtMaxLength && this.InputDirection == CharMaskInputDirection.RightToLeft)
        {
            firstCaret = MoveCaretCommand.FindFirstCharStart(this);
        }

        int firstBox = this.NormalizeIndex(firstCaret, global::_v._hw);
        if (firstBox == int.MinValue || firstBox == int.MaxValue)
        {
            firstBox = 0;
        }

        // Steps back over literals before the first slot so that their text counts toward the
        // offset.
        while (firstBox - 1 >= 0 && !this._owner.CharBoxes[firstBox - 1].IsEditable)
        {
            firstBox--;
        }

        int fromBox = firstBox;
        // Sums box text up to the left end of the selection, whichever end that is.
        int toBox = Math.Min(this.AnchorPosition, this.CaretPosition);
        int offset = 0;
        int length = this.Text.Length;
        for (int i = fromBox; i < toBox; i++)
        {
            int boxIndex = this.NormalizeIndex(i, global::_v._hv);
            CharBoxBase charBox2 = this._owner.CharBoxes[boxIndex];
            offset += charBox2.Text.Length;
            // Stops once the offset reaches the display length.
            if (offset >= length)
            {
                break;
            }
        }

        return offset;
    }

    private void BeginSelectionBatch()
    {
        this._selectionBatch = true;
    }

    private void EndSelectionBatch()
    {
        // Raises SelectionChanged once if any SetSelectionRange call inside the batch changed the
        // selection.
        this._selectionBatch = false;
        if (this._selectionChangedPending)
        {
            this._selectionChangedPending = false;
            this.OnSelectionChanged(new EventArgs());
        }
    }

    internal void OnMouseDown(MouseButtonEventArgs e, ModifierKeys stateKeys)
    {
        bool shift = (stateKeys & ModifierKeys.Shift) == ModifierKeys.Shift;
        bool control = (stateKeys & ModifierKeys.Control) == ModifierKeys.Control;
        // The press point is kept in presenter coordinates, and edges count as inside the editor.
        this._mouseDownPoint = e.GetPosition(this._owner.Presenter);
        this._outsideClick = this.IsOutsideEditor(this._mouseDownPoint);
        if (e.ChangedButton == MouseButton.Left)
        {
            this._mouseDown = true;
        }

        if ((e.ChangedButton & MouseButton.Left) == MouseButton.Left)
        {
            // Without Ctrl, a repeated press inside the editor and without Shift counts as a
            // multi-click. ClickCount 2, 4 and so on run CaretClickCommand; 3, 5 and so on run
            // OnDoubleClick, which selects all and raises DoubleClicked.
            if (!control)
            {
                if (!shift && e.ClickCount > 1 && !this._outsideClick)
                {
                    int extraClicks = e.ClickCount - 1;
                    if (extraClicks % 2 == 0)
                    {
                        this.OnDoubleClick(EventArgs.Empty);
                    }
                    else
                    {
                        // _mouseDown is cleared so the following mouse moves do not drag over the
                        // box CaretClickCommand selected.
                        this._mouseDown = false;
                        CaretClickCommand command = new CaretClickCommand(this._mouseDownPoint);
                        command.Execute(this);
                    }

                    return;
                }
            }
            else
            {
                // A Ctrl press makes the following mouse moves keep everything selected.
                this._controlClicked = true;
            }

            // Only a press that set _mouseDown starts a drag. Inside the editor MouseDragCommand
            // places the caret; outside it, the input is only focused. Either way the presenter
            // captures the mouse.
            if (this._mouseDown)
            {
                if (!this._outsideClick)
                {
                    bool overWriteValue = InsertMode;
                    // Insert mode is forced on during placement, since several caret rules depend
                    // on it.
                    SetInsertModeFlag(overWriteValue: true);
                    MouseDragCommand command2 = new MouseDragCommand(stateKeys, _mouseDownPoint);
                    command2.Execute(this);
                    // Restoring through the property calls NotifyPropertyChanged when the saved
                    // mode was overwrite; that method takes no action for "InsertMode".
                    InsertMode = overWriteValue;
                }
                else
                {
                    FocusInput();
                }

                this._owner.Presenter.CaptureMouse();
            }
        }
    }

    private bool IsOutsideEditor(Point currentPoint)
    {
        if (!(currentPoint.X < 0.0) && !(currentPoint.X > this._owner.Presenter.ActualWidth) && !(currentPoint.Y < 0.0) && !(currentPoint.Y > this._owner.Presenter.ActualHeight))
        {
            return false;
        }

        return true;
    }

    internal void OnMouseMove(MouseEventArgs e, ModifierKeys stateKeys)
    {
        // Drags only while a press that began inside the editor is active, the left button is
        // still held, and OnBeforeEditing has not just highlighted everything.
        if (this._mouseDown && Mouse.LeftButton == MouseButtonState.Pressed && !this._outsideClick && !this._suppressDrag)
        {
            if (this._controlClicked)
            {
                // A Ctrl drag keeps the whole text selected and re-selects only if the selection
                // has shrunk.
                if (AnchorPosition != MoveCaretCommand.FindFirstCharStart(this) || CaretPosition != MoveCaretCommand.FindLastCharEnd(this))
                {
                    new ExtendSelectionCommand(int.MinValue, int.MaxValue).Execute(this);
                }
            }
            else
            {
                Point position = e.GetPosition(this._owner.Presenter);
                // The caret end follows the pointer's nearest boundary while the anchor stays
                // fixed.
                int charIndex = this.GetCharIndexFromPoint(position);
                if (charIndex != CaretPosition)
                {
                    SelectRangeCommand command = new SelectRangeCommand(AnchorPosition, charIndex);
                    command.Execute(this);
                }
            }
        }
    }

    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        // Capture can end through OnHostMouseUp or through the system taking it, and in both cases
        // all drag state is reset here.
        this._controlClicked = false;
        this._mouseDown = false;
        this._suppressDrag = false;
    }

    protected virtual void OnDoubleClick(EventArgs e)
    {
        // Selects all and then raises DoubleClicked. OnMouseDown calls this for ClickCount 3, 5
        // and so on.
        SelectAllCommand command = new SelectAllCommand();
        command.Execute(this);
        RaiseDoubleClick(e);
    }

    internal void OnKeyDown(KeyEventArgs e, ModifierKeys stateKeys)
    {
        // Keys are ignored during a left-button drag and while input is disabled.
        if (Mouse.LeftButton == MouseButtonState.Pressed && this._mouseDown)
        {
            return;
        }

        if (IsIMEProcessing)
        {
            return;
        }

        bool shift = (stateKeys & ModifierKeys.Shift) == ModifierKeys.Shift;
        // Set first, so every branch below counts as handled. Only the final else gives it back.
        e.Handled = true;
        if (e.Key == Key.Back)
        {
            BackspaceCommand command = new BackspaceCommand(stateKeys);
            command.Execute(this);
        }
        else if (e.Key == Key.Delete)
        {
            // Shift+Delete with a selection cuts it to the clipboard instead of deleting.
            if (shift && CaretPosition - AnchorPosition != 0)
            {
                this.Cut();
                return;
            }

            DeleteCommand command2 = new DeleteCommand(stateKeys);
            command2.Execute(this);
        }
        else if (e.Key == Key.Left)
        {
            LeftArrowCommand command3 = new LeftArrowCommand(stateKeys);
            command3.Execute(this);
        }
        else if (e.Key == Key.Right)
        {
            RightArrowCommand command4 = new RightArrowCommand(stateKeys);
            command4.Execute(this);
        }
        else if (e.Key == Key.Home)
        {
            HomeCommand command5 = new HomeCommand(stateKeys);
            command5.Execute(this);
        }
        else if (e.Key == Key.End)
        {
            EndCommand command6 = new EndCommand(stateKeys);
            command6.Execute(this);
        }
        else if (e.Key == Key.Space)
        {
            // Space is typed through ProcessInput like composed text, with the same filter and
            // overwrite rules.
            ProcessInput(" ", stateKeys);
        }
        else
        {
            // Other keys, such as Tab, Enter and Insert, are left unhandled for the command
            // bindings and the base class.
            e.Handled = false;
        }
    }

    private void ProcessInput(string text, ModifierKeys stateKeys)
    {
        string input = text;
        for (int i = 0; i < input.Length; i++)
        {
            // Control characters are skipped without raising InvalidInput.
            if (!char.IsControl(input[i]))
            {
                char? c = null;
                // The following character is passed along so that CharInputCommand can combine the
                // pair. When it does, that character is skipped here.
                if (i + 1 < input.Length)
                {
                    c = input[i + 1];
                }

                CharInputCommand command = new CharInputCommand(stateKeys, input[i], c);
                command.Execute(this);
                if (command.SecondConsumed)
                {
                    i++;
                }
            }
        }
    }

    internal void OnTextComposition(TextCompositionEventArgs e, ModifierKeys stateKeys)
    {
        // Composed text is ignored while a left-button drag is in progress, and in that case the
        // event stays unhandled.
        if (Mouse.LeftButton == MouseButtonState.Pressed && this._mouseDown)
        {
            return;
        }

        ProcessInput(e.Text, stateKeys);
        e.Handled = true;
    }

    internal void InsertText(string inputString, ModifierKeys stateKeys)
    {
        // Programmatic typing takes the same path as keyboard input, including the filter,
        // overwrite and ExitOnLastChar.
        ProcessInput(inputString, stateKeys);
    }

    protected internal override void ProcessBackSpaceKey()
    {
        // Uses the live modifier keys, unlike OnDeleteExecuted, which always passes none.
        BackspaceCommand command = new BackspaceCommand(Keyboard.Modifiers);
        command.Execute(this);
    }

    protected internal override void ProcessDeleteKey()
    {
        DeleteCommand command = new DeleteCommand(Keyboard.Modifiers);
        command.Execute(this);
    }

    protected internal override void ProcessTabKey()
    {
        // Only raises KeyExit; moving focus is left to whoever handles that event.
        if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
        {
            base.OnKeyExit(new KeyExitEventArgs(ExitKey.ShiftTab));
        }
        else
        {
            base.OnKeyExit(new KeyExitEventArgs(ExitKey.Tab));
        }
    }

    /// <summary>
    /// Does nothing, so the base class's text-input handling does not run for this editor.
    /// </summary>
    protected internal override void OnTextInput(TextCompositionEventArgs e)
    {
    }

    private Rect GetCaretRect()
    {
        int position = -1;
        bool needUpdate = true;
        // Gets the caret box and which edge of it the caret is drawn on.
        GetCaretPosition(ref position, ref needUpdate);
        Rect result = GetCharBounds(position);
        // When needUpdate is true, the strip is 4 units wide at the box's left edge. Otherwise it
        // is 4 units wide at the box's right edge.
        if (needUpdate)
        {
            result.Width = 4.0;
        }
        else
        {
            result.X += result.Width - 4.0;
            result.Width = 4.0;
        }

        return result;
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        UpdateCaret();
        base.OnEnabledChanged(e);
    }

    protected override void OnHideSelectionChanged(EventArgs e)
    {
        // Box highlight states are recomputed so that the HideSelection rule in
        // UpdateSelectionState applies at once.
        int selectionStart = Math.Min(AnchorPosition, CaretPosition);
        int selectionEnd = Math.Max(AnchorPosition, CaretPosition);
        UpdateSelectionState(selectionStart, selectionEnd);
    }

    internal void OnLostFocus(RoutedEventArgs e, ModifierKeys stateKeys)
    {
        // Losing focus ends any drag and hides the selection when HideSelection is set.
        this._mouseDown = false;
        this.HideSelectionVisual();
    }

    internal override void UpdateSelectionVisual()
    {
        // Shows the selection only while keyboard focus is inside the owner.
        if (this._owner.IsKeyboardFocusWithin)
        {
            ShowSelectionVisual();
        }
    }

    internal override void OnKeyboardFocusChanged(KeyboardFocusChangedEventArgs e)
    {
        base.OnKeyboardFocusChanged(e);
        // When focus is lost, this stores the result of DropDownWindow.m_dkh for the newly focused
        // element. On other focus events the stored value is kept.
        if (e.RoutedEvent == Keyboard.LostKeyboardFocusEvent)
        {
            UIElement focusedElement = Keyboard.FocusedElement as UIElement;
            this._focusInDropDown = (focusedElement != null && DropDownWindow.m_dkh(base.UiScope, focusedElement));
        }

        // Selection visuals are hidden unless the last focus loss went into the drop-down.
        if (!this._focusInDropDown)
        {
            HideSelectionVisual();
        }
    }

    private void HideSelectionVisual()
    {
        // When HideSelection is off, the selection stays drawn without focus.
        if (this._owner.HideSelection)
        {
            foreach (CharBoxBase charBox in this._owner.CharBoxes)
            {
                if (charBox is CharBoxEditable)
                {
                    (charBox as CharBoxEditable).m_flc();
                }
                else if (charBox is CharBoxLiteral)
                {
                    (charBox as CharBoxLiteral).m_flc();
                }
            }
        }
    }

    private void ShowSelectionVisual()
    {
        // Calls m_flb on every slot and literal box, regardless of HideSelection.
        foreach (CharBoxBase charBox in this._owner.CharBoxes)
        {
            if (charBox is CharBoxEditable)
            {
                (charBox as CharBoxEditable).m_flb();
            }
            else if (charBox is CharBoxLiteral)
            {
                (charBox as CharBoxLiteral).m_flb();
            }
        }
    }

    internal void OnFocusVisualUpdate(RoutedEventArgs e, ModifierKeys stateKeys)
    {
        this.ShowSelectionVisual();
    }

    internal void UpdateCaret()
    {
        int position = -1;
        bool needUpdate = true;
        // The presenter may not exist yet. The position is computed anyway but used only when it
        // does.
        this.GetCaretPosition(ref position, ref needUpdate);
        if (this._owner.Presenter != null)
        {
            this._owner.Presenter.UpdateCaret(position, needUpdate);
        }
    }

    private void GetCaretPosition(ref int position, ref bool needUpdate)
    {
        // The defaults, -1 and left edge, are kept when no box has text.
        position = -1;
        needUpdate = true;
        int textBoxCount = 0;
        foreach (CharBoxBase charBox in this.CharBoxes)
        {
            if (charBox.HasText)
            {
                textBoxCount++;
                break;
            }
        }

        if (textBoxCount != 0)
        {
            int anchor = this.AnchorPosition;
            int caret = this.CaretPosition;
            // With an empty selection, a caret at the end of the last text box is drawn on the
            // right edge of the box before it.
            if (anchor == caret)
            {
                if (caret == MoveCaretCommand.FindLastCharEnd(this))
                {
                    needUpdate = false;
                }

                // In right-to-left insert mode, the right edge is used everywhere except at the
                // first text box. In overwrite mode it is used only at the caret index of
                // MaskedLength.
                if (this.InputDirection == CharMaskInputDirection.RightToLeft)
                {
                    if (this.InsertMode && caret != MoveCaretCommand.FindFirstCharStart(this))
                    {
                        needUpdate = false;
                    }

                    if (!this.InsertMode && caret == MoveCaretCommand.ToCaretIndex(this, this.MaskedLength, global::_v._hv))
                    {
                        needUpdate = false;
                    }
                }
            }
            else if (caret > anchor)
            {
                needUpdate = false;
            }

            // Caret values past the boxes are clamped before conversion. The right-edge case uses
            // _v._hw, so it points at the box before the caret.
            position = this.NormalizeIndex(caret > this.CharBoxes.Count ? this.CharBoxes.Count : caret, needUpdate ? global::_v._hv : global::_v._hw);
        }
    }

    public string GetCharAt(int index)
    {
        string result = string.Empty;
        // Returns the raw-value character that belongs in the editable box at index. It is empty
        // when the index is out of range, the raw value is empty, the box is not a
        // CharBoxEditable, or the box already has input.
        if (index < 0 || index >= this._owner.CharBoxes.Count)
        {
            return result;
        }

        if (string.IsNullOrEmpty(this._rawValue))
        {
            return string.Empty;
        }

        CharBoxEditable editableBox = this._owner.CharBoxes[index] as CharBoxEditable;
        if (editableBox == null || !string.IsNullOrEmpty(editableBox.InputText))
        {
            return string.Empty;
        }

        string text = this._rawValue;
        // The raw value is formatted first, so characters the format rejects do not shift the
        // slots.
        if (Filter.Format != null && Filter.Format.Length > 0)
        {
            text = ApplyFormat(this._rawValue);
        }

        if (InputDirection == CharMaskInputDirection.LeftToRight)
        {
            // Left-to-right counts slots up to and including index. For example, with raw "12345",
            // the third slot gives "3".
            int slotNumber = 0;
            for (int i = 0; i <= index; i++)
            {
                if (this._owner.CharBoxes[i].IsEditable)
                {
                    slotNumber++;
                }
            }

            if (text.Length < slotNumber)
            {
                return string.Empty;
            }

            return text.Substring(slotNumber - 1, 1);
        }

        int slotFromRight = 0;
        // Right-to-left counts slots from index to the end and reads from the raw value's end. For
        // example, with raw "12345", the last slot gives "5".
        for (int boxIndex = this._owner.CharBoxes.Count - 1; boxIndex >= index; boxIndex--)
        {
            if (this._owner.CharBoxes[boxIndex].IsEditable)
            {
                slotFromRight++;
            }
        }

        // In right-to-left, a raw value longer than the box count keeps only its first
        // CharBoxes.Count characters.
        if (text.Length > this._owner.CharBoxes.Count)
        {
            text = text.Substring(0, this._owner.CharBoxes.Count);
        }

        if (text.Length < slotFromRight)
        {
            return string.Empty;
        }

        return text.Substring(text.Length - slotFromRight, 1);
    }

    public void ApplyRecommendedValue()
    {
        if (CanApplyRecommendation)
        {
            // The old value is kept for the undo entry.
            string value = Value;
            // When this assignment applies a change, NotifyPropertyChanged normally clears undo,
            // unless the owner's p_dxy is set. The entry recorded just below therefore follows
            // that clearing.
            Value = RecommendedValue;
            int length = value.Length;
            // RecommendedValue is read again after the assignment, so it is computed from the new
            // _value.
            int length2 = RecommendedValue.Length;
            // Replacing existing text records a Paste entry holding the old value, and filling an
            // empty value records an Insert. Clearing to empty records nothing.
            if (length > 0 && length2 > 0)
            {
                this.UndoBuffer.RecordEdit(EditAction.Paste, 0, length2, value);
            }
            else if (length2 > 0)
            {
                this.UndoBuffer.RecordEdit(EditAction.Insert, 0, length2, string.Empty);
            }

            // The caret goes after the last text box, and the view scrolls there through
            // MoveCaretCommand.
            int lastCharEnd = MoveCaretCommand.FindLastCharEnd(this);
            MoveCaretCommand command = new MoveCaretCommand(lastCharEnd, lastCharEnd);
            command.Execute(this);
            // Filling every slot this way raises KeyExit with CharInput when ExitOnLastChar is
            // set.
            if (ExitOnLastChar && IsAtMaxLength)
            {
                RaiseKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
            }
        }
    }

    private void SetRawValue(string value)
    {
        if (value == null)
        {
            value = string.Empty;
        }

        this._rawValue = value;
    }

    private bool CanApplyRecommendation
    {
        get
        {
            // Requires visible content, no lock, a zero PromptChar and at least one box.
            if (ContentVisible && !IsInputRestricted() && this._owner.CharBoxes.Count > 0)
            {
                return true;
            }

            return false;
        }
    }

    private string RecommendedValue
    {
        get
        {
            string text = string.Empty;
            // The raw value is formatted only when a format is set.
            text = ((Filter.Format == null || Filter.Format.Length == 0) ? this._rawValue : ApplyFormat(this._rawValue));
            // With no usable raw value, the typed value stands. With nothing typed, the whole
            // formatted raw value is returned without trimming to the slot count.
            if (string.IsNullOrEmpty(text))
            {
                return this._value;
            }

            if (string.IsNullOrEmpty(this._value))
            {
                return text;
            }

            int editableCount = this.CountEditableChars();
            // A typed value at least as long as the raw value, or one that fills every slot,
            // stands unchanged.
            if (this._value.Length >= text.Length || this._value.Length >= editableCount)
            {
                return this._value;
            }

            if (InputDirection == CharMaskInputDirection.LeftToRight)
            {
                // For left-to-right, the raw value is cut to the slot count, and its characters
                // past the typed length are appended. For example, with 5 slots, typed "ab" and
                // raw "12345", the result is "ab345".
                if (text.Length > editableCount)
                {
                    text = text.Substring(0, editableCount);
                }

                return this._value + text.Substring(this._value.Length);
            }

            if (text.Length > editableCount)
            {
                text = text.Substring(text.Length - editableCount);
            }

            // Right-to-left example: 5 slots, typed "ab", raw "12345" gives "123ab". The raw value
            // is first cut to its last editableCount characters.
            return text.Substring(0, text.Length - this._value.Length) + this._value;
        }
    }

    internal void SaveTextSnapshot()
    {
        // CommitChanges and the InputDirection setter compare Text with this snapshot to decide
        // whether to raise TextChanged.
        this._textSnapshot = Text;
    }

    internal void CommitChanges()
    {
        // Recounts the slots. Until this runs, every EditableCount check uses the old mask.
        this._editableCount = this.CountEditableChars();
        string saved = this._value;
        bool trimmed = false;
        // A value longer than the new slot count keeps its first EditableCount characters. For
        // example, 6 characters in a mask now holding 4 slots keep the first 4.
        if (this._value.Length > this.EditableCount)
        {
            this._value = this._value.Substring(0, this.EditableCount);
            trimmed = true;
        }

        // Raised only for information: Cancel is not checked. The untrimmed value is put back
        // during the call and the trimmed one restored afterwards.
        if (this.IsChangeNotifying && this._textSnapshot != Text)
        {
            string text = Text;
            string current = this._value;
            TextChangingEventArgs e = new TextChangingEventArgs(false, text);
            this._value = saved;
            this.OnTextChanging(e);
            this._value = current;
        }

        // A selection that no longer fits the boxes is reset to 0 before the caret is recomputed.
        if (this._anchor > this.CharBoxes.Count || this._caret > this.CharBoxes.Count)
        {
            this._anchor = (this._caret = 0);
        }

        // A null snapshot counts as a change, so TextChanged also fires when SaveTextSnapshot was
        // never called.
        if (this._textSnapshot == null || this._textSnapshot != Text)
        {
            this.RaiseTextChanged(EventArgs.Empty);
        }

        // ValueChanged is raised here only when trimming changed the value.
        if (trimmed)
        {
            this.RaiseValueChanged(EventArgs.Empty);
        }

        // The caret is reset to the value edge and undo is cleared, because undo positions refer
        // to the old layout.
        this.EnsureCaretValid();
        this.ClearUndo();
        this.UpdateCaret();
    }

    protected virtual void NotifyPropertyChanged(PropertyChangedEventArgs e)
    {
        // While the owner's p_dxy flag is set, no follow-up action runs.
        if (this._owner.p_dxy)
        {
            return;
        }

        string propertyName = e.PropertyName;
        // No PropertyChanged event is raised here. Value, Text and Format changes raise
        // TextChanged and ValueChanged, clear undo and reset the caret to the value edge.
        if (propertyName == "Value" || propertyName == "Text" || propertyName == "Format")
        {
            this.RaiseTextChanged(EventArgs.Empty);
            this.RaiseValueChanged(EventArgs.Empty);
            this.ClearUndo();
            this.EnsureCaretValid();
            this.UpdateCaret();
            return;
        }

        // Other names, such as InsertMode, have no effect beyond this point.
        if (!(propertyName == "InputDirection"))
        {
            return;
        }

        // A direction change moves the caret to the new value edge and refreshes the box contents.
        this.EnsureCaretValid();
        this.UpdateCaret();
        this.UpdateContents();
    }

    protected internal override void ProcessInsertKey()
    {
        // Toggles only with no modifiers and a non-fixed EditMode; InsertToggleCommand repeats
        // both checks.
        if (Keyboard.Modifiers == ModifierKeys.None && EditMode != EditMode.FixedInsert && EditMode != EditMode.FixedOverwrite)
        {
            InsertToggleCommand command = new InsertToggleCommand(Keyboard.Modifiers);
            command.Execute(this);
            // The edit status is reported after the toggle, so listeners see the new mode.
            this.ChangeEditStatus(!OverWrite);
        }
    }

    protected internal override void OnBeforeEditing()
    {
        if (this.HighlightText)
        {
            // Selects everything when editing starts, and stops the following mouse move from
            // shrinking that selection.
            this.SelectAll();
            this._suppressDrag = true;
        }

        base.OnBeforeEditing();
    }

    internal void OnQueryCursor(QueryCursorEventArgs e)
    {
        // The cursor is left alone until the owner and its presenter exist.
        if (this._owner == null || this._owner.Presenter == null)
        {
            return;
        }

        Point position = e.GetPosition(this._owner.Presenter);
        if (!this.IsOutsideEditor(position))
        {
            // An I-beam shows only inside the presenter's bounds. Outside them the presenter's
            // Cursor is cleared.
            this._owner.Presenter.Cursor = System.Windows.Input.Cursors.IBeam;
        }
        else
        {
            this._owner.Presenter.Cursor = null;
        }
    }

    protected override void OnTextChanging(TextChangingEventArgs e)
    {
        // TextChanging reaches handlers only when RaiseChangeEvents is on. While they run, Text
        // returns the snapshot and IsChangeNotifying is false.
        if (RaiseChangeEvents)
        {
            this._isTextChanging = true;
            base.OnTextChanging(e);
            this._isTextChanging = false;
        }
    }

    private void UpdateSelectionState(int start, int end)
    {
        // Boxes outside start..end are set to CharBoxMode.Normal, and boxes inside are set to
        // CharBoxMode.p_eyu.
        for (int i = 0; i < start; i++)
        {
            this.CharBoxes[i].m_fiv(CharBoxMode.Normal);
        }

        for (int j = start; j < end; j++)
        {
            this.CharBoxes[j].m_fiv(CharBoxMode.p_eyu);
            // Selected boxes also get m_flc while the UI scope is inactive and HideSelection is
            // on.
            if (!base.UiScope.IsActive && this._owner.HideSelection)
            {
                if (this.CharBoxes[j] is CharBoxEditable)
                {
                    (this.CharBoxes[j] as CharBoxEditable).m_flc();
                }
                else if (this.CharBoxes[j] is CharBoxLiteral)
                {
                    (this.CharBoxes[j] as CharBoxLiteral).m_flc();
                }
            }
        }

        for (int k = end; k < this.CharBoxes.Count; k++)
        {
            this.CharBoxes[k].m_fiv(CharBoxMode.Normal);
        }

        // Always finishes with the owner's m_gcy, after every box state is set.
        this._owner.m_gcy();
    }

    private bool SetValue(string value, bool apply, bool editting)
    {
        string newValue = string.Empty;
        string oldValue = Value;
        // While editing, the value is taken as given. Otherwise the format is applied unless the
        // value already equals the whole display at the masked length.
        if (editting)
        {
            newValue = value;
        }
        else if (Filter.Format == null || Filter.Format.Length == 0 || value == null)
        {
            newValue = value;
        }
        else if (MaskedLength != value.Length || Text != value)
        {
            newValue = ApplyFormat(value);
        }
        else
        {
            newValue = value;
        }

        // A null value becomes empty here, so assigning null clears all slots.
        newValue = RemoveChars(newValue, new char[3]
        {
            '\r',
            '\n',
            '\t'
        });
        if (newValue != Value)
        {
            if (IsChangeNotifying)
            {
                // This dry run gives the text offered in TextChanging before _value changes.
                bool canReplace = TryReplaceRange(0, MaskedLength, newValue, out string newText);
                if (canReplace)
                {
                    TextChangingEventArgs textChangingEventArgs = new TextChangingEventArgs(false, newText);
                    OnTextChanging(textChangingEventArgs);
                    // The & with apply lets a cancel stop only Value assignments. The Format
                    // setter passes false and applies the re-filtered value anyway.
                    if (textChangingEventArgs.Cancel & apply)
                    {
                        this._owner.SetValueFromEditor(oldValue);
                        return false;
                    }
                }
            }

            // The whole value is replaced. true is returned even if ReplaceMaskedRange had to cut
            // the value to EditableCount.
            ReplaceMaskedRange(0, MaskedLength, newValue);
            return true;
        }

        return false;
    }

    private int CountEditableChars()
    {
        int count = 0;
        foreach (CharBoxBase charBox in this.CharBoxes)
        {
            if (charBox.IsEditable)
            {
                count++;
            }
        }

        return count;
    }

    internal bool IsInputRestricted()
    {
        // A lock or any nonzero PromptChar blocks cut, copy and the recommended value, but not
        // typing or delete.
        if (IsLocked || PromptChar != 0)
        {
            return true;
        }

        return false;
    }

    private void FocusInput()
    {
        // Focus goes to the owner's InputContainer, not to the presenter that captures the mouse.
        this._owner.InputContainer.Focus();
    }

    public virtual void RaiseTextChanging(TextChangingEventArgs e)
    {
        // Goes through OnTextChanging, so RaiseChangeEvents and the snapshot handling apply.
        OnTextChanging(e);
    }

    internal void AttachHostEvents()
    {
        // Needs the presenter to exist. Each call adds the LostMouseCapture and MouseMove handlers
        // again.
        this._owner.Presenter.SyncCharBox();
        this._owner.p_gdb.UpdateCaret();
        this._owner.Presenter.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        this._owner.Presenter.MouseMove += new MouseEventHandler(this.OnHostMouseMove);
    }

    private void OnHostMouseMove(object sender, MouseEventArgs e)
    {
        this.OnMouseMove(e, Keyboard.Modifiers);
    }

    internal void OnHostMouseUp(MouseButtonEventArgs e, ModifierKeys stateKeys)
    {
        // Releasing capture also raises LostMouseCapture, which resets the same drag flags in
        // OnLostMouseCapture.
        if (e.ChangedButton == MouseButton.Left)
        {
            this._owner.Presenter.ReleaseMouseCapture();
            this._mouseDown = false;
            this._suppressDrag = false;
        }
    }

    private Rect GetCharBounds(int index)
    {
        return this._owner.CharBoxes[index].Bounds;
    }

    private Size GetLogicSize()
    {
        return this._owner.Presenter.GetLogicSize();
    }

    private void UpdateContents()
    {
        // Only CharBoxEditable boxes refresh their content; literals stay as they are.
        foreach (CharBoxBase charBox in this.CharBoxes)
        {
            if (charBox is CharBoxEditable)
            {
                (charBox as CharBoxEditable).UpdateContent();
            }
        }
    }

    internal void RaiseDoubleClick(EventArgs e)
    {
        // DoubleClicked is raised without the RaiseChangeEvents check used for the change events.
        if (this.DoubleClicked != null)
        {
            this.DoubleClicked(this, e);
        }
    }

    public event EventHandler DoubleClicked;

    internal void RaiseInvalidInput(ContextEventArgs e)
    {
        OnInvalidInput(e);
    }

    internal void RaiseKeyExit(KeyExitEventArgs args)
    {
        OnKeyExit(args);
    }

    public event EventHandler ValueChanged;

    internal void RaiseValueChanged(EventArgs e)
    {
        // Box contents are refreshed before listeners run, so handlers see the boxes already
        // showing the new value.
        this.UpdateContents();
        // With SyncWithHost set, the owner's Value is updated when it differs, with null equal to
        // empty. This happens even when change events are off.
        if (this.SyncWithHost && !this.StringEquals(this._owner.Value, this.Value))
        {
            this._owner.SetValueFromEditor(this.Value);
        }

        // ValueChanged reaches subscribers only while RaiseChangeEvents is on.
        if (this.ValueChanged != null && this.RaiseChangeEvents)
        {
            this.ValueChanged(this, e);
        }
    }

    internal void RaiseTextChanged(EventArgs e)
    {
        this.UpdateContents();
        // Same order as RaiseValueChanged: refresh the boxes, synchronize the owner's Text, then
        // raise TextChanged if change events are on.
        if (this.SyncWithHost && !this.StringEquals(this._owner.Text, this.Text))
        {
            this._owner.SetTextFromEditor(this.Text);
        }

        if (this.RaiseChangeEvents)
        {
            this.OnTextChanged(e);
        }
    }

    private bool StringEquals(string s1, string s2)
    {
        if (s1 == null)
        {
            s1 = string.Empty;
        }

        if (s2 == null)
        {
            s2 = string.Empty;
        }

        // Null and empty compare equal, so an owner holding null is not overwritten with an empty
        // string.
        return s1 == s2;
    }

    internal void RaiseEditStatusChanged(FlagEventArgs e)
    {
        OnEditStatusChanged(e);
    }

    internal void RaiseModifiedChanged(EventArgs e)
    {
        OnModifiedChanged(e);
    }

    internal void RaiseReadOnlyChanged(EventArgs e)
    {
        OnReadOnlyChanged(e);
    }

    private void NotifySelectionChanged()
    {
        // Inside Select's batch, the event is deferred to EndSelectionBatch.
        if (this._selectionBatch)
        {
            this._selectionChangedPending = true;
        }
        else
        {
            this.OnSelectionChanged(new EventArgs());
        }
    }

    public CrLfMode LineBreakMode
    {
        get
        {
            // Taken from the owner each time, so changes on the owner apply to the next copy or
            // paste.
            return this._owner.AcceptsCrLf;
        }
    }

    protected virtual string GetSelectedClipText()
    {
        // The copied text follows ClipContent through SelectedContent, and line breaks are handled
        // per LineBreakMode.
        string s = this.SelectedContent;
        return FilterCrLf(s, this.LineBreakMode);
    }

    protected virtual string ConvertClipObject(object value)
    {
        // PasteCommand calls this only with a non-null clipboard object.
        return FilterCrLf(value.ToString(), this.LineBreakMode);
    }

    private static string FilterCrLf(string s, CrLfMode mode)
    {
        // Null or empty input is returned as it is.
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        switch (mode)
        {
            // Filter removes every CR and LF and joins the lines.
            case CrLfMode.Filter:
                s = s.Replace("\r", string.Empty);
                s = s.Replace("\n", string.Empty);
                break;
            // Cut keeps only the text before the first CR or LF. For example, "ab\r\ncd" gives
            // "ab". Any other mode returns the text unchanged.
            case CrLfMode.Cut:
                {
                    string lineBreaks = "\r\n";
                    string[] lines = s.Split(lineBreaks.ToCharArray());
                    s = ((lines.Length != 0) ? lines[0] : string.Empty);
                    break;
                }
        }

        return s;
    }

    /// <summary>
    /// Base for commands that read modifier keys. The keys are captured when the command is built,
    /// not when it executes.
    /// </summary>
    private abstract class ModifiedKeyCommand : MaskedTextEditor.IEditorCommand
    {
        private ModifierKeys _modifiers;

        public ModifierKeys Modifiers
        {
            get
            {
                return this._modifiers;
            }
            set
            {
                this._modifiers = value;
            }
        }

        public ModifiedKeyCommand(ModifierKeys stateKeys)
        {
            this.Modifiers = stateKeys;
        }

        public abstract bool Execute(MaskedTextEditor editor);
    }

    private class CharInputCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        private char _character;
        private char? _nextCharacter;
        private bool _secondConsumed;

        public char Character2
        {
            get
            {
                return this._character;
            }
        }

        public bool SecondConsumed
        {
            get
            {
                return this._secondConsumed;
            }
        }

        public CharInputCommand(ModifierKeys stateKeys, char ch, char? nextCh) : base(stateKeys)
        {
            this._character = ch;
            if (nextCh.HasValue)
            {
                this._nextCharacter = nextCh.Value;
            }
        }

        /// <summary>
        /// Types one character, plus an optional following one, over the selection. It filters the
        /// input, widens an empty selection to one slot in overwrite mode, edits through CaretBias,
        /// and may raise KeyExit.
        /// </summary>
        public override bool Execute(MaskedTextEditor editor)
        {
            ContextEventArgs e = new ContextEventArgs();
            // Any combination with Alt other than exactly Ctrl+Alt, and exactly Ctrl+Shift, is
            // refused without InvalidInput.
            if (((this.Modifiers & ModifierKeys.Alt) != 0 && this.Modifiers != (ModifierKeys.Alt | ModifierKeys.Control)) || this.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                return false;
            }

            if (editor.ReadOnly)
            {
                return false;
            }

            string text = string.Empty;
            text = new string(this.Character2, 1);
            if (editor.AutoConvert && CharClassifier.m_aom(this.Character2) && !CharClassifier.m_bmp(this.Character2))
            {
                if (this._nextCharacter.HasValue)
                {
                    char value = this._nextCharacter.Value;
                    if (value == '\uFF9E' || value == '\uFF9F')
                    {
                        text += new string(value, 1);
                        this._secondConsumed = true;
                    }
                }

                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    int position = i;
                    string accepted = editor.Filter.Check(text, ref position);
                    // A rejected piece raises InvalidInput with EditOptions.Second. Input
                    // continues only if Check left characters after position.
                    if (accepted == null || accepted.Length == 0)
                    {
                        e.Context |= EditOptions.Second;
                        this.OnInvalidInput2(editor, e);
                        if (position >= text.Length)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        stringBuilder.Append(accepted);
                        i = position - 1;
                    }
                }

                text = stringBuilder.ToString();
            }
            else
            {
                int checkIndex = 0;
                text = editor.Filter.Check(text, ref checkIndex);
                // Single characters are checked once. A rejection raises InvalidInput with
                // EditOptions.Second and changes nothing.
                if (text == null || text.Length == 0)
                {
                    e.Context |= EditOptions.Second;
                    this.OnInvalidInput2(editor, e);
                    return false;
                }
            }

            // The selection as a forward box range.
            int rangeStart = (editor.AnchorPosition > editor.CaretPosition) ? editor.CaretPosition : editor.AnchorPosition;
            int rangeEnd = (editor.AnchorPosition > editor.CaretPosition) ? editor.AnchorPosition : editor.CaretPosition;
            // In overwrite mode, the selection start is converted to a value index; a
            // right-to-left start at or before the first text box counts as 0.
            if (!editor.InsertMode)
            {
                global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
                if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode)
                {
                    if (editor.CaretPosition > MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, global::_v._hw))
                    {
                        affinity = global::_v._hv;
                    }
                    else
                    {
                        affinity = global::_v._hw;
                    }
                }

                int displayIndex = MoveCaretCommand.ToDisplayIndex(editor, rangeStart, affinity);
                if (editor.InputDirection == CharMaskInputDirection.RightToLeft && rangeStart <= MoveCaretCommand.FindFirstCharStart(editor))
                {
                    displayIndex = 0;
                }

                string covered = editor.GetMaskedSubstring(displayIndex, MoveCaretCommand.ToDisplayIndex(editor, rangeEnd, affinity));
                // An index outside 0..EditableCount refuses the character.
                if (displayIndex < 0 || displayIndex > editor.EditableCount)
                {
                    return false;
                }

                int caretIndex = MoveCaretCommand.ToCaretIndex(editor, displayIndex, affinity);
                // If the selection covers no value characters, it becomes the one box at that
                // value index's caret, so the typed character replaces the slot.
                if (covered.Length == 0)
                {
                    rangeStart = caretIndex;
                    rangeEnd = rangeStart + 1;
                }
            }

            CaretBias command = new CaretBias(rangeStart, rangeEnd, text);
            bool result = command.Execute(editor);
            // The boundary after the last slot. With no slots FindLastEditableIndex gives 0, so
            // this is 1.
            int lastSlotEnd = FindLastEditableIndex(editor) + 1;
            // The result matters only with ExitOnLastChar on; otherwise false is returned, and
            // ProcessInput does not read it.
            if (editor.ExitOnLastChar)
            {
                // Exit needs every slot filled, the caret at or past the end of the last slot, and
                // an anchor that is not right before it.
                if (editor.IsAtMaxLength && editor.CaretPosition >= lastSlotEnd && editor.AnchorPosition != lastSlotEnd - 1)
                {
                    if (editor.InputDirection == CharMaskInputDirection.RightToLeft)
                    {
                        // In right-to-left, the exit also needs a successful edit, or a range that
                        // shows text and starts at or before lastSlotEnd. Left-to-right needs the
                        // edit to start before lastSlotEnd.
                        if (result || editor.GetDisplayedSubstring(rangeStart, rangeEnd).Length > 0 && rangeStart - 1 < lastSlotEnd)
                        {
                            editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
                        }
                    }
                    else if (rangeStart < lastSlotEnd)
                    {
                        editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
                    }
                }

                return result;
            }

            return false;
        }

        private int FindLastEditableIndex(MaskedTextEditor editor)
        {
            int result = 0;
            // Scans from the last box. With no slots it returns 0.
            for (int boxIndex = editor.CharBoxes.Count - 1; boxIndex >= 0; boxIndex--)
            {
                if (editor.CharBoxes[boxIndex].IsEditable)
                {
                    result = boxIndex;
                    break;
                }
            }

            return result;
        }

        protected virtual void OnInvalidInput2(MaskedTextEditor editor, ContextEventArgs e)
        {
            // A fresh ContextEventArgs carrying only the collected context flags is raised.
            editor.RaiseInvalidInput(new ContextEventArgs(e.Context));
        }
    }

    private class PasteCommand : MaskedTextEditor.IEditorCommand
    {
        private object _value;

        public object Value
        {
            get
            {
                return this._value;
            }
        }

        public PasteCommand()
            : this((object)Clipboard.GetText())
        {
        }

        public PasteCommand(object value)
        {
            this._value = value;
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            if (Value != null)
            {
                // Line breaks are handled per LineBreakMode first, then the format is applied and
                // any remaining CR, LF or tab is removed.
                string text = editor.ConvertClipObject(Value);
                text = MaskedTextEditor.RemoveChars(editor.ApplyFormat(text), new char[3]
                {
                    '\r',
                    '\n',
                    '\t'
                });
                if (text.Length > 0)
                {
                    // Non-empty text replaces the selection. CaretBias cuts it to the free slots
                    // and raises InvalidInput for the overflow.
                    CaretBias command = new CaretBias(editor.AnchorPosition, editor.CaretPosition, text);
                    // The characters kept outside the selection. Displayed text includes literals,
                    // so this can go negative and is treated as 0 below. For example, MaskedLength
                    // 3 with "1-2" selected gives 0.
                    int keptLength = editor.MaskedLength - editor.GetDisplayedSubstring(editor.AnchorPosition, editor.CaretPosition).Length;
                    bool result = command.Execute(editor);
                    // After a successful paste, KeyExit with CharInput fires once the kept and
                    // pasted characters reach the slot count.
                    if (editor.ExitOnLastChar && result && (keptLength > 0 ? keptLength : 0) + text.Length >= editor.EditableCount)
                    {
                        editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
                    }

                    return result;
                }

                // Pasted text that filters down to nothing raises InvalidInput with
                // EditOptions.Second.
                editor.RaiseInvalidInput(new ContextEventArgs(EditOptions.Second));
            }

            return false;
        }

        private int FindLastEditableIndex(MaskedTextEditor editor)
        {
            int result = 0;
            for (int boxIndex = editor.CharBoxes.Count - 1; boxIndex >= 0; boxIndex--)
            {
                if (editor.CharBoxes[boxIndex].IsEditable)
                {
                    result = boxIndex;
                    break;
                }
            }

            return result;
        }
    }

    private class DeleteCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public DeleteCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            // Deletes the selection, or one slot or a run of slots at the caret, depending on the
            // modifiers. A read-only editor refuses.
            if (!editor.ReadOnly)
            {
                global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
                if (editor.CaretPosition - editor.AnchorPosition != 0)
                {
                    // A selection is deleted with no modifier, Ctrl or Shift. Other combinations
                    // refuse it.
                    if (Modifiers == ModifierKeys.None || Modifiers == ModifierKeys.Control || Modifiers == ModifierKeys.Shift)
                    {
                        int start = editor.AnchorPosition;
                        int end = editor.CaretPosition;
                        if (start > end)
                        {
                            int swap = start;
                            start = end;
                            end = swap;
                        }

                        // Skips leading literal boxes. A selection of literals only is refused, so
                        // nothing is deleted or recorded.
                        int box = start;
                        int lastBox = end - 1;
                        while (box <= lastBox && box < editor.CharBoxes.Count && !editor.CharBoxes[box].IsEditable)
                        {
                            box++;
                        }

                        if (box > lastBox)
                        {
                            return false;
                        }

                        CaretBias command = new CaretBias(start, end, string.Empty);
                        if (command.Execute(editor))
                        {
                            // After a right-to-left overwrite delete that ends at the last slot,
                            // the caret is put back at the value edge.
                            if (affinity == global::_v._hw && !editor.InsertMode && end == MoveCaretCommand.FindLastEditableEnd(editor))
                            {
                                editor.EnsureCaretValid();
                            }

                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Shift with no selection behaves as a plain Backspace.
                    if (Modifiers == ModifierKeys.Shift)
                    {
                        return new BackspaceCommand(ModifierKeys.Shift).Execute(editor);
                    }

                    if (Modifiers == ModifierKeys.Control)
                    {
                        // Ctrl deletes from the caret to the caret index of the value's end.
                        int valueEnd = MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, affinity);
                        if (editor.CaretPosition <= valueEnd)
                        {
                            CaretBias command4 = new CaretBias(editor.CaretPosition, valueEnd, string.Empty);
                            if (command4.Execute(editor))
                            {
                                return true;
                            }
                        }
                    }
                    else if (editor.CaretPosition < MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, affinity))
                    {
                        // slotCaret is the caret boundary of the slot at the anchor. Deleting slotCaret +
                        // 1 .. slotCaret removes exactly that one slot.
                        int slotCaret = MoveCaretCommand.ToCaretIndex(editor, MoveCaretCommand.ToDisplayIndex(editor, editor.AnchorPosition, global::_v._hw), global::_v._hw);
                        CaretBias command5 = new CaretBias(slotCaret + 1, slotCaret, string.Empty);
                        if (command5.Execute(editor))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }

    private class BackspaceCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public BackspaceCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            if (editor.ReadOnly)
            {
                return false;
            }

            // Alt alone undoes the last edit, like Alt+Backspace in many editors. Other Alt
            // combinations and Ctrl+Shift are refused.
            if (Modifiers == ModifierKeys.Alt)
            {
                return new UndoCommand().Execute(editor);
            }

            if ((Modifiers & ModifierKeys.Alt) != 0)
            {
                return false;
            }

            if (Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                return false;
            }

            if (editor.CaretPosition - editor.AnchorPosition != 0)
            {
                int selStart = editor.AnchorPosition;
                int selEnd = editor.CaretPosition;
                if (selStart > selEnd)
                {
                    int swap = selEnd;
                    selEnd = selStart;
                    selStart = swap;
                }

                // As in DeleteCommand, a selection of literals only is refused.
                int box = selStart;
                int lastBox = selEnd - 1;
                while (box <= lastBox && box < editor.CharBoxes.Count && !editor.CharBoxes[box].IsEditable)
                {
                    box++;
                }

                if (box > lastBox)
                {
                    return false;
                }

                CaretBias command = new CaretBias(editor.AnchorPosition, editor.CaretPosition, string.Empty);
                if (command.Execute(editor))
                {
                    // After a right-to-left overwrite delete that ends at the last slot, the caret
                    // is reset to the value edge.
                    if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode && selEnd == MoveCaretCommand.FindLastEditableEnd(editor))
                    {
                        editor.EnsureCaretValid();
                    }

                    return true;
                }
            }
            else if (Modifiers == ModifierKeys.Control)
            {
                // Ctrl deletes everything from the first text box up to the caret.
                int firstCharStart = MoveCaretCommand.FindFirstCharStart(editor);
                if (editor.CaretPosition >= firstCharStart)
                {
                    CaretBias command2 = new CaretBias(firstCharStart, editor.CaretPosition, string.Empty);
                    if (command2.Execute(editor))
                    {
                        return true;
                    }
                }
            }
            else
            {
                global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
                // Without modifiers, the value character before the anchor's value index is
                // removed, by deleting from its caret index back to the previous one. At index 0
                // nothing happens.
                int displayIndex = MoveCaretCommand.ToDisplayIndex(editor, editor.AnchorPosition, affinity);
                if (displayIndex > 0)
                {
                    int begin = MoveCaretCommand.ToCaretIndex(editor, displayIndex, affinity);
                    int end = MoveCaretCommand.ToCaretIndex(editor, displayIndex - 1, affinity);
                    CaretBias command3 = new CaretBias(begin, end, string.Empty);
                    if (command3.Execute(editor))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    private class UndoCommand : MaskedTextEditor.IEditorCommand
    {
        public bool Execute(MaskedTextEditor editor)
        {
            if (editor.CanUndo)
            {
                // The entry's position and length, read from p_vm and p_ts, are value indexes
                // converted to caret boundaries.
                UndoAction undoAction = editor.UndoBuffer.m_vj();
                int position = undoAction.p_vm;
                global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
                int begin = MoveCaretCommand.ToCaretIndex(editor, position, affinity);
                int end = MoveCaretCommand.ToCaretIndex(editor, position + undoAction.p_ts, affinity);
                MaskedTextEditor.CaretBias command = null;
                // The inverse edit: a deletion puts its text back, an insertion is removed, and a
                // replace or paste restores the saved text.
                switch (undoAction.p_vb)
                {
                    case EditAction.Delete:
                        command = new MaskedTextEditor.CaretBias(begin, begin, undoAction.Text);
                        break;
                    case EditAction.Insert:
                        command = new MaskedTextEditor.CaretBias(begin, end, string.Empty);
                        break;
                    case EditAction.Replace:
                    case EditAction.Paste:
                        command = new MaskedTextEditor.CaretBias(begin, end, undoAction.Text);
                        break;
                }

                // The inverse goes through CaretBias, which records it in the undo buffer as well.
                if (command.Execute(editor))
                {
                    return true;
                }
            }

            return false;
        }
    }

    private class CutCommand : MaskedTextEditor.IEditorCommand
    {
        private KeyEventArgs _keyArgs;

        public CutCommand()
        {
        }

        public CutCommand(KeyEventArgs e)
        {
            this._keyArgs = e;
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            // Refused while the editor is locked or has a PromptChar, or when nothing is selected.
            if (editor.IsInputRestricted())
            {
                return false;
            }

            if (editor.CaretPosition - editor.AnchorPosition != 0)
            {
                int selStart = editor.AnchorPosition;
                int selEnd = editor.CaretPosition;
                if (selStart > selEnd)
                {
                    int swap = selStart;
                    selStart = selEnd;
                    selEnd = swap;
                }

                // The text is copied before the literal-only check below, so a selection of
                // literals only is copied but not deleted. Unlike CopyCommand, no LineBreakMode
                // filtering is applied.
                if (editor.ClipContent == ClipContent.Value)
                {
                    CopyToClipboard(editor, editor.GetDisplayedSubstring(selStart, selEnd));
                }
                else
                {
                    global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
                    int start = MoveCaretCommand.ToDisplayIndex(editor, selStart, affinity);
                    int end = MoveCaretCommand.ToDisplayIndex(editor, selEnd, affinity);
                    CopyToClipboard(editor, editor.GetMaskedSubstring(start, end));
                }

                int box = selStart;
                int lastBox = selEnd - 1;
                while (box <= lastBox && box < editor.CharBoxes.Count && !editor.CharBoxes[box].IsEditable)
                {
                    box++;
                }

                if (box > lastBox)
                {
                    return false;
                }

                // Deletion uses the same box range that was copied.
                CaretBias command = new CaretBias(selStart, selEnd, string.Empty);
                if (command.Execute(editor))
                {
                    return true;
                }
            }

            return false;
        }

        [SecuritySafeCritical]
        private void CopyToClipboard(MaskedTextEditor editor, string data)
        {
            ClipboardHelper.m_bqw(data, true, 10u, 100);
        }
    }

    private class LeftArrowCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public LeftArrowCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            // Any Alt combination is ignored. Otherwise the caret moves one step left over
            // literals, Shift extends the selection, and the original insert mode is restored at
            // the end.
            if ((Modifiers & ModifierKeys.Alt) == 0)
            {
                bool atEdge = false;
                int target = editor.CaretPosition - 1;
                int offset = 0;
                bool insertMode = editor.InsertMode;
                editor.SetInsertModeFlag(overWriteValue: true);
                global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft && editor.InsertMode) ? global::_v._hw : global::_v._hv;
                // Steps offset left until the box at target + offset is a slot (or, with Shift,
                // has text), or until the walk runs off the boxes.
                while (true)
                {
                    int boxIndex = editor.NormalizeIndex(target + offset, affinity);
                    if (boxIndex < 0 || boxIndex >= editor.CharBoxes.Count)
                    {
                        break;
                    }

                    if ((Modifiers & ModifierKeys.Shift) != 0)
                    {
                        if (editor.InputDirection == CharMaskInputDirection.RightToLeft && editor.InsertMode && boxIndex < editor.CharBoxes.Count - 1)
                        {
                            boxIndex++;
                        }

                        if (editor.CharBoxes[boxIndex].HasText)
                        {
                            break;
                        }
                    }
                    else if (editor.CharBoxes[boxIndex].IsEditable || (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode && target >= MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, global::_v._hv) && boxIndex - 1 > 0 && editor.CharBoxes[boxIndex - 1].IsEditable))
                    {
                        break;
                    }

                    offset--;
                }

                target += offset;
                // leftmostCaret is the leftmost caret boundary; firstCharStart below is the first text box. Positions
                // left of these are clamped, and atEdge records that the caret was already
                // there.
                int leftmostCaret = MoveCaretCommand.ToCaretIndex(editor, int.MinValue, global::_v._hw);
                bool noText = true;
                for (int i = 0; i < editor.CharBoxes.Count; i++)
                {
                    if (editor.CharBoxes[i].HasText)
                    {
                        noText = false;
                        break;
                    }
                }

                // With no text at all there is nowhere to move. The insert mode is restored and
                // false returned.
                if (noText)
                {
                    editor.SetInsertModeFlag(insertMode);
                    return false;
                }

                // In right-to-left overwrite mode with an empty value, a move to the leftmost
                // caret raises the left exit when nothing is selected.
                if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode && target == leftmostCaret && editor.MaskedLength == 0)
                {
                    if (editor.AnchorPosition == editor.CaretPosition)
                    {
                        this.ExitAtEdge(editor, true);
                        return false;
                    }
                    target = editor.CaretPosition;
                }

                // In right-to-left insert mode, moving past the leftmost caret while an empty slot
                // remains to the right raises the left exit instead of moving.
                if (editor.InputDirection == CharMaskInputDirection.RightToLeft && editor.InsertMode && target <= leftmostCaret && target != -1 && editor.AnchorPosition == editor.CaretPosition && (Modifiers & ModifierKeys.Shift) == 0)
                {
                    for (int j = editor.NormalizeIndex(target, global::_v._hw); j < editor.CharBoxes.Count; j++)
                    {
                        CharBoxBase charBox = editor.CharBoxes[j];
                        if (charBox is CharBoxEditable && charBox.Text == string.Empty)
                        {
                            editor.SetInsertModeFlag(insertMode);
                            this.ExitAtEdge(editor, true);
                            return false;
                        }
                    }
                }

                // Targets left of the leftmost caret are clamped. atEdge records that the caret
                // was already at the first text box, so only a second press exits.
                if (target < leftmostCaret || leftmostCaret == int.MinValue)
                {
                    int firstCharStart = MoveCaretCommand.FindFirstCharStart(editor);
                    if (editor.InputDirection == CharMaskInputDirection.RightToLeft && editor.IsAtMaxLength && editor.CaretPosition == firstCharStart)
                    {
                        atEdge = true;
                    }

                    if (target < firstCharStart && editor.AnchorPosition == editor.CaretPosition && editor.CaretPosition == firstCharStart)
                    {
                        atEdge = true;
                    }

                    // Left-to-right, and a full right-to-left value, clamp to the first text box.
                    // Otherwise the leftmost caret boundary is used.
                    if (editor.InputDirection == CharMaskInputDirection.LeftToRight || (editor.InputDirection == CharMaskInputDirection.RightToLeft && editor.IsAtMaxLength))
                    {
                        if ((Modifiers & ModifierKeys.Shift) == 0)
                        {
                            target = firstCharStart;
                        }
                    }
                    else if ((Modifiers & ModifierKeys.Shift) == 0)
                    {
                        target = leftmostCaret;
                    }
                }

                if ((Modifiers & ModifierKeys.Shift) != 0)
                {
                    // Shift extends from the anchor, but never to the left of the first text box.
                    if (target != editor.CaretPosition && target >= MoveCaretCommand.FindFirstCharStart(editor))
                    {
                        new ExtendSelectionCommand(editor.AnchorPosition, target).Execute(editor);
                    }
                }
                else if (editor.CaretPosition - editor.AnchorPosition != 0)
                {
                    // Without Shift, an existing selection collapses to its left end, and no exit
                    // is raised.
                    int position = Math.Min(editor.AnchorPosition, editor.CaretPosition);
                    new ExtendSelectionCommand(position, position).Execute(editor);
                }
                else
                {
                    if (target == MoveCaretCommand.FindFirstCharStart(editor))
                    {
                        // At the first text box, the selection is set directly and not snapped by
                        // MoveCaretCommand.
                        editor.SetSelectionRange(target, target);
                    }
                    else
                    {
                        new MoveCaretCommand(target, target).Execute(editor);
                    }

                    this.ExitAtEdge(editor, atEdge);
                }

                editor.ScrollToCaret();
                editor.UpdateCaret();
                // Restores the insert mode saved at the start, without raising a property change.
                editor.SetInsertModeFlag(insertMode);
                return true;
            }

            return false;
        }

        private void ExitAtEdge(MaskedTextEditor editor, bool edge)
        {
            // KeyExit fires only at the edge and only when ExitOnLeftRightKey allows the left
            // side. Ctrl turns Left into CtrlLeft.
            if (editor.ExitOnLeftRightKey == ExitOnLeftRightKey.Both || editor.ExitOnLeftRightKey == ExitOnLeftRightKey.Left)
            {
                if (edge)
                {
                    if ((Modifiers & ModifierKeys.Control) == 0)
                    {
                        editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.Left));
                    }
                    else
                    {
                        editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.CtrlLeft));
                    }
                }
            }
        }
    }

    private class RightArrowCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public RightArrowCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            if ((Modifiers & ModifierKeys.Alt) == 0)
            {
                bool atEdge = false;
                int target = editor.CaretPosition + 1;
                int lastCharEnd = MoveCaretCommand.FindLastCharEnd(editor);
                // With no text box there is nothing to move over.
                if (lastCharEnd < 0)
                {
                    return false;
                }

                bool insertMode = editor.InsertMode;
                editor.SetInsertModeFlag(overWriteValue: true);
                int offset = 0;
                // Steps offset right until the target lands on a slot (or, with Shift, on a box
                // with text or the last text end), or until the walk runs off the boxes.
                while (true)
                {
                    int boxIndex = editor.NormalizeIndex(target + offset, (editor.InputDirection == CharMaskInputDirection.RightToLeft && editor.InsertMode) ? global::_v._hw : global::_v._hv);
                    if (boxIndex < 0 || boxIndex >= editor.CharBoxes.Count)
                    {
                        break;
                    }

                    if ((Modifiers & ModifierKeys.Shift) != 0)
                    {
                        if (editor.InputDirection == CharMaskInputDirection.LeftToRight || (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode))
                        {
                            if (boxIndex > 0)
                            {
                                boxIndex--;
                            }
                        }

                        if (editor.CharBoxes[boxIndex].HasText || target == lastCharEnd)
                        {
                            break;
                        }

                        // A Shift move past the last text end is refused, and the insert mode is
                        // restored.
                        if (target > lastCharEnd)
                        {
                            editor.SetInsertModeFlag(insertMode);
                            return false;
                        }
                    }
                    else if (editor.CharBoxes[boxIndex].IsEditable || (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode && target == MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, global::_v._hv)))
                    {
                        break;
                    }

                    offset++;
                }

                target += offset;
                int rightmostCaret = MoveCaretCommand.ToCaretIndex(editor, int.MaxValue, (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv);
                // Targets past the rightmost caret boundary are clamped. In left-to-right with
                // free slots, reaching this point sets atEdge at once.
                if (target > rightmostCaret || target == int.MaxValue)
                {
                    if (editor.InputDirection == CharMaskInputDirection.LeftToRight && !editor.IsAtMaxLength)
                    {
                        atEdge = true;
                    }

                    if (target > lastCharEnd && editor.AnchorPosition == editor.CaretPosition && editor.CaretPosition == lastCharEnd)
                    {
                        atEdge = true;
                    }

                    // Right-to-left, and a full left-to-right value, clamp to the last text end
                    // unless Shift is held. Otherwise the rightmost caret boundary is used.
                    if (editor.InputDirection == CharMaskInputDirection.RightToLeft || (editor.InputDirection == CharMaskInputDirection.LeftToRight && editor.IsAtMaxLength))
                    {
                        if ((Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                        {
                            target = lastCharEnd;
                        }
                    }
                    else
                    {
                        target = rightmostCaret;
                    }
                }

                if ((Modifiers & ModifierKeys.Shift) != 0)
                {
                    // Shift extends only within the text boxes.
                    if (target != editor.CaretPosition && target <= lastCharEnd && target >= MoveCaretCommand.FindFirstCharStart(editor))
                    {
                        new ExtendSelectionCommand(editor.AnchorPosition, target).Execute(editor);
                    }
                }
                else if (editor.CaretPosition - editor.AnchorPosition != 0)
                {
                    // Without Shift, an existing selection collapses to its right end, and no exit
                    // is raised.
                    int position = Math.Max(editor.AnchorPosition, editor.CaretPosition);
                    new ExtendSelectionCommand(position, position).Execute(editor);
                }
                else
                {
                    if (target != editor.CaretPosition)
                    {
                        editor.SetSelectionRange(target, target);
                    }

                    this.ExitAtEdge(editor, atEdge);
                }

                editor.ScrollToCaret();
                editor.UpdateCaret();
                editor.SetInsertModeFlag(insertMode);
                return true;
            }

            return false;
        }

        private void ExitAtEdge(MaskedTextEditor editor, bool edge)
        {
            // KeyExit fires only at the edge and only when ExitOnLeftRightKey allows the right
            // side. Ctrl turns Right into CtrlRight.
            if (editor.ExitOnLeftRightKey == ExitOnLeftRightKey.Both || editor.ExitOnLeftRightKey == ExitOnLeftRightKey.Right)
            {
                if (edge)
                {
                    if ((Modifiers & ModifierKeys.Control) == 0)
                    {
                        editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.Right));
                    }
                    else
                    {
                        editor.RaiseKeyExit(new KeyExitEventArgs(ExitKey.CtrlRight));
                    }
                }
            }
        }
    }

    private class HomeCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public HomeCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            if ((Modifiers & ModifierKeys.Alt) == 0)
            {
                int position = editor.CaretPosition;
                int target = 0;
                // For right-to-left with free slots, the target is the caret index of value index
                // 0. Otherwise it is the first text box.
                if (!editor.IsAtMaxLength && editor.InputDirection == CharMaskInputDirection.RightToLeft)
                {
                    target = MoveCaretCommand.ToCaretIndex(editor, 0, (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv);
                }
                else
                {
                    target = MoveCaretCommand.FindFirstCharStart(editor);
                }

                // With no text box the key is refused.
                if (target < 0)
                {
                    return false;
                }

                // The caret only moves left. A caret already left of the target stays where it is.
                if (position > target)
                {
                    position = target;
                }

                bool moved = false;
                if ((Modifiers & ModifierKeys.Shift) != 0)
                {
                    if (position != editor.CaretPosition)
                    {
                        // Shift extends from the existing anchor. Without Shift, any selection
                        // collapses at the target.
                        editor.SetSelectionRange(editor.AnchorPosition, position);
                        moved = true;
                    }
                }
                else if (position != editor.CaretPosition || editor.AnchorPosition != editor.CaretPosition)
                {
                    editor.SetSelectionRange(position, position);
                    moved = true;
                }

                if (moved)
                {
                    editor.ScrollToCaret();
                    editor.UpdateCaret();
                }

                // Returns true even when nothing moved, so a handled Home never falls through.
                return true;
            }

            return false;
        }
    }

    private class EndCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public EndCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            if ((Modifiers & ModifierKeys.Alt) == 0)
            {
                int position = editor.CaretPosition;
                int target = 0;
                // For a full value or right-to-left, the target is the last text end. Otherwise it
                // is the caret index just after the typed value.
                if (editor.IsAtMaxLength || editor.InputDirection == CharMaskInputDirection.RightToLeft)
                {
                    target = MoveCaretCommand.FindLastCharEnd(editor);
                }
                else
                {
                    target = MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv);
                }

                if (target < 0)
                {
                    return false;
                }

                // The caret only moves right. A caret already past the target stays where it is.
                if (position < target)
                {
                    position = target;
                }

                bool moved = false;
                if ((Modifiers & ModifierKeys.Shift) != 0)
                {
                    if (position != editor.CaretPosition)
                    {
                        editor.SetSelectionRange(editor.AnchorPosition, position);
                        moved = true;
                    }
                }
                else if (position != editor.CaretPosition || editor.AnchorPosition != editor.CaretPosition)
                {
                    editor.SetSelectionRange(position, position);
                    moved = true;
                }

                if (moved)
                {
                    editor.ScrollToCaret();
                    editor.UpdateCaret();
                }

                // Returns true even when nothing moved.
                return true;
            }

            return false;
        }
    }

    private class CopyCommand : MaskedTextEditor.IEditorCommand
    {
        private KeyEventArgs _keyArgs;

        public CopyCommand()
        {
        }

        public CopyCommand(KeyEventArgs e)
        {
            this._keyArgs = e;
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            // Refused while input is restricted, when nothing is selected, or when
            // GetSelectedClipText gives nothing.
            if (editor.IsInputRestricted())
            {
                return false;
            }

            if (editor.CaretPosition - editor.AnchorPosition != 0)
            {
                string text = editor.GetSelectedClipText();
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }

                CopyToClipboard(editor, text);
                return true;
            }

            return false;
        }

        [SecuritySafeCritical]
        private void CopyToClipboard(MaskedTextEditor editor, string data)
        {
            ClipboardHelper.m_bqw(data, true, 10u, 100);
        }
    }

    private class InsertToggleCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        public InsertToggleCommand(ModifierKeys stateKeys) : base(stateKeys)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            // Responds only with no modifiers. With a Fixed EditMode it still returns true and
            // re-snaps the selection, without toggling.
            if (Modifiers == ModifierKeys.None)
            {
                if (editor.EditMode != EditMode.FixedInsert && editor.EditMode != EditMode.FixedOverwrite)
                {
                    editor.InsertMode = !editor.InsertMode;
                }

                if (editor.InputDirection == CharMaskInputDirection.RightToLeft)
                {
                    // Right-to-left caret rules depend on insert mode, so the current selection is
                    // re-snapped to the new mode's boundaries.
                    new ExtendSelectionCommand(editor.AnchorPosition, editor.CaretPosition).Execute(editor);
                }

                return true;
            }

            return false;
        }
    }

    private class CaretClickCommand : MaskedTextEditor.IEditorCommand
    {
        private Point _point;

        public CaretClickCommand(Point position)
        {
            this._point = position;
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            // Refused when no box has text.
            int textBoxCount = 0;
            foreach (CharBoxBase charBox in editor.CharBoxes)
            {
                if (charBox.HasText)
                {
                    textBoxCount++;
                    break;
                }
            }

            if (textBoxCount <= 0)
            {
                return false;
            }

            // Starts from the box under the click point. The caret is first the boundary after it
            // for right-to-left, or before it otherwise.
            int boxIndex = editor.GetCharIndexAtLeft(this._point);
            global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
            int caret = editor.AdvanceIndex(boxIndex, affinity);
            // For a box with text, the caret is replaced by the caret index of the value's end
            // (left-to-right) or start (right-to-left) when that index is greater or smaller
            // respectively and slots remain. Left-to-right then subtracts one.
            if (editor.EditableCount > 0 && editor.CharBoxes[boxIndex].HasText)
            {
                int end = MoveCaretCommand.ToCaretIndex(editor, (editor.InputDirection == CharMaskInputDirection.LeftToRight) ? editor.MaskedLength : 0, affinity);
                if (affinity == global::_v._hw)
                {
                    if (end < caret && !editor.IsAtMaxLength)
                    {
                        caret = end;
                    }
                }
                else if (end > caret && !editor.IsAtMaxLength)
                {
                    caret = end;
                }

                caret = ((editor.InputDirection == CharMaskInputDirection.LeftToRight) ? (caret - 1) : caret);
            }
            else if (!editor.CharBoxes[boxIndex].HasText)
            {
                // For a box without text, the search goes outward for a box with text, reversing
                // at either end. The loop ends after both ends have been hit.
                int step = (affinity == global::_v._hw) ? 1 : (-1);
                bool hitStart = false;
                bool hitEnd = false;
                while (!(hitStart && hitEnd))
                {
                    boxIndex += step;
                    if (boxIndex >= editor.CharBoxes.Count)
                    {
                        hitEnd = true;
                        step = -step;
                        boxIndex = editor.CharBoxes.Count - 1;
                    }

                    if (boxIndex < 0)
                    {
                        hitStart = true;
                        step = -step;
                        boxIndex = 0;
                    }

                    if (editor.CharBoxes[boxIndex].HasText)
                    {
                        // The side of the found box flips unless the search had bounced off the
                        // far end.
                        if (!hitEnd)
                        {
                            affinity = (affinity == global::_v._hw) ? global::_v._hv : global::_v._hw;
                        }

                        if (editor.EditableCount == 0)
                        {
                            caret = editor.AdvanceIndex(boxIndex, affinity);
                            break;
                        }

                        global::_v valueAffinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
                        int valueCaret = MoveCaretCommand.ToCaretIndex(editor, MoveCaretCommand.ToDisplayIndex(editor, caret, valueAffinity), valueAffinity);
                        int startCaret = caret;
                        // While slots remain, a caret beyond the typed value's caret index is
                        // pulled back to it, with left-to-right subtracting one.
                        if (!editor.IsAtMaxLength && ((editor.InputDirection == CharMaskInputDirection.LeftToRight && valueCaret < startCaret) || (editor.InputDirection == CharMaskInputDirection.RightToLeft && valueCaret > startCaret)))
                        {
                            caret = ((editor.InputDirection == CharMaskInputDirection.LeftToRight) ? (valueCaret - 1) : valueCaret);
                            break;
                        }

                        // Otherwise it walks from the caret toward the value's caret index and
                        // stops at a slot, at that index, or at the first box with text.
                        int walkStep = ((startCaret > valueCaret) ? (-1) : 1);
                        bool walking = true;
                        valueAffinity = (startCaret > valueCaret) ? global::_v._hw : global::_v._hv;
                        int walkCaret = startCaret;
                        while (walking)
                        {
                            CharBoxBase charBox = editor.CharBoxes[editor.NormalizeIndex(walkCaret, valueAffinity)];
                            if (walkCaret == valueCaret || charBox.IsEditable)
                            {
                                caret = valueCaret;
                                walking = false;
                            }

                            if (charBox.HasText)
                            {
                                caret = ((editor.InputDirection == CharMaskInputDirection.LeftToRight && walkCaret != MoveCaretCommand.FindLastCharEnd(editor)) || (editor.InputDirection == CharMaskInputDirection.RightToLeft && walkCaret != MoveCaretCommand.FindLastCharEnd(editor))) ? walkCaret : (walkCaret - 1);
                                break;
                            }

                            walkCaret += walkStep;
                        }

                        break;
                    }
                }
            }
            else
            {
                caret = ((editor.InputDirection == CharMaskInputDirection.LeftToRight) ? (caret - 1) : caret);
            }

            // A caret within the boxes selects the single box after it. Anything else collapses
            // the selection there and returns false.
            if (caret > -1 && caret <= editor.CharBoxes.Count)
            {
                new ExtendSelectionCommand(caret, caret + 1).Execute(editor);
                editor.ScrollToCaret();
                editor.UpdateCaret();
                return true;
            }

            ExtendSelectionCommand command = new ExtendSelectionCommand(caret, caret);
            command.Execute(editor);
            return false;
        }
    }

    private class SelectAllCommand : MaskedTextEditor.IEditorCommand
    {
        public virtual bool Execute(MaskedTextEditor editor)
        {
            // A full value starts from int.MinValue, otherwise from 0. ExtendSelectionCommand
            // pulls a full value's start to the first text box.
            ExtendSelectionCommand command = new ExtendSelectionCommand(editor.IsAtMaxLength ? int.MinValue : 0, int.MaxValue);
            return command.Execute(editor);
        }
    }

    private class MouseDragCommand : MaskedTextEditor.ModifiedKeyCommand
    {
        private Point _point;

        public MouseDragCommand(ModifierKeys stateKeys, Point position) : base(stateKeys)
        {
            this._point = position;
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            // Ctrl selects everything instead of placing the caret.
            if ((Modifiers & ModifierKeys.Control) != 0)
            {
                editor.SelectAll();
                editor.FocusInput();
                return true;
            }

            int charIndex = editor.GetCharIndexFromPoint(this._point);
            // Without Shift, the caret collapses at the boundary nearest the press. With Shift,
            // the selection extends from the current anchor.
            ExtendSelectionCommand command = ((Modifiers & ModifierKeys.Shift) == 0) ? new ExtendSelectionCommand(charIndex, charIndex) : new ExtendSelectionCommand(editor.AnchorPosition, charIndex);
            bool result = command.Execute(editor);
            // Input is focused after placing the caret, whatever the result.
            editor.FocusInput();
            return result;
        }
    }

    private class SelectRangeCommand : MaskedTextEditor.IEditorCommand
    {
        private int _anchorPosition;
        private int _activePosition;

        public SelectRangeCommand()
        {
        }

        public SelectRangeCommand(int anchorPosition, int activePosition)
        {
            this._anchorPosition = anchorPosition;
            this._activePosition = activePosition;
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            // The result of ExtendSelectionCommand is ignored, and true is always returned.
            ExtendSelectionCommand command = new ExtendSelectionCommand(this._anchorPosition, this._activePosition);
            command.Execute(editor);
            return true;
        }
    }

    private class ClearCommand : MaskedTextEditor.IEditorCommand
    {
        public ClearCommand()
        {
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            // Removes every value character. isClear keeps Modified unchanged, and an empty value
            // still succeeds if slots exist.
            return new CaretBias(int.MinValue, int.MaxValue, string.Empty, isClear: true).Execute(editor);
        }
    }

    private class MoveCaretCommand : MaskedTextEditor.IEditorCommand
    {
        /// <summary>
        /// Boundaries as requested. Execute snaps them to slots before they become the selection.
        /// </summary>
        private int _anchorIndex;
        private int _caretIndex;

        internal int AnchorIndex
        {
            get
            {
                return this._anchorIndex;
            }
        }

        internal int CaretIndex
        {
            get
            {
                return this._caretIndex;
            }
        }

        public MoveCaretCommand(int anchorPosition, int activePosition)
        {
            this._anchorIndex = anchorPosition;
            this._caretIndex = activePosition;
        }

        public virtual bool Execute(MaskedTextEditor editor)
        {
            // With no slots the caret is not moved and false is returned.
            if (editor.EditableCount == 0)
            {
                return false;
            }

            // Right-to-left overwrite mode measures against the value end, as in CaretBias.
            global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
            if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode)
            {
                if (this.CaretIndex >= ToCaretIndex(editor, editor.MaskedLength, global::_v._hw))
                {
                    affinity = global::_v._hv;
                }
                else
                {
                    affinity = global::_v._hw;
                }
            }

            // The round trip from boundary to value index and back snaps each end to a slot
            // boundary, so the caret never rests inside a run of literals.
            int begin = ToCaretIndex(editor, ToDisplayIndex(editor, AnchorIndex, affinity), affinity);
            int end = ToCaretIndex(editor, ToDisplayIndex(editor, this.CaretIndex, affinity), affinity);
            // In right-to-left overwrite mode the caret stays on slot boxes. Ends left of the
            // value end move to the start of the next slot box to their right.
            if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode)
            {
                int selectionRight = editor.CaretPosition;
                if (selectionRight < editor.AnchorPosition)
                {
                    selectionRight = editor.AnchorPosition;
                }

                int valueEnd = ToCaretIndex(editor, editor.MaskedLength, global::_v._hv);
                if (selectionRight != valueEnd)
                {
                    if (begin < ToCaretIndex(editor, editor.MaskedLength, global::_v._hv))
                    {
                        int beginBox = editor.NormalizeIndex(begin, global::_v._hw);
                        while (!editor.CharBoxes[beginBox].IsEditable && beginBox < editor.CharBoxes.Count)
                        {
                            beginBox++;
                        }

                        begin = editor.AdvanceIndex(beginBox, global::_v._hv);
                    }

                    if (end < ToCaretIndex(editor, editor.MaskedLength, global::_v._hv))
                    {
                        int endBox = editor.NormalizeIndex(end, global::_v._hw);
                        while (!editor.CharBoxes[endBox].IsEditable && endBox < editor.CharBoxes.Count)
                        {
                            endBox++;
                        }

                        end = editor.AdvanceIndex(endBox, global::_v._hv);
                    }
                }
                else if (this.CaretIndex == selectionRight)
                {
                    // If the caret is already at the right end of the selection, the selection
                    // collapses there.
                    end = (begin = selectionRight);
                }
                else
                {
                    int box = editor.NormalizeIndex(this.CaretIndex, global::_v._hw);
                    if (box >= editor.CharBoxes.Count || box < 0)
                    {
                        begin = selectionRight;
                    }
                    else
                    {
                        // Otherwise the nearest slot box to the requested caret is searched, first
                        // to the right and then, after hitting the end, to the left. The caret
                        // collapses at that box's start.
                        bool searchRight = true;
                        while (!editor.CharBoxes[box].IsEditable)
                        {
                            box += (searchRight ? 1 : (-1));
                            if (box >= editor.CharBoxes.Count)
                            {
                                searchRight = false;
                                box = editor.CharBoxes.Count - 1;
                            }

                            if (box < 0)
                            {
                                searchRight = true;
                            }
                        }

                        begin = (end = editor.AdvanceIndex(box, global::_v._hv));
                    }
                }
            }

            // Sets the selection, scrolls it into view and moves the caret visual.
            editor.SetSelectionRange(begin, end);
            editor.ScrollToCaret();
            editor.UpdateCaret();
            return true;
        }

        internal static int FindLastCharEnd(MaskedTextEditor editor)
        {
            // Returns the boundary after the last box with text, or -1 when none has text.
            for (int i = editor.CharBoxes.Count - 1; i >= 0; i--)
            {
                if (editor.CharBoxes[i].HasText)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        internal static int FindLastEditableEnd(MaskedTextEditor editor)
        {
            // Returns the boundary after the last slot, or -1 with no slots.
            for (int i = editor.CharBoxes.Count - 1; i >= 0; i--)
            {
                if (editor.CharBoxes[i].IsEditable)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        internal static int FindFirstCharStart(MaskedTextEditor editor)
        {
            // Returns the index of the first box with text, or -1 when none has text.
            for (int i = 0; i < editor.CharBoxes.Count; i++)
            {
                if (editor.CharBoxes[i].HasText)
                {
                    return i;
                }
            }

            return -1;
        }

        public static int ToDisplayIndex(MaskedTextEditor editor, int position, global::_v affinity)
        {
            // Converts a caret boundary to a value index. A boundary whose box lies before the
            // boxes gives 0, and one after them gives MaskedLength.
            int normalized = editor.NormalizeIndex(position, affinity);
            int box = normalized;
            int editableOffset = editor.GetEditableOffset(normalized);
            if (editableOffset == int.MinValue)
            {
                return 0;
            }

            if (editableOffset == int.MaxValue)
            {
                return editor.MaskedLength;
            }

            // A literal box is replaced by the nearest slot, searched toward higher boxes for
            // _v._hw and lower ones otherwise. For example, left-to-right slot, literal, slot with
            // boundary 1 and _v._hv lands on the literal, walks to box 0 and returns 0.
            if (editableOffset == MaskedTextEditor.NonEditableIndex)
            {
                global::_v direction = affinity;
                // box may briefly equal CharBoxes.Count. GetEditableOffset turns that into
                // int.MaxValue, which ends the walk.
                while (box >= 0 && box <= editor.CharBoxes.Count)
                {
                    if (editableOffset == int.MinValue)
                    {
                        return 0;
                    }

                    if (editableOffset == int.MaxValue)
                    {
                        return editor.MaskedLength;
                    }

                    if (editableOffset != MaskedTextEditor.NonEditableIndex)
                    {
                        break;
                    }

                    if (direction == global::_v._hw)
                    {
                        box++;
                    }
                    else
                    {
                        box--;
                    }

                    editableOffset = editor.GetEditableOffset(box);
                }
            }

            // _v._hw adds one. Ordinals still negative afterwards, the empty right-to-left slots,
            // become int.MinValue.
            return editor.ToBoundaryIndex(editableOffset, affinity);
        }

        public static int ToCaretIndex(MaskedTextEditor editor, int charIndex, global::_v affinity)
        {
            int index = charIndex;
            // Sentinel indexes stand for the value's end and start.
            if (index == int.MaxValue)
            {
                index = editor.MaskedLength;
            }

            if (index == int.MinValue)
            {
                index = 0;
            }

            // ResolveEditableIndex and FindCharIndexAt find the slot box holding the index.
            int boxIndex = editor.FindCharIndexAt(editor.ResolveEditableIndex(index, affinity));
            int literalsCrossed = 0;
            int i = boxIndex;
            if (i == int.MinValue)
            {
                i = 0;
            }
            else if (i == int.MaxValue)
            {
                i = editor.CharBoxes.Count - 1;
            }

            if (editor.EditableCount > 0)
            {
                // Walks from the resolved box across literals in the affinity's direction. literalsCrossed
                // counts how many were crossed so the left-to-right result can be pulled back over
                // them.
                while (i >= 0 && i < editor.CharBoxes.Count)
                {
                    if (!editor.CharBoxes[i].IsEditable)
                    {
                        literalsCrossed++;
                        i = ((affinity == global::_v._hw) ? (i - 1) : (i + 1));
                        continue;
                    }

                    boxIndex = i;
                    break;
                }

                // Whatever the starting affinity, _v._hv becomes _v._hw whenever index is below
                // EditableCount, so AdvanceIndex returns the boundary after the slot box.
                bool keepAffinity = affinity == global::_v._hw && (i != 0 || !editor.IsAtMaxLength || charIndex != 0);
                if (!keepAffinity && index < editor.EditableCount)
                {
                    affinity = global::_v._hw;
                }
            }

            // For example, left-to-right slot, literal, slot, slot with index 2 and _v._hv:
            // FindCharIndexAt gives box 3, the affinity becomes _v._hw and the result is 4.
            int caret = editor.AdvanceIndex(boxIndex, affinity);
            if (editor.InputDirection == CharMaskInputDirection.LeftToRight)
            {
                return caret - literalsCrossed;
            }

            // For a full right-to-left value, index 0 maps no further right than the first slot
            // box.
            if (editor.IsAtMaxLength && charIndex == 0)
            {
                int firstSlot = 0;
                while (firstSlot < editor.CharBoxes.Count && !editor.CharBoxes[firstSlot].IsEditable)
                {
                    firstSlot++;
                }

                if (caret <= firstSlot)
                {
                    return caret;
                }

                return firstSlot;
            }

            return caret;
        }
    }

    private class ExtendSelectionCommand : MaskedTextEditor.MoveCaretCommand
    {
        public ExtendSelectionCommand(int anchorPosition, int activePosition) : base(anchorPosition, activePosition)
        {
        }

        public override bool Execute(MaskedTextEditor editor)
        {
            // Selects between two boundaries after FindBoundary snaps each end to text. It is
            // refused when no box has text.
            int textBoxCount = 0;
            foreach (CharBoxBase charBox in editor.CharBoxes)
            {
                if (charBox.HasText)
                {
                    textBoxCount++;
                    break;
                }
            }

            if (textBoxCount <= 0)
            {
                return false;
            }

            int start = AnchorIndex;
            int end = CaretIndex;
            bool forward = true;
            if (start > end)
            {
                forward = false;
                int swap = end;
                end = start;
                start = swap;
            }

            bool containsText = RangeContainsText(editor, start, end);
            // The start is snapped first. An end over a range without text collapses onto it.
            int begin = FindBoundary(editor, start, forward, containsText, true);
            int first = FindFirstCharStart(editor);
            // With a full value the start cannot go before the first text box.
            if (editor.IsAtMaxLength)
            {
                if (begin < first || start <= first || start == int.MinValue)
                {
                    begin = first;
                }
            }

            int finish = containsText ? FindBoundary(editor, end, forward, containsText, false) : begin;
            int last = FindLastCharEnd(editor);
            // Right-to-left, and a full left-to-right value, cap the end at the last text box's
            // end.
            if (finish > last || end > last)
            {
                if (editor.InputDirection == CharMaskInputDirection.RightToLeft || (editor.InputDirection == CharMaskInputDirection.LeftToRight && editor.IsAtMaxLength))
                {
                    finish = last;
                }
            }

            // Refused when the snapped ends cross, or when the range has no text but they still
            // differ.
            if (begin > finish || !containsText && begin != finish)
            {
                return false;
            }

            // A backward request swaps the ends back, so the anchor keeps its side.
            if (AnchorIndex > CaretIndex)
            {
                int swap = finish;
                finish = begin;
                begin = swap;
            }

            // Returns false and changes nothing when the selection already matches.
            if (editor.CaretPosition != finish || editor.AnchorPosition != begin)
            {
                editor.SetSelectionRange(begin, finish);
                editor.ScrollToCaret();
                editor.UpdateCaret();
                return true;
            }

            return false;
        }

        private bool RangeContainsText(MaskedTextEditor editor, int start, int end)
        {
            // The range is clamped to the boxes. It counts as text only if some box has non-empty
            // Text.
            int first = editor.NormalizeIndex(start, global::_v._hw);
            int last = editor.NormalizeIndex(end, global::_v._hv);
            if (first > last)
            {
                return false;
            }

            if (first >= editor.CharBoxes.Count)
            {
                first = editor.CharBoxes.Count - 1;
            }
            else if (first < 0)
            {
                first = 0;
            }

            if (last < 0)
            {
                last = 0;
            }

            if (last >= editor.CharBoxes.Count)
            {
                last = editor.CharBoxes.Count - 1;
            }

            for (; first <= last; first++)
            {
                if (editor.CharBoxes[first].HasText && editor.CharBoxes[first].Text != string.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        private int FindBoundary(MaskedTextEditor editor, int index, bool forward, bool containsText, bool isStart)
        {
            bool rightToLeft = editor.InputDirection == CharMaskInputDirection.RightToLeft;
            bool leftToRight = editor.InputDirection == CharMaskInputDirection.LeftToRight;
            // Sentinels become the first or last boundary before the search.
            int position = index;
            if (position == int.MaxValue)
            {
                position = editor.CharBoxes.Count;
            }
            else if (position == int.MinValue)
            {
                position = 0;
            }

            int result = position;
            // Without slots, the search goes outward from index for a box with text, reversing at
            // either end, and returns the boundary on the appropriate side of the first one found.
            if (editor.EditableCount <= 0)
            {
                bool reachedStart = false;
                bool reachedEnd = false;
                global::_v bias = rightToLeft ? global::_v._hw : global::_v._hv;
                int step = (bias == global::_v._hw) ? -1 : 1;
                while (!(reachedStart && reachedEnd))
                {
                    int charIndex = editor.NormalizeIndex(position, bias);
                    if (charIndex < 0)
                    {
                        charIndex = 0;
                        reachedStart = true;
                        step = -step;
                    }

                    if (charIndex >= editor.CharBoxes.Count)
                    {
                        charIndex = editor.CharBoxes.Count - 1;
                        reachedEnd = true;
                        step = -step;
                    }

                    if (editor.CharBoxes[charIndex].HasText)
                    {
                        if (index == FindFirstCharStart(editor))
                        {
                            bias = global::_v._hv;
                        }
                        else if (!reachedEnd)
                        {
                            bias = (bias == global::_v._hw) ? global::_v._hv : global::_v._hw;
                        }

                        return editor.AdvanceIndex(charIndex, bias);
                    }

                    position += step;
                }

                // If no box has text on either side, a sentinel is returned, depending on the last
                // search affinity.
                if (bias != global::_v._hw)
                {
                    return int.MaxValue;
                }

                return int.MinValue;
            }

            // With slots, the end is first snapped by a round trip through value indexes.
            result = ToCaretIndex(editor, ToDisplayIndex(editor, position, global::_v._hw), rightToLeft ? global::_v._hw : global::_v._hv);
            bool searchForward = true;
            bool insert = editor.InsertMode;
            // These cases choose which way to search for text, by whether this is the start or the
            // end, the direction, insert mode and whether the range has text.
            if ((isStart && !containsText && rightToLeft && insert)
                || (!isStart && !forward && leftToRight)
                || (!isStart && containsText && leftToRight)
                || (!isStart && containsText && rightToLeft && insert)
                || (!isStart && AnchorIndex == CaretIndex && !containsText && rightToLeft && insert)
                || (!isStart && containsText && rightToLeft && !insert))
            {
                searchForward = false;
            }

            global::_v affinity = (rightToLeft && insert) ? global::_v._hw : global::_v._hv;
            // Scans from the snapped result back toward the original position. The first slot box
            // reached confirms the snap, unless that slot is empty.
            for (int i = result; i != position; i = (result > position) ? (i - 1) : (i + 1))
            {
                if (i == result && (leftToRight ? result > position : result < position))
                {
                    continue;
                }

                int charIndex = editor.NormalizeIndex(i, affinity);
                if (charIndex == int.MaxValue || charIndex == int.MinValue)
                {
                    return result;
                }

                if (editor.CharBoxes[charIndex].IsEditable)
                {
                    // An empty slot in a range with text jumps to the nearest text box, toward
                    // lower boxes in left-to-right and higher ones in right-to-left.
                    if (editor.CharBoxes[charIndex].Text == string.Empty)
                    {
                        if (containsText)
                        {
                            int step = leftToRight ? -1 : 1;
                            charIndex += step;
                            while (charIndex > 0 && charIndex < editor.CharBoxes.Count && !editor.CharBoxes[charIndex].HasText)
                            {
                                charIndex += step;
                            }

                            return editor.AdvanceIndex(charIndex, (!insert && rightToLeft) ? global::_v._hv : affinity);
                        }

                        // In right-to-left overwrite mode, an empty slot jumps right to the next
                        // box with text.
                        if (rightToLeft && !insert)
                        {
                            charIndex++;
                            while (charIndex < editor.CharBoxes.Count && !editor.CharBoxes[charIndex].HasText)
                            {
                                charIndex++;
                            }

                            return editor.AdvanceIndex(charIndex, global::_v._hv);
                        }
                    }

                    return result;
                }
            }

            // For a backward left-to-right end, or a right-to-left insert-mode start over text,
            // the side of the found box is flipped.
            if ((!forward && !isStart && leftToRight) || (isStart && containsText && rightToLeft && insert))
            {
                affinity = (affinity == global::_v._hw) ? global::_v._hv : global::_v._hw;
            }

            bool atStart = false;
            bool atEnd = false;
            int direction = searchForward ? 1 : -1;
            // Scans from position for the first box with text. The scan stops at either end of the
            // boxes, and then the snapped result is returned.
            while (!atStart && !atEnd)
            {
                global::_v lookup = (position == editor.CharBoxes.Count) ? global::_v._hw : global::_v._hv;
                lookup = (position == 0) ? global::_v._hw : lookup;
                if ((!isStart && containsText && rightToLeft && !insert)
                    || (((!isStart && containsText) || (isStart && !containsText)) && rightToLeft && insert)
                    || (!isStart && leftToRight))
                {
                    lookup = global::_v._hv;
                }

                int charIndex = editor.NormalizeIndex(position, lookup);
                if (charIndex < 0)
                {
                    charIndex = 0;
                    atStart = true;
                    direction = -direction;
                }

                if (charIndex >= editor.CharBoxes.Count)
                {
                    charIndex = editor.CharBoxes.Count - 1;
                    atEnd = true;
                    direction = -direction;
                }

                if (editor.CharBoxes[charIndex].HasText)
                {
                    // In right-to-left overwrite mode, an empty slot that reports text moves on to
                    // the next box with text on its right.
                    if (rightToLeft && !insert && editor.CharBoxes[charIndex].IsEditable && editor.CharBoxes[charIndex].Text == string.Empty)
                    {
                        charIndex++;
                        while (charIndex < editor.CharBoxes.Count && !editor.CharBoxes[charIndex].HasText)
                        {
                            charIndex++;
                        }

                        return editor.AdvanceIndex(charIndex, global::_v._hv);
                    }

                    // These cases choose the boundary after the found box. The next ones choose
                    // the boundary before it, or flip the side unless the scan has reached the
                    // end.
                    if ((!containsText && index == editor.CharBoxes.Count && leftToRight)
                        || (!isStart && containsText && leftToRight)
                        || (!containsText && index > FindFirstCharStart(editor) && rightToLeft && insert)
                        || (index == editor.CharBoxes.Count && rightToLeft && !insert)
                        || (!isStart && containsText && !insert && rightToLeft))
                    {
                        affinity = global::_v._hw;
                    }
                    else if ((isStart && containsText && rightToLeft) || (!isStart && AnchorIndex != CaretIndex && !containsText && rightToLeft && insert))
                    {
                        affinity = global::_v._hv;
                    }
                    else if (position == FindFirstCharStart(editor))
                    {
                        affinity = global::_v._hv;
                    }
                    else if (!atEnd)
                    {
                        affinity = (affinity == global::_v._hw) ? global::_v._hv : global::_v._hw;
                    }

                    return editor.AdvanceIndex(charIndex, affinity);
                }

                position += direction;
            }

            return result;
        }
    }

    private class CaretBias : MaskedTextEditor.IEditorCommand
    {
        private int _start;
        private int _end;
        private string _text = string.Empty;
        /// <summary>
        /// When false, a cancelled TextChanging is ignored and the edit goes ahead.
        /// </summary>
        public bool CanCancel = true;
        private bool _isClear;

        public CaretBias(int start, int end, string value, bool isClear)
        {
            this._start = start;
            this._end = end;
            this._isClear = isClear;
            if (value == null)
            {
                value = string.Empty;
            }

            this._text = value;
        }

        public CaretBias(int start, int end, string value)
            : this(start, end, value, isClear: false)
        {
        }

        /// <summary>
        /// Replaces the value characters between two caret boundaries with _text. The text is cut
        /// to fit the slots, offered through TextChanging, applied, recorded for undo, and the
        /// caret moves after the insertion.
        /// </summary>
        public virtual bool Execute(MaskedTextEditor editor)
        {
            ContextEventArgs e = new ContextEventArgs();
            // With no slots, nothing can be edited, and InvalidInput with EditOptions.First is
            // raised.
            if (editor.EditableCount == 0)
            {
                e.Context |= EditOptions.First;
                this.OnInvalidInput(editor, e);
                return false;
            }

            global::_v affinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
            if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode)
            {
                if (editor.CaretPosition >= MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, global::_v._hw))
                {
                    affinity = global::_v._hv;
                }
                else
                {
                    affinity = global::_v._hw;
                }
            }

            int startIndex = MoveCaretCommand.ToDisplayIndex(editor, this._start, affinity);
            // A right-to-left start at or before the first text box means value index 0.
            if (editor.InputDirection == CharMaskInputDirection.RightToLeft && this._start <= MoveCaretCommand.FindFirstCharStart(editor))
            {
                startIndex = 0;
            }

            int endIndex = MoveCaretCommand.ToDisplayIndex(editor, this._end, affinity);
            int rangeStart = (startIndex > endIndex) ? endIndex : startIndex;
            int rangeEnd = (startIndex > endIndex) ? startIndex : endIndex;
            // Sentinel ends become 0 or MaskedLength, so a Clear from int.MinValue to int.MaxValue
            // covers the whole value.
            if (rangeStart == int.MaxValue)
            {
                rangeStart = editor.MaskedLength;
            }
            else if (rangeStart == int.MinValue)
            {
                rangeStart = 0;
            }

            if (rangeEnd == int.MaxValue)
            {
                rangeEnd = editor.MaskedLength;
            }
            else if (rangeEnd == int.MinValue)
            {
                rangeEnd = 0;
            }

            string oldValue = editor.Value;
            // The characters being replaced, kept for the undo entry.
            string text = editor.GetMaskedSubstring(rangeStart, rangeEnd);
            int insertEnd = int.MaxValue;
            bool truncated = false;
            // The text is cut so the final length stays within EditableCount. For example, with 5
            // slots, 4 filled, 1 being replaced and "xyz" typed, 4 - 1 + 3 = 6 > 5, so only "xy"
            // goes in and insertEnd is rangeStart + 2.
            if (editor.MaskedLength - text.Length + this._text.Length > editor.EditableCount)
            {
                insertEnd = rangeStart + editor.EditableCount - editor.MaskedLength + text.Length;
                this._text = this._text.Substring(0, editor.EditableCount - editor.MaskedLength + text.Length);
                truncated = true;
            }
            else
            {
                insertEnd = rangeStart + this._text.Length;
            }

            // TextChanging is raised only when the dry run succeeds and its resulting Text differs
            // from the old Value string. A cancel stops the edit only while CanCancel is true.
            if (editor.IsChangeNotifying)
            {
                bool canReplace = editor.TryReplaceRange(rangeStart, rangeEnd, this._text, out string newText);
                if (canReplace && oldValue != newText)
                {
                    TextChangingEventArgs textChangingEventArgs = new TextChangingEventArgs(false, newText);
                    this.RaiseTextChangingCore(editor, textChangingEventArgs);
                    if (textChangingEventArgs.Cancel & this.CanCancel)
                    {
                        return false;
                    }
                }
            }

            // If text was cut and nothing could be replaced, the edit fails with InvalidInput and
            // the caret stays.
            bool changed = editor.ReplaceMaskedRange(rangeStart, rangeEnd, this._text);
            if (truncated && !changed)
            {
                e.Context |= EditOptions.First;
                this.OnInvalidInput(editor, e);
                return false;
            }

            global::_v caretAffinity = (editor.InputDirection == CharMaskInputDirection.RightToLeft) ? global::_v._hw : global::_v._hv;
            if (editor.InputDirection == CharMaskInputDirection.RightToLeft && !editor.InsertMode)
            {
                if (editor.CaretPosition >= MoveCaretCommand.ToCaretIndex(editor, editor.MaskedLength, global::_v._hw))
                {
                    caretAffinity = global::_v._hv;
                }
                else if (editor.Text.Length != 0)
                {
                    caretAffinity = global::_v._hw;
                }
                else
                {
                    caretAffinity = global::_v._hv;
                }
            }

            // Computed after the replacement, so it reflects the new MaskedLength.
            int newCaret = MoveCaretCommand.ToCaretIndex(editor, insertEnd, caretAffinity);
            // Undo, Modified (except for Clear), InvalidInput for the cut text, and the change
            // events happen only when the value actually changed.
            if (oldValue != editor.Value)
            {
                this.AddUndo(rangeStart, text, editor.UndoBuffer);
                if (!this._isClear)
                {
                    editor.Modified = true;
                }

                if (truncated)
                {
                    e.Context |= EditOptions.First;
                    this.OnInvalidInput(editor, e);
                }

                this.RaiseTextChanged(editor);
                this.RaiseValueChanged(editor);
            }
            else if (truncated)
            {
                e.Context |= EditOptions.First;
                this.OnInvalidInput(editor, e);
            }

            // A left-to-right edit that fills exactly up to the last slot puts the caret after the
            // last text box. Any other edit moves it to newCaret, just after the inserted text.
            if (editor.EditableCount != insertEnd || editor.InputDirection != CharMaskInputDirection.LeftToRight)
            {
                // MoveCaretCommand snaps newCaret to a slot boundary and scrolls.
                new MoveCaretCommand(newCaret, newCaret).Execute(editor);
            }
            else if (!truncated | changed)
            {
                int lastCharEnd = MoveCaretCommand.FindLastCharEnd(editor);
                editor.SetSelectionRange(lastCharEnd, lastCharEnd);
            }

            // Runs for both caret paths, even when the value did not change.
            editor.ScrollToCaret();
            editor.UpdateCaret();
            return true;
        }

        protected virtual void OnInvalidInput(MaskedTextEditor editor, ContextEventArgs e)
        {
            editor.RaiseInvalidInput(e);
        }

        protected virtual void RaiseTextChangingCore(MaskedTextEditor editor, TextChangingEventArgs e)
        {
            editor.RaiseTextChanging(e);
        }

        protected virtual void RaiseTextChanged(MaskedTextEditor editor)
        {
            editor.RaiseTextChanged(EventArgs.Empty);
        }

        private void RaiseValueChanged(MaskedTextEditor editor)
        {
            editor.RaiseValueChanged(EventArgs.Empty);
        }

        private void AddUndo(int position, string text, GrapeCity.Windows.Views.Documents.Undo undo)
        {
            // Removal plus insertion is recorded as Paste with the removed text, a pure removal as
            // Delete, and a pure insertion as Insert. UndoCommand builds the inverse from these.
            // The inserted length is that of the possibly cut text.
            int removedLength = text.Length;
            int insertedLength = this._text.Length;
            if (removedLength > 0 && insertedLength > 0)
            {
                undo.RecordEdit(EditAction.Paste, position, insertedLength, text);
            }
            else if (removedLength > 0)
            {
                undo.RecordEdit(EditAction.Delete, position, removedLength, text);
            }
            else if (insertedLength > 0)
            {
                undo.RecordEdit(EditAction.Insert, position, insertedLength, string.Empty);
            }
        }
    }

    private static class MouseEventRouter
    {
        [SecuritySafeCritical]
        [SecurityCritical]
        public static void RegisterMouseHandlers(System.Type ownerType, bool register)
        {
            // With register false nothing is added; class handlers registered earlier are not
            // removed here.
            if (register)
            {
                EventManager.RegisterClassHandler(ownerType, Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseDownClass));
                EventManager.RegisterClassHandler(ownerType, Mouse.MouseUpEvent, new MouseButtonEventHandler(OnMouseUpClass));
            }
        }

        internal static void OnMouseDownClass(object sender, MouseButtonEventArgs e)
        {
            GcCharMask charMask = sender as GcCharMask;
            // Forwards the press to the owner's p_gdb with the modifiers current at that moment.
            charMask.p_gdb.OnMouseDown(e, Keyboard.Modifiers);
        }

        internal static void OnMouseUpClass(object sender, MouseButtonEventArgs e)
        {
            GcCharMask charMask = sender as GcCharMask;
            // Forwards the release to the owner's p_gdb, which in this editor ends the drag and
            // releases capture.
            charMask.p_gdb.OnHostMouseUp(e, Keyboard.Modifiers);
        }

        private static CharBoxBase HitTestCharBox(MouseButtonEventArgs e, MaskedTextEditor editor)
        {
            CharBoxCollection charBoxes = editor._owner.CharBoxes;
            CharBoxBase result = null;
            for (int i = 0; i < charBoxes.Count; i++)
            {
                Point position = e.GetPosition(editor._owner.Presenter);
                if (charBoxes[i].Bounds.Contains(position))
                {
                    result = charBoxes[i];
                    break;
                }
            }

            return result;
        }
    }

    private interface IEditorCommand
    {
        /// <summary>
        /// Each command applies itself to the editor passed in. The meaning of the bool result
        /// differs by command, and several callers ignore it.
        /// </summary>
        bool Execute(MaskedTextEditor editor);
    }

    public bool IsSourceInScope(object source) => default!;
    public void OnSelectionChanged(global::System.EventArgs arg0) { }
    public void OnTextChanged(global::System.EventArgs e) { }
    /// <summary>
    /// CaretBias sets this after a value-changing edit, except when clearing.
    /// </summary>
    public bool Modified { get; set; }
    /// <summary>
    /// Read by CharInputCommand, PasteCommand and ApplyRecommendedValue to decide whether filling
    /// the last slot raises KeyExit with CharInput.
    /// </summary>
    public bool ExitOnLastChar { get; set; }
    internal void OnInvalidInput(global::ContextEventArgs e) { }
    internal void OnModifiedChanged(global::System.EventArgs e) { }
    internal void OnReadOnlyChanged(global::System.EventArgs e) { }
    /// <summary>
    /// Read by the arrow commands' ExitAtEdge to decide whether reaching an edge raises a Left or
    /// Right KeyExit.
    /// </summary>
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ExitOnLeftRightKey ExitOnLeftRightKey { get; set; }
}
