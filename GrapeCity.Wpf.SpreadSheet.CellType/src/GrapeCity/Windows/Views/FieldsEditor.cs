/*
 * Hosts a segmented text editor: the text is held as segments, one per field plus literals, and
 * every edit goes through a SegmentEditor executor that is created on first use. The text and
 * selection properties convert flat character offsets into segment-relative CharPosition values.
 * They move those positions past literals and onto text-element boundaries, then submit a select
 * or typing action to the executor. Executor events are wired as soon as the executor is created.
 * A selection change is passed to each field, to active-field tracking and to the input container,
 * which copies the text and selection. OnFieldsCollectionChanging begins an executor operation
 * that only OnFieldsCollectionChanged ends, so the two calls must be paired.
 */
namespace GrapeCity.Windows.Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using GrapeCity.Windows;
    using GrapeCity.Windows.Text;
    using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

    internal abstract partial class FieldsEditor : TextEditorBase
    {
        /// <summary>
        /// Attached properties registered in the static constructor; their change, coerce and
        /// validate callbacks all live on FieldsEditorControl.
        /// </summary>
        public static readonly DependencyProperty PromptCharProperty;
        public static readonly DependencyProperty TabActionProperty;
        public static readonly DependencyProperty ShowLiteralsProperty;

        /// <summary>
        /// Plain flags exposed through CheckModifiedOnDropDownValueSubmission and
        /// IsDropDownOpenImpl; the editor only stores them and does not act on them itself.
        /// </summary>
        private bool _checkModifiedOnDropDownValueSubmission;
        private bool _isDropDownOpenImpl;

        private int selectionStart;
        private int selectionLength;
        private CharPosition startCharPosition;
        private CharPosition endCharPosition;

        private int _updateInputStatusSuspendCount;

        private int _textChangingEventsRef;
        private int _textChangedEventsRef;

        /// <summary>
        /// Read through IsInFieldSetTransaction; while a field-set transaction is open,
        /// RaiseSelectionChangedEvent sets _suspendSelectionChanged instead of raising the event.
        /// </summary>
        private bool _isInFieldSetTransaction;
        private bool _suspendSelectionChanged;
        private bool isInChangeFieldSetTransaction;

        /// <summary>
        /// Distinct object instances that compare only by reference, which suits them as keys for
        /// the object-keyed AddHandler, RemoveHandler and indexer.
        /// </summary>
        private static readonly object EventSpinDown = new object();
        private static readonly object EventSpinUp = new object();

        private static List<Type> _registeredEditingTypes = new List<Type>(4);

        #region Fields About Actions
        /// <summary>
        /// Created lazily by the SegmentsActionExecutor getter and never replaced afterwards; every
        /// text, selection and literal change is executed through it.
        /// </summary>
        private SegmentEditor _segmentsActionExecutor;
        #endregion

        #region Fields About Editor
        private TabAction _tabAction;

        private ShowLiterals _showLiterals;
        private ClipContent _clipContent;
        private HighlightText _highlightText;

        /// <summary>
        /// Exposed read-only through CurrentInputField; the editor never assigns it directly.
        /// </summary>
        private Field _currentInputField;

        private SpinController _spin;
        private AlternateTextController _alternateTextManager;
        private Field _defaultActiveField;
        /// <summary>
        /// The last field marked active; OnFieldsCollectionChanged clears its IsActive flag and
        /// drops it once it is no longer in Fields.
        /// </summary>
        private Field _lastActiveField;

        private bool _isGotFocusByMouseDown;
        private bool _needCheckModified;

        /// <summary>
        /// The last selection start and length that RaiseSelectionChangedEvent reported, used to
        /// skip duplicate notifications.
        /// </summary>
        private int _cachedSelectionStart;
        private int _cachedSelectionLength;

        private int _adjustedCompositionOffset;
        private bool _isLostKeyboardFocusByPopup;
        private int _compositionSelectionStart;
        private TextComposition _updateCompositionCache;
        private TextComposition _startTextCompostion;

        private bool _mouseCapturingInProgress;
        #endregion

        #region 静态构造函数
        /// <summary>
        /// Registers the three attached properties once per type. PromptChar defaults to '_', is
        /// inherited down the element tree, cannot be data bound, and is coerced and validated by
        /// the control. ShowLiterals defaults to Always and invalidates measure, arrange and
        /// render, because showing or hiding literals changes the size of the laid-out text.
        /// </summary>
        static FieldsEditor()
        {
            Type fieldsEditorType = typeof(FieldsEditor);

            PromptCharProperty = DependencyProperty.RegisterAttached("PromptChar",
                typeof(char), fieldsEditorType, new FrameworkPropertyMetadata(
                        '_',
                        FrameworkPropertyMetadataOptions.NotDataBindable |
                        FrameworkPropertyMetadataOptions.Inherits,
                        FieldsEditorControl.HandlePromptCharChanged,
                        FieldsEditorControl.CoerceInvalidCharacter),
                FieldsEditorControl.IsValidCharacter);

            // TabAction defaults to Control; values rejected by IsValidTabAction make the property
            // system throw before the change callback runs.
            TabActionProperty = DependencyProperty.RegisterAttached(
                nameof(TabAction),
                typeof(TabAction),
                fieldsEditorType,
                new PropertyMetadata(
                    TabAction.Control,
                    FieldsEditorControl.HandleTabActionChanged),
                FieldsEditorControl.IsValidTabAction);

            ShowLiteralsProperty = DependencyProperty.RegisterAttached(
                nameof(ShowLiterals),
                typeof(ShowLiterals),
                fieldsEditorType,
                new FrameworkPropertyMetadata(
                        ShowLiterals.Always,
                        FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsArrange |
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        FieldsEditorControl.HandleShowLiteralsChanged),
                FieldsEditorControl.IsValidShowLiterals);
        }

        #endregion 静态构造函数

        #region 构造函数
        /// <summary>
        /// Return keys are not accepted and Tab keys are, and the old segment selection markers
        /// start out Empty.
        /// </summary>
        public FieldsEditor(FieldsEditorControl fieldsEditorControl)
            : base(fieldsEditorControl)
        {
            this.AcceptsReturn = false;
            this.AcceptsTab = true;
            this.__OldSegmentSelectionStart = CharPosition.Empty;
            this.__OldSegmentSelectionEnd = CharPosition.Empty;
        }
        #endregion 构造函数

        #region 子类需要实现的方法

        /// <summary>
        /// Callers in this class check HasFields before they read Fields, so an implementation may
        /// return no usable collection while HasFields is false.
        /// </summary>
        internal abstract FieldCollection Fields { get; }

        internal abstract bool HasFields { get; }

        #endregion

        #region Editor Core
        /// <summary>
        /// Holds a single underline decoration, handed out by RecommendedTextDecorations;
        /// subclasses may replace the collection.
        /// </summary>
        protected TextDecorationCollection _recommendedTextDecorations = new TextDecorationCollection { TextDecorations.Underline };

        /// <summary>
        /// Each context pushed by OnFieldsCollectionChanging is popped by the matching
        /// OnFieldsCollectionChanged, last in, first out, so nested collection changes end in
        /// reverse order; an unpaired Changed call finds the stack empty and Pop throws
        /// InvalidOperationException.
        /// </summary>
        private Stack<OperationContext> _asyncOperationContextCacheStack = new Stack<OperationContext>();

        /// <summary>
        /// Reading this creates the executor, and wires its events, if that has not happened yet.
        /// </summary>
        internal OperationTarget Segments
        {
            get
            {
                return this.SegmentsActionExecutor.Document;
            }
        }
        #endregion

        #region Editor Common
        private Queue<FieldEnterLeaveEventContext> _fieldEnterLeaveEventQueue = new Queue<FieldEnterLeaveEventContext>(4);

        private CharPosition _startInputPosition = CharPosition.Empty, _endInputPosition = CharPosition.Empty;

        /// <summary>
        /// Holds the composition strings; the summaries below describe the full and the
        /// still-pending pinyin string.
        /// </summary>
        private string _cachedText = String.Empty;

        /// <summary>完整的拼音串</summary>
        private string _fullComposition = String.Empty;
        /// <summary>还未处理的拼音串</summary>
        private string _pendingCompositionText = String.Empty;
        /// <summary>
        /// Creates the controller on first read with double-checked locking on this, so concurrent
        /// first reads still share one instance.
        /// </summary>
        internal virtual SpinController Spin
        {
            get
            {
                if (_spin == null)
                {
                    lock (this)
                    {
                        if (_spin == null)
                        {
                            _spin = new SpinController();
                        }
                    }
                }
                return _spin;
            }
        }

        internal bool IsMouseCapturingInProgress
        {
            get { return _mouseCapturingInProgress; }
            set { _mouseCapturingInProgress = value; }
        }
        private bool IsMouseDoubleClick { get; set; }
        #endregion

        private bool IsGotFocusByMouseDown
        {
            get { return _isGotFocusByMouseDown; }
            set { _isGotFocusByMouseDown = value; }
        }

        /// <summary>
        /// True only when ExitOnLastChar is set, the editor is not in plain text mode, nothing is
        /// selected, every segment is full and the caret's segment reports IsOver. The caret must
        /// also lie past the last caret position, or exactly on it while that segment passes the
        /// editable filter. Otherwise it is false.
        /// </summary>
        internal virtual bool CanExitOnLastChar
        {
            get
            {
                if (ExitOnLastChar && !Segments.IsPlainTextMode
                    && Segments.SelectionStart == Segments.SelectionEnd
                    && Segments.Status == SegmentStatus.Full)
                {
                    if (Segments.Segments[Segments.SelectionEnd.SegmentIndex].IsOver)
                    {
                        CharPosition lastPos = TextPositionHelper.GetLastPosition(Segments, true, true);

                        if (
                            Segments.SelectionEnd > lastPos ||
                            (Segments.SelectionEnd == lastPos && SegmentedText2.EditableSegmentFilter.Accepts(Segments.Segments[lastPos.SegmentIndex]))
                            )
                            return true;

                    }
                }

                return false;
            }
        }

        internal bool NeedCheckModified
        {
            get { return this._needCheckModified; }
            set { this._needCheckModified = value; }
        }

        internal bool CheckModifiedOnDropDownValueSubmission
        {
            get { return this._checkModifiedOnDropDownValueSubmission; }
            set { this._checkModifiedOnDropDownValueSubmission = value; }
        }

        /// <summary>
        /// Maps straight onto the executor's IsEnabled flag, so turning it off disables the
        /// executor itself and not just the TextChanging notification.
        /// </summary>
        public override bool NeedRaiseTextChangingEvent
        {
            get { return this.SegmentsActionExecutor.IsEnabled; }
            set
            {
                this.SegmentsActionExecutor.IsEnabled = value;
            }
        }

        internal Field CurrentInputField
        {
            get { return this._currentInputField; }
        }

        internal int CompositionSelectionStart { get { return this._compositionSelectionStart; } }
        internal TextComposition UpdateCompositionCache { get { return this._updateCompositionCache; } }

        /// <summary>
        /// A disabled editor always reports no undo; otherwise the answer comes from the executor's
        /// pending-undo state.
        /// </summary>
        public override bool CanUndo
        {
            get
            {
                if (!this.Enabled)
                    return false;

                return SegmentsActionExecutor.HasPendingUndo;
            }
        }

        internal override bool IsIMEProcessing
        {
            get { return IsInIMEProcessing; }
        }

        #region Properties About Layout
        /// <summary>
        /// The getter assumes the input container is a FieldsInputContainer, because the as-cast
        /// gives null and the member access then throws; the setter silently does nothing in that
        /// case.
        /// </summary>
        internal HorizontalAlignment FieldsHorizontalAligment
        {
            get
            {
                return (this.InputContainer as FieldsInputContainer).FieldsHorizontalAlignment;
            }
            set
            {
                if (this.InputContainer is FieldsInputContainer)
                {
                    ((FieldsInputContainer)this.InputContainer).FieldsHorizontalAlignment = value;
                }
            }
        }

        /// <summary>
        /// Same contract as the horizontal variant: the getter needs a FieldsInputContainer, and
        /// the setter ignores any other container.
        /// </summary>
        internal VerticalAlignment FieldsVerticalAligment
        {
            get
            {
                return (this.InputContainer as FieldsInputContainer).FieldsVerticalAlignment;
            }
            set
            {
                if (this.InputContainer is FieldsInputContainer)
                {
                    ((FieldsInputContainer)this.InputContainer).FieldsVerticalAlignment = value;
                }
            }
        }

        /// <summary>
        /// Gets advised <see cref="TextDecoration"/> collection which will be drawn on editor text when editor is active.
        /// </summary>
        internal virtual TextDecorationCollection RecommendedTextDecorations => this._recommendedTextDecorations;

        /// <summary>
        /// Subclasses may override this to report their own drop-down state; by default it reads
        /// the stored IsDropDownOpenImpl flag.
        /// </summary>
        internal virtual bool IsDropDownOpenInternal => this.IsDropDownOpenImpl;

        internal bool IsDropDownOpenImpl
        {
            get { return this._isDropDownOpenImpl; }
            set { this._isDropDownOpenImpl = value; }
        }

        #endregion Properties About Layout

        #region _ActionExecutor_
        /// <summary>
        /// The field is assigned before WireEvents runs, so the property reads made inside
        /// WireEvents return the stored instance instead of creating a second executor.
        /// </summary>
        public virtual SegmentEditor SegmentsActionExecutor
        {
            get
            {
                if (this._segmentsActionExecutor == null)
                {
                    this._segmentsActionExecutor = this.CreateSegmentsActionExecutor();
                    this.WireEvents();
                }
                return this._segmentsActionExecutor;
            }
        }

        /// <summary>
        /// Called once, from the SegmentsActionExecutor getter; the returned editor's Document
        /// becomes Segments.
        /// </summary>
        protected abstract SegmentEditor CreateSegmentsActionExecutor();

        #endregion _ActionExecutor_

        #region Simplified Properties:Text, TextLength, SelectionStart, SelectionLength, SelectedText
        /// <summary>
        /// Gets or sets text content of the editor.
        /// </summary>
        public override string Text
        {
            get
            {
                return this.SegmentsActionExecutor.Text;
            }
            // A null value is stored as an empty string. SetTextCore runs while the executor is
            // locked, and the lock is released in finally even if the recovery path throws.
            // Pending events are raised only after unlocking.
            set
            {
                if (value == null)
                {
                    value = String.Empty;
                }

                bool editorChanged = false;
                OperationContext operationContext = null;
                SegmentsActionExecutor.Lock();
                try
                {
                    operationContext = SetTextCore(value);
                }
                catch // On any exception, clear the segments, since they are in an inconsistent state.
                {
                    // Marks the failure so that Refresh runs after the pending events have been
                    // raised.
                    editorChanged = true;

                    // Reserve the original text for TextChangingArgs.
                    operationContext = new OperationContext() { OriginalText = Segments.Text };

                    // Begin clear all segments.
                    Segments.Clear();
                    // Applies a text notification to the now-empty segments with a fresh context,
                    // then pushes the cleared text to the UI scope if the two differ.
                    new ActionTextNotifier(ShowLiterals).ApplyAction(Segments, new OperationContext());

                    // Mark text dirty
                    if (this.Text != this.UiScope.Text)
                        this.UpdateFieldText();
                }
                finally { SegmentsActionExecutor.Unlock(); }

                // Runs even when no operation context was produced; events and Refresh are then
                // skipped.
                this.OnSetTextCompleted(operationContext);
                if (operationContext != null)
                {
                    RaisePendingEvents(operationContext);

                    if (editorChanged)
                        this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets the length of the <see cref="Text"/> content of the editor.
        /// </summary>
        public override int TextLength
        {
            // Reads Text, which rebuilds the string from the executor, and reports 0 for null or
            // empty text.
            get
            {
                if (!String.IsNullOrEmpty(this.Text))
                {
                    return this.Text.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets index of the current selection in the editor.
        /// </summary>
        public override int SelectionStart
        {
            // The selection may run backwards, with the caret before the anchor, so the earlier of
            // the two positions is the start. A negative offset from ToOffset is reported as 0.
            get
            {
                CharPosition start = (Segments.SelectionStart <= Segments.SelectionEnd ?
                    Segments.SelectionStart :
                    Segments.SelectionEnd);

                int result = CharPosition.ToOffset(start, Segments);

                return result >= 0 ? result : 0;
            }

            // Negative values throw. Other values are clamped to the text length, and the current
            // SelectionLength is kept but cut off at the end of the text. With text length 5,
            // SelectionLength 2 and value 4, the end is 6, cut to 5, so the selection covers one
            // character.
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("SelectionStart",
                        SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument",
                            "SelectionStart", value.ToString(), 0));
                }
                if (this.SelectionStart != value)
                {
                    string text = this.Text;
                    if (text == null)
                    {
                        text = String.Empty;
                    }
                    value = value < 0 ? 0 : (value > text.Length ? text.Length : value);

                    int selectionEnd = value + SelectionLength;
                    if (selectionEnd > text.Length)
                    {
                        selectionEnd = text.Length;
                    }

                    // Converts both flat offsets to segment positions, then moves each one past
                    // any literals so that neither end rests inside a literal.
                    CharPosition newPosition = CharPosition.FromOffset(value, Segments, SegmentedText2.BoundaryPolicy);
                    CharPosition newAnchorPosition = CharPosition.FromOffset(selectionEnd, Segments, SegmentedText2.BoundaryPolicy);

                    newPosition = TextPositionHelper.PositionCaretAfterLiterals(Segments, newPosition);
                    newAnchorPosition = TextPositionHelper.PositionCaretAfterLiterals(Segments, newAnchorPosition);

                    // This step is skipped when there are no segments, since it indexes by
                    // segment, and in plain text mode. Otherwise both ends are moved forward to a
                    // text-element boundary of their segment so a selection never splits a
                    // combined character.
                    if (Segments.Segments.Count > 0 && !Segments.IsPlainTextMode)
                    {
                        AdjustCharPosition(ref newPosition, Segments.Segments[newPosition.SegmentIndex]);
                        AdjustCharPosition(ref newAnchorPosition, Segments.Segments[newAnchorPosition.SegmentIndex]);
                    }

                    // The select action receives the caret position first and the anchor second.
                    this.SegmentsActionExecutor.Execute(
                        ActionRegistry.SelectActionKey,
                        new object[] { newPosition, newAnchorPosition },
                        false,
                        true,
                        false);
                }
            }
        }

        /// <summary>
        /// Gets or sets number of characters selected in the editor.
        /// </summary>
        public override int SelectionLength
        {
            // Works on flat offsets from the IText view and returns the absolute distance, so a
            // backward selection still gives a positive length.
            get
            {
                int selectionStart = ((IText)this.Segments).SelectionStart;
                int selectionEnd = ((IText)this.Segments).SelectionEnd;
                if (selectionEnd <= selectionStart)
                    return selectionStart - selectionEnd;
                return selectionEnd - selectionStart;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("SelectionLength",
                        SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument",
                            "SelectionLength", value.ToString(), 0));
                }
                // Keeps the current start and moves only the anchor. With start 2, value 10 and
                // text length 5, the anchor is clamped to 5, so the resulting length is 3 rather
                // than 10.
                if (this.SelectionLength != value)
                {
                    int selectionStart = this.SelectionStart;

                    string text = this.Text;
                    if (text == null)
                    {
                        text = String.Empty;
                    }

                    int newAnchorIndex = selectionStart + value;

                    if (newAnchorIndex > text.Length)
                    {
                        newAnchorIndex = text.Length;
                    }

                    CharPosition newPosition = CharPosition.FromOffset(selectionStart, Segments, SegmentedText2.BoundaryPolicy);
                    CharPosition newAnchorPosition = CharPosition.FromOffset(newAnchorIndex, Segments, SegmentedText2.BoundaryPolicy);

                    // Unlike the SelectionStart setter, only the anchor is moved past literals;
                    // the start keeps the position taken from its offset.
                    newAnchorPosition = TextPositionHelper.PositionCaretAfterLiterals(Segments, newAnchorPosition);

                    if (Segments.Segments.Count > 0 && !Segments.IsPlainTextMode)
                    {
                        AdjustCharPosition(ref newPosition, Segments.Segments[newPosition.SegmentIndex]);
                        AdjustCharPosition(ref newAnchorPosition, Segments.Segments[newAnchorPosition.SegmentIndex]);
                    }

                    this.SegmentsActionExecutor.Execute(
                        ActionRegistry.SelectActionKey,
                        new object[] { newPosition, newAnchorPosition },
                        false,
                        true,
                        false);
                }
            }
        }

        /// <summary>
        /// Gets or sets selected text in the editor.
        /// </summary>
        public override string SelectedText
        {
            // Literal characters are left out of the returned text only when ClipContent is
            // ExcludeLiterals.
            get
            {
                return Segments.GetSelectedText(this.ClipContent == ClipContent.ExcludeLiterals);
            }

            // Null becomes an empty string, and nothing happens when the value equals the current
            // selection. An empty value deletes the selection; any other value is typed over it,
            // including literal characters only when ClipContent is IncludeLiterals. TypeText
            // takes the text by reference and may change it.
            set
            {
                if (value == null)
                {
                    value = String.Empty;
                }
                if (value != this.SelectedText)
                {
                    bool failedByMaxMin = false;
                    OperationContext ctx = SegmentsActionExecutor.Execute(new OperationCallback(
                    delegate (OperationTarget segments, OperationContext operationContext)
                    {
                        String replacedText = value;

                        // Reserve the insertion position.
                        CharPosition reservedPos = (segments.SelectionStart <= segments.SelectionEnd) ?
                            segments.SelectionEnd : segments.SelectionStart;

                        SegmentedText2 implSegments = segments as SegmentedText2;
                        if (String.IsNullOrEmpty(replacedText))
                        {
                            operationContext.OperationResult |= implSegments.Remove();
                        }
                        else
                        {
                            operationContext.OperationResult |= implSegments.TypeText(
                                ref replacedText,
                                this.ClipContent == ClipContent.IncludeLiterals);
                        }

                        // After operation,
                        // if the inserted text is in the beginning of some segment and not after an escape character
                        // and the leading segment is not mutable, then goes to the end of the leading segment.
                        if (reservedPos.SegmentIndex != -1)
                        {
                            if (
                                reservedPos.SegmentIndex != segments.SelectionEnd.SegmentIndex    // Not cross segment
                                && segments.SelectionEnd.Offset == 0                            // At segment boundary
                                && TextPositionHelper.FindCaretSegmentIndex(segments, reservedPos.SegmentIndex, true, false) == segments.SelectionEnd.SegmentIndex
                                )
                            {
                                CharPosition newSelectionEnd = new CharPosition(reservedPos.SegmentIndex, segments.Segments[reservedPos.SegmentIndex].Length);
                                segments.SetSelection(newSelectionEnd, newSelectionEnd);
                            }
                        }

                        // Max/min checking is skipped when DoNotValidateMaxMinValue is set, and
                        // otherwise runs only after a fully successful edit; a failure there is
                        // recorded so that it does not throw below.
                        if (!this.DoNotValidateMaxMinValue)
                        {
                            // Check Max min value.
                            if (operationContext.OperationResult == OperationResult.Success)
                            {
                                operationContext.OperationResult |= this.RaiseSegmentsMaxMinValidateEvnet(true);
                                if ((operationContext.OperationResult & OperationResult.Fail) == OperationResult.Fail)
                                {
                                    failedByMaxMin = true;
                                }
                            }
                        }
                    }), true, true);

                    // Any failed edit throws ArgumentOutOfRangeException, except a rejection by
                    // the max/min check, which fails silently.
                    bool validInput = (OperationResult.Fail & ctx.OperationResult) != OperationResult.Fail;
                    if (!validInput && !failedByMaxMin)
                    {
                        throw new ArgumentOutOfRangeException("SelectedText",
                            SR.GetString("ArgumentOutOfRangeException.InvalidArgument", "SelectedText", value.ToString()));
                    }
                }
            }
        }
        #endregion Text, TextLength, SelectionStart, SelectionLength, SelectedText

        #region Other Properties
        /// <summary>
        /// Gets text for display with take account of alternate text.
        /// </summary>
        public virtual string DisplayText
        {
            // Alternate display text from the display controller wins whenever the controller
            // exists and is not empty; the base DisplayController is null, so by default this is
            // Text.
            get
            {
                if (this.DisplayController != null && !this.DisplayController.IsEmpty)
                {
                    return this.DisplayController.DisplayText;
                }
                return this.Text;
            }
        }

        /// <summary>
        /// Gets or sets weather the clip operation retain the literal segment or not.
        /// </summary>
        public virtual ClipContent ClipContent
        {
            get { return this._clipContent; }
            set { this._clipContent = value; }
        }

        public virtual HighlightText HighlightText
        {
            get { return this._highlightText; }
            set { this._highlightText = value; }
        }

        /// <summary>
        /// A changed value is stored first and then applied through the ShowLiterals action, so the
        /// segments take on the new literal display mode as one executor operation.
        /// </summary>
        public virtual ShowLiterals ShowLiterals
        {
            get { return this._showLiterals; }
            set
            {
                if (value != this._showLiterals)
                {
                    this._showLiterals = value;
                    this.SegmentsActionExecutor.Execute(
                       ActionRegistry.ShowLiteralsActionKey,
                       new object[] { ShowLiterals },
                       false,
                       true,
                       false);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value which help the custom control host know what's desired action when pressing tab key in editor.
        /// TabAction indicate whether the host should use internal processing.
        /// </summary>
        public virtual TabAction TabAction
        {
            get
            {
                return this._tabAction;
            }
            set
            {
                this._tabAction = value;
            }
        }

        /// <summary>
        /// Field indexes match segment indexes, so the field at the caret's segment index is
        /// active. The result is null when the caret has no segment (index -1), there are no
        /// fields, or the index is past the end of Fields.
        /// </summary>
        public Field ActiveField
        {
            get
            {
                if (this.CaretPosition.SegmentIndex != -1 && this.HasFields)
                {
                    if (this.Fields.Count > this.CaretPosition.SegmentIndex)
                    {
                        return this.GetField(this.CaretPosition.SegmentIndex);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The getter returns the stored field only while it is still in Fields. The setter raises
        /// OnDefaultActiveFieldChanged on any change of reference, and on every assignment of null,
        /// even when the value was already null.
        /// </summary>
        public Field DefaultActiveField
        {
            get
            {
                if (this._defaultActiveField == null)
                {
                    return null;
                }
                if (this.HasFields && this.Fields.Contains(this._defaultActiveField))
                {
                    return this._defaultActiveField;
                }
                return null;
            }
            set
            {
                if (!object.ReferenceEquals(value, this._defaultActiveField) || value == null)
                {
                    this._defaultActiveField = value;
                    this.OnDefaultActiveFieldChanged();
                }
            }
        }

        /// <summary>
        /// The caret is the selection end as stored, which in a backward selection comes before
        /// SelectionStart.
        /// </summary>
        public virtual CharPosition CaretPosition
        {
            get { return Segments.SelectionEnd; }
        }

        /// <summary>
        /// Casts Segments to SegmentedText2, so this needs an executor whose document is of that
        /// type.
        /// </summary>
        public bool HasInputText
        {
            get { return (this.Segments as SegmentedText2).HasSegmentInput; }
        }
        /// <summary>
        /// Created lazily with double-checked locking; the controller receives Segments as an
        /// AlternateTextDocument, which is null if the document is not of that type.
        /// </summary>
        public AlternateTextController AlternateTextManager
        {
            get
            {
                if (_alternateTextManager == null)
                {
                    lock (this)
                    {
                        if (_alternateTextManager == null)
                        {
                            _alternateTextManager = new AlternateTextController(this, this.Segments as AlternateTextDocument);
                        }
                    }
                }

                return _alternateTextManager;
            }
        }

        public virtual AlternateTextDisplay DisplayAlternateTextManager
        {
            get { return null; }
        }

        public virtual DisplayController2 DisplayController
        {
            get { return null; }
        }
        #endregion Other Properties

        #region Functions
        /// <summary>
        /// No bounds check is made; an index outside Fields fails inside the collection indexer,
        /// and null is returned only when there are no fields.
        /// </summary>
        public Field GetField(int index)
        {
            if (this.HasFields)
            {
                return this.Fields[index] as Field;
            }
            return null;
        }

        private void AdjustCharPosition(ref CharPosition position, ISegment segment)
        {
            int[] combiningCharOffsets = StringInfo.ParseCombiningCharacters(segment.Text);

            for (int i = 0; i < combiningCharOffsets.Length; i++)
            {
                if (position.Offset == combiningCharOffsets[i])
                {
                    break;
                }
                else if (position.Offset < combiningCharOffsets[i])
                {
                    position.Offset = combiningCharOffsets[i];
                    break;
                }
            }

            if (combiningCharOffsets.Length != 0 && position.Offset > combiningCharOffsets[combiningCharOffsets.Length - 1])
            {
                position.Offset = segment.Text.Length;
            }
        }
        #endregion Functions

        #region Property Changed CallBack
        /// <summary>
        /// Copies the new value into the ShowLiterals property only when it differs, which avoids
        /// running the literals action again. Then it invalidates the measure of every field that
        /// has rendered text, since showing literals changes each field's size.
        /// </summary>
        internal void OnShowLiteralsChanged(DependencyPropertyChangedEventArgs e)
        {
            ShowLiterals showLiterals = (ShowLiterals)e.NewValue;
            if (this.ShowLiterals != showLiterals)
            {
                this.ShowLiterals = showLiterals;
            }

            if (this.HasFields)
            {
                foreach (Field field in this.Fields)
                {
                    if (field.FieldText != null)
                    {
                        field.InvalidateMeasure();
                    }
                }
            }
        }

        /// <summary>
        /// A NUL prompt character is shown as a space. The prompt char is changed through the
        /// executor only when it differs, so the change goes through the same operation pipeline as
        /// text edits.
        /// </summary>
        internal void OnPromptCharChanged(DependencyPropertyChangedEventArgs e)
        {
            char newPromptChar = (char)e.NewValue;
            if (newPromptChar == 0)
            {
                newPromptChar = ' ';
            }
            if (newPromptChar != this.Segments.PromptChar)
            {
                this.SegmentsActionExecutor.Execute(new OperationCallback(
                    delegate (OperationTarget segments, OperationContext context)
                    {
                        segments.PromptChar = newPromptChar;
                    }),
                    false,
                    true,
                    false);
            }
        }

        /// <summary>
        /// Copies the property value into HighlightText only when it changed.
        /// </summary>
        internal virtual void OnHighlightTextChanged(DependencyPropertyChangedEventArgs e)
        {
            HighlightText highlightText = (HighlightText)e.NewValue;
            if (this.HighlightText != highlightText)
            {
                this.HighlightText = highlightText;
            }
        }

        internal virtual void OnDefaultActiveFieldChanged()
        {
        }
        /// <summary>
        /// Opens an executor operation before the collection changes and keeps its context for
        /// OnFieldsCollectionChanged, which must be called afterwards to end it.
        /// </summary>
        internal void OnFieldsCollectionChanging(ItemChangedEventArgs e)
        {
            _asyncOperationContextCacheStack.Push(this.SegmentsActionExecutor.BeginOperation());
        }

        /// <summary>
        /// Clears the default active field, drops a last active field that is no longer present,
        /// and updates the segments to match the change. It then ends the operation opened by
        /// OnFieldsCollectionChanging, re-evaluates the active field and syncs the input container.
        /// </summary>
        internal virtual void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.DefaultActiveField = null;
            if (this._lastActiveField != null)
            {
                bool emptyFieldCollection = !this.HasFields;
                if (emptyFieldCollection || !this.Fields.Contains(this._lastActiveField))
                {
                    this._lastActiveField.IsActive = false;
                    this._lastActiveField = null;
                }
            }

            if (this.InputContainer != null)
            {
                (this.InputContainer as FieldsInputContainer).OnFieldsCollectionChanged(e);
            }

            // On Reset, if the segments are in a changing batch, the batch is ended around Clear
            // and started again afterwards, so the caller's batch state is left as it was.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {// Clear
                if (this.Segments.Segments.SegmentsChanging)
                {
                    this.Segments.Segments.EndSegmentsChanging();
                    this.Segments.Segments.Clear();
                    this.Segments.Segments.BeginSegmentsChanging();
                }
                else
                {
                    this.Segments.Segments.Clear();
                }
            }
            else
            {// Add or Remove
                // Removed fields are detached from their text container and cleaned up; each
                // non-null new field is attached to this editor before its runtime data is
                // initialised.
                if (e.OldItems != null)
                {
                    foreach (object field in e.OldItems)
                    {
                        (field as Field).RemoveFromFieldTextContainer();
                        (field as Field).CleanUp();
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (Field field in e.NewItems)
                    {
                        if (field != null)
                        {
                            field.AttachTo(this);
                            field.InitRuntimeData();
                        }
                    }
                }
            }

            (this.Segments as SegmentedText2).ResetSelection();

            // Ends the operation by applying the ShowLiterals action with the current setting, so
            // new segments pick up the literal display mode, using the context pushed when the
            // change began.
            this.SegmentsActionExecutor.EndOperation(
                    ActionRegistry.ShowLiteralsActionKey,
                    new object[] { ShowLiterals },
                    _asyncOperationContextCacheStack.Pop());

            if (this.InputContainer != null)
            {
                Field field = this.ActiveField;
                // Because && binds tighter than ||, the active field is recomputed when there is
                // no active field, when fields exist but no longer contain it, or when it is not
                // marked active.
                if (field == null || (this.HasFields && !this.Fields.Contains(field) || !field.IsActive))
                {
                    this.UpdateActiveField(false);
                }
                if (this.InputContainer.Text != this.Text)
                {
                    // The container text is set at once only when its layout is valid; otherwise
                    // it is queued at Background priority, so it runs after pending layout work.
                    if (InputContainer.IsMeasureValid && InputContainer.IsArrangeValid)
                    {
                        this.InputContainer.SetText(this.Text);
                    }
                    else
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                        {
                            this.InputContainer.SetText(this.Text);
                        }));
                    }
                }

                // The caret update is queued until the application is idle and is skipped if
                // keyboard focus has left the editor by then.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate
                {
                    if (UiScope.IsKeyboardFocusWithin)
                    {
                        UpdateCaretInternal();
                    }
                }));
            }
        }
        #endregion Property Changed CallBack

        #region Event Handlers
        /// <summary>
        /// Wire up events.
        /// </summary>
        protected virtual void WireEvents()
        {
            // The SegmentsActionExecutor getter calls this right after creating the executor; each
            // handler is attached once per call, so calling it again without UnwireEvents would
            // attach duplicates.
            if (this.SegmentsActionExecutor != null)
            {
                this.SegmentsActionExecutor.TextChanged += this.SegmentsActionExecutor_TextChanged;
                this.SegmentsActionExecutor.TextChanging += SegmentsActionExecutor_TextChanging;
                this.SegmentsActionExecutor.SelectionChanged += this.SegmentsActionExecutor_SelectionChanged;
                this.SegmentsActionExecutor.InvalidInput += this.SegmentsActionExecutor_InvalidInput;
                this.SegmentsActionExecutor.ActionExecuting += SegmentsActionExecutor_ActionExecuting;
                this.SegmentsActionExecutor.ActionExecuted += SegmentsActionExecutor_ActionExecuted;
                this.SegmentsActionExecutor.ExecutionStarted += SegmentsActionExecutor_BeforeExecuteAction;
                this.SegmentsActionExecutor.ExecutionEnded += SegmentsActionExecutor_AfterExecuteAction;
            }
        }

        /// <summary>
        /// Unwire events.
        /// </summary>
        protected virtual void UnwireEvents()
        {
            // Reading the property here creates the executor if it does not exist yet, which wires
            // the handlers before they are removed again.
            if (this.SegmentsActionExecutor != null)
            {
                this.SegmentsActionExecutor.TextChanged -= this.SegmentsActionExecutor_TextChanged;
                this.SegmentsActionExecutor.TextChanging -= SegmentsActionExecutor_TextChanging;
                this.SegmentsActionExecutor.SelectionChanged -= this.SegmentsActionExecutor_SelectionChanged;
                this.SegmentsActionExecutor.InvalidInput -= this.SegmentsActionExecutor_InvalidInput;
                this.SegmentsActionExecutor.ActionExecuting -= SegmentsActionExecutor_ActionExecuting;
                this.SegmentsActionExecutor.ActionExecuted -= SegmentsActionExecutor_ActionExecuted;
                this.SegmentsActionExecutor.ExecutionStarted -= SegmentsActionExecutor_BeforeExecuteAction;
                this.SegmentsActionExecutor.ExecutionEnded -= SegmentsActionExecutor_AfterExecuteAction;
            }
        }

        /// <summary>
        /// Each field is told first, then the deduplicated SelectionChanged event is raised and the
        /// active field is updated. Visuals are refreshed next: the watermark field in plain text
        /// mode, otherwise each enabled visible field. Finally the input container's text and
        /// selection are synced.
        /// </summary>
        protected virtual void SegmentsActionExecutor_SelectionChanged(object sender, EventArgs e)
        {
            if (this.HasFields)
            {
                foreach (Field field in this.Fields)
                {
                    field.OnParentEditorSelectionChanged();
                }
            }
            this.RaiseSelectionChangedEvent(e);

            this.UpdateActiveField(false);

            if (this.Segments.IsPlainTextMode)
            {
                FieldsInputContainer container = this.InputContainer as FieldsInputContainer;

                if (container != null)
                {
                    Field field = container.WatermarkHolder;

                    if (field != null
                        && field.FieldText != null)
                    {
                        // In plain text mode the watermark holder field mirrors the selection
                        // offsets within its single segment.
                        field.Segment.Select(this.Segments.SelectionStart.Offset, this.Segments.SelectionEnd.Offset);

                        // With selection shown, the watermark field draws a caret only while the
                        // scope is inactive and alternate text is active; with selection hidden,
                        // it draws one whenever the scope is inactive.
                        if (!UiScope.HideSelection)
                        {
                            field.FieldText.HasCaret = !UiScope.IsActive && DisplayController != null && DisplayController.IsAlternateTextActive;
                        }
                        else
                        {
                            field.FieldText.HasCaret = !UiScope.IsActive;
                        }

                        field.FieldText.Refresh();
                    }

                    UpdateCaret();
                }
            }
            else if (this.HasFields)
            {
                foreach (Field field in this.Fields)
                {
                    if (field.IsEnabled
                        && field.Visibility == Visibility.Visible
                        && field.FieldText != null)
                    {
                        field.FieldText.Refresh();
                    }
                }
            }

            if (this.InputContainer != null)
            {
                // Any pending input composition is completed before the container text is
                // replaced, so the composed text is not applied on top of new content.
                if (this.InputContainer.Text != this.Text)
                {
                    this.InputContainer.CompleteComposition();
                    this.InputContainer.SetText(this.Text);
                }

                this.InputContainer.SelectInternal(this.SelectionStart, this.SelectionLength);

                if (this.InputContainer.SelectedText != this.SelectedText)
                {
                    this.InputContainer.SetSelectedText(this.SelectedText);
                }

                this.InputContainer.InvalidateArrange();
            }
        }

        /// <summary>
        /// Nothing is raised unless the flat start or length differs from the last reported pair.
        /// The cache is updated before the transaction check, so a change suppressed during a
        /// field-set transaction is not raised by a later call with the same values. Only
        /// _suspendSelectionChanged records it.
        /// </summary>
        internal void RaiseSelectionChangedEvent(EventArgs e)
        {
            int newStart = this.SelectionStart;
            int newLength = this.SelectionLength;
            if (this._cachedSelectionStart != newStart || this._cachedSelectionLength != newLength)
            {
                this._cachedSelectionStart = newStart;
                this._cachedSelectionLength = newLength;
                if (IsInFieldSetTransaction)
                {
                    _suspendSelectionChanged = true;
                    return;
                }

                this.OnSelectionChanged(e);
                if (this.InputContainer != null)
                {
                    this.InputContainer.SelectInternal(this.SelectionStart, this.SelectionLength);
                }

                // Repeats the visual refresh of the SelectionChanged handler, so callers outside
                // the executor event also get the watermark or field repaint.
                if (this.Segments.IsPlainTextMode)
                {
                    FieldsInputContainer container = this.InputContainer as FieldsInputContainer;

                    if (container != null)
                    {
                        Field field = container.WatermarkHolder;

                        if (field != null
                            && field.FieldText != null)
                        {
                            field.Segment.Select(this.Segments.SelectionStart.Offset, this.Segments.SelectionEnd.Offset);
                            if (!UiScope.HideSelection)
                            {
                                field.FieldText.HasCaret = !UiScope.IsActive
                                    && this.DisplayController != null
                                    && this.DisplayController.IsAlternateTextActive;
                            }
                            else
                            {
                                field.FieldText.HasCaret = !UiScope.IsActive;
                            }
                            field.FieldText.Refresh();
                        }

                        this.UpdateCaret();
                    }
                }
                else if (this.HasFields)
                {
                    foreach (Field field in this.Fields)
                    {
                        if (field.IsEnabled
                            && field.Visibility == Visibility.Visible
                            && field.FieldText != null)
                        {
                            field.FieldText.Refresh();
                        }
                    }
                }
            }
        }
        #endregion Event handlers

        public global::GrapeCity.Windows.Views.FieldsEditor Events { get; set; }
        protected virtual void OnTextChanged(global::System.EventArgs e) { }
        public bool IsSyncTextToUiScope { get; set; }
        public bool Modified { get; set; }
        /// <summary>
        /// Checked for null before most uses; FieldsHorizontalAligment and FieldsVerticalAligment
        /// additionally expect a FieldsInputContainer.
        /// </summary>
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer InputContainer { get; set; }
        public int OldSelectionStart { get; set; }
        public int OldSelectionLength { get; set; }
        public void OnInvalidInput(global::System.EventArgs e) { }
        /// <summary>
        /// Returns default, which is null for this interface type; a using statement over the
        /// result does nothing on exit.
        /// </summary>
        public global::System.IDisposable DecleareTypingScope() => default!;
        public bool IsSourceInScope(object source) => default!;
        /// <summary>
        /// The constructor sets AcceptsReturn to false and AcceptsTab to true.
        /// </summary>
        public bool AcceptsReturn { get; set; }
        public bool AcceptsTab { get; set; }
        public event global::System.EventHandler TextChanged;
        public void OnSelectionChanged(global::System.EventArgs e) { }
        /// <summary>
        /// Read by CanExitOnLastChar; when false, that property is always false.
        /// </summary>
        internal bool ExitOnLastChar { get; set; }
        internal global::GrapeCity.Windows.Views.IRenderScope RenderScope { get; set; }
        /// <summary>
        /// Take an object key such as EventSpinDown or EventSpinUp; both bodies are empty, so
        /// handlers passed here are not stored.
        /// </summary>
        public void AddHandler(object eventSpinDown, global::System.EventHandler value) { }
        public void RemoveHandler(object eventSpinDown, global::System.EventHandler value) { }
        /// <summary>
        /// The getter returns null for any key, and the setter discards the value.
        /// </summary>
        public global::System.EventHandler this[object eventSpinDown] { get => default!; set { } }
        /// <summary>
        /// When true, the SelectedText setter skips max/min validation, so only the segment edit
        /// result decides whether it throws.
        /// </summary>
        public bool DoNotValidateMaxMinValue { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ExitOnLeftRightKey ExitOnLeftRightKey { get; set; }
    }
}
