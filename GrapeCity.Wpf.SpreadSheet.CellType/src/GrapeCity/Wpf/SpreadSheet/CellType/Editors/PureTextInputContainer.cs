using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using GrapeCity.Windows.Views;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {

    /// <summary>
    /// Represents an <see cref="InputContainer"/> class for basic text input processing.
    /// </summary>
    internal class PureTextInputContainer : InputContainer {
        /// <summary>
        /// Represents a name of a template part of the input container.
        /// </summary>
        private const string TEMPLATE_PART_NAME = "PART_ContentHost";

        /// <summary>
        /// Represents a scroll viewer of the template.
        /// </summary>
        private MultiLayerScrollViewer _scrollViewer;

        /// <summary>
        /// Represents a pending composition text. 
        /// </summary>
        private string _pendingCompositionText;

        /// <summary>
        /// Represents a starting input position.
        /// </summary>
        private int _inputStartPosition;

        /// <summary>
        /// Represents a number of selected text during input.
        /// </summary>
        private int _inputStartLength;

        /// <summary>
        /// Represents a last processed command during text input.
        /// </summary>
        private RoutedCommand _lastCommand;

        /// <summary>
        /// Represents whether or not a mouse down event is being processed.
        /// </summary>
        private bool _isProcessingMouseDown;

        #region Protected

        /// <summary>
        /// Gets the hosting TextEditor.
        /// </summary>
        protected TextEditor Editor {
            get { return base.Editor as TextEditor; }
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets a scroll viewer of the text editor.
        /// </summary>
        public MultiLayerScrollViewer MultiLayerScrollViewer {
            get { return _scrollViewer; }
            private set { _scrollViewer = value; }
        }

        #endregion

        #region Private

        private string PendingCompositionText {
            get { return _pendingCompositionText; }
            set {
                // A null value is stored as an empty string, so concatenation and the
                // IsNullOrEmpty checks never see null.
                if (!string.IsNullOrEmpty(value)) {
                    _pendingCompositionText = value;
                } else {
                    _pendingCompositionText = string.Empty;
                }
            }
        }

        #endregion

        #region Internal

        internal int InputStartPosition {
            get { return _inputStartPosition; }
            set { _inputStartPosition = value; }
        }

        internal int InputStartLength {
            get { return _inputStartLength; }
            set { _inputStartLength = value; }
        }

        internal RoutedCommand LastCommand {
            get { return _lastCommand; }
        }

        internal bool IsProcessingMouseDown {
            get { return _isProcessingMouseDown; }
        }

        /// <summary>
        /// Gets whether or not the provided text box selection is visible.
        /// </summary>
        internal bool IsTextBoxSelectionVisible {
            get {
                if (IsEnabled) {
                    // Selections are visible when the text box has keyboard focus
                    if (IsKeyboardFocused) {
                        return true;
                    }

                    // Even if a window isn't active the selection typically remains
                    // visible on the text box and only disappears if a different
                    // element receives focus within the window.  The only exception to
                    // this is with the context menu.  See the rest of the logic below.
                    if (IsFocused && WpfHelpers.IsRootElement(FocusManager.GetFocusScope(this))) {
                        // Don't hide the selection when the context menu is open or in
                        // response to a context menu action.
                        if (WpfHelpers.IsFocusWithinRoot(this) || GetIsContextMenuOpened()) {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region DP

        static PureTextInputContainer() {
            EmptyStaticMethod();
            Type type = typeof(PureTextInputContainer);
            Control.HorizontalContentAlignmentProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(OnContentAlignmentChanged));
            Control.VerticalContentAlignmentProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(OnContentAlignmentChanged));

            // handledEventsToo is true, so navigation commands that the base text box has already
            // handled are still recorded for replay.
            EventManager.RegisterClassHandler(type, CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(OnCommandExecuted), true);

            // Coercion keeps AcceptsReturn and TextWrapping tied to the editor's MultiLine setting
            // even though both are bound to the host.
            TextBoxBase.AcceptsReturnProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(null,
                    new CoerceValueCallback(CoerceAcceptsReturn)));
            TextBox.TextWrappingProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(OnTextWrappingChanged,
                    new CoerceValueCallback(CoerceTextWrapping)));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }
        #endregion

        #region C-ctor

        /// <summary>
        /// Initializes a new instance of the PureTextInputContainer cell type.
        /// </summary>
        /// <param name="textEditorView">A TextEditor instance that hosts this container.</param>
        public PureTextInputContainer(GrapeCity.Windows.Views.TextEditor textEditorView)
            : base(textEditorView) {

            _pendingCompositionText = string.Empty;

            // Panning starts horizontally, which suits a single-line cell.
            SetValue(ScrollViewer.PanningModeProperty, PanningMode.HorizontalFirst);

            Type type = typeof(PureTextInputContainer);
            TextEditor.RegisterTextBoxCommandHandlers(type);

            // Each binding mirrors a host setting, so changes on the host carry through to this
            // inner box.
            SetBinding(AllowDropProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(AllowDropProperty) });
            SetBinding(TextBoxBase.AcceptsTabProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.AcceptsTabProperty) });
            SetBinding(TextBoxBase.AcceptsReturnProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.AcceptsReturnProperty) });
            SetBinding(TextBoxBase.AutoWordSelectionProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.AutoWordSelectionProperty) });
            SetBinding(CursorProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(CursorProperty) });
            SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(EditBase.IsReadOnlyProperty) });
            SetBinding(TextBox.MaxLinesProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.MaxLinesProperty) });
            SetBinding(TextBox.MinLinesProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.MinLinesProperty) });
            SetBinding(Control.PaddingProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(Control.PaddingProperty) });
            SetBinding(Control.HorizontalContentAlignmentProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(Control.HorizontalContentAlignmentProperty) });
            SetBinding(Control.VerticalContentAlignmentProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(Control.VerticalContentAlignmentProperty) });
            SetBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(ScrollViewer.HorizontalScrollBarVisibilityProperty) });
            SetBinding(ScrollViewer.VerticalScrollBarVisibilityProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(ScrollViewer.VerticalScrollBarVisibilityProperty) });
            SetBinding(TextElement.ForegroundProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.InnerForegroundProperty) });
            SetBinding(TextBox.TextWrappingProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(GcTextBox.TextWrappingProperty) });
            // When the host sets any height locally, this box lifts its own height cap so that the
            // host's size is what limits it.
            if (Editor.UiScope.ReadLocalValue(HeightProperty) != DependencyProperty.UnsetValue
                || Editor.UiScope.ReadLocalValue(MaxHeightProperty) != DependencyProperty.UnsetValue
                || Editor.UiScope.ReadLocalValue(MinHeightProperty) != DependencyProperty.UnsetValue) {
                MaxHeight = double.MaxValue;
            }
            SetBinding(Control.BackgroundProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(Control.BackgroundProperty) });
            SetBinding(TextBoxBase.SelectionBrushProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(EditBase.SelectionBrushProperty) });
            SetBinding(TextBoxBase.SelectionOpacityProperty, new Binding() { Source = Editor.UiScope, Path = new PropertyPath(EditBase.SelectionOpacityProperty) });
            // An instance handler that also sees handled events, so it runs after the command has
            // changed the text.
            AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(OnPostCommandExecuted), true);
        }

        #endregion

        /// <summary>
        /// Gets whether or not the context menu is open.
        /// </summary>
        internal bool GetIsContextMenuOpened() {
            // The reflection lookup runs only when the feature gate is on; otherwise the menu
            // always counts as closed.
            if (FeatureGate.IsEnabled()) {
                return GetIsContextMenuOpenedImpl();
            }
            return false;
        }
        private bool GetIsContextMenuOpenedImpl() {
            PropertyInfo pi = typeof(TextBox).GetProperty("TextEditor",
               BindingFlags.NonPublic | BindingFlags.Instance);
            if (pi != null) {
                PropertyInfo subPi = pi.PropertyType.GetProperty("IsContextMenuOpen",
                   BindingFlags.NonPublic | BindingFlags.Instance);
                if (subPi != null) {
                    try {
                        // Reads the context-menu state through non-public members. Any failure, or
                        // a missing member, is treated as a closed menu.
                        return (bool)subPi.GetValue(pi.GetValue(this, null), null);
                    }
                    catch {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Invoked when a dependency property value is changed.
        /// </summary>
        /// <param name="e">Specifies a DependencyPropertyChangedEventArgs class.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            var metadata = e.Property.GetMetadata(this) as FrameworkPropertyMetadata;
            // Any change to a property that affects rendering also refreshes the editor's
            // decorator visual, so it stays in step with this box.
            if (metadata != null && metadata.AffectsRender) {
                Editor.SyncUpdateDecoratorVisual();
            }
        }

        /// <summary>
        /// Make sure that the ScrollViewer is available.
        /// </summary>
        internal override void EnsureScrollViewer(out ScrollViewer scrollViewer) {
            // Returns the cached template part, which is null until the template has been applied.
            scrollViewer = MultiLayerScrollViewer;
        }

        /// <summary>
        /// Invoked when an internal process or an application calls ApplyTemplate, which is overridden in this class.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            var scrollViewer = GetTemplateChild(TEMPLATE_PART_NAME) as MultiLayerScrollViewer;
            _scrollViewer = scrollViewer;
            // The template must hold a MultiLayerScrollViewer named PART_ContentHost; with any
            // other part this line throws.
            _scrollViewer.Editor = Editor;
        }

        internal override string FullCompositionText {
            get {
                // The pending committed text plus the live composition text, taken from the latest
                // update or, if there is none, from the start. With neither it is just the pending
                // text.
                return PendingCompositionText + ((LastUpdateComposition != null) ? LastUpdateComposition.CompositionText
                   : ((LastStartComposition != null) ? LastStartComposition.CompositionText : string.Empty));
            }
        }


        /// <summary>
        /// Invoked before the PreviewTextInputStart occurs.
        /// </summary>
        /// <param name="e">Specifies a TextCompositionEventArgs.</param>
        protected override void OnTextInputStart(TextCompositionEventArgs e) {
            FrameworkTextComposition composition = e.TextComposition as FrameworkTextComposition;
            // When text is selected, or there is no usable composition range, the input anchors on
            // the editor's selection, so typing replaces the selection. Otherwise it anchors on
            // the composition's own offset and length.
            if (Editor.SelectionLength > 0 || null == composition || composition.CompositionLength <= 0) {
                InputStartPosition = Editor.SelectionStart;
                InputStartLength = Editor.SelectionLength;
            } else {
                InputStartPosition = composition.CompositionOffset;
                InputStartLength = composition.CompositionLength;
            }
            base.OnTextInputStart(e);
            PendingCompositionText = string.Empty;
            _lastCommand = null;
        }

        /// <summary>
        /// Invoked when the IME composition with which is raised TextInputUpdate event does not have the result string.
        /// </summary>
        /// <param name="e">Specifies a TextCompositionEventArgs.</param>
        protected override void OnTextInputUpdate(TextCompositionEventArgs e) {
            base.OnTextInputUpdate(e);
            FrameworkTextComposition composition = e.TextComposition as FrameworkTextComposition;
            // Only a composition that has moved past the start position has committed text in
            // front of it; otherwise the pending text stays as it was.
            if (null != composition && composition.CompositionOffset > InputStartPosition) {
                // Text the IME has already committed ahead of the current composition is kept, so
                // it can be sent to the editor if the final TextInput carries no text.
                PendingCompositionText = Text.Substring(InputStartPosition, composition.CompositionOffset - InputStartPosition);
            }
        }

        /// <summary>
        /// Invoked in response to a TextInput event.
        /// </summary>
        /// <param name="e">Specifies a TextCompositionEventArgs.</param>
        protected override void OnTextInput(TextCompositionEventArgs e) {
            base.OnTextInput(e);
            // An empty final composition that still has pending text is treated as input of the
            // pending text, so committed characters are not lost.
            if (string.IsNullOrEmpty(e.TextComposition.Text) && !string.IsNullOrEmpty(PendingCompositionText)) {
                ProcessTextInputCore(PendingCompositionText);
            } else {
                //If the function attribute key is entered during text input, it will not be propagated to the TextEditor.
                //The DP of the TextEditor will be synchronized with the DP of the InputContainer after processing the attribute key command.
                if (Text != Editor.Text) {
                    // A key pressed during composition can change this box without reaching the
                    // editor, so the text and selection are copied back from the editor, which
                    // holds the authoritative values.
                    SetText(Editor.Text);
                }
                if (SelectionStart != Editor.SelectionStart || SelectionLength != Editor.SelectionLength) {
                    SelectInternal(Editor.SelectionStart, Editor.SelectionLength);
                }
            }
            if (_lastCommand != null) {
                _lastCommand = null;
            }
            PendingCompositionText = string.Empty;
        }

        internal override void ProcessTextInput(TextCompositionEventArgs e) {
            if (null != e.TextComposition) {
                string inputText = e.TextComposition.Text;
                if (string.IsNullOrEmpty(inputText) && null != LastUpdateComposition) {
                    // A composition that ends with no result string falls back to the last
                    // update's text.
                    inputText = LastUpdateComposition.CompositionText;
                }
                // Pending committed text goes in front of the final text so the editor receives
                // the whole input in one call.
                ProcessTextInputCore(PendingCompositionText + inputText);
                PendingCompositionText = string.Empty;
            }
        }

        private void ProcessTextInputCore(string inputText) {
            // Empty input never reaches the editor, and a stored navigation command stays queued
            // until text arrives.
            if (!string.IsNullOrEmpty(inputText)) {
                if (null != LastCommand) {
                    // A navigation command recorded during input is replayed first, against the
                    // start position, so the caret moves before the text is inserted. It is
                    // cleared afterwards so it runs only once.
                    Editor.ProcessPendingNavigationCommand(InputStartPosition, LastCommand);
                    _lastCommand = null;
                }
                Editor.ProcessTextInput(inputText);
            }
        }

        /// <summary>
        /// Invoked when the Text property is changed.
        /// </summary>
        /// <param name="e">Specifies a TextChangedEventArgs.</param>
        protected override void OnTextChangedCore(TextChangedEventArgs e) {
            // Changes made by the internal setters are not echoed back to the editor, which would
            // otherwise loop.
            if (!IsSetTextInternal) {
                Editor.OnInputContainerTextChanged(e);
            }
        }

        /// <summary>
        /// Invoked when the selection change occurs in the edit control.
        /// </summary>
        /// <param name="e">Specifies a RoutedEventArgs.</param>
        protected override void OnSelectionChanged(RoutedEventArgs e) {
            base.OnSelectionChanged(e);
            // Both internal text and internal selection updates are left out, for the same reason
            // as the text change.
            if (!IsSetTextInternal && !IsSelectInternal) {
                Editor.OnInputContainerSelectionChanged();
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e) {
            if (LastStartComposition != null) {
                // A mouse press during composition flushes the composed text to the editor first
                // and marks the input handled, so the caret move does not drop it.
                IsInputHandled = true;
                Editor.ProcessTextInput(FullCompositionText);
            }
            // The flag is true only while the base handler runs, so code called from it can tell
            // that the selection change comes from the mouse.
            _isProcessingMouseDown = true;
            base.OnMouseDown(e);
            _isProcessingMouseDown = false;
            Editor.OnInputContainerMouseDown();
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            Editor.OnInputContainerMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            Editor.OnInputContainerMouseLeave();
        }

        private static void OnCommandExecuted(object sender, ExecutedRoutedEventArgs e) {
            PureTextInputContainer pic = sender as PureTextInputContainer;
            if (null != pic) {
                RoutedCommand command = e.Command as RoutedCommand;
                if (TextEditor.IsForwardNavigationCommand(command) || TextEditor.IsBackwardNavigationCommand(command)) {
                    // Only forward and backward navigation commands are kept, and only the latest
                    // one; OnTextInputStart and the text-input paths clear it.
                    pic._lastCommand = command;
                }
            }
        }

        private void OnPostCommandExecuted(object sender, ExecutedRoutedEventArgs e) {
            RoutedCommand command = e.Command as RoutedCommand;
            // Delete commands that run while input is still incomplete are passed to the editor so
            // its text stays in step with this box.
            if (!Editor.IsTextInputCompleted && TextEditor.IsDeleteCommand(command)) {
                Editor.ProcessDeleteCommandDuringTextInput(command);
            }
        }

        /// <summary>
        /// Called before the IsKeyboardFocusedChanged event occurs.
        /// </summary>
        /// <param name="e">Specifies a DependencyPropertyChangedEventArgs.</param>
        protected override void OnIsKeyboardFocusedChanged(DependencyPropertyChangedEventArgs e) {
            base.OnIsKeyboardFocusedChanged(e);
            Editor.OnInputContainerKeyboardFocusChanged(e);
        }

        /// <summary>
        /// Invoked when an unhandled KeyDown attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">Specifies a KeyEventArgs.</param>
        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            // Only keys the text box left unhandled go on to the editor.
            if (!e.Handled) {
                Editor.OnInputContainerKeyDown(e);
            }
        }

        private static void OnContentAlignmentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            PureTextInputContainer control = sender as PureTextInputContainer;
            // Metadata callbacks can fire before the editor is known, so a null editor is skipped.
            if (null != control && null != control.Editor) {
                control.Editor.OnContentAlignmentChanged();
            }
        }


        private static object CoerceAcceptsReturn(DependencyObject sender, object value) {
            PureTextInputContainer control = sender as PureTextInputContainer;
            // A single-line editor forces AcceptsReturn to false, whatever value the binding
            // supplies.
            if (null != control && !control.Editor.MultiLine) {
                return false;
            }
            return value;
        }

        private static object CoerceTextWrapping(DependencyObject sender, object value) {
            PureTextInputContainer control = sender as PureTextInputContainer;
            // A single-line editor forces NoWrap, whatever value the binding supplies.
            if (null != control && !control.Editor.MultiLine) {
                return TextWrapping.NoWrap;
            }
            return value;
        }

        private static void OnTextWrappingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            PureTextInputContainer control = sender as PureTextInputContainer;
            if (null != control && null != control.Editor) {
                control.Editor.OnTextWrappingChanged();
            }
        }

        internal bool IsPointWithinViewPort(Point point) {
            // The bounds are inclusive, and the viewport is offset by the left and top padding.
            return point.X >= Padding.Left && point.X <= Padding.Left + ViewportWidth
                && point.Y >= Padding.Top && point.Y <= Padding.Top + ViewportHeight;
        }

        internal int GetLineCount() {
            //For ControlTemplate, the number of lines is only an estimation because the content is fully measured.
            if (string.IsNullOrEmpty(Text)) {
                // Empty text still counts as one line.
                return 1;
            }
            double oneLineHeight = GetRectFromCharacterIndex(0).Height;
            // Estimated line count: distance from the top of the first character to the bottom of
            // the last, divided by the first line's height and rounded. For example, a top of 0, a
            // bottom of 48 and a line height of 16 give 48 / 16 = 3 lines. A height of 0 would
            // divide by zero.
            return (int)Math.Round((GetRectFromCharacterIndex(Text.Length - 1).Bottom - GetRectFromCharacterIndex(0).Top) / oneLineHeight);
        }
    }
}
