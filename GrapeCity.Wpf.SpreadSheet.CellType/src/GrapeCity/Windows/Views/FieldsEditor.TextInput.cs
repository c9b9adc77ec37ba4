/*
 * Keeps a segmented field editor's text, selection and events in step with its display element
 * (UiScope) and its input container, and runs IME composition across its fields. SetTextCore
 * writes text through SegmentsActionExecutor and returns an OperationContext. OnSetTextCompleted
 * and RaisePendingEvents then compare the current Segments text and selection with the context's
 * original values to decide what to sync and which of InvalidInput, TextChanged and
 * SelectionChanged to raise. An IME composition runs from OnTextInputStart through
 * OnTextInputUpdate to OnTextInput or OnCancelTextInput, and they share state through the
 * _startInputPosition/_endInputPosition range, _currentInputField, FullComposition,
 * _pendingCompositionText and the saved segment selection. ClearIMEInputData resets all of that
 * state at the end. BeginFieldSetTransaction and EndFieldSetTransaction bracket batched field
 * updates by locking the action executor.
 */
namespace GrapeCity.Windows.Views {
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Threading;

    using GrapeCity.Windows.Text;
    using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

    internal abstract partial class FieldsEditor : TextEditorBase {

        #region Filed focus handle

        /// <summary>
        /// The command is enabled only when an editor is found from the sender and it is enabled
        /// and not read-only; in any other case CanExecute and Handled are left as they were, so
        /// the query keeps routing.
        /// </summary>
        internal static void OnClearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);
            if (editor != null && editor.Enabled && !editor.ReadOnly) {
                e.CanExecute = true;
                e.Handled = true;
            }
        }
        #endregion

        protected override void OnEditStatusChanged(FlagEventArgs e) {
            // The caret is collapsed exactly when the flag is set, and this is applied before the
            // base class raises the event.
            Segments.IsCaretCollapsed = e.Flag;
            base.OnEditStatusChanged(e);
        }

        #region SetText & RaiseModificationEvents & OnSetTextCompleted

        /// <summary>
        /// 设置Text内容
        /// </summary>
        internal virtual OperationContext SetTextCore(string value) {
            OperationContext op = null;

            // Returns null when the value already equals Text, so no action runs;
            // OnSetTextCompleted accepts a null context, but RaisePendingEvents reads its argument
            // directly and must not be given it.
            if (value != this.Text) {
                op = SegmentsActionExecutor.Execute((segments, operationContext) => {
                    // SetText takes the string by ref and may change it, so a copy is passed and
                    // the untouched value stays available for the alternate-text check below.
                    string temp = value;
                    operationContext.OperationResult |= segments.SetText(ref temp);
                    // A failed set is accepted only when the value is recognised as alternate
                    // text; the result is then replaced with plain Success, dropping any other
                    // flags. Any other failure throws ArgumentException out of the action.
                    if ((operationContext.OperationResult & OperationResult.Fail) == OperationResult.Fail) {
                        if (AlternateTextManager.IsAlternateText(value)) {
                            operationContext.OperationResult = OperationResult.Success;
                        } else {
                            throw new ArgumentException("Set Text Failed!");
                        }
                    }
                    // The max/min validation result is OR'd into the context; the base hook
                    // returns Success, so the flags are unchanged unless a subclass overrides it.
                    operationContext.OperationResult |= RaiseSegmentsMaxMinValidateEvnet(true);
                }, true, true);
            }
            return op;
        }

        internal virtual void OnSetTextCompleted(OperationContext operationContext) {
            //切换数据后要同步显示数据内容
            if (Segments.Text != UiScope.Text) {
                UiScope.SetTextInternal(Segments.Text);
            }
            // Field text is rebuilt only when the operation actually changed the text compared
            // with the snapshot taken in the context.
            if (operationContext != null && Segments.Text != operationContext.OriginalText) {
                UpdateFieldText();
            }
            if (InputContainer != null) {
                // The container's selection is re-applied from the editor before its text is
                // compared and, if it differs, replaced with UiScope's text.
                InputContainer.SelectInternal(SelectionStart, SelectionLength);
                //切换数据后要同步编辑数据内容
                if(InputContainer.Text != UiScope.Text) {
                    InputContainer.SetText(UiScope.Text);
                }
            }
        }

        internal void RaisePendingEvents(OperationContext operationContext) {
            // Either the HasInvalid bit or the Fail bit makes the editor raise InvalidInput, and
            // this happens before any text-changed notification.
            if ((operationContext.OperationResult & OperationResult.HasInvalid) == OperationResult.HasInvalid ||
                (operationContext.OperationResult & OperationResult.Fail) == OperationResult.Fail) {
                OnInvalidInput(EventArgs.Empty);
            }
            OnRaisePendingTextChangedEvent(operationContext);

            // The selection counts as changed when either end differs from the snapshot in the
            // context. The executor is marked and SelectionChanged is raised, and the active field
            // is refreshed only while UiScope is active.
            if (Segments.SelectionStart != operationContext.OriginalSelectionStart ||
                Segments.SelectionEnd != operationContext.OriginalSelectionEnd) {
                SegmentsActionExecutor.MarkSelectionEdited();
                RaiseSelectionChangedEvent(EventArgs.Empty);
                if (UiScope.IsActive) {
                    UpdateActiveField(false);
                }
            }
        }

        internal virtual void OnRaisePendingTextChangedEvent(OperationContext operationContext) {
            // When UiScope lags behind Segments, field text is rebuilt, the container is synced,
            // and then UiScope is updated. IsSyncTextToUiScope is true only for the duration of
            // that one call.
            if (UiScope.Text != Segments.Text) {
                UpdateFieldText();

                if (InputContainer != null && InputContainer.Text != this.Text) {
                    InputContainer.SetText(this.Text);
                }
                IsSyncTextToUiScope = true;
                UiScope.SetTextInternal(this.Text);
                IsSyncTextToUiScope = false;

                // NeedCheckModified works once: the first sync that sees it set clears it and sets
                // Modified to true.
                if (NeedCheckModified) {//这里判断本次SegmentCahnged时check是否需要修改Modified
                    NeedCheckModified = false;
                    Modified = true;
                }
            }
            // TextChanged does not depend on the UiScope sync above; it fires whenever the
            // Segments text differs from the context's original text.
            if (Segments.Text != operationContext.OriginalText) {
                SegmentsActionExecutor.MarkTextEdited();
                OnTextChanged(EventArgs.Empty);
            }
        }
        protected int TextChangedEventsRef {
            get { return _textChangedEventsRef; }
        }

        protected bool IsInFieldSetTransaction {
            get { return _isInFieldSetTransaction; }
        }

        protected bool SuspendSelectionChanged {
            get { return _suspendSelectionChanged; }
        }

        /// <summary>
        /// Resets both event counters, suspends selection-changed handling and locks the executor;
        /// it must be paired with EndFieldSetTransaction, which undoes each of these.
        /// </summary>
        internal virtual void BeginFieldSetTransaction() {
            _textChangingEventsRef = 0;
            _textChangedEventsRef = 0;
            _suspendSelectionChanged = true;
            _isInFieldSetTransaction = true;
            SegmentsActionExecutor.Lock();
        }
        /// <summary>
        /// Restores the same state as BeginFieldSetTransaction and unlocks the executor. Pending
        /// events are then tried only when UiScope reports an update from the UI scope that is not
        /// a field-set text update.
        /// </summary>
        internal virtual void EndFieldSetTransaction(OperationContext op) {
            _textChangingEventsRef = 0;
            _textChangedEventsRef = 0;
            _suspendSelectionChanged = false;
            _isInFieldSetTransaction = false;
            SegmentsActionExecutor.Unlock();

            if (UiScope.IsTryUpdateFromUIScope && !UiScope.IsUpdateFieldSetText) {
                try {
                    // isInChangeFieldSetTransaction keeps an End reached from inside
                    // TryRaisePendingEvents from raising the pending events a second time.
                    if (!isInChangeFieldSetTransaction) {
                        isInChangeFieldSetTransaction = true;
                        TryRaisePendingEvents(op);
                    }
                } finally {
                    isInChangeFieldSetTransaction = false;
                }
            }

            // The active field is refreshed whether or not pending events were raised.
            UpdateActiveField(false);
        }
        /// <summary>
        /// A no-op in this class; any raising of pending events at the end of a transaction comes
        /// from an override.
        /// </summary>
        protected virtual void TryRaisePendingEvents(OperationContext op) { }

        #endregion

        #region SpinUp & SpinDown

        /// <summary>
        /// Handlers live in the shared Events list under EventSpinDown, and OnSpinDown invokes the
        /// combined delegate only if one is registered.
        /// </summary>
        public event EventHandler SpinDown {
            add { Events.AddHandler(EventSpinDown, value); }
            remove { Events.RemoveHandler(EventSpinDown, value); }
        }

        protected virtual void OnSpinDown(EventArgs e) {
            EventHandler handler = (EventHandler)Events[EventSpinDown];
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// Stored the same way as SpinDown, under the EventSpinUp key.
        /// </summary>
        public event EventHandler SpinUp {
            add { Events.AddHandler(EventSpinUp, value); }
            remove { Events.RemoveHandler(EventSpinUp, value); }
        }

        protected virtual void OnSpinUp(EventArgs e) {
            EventHandler handler = (EventHandler)Events[EventSpinUp];
            if (handler != null) {
                handler(this, e);
            }

        }

        #endregion

        #region 处理超范围的输入不阻止输入

        /// <summary>
        /// In this class no value is ever reported as out of range.
        /// </summary>
        protected virtual bool IsValueOutOfRange() {
            return false;
        }

        #endregion

        /// <summary>
        /// Called from SetTextCore with fromPublicCall set to true; here it always returns Success.
        /// </summary>
        internal virtual OperationResult RaiseSegmentsMaxMinValidateEvnet(bool fromPublicCall) {
            return OperationResult.Success;
        }

        #region Mouse Event

        /// <summary>
        /// Each mouse handler forwards to MouseEventHelper, with UiScope as the target element.
        /// </summary>
        internal void OnMouseDown(MouseButtonEventArgs e) {
            MouseEventHelper.OnMouseDown(UiScope, e);
        }

        internal void OnMouseUp(MouseButtonEventArgs e) {
            MouseEventHelper.OnMouseUp(UiScope, e);
        }

        internal void OnMouseMove(MouseEventArgs e) {
            MouseEventHelper.OnMouseMove(UiScope, e);
        }

        internal void OnMouseWheel(MouseWheelEventArgs e) {
            MouseEventHelper.OnMouseWheel(UiScope, e);
        }

        internal void OnMouseDoubleClick(MouseButtonEventArgs e) {
            MouseEventHelper.OnMouseDoubleClick(UiScope, e);
        }
        #endregion

        #region IME Input Handle

        /// <summary>
        /// Ignored when there are no fields and the editor is not in plain-text mode. The text is
        /// saved in _cachedText so that OnTextInput can tell when a composition ended without
        /// changing anything.
        /// </summary>
        protected internal override void OnTextInputStart(TextCompositionEventArgs e) {
            if (!HasFields && !Segments.IsPlainTextMode) {
                return;
            }
            _startTextCompostion = e.TextComposition;
            _cachedText = Segments.Text;
            
            // Every field's alternate-text formatter is put into IME mode for the whole
            // composition; ClearIMEInputData switches them back.
            foreach(Field field in Fields) {
                if (field.AlternateTextFormatter != null) {
                    field.AlternateTextFormatter.IsInIMEProcessing = true;
                }
            }
            PrepareTextInputStart(e);
        }

        void PrepareTextInputStart(TextCompositionEventArgs e) {
            // The selection is recorded both as flat offsets and as segment positions, so that
            // commit or cancel can restore it.
            OldSelectionStart = SelectionStart;
            OldSelectionLength = SelectionLength;
            __OldSegmentSelectionStart = Segments.SelectionStart;
            __OldSegmentSelectionEnd = Segments.SelectionEnd;
            bool processCompositionText = false;
            FrameworkTextComposition composition = e.TextComposition as FrameworkTextComposition;
            // When the composition already holds text, the composition caret is placed at its end
            // and FullComposition is seeded from it. This flag also triggers the clearing of
            // per-field input data and the caret update further on.
            if (composition != null && composition.CompositionLength > 0) {
                _compositionSelectionStart = composition.CompositionLength;
                FullComposition = composition.CompositionText;
                processCompositionText = true;
            }
            // Plain-text mode uses segment index -1 with flat offsets. It takes the composition
            // range when there is one, otherwise the selection; for example, SelectionStart 3 with
            // length 2 gives (-1,3) to (-1,5).
            if (Segments.IsPlainTextMode) {
                if (composition != null && composition.CompositionLength > 0) {
                    _startInputPosition = new CharPosition(-1, composition.CompositionOffset);
                    _endInputPosition = new CharPosition(-1, composition.CompositionOffset + composition.CompositionLength);
                } else {
                    _startInputPosition = new CharPosition(-1, SelectionStart);
                    _endInputPosition = new CharPosition(-1, SelectionStart + SelectionLength);
                }
                // The input field is the container's watermark holder, or null when the container
                // is not a FieldsInputContainer.
                FieldsInputContainer inputContainer = InputContainer as FieldsInputContainer;
                if (inputContainer != null) {
                    _currentInputField = inputContainer.WatermarkHolder;
                } else {
                    _currentInputField = null;
                }
                
                if(processCompositionText && _currentInputField != null) {
                    _currentInputField.ClearInputData();
                }

                // Here inputContainer is non-null, because the holder was taken from it.
                if (_currentInputField != null && _currentInputField.AlternateTextFormatter != null) {
                    _currentInputField.AlternateTextFormatter.IsInIMEProcessing = true;
                    _currentInputField.AlternateTextFormatter.SetAlternateTextVisibility(_currentInputField.IsContentFits());
                    inputContainer.Foreground = _currentInputField.AlternateTextFormatter.FormatterForeground;

                    UpdateInputContainerFont(_currentInputField);
                }

                if (processCompositionText) {
                    UpdateCaret();
                }
                // Plain-text mode returns here and skips all of the segment-based placement below.
                return;
            }
            // The positions are computed only when they are Empty. ClearIMEInputData empties them
            // after each composition, so every new composition computes them again.
            if (_startInputPosition.IsEmpty || _endInputPosition.IsEmpty) {
                GetStartAndEndCharPosition(e, out _startInputPosition, out _endInputPosition);
            }
            Field currentField = GetField(_startInputPosition.SegmentIndex);
            // Input moves forward when the current field cannot take input, or when the caret sits
            // at the end of a full segment that is marked IsOver. Start moves to offset 0 of the
            // next inputable field and end is pulled up so the range is not inverted; with no next
            // field, both stay.
            if (!currentField.IsInputable ||
                //如果光标已经在Segment最右侧，则到下一个Segment； 
                (_startInputPosition.Offset == currentField.Segment.Length && 
                currentField.Segment.Status == SegmentStatus.Full && 
                currentField.Segment.IsOver)
                ) {
                Field nextField = GetNextInputField(currentField);
                if (nextField != null) {
                    _startInputPosition = new CharPosition(nextField.SegmentIndex, 0);
                    if (_endInputPosition < _startInputPosition) {
                        _endInputPosition = _startInputPosition;
                    }
                }
            }

            // Start is compared with the lower of the two selection ends, and the selection is
            // reset only when the input start differs from it.
            if (_startInputPosition != (Segments.SelectionStart < Segments.SelectionEnd ? Segments.SelectionStart : Segments.SelectionEnd)) {
                Segments.SetSelection(_startInputPosition, _endInputPosition);
                UpdateActiveField(false);
            }
            _currentInputField = GetField(_startInputPosition.SegmentIndex);
            if (InputContainer != null && InputContainer.LastStartComposition != null) {
                // The gap between the editor's SelectionStart and the container's last composition
                // offset; the Left and Right key handlers subtract it to map container positions
                // onto the editor.
                _adjustedCompositionOffset = SelectionStart - InputContainer.LastStartCompositionOffset;
            }

            if (processCompositionText) {
                // Input data is cleared in every segment the range covers, stopping at the segment
                // count.
                for (int index = _startInputPosition.SegmentIndex;
                    index <= _endInputPosition.SegmentIndex && index < Segments.Segments.Count;
                    index++) {
                    GetField(index).ClearInputData();
                }
            }

            // _currentInputField is used here without a null check, so GetField must return a
            // field for the start segment.
            if (_currentInputField.AlternateTextFormatter != null) {
                _currentInputField.AlternateTextFormatter.SetAlternateTextVisibility(_currentInputField.IsContentFits());
                if (InputContainer != null) {
                    InputContainer.Foreground = _currentInputField.AlternateTextFormatter.FormatterForeground;
                    UpdateInputContainerFont(_currentInputField);
                }
            }

            // A hidden input field is made visible so that the composition can be seen.
            if (_currentInputField.Visibility == Visibility.Hidden) {
                _currentInputField.Visibility = Visibility.Visible;
            }

            if (processCompositionText) {
                UpdateCaret();
            }
        }

        /// <summary>
        /// Holds the segment selection taken at composition start, and is Empty when no composition
        /// has been started. OnTextInput and OnCancelTextInput use it and then reset it.
        /// </summary>
        internal CharPosition __OldSegmentSelectionStart { get; set; }
        internal CharPosition __OldSegmentSelectionEnd { get; set; }

        protected internal override void OnTextInputUpdate(TextCompositionEventArgs e) {
            if (!HasFields && !Segments.IsPlainTextMode) {
                return;
            }

            var oldTextComposition = _updateCompositionCache as FrameworkTextComposition;
            var newTextComposition = e.TextComposition as FrameworkTextComposition;

            // When the new composition's offset has moved past the old one, the IME has finalised
            // that leading part, and it is appended to _pendingCompositionText. For example, old
            // offset 5 with "abcd" and new offset 7 appends "ab"; Math.Min stops the substring
            // from running past the old text.
            if (newTextComposition != null && oldTextComposition != null && newTextComposition.CompositionOffset > oldTextComposition.CompositionOffset) {
                _pendingCompositionText += oldTextComposition.CompositionText.Substring(0, Math.Min(newTextComposition.CompositionOffset - oldTextComposition.CompositionOffset, oldTextComposition.CompositionText.Length));
                if (CurrentInputField != null && CurrentInputField.AlternateTextFormatter != null) {
                    CurrentInputField.AlternateTextFormatter.SetAlternateTextVisibility(CurrentInputField.IsContentFits());
                }
            }

            // FullComposition is the pending prefix plus the live composition, and the composition
            // caret is placed at its end.
            FullComposition = PendingCompositionText + e.TextComposition.CompositionText;
            _compositionSelectionStart = FullComposition.Length;

            // The first update of a composition, while the cache is still null, spreads the text
            // over all affected fields; later updates rewrite only the current input field.
            if (_updateCompositionCache == null) {
                PrepareUpdateTextInternal(e);
            } else {
                if (_currentInputField != null) {
                    //完整的拼音内容
                    _currentInputField._text = _currentInputField.ApplyMaskString(FullComposition);
                }
            }
            // The cache is kept so the next update can compare offsets, and so that
            // IsInIMEProcessing sees a composition in progress.
            _updateCompositionCache = e.TextComposition;
            AutoScroll(true);
            UpdateCaret();
        }

        internal string PendingCompositionText {
            get { return _pendingCompositionText; }
        }

        internal string FullComposition {
            get { return _fullComposition; }
            set { _fullComposition = value; }
        }

        void PrepareUpdateTextInternal(TextCompositionEventArgs e) {
            if (Segments.IsPlainTextMode) {
                // Plain-text mode writes the masked composition into the current field only, and
                // returns before the alternate-text visibility update.
                CurrentInputField._text = CurrentInputField.ApplyMaskString(FullComposition);
                return;
            } else {
                // The range runs from the lowest to the highest segment index among the input
                // start, input end and saved selection, with a floor of 0. For example, start 1,
                // end 2 and a saved selection of 2..3 gives fields 1 to 3, each getting the masked
                // composition.
                int start = Math.Max(0, Math.Min(_startInputPosition.SegmentIndex, Math.Min(__OldSegmentSelectionStart.SegmentIndex, __OldSegmentSelectionEnd.SegmentIndex)));
                int end = Math.Max(_endInputPosition.SegmentIndex, Math.Max(__OldSegmentSelectionStart.SegmentIndex, __OldSegmentSelectionEnd.SegmentIndex));
                for (int index = start; index <= end && index < Segments.Segments.Count; index++) {
                    Field field = GetField(index);
                    if (field != null) {
                        field._text = field.ApplyMaskString(FullComposition);
                    }
                }
            }
            if (CurrentInputField != null && CurrentInputField.AlternateTextFormatter != null) {
                CurrentInputField.AlternateTextFormatter.SetAlternateTextVisibility(CurrentInputField.IsContentFits());
            }
        }

        protected internal override void OnTextInput(TextCompositionEventArgs e) {
            // The base handler processes the committed text first; everything below adjusts state
            // around that result.
            base.OnTextInput(e);
            if (Segments.IsPlainTextMode) {
                // In plain-text mode the holder leaves IME mode, its text is synced with Segments,
                // and the saved selection is restored once and then cleared. The holder's own
                // segment selection is then set to match it by offset.
                if (CurrentInputField != null) {
                    if (CurrentInputField.AlternateTextFormatter != null) {
                        CurrentInputField.AlternateTextFormatter.IsInIMEProcessing = false;
                    }
                    if (Segments.Text != CurrentInputField._text) {
                        CurrentInputField._text = Segments.Text;
                    }
                    if(__OldSegmentSelectionStart != CharPosition.Empty && __OldSegmentSelectionEnd != CharPosition.Empty) {
                        Segments.SetSelection(__OldSegmentSelectionStart, __OldSegmentSelectionEnd);
                        __OldSegmentSelectionStart = CharPosition.Empty;
                        __OldSegmentSelectionEnd = CharPosition.Empty;
                        CurrentInputField.Segment.SetSelection(Segments.SelectionStart.Offset, Segments.SelectionEnd.Offset);
                    }
                    UpdateCaretOnAlternateTextHolder();
                }
            }
            
         
            // When the commit left the text exactly as it was saved at the start, the saved
            // selection may be restored. That happens if the selection still matches the
            // composition range (or the old selection), or if the container did not process the
            // input.
            if (!string.IsNullOrEmpty(_cachedText)) {
                if (Segments.Text == _cachedText && 
                    !_startInputPosition.IsEmpty && 
                    !_endInputPosition.IsEmpty && 
                    !__OldSegmentSelectionStart.IsEmpty && 
                    !__OldSegmentSelectionEnd.IsEmpty) {
                    int start = 0;
                    int length = 0;

                    if (InputContainer != null && InputContainer.LastStartComposition != null) {
                        start = InputContainer.LastStartCompositionOffset;
                        length = InputContainer.LastStartCompositionLength;
                    } else {
                        start = OldSelectionStart;
                        length = OldSelectionLength;
                    }

                    if ((SelectionStart == start && SelectionLength == length) || (InputContainer != null && !InputContainer.IsTextInputProcessed)) {
                        // The XOR restores the selection only when the kind of snapshot matches
                        // the mode. A segment snapshot (index 0 or more) is restored outside
                        // plain-text mode, and a -1 snapshot only inside it; for example, index -1
                        // in plain-text mode gives false ^ true, which is true.
                        if ((__OldSegmentSelectionStart.SegmentIndex >= 0) ^ Segments.IsPlainTextMode) {
                            Segments.SetSelection(__OldSegmentSelectionStart, __OldSegmentSelectionEnd);
                        }
                    }
                }
            }

            // Cleanup runs only after the restoration, because it empties the positions and
            // snapshot used above.
            ClearIMEInputData();

            // Text input arriving while the editor has no fields is reported as invalid input.
            if (!HasFields) {
                OnInvalidInput(new EventArgs());
            }
            if (ActiveField != null && !ActiveField.IsActive) {
                UpdateActiveField(false);
            }

            if (InputContainer != null) {
                // The container's arrange is re-invalidated at Background priority, so it runs
                // after the dispatcher's higher-priority work already in its queue.
                InputContainer.Dispatcher.BeginInvoke(new Action(() => {
                    InputContainer.InvalidateArrange();
                }), DispatcherPriority.Background);
            }
        }

        protected internal override void OnCancelTextInput() {
            base.OnCancelTextInput();
            // Only a segment-based snapshot (index not -1) is restored on cancel; the snapshot is
            // cleared either way.
            if (__OldSegmentSelectionStart != CharPosition.Empty && __OldSegmentSelectionEnd != CharPosition.Empty) {
                if (__OldSegmentSelectionStart.SegmentIndex != -1 && __OldSegmentSelectionEnd.SegmentIndex != -1) {
                    Segments.SetSelection(__OldSegmentSelectionStart, __OldSegmentSelectionEnd);
                    UpdateActiveField(false);
                }
                __OldSegmentSelectionStart = CharPosition.Empty;
                __OldSegmentSelectionEnd = CharPosition.Empty;
            }
            // InputContainer is used here without a null check, so cancel requires a container.
            // Its text and selection are resynced when they drift from the editor.
            if (this.Text != InputContainer.Text) {
                InputContainer.SetText(this.Text);
                InputContainer.SelectInternal(SelectionStart, SelectionLength);
            }
            ClearIMEInputData();
        }

        /// <summary>
        /// Resets all composition state. Formatter flags and field input data are cleared, field
        /// visibility is refreshed, and in plain-text mode the holder's text is resynced with its
        /// segment. Then the composition values, the range fields and the positions are reset, and
        /// each field rechecks focus.
        /// </summary>
        internal void ClearIMEInputData() {
            if (InputContainer != null) {
                InputContainer.InvalidateArrange();
            }
            if (HasFields) {
                foreach (Field field in Fields) {
                    if (field.AlternateTextFormatter != null) {
                        field.AlternateTextFormatter.IsInIMEProcessing = false;
                    }
                    field.ClearInputData();
                }
            }

            UpdateFieldVisibility();

            if (CurrentInputField != null && CurrentInputField.AlternateTextFormatter != null) {
                CurrentInputField.AlternateTextFormatter.IsInIMEProcessing = false;
                if (Segments.IsPlainTextMode) {
                    if (CurrentInputField is AlternateTextContainer container) {
                        if(container._text != container.Segment.Text) {
                            container.TextInternal = container.Segment.Text;
                        }
                    }
                }
            }

            // These reset values make IsInIMEProcessing false, because both composition references
            // become null.
            _compositionSelectionStart = 0;
            _adjustedCompositionOffset = 0;
            _updateCompositionCache = null;
            _startTextCompostion = null;
            _pendingCompositionText = string.Empty;
            _cachedText = string.Empty;

            // The range's fields are cleared before the positions are set to Empty, because the
            // loop reads them; a -1 (plain-text) range skips the loop.
            if (_startInputPosition.SegmentIndex >= 0 && _endInputPosition.SegmentIndex >= 0) {
                for (int index = _startInputPosition.SegmentIndex;
                    index <= _endInputPosition.SegmentIndex && index < Segments.Segments.Count;
                    index++) {
                    Field field = GetField(index);
                    if (field != null) {
                        field.ClearInputData();
                    }
                }
            }
            _startInputPosition = CharPosition.Empty;
            _endInputPosition = CharPosition.Empty;
            _currentInputField = null;

            if (HasFields) {
                foreach (Field field in Fields) {
                    field.ReCheckFocusedRorIME();
                }
            }
        }

        /// <summary>
        /// Start and end are first set from the segment selection so that start comes before end. A
        /// non-empty composition, with a container present, replaces them with its flat offsets
        /// converted through SegmentedText2.BoundaryPolicy.
        /// </summary>
        internal void GetStartAndEndCharPosition(TextCompositionEventArgs e, out CharPosition startPosition, out CharPosition endPosition) {
            FrameworkTextComposition composition = e.TextComposition as FrameworkTextComposition;

            if (Segments.SelectionStart < Segments.SelectionEnd) {
                startPosition = Segments.SelectionStart;
                endPosition = Segments.SelectionEnd;
            } else {
                startPosition = Segments.SelectionEnd;
                endPosition = Segments.SelectionStart;
            }
            
            if (composition != null && UiScope.InputContainer != null && composition.CompositionLength > 0) {
                int compstionStart = composition.CompositionOffset;
                int compstionEnd = compstionStart + composition.CompositionLength;
                startPosition = CharPosition.FromOffset(compstionStart, Segments, SegmentedText2.BoundaryPolicy);
                endPosition = CharPosition.FromOffset(compstionEnd, Segments, SegmentedText2.BoundaryPolicy);
            }
        }

        /// <summary>
        /// 获取字段的下一个Field
        /// </summary>
        internal Field GetNextInputField(Field field) {
            // Returns the first inputable field after the given one. It returns null when there
            // are no fields, when the field is not in Fields, or when no later field can take
            // input.
            if (HasFields) {
                int index = Fields.IndexOf(field);
                if (index != -1) {
                    for (int i = index + 1; i < Fields.Count; i++) {
                        Field nextField = GetField(i);
                        if (nextField != null && nextField.IsInputable) {
                            return nextField;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Three cases: start at the end appends target; a length running past the end replaces the
        /// whole tail; otherwise length characters are replaced. For example, ("abcdef",4,5,"X")
        /// gives "abcdX", ("abc",3,0,"X") gives "abcX", and ("abc",1,0,"X") returns "abc"
        /// unchanged, because length 0 inside the string changes nothing.
        /// </summary>
        internal static string ReplaceString(string src, int start, int length, string target) {
            StringBuilder sb = new StringBuilder(src);
            if (src.Length == start) {
                sb.Insert(start, target);
            } else if (length > (src.Length - start)) {
                sb.Replace(src.Substring(start), target, start, src.Length - start);
            } else {
                if (length > 0) {
                    sb.Replace(src.Substring(start, length), target, start, length);
                }
            }
            return sb.ToString();
        }

        internal virtual void ProcessIMEHomeKey() {
            // Acts only with no modifier or with Ctrl alone. When ToOffset returns -1, the flat
            // offset is rebuilt as the segment's start offset plus the position's offset.
            if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Control) {
                int index = CharPosition.ToOffset(_startInputPosition, Segments);
                if (index == -1) {
                    index = CharPosition.ToOffset(new CharPosition(_startInputPosition.SegmentIndex, 0), Segments) + _startInputPosition.Offset;
                }
                // The composition caret is the container caret minus the input start; for example,
                // container SelectionStart 8 and input start 5 give 3.
                _compositionSelectionStart = InputContainer.SelectionStart - index;
                AutoScroll(true);
                UpdateCaret();
            }
        }

        internal virtual void ProcessIMEEndKey() {
            // Same as Home, but it acts only after at least one composition update has arrived.
            if (_updateCompositionCache != null) {
                if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Control) {
                    int index = CharPosition.ToOffset(_startInputPosition, Segments);
                    if (index == -1) {
                        index = CharPosition.ToOffset(new CharPosition(_startInputPosition.SegmentIndex, 0), Segments) + _startInputPosition.Offset;
                    }
                    _compositionSelectionStart = InputContainer.SelectionStart - index;
                    AutoScroll(true);
                    UpdateCaret();
                }
            }
        }

        internal virtual void ProcessIMERightKey() {
            // The expected container caret is the input start plus the pending prefix length plus
            // the composition caret, minus _adjustedCompositionOffset. When the container reports
            // something else, the composition caret is corrected by the difference before moving.
            int tmpStart = CharPosition.ToOffset(_startInputPosition, Segments) + PendingCompositionText.Length + CompositionSelectionStart;
            if (tmpStart - _adjustedCompositionOffset != InputContainer.SelectionStart) {
                _compositionSelectionStart -= (SelectionStart + CompositionSelectionStart - _adjustedCompositionOffset - InputContainer.SelectionStart);
            }
            // The caret advances one character while it is still inside FullComposition, and stops
            // at its end.
            if (IsInIMEProcessing && CompositionSelectionStart < FullComposition.Length) {
                _compositionSelectionStart++;
                AutoScroll(true);
                UpdateCaret();
            }
        }

        internal virtual void ProcessIMELeftKey() {
            int tmpStart = CharPosition.ToOffset(_startInputPosition, Segments) + PendingCompositionText.Length + CompositionSelectionStart;
            if (tmpStart - _adjustedCompositionOffset != InputContainer.SelectionStart) {
                _compositionSelectionStart -= (SelectionStart + CompositionSelectionStart - _adjustedCompositionOffset - InputContainer.SelectionStart);
            }
            // Moving left stops at the pending prefix length, so the caret cannot enter the part
            // the IME has already finalised.
            if (IsInIMEProcessing && CompositionSelectionStart > PendingCompositionText.Length) {
                _compositionSelectionStart--;
                AutoScroll(true);
                UpdateCaret();
            }
        }

        /// <summary>
        /// Unlike Home and End, this uses the container's CaretIndex and checks no modifier keys.
        /// </summary>
        internal void ProcessIMESpaceKey() {
            int index = CharPosition.ToOffset(_startInputPosition, Segments);
            if (index == -1) {
                index = CharPosition.ToOffset(new CharPosition(_startInputPosition.SegmentIndex, 0), Segments) + _startInputPosition.Offset;
            }
            _compositionSelectionStart = InputContainer.CaretIndex - index;
            AutoScroll(true);
            UpdateCaret();
        }

        #endregion

        internal override void OnKeyboardFocusChanged(KeyboardFocusChangedEventArgs e) {
            base.OnKeyboardFocusChanged(e);
            // On lost focus, the editor remembers whether focus went to a popup owned by UiScope.
            // The flag keeps that value until the next lost-focus event, so the refresh and
            // null-on-lost-focus steps below are skipped while it is true.
            if (e.RoutedEvent == Keyboard.LostKeyboardFocusEvent) {
                UIElement newElement = Keyboard.FocusedElement as UIElement;
                _isLostKeyboardFocusByPopup = newElement != null && DropDownWindow.IsPopupElement(UiScope, newElement);
            }

            if (!_isLostKeyboardFocusByPopup) {
                if (DisplayAlternateTextManager != null)
                    DisplayAlternateTextManager.ClearDisplayAlternateTextVisibility();
                Refresh();
                UpdateSelectionVisual();
                if (HasFields) {
                    foreach(Field curField in Fields) {
                        curField.ProcessSetNullWhenLostKeyboardFocus();
                    }
                }
            }
        }

        internal bool IsInIMEProcessing {
            get {
                if (_updateCompositionCache != null || _startTextCompostion != null) {
                    // Counts as composing only after a composition has started or updated, and
                    // only while the IME is on, not in alphanumeric conversion, not in sentence
                    // mode None, and with keyboard focus inside UiScope.
                    if (InputMethod.Current.ImeState == InputMethodState.On &&
                        InputMethod.Current.ImeConversionMode != System.Windows.Input.ImeConversionModeValues.Alphanumeric &&
                        InputMethod.Current.ImeSentenceMode != System.Windows.Input.ImeSentenceModeValues.None) {
                        return UiScope.IsKeyboardFocusWithin;
                    }
                }
                return false;
            }
        }

        internal virtual void UpdateVisual() {
            // Priority order: display alternate text when UiScope is inactive, no composition is
            // running and the display controller is active; otherwise the helper's alternate text;
            // otherwise the watermark is hidden.
            if (!UiScope.IsActive && DisplayAlternateTextManager != null && !IsInIMEProcessing && DisplayController != null && DisplayController.IsAlternateTextActive) {
                ShowDisplayAlternateText();
            } else if (AlternateTextManager.HelperDigital.IsAlternateTextActive) {
                ShowAlternateText();
            } else {
                HideWatermark();
            }
        }

        internal void HideWatermark() {
            FieldsInputContainer container = InputContainer as FieldsInputContainer;
            if (container != null) {
                // Layout is invalidated and the active field refreshed only when the watermark was
                // shown before this call.
                if (container.ShouldShowAlternateText) {
                    container.ShouldShowAlternateText = false;
                    container.InvalidateMeasure();
                    container.InvalidateArrange();
                    if (UiScope.IsActive) {
                        UpdateActiveField(false);
                    }
                }
            }
        }

        internal void ShowWatermark() {
            FieldsInputContainer container = InputContainer as FieldsInputContainer;
            if (container != null) {
                // Unlike HideWatermark, layout is invalidated again after the state check, so
                // every call requests a new measure and arrange.
                if (!container.ShouldShowAlternateText) {
                    container.ShouldShowAlternateText = true;
                    container.InvalidateMeasure();
                    container.InvalidateArrange();
                    if (UiScope.IsActive) {
                        UpdateActiveField(false);
                    }
                }
                container.InvalidateMeasure();
                container.InvalidateArrange();
            }
        }

        internal virtual void ShowAlternateText() {
            FieldsInputContainer container = InputContainer as FieldsInputContainer;
            AlternateTextDocument segment = Segments as AlternateTextDocument;
            if (container != null && segment.IsAlternateTextActive && segment.IsAlternateTextActive && segment.AlternateTextSource != null) {
                container.WatermarkText = segment.AlternateTextSource.Text;
                container.WatermarkForeground = segment.AlternateTextSource.ForeColor;
                if (container.WatermarkHolder.AlternateTextFormatter != null) {
                    // When HideSelection is false the holder never shows its selection; when it is
                    // true, the holder shows it only while UiScope is inactive.
                    if (!UiScope.HideSelection) {
                        container.WatermarkHolder.AlternateTextFormatter.IsSelectionVisible = false;
                    } else {
                        container.WatermarkHolder.AlternateTextFormatter.IsSelectionVisible = !UiScope.IsActive;
                    }
                }

                // A non-empty selection is copied to the holder's segment using the offsets of the
                // editor's segment positions.
                if (SelectionLength > 0) {
                    container.WatermarkHolder.Segment.SetSelection(Segments.SelectionStart.Offset, Segments.SelectionEnd.Offset);
                }
                ShowWatermark();
            }
        }

        internal virtual void ShowDisplayAlternateText() {
            if (DisplayController != null && !DisplayController.IsEmpty && DisplayController.IsAlternateTextActive) {
                FieldsInputContainer container = InputContainer as FieldsInputContainer;
                if (container != null) {
                    AlternateTextDocument displayController = DisplayController;
                    if (DisplayController != null && DisplayController.IsAlternateTextActive && displayController.AlternateTextSource != null) {
                        // Display alternate text always makes the holder's selection visible, and
                        // a non-empty editor selection is collapsed to 0 in the holder.
                        if (container.WatermarkHolder.AlternateTextFormatter != null) {
                            container.WatermarkHolder.AlternateTextFormatter.IsSelectionVisible = true;
                        }
                        container.WatermarkText = displayController.AlternateTextSource.Text;
                        container.WatermarkForeground = displayController.AlternateTextSource.ForeColor;
                        if (SelectionLength > 0) {
                            container.WatermarkHolder.Segment.SetSelection(0, 0);
                        }

                        ShowWatermark();
                    }
                }
            }
        }
    }
}
