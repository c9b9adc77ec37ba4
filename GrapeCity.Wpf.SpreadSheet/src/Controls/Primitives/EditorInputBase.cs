/*
 * Base element that keeps typed characters in a private input string together with a cursor index.
 * Text input runs through OnTextInput, OnInputKeyPress, UpdateInputStack and then SetInputStack.
 * SetInputStack raises ValidateInput so handlers can reject the proposed string; accepted text
 * raises PreviewInputChanged, then InputChanged unless the preview was handled. Every focus gain
 * clears the input and stores an undo snapshot, which the Undo command restores. The IsEmpty flag
 * is kept in step with a parent EditorInputGroup.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    [DesignTimeVisible(false)]
    internal class EditorInputBase : EditorElement
    {
        /// <summary>
        /// Raised by OnIsEmptyChanged after the IsEmpty setter has applied a real change.
        /// </summary>
        public event EventHandler IsEmptyChanged;

        public static readonly RoutedEvent InputChangedEvent;
        public static readonly RoutedEvent PreviewInputChangedEvent;

        public event RoutedEventHandler InputChanged
        {
            add { AddHandler(InputChangedEvent, value); }
            remove { RemoveHandler(InputChangedEvent, value); }
        }
        public event RoutedEventHandler PreviewInputChanged
        {
            add { AddHandler(PreviewInputChangedEvent, value); }
            remove { RemoveHandler(PreviewInputChangedEvent, value); }
        }

        /// <summary>
        /// Called after the new input is already stored. Marking the tunnelling preview as handled
        /// suppresses only the bubbling InputChanged; it does not undo the change.
        /// </summary>
        protected virtual void OnInputChanged()
        {
            RoutedEventArgs e = new RoutedEventArgs(PreviewInputChangedEvent);
            base.RaiseEvent(e);
            if (e.Handled)
                return;

            RoutedEventArgs args = new RoutedEventArgs(InputChangedEvent);
            base.RaiseEvent(args);
        }

        public static readonly RoutedEvent ValidateInputEvent;

        public event RoutedEventHandler ValidateInput
        {
            add { AddHandler(ValidateInputEvent, value); }
            remove { RemoveHandler(ValidateInputEvent, value); }
        }

        /// <summary>
        /// Raises the supplied args so that AcceptInput reflects whatever the handlers set;
        /// ValidateNewInputStack reads it afterwards.
        /// </summary>
        protected virtual void OnValidateInput(InputValidationRoutedEventArgs eventArgs)
        {
            base.RaiseEvent(eventArgs);
        }

        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty AutoOverwriteProperty;
        public static readonly RoutedEvent InputCompleteEvent;
        public static readonly DependencyProperty FocusedBackgroundProperty;
        public static readonly DependencyProperty FocusedForegroundProperty;

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool AutoOverwrite
        {
            get { return (bool)GetValue(AutoOverwriteProperty); }
            set { SetValue(AutoOverwriteProperty, value); }
        }

        public event RoutedEventHandler InputComplete
        {
            add { this.AddHandler(EditorInputBase.InputCompleteEvent, value); }
            remove { this.RemoveHandler(EditorInputBase.InputCompleteEvent, value); }
        }

        protected virtual void OnInputComplete()
        {
            RoutedEventArgs args = new RoutedEventArgs(EditorInputBase.InputCompleteEvent);
            this.RaiseEvent(args);
        }

        [Bindable(true), Category("Appearance")]
        public Brush FocusedBackground
        {
            get { return ((Brush)(base.GetValue(EditorInputBase.FocusedBackgroundProperty))); }
            set { base.SetValue(EditorInputBase.FocusedBackgroundProperty, value); }
        }

        [Bindable(true), Category("Appearance")]
        public Brush FocusedForeground
        {
            get { return ((Brush)(base.GetValue(EditorInputBase.FocusedForegroundProperty))); }
            set { base.SetValue(EditorInputBase.FocusedForegroundProperty, value); }
        }

        static EditorInputBase()
        {
            EditorInputBase.InputChangedEvent = EventManager.RegisterRoutedEvent("InputChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditorInputBase));

            EditorInputBase.PreviewInputChangedEvent = EventManager.RegisterRoutedEvent("PreviewInputChanged",
                RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(EditorInputBase));

            EditorInputBase.ValidateInputEvent = EventManager.RegisterRoutedEvent("ValidateInput",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditorInputBase));

            EditorInputBase.IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool),
                typeof(EditorInputBase), new UIPropertyMetadata(false));

            EditorInputBase.AutoOverwriteProperty = DependencyProperty.Register("AutoOverwrite", typeof(bool),
                typeof(EditorInputBase), new UIPropertyMetadata(false));

            EditorInputBase.InputCompleteEvent = EventManager.RegisterRoutedEvent("InputComplete",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditorInputBase));

            EditorInputBase.FocusedBackgroundProperty = DependencyProperty.Register("FocusedBackground", typeof(Brush),
                typeof(EditorInputBase), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

            EditorInputBase.FocusedForegroundProperty = DependencyProperty.Register("FocusedForeground", typeof(Brush),
                typeof(EditorInputBase), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

            // Editors can take keyboard focus by default and draw no dotted focus rectangle.
            UIElement.FocusableProperty.OverrideMetadata(typeof(EditorInputBase),
                new FrameworkPropertyMetadata(true));

            FrameworkElement.FocusVisualStyleProperty.OverrideMetadata(typeof(EditorInputBase),
                new FrameworkPropertyMetadata(null));

            EditorElement.BackgroundProperty.OverrideMetadata(typeof(EditorGroup),
                new FrameworkPropertyMetadata(Brushes.Transparent));

            // Undo is bound once for the whole class; the static handlers forward to the instance
            // virtuals.
            CommandManager.RegisterClassCommandBinding(typeof(EditorInputBase), new CommandBinding(
                ApplicationCommands.Undo, new ExecutedRoutedEventHandler(EditorInputBase.OnUndoCommand),
                new CanExecuteRoutedEventHandler(EditorInputBase.OnCanExecuteUndoCommand)));

            // Defaults to Left, so inside an EditorGroup these editors flow in the left-to-right
            // pass instead of sharing leftover width as Stretch children.
            HorizontalAlignmentProperty.OverrideMetadata(typeof(EditorInputBase),
                new FrameworkPropertyMetadata(HorizontalAlignment.Left));
        }

        /// <summary>
        /// Characters typed since the last reset; this is not necessarily the full displayed value.
        /// </summary>
        private string _InputStack = "";
        /// <summary>
        /// Chooses insertion over overwriting in UpdateInputStack; starts true.
        /// </summary>
        private bool _InsertMode = true;
        /// <summary>
        /// Value captured by ResetUndoStack at focus time and restored by OnUndo.
        /// </summary>
        private string _UndoInputStack = "";
        /// <summary>
        /// Cursor index into _InputStack; UpdateInputStack clamps it when it is past the end.
        /// </summary>
        private int _InputPosition;
        private bool _IsEmpty = true;
        /// <summary>
        /// True only while OnInputKeyPress runs. Validation and change handlers can use it to tell
        /// typed changes from programmatic ones.
        /// </summary>
        private bool _IsProcessingKeyInput;

        public EditorInputBase()
        {
            this.FocusVisualStyle = null;
            this.SnapsToDevicePixels = true;
        }

        /// <summary>
        /// The first click on an unfocused editor only focuses it and is consumed; clicks while it
        /// is focused pass on unhandled.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsKeyboardFocused)
            {
                Focus();
                e.Handled = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Base version returns the raw input; it feeds the undo snapshot.
        /// </summary>
        protected virtual string GetInputStringValue()
        {
            return this._InputStack;
        }

        private static void OnUndoCommand(object target, ExecutedRoutedEventArgs args)
        {
            EditorInputBase input = (EditorInputBase)target;
            input.OnUndoCommand(args);
        }

        protected virtual void OnUndoCommand(ExecutedRoutedEventArgs args)
        {
            OnUndo();
            args.Handled = true;
        }

        private static void OnCanExecuteUndoCommand(object target, CanExecuteRoutedEventArgs args)
        {
            EditorInputBase input = (EditorInputBase)target;
            input.OnCanExecuteUndoCommand(args);
        }

        /// <summary>
        /// Undo is offered whenever the editor is not read-only, even if the snapshot equals the
        /// current input.
        /// </summary>
        protected virtual void OnCanExecuteUndoCommand(CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = !IsReadOnly;
            args.Handled = true;
        }

        /// <summary>
        /// The snapshot must pass validation first. On success the stack is cleared and the cursor
        /// returns to 0, so typing starts fresh; InputChanged has already been raised with the
        /// restored text.
        /// </summary>
        protected virtual void OnUndo()
        {
            if (this.SetInputStack(this._UndoInputStack))
            {
                this.ResetInputStack();
                OnInputKeyAccepted();
            }
        }

        public void UndoInput()
        {
            OnUndo();
        }

        /// <summary>
        /// Read-only editors skip Backspace and Delete editing, but the base key handling still
        /// runs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!IsReadOnly)
            {
                OnInputKeyDown(e);
            }

            base.OnKeyDown(e);
        }

        protected virtual void OnInputKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                this.ProcessBackSpace(e);
            }
            else if (e.Key == Key.Delete)
            {
                ProcessDelete(e);
            }
        }

        /// <summary>
        /// When already flagged empty, the emptiness is pushed to a parent EditorInputGroup.
        /// Otherwise the input is cleared through validation, and the cursor resets only if that
        /// succeeds; the IsEmpty flag itself is not changed here.
        /// </summary>
        protected virtual void OnClear()
        {
            if (IsEmpty)
            {
                if (this.Parent is EditorInputGroup)
                {
                    ((EditorInputGroup)this.Parent).IsEmpty = true;
                }
            }
            else if (SetInputStack(""))
            {
                this._InputPosition = 0;
            }
        }

        /// <summary>
        /// Delete is consumed only when the editor holds a value. On an empty editor it keeps
        /// routing upward.
        /// </summary>
        protected virtual void ProcessDelete(KeyEventArgs e)
        {
            if (!IsEmpty)
            {
                e.Handled = true;
            }

            this.OnClear();
        }

        /// <summary>
        /// Removes the character before the cursor: "123" with the cursor at 2 becomes "13" and the
        /// cursor moves to 1. With no text or the cursor at 0 it falls back to OnClear. Backspace
        /// is always consumed.
        /// </summary>
        protected virtual void ProcessBackSpace(KeyEventArgs e)
        {
            if (this._InputStack.Length > 0 && this._InputPosition > 0)
            {
                string newInput = this._InputStack.Substring(0, this._InputPosition - 1) +
                    this._InputStack.Substring(this._InputPosition);

                if (this.SetInputStack(newInput) && this._InputPosition > 0)
                {
                    this._InputPosition--;
                }
            }
            else
            {
                this.OnClear();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Text input is consumed even when read-only, so typed characters never bubble to parent
        /// elements.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (!IsReadOnly)
            {
                OnInputKeyPress(e);
            }

            e.Handled = true;

            base.OnTextInput(e);
        }

        internal bool IsProcessingKeyInput
        {
            get { return _IsProcessingKeyInput; }
        }

        protected virtual void OnInputKeyPress(TextCompositionEventArgs e)
        {
            _IsProcessingKeyInput = true;

            if (this.AcceptKeyPress(e))
            {
                this.UpdateInputStack(e.Text);
            }

            _IsProcessingKeyInput = false;
        }

        /// <summary>
        /// Builds a candidate string and moves the cursor only if SetInputStack accepts it. Example
        /// at the end: "12" with the cursor at 5 clamps to 2, appends "3" to give "123", and the
        /// cursor becomes 3.
        /// </summary>
        protected virtual void UpdateInputStack(string text)
        {
            string newInputStack = this._InputStack;

            if (this._InputPosition >= this._InputStack.Length)
            {
                if (this._InputPosition > this._InputStack.Length)
                {
                    this._InputPosition = this._InputStack.Length;
                }

                newInputStack += text;
            }
            else if (_InsertMode)
            {
                // Insert mode: "13" with the cursor at 1 and text "2" gives "123".
                newInputStack = newInputStack.Insert(this._InputPosition, text);
            }
            else
            {
                newInputStack = this._InputStack.Substring(0, this._InputPosition - 1) +
                    text + this._InputStack.Substring(this._InputPosition + text.Length);
            }

            if (SetInputStack(newInputStack))
            {
                this._InputPosition += text.Length;
                OnInputKeyAccepted();
            }
        }

        protected virtual void OnInputKeyAccepted()
        {
        }

        /// <summary>
        /// The single gate for changing the input. A rejected string leaves the input untouched and
        /// raises no change events.
        /// </summary>
        protected virtual bool SetInputStack(string s)
        {
            if (this.ValidateNewInputStack(s))
            {
                this._InputStack = s;
                this.OnInputStackChanged();

                return true;
            }

            return false;
        }

        /// <summary>
        /// AcceptInput starts true, so with no handler every string is accepted. A handler that
        /// sets it false rejects the string unless a later handler sets it back.
        /// </summary>
        protected virtual bool ValidateNewInputStack(string s)
        {
            InputValidationRoutedEventArgs args = new InputValidationRoutedEventArgs(
                EditorInputBase.ValidateInputEvent, this, s);

            OnValidateInput(args);
            return args.AcceptInput;
        }

        protected virtual void OnInputStackChanged()
        {
            this.OnInputChanged();
        }

        /// <summary>
        /// Consumes the composition and rejects empty text, which would otherwise move nothing but
        /// still raise change events.
        /// </summary>
        protected virtual bool AcceptKeyPress(TextCompositionEventArgs e)
        {

            e.Handled = true;

            if (e.Text.Length == 0)
            {
                return false;
            }

            return true;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            OnInputGotFocus();
            base.OnGotKeyboardFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            OnInputLostFocus();
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Every focus gain starts an empty input and snapshots the value for undo, then asks for
        /// new layout and rendering for the focused state.
        /// </summary>
        protected virtual void OnInputGotFocus()
        {
            this.ResetInputStack();
            this.ResetUndoStack();
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected virtual void OnInputLostFocus()
        {
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected string InputStack
        {
            get { return _InputStack; }
        }

        /// <summary>
        /// Not range-checked here; positions past the end are clamped later by UpdateInputStack.
        /// </summary>
        protected void SetInputPosition(int position)
        {
            this._InputPosition = position;
        }

        public int InputPosition
        {
            get
            {
                return this._InputPosition;
            }
        }

        protected bool IsInputStackEmpty
        {
            get { return _InputStack.Length == 0; }
        }

        /// <summary>
        /// Runs just after ResetInputStack in OnInputGotFocus, so with the base GetInputStringValue
        /// the snapshot is empty. Overrides can supply the displayed value instead.
        /// </summary>
        protected virtual void ResetUndoStack()
        {
            this._UndoInputStack = GetInputStringValue();
        }

        /// <summary>
        /// With AutoOverwrite on, the input is dropped so the next keystroke replaces rather than
        /// extends; InputComplete is raised only on request.
        /// </summary>
        protected virtual void TextInputComplete(bool sendNotification)
        {
            if (AutoOverwrite)
            {
                ResetInputStack();
            }

            if (sendNotification)
            {
                OnInputComplete();
            }
        }

        protected void ResetInputStack()
        {
            this._InputStack = "";
            this._InputPosition = 0;
        }

        /// <summary>
        /// Setting the current value again does nothing. Any real change triggers a layout refresh,
        /// updates a parent EditorInputGroup and raises IsEmptyChanged.
        /// </summary>
        public virtual bool IsEmpty
        {
            get { return this._IsEmpty; }
            set
            {
                if (value != this._IsEmpty)
                {
                    // Becoming empty clears the stored value and the input before the flag flips;
                    // becoming non-empty leaves the input as it is.
                    if (value)
                    {
                        this.ResetValue();
                        this.ResetInputStack();
                    }

                    this._IsEmpty = value;
                    InvalidateMeasure();
                    InvalidateVisual();

                    if (Parent is EditorInputGroup)
                    {
                        ((EditorInputGroup)Parent).UpdateIsEmpty();
                    }

                    OnIsEmptyChanged();
                }
            }
        }

        protected virtual void ResetValue()
        {

        }

        protected virtual void OnIsEmptyChanged()
        {
            if (IsEmptyChanged != null)
            {
                IsEmptyChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fallback highlight colours drawn from the system palette.
        /// </summary>
        protected virtual Brush DefaultHighlightBrush
        {
            get
            {
                return SystemColors.HighlightBrush;
            }
        }

        protected virtual Brush DefaultHighlightTextBrush
        {
            get
            {
                return SystemColors.HighlightTextBrush;
            }
        }
    }
}
