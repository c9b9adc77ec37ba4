/*
 * Connects a field-based masked text editor to the GcMask passed to its constructor and keeps
 * their values in step. Every edit runs as an operation through SegmentsActionExecutor against a
 * MaskedTextBox. After each edit, the after-execute and text-changed hooks compare the box's Value
 * with m_value and push any difference to GcMask through SetValueFromEditor. The static
 * RegisterCommandBindings attaches the Clear, drop-list and apply-recommended-value commands to a
 * handler type, and the static command handlers find the editor from the target element. Value
 * writes go through InsertTextHandler, while MaskText writes go through SetTextHandler and store
 * their result in m_batchlessValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security;
using System.Windows;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Text;
using GrapeCity.Windows.Views;

internal class MaskFieldsEditor : FieldsEditor
{
    /// <summary>
    /// Key for the MaskValueChanged handlers in the base Events list, so this event is stored apart
    /// from the base class's own events.
    /// </summary>
    static readonly object TextChangedEvent = new object();
    /// <summary>
    /// Handler types already passed to RegisterCommandBindings, shared by all instances and guarded
    /// by locking on the list itself.
    /// </summary>
    static List<Type> m_handlersTypeList;

    static MaskFieldsEditor()
    {
        m_handlersTypeList = new List<Type>(4);
    }

    GcMask m_gcMask;
    string m_value = string.Empty;
    /// <summary>
    /// While true, SegmentsActionExecutor_AfterExecuteAction skips coercing
    /// RecommendedValueProperty, so a MaskText write is not treated as a user edit partway through.
    /// </summary>
    bool m_valueTransactionIsActive;
    /// <summary>
    /// Backing flag for ShowPlaceholders.
    /// </summary>
    bool m_curr;
    DisplayController2 m_displayController;
    AlternateTextDisplay m_displayAlternateTextManager;
    /// <summary>
    /// True only while this editor pushes its value into GcMask through SetValueFromEditor, and
    /// read through IsSyncingValue.
    /// </summary>
    bool m_inBatchAction;
    /// <summary>
    /// Result of the last MaskText write: the box's Value after a successful SetTextAcrossSegments,
    /// otherwise an empty string.
    /// </summary>
    string m_batchlessValue;

    bool ValueTransactionIsActive
    {
        get { return m_valueTransactionIsActive; }
        set { m_valueTransactionIsActive = value; }
    }

    internal bool IsSyncingValue
    {
        get { return m_inBatchAction; }
    }

    public override AlternateTextDisplay DisplayAlternateTextManager
    {
        get
        {
            return m_displayAlternateTextManager;
        }
    }

    public override DisplayController2 DisplayController
    {
        get
        {
            return m_displayController;
        }
    }

    public MaskFieldsEditor(GcMask gcMask)
        : base(gcMask)
    {
        this.m_gcMask = gcMask;
        this.m_displayController = new DisplayController2(this);
        this.m_displayAlternateTextManager = new AlternateTextDisplay(this, m_displayController);
    }

    /// <summary>
    /// Redraws only pattern and enumeration fields that already have a segment, and only when the
    /// flag really changes, then moves the caret onto the active field if the UI scope is active.
    /// </summary>
    public bool ShowPlaceholders
    {
        get
        {
            return m_curr;
        }
        set
        {
            if (m_curr != value)
            {
                m_curr = value;
                if (HasFields)
                {
                    foreach (MaskField field in Fields)
                    {
                        if (field is MaskPatternField || field is MaskEnumerationField)
                        {
                            if (field.Segment != null)
                            {
                                field.UpdateDisplay();
                            }
                        }
                    }
                }
                if (UiScope.IsActive && ActiveField != null)
                {
                    UpdateCaretOnField(ActiveField);
                }
            }
        }
    }

    protected virtual bool HasPlaceholderFields
    {
        get { return ShowPlaceholders && Fields.Count > 0; }
    }

    /// <summary>
    /// Getting returns m_batchlessValue, not the current box text, so it reflects only the last
    /// MaskText write. After a write with placeholders shown, pattern and enumeration fields are
    /// redrawn so the placeholders are shown again.
    /// </summary>
    public string MaskText
    {
        get { return m_batchlessValue; }
        set
        {
            m_InvokeValueSetAction(value);
            if (ShowPlaceholders && HasFields)
            {
                foreach (Field field in Fields)
                {
                    if (field is MaskPatternField || field is MaskEnumerationField)
                    {
                        field.UpdateDisplay();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing without fields. A null or empty target clears m_batchlessValue without touching
    /// the segments. Otherwise the write runs under Lock with the transaction flag set, and the
    /// finally block always unlocks and clears the flag, even when the catch swallows an exception.
    /// </summary>
    void m_InvokeValueSetAction(string newValue)
    {
        SetTextHandler handler = new SetTextHandler();
        handler.targetText = newValue;
        handler.owner = this;
        if (!HasFields)
        {
            return;
        }
        if (string.IsNullOrEmpty(handler.targetText))
        {
            this.m_batchlessValue = string.Empty;
            return;
        }
        try
        {
            this.m_valueTransactionIsActive = true;
            SegmentsActionExecutor.Lock();
            SegmentsActionExecutor.Execute(new OperationCallback(handler.ApplyToSegments), true, false);
        } catch
        {
        } finally
        {
            SegmentsActionExecutor.Unlock();
            this.m_valueTransactionIsActive = false;
        }
    }

    /// <summary>
    /// Applies every field's pattern as one operation, then raises KeyExit with CharInput when the
    /// operation did not fail and CanExitOnLastChar allows it. NeedCheckModified is set only for
    /// the length of that operation.
    /// </summary>
    public void TryExitOnLastChar()
    {
        if (HasPlaceholderFields)
        {
            NeedCheckModified = true;
            OperationContext lastTrans = SegmentsActionExecutor.Execute(new OperationCallback(Clear_UndoAction), true, true);
            NeedCheckModified = false;

            // The flag is true when the Fail bit is absent. For example, if every field returns
            // Success, Clear_UndoAction leaves the result unchanged, the flag is true, and the
            // exit is raised.
            bool fail = ((lastTrans.OperationResult & OperationResult.Fail) != OperationResult.Fail);
            if (fail && CanExitOnLastChar)
            {
                OnKeyExit(new KeyExitEventArgs(ExitKey.CharInput));
            }
        }
    }

    /// <summary>
    /// Gets or sets the value of MaskFieldsEditor.
    /// </summary>
    /// <value>The value of MaskFieldsEditor.</value>
    public string Value
    {
        get
        {
            return m_value;
        }
        // Null is stored as an empty string. If ExecValueSetAction throws, GcMask is given back
        // the editor's current Value, and lastTrans stays null, so no pending events are raised.
        // Unlocking happens before the completion step so that it can run its own logic on an
        // unlocked executor.
        set
        {
            if (value == null)
            {
                value = string.Empty;
            }
            OperationContext lastTrans = null;
            SegmentsActionExecutor.Lock();
            try
            {
                lastTrans = ExecValueSetAction(value);
            } catch
            {
                this.m_gcMask.SetValueFromEditor(Value);
            } finally
            {
                SegmentsActionExecutor.Unlock();
            }
            OnSetValueCompleted(lastTrans);
            if (lastTrans != null)
            {
                RaisePendingEvents(lastTrans);
            }
        }
    }

    /// <summary>
    /// Calls the base OnSetTextCompleted directly, so the stop of the alternate-text timers in this
    /// class's override does not run on this path.
    /// </summary>
    void OnSetValueCompleted(OperationContext lastTrans)
    {
        MaskedTextBox segment = Segments as MaskedTextBox;
        if (segment != null && segment.Value != this.m_gcMask.Value)
        {
            this.m_gcMask.SetValueFromEditor(segment.Value);
        }

        base.OnSetTextCompleted(lastTrans);
    }

    /// <summary>
    /// Returns null when the text already equals Value, so setting the same value runs no operation
    /// and raises no events.
    /// </summary>
    OperationContext ExecValueSetAction(string value)
    {
        InsertTextHandler handler = new InsertTextHandler();
        handler.text = value;
        OperationContext lastTrans = null;
        if (handler.text != Value)
        {
            lastTrans = SegmentsActionExecutor.Execute(new OperationCallback(handler.InsertText), true, true);
        }
        return lastTrans;
    }

    /// <summary>
    /// A type already covered by a registered base type is ignored, and registering a base type
    /// after one of its subclasses throws. For example, after registering Derived, registering
    /// Derived again returns at once, but registering Base throws InvalidOperationException. The
    /// command bindings themselves are added outside the lock.
    /// </summary>
    internal static void RegisterCommandBindings(Type richTextHandlerType)
    {
        lock (m_handlersTypeList)
        {
            for (int i = 0; i < m_handlersTypeList.Count; ++i)
            {
                if (m_handlersTypeList[i].IsAssignableFrom(richTextHandlerType))
                    return;
                if (richTextHandlerType.IsAssignableFrom(m_handlersTypeList[i]))
                    throw new InvalidOperationException(SR.GetString("CanNotRegisterCommandHandler", new object[] { m_handlersTypeList[i].Name, richTextHandlerType.Name }));
            }
            m_handlersTypeList.Add(richTextHandlerType);
        }
        // F2 clears, Alt+Up or Alt+Down toggles the drop list of an enumeration field, and
        // Ctrl+Enter applies the recommended value.
        CommandBindingHelper.RegisterClassCommandHandler(richTextHandlerType, FieldsEditingCommands.Clear, Key.F2, ModifierKeys.None,
            OnClearCommandExecuted, OnClearCommandCanExecute);
        CommandBindingHelper.RegisterClassCommandHandler(richTextHandlerType, MaskEnumerationField.DropListCommand, OnDropDownExecuted, OnDropDownCanExecute,
            new InputGesture[] { new KeyGesture(Key.Up, ModifierKeys.Alt), new KeyGesture(Key.Down, ModifierKeys.Alt) });
        CommandBindingHelper.RegisterClassCommandHandler(richTextHandlerType, GcMask.ApplyRecommendedValueCommand, OnApplyValueCommandExecuted, OnApplyValueCommandCanExecute,
            new InputGesture[] { CommandBindingHelper.CreateKeyGesture(Key.Enter, ModifierKeys.Control) });
    }

    /// <summary>
    /// Acts only on an enabled, writable editor that is not composing IME input. If these checks
    /// fail, the event stays unhandled so other handlers can see it.
    /// </summary>
    static void OnApplyValueCommandExecuted(object target, ExecutedRoutedEventArgs args)
    {
        MaskFieldsEditor editor = GetFieldsEditor(target as FrameworkElement) as MaskFieldsEditor;
        if (editor != null && editor.Enabled && !editor.ReadOnly && !editor.IsInIMEProcessing)
        {
            editor.TryExitOnLastChar();
            args.Handled = true;
        }
    }

    /// <summary>
    /// Reports executable only when placeholders are shown, which matches TryExitOnLastChar, since
    /// that method only acts when placeholder fields exist.
    /// </summary>
    static void OnApplyValueCommandCanExecute(object target, CanExecuteRoutedEventArgs args)
    {
        MaskFieldsEditor editor = GetFieldsEditor(target as FrameworkElement) as MaskFieldsEditor;
        if (editor != null && editor.Enabled && !editor.ReadOnly && editor.ShowPlaceholders)
        {
            args.Handled = true;
            args.CanExecute = true;
        }
    }

    /// <summary>
    /// Only an enumeration field can spin here. Any other spinnable field returns false.
    /// </summary>
    internal override bool CanSpin(bool increase)
    {
        MaskEnumerationField enumationField = GetSpinableField() as MaskEnumerationField;
        return enumationField != null && CanSpinField(enumationField, enumationField.SpinIncrement, increase);
    }

    /// <summary>
    /// The direction is folded into the sign of the increment. For example, increment 1 with
    /// increase false becomes -1, which needs SelectedIndex to be above 0. An incomplete field or
    /// infinite spin always allows spinning, and an increment of 0 passes if the index is off
    /// either end.
    /// </summary>
    internal bool CanSpinField(SpinnableField field, int spinIncrement, bool increase)
    {
        MaskEnumerationField enumation = field as MaskEnumerationField;
        if (enumation != null)
        {
            ChoiceSegment enumerationSegment = enumation.Segment as ChoiceSegment;

            spinIncrement = increase ? spinIncrement : -spinIncrement;
            if ((!enumation.IsCompleted) || this.Spin.IsInfinity ||
                (spinIncrement >= 0 && enumerationSegment.SelectedIndex != enumerationSegment.Items.Length - 1) ||
                (spinIncrement <= 0 && enumerationSegment.SelectedIndex != 0))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pushes the box's Value to GcMask when they differ. When the UI scope is inactive, both
    /// alternate-text timers are stopped before the base completion runs.
    /// </summary>
    internal override void OnSetTextCompleted(OperationContext lastTrans)
    {
        MaskedTextBox segment = Segments as MaskedTextBox;
        if (segment != null && segment.Value != m_gcMask.Value)
        {
            m_gcMask.SetValueFromEditor(segment.Value);
        }
        if (!UiScope.IsActive)
        {
            this.AlternateTextManager.StopDisplayingTime();
            this.DisplayAlternateTextManager.StopDisplayingTime();
        }
        base.OnSetTextCompleted(lastTrans);
    }

    /// <summary>
    /// m_value and GcMask are brought up to date before the base raises its pending events, and
    /// MaskValueChanged is raised only after that. GcMask is not written while it is itself setting
    /// its value.
    /// </summary>
    internal override void OnRaisePendingTextChangedEvent(OperationContext oc)
    {
        MaskedTextBox segment = Segments as MaskedTextBox;
        bool changed = (segment != null) && segment.Value != m_value;
        if (changed)
        {
            m_value = segment.Value;
            if (m_gcMask.Value != m_value && !m_gcMask.IsSettingValue)
            {
                m_inBatchAction = true;
                m_gcMask.SetValueFromEditor(m_value);
                m_inBatchAction = false;
            }
        }
        base.OnRaisePendingTextChangedEvent(oc);
        if (changed)
        {
            OnMaskValueChanged(EventArgs.Empty);
        }
    }

    /// <summary>
    /// If GcMask has no FieldSet yet, coercing FieldSetProperty is expected to create one before
    /// FieldsInternal is read.
    /// </summary>
    internal override FieldCollection Fields
    {
        get
        {
            if (m_gcMask.FieldSet == null)
            {
                m_gcMask.CoerceValue(GcMask.FieldSetProperty);
            }
            return m_gcMask.FieldSet.FieldsInternal;
        }
    }

    internal override bool HasFields
    {
        get { return m_gcMask.FieldSet != null && m_gcMask.FieldSet.HasFields; }
    }

    /// <summary>
    /// Each editor gets its own MaskedTextBox as the operation target. Other methods here cast
    /// Segments back to MaskedTextBox to read its Value.
    /// </summary>
    protected override SegmentEditor CreateSegmentsActionExecutor()
    {
        return new SegmentEditor(new MaskedTextBox());
    }

    /// <summary>
    /// The first block runs only for operations that were not canceled and did not fail, and only
    /// when the text changed or change notification was requested. The value sync runs after the
    /// base handler, and only once the executor is unlocked, so nested or locked operations do not
    /// push partial values into GcMask.
    /// </summary>
    protected override void SegmentsActionExecutor_AfterExecuteAction(object sender, OperationEventArgs2 e)
    {
        if (!e.Context.Canceled && (e.Context.OperationResult & OperationResult.Fail) != OperationResult.Fail)
        {
            if (e.Context.NotifyTextChanging || e.Context.OriginalText != Segments.Text)
            {
                if (this.DisplayAlternateTextManager != null)
                {
                    this.DisplayAlternateTextManager.StopDisplayingTime();
                    // While GcMask is inactive, the display controller is reset when empty and
                    // otherwise refreshed, so the inactive display follows the new text.
                    if (!this.m_gcMask.IsActive)
                    {
                        if (this.DisplayController.IsEmpty)
                        {
                            this.DisplayController.ResetValue();
                        } else
                        {
                            this.DisplayController.RefreshValue();
                        }
                    }
                }
                if (!IsInFieldSetTransaction)
                {
                    UpdateFieldText();
                }
            }
        }
        base.SegmentsActionExecutor_AfterExecuteAction(sender, e);
        if (SegmentsActionExecutor.IsUnlocked)
        {
            if (e.Context.NotifyTextChanging || e.Context.OriginalText != Segments.Text)
            {
                string value = (Segments as MaskedTextBox).Value;
                // m_value is updated before the GcMask write so that reentrant change
                // notifications already see the new value. UpdateFieldText runs only when GcMask
                // was actually written.
                if (value != m_value)
                {
                    m_value = value;
                    if (m_gcMask.Value != value && !m_gcMask.IsSettingValue)
                    {
                        m_inBatchAction = true;
                        m_gcMask.SetValueFromEditor(value);
                        m_inBatchAction = false;
                        this.UpdateFieldText();
                    }
                    this.OnMaskValueChanged(e);
                }
            }
        }
        if (!ValueTransactionIsActive)
        {
            UiScope.CoerceValue(GcMask.RecommendedValueProperty);
        }
    }

    /// <summary>
    /// Follows the same order as OnRaisePendingTextChangedEvent: sync m_value and GcMask, run the
    /// base handler, then raise MaskValueChanged only if the value changed.
    /// </summary>
    protected override void SegmentsActionExecutor_TextChanged(object sender, EventArgs e)
    {
        string value = (Segments as MaskedTextBox).Value;

        bool changed = (value != m_value);
        if (changed)
        {
            m_value = value;
            if (m_gcMask.Value != value && !m_gcMask.IsSettingValue)
            {
                m_inBatchAction = true;
                m_gcMask.SetValueFromEditor(value);
                m_inBatchAction = false;
            }
        }
        base.SegmentsActionExecutor_TextChanged(sender, e);

        if (changed)
        {
            OnMaskValueChanged(e);
        }
    }

    /// <summary>
    /// On a clipboard ExternalException the method returns before removing the selection, so the
    /// text stays in place. An empty selection skips the clipboard but still runs the removal
    /// operation.
    /// </summary>
    [SecuritySafeCritical]
    protected internal override void ProcessCut()
    {
        string cutedText = this.Segments.GetSelectedText(ClipContent == ClipContent.ExcludeLiterals);
        if (cutedText != null && cutedText.Length > 0)
        {
            try
            {
                ClipboardHelper.SetData(cutedText, true, 10u, 100);
            } catch (System.Runtime.InteropServices.ExternalException)
            {
                return;
            }
        }

        NeedCheckModified = true;
        SegmentsActionExecutor.Execute(new MaskedTextBox.RemoveSelectionHandler(), false, true, true);
        NeedCheckModified = false;
    }

    /// <summary>
    /// Clipboard failures are swallowed, so a failed copy leaves no visible effect.
    /// </summary>
    [SecuritySafeCritical]
    protected internal override void ProcessCopy()
    {
        string cutedText = this.Segments.GetSelectedText(ClipContent == ClipContent.ExcludeLiterals);
        if (cutedText != null && cutedText.Length > 0)
        {
            try
            {
                ClipboardHelper.SetData(cutedText, true, 10u, 100);
            } catch (System.Runtime.InteropServices.ExternalException)
            {
            }
        }
    }

    /// <summary>
    /// Fills DefaultActiveField only when none is set yet, using the inputable field at GcMask's
    /// DefaultActiveFieldIndex. A missing field leaves it null.
    /// </summary>
    internal override void OnDefaultActiveFieldChanged()
    {
        var oldDefaultActiveField = DefaultActiveField;
        if (oldDefaultActiveField == null)
        {
            GrapeCity.Wpf.SpreadSheet.CellType.Editors.MaskField field = m_gcMask.GetInputableFieldAt(m_gcMask.DefaultActiveFieldIndex);
            if (field != null)
            {
                DefaultActiveField = field;
            }
        }
    }

    /// <summary>
    /// Uses the target itself when it is a drop-down, and otherwise the active field of the editor
    /// that owns the target. The event is always marked handled, even when no drop-down is found or
    /// opening is not allowed.
    /// </summary>
    internal static void OnDropDownExecuted(object target, ExecutedRoutedEventArgs args)
    {
        IDropDown dropdown = target as IDropDown;
        if (dropdown == null)
        {
            FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
            if (editor != null)
            {
                dropdown = editor.ActiveField as IDropDown;
            }
        }

        if (dropdown != null)
        {
            if (dropdown.AllowDropDownOpen)
            {
                dropdown.IsDropDownOpen = !dropdown.IsDropDownOpen;
            }
        }
        args.Handled = true;
    }

    /// <summary>
    /// Leaves arguments that are already handled untouched, so an earlier handler's answer wins.
    /// </summary>
    internal static void OnDropDownCanExecute(object target, CanExecuteRoutedEventArgs args)
    {
        IDropDown dropdown = target as IDropDown;
        if (dropdown == null)
        {
            FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
            if (editor != null)
            {
                dropdown = editor.ActiveField as IDropDown;
            }
        }

        if (!args.Handled)
        {
            if (dropdown != null)
            {
                if (dropdown.AllowDropDownOpen)
                {
                    args.CanExecute = true;
                    args.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Any text change ends the display of alternate text before the base raises the event.
    /// </summary>
    protected override void OnTextChanged(EventArgs e)
    {
        if (DisplayAlternateTextManager != null)
        {
            DisplayAlternateTextManager.StopDisplayingTime();
        }
        base.OnTextChanged(e);
    }

    /// <summary>
    /// With placeholders shown, the recommended value is coerced again and every field is redrawn,
    /// because the new field set can change both.
    /// </summary>
    internal override void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnFieldsCollectionChanged(e);
        if (ShowPlaceholders && HasFields)
        {
            m_gcMask.CoerceValue(GcMask.RecommendedValueProperty);
            foreach (Field field in Fields)
            {
                field.UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// After the base runs, the result is forced to Success. TextChanging is raised with the
    /// current text when it differs from the original, and then the pending events are raised
    /// again, but only once the UI scope is initialized.
    /// </summary>
    protected override void TryRaisePendingEvents(OperationContext oc)
    {
        base.TryRaisePendingEvents(oc);

        if (UiScope.IsInitialized)
        {
            oc.OperationResult = OperationResult.Success;
            if (oc.OriginalText != Text)
            {
                OnTextChanging(new TextChangingEventArgs(false, Text));
            }
            RaisePendingEvents(oc);
        }
    }

    public event EventHandler MaskValueChanged
    {
        add
        {
            base.Events.AddHandler(MaskFieldsEditor.TextChangedEvent, value);
        }
        remove
        {
            base.Events.RemoveHandler(MaskFieldsEditor.TextChangedEvent, value);
        }
    }

    /// <summary>
    /// The handler is read from the Events list at call time, so handlers added or removed during
    /// editing are respected.
    /// </summary>
    protected virtual void OnMaskValueChanged(EventArgs e)
    {
        EventHandler handler = (EventHandler)base.Events[MaskFieldsEditor.TextChangedEvent];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    /// <summary>
    /// Each field can have its own UI element, so invalidating the render scope alone would not
    /// redraw them.
    /// </summary>
    public override void InvalidateRenderScopeVisual()
    {
        base.InvalidateRenderScopeVisual();
        if (HasFields)
        {
            foreach (Field node in Fields)
            {
                if (node.UiElement != null)
                    node.UiElement.InvalidateVisual();
            }
        }
    }

    public override void InvalidateRenderScopeMeasure()
    {
        base.InvalidateRenderScopeMeasure();
        if (HasFields)
        {
            foreach (Field node in Fields)
            {
                if (node.UiElement != null)
                    node.UiElement.InvalidateMeasure();
            }
        }
    }

    /// <summary>
    /// Runs as an operation callback. It clears alternate text first, then applies each pattern or
    /// enumeration field's pattern and ORs the results. For example, Success with one field
    /// returning Fail gives a result other than Success, so the context is marked Fail. The caret
    /// always ends at the last position, whatever the result.
    /// </summary>
    void Clear_UndoAction(OperationTarget target, OperationContext ctx)
    {
        AlternateTextDocument document = target as AlternateTextDocument;
        if (document != null && document.IsAlternateTextActive)
            document.ClearAlternateText();
        var opResult = OperationResult.Success;
        foreach (Field field in Fields)
        {
            MaskPatternField patternField = field as MaskPatternField;
            if (patternField != null)
            {
                opResult |= patternField.ApplyPattern();
            }
            else
            {
                MaskEnumerationField enumField = field as MaskEnumerationField;
                if (enumField != null)
                {
                    opResult |= enumField.ApplyPattern();
                }
            }
        }
        if (opResult != OperationResult.Success)
        {
            ctx.OperationResult = OperationResult.Fail;
        }
        CharPosition position = TextPositionHelper.GetLastPosition(target, true, false);
        target.SetSelection(position, position);
    }

    /// <summary>
    /// Captures the target text and owner so the write can run later as an operation callback.
    /// </summary>
    sealed class SetTextHandler
    {
        public string targetText;
        public MaskFieldsEditor owner;

        /// <summary>
        /// After writing across segments, each pattern field's PatternValue is copied from its
        /// segment buffer. Each enumeration field's PatternValue is set to its text only when its
        /// segment is Full, and to null otherwise.
        /// </summary>
        internal void ApplyToSegments(OperationTarget target, OperationContext ctx)
        {
            MaskedTextBox seg = target as MaskedTextBox;
            if (seg.IsAlternateTextActive)
                seg.ClearAlternateText();
            ctx.OperationResult = seg.SetTextAcrossSegments(targetText);
            if (ctx.OperationResult != OperationResult.Success)
            {
                owner.m_batchlessValue = string.Empty;
            }
            else
            {
                owner.m_batchlessValue = seg.Value;
            }
            foreach (Field field in owner.Fields)
            {
                MaskPatternField patternField = field as MaskPatternField;
                if (patternField != null)
                {
                    MaskedSegment segment = (MaskedSegment)field.Segment;
                    patternField.PatternValue = segment.Buffer.ToString();
                }
                else
                {
                    MaskEnumerationField enumerationField = field as MaskEnumerationField;
                    if (enumerationField != null)
                    {
                        ChoiceSegment enumerationSegment = (ChoiceSegment)enumerationField.Segment;
                        enumerationField.PatternValue = enumerationSegment.Status == SegmentStatus.Full
                            ? enumerationSegment.Text
                            : null;
                    }
                }
            }
            // A write that did not succeed marks the context as failed after the segments and field
            // pattern values are synced. The batchless value and pattern values above are already
            // set by then.
            if (ctx.OperationResult != OperationResult.Success)
            {
                ctx.OperationResult = OperationResult.Fail;
            }
        }
    }

    /// <summary>
    /// Used by the Value setter. Its result is ORed into the context, so flags already set by the
    /// operation are kept.
    /// </summary>
    sealed class InsertTextHandler
    {
        public string text;

        internal void InsertText(OperationTarget target, OperationContext ctx)
        {
            ctx.OperationResult |= (target as MaskedTextBox).SetFormattedText(this.text);
        }
    }
}
