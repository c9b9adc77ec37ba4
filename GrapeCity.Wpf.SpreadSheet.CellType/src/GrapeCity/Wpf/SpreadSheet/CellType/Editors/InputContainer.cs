/*
 * Provides an abstract WPF TextBox that serves as the input surface for a TextEditorBase. It
 * forwards keys, commands and IME compositions to that editor and keeps its own text and selection
 * in step with the editor's. The constructor binds IME, focus, read-only, caret and context-menu
 * settings to the editor's UiScope and registers handlers that also run for events already marked
 * handled. Composition start and update events fill a cache of fields; OnTextInput uses that cache
 * and the IME state to decide whether ProcessTextInput sends text to the editor, then clears the
 * cache and copies the editor's text and selection back when they differ. Internal writes go
 * through SetText, SetSelectedText and SelectInternal, which raise flags so change handlers can
 * tell them from user input, and overwrite mode is tracked locally and reconciled with the editor
 * by executing ToggleInsert asynchronously.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Windows.SpreadSheet;
using GrapeCity.Windows.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using CommandManager = System.Windows.Input.CommandManager;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Derived classes must supply EnsureScrollViewer and FullCompositionText and may override the
    /// text-input, adorner and render hooks. The constructor reads Editor.UiScope directly, for
    /// example for TextDecorations and the IsReadOnly binding, so the editor passed in needs a
    /// non-null UiScope at construction time.
    /// </summary>
    internal abstract class InputContainer : TextBox
    {
        /// <summary>
        /// Only IsSupportedLanguage uses this, comparing its LCID with the LCID of the current
        /// input language.
        /// </summary>
        static readonly CultureInfo JPCultureInfo = new CultureInfo("ja-JP");

        TextEditorBase _editor;
        /// <summary>
        /// True only while SetText or SetSelectedText writes the base property, so
        /// OnTextChangedCore can skip changes made by this control itself.
        /// </summary>
        bool _internalSetText = false;
        /// <summary>
        /// Backing field of IsContextMenuOpened; it is only read and written through that property.
        /// </summary>
        bool _isContextMenuOpend = false;
        /// <summary>
        /// Captured in OnPreviewKeyDown only while the IME is on. OnTextInput clears it after a
        /// cancelled composition, but sets it back to true when the cancel happened during a
        /// correction-list command.
        /// </summary>
        bool _isEscapeKeyDown = false;
        /// <summary>
        /// Snapshot of Text taken each time a composition starts.
        /// </summary>
        string _lastText;
        internal abstract void EnsureScrollViewer(out ScrollViewer scrollViewer);
        /// <summary>
        /// Cache of the composition as it stood when TextInputStart fired. The offset and length
        /// become -1 when the composition is not a FrameworkTextComposition or after the cache is
        /// cleared; they start at 0 before any composition.
        /// </summary>
        FrameworkTextComposition _lastStartComposition = null;
        int _lastStartCompositionOffset = 0;
        int _lastStartCompositionLength = 0;
        string _lastStartCompositionText = null;
        /// <summary>
        /// Latest composition seen in TextInputUpdate. When it is set, ProcessTextInput and
        /// CompleteTextInput use its text in preference to the start text.
        /// </summary>
        FrameworkTextComposition _lastUpdateComposition = null;
        /// <summary>
        /// Editor selection length recorded at composition start; reset to 0 after every TextInput.
        /// </summary>
        int _lastSelectionLength;
        /// <summary>
        /// Set when the CorrectionList command is previewed and cleared in OnTextInput. In
        /// overwrite mode on OS major version 6 or later it blocks the pending-composition path in
        /// OnTextInput.
        /// </summary>
        bool _isInCorrectionListExcution = false;
        /// <summary>
        /// True while SelectInternal runs, exposed as IsSelectInternal. A selection that is
        /// deferred through the dispatcher runs after this flag has already been reset.
        /// </summary>
        bool _internalSelect = false;
        /// <summary>
        /// Local view of insert/overwrite mode. It flips each time ToggleInsert has executed and is
        /// compared with Editor.OverWrite on focus and in ChangeEditMode.
        /// </summary>
        bool _isOverWrite = false;

        /// <summary>
        /// Registers a class-level context-menu handler for every instance, and forces
        /// FlowDirection to LeftToRight through a coerce callback that ignores local and inherited
        /// values. It also points the default style key at InputContainer, so derived types share
        /// that style unless they override the key themselves.
        /// </summary>
        static InputContainer()
        {
            Type ownerType = typeof(InputContainer);
            EventManager.RegisterClassHandler(ownerType, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnContextMenuOpeningThunk));
            FrameworkElement.FlowDirectionProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(FlowDirection.LeftToRight, new FrameworkPropertyMetadataOptions(), (PropertyChangedCallback)null, new CoerceValueCallback(CoerceFlowDirection)));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        protected InputContainer(TextEditorBase editorView)
        {
            _editor = editorView;
            SetValue(TextEditorBase.InstanceProperty, _editor);
            // Passing true for handledEventsToo makes these handlers run even when an earlier
            // handler, including TextBox's own, has already set Handled.
            AddHandler(TextCompositionManager.TextInputStartEvent, new TextCompositionEventHandler(this.OnTextinputStartInternal), true);
            AddHandler(TextCompositionManager.TextInputUpdateEvent, new TextCompositionEventHandler(this.OnTextInputUpdateInternal), true);
            AddHandler(CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(this.OnCommandPreviewExecutedEvent), true);
            AddHandler(CommandManager.CanExecuteEvent, new CanExecuteRoutedEventHandler(this.OnCommandCanExecutedEvent), true);
            AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(this.OnGetKeyboardFocus), true);
            AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(this.OnCommandExecutedEvent), true);
            // These properties follow UiScope, so the host control's IME, input-language, focus,
            // background and context-menu settings apply to this box.
            BindPropertiesToUiScope(new DependencyProperty[]{InputMethod.InputScopeProperty, InputMethod.IsInputMethodEnabledProperty,
                InputMethod.PreferredImeStateProperty, InputMethod.IsInputMethodSuspendedProperty, InputMethod.PreferredImeConversionModeProperty,
                InputMethod.PreferredImeSentenceModeProperty, FocusableProperty, Control.BackgroundProperty, ContextMenuService.IsEnabledProperty, ContextMenuService.ShowOnDisabledProperty,
                InputLanguageManager.InputLanguageProperty, InputLanguageManager.RestoreInputLanguageProperty });
            // IsReadOnly, CaretBrush and IsReadOnlyCaretVisible stay bound to UiScope, while
            // TextDecorations is copied only once here and does not track later changes.
            SetBinding(IsReadOnlyProperty, new Binding { Source = Editor.UiScope, Path = new PropertyPath(EditBase.IsReadOnlyProperty) });
            TextDecorations = Editor.UiScope.TextDecorations;
            Type type = typeof(InputContainer);
            TextEditorBase.RegisterCommandHandlers(type, false);
            // Copies UiScope's current bindings and installs the handlers that refresh them before
            // later key, mouse-down and wheel input.
            AddPreviewHandlers();
            SetBinding(CaretBrushProperty, new Binding { Source = Editor.UiScope, Path = new PropertyPath(EditBase.CaretBrushProperty) });
            SetBinding(IsReadOnlyCaretVisibleProperty, new Binding { Source = Editor.UiScope, Path = new PropertyPath(EditBase.IsReadOnlyCaretVisibleProperty) });
        }

        protected TextEditorBase Editor
        {
            get
            {
                return _editor;
            }
        }

        public bool IsContextMenuOpened
        {
            get
            {
                return _isContextMenuOpend;
            }
            set
            {
                _isContextMenuOpend = value;
            }
        }

        protected internal bool IsEscapeKeyDown
        {
            get
            {
                return _isEscapeKeyDown;
            }
        }

        internal bool IsInputHandled { get; set; }

        internal string LastStartCompositionText
        {
            get
            {
                return _lastStartCompositionText;
            }
        }

        internal int LastStartCompositionOffset
        {
            get { return _lastStartCompositionOffset; }
        }

        internal int LastStartCompositionLength
        {
            get { return _lastStartCompositionLength; }
        }

        internal FrameworkTextComposition LastStartComposition
        {
            get { return _lastStartComposition; }
        }

        internal FrameworkTextComposition LastUpdateComposition
        {
            get { return _lastUpdateComposition; }
        }

        internal bool IsTextInputProcessed { get; set; }

        protected internal bool IsSetTextInternal
        {
            get
            {
                return _internalSetText;
            }
        }

        protected internal bool IsSelectInternal
        {
            get
            {
                return _internalSelect;
            }
        }

        /// <summary>
        /// Writes base.Text with _internalSetText raised so OnTextChangedCore ignores the change.
        /// If the base setter throws NullReferenceException, the same call is queued at Background
        /// priority and tried again; a retry that fails again queues itself once more. The flag is
        /// reset in finally on both paths.
        /// </summary>
        public void SetText(string value)
        {
            try
            {
                _internalSetText = true;
                base.Text = value;
            }

            catch (NullReferenceException)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<string>(SetText), value);
            }
            finally
            {
                _internalSetText = false;
            }

        }

        /// <summary>
        /// Selects only when the requested range differs from the current one; for example, with
        /// SelectionStart 3 and length 0, a call with (3, 0) does nothing. A NullReferenceException
        /// queues a retry at Background priority, the same way SetText does.
        /// </summary>
        public void SelectInternal(int start, int length)
        {
            try
            {
                _internalSelect = true;
                if (base.SelectionStart != start || base.SelectionLength != length)
                {
                    // Looks like directly calling base.Select(start, length) does not make the new selection to be set.
                    if (InputLanguageManager.Current.CurrentInputLanguage.Name.Equals("zh-CN", StringComparison.OrdinalIgnoreCase))
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            base.Select(start, length);
                        }));
                    }
                    else
                        base.Select(start, length);
                }
            }

            catch (NullReferenceException)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<int, int>(SelectInternal), start, length);
            }
            finally
            {
                _internalSelect = false;
            }
        }

        /// <summary>
        /// Hides TextBox.Text so that writes made through an InputContainer reference go through
        /// SetText. Code that holds the box as a TextBox still reaches the base setter directly.
        /// </summary>
        public new string Text
        {
            get
            {
                return base.Text;
            }
            private set
            {
                SetText(value);
            }
        }

        /// <summary>
        /// Same flagging as SetText, but without the dispatcher retry, so exceptions from the base
        /// setter propagate to the caller.
        /// </summary>
        public void SetSelectedText(string value)
        {
            try
            {
                _internalSetText = true;
                base.SelectedText = value;
            }
            finally
            {
                _internalSetText = false;
            }
        }

        public new string SelectedText
        {
            get
            {
                return base.SelectedText;
            }
            private set
            {
                SetSelectedText(value);
            }
        }

        /// <summary>
        /// Runs after ToggleInsert has executed and flips the local overwrite flag, whether the
        /// toggle came from the user or from ChangeEditMode.
        /// </summary>
        private void OnCommandExecutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == EditingCommands.ToggleInsert)
            {
                _isOverWrite = !_isOverWrite;
            }
        }

        /// <summary>
        /// Aligns the local mode with Editor.OverWrite when focus arrives, then queues the caret
        /// update at Background priority so it runs after the focus-related work already on the
        /// dispatcher.
        /// </summary>
        private void OnGetKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (Editor.OverWrite != _isOverWrite)
            {
                ChangeEditMode(Editor.OverWrite);
            }

            Dispatcher.BeginInvoke(() => { Editor.UpdateCaretInternal(); }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Checks the mismatch twice: once now and again when the queued action runs at
        /// ContextIdle, so a toggle that happens in between is not undone. Setting
        /// IsToggleInsertCausedByEditModeChanged makes OnCommandPreviewExecutedEvent skip
        /// insert-key handling for this toggle. Example: Editor.OverWrite true and _isOverWrite
        /// false leads to one queued ToggleInsert, after which OnCommandExecutedEvent sets
        /// _isOverWrite to true.
        /// </summary>
        internal void ChangeEditMode(bool overWrite)
        {
            if (overWrite != _isOverWrite)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (overWrite != _isOverWrite)
                    {
                        Editor.IsToggleInsertCausedByEditModeChanged = true;
                        EditingCommands.ToggleInsert.Execute(null, this);
                    }
                }, DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Replaces this box's input and command bindings with UiScope's current entries, so
        /// bindings added to or removed from the host after construction take effect. Each preview
        /// key-down, mouse-down and wheel handler calls this before the event reaches the bindings.
        /// </summary>
        private void SyncInputAndCommandBindings()
        {
            var uiScope = Editor.UiScope;
            this.InputBindings.Clear();
            if (uiScope.InputBindings.Count > 0)
            {
                this.InputBindings.AddRange(uiScope.InputBindings);
            }
            this.CommandBindings.Clear();
            if (uiScope.CommandBindings.Count > 0)
            {
                this.CommandBindings.AddRange(uiScope.CommandBindings);
            }
        }

        private void PreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            this.SyncInputAndCommandBindings();
        }

        private void PreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            this.SyncInputAndCommandBindings();
        }

        private void PreviewMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            this.SyncInputAndCommandBindings();
        }

        /// <summary>
        /// Also registered with handledEventsToo, so the binding sync runs even when an earlier
        /// handler marked the event handled.
        /// </summary>
        private void AddPreviewHandlers()
        {
            AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.PreviewKeyDownEventHandler), true);
            AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(this.PreviewMouseDownEventHandler), true);
            AddHandler(PreviewMouseWheelEvent, new MouseWheelEventHandler(this.PreviewMouseWheelEventHandler), true);

            this.InputBindings.AddRange(Editor.UiScope.InputBindings);
            this.CommandBindings.AddRange(Editor.UiScope.CommandBindings);
        }

        // Bind Properties InputMethod.IsInputMethodEnabledProperty etc.
        protected bool BindPropertiesToUiScope(DependencyProperty[] bindingProperties)
        {
            var fe = Editor.UiScope;
            if (fe == null)
                return false;

            foreach (var dp in bindingProperties)
            {
                Binding binding = new Binding();
                binding.Source = fe;
                binding.Path = new PropertyPath(dp);
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.SetBinding(dp, binding);
            }
            return true;
        }

        /// <summary>
        /// For ToggleInsert, a toggle raised by ChangeEditMode consumes the flag and returns; a
        /// user toggle first commits any cached composition through CompleteTextInput and then lets
        /// the editor process the Insert key. CorrectionList only marks the flag that OnTextInput
        /// reads. The Space command is matched by its name and owner type, not by reference.
        /// </summary>
        private void OnCommandPreviewExecutedEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == EditingCommands.ToggleInsert)
            {
                if (Editor.IsToggleInsertCausedByEditModeChanged)
                {
                    Editor.IsToggleInsertCausedByEditModeChanged = false;
                    return;
                }

                if (e.Command is RoutedUICommand)
                {
                    CompleteTextInput();
                    Editor.ProcessInsertKey();
                }
            }
            else if (e.Command == ApplicationCommands.CorrectionList)
            {
                _isInCorrectionListExcution = true;
            }
            else
            {
                var command = e.Command as RoutedUICommand;
                if (command != null && command.Name == "Space" && command.OwnerType == typeof(EditingCommands))
                {
                    ProcessSpaceKey(e);
                }
            }
        }

        /// <summary>
        /// Hook for derived classes; by default it forwards to the editor.
        /// </summary>
        virtual internal void ProcessSpaceKey(ExecutedRoutedEventArgs e)
        {
            Editor.ProcessSpaceKey();
        }

        /// <summary>
        /// Availability comes from the editor's state, not the TextBox's own selection. Each check
        /// is a separate if, so a later one never resets an earlier result. Redo is always
        /// disabled. Paste also requires clipboard text when FeatureGate.m_buj() returns true.
        /// CorrectionList is disabled in overwrite mode on OS major version 6 or later.
        /// </summary>
        private void OnCommandCanExecutedEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            var command = e.Command;
            if (command == ApplicationCommands.Copy)
            {
                e.CanExecute = (Editor.Enabled && Editor.SelectionLength != 0);
            }
            if (command == ApplicationCommands.Cut)
            {
                e.CanExecute = (Editor.Enabled && !Editor.ReadOnly && Editor.SelectionLength != 0);
            }
            if (command == ApplicationCommands.Paste)
            {
                if (FeatureGate.m_buj())
                {
                    e.CanExecute = (Editor.Enabled && !Editor.ReadOnly && Clipboard.ContainsText());
                }
                else
                {
                    e.CanExecute = (Editor.Enabled && !Editor.ReadOnly);
                }
            }
            if (command == ApplicationCommands.Undo)
            {
                e.CanExecute = Editor.CanUndo;
            }
            if (command == ApplicationCommands.Redo)
            {
                e.CanExecute = false;
            }
            if (command == ApplicationCommands.CorrectionList && Editor.OverWrite && Environment.OSVersion.Version.Major >= 6)
            {
                e.CanExecute = false;
            }

            if (command == EditingCommands.ToggleInsert)
            {
                // ToggleInsert is blocked only when a fixed EditMode already matches the local
                // flag, for example FixedOverwrite with _isOverWrite true. If the flag does not
                // match, the toggle stays allowed so the box can still reach the fixed mode.
                if ((Editor.UiScope.EditMode == EditMode.FixedOverwrite && _isOverWrite)
                    || (Editor.UiScope.EditMode == EditMode.FixedInsert && !_isOverWrite))
                {
                    e.CanExecute = false;
                }
            }

            // While the editor reports IME processing, Tab navigation is both disabled and marked
            // handled, so focus does not leave during a composition.
            if (command == EditingCommands.TabForward || command == EditingCommands.TabBackward)
            {
                if (Editor.IsIMEProcessing)
                {
                    e.CanExecute = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Mirrors UiScope's context menu onto this box each time a menu opens. An explicit local
        /// null on UiScope removes the menu. An unset local value falls back to UiScope's effective
        /// value, for example from a style. Any value that is not a ContextMenu clears this box's
        /// own ContextMenuProperty.
        /// </summary>
        static void OnContextMenuOpeningThunk(object sender, ContextMenuEventArgs e)
        {
            InputContainer container = sender as InputContainer;
            if (!e.Handled && container != null)
            {
                object localValue = container.Editor.UiScope.ReadLocalValue(ContextMenuService.ContextMenuProperty);
                if (localValue == null)
                {
                    container.ContextMenu = null;
                    return;
                }
                else if (localValue == DependencyProperty.UnsetValue)
                {
                    localValue = container.Editor.UiScope.GetValue(ContextMenuService.ContextMenuProperty);
                }
                ContextMenu contextMenu = localValue as ContextMenu;
                if (contextMenu != null)
                {
                    var uiScope = container.Editor;
                    if (uiScope != null)
                    {
                        SyncDPValue(uiScope.UiScope, container, ContextMenuService.PlacementProperty);
                        SyncDPValue(uiScope.UiScope, container, ContextMenuService.PlacementRectangleProperty);
                        SyncDPValue(uiScope.UiScope, container, ContextMenuService.HorizontalOffsetProperty);
                        SyncDPValue(uiScope.UiScope, container, ContextMenuService.VerticalOffsetProperty);

                        var hasDropShadow = uiScope.UiScope.ReadLocalValue(ContextMenuService.HasDropShadowProperty);
                        if (hasDropShadow != DependencyProperty.UnsetValue)
                        {
                            contextMenu.HasDropShadow = (bool)hasDropShadow;
                        }

                        // Unless UiScope sets a placement target itself, the menu is placed
                        // relative to UiScope rather than to this inner box.
                        var newValue = uiScope.UiScope.ReadLocalValue(ContextMenuService.PlacementTargetProperty);
                        if (newValue == DependencyProperty.UnsetValue)
                        {
                            container.SetValue(ContextMenuService.PlacementTargetProperty, uiScope.UiScope);
                        }
                        else
                        {
                            SyncDPValue(uiScope.UiScope, container, ContextMenuService.PlacementTargetProperty);
                        }

                        container.ContextMenu = contextMenu;
                    }
                }
                else
                {
                    container.ClearValue(ContextMenuService.ContextMenuProperty);
                }
            }
        }

        /// <summary>
        /// Copies a value only when its base source is not Inherited, Unknown or Default. Values
        /// set locally, by a style or by a binding are copied, while the target keeps its own
        /// defaults and inherited values.
        /// </summary>
        private static void SyncDPValue(DependencyObject source, DependencyObject target, DependencyProperty dp)
        {
            if (source != null && target != null)
            {
                var value = source.GetValue(dp);
                var valueSource = DependencyPropertyHelper.GetValueSource(source, dp);
                if (valueSource.BaseValueSource != BaseValueSource.Inherited
                    && valueSource.BaseValueSource != BaseValueSource.Unknown
                    && valueSource.BaseValueSource != BaseValueSource.Default)
                {
                    target.SetValue(dp, value);
                }
            }
        }

        /// <summary>
        /// Returns LeftToRight for every base value, so no local, styled or inherited FlowDirection
        /// takes effect.
        /// </summary>
        private static object CoerceFlowDirection(DependencyObject sender, object baseValue)
        {
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Records the Escape state only while the IME is on, where Escape may cancel a
        /// composition. The value is later read by IsLastInputKeyAcceptable and OnTextInput.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (System.Windows.Input.InputMethod.Current.ImeState == System.Windows.Input.InputMethodState.On)
            {
                _isEscapeKeyDown = Keyboard.IsKeyDown(Key.Escape);
                UpdateCompositionAdornerAsyn();
            }
        }

        /// <summary>
        /// Enter always goes to the editor. With the IME on, Escape is left to the IME and is not
        /// passed to ProcessEscapeKey.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.Key)
            {
                case Key.Enter:
                    Editor.ProcessEnterKey();
                    break;

                case Key.Escape:
                    if (System.Windows.Input.InputMethod.Current.ImeState != System.Windows.Input.InputMethodState.On)
                    {
                        Editor.ProcessEscapeKey();
                    }
                    break;
            }

        }

        void OnTextInputUpdateInternal(object sender, TextCompositionEventArgs e)
        {
            OnTextInputUpdate(e);
        }

        private void OnTextinputStartInternal(object sender, TextCompositionEventArgs e)
        {
            OnTextInputStart(e);
        }

        /// <summary>
        /// The editor sees the update first. The cached update becomes null when the composition is
        /// not a FrameworkTextComposition.
        /// </summary>
        protected virtual void OnTextInputUpdate(TextCompositionEventArgs e)
        {
            Editor.OnTextInputUpdate(e);
            _lastUpdateComposition = e.TextComposition as FrameworkTextComposition;

            UpdateCompositionAdornerAsyn();
        }

        /// <summary>
        /// Snapshots the composition before the editor is notified, and resets
        /// IsTextInputProcessed, which ProcessTextInput sets to true once text is sent.
        /// </summary>
        protected virtual void OnTextInputStart(TextCompositionEventArgs e)
        {
            _lastText = Text;
            _lastStartComposition = e.TextComposition as FrameworkTextComposition;
            _lastStartCompositionText = _lastStartComposition != null ? _lastStartComposition.CompositionText : null;
            _lastStartCompositionOffset = _lastStartComposition != null ? _lastStartComposition.CompositionOffset : -1;
            _lastStartCompositionLength = _lastStartComposition != null ? _lastStartComposition.CompositionLength : -1;
            _lastSelectionLength = Editor.SelectionLength;

            IsTextInputProcessed = false;
            Editor.OnTextInputStart(e);

            UpdateCompositionAdornerAsyn();
        }


        /// <summary>
        /// base.OnTextInput is never called, so the TextBox never inserts text by itself and the
        /// editor is the only consumer. Marking the event handled when it carries text stops it
        /// from routing further.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            if (e.TextComposition != null && !string.IsNullOrEmpty(e.TextComposition.Text) || !string.IsNullOrEmpty(e.Text))
            {
                e.Handled = true;
            }

            if (System.Windows.Input.InputMethod.Current.ImeState == System.Windows.Input.InputMethodState.On)
            {
                // IsInputHandled is set by CompleteTextInput after it has already sent the
                // composition. The TextInput that follows is therefore consumed once by clearing
                // the flag, without sending the text again.
                if (!IsInputHandled)
                {
                    var fe = Editor as FieldsEditor;
                    // Accepted when Escape was not recorded and either the committed text or the
                    // last update's text is acceptable, or when a FieldsEditor holds pending
                    // composition text, unless a correction list is running in overwrite mode on
                    // OS major version 6 or later. Example: committed "\r" fails the check, but a
                    // last update of "ab" passes, so the input is processed.
                    if ((IsLastInputKeyAcceptable() && (IsInputTextAcceptable(e.TextComposition.Text)
                        || (_lastUpdateComposition != null && IsInputTextAcceptable(_lastUpdateComposition.CompositionText))))
                        || (fe != null && !string.IsNullOrEmpty(fe.PendingCompositionText) && !(_isInCorrectionListExcution
                            && Editor.OverWrite && Environment.OSVersion.Version.Major >= 6)))
                    {
                        ProcessTextInput(e);
                        if (_isInCorrectionListExcution)
                        {
                            _isInCorrectionListExcution = false;
                        }
                    }
                    else
                    {
                        // For rejected input, a recorded Escape cancels the editor's text input
                        // and clears the Escape flag. During a correction-list command the Escape
                        // flag is kept true instead, and the correction flag is cleared.
                        if (IsEscapeKeyDown)
                        {
                            Editor.OnCancelTextInput();
                            if (!_isInCorrectionListExcution)
                            {
                                _isEscapeKeyDown = false;
                            }
                            else
                            {
                                _isInCorrectionListExcution = false;
                                _isEscapeKeyDown = true;
                            }
                        }
                        else
                        {
                            if (_isInCorrectionListExcution)
                            {
                                _isInCorrectionListExcution = false;
                            }
                        }

                    }
                }
                else
                {
                    IsInputHandled = false;
                }
                UpdateCompositionAdornerAsyn();
            }
            else
            {
                // Without the IME, directly typed text is sent if it is acceptable. An empty
                // commit falls back to the last update's composition text when that text is
                // acceptable.
                if (IsInputTextAcceptable(e.TextComposition.Text))
                {
                    ProcessTextInput(e);
                }
                else if (string.IsNullOrEmpty(e.TextComposition.Text) && _lastUpdateComposition != null && IsInputTextAcceptable(_lastUpdateComposition.CompositionText))
                {
                    ProcessTextInput(e);
                }
            }


            // The composition cache is cleared after every TextInput, whichever branch ran, before
            // the editor is notified and the caret is updated.
            _lastSelectionLength = 0;
            _lastStartComposition = null;
            _lastStartCompositionText = null;
            _lastStartCompositionOffset = -1;
            _lastStartCompositionLength = -1;
            _lastUpdateComposition = null;
            Editor.OnTextInput(e);

            Editor.UpdateCaretInternal();

            // If this box's selection has diverged from the editor's, the editor's text and
            // selection are pushed back. SetText marks the write as internal, so OnTextChangedCore
            // ignores it.
            if (base.SelectionStart != Editor.SelectionStart || base.SelectionLength != Editor.SelectionLength)
            {
                SetText(Editor.Text);
                SelectInternal(Editor.SelectionStart, Editor.SelectionLength);
            }
        }

        /// <summary>
        /// True only when the current input language has the same LCID as ja-JP.
        /// </summary>
        protected internal virtual bool IsSupportedLanguage
        {
            get
            {
                return InputLanguageManager.Current.CurrentInputLanguage.LCID == JPCultureInfo.LCID;
            }
        }

        /// <summary>
        /// IsTextInputProcessed becomes true here and is reset at the next composition start. When
        /// TextComposition is null, nothing is sent to the editor.
        /// </summary>
        internal virtual void ProcessTextInput(TextCompositionEventArgs e)
        {
            IsTextInputProcessed = true;

            FrameworkTextComposition ftc = e.TextComposition as FrameworkTextComposition;
            // For a composition, a FieldsEditor first has its selection restored to the range the
            // composition began on. The composed text is then sent to any editor
            // as pending text plus the latest composition text, falling back to the start text
            // when no update arrived.
            if (ftc != null && _lastStartComposition != null)
            {
                var fe = Editor as FieldsEditor;
                if (fe != null)
                {
                    // Example: a composition that began at offset 2 with length 3, while the
                    // editor's selection is now 5 with length 0, restores the selection to 2 and
                    // 3, so the committed text replaces those three characters.
                    if (fe.SelectionStart != LastStartComposition.CompositionOffset || fe.SelectionLength != LastStartComposition.CompositionLength)
                    {
                        fe.UpdateSelection(LastStartComposition.CompositionOffset, LastStartComposition.CompositionLength);
                    }
                }

                if (_lastUpdateComposition != null)
                {
                    Editor.ProcessTextInput((fe != null ? fe.PendingCompositionText : string.Empty) + _lastUpdateComposition.CompositionText);
                }
                else
                {
                    Editor.ProcessTextInput((fe != null ? fe.PendingCompositionText : string.Empty) + _lastStartCompositionText);
                }

                return;
       
            }
            else if (e.TextComposition != null)
            {
                // Non-composition input restores a FieldsEditor's selection to its recorded old
                // start and length before the text is sent.
                var fe = Editor as FieldsEditor;
                if (fe != null)
                {
                    if (fe.SelectionStart != fe.OldSelectionStart || fe.SelectionLength != fe.OldSelectionLength)
                    {
                        fe.UpdateSelection(fe.OldSelectionStart, fe.OldSelectionLength);
                    }
                }
                Editor.ProcessTextInput(e.TextComposition.Text);
            }
        }

        /// <summary>
        /// Hook for derived classes; by default it rejects input while an Escape press is recorded.
        /// </summary>
        protected virtual bool IsLastInputKeyAcceptable()
        {
            return !IsEscapeKeyDown;
        }

        /// <summary>
        /// Rejects null, empty, "\r", "\n" and Environment.NewLine, which is "\r\n" on Windows. Any
        /// other string is accepted, including whitespace and longer strings that contain line
        /// breaks.
        /// </summary>
        protected virtual bool IsInputTextAcceptable(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            if (input == "\r" || input == Environment.NewLine || input == "\n")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The adorner update is queued at Background priority, so it runs after pending input and
        /// render work on the dispatcher.
        /// </summary>
        internal void UpdateCompositionAdornerAsyn()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { this.UpdateCompositionAdorner(); }));
        }

        /// <summary>
        /// No-op by default; derived classes override it to draw the composition.
        /// </summary>
        internal virtual void UpdateCompositionAdorner()
        {

        }
        /// <summary>
        /// Sets offset and length to -1, the same values a start without a FrameworkTextComposition
        /// produces. _lastSelectionLength is not touched.
        /// </summary>
        internal void ClearCompositionCache()
        {
            _lastStartComposition = null; _lastStartCompositionText = null;
            _lastStartCompositionLength = -1; _lastStartCompositionOffset = -1;
            _lastUpdateComposition = null;
        }

        /// <summary>
        /// Commits whatever composition is cached, preferring the latest update and falling back to
        /// the start; if neither is cached, nothing happens. It sends FullCompositionText, sets
        /// IsInputHandled so OnTextInput swallows the TextInput that follows, invokes
        /// TextComposition's Complete method found by reflection, and clears the cache.
        /// </summary>
        internal void CompleteTextInput()
        {
            FrameworkTextComposition ftc = LastUpdateComposition != null ? LastUpdateComposition : LastStartComposition;          
            if (ftc != null)
            {
                IsInputHandled = true;
                Editor.ProcessTextInput(FullCompositionText);
                if (ftc != null)
                {
                    var miComplete = typeof(TextComposition).GetMethod("Complete");
                    if (miComplete != null)
                    {
                        miComplete.Invoke(ftc, new object[] { });
                    }
                }

                ClearCompositionCache();
            }
        }
        /// <summary>
        /// Text that CompleteTextInput sends to the editor; derived classes define how it is
        /// assembled.
        /// </summary>
        internal abstract string FullCompositionText{get;}

        /// <summary>
        /// The base implementation runs first, so TextChanged handlers run before
        /// OnTextChangedCore.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            OnTextChangedCore(e);
        }

        /// <summary>
        /// Acts only while the IME is on and the change did not come from SetText or
        /// SetSelectedText. In overwrite mode on OS major version 6 or later, a cached composition
        /// causes the editor's text and selection to be restored at Send priority, and the cache is
        /// then cleared. If the text diverged while an update was cached, kbmji is called on each
        /// field of a FieldsEditor.
        /// </summary>
        protected virtual void OnTextChangedCore(TextChangedEventArgs e)
        {
            if (System.Windows.Input.InputMethod.Current.ImeState == System.Windows.Input.InputMethodState.On && !_internalSetText)
            {
                if (Editor != null && Editor.OverWrite && Environment.OSVersion.Version.Major >= 6)
                {
                    if (_lastUpdateComposition != null || _lastStartComposition != null)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            SetText(Editor.Text);
                            SelectInternal(Editor.SelectionStart, Editor.SelectionLength);
                            ClearCompositionCache();
                        }, DispatcherPriority.Send);

                        if (Text != Editor.Text && _lastUpdateComposition != null)
                        {
                            var fe = Editor as FieldsEditor;
                            if (fe != null && fe.HasFields)
                            {
                                foreach (Field field in fe.Fields)
                                {
                                    field.kbmji();
                                }
                            }
                        }
                        return;
                    }

                    // Without a cached composition, every added range is read from the new Text
                    // before any character is processed, then fed to the editor one character at a
                    // time. Example: an added range at offset 2 of length 2 in "abXYc" yields
                    // "XY", sent as 'X' and then 'Y'.
                    List<string> inputTexts = new List<string>();
                    foreach (var tc in e.Changes)
                    {
                        if (tc.AddedLength != 0)
                        {
                            string inputText = Text.Substring(tc.Offset, tc.AddedLength);
                            inputTexts.Add(inputText);
                        }
                    }

                    foreach (var input in inputTexts)
                    {
                        foreach (var c in input)
                        {
                            Editor.ProcessCharKey(c);
                        }
                    }

                    var fe2 = Editor as FieldsEditor;
                    if (fe2 != null)
                    {
                        fe2.ClearIMEInputData();
                    }
                }

                // Outside the block above, a FieldsEditor in local overwrite mode on OS major
                // version 6 or later has its text pushed back whenever the box's text differs from
                // the editor's.
                var fe3 = Editor as FieldsEditor;
                if (fe3 != null && _isOverWrite && Environment.OSVersion.Version.Major >= 6 && Text != fe3.Text)
                {
                    SetText(Editor.Text);
                }

            }
        }

        /// <summary>
        /// Render hooks that do nothing by default and are meant to be overridden.
        /// </summary>
        public virtual void InvalidateRenderScopeMeasure()
        {
        }

        public virtual void InvalidateRenderScopeVisual()
        {
        }

        /// <summary>
        /// Looks for an input binding for cmd whose key gesture is currently pressed. Any key state
        /// other than None counts, including toggled, and the modifiers must match exactly. When
        /// one is found, ExitKeyInternal names the direction during MoveFocus so code reached
        /// during the move can tell the move came from that key. The finally block resets it to
        /// null. Commands other than NextControl and PreviousControl return false.
        /// </summary>
        internal bool MoveFocusInternal(ICommand cmd)
        {
            try
            {
                KeyGesture keyGesture = null;
                foreach (InputBinding ib in InputBindings)
                {
                    if (ib.Command == cmd)
                    {
                        KeyGesture gesture = ib.Gesture as KeyGesture;
                        if (gesture != null && Keyboard.GetKeyStates(gesture.Key) != KeyStates.None && Keyboard.Modifiers == gesture.Modifiers)
                        {
                            keyGesture = gesture;
                            break;
                        }
                    }
                }

                if (cmd == ControlNavigationCommands.NextControl)
                {
                    if (keyGesture != null)
                        ExitKeyInternal = ExitKey.NextControl;

                    return MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (cmd == ControlNavigationCommands.PreviousControl)
                {
                    if (keyGesture != null)
                        ExitKeyInternal = ExitKey.PreviousControl;

                    return MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else
                    return false;
            }
            finally
            {
                ExitKeyInternal = null;
            }
        }

        /// <summary>
        /// Non-null only during a MoveFocusInternal call that matched a key gesture.
        /// </summary>
        internal ExitKey? ExitKeyInternal { get; private set; }
        internal virtual void InitializeTextView()
        {
        }

        /// <summary>
        /// After this, Editor returns null. Most members dereference Editor without a check, so
        /// CleanUp must come after all other use of the box.
        /// </summary>
        internal void CleanUp()
        {
            _editor = null;
        }

        /// <summary>
        /// Asks the TextBox's internal TextEditor to complete its current composition through
        /// reflection. Returns true only if the method was actually invoked.
        /// </summary>
        internal bool CompleteComposition()
        {
            return TextEditorReflectionInvoker.Run(this);
        }

        internal static void EmptyStaticMethod()
        {
        }

        /// <summary>
        /// Reflection lookups are cached in static fields shared by all instances and initialized
        /// under one lock.
        /// </summary>
        private class TextEditorReflectionInvoker
        {
            static PropertyInfo _textEditorProp;
            static Type _textEditorType;
            static MethodInfo _completeCompositionMethod;

            /// <summary>
            /// Uses double-checked locking: when both members are already cached it returns true
            /// without locking. A failed lookup leaves nulls, so every later call repeats the
            /// lookup and returns false. If another thread finished the lookup while this one
            /// waited for the lock, the inner check fails and the method returns true.
            /// </summary>
            public static bool Initialize()
            {
                if (_textEditorProp == null || _completeCompositionMethod == null)
                {
                    lock (_initLockRoot)
                    {
                        if (_textEditorProp == null || _completeCompositionMethod == null)
                        {
                            // Type.GetType returns null when the type cannot be found, and the
                            // non-public TextEditor property is read from TextBox;
                            // CompleteComposition is looked up only if the type was found.
                            _textEditorType = Type.GetType("System.Windows.Documents.TextEditor, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                            _textEditorProp = typeof(TextBox).GetProperty("TextEditor", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);
                            if (_textEditorType != null)
                            {
                                _completeCompositionMethod = _textEditorType.GetMethod("CompleteComposition", BindingFlags.Instance | BindingFlags.NonPublic);
                            }
                            return _textEditorProp != null && _completeCompositionMethod != null;
                        }
                    }
                }
                return true;
            }

            [SecuritySafeCritical]
            public static bool Run(InputContainer ic)
            {
                // The && short-circuits, so reflection is attempted only when FeatureGate.m_bun()
                // returns true; otherwise Run returns false.
                return FeatureGate.m_bun() && UnsafeRun(ic);
            }

            /// <summary>
            /// Reads this box's internal TextEditor and calls CompleteComposition with no
            /// arguments. Returns false when a lookup failed or the box has no TextEditor.
            /// </summary>
            static bool UnsafeRun(InputContainer ic)
            {
                if (Initialize())
                {
                    object textEditor = _textEditorProp.GetValue(ic, new object[0]);
                    if (textEditor != null)
                    {
                        _completeCompositionMethod.Invoke(textEditor, new object[0]);
                        return true;
                    }
                }
                return false;
            }

            static readonly object _initLockRoot = new object();
        }
    }
}
