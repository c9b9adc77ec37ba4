/*
 * Runs text edit actions against a segmented document held in an OperationTarget. Each run is
 * wrapped with start and end events that know about nesting, a rolled-back preview that raises a
 * cancelable TextChanging, and result events (InvalidInput, TextChanged, SelectionChanged).
 * Execute goes through CreateContext, ExecuteCore and RaiseResultEvents. BeginOperation and
 * EndOperation split the same flow around edits made by the caller and hold a lock in between, so
 * nested previews and result events are skipped. A single-step undo keeps a baseline snapshot
 * taken through the ISnapable items, ActionRegistry maps action names to types for CreateAction,
 * and OperationEventArgs2 carries the shared context to listeners.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Implements ISnapable itself by snapshotting every item in Snapables, so the editor's whole state
/// can be saved and restored as one unit.
/// </summary>
internal class SegmentEditor : ISnapable, IEditTarget
{
    #region fields

    /// <summary>
    /// _isTextChanging is true only while a TextChanging handler runs; the two canceled flags
    /// record whether the text or the selection changed during that handler, so RaiseTextChanging
    /// can move the context's baseline to the new values.
    /// </summary>
    private bool _isTextChanging = false, _isTextChangedCanceled = false, _isSelectionChangedCanceled = false;

    /// <summary>
    /// Created on first use by the Events property; handlers are stored under the static key
    /// objects below.
    /// </summary>
    private EventHandlerList _events;
    /// <summary>
    /// Each key is a distinct object used only as an identity for EventHandlerList lookups.
    /// </summary>
    private static readonly object EventTextChanged = new object();
    private static readonly object EventTextChanging = new object();
    private static readonly object EventSelectionChanged = new object();
    private static readonly object EventInvalidInput = new object();
    private static readonly object EventActionExecuting = new object();
    private static readonly object EventActionExecuted = new object();
    private static readonly object EventExecutionStarted = new object();
    private static readonly object EventExecutionEnded = new object();

    /// <summary>
    /// Text from before an EndOperation edit; Text returns it while _useOriginalText is set during
    /// ApplyCachedText.
    /// </summary>
    private string _textChangingOriginal = string.Empty;

    /// <summary>
    /// Cleared by MarkTextEdited and by RaiseResultEvents when the text changes, so a handler that
    /// edits the document sees the live text again.
    /// </summary>
    private bool _useOriginalText = false;

    private OperationTarget _segments;

    private ActionRegistry _actionCatalog = new ActionRegistry();

    /// <summary>
    /// Nesting depth of Execute and Begin/EndOperation calls; only the step from 0 to 1 raises
    /// ExecutionStarted, and only the step from 1 to 0 raises ExecutionEnded.
    /// </summary>
    private int _actionChangingCounter = 0;

    /// <summary>
    /// Set through IsEnabled; while false, neither the preview run nor TextChanging happens.
    /// </summary>
    private bool _textChangingEventValid = false;

    /// <summary>
    /// Every item that transactions and SegmentsSnapshot capture; it starts with the document only.
    /// </summary>
    private List<ISnapable> _operationItems;

    /// <summary>
    /// Lock depth; while it is above zero, IsUnlocked is false and previews, TextChanging and
    /// result events are skipped.
    /// </summary>
    private int _suspendCounter = 0;

    /// <summary>
    /// Holds the state that ToggleUndo undid, until the next toggle or the next undoable edit
    /// clears it.
    /// </summary>
    private IUndoState _redoState;

    /// <summary>
    /// Baseline captured by ClearUndo or by enabling undo; ToggleUndo restores it.
    /// </summary>
    private IUndoState _undoState;

    /// <summary>
    /// Set once an edit changed the text after the baseline; ToggleUndo does nothing while it is
    /// false.
    /// </summary>
    private bool _hasPendingUndo = false;

    private bool _enableUndoRedo = false;

    private bool _isUndoing = false;

    /// <summary>
    /// Restored by Redo; it is captured together with the undo baseline, and only ClearSavedState
    /// removes it.
    /// </summary>
    private IUndoState _savedState;

    #endregion fields

    #region events

    /// <summary>
    /// Event raised when the text changed.
    /// </summary>
    public event EventHandler TextChanged { add { Events.AddHandler(EventTextChanged, value); } remove { Events.RemoveHandler(EventTextChanged, value); } }

    /// <summary>
    /// Event raised before the text changes, after the action has been tried out.
    /// </summary>
    public event TextChangingEventHandler TextChanging { add { Events.AddHandler(EventTextChanging, value); } remove { Events.RemoveHandler(EventTextChanging, value); } }

    /// <summary>
    /// Event raised when the selection start or the selection end changed.
    /// </summary>
    public event EventHandler SelectionChanged { add { Events.AddHandler(EventSelectionChanged, value); } remove { Events.RemoveHandler(EventSelectionChanged, value); } }

    /// <summary>
    /// Event raised when an action failed or produced invalid, unprocessed or out of range input.
    /// </summary>
    public event EventHandler InvalidInput { add { Events.AddHandler(EventInvalidInput, value); } remove { Events.RemoveHandler(EventInvalidInput, value); } }

    /// <summary>
    /// Event raised before an action is executed.
    /// </summary>
    internal event EventHandler<OperationEventArgs2> ActionExecuting { add { Events.AddHandler(EventActionExecuting, value); } remove { Events.RemoveHandler(EventActionExecuting, value); } }

    /// <summary>
    /// Event raised after an action is executed.
    /// </summary>
    internal event EventHandler<OperationEventArgs2> ActionExecuted { add { Events.AddHandler(EventActionExecuted, value); } remove { Events.RemoveHandler(EventActionExecuted, value); } }

    /// <summary>
    /// Event raised at the begin of the outermost execution.
    /// </summary>
    internal event EventHandler<OperationEventArgs2> ExecutionStarted { add { Events.AddHandler(EventExecutionStarted, value); } remove { Events.RemoveHandler(EventExecutionStarted, value); } }

    /// <summary>
    /// Event raised at the end of the outermost execution.
    /// </summary>
    internal event EventHandler<OperationEventArgs2> ExecutionEnded { add { Events.AddHandler(EventExecutionEnded, value); } remove { Events.RemoveHandler(EventExecutionEnded, value); } }

    #endregion events

    #region constructor

    /// <summary>
    /// Throws on null and registers the document as the first snapable item; the cast throws
    /// InvalidCastException if the instance does not implement ISnapable.
    /// </summary>
    public SegmentEditor(OperationTarget segments)
    {
        if (null == segments)
        {
            throw new ArgumentNullException(nameof(segments));
        }

        _segments = segments;

        // Any structural change to the segment collection resets the undo baseline through
        // Segments_CollectionChanged.
        segments.Segments.CollectionChanged += Segments_CollectionChanged;

        _operationItems = new List<ISnapable>();
        _operationItems.Add((ISnapable)_segments);
    }

    #endregion constructor

    #region properties

    protected EventHandlerList Events
    {
        get
        {
            if (null == _events)
            {
                _events = new EventHandlerList();
            }

            return _events;
        }
    }

    public OperationTarget Document
    {
        get
        {
            return _segments;
        }
    }

    /// <summary>
    /// Returns the pre-edit text while ApplyCachedText raises TextChanging, so handlers and
    /// CreateContext see the value from before the operation; otherwise it returns the live
    /// document text.
    /// </summary>
    public string Text
    {
        get
        {
            if (_useOriginalText)
            {
                return _textChangingOriginal;
            }
            return Document.Text;
        }
    }

    public bool IsExecuting
    {
        get
        {
            return _actionChangingCounter > 0;
        }
    }

    public bool IsRaisingTextChanging
    {
        get
        {
            return _isTextChanging;
        }
    }

    /// <summary>
    /// Reads false while a TextChanging handler runs, so an Execute started from that handler skips
    /// its own preview and does not raise TextChanging again.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            return !_isTextChanging && _textChangingEventValid;
        }
        set
        {
            _textChangingEventValid = value;
        }
    }

    /// <summary>
    /// True only when every Lock has been matched by an Unlock.
    /// </summary>
    public bool IsUnlocked
    {
        get
        {
            return _suspendCounter == 0;
        }
    }

    public IList<ISnapable> Snapables
    {
        get
        {
            return _operationItems;
        }
    }

    public ActionRegistry ActionTypes
    {
        get
        {
            return this._actionCatalog;
        }
    }

    #endregion properties

    #region method

    #region Execute

    /// <summary>
    /// The callback overloads wrap the callback in an ActionAdapter; flags that are left out
    /// default to true.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext Execute(OperationCallback callback)
    {
        EditAction2 action = new ActionAdapter(callback);

        return Execute(action, true/*Undoable*/, true/*ValidityValidate*/, true);
    }

    public GrapeCity.Windows.Text.OperationContext Execute(OperationCallback callback, bool undoable)
    {
        EditAction2 action = new ActionAdapter(callback);

        return Execute(action, undoable, true/*ValidityValidate*/, true);
    }

    public GrapeCity.Windows.Text.OperationContext Execute(OperationCallback callback, bool undoable, bool validityValidate)
    {
        EditAction2 action = new ActionAdapter(callback);

        return Execute(action, undoable, validityValidate, true);
    }

    public GrapeCity.Windows.Text.OperationContext Execute(OperationCallback callback, bool undoable, bool validityValidate, bool changingEventValidate)
    {
        EditAction2 action = new ActionAdapter(callback);

        return Execute(action, undoable, validityValidate, changingEventValidate);
    }

    /// <summary>
    /// The name-based overloads resolve the action through CreateAction; flags that are left out
    /// default to true.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext Execute(string actionName, object[] parameters)
    {
        return Execute(actionName, parameters, true, true, true);
    }

    public GrapeCity.Windows.Text.OperationContext Execute(string actionName, object[] parameters, bool undoable)
    {
        return Execute(actionName, parameters, undoable, true, true);
    }

    public GrapeCity.Windows.Text.OperationContext Execute(string actionName, object[] parameters, bool undoable, bool validityValidate)
    {
        return Execute(actionName, parameters,undoable, validityValidate, true);
    }

    public GrapeCity.Windows.Text.OperationContext Execute(string actionName, object[] parameters, bool undoable, bool validityValidate, bool changingEventValidate)
    {
        EditAction2 action = CreateAction(actionName, parameters);

        if (null != action)
        {
            return Execute(action, undoable, validityValidate, changingEventValidate);
        }

        // Reached when the name maps to no loadable type, or when the created object is not an
        // EditAction2.
        throw new ArgumentException("Can't create the action according with the specified action name.");
    }

    /// <summary>
    /// Runs one action from start to end and returns its context, which holds the outcome flags,
    /// the cancel state and the pre-edit text and selection. The counter bracket lets calls nest:
    /// an outer Execute sets it to 1 and raises ExecutionStarted, an inner call from a handler
    /// raises it to 2 and back to 1, and only the outer finally returns it to 0 and raises
    /// ExecutionEnded.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext Execute(EditAction2 action, bool undoable, bool validityValidate, bool changingEventValidate)
    {
        // The context is built before anything runs, so its OriginalText and selection are the
        // baseline for every later comparison.
        GrapeCity.Windows.Text.OperationContext context = CreateContext(undoable, validityValidate, changingEventValidate);

        try
        {
            if (_actionChangingCounter <= 0)
            {
                _actionChangingCounter = 1;

                OnExecutionStarted(new OperationEventArgs2(context));
            }
            else
            {
                _actionChangingCounter++;
            }

            ExecuteCore(action, context, undoable,validityValidate);

            // Because && binds tighter than ||, the inner condition reads undoable ||
            // (validityValidate && changingEventValidate). Edits that meet it keep the baseline
            // and mark an undo as pending; any other edit makes the new state the baseline.
            if (UndoEnabled && context.OriginalText != Document.Text)
            {
                if (undoable || validityValidate&& changingEventValidate)
                {
                    _redoState = null;
                    _hasPendingUndo = true;
                }
                else
                {
                    ClearUndo();
                }
            }

            // Result events run after the undo bookkeeping, so listeners already see the updated
            // HasPendingUndo.
            RaiseResultEvents(context);
        }
        finally
        {
            // Runs even when the action throws, so the depth is always lowered again.
            if (_actionChangingCounter <= 1)
            {
                _actionChangingCounter = 0;

                OnExecutionEnded(new OperationEventArgs2(context));
            }
            else
            {
                _actionChangingCounter--;
            }
        }

        return context;
    }

    #endregion Execute

    #region BeginOperation / EndOperation

    /// <summary>
    /// Opens an edit driven by the caller. The context is not undoable and does not take part in
    /// changing-event validation, the depth rises, and Lock is held until EndOperation, so Execute
    /// calls made in between skip previews and result events. Every BeginOperation needs a matching
    /// EndOperation, or the lock and the depth stay raised.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext BeginOperation()
    {
        GrapeCity.Windows.Text.OperationContext context = CreateContext(false, true, false);
        bool locked = false;

        try
        {
            if (_actionChangingCounter <= 0)
            {
                _actionChangingCounter = 1;

                OnExecutionStarted(new OperationEventArgs2(context));
            }
            else
            {
                _actionChangingCounter++;
            }

            Lock();
            locked = true;

            OnActionExecuting(new OperationEventArgs2(context));
        }
        catch
        {
            // On failure the lock and the depth are rolled back before the exception is rethrown,
            // so no EndOperation is needed.
            if (locked)
            {
                Unlock();
            }

            if (_actionChangingCounter <= 1)
            {
                _actionChangingCounter = 0;

                OnExecutionEnded(new OperationEventArgs2(context));
            }
            else
            {
                _actionChangingCounter--;
            }
            throw;
        }

        return context;
    }

    /// <summary>
    /// Closes a BeginOperation. A text change resets the undo baseline, the lock is released, and
    /// TextChanging is raised with Text reporting the pre-edit value through ApplyCachedText. The
    /// change has already been applied at that point, so a cancel only marks the context. Result
    /// events then compare against the context's OriginalText.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext EndOperation(OperationContext context)
    {
        try
        {
            OnActionExecuted(new OperationEventArgs2(context));

            if (UndoEnabled && context.OriginalText != Document.Text)
            {
                ClearUndo();
            }

            // Unlock must come before ApplyCachedText and RaiseResultEvents, because both return
            // early while the editor is locked.
            Unlock();

            ApplyCachedText(Document.Text, context);

            RaiseResultEvents(context);
        }
        finally
        {
            if (_actionChangingCounter <= 1)
            {
                _actionChangingCounter = 0;

                OnExecutionEnded(new OperationEventArgs2(context));
            }
            else
            {
                _actionChangingCounter--;
            }
        }

        return context;
    }

    /// <summary>
    /// Runs the given action on the document, then closes the operation the same way as the
    /// overload that takes only the context.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext EndOperation(OperationCallback callback, OperationContext context)
    {
        EditAction2 action = new ActionAdapter(callback);

        return EndOperation(action, context);
    }

    public GrapeCity.Windows.Text.OperationContext EndOperation(string actionName, object[] parameters, OperationContext context)
    {
        EditAction2 action = CreateAction(actionName, parameters);

        if (null != action)
        {
            return EndOperation(action, context);
        }

        throw new ArgumentException("Can't create the action according with the specified action name.");
    }

    /// <summary>
    /// The action runs directly on the document while the lock from BeginOperation is still held,
    /// with no transaction and no ActionExecuting; ActionExecuted follows it.
    /// </summary>
    public GrapeCity.Windows.Text.OperationContext EndOperation(EditAction2 action, OperationContext context)
    {
        try
        {
            action.Execute(Document, context);

            OnActionExecuted(new OperationEventArgs2(context));

            if (UndoEnabled && context.OriginalText != Document.Text)
            {
                ClearUndo();
            }

            Unlock();

            ApplyCachedText(Document.Text, context);

            RaiseResultEvents(context);
        }
        finally
        {
            if (_actionChangingCounter <= 1)
            {
                _actionChangingCounter = 0;

                OnExecutionEnded(new OperationEventArgs2(context));
            }
            else
            {
                _actionChangingCounter--;
            }
        }

        return context;
    }

    #endregion BeginOperation / EndOperation

    /// <summary>
    /// When the editor is unlocked, validation is requested and IsEnabled is true, the action first
    /// runs as a rolled-back preview that may raise TextChanging. A cancel or Fail from that
    /// preview stops here and leaves the document untouched. Otherwise the action runs for real,
    /// inside a transaction when it is undoable.
    /// </summary>
    protected virtual void ExecuteCore(EditAction2 action, GrapeCity.Windows.Text.OperationContext context, bool undoable,bool validityValidate)
    {
        if (IsUnlocked && validityValidate && IsEnabled)
        {
            ExecuteInTransaction(action, context);

            // Example: a TextChanging handler cancels and the context allows canceling, so
            // context.Canceled is true and the real run is skipped.
            if (context.Canceled || (context.OperationResult & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail)
            {
                return;
            }
        }

        if (undoable)
        {
            // The transaction snapshots every Snapables item before the run, so a failed or
            // canceled run can restore all of them.
            GrapeCity.Windows.Text.Transaction transaction = new GrapeCity.Windows.Text.Transaction(Snapables);

            // Segment events stay suspended for the whole run and resume in finally, also when the
            // action throws.
            Document.Segments.SuspendEvents();

            try
            {
                OnActionExecuting(new OperationEventArgs2(context));

                action.Execute(Document, context);

                OnActionExecuted(new OperationEventArgs2(context));

                if (context.Canceled || (context.OperationResult & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail)
                {
                    transaction.Rollback();
                }
                else
                {
                    transaction.Commit();
                }
            }
            catch
            {
                // The context is marked as failed before the rollback and the rethrow, so the
                // caller's context reflects the exception.
                context.OperationResult |= GrapeCity.Windows.Text.OperationResult.Fail;
                transaction.Rollback();
                throw;
            }
            finally
            {
                Document.Segments.ResumeEvents();
            }
        }
        else
        {
            // A run that is not undoable has no rollback; whatever the action changed stays, even
            // if it reports Fail.
            OnActionExecuting(new OperationEventArgs2(context));

            action.Execute(Document, context);

            OnActionExecuted(new OperationEventArgs2(context));
        }
    }

    /// <summary>
    /// Runs the callback on the document only to learn the resulting text, then always rolls back.
    /// It returns string.Empty on a cancel or Fail; otherwise it raises TextChanging with the
    /// previewed text and returns that text. Unlike the EditAction2 overload, the action writes its
    /// flags straight onto the given context.
    /// </summary>
    internal virtual string ExecuteInTransaction(OperationCallback callback, GrapeCity.Windows.Text.OperationContext context )
    {
        EditAction2 action = new ActionAdapter(callback);

        GrapeCity.Windows.Text.Transaction transaction = new GrapeCity.Windows.Text.Transaction(Snapables);

        string text = context.OriginalText;
        // The main segment events stay suspended until the using block ends, which is after the
        // rollback in finally.
        using (Document.Segments.SuspendMainEvents())
        {
            try
            {
                OnActionExecuting(new OperationEventArgs2(context));

                action.Execute(Document, context);

                OnActionExecuted(new OperationEventArgs2(context));
                
                text = Document.Text;
            }
            catch
            {
                context.OperationResult |= GrapeCity.Windows.Text.OperationResult.Fail;
                throw;
            }
            finally
            {
                // The rollback runs on success too, so the preview never leaves changes behind.
                transaction.Rollback();
            }
        }

        if (context.Canceled || (context.OperationResult & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail)
        {
            return string.Empty;
        }

        RaiseTextChanging(text, context);

        return text;
    }

    /// <summary>
    /// Lets code that edits the document from a TextChanging handler report the edit:
    /// RaiseTextChanging then moves the context's text baseline, and Text stops returning the
    /// cached original.
    /// </summary>
    internal void MarkTextEdited()
    {
        if (_isTextChanging)
        {
            _isTextChangedCanceled = true;
        }

        _useOriginalText = false;
    }

    /// <summary>
    /// Same as MarkTextEdited, but for the selection; RaiseTextChanging then takes the current
    /// selection as the context's baseline.
    /// </summary>
    internal void MarkSelectionEdited()
    {
        if (_isTextChanging)
        {
            _isSelectionChangedCanceled = true;
        }
    }

    /// <summary>
    /// Dry run of an action. It executes the action on a clone of the context, captures the
    /// resulting text, restores every snapable item and resumes events. Only a cancel or Fail is
    /// copied back to the real context; other flags set during the preview are dropped.
    /// </summary>
    protected virtual void ExecuteInTransaction(EditAction2 action, GrapeCity.Windows.Text.OperationContext context)
    {
        GrapeCity.Windows.Text.Transaction transaction = new GrapeCity.Windows.Text.Transaction(Snapables);

        Document.Segments.SuspendEvents();

        string text = context.OriginalText;
        // Cloning keeps the preview's results out of the real context that the action uses when it
        // runs for real.
        GrapeCity.Windows.Text.OperationContext previewContext = (GrapeCity.Windows.Text.OperationContext)context.Clone();

        try
        {
            OnActionExecuting(new OperationEventArgs2(previewContext));

            action.Execute(Document, previewContext);

            OnActionExecuted(new OperationEventArgs2(previewContext));

            text = Document.Text;
        }
        catch
        {
            previewContext.OperationResult |= GrapeCity.Windows.Text.OperationResult.Fail;
            throw;
        }
        finally
        {
            transaction.Rollback();
            Document.Segments.ResumeEvents();
        }

        if (previewContext.Canceled || (previewContext.OperationResult & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail)
        {
            context.Canceled = previewContext.Canceled;
            context.OperationResult = previewContext.OperationResult;
            return;
        }

        // TextChanging is raised after the rollback, so handlers see the old document while the
        // proposed text travels in the event args.
        RaiseTextChanging(text, context);
    }

    /// <summary>
    /// Raises TextChanging only when the editor is unlocked and enabled and the proposed text
    /// differs from the context's OriginalText. While the handler runs, IsEnabled is false, and
    /// edits made by the handler set the canceled flags. After the handler returns, the context
    /// baseline moves to the current text or selection, so RaiseResultEvents treats the handler's
    /// own edits as part of the original state.
    /// </summary>
    protected virtual void RaiseTextChanging(string text, GrapeCity.Windows.Text.OperationContext context)
    {
        if (!IsUnlocked || !IsEnabled)
        {
            return;
        }

        if (text != context.OriginalText)
        {
            TextChangingEventArgs validityEventArgs = new TextChangingEventArgs(false, text);
            try
            {
                _isTextChanging = true;
                _isTextChangedCanceled =_isSelectionChangedCanceled= false;

                OnTextChanging(validityEventArgs);

                if (_isTextChangedCanceled)
                {
                    context.OriginalText = Text;
                }
                if (_isSelectionChangedCanceled)
                {
                    context.OriginalSelectionStart = Document.SelectionStart;
                    context.OriginalSelectionEnd = Document.SelectionEnd;
                }
            }
            finally
            {
                _isTextChangedCanceled = false;
                _isSelectionChangedCanceled = false;
                _isTextChanging = false;

                // A cancel takes effect only when the context allows it. It is read in finally, so
                // it is applied even if a handler throws.
                if (validityEventArgs.Cancel && context.CanCanceled)
                {
                    context.Canceled = true;
                }
            }
        }
    }

    /// <summary>
    /// Skipped while the editor is locked. InvalidInput fires when the result has HasInvalid, Fail
    /// or HasUnprocessedInput, and the bound flags are added to its options only in that case.
    /// TextChanged and SelectionChanged fire when the document differs from the context's baseline.
    /// </summary>
    protected virtual void RaiseResultEvents(OperationContext context)
    {
        if (!IsUnlocked)
        {
            return;
        }

        // Raise the InvalidInput event
        GrapeCity.Windows.Text.OperationResult result = context.OperationResult;
        if ((result & GrapeCity.Windows.Text.OperationResult.HasInvalid) == GrapeCity.Windows.Text.OperationResult.HasInvalid || (result & GrapeCity.Windows.Text.OperationResult.Fail) == GrapeCity.Windows.Text.OperationResult.Fail||(result & OperationResult.HasUnprocessedInput) == OperationResult.HasUnprocessedInput)
        {
            // Example: HasInvalid | LessThanLowerBound gives Second | Third, LessThanLowerBound
            // alone raises nothing, and Fail alone raises InvalidInput with None.
            EditOptions action = EditOptions.None;

            if ((result & GrapeCity.Windows.Text.OperationResult.HasInvalid) == GrapeCity.Windows.Text.OperationResult.HasInvalid)
            {
                action |= EditOptions.Second;
            }

            if ((result & GrapeCity.Windows.Text.OperationResult.HasUnprocessedInput) == GrapeCity.Windows.Text.OperationResult.HasUnprocessedInput)
            {
                action |= EditOptions.First;
            }

            if ((result & GrapeCity.Windows.Text.OperationResult.LessThanLowerBound) == GrapeCity.Windows.Text.OperationResult.LessThanLowerBound)
            {
                action |= EditOptions.Third;
            }

            if ((result & GrapeCity.Windows.Text.OperationResult.GreaterThanUpperBound) == GrapeCity.Windows.Text.OperationResult.GreaterThanUpperBound)
            {
                action |= EditOptions.Fourth;
            }

            OnInvalidInput(new ContextEventArgs(action));
        }

        if (Document.Text != context.OriginalText)
        {
            // A change seen here while a TextChanging handler is running counts as an edit made by
            // that handler, just as with MarkTextEdited.
            if (_isTextChanging)
            {
                _isTextChangedCanceled = true;
            }

            _useOriginalText = false;

            OnTextChanged(EventArgs.Empty);
        }

        if (Document.SelectionStart != context.OriginalSelectionStart || Document.SelectionEnd != context.OriginalSelectionEnd)
        {
            if (_isTextChanging)
            {
                _isSelectionChangedCanceled = true;
            }

            OnSelectionChanged(EventArgs.Empty);
        }

    }

    /// <summary>
    /// Raises TextChanging for an edit that has already been applied, while Text temporarily
    /// returns the context's original, so handlers can see both the text before and the text after.
    /// The cache is cleared in finally, so Text returns the live document again even if a handler
    /// throws.
    /// </summary>
    protected virtual void ApplyCachedText(string text, GrapeCity.Windows.Text.OperationContext context)
    {
        if (!IsUnlocked || !IsEnabled)
        {
            return;
        }

        try
        {
            _textChangingOriginal = context.OriginalText;

            _useOriginalText = true;

            RaiseTextChanging(text, context);
        }
        finally
        {
            _useOriginalText = false;
            _textChangingOriginal = string.Empty;
        }
    }

    #endregion method

    #region helper methods

    /// <summary>
    /// The handler is looked up in the EventHandlerList on each call; if none is registered,
    /// nothing happens.
    /// </summary>
    protected virtual void OnTextChanging(TextChangingEventArgs e)
    {
        TextChangingEventHandler handler = (TextChangingEventHandler)Events[EventTextChanging];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected virtual void OnTextChanged(EventArgs e)
    {
        EventHandler handler = (EventHandler)Events[EventTextChanged];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected virtual void OnInvalidInput(EventArgs e)
    {
        EventHandler handler = (EventHandler)Events[EventInvalidInput];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected virtual void OnSelectionChanged(EventArgs e)
    {
        EventHandler handler = (EventHandler)Events[EventSelectionChanged];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected void OnActionExecuting(OperationEventArgs2 e)
    {
        EventHandler<OperationEventArgs2> handler = (EventHandler<OperationEventArgs2>)Events[EventActionExecuting];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected void OnActionExecuted(OperationEventArgs2 e)
    {
        EventHandler<OperationEventArgs2> handler = (EventHandler<OperationEventArgs2>)Events[EventActionExecuted];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected void OnExecutionStarted(OperationEventArgs2 e)
    {
        EventHandler<OperationEventArgs2> handler = (EventHandler<OperationEventArgs2>)Events[EventExecutionStarted];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected void OnExecutionEnded(OperationEventArgs2 e)
    {
        EventHandler<OperationEventArgs2> handler = (EventHandler<OperationEventArgs2>)Events[EventExecutionEnded];
        if (handler != null)
        {
            handler(this, e);
        }
    }

    /// <summary>
    /// Uses Text, so a context created inside ApplyCachedText takes the cached pre-edit text as its
    /// original.
    /// </summary>
    public OperationContext CreateContext(bool undoable, bool validityValidate, bool changingEventValidate)
    {
        return new OperationContext(Text, Document.SelectionStart, Document.SelectionEnd, undoable, validityValidate, changingEventValidate);
    }

    /// <summary>
    /// Looks the name up in the registry first, then as a type name through Type.GetType, which
    /// does not throw here and is case-sensitive; the instance is built with the constructor that
    /// matches the parameters. Returns null when no type is found or the instance is not an
    /// EditAction2, while Activator errors such as a missing matching constructor propagate.
    /// </summary>
    public EditAction2 CreateAction(string actionName, object[] parameters)
    {
        if (string.IsNullOrEmpty(actionName))
        {
            throw new ArgumentNullException(nameof(actionName));
        }

        Type actionType = null;

        // Retrieve Type according with the action name.
        if (!this._actionCatalog.TryGetValue(actionName, out actionType))
        {
            actionType = Type.GetType(actionName, false, false);
        }

        if (null != actionType)
        {
            return Activator.CreateInstance(actionType, parameters) as EditAction2;
        }

        return null;
    }

    private void Segments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        ClearUndo();
    }

    public void Lock()
    {
        _suspendCounter++;
    }

    /// <summary>
    /// Never goes below zero, so an extra Unlock is ignored.
    /// </summary>
    public void Unlock()
    {
        if (_suspendCounter > 0)
        {
            _suspendCounter--;
        }

    }

    /// <summary>
    /// The ISnapable members map onto SaveState and RestoreState.
    /// </summary>
    public object CreateSnapshot() => SaveState();
    public void RestoreSnapshot(object snapshot) => RestoreState(snapshot);

    public object SaveState()
    {
        return new SegmentsSnapshot(this);
    }

    /// <summary>
    /// Null is ignored, and a snapshot that is not a SegmentsSnapshot only locks and unlocks.
    /// Restoring under Lock keeps result events and TextChanging quiet while the items change.
    /// </summary>
    public void RestoreState(object snapshot)
    {
        if (null == snapshot)
        {
            return;
        }

        Lock();

        SegmentsSnapshot segmentsSnapshot = snapshot as SegmentsSnapshot;
        if (null != segmentsSnapshot)
        {
            foreach (KeyValuePair<ISnapable, object> pair in segmentsSnapshot.States)
            {
                pair.Key.RestoreState(pair.Value);
            }
        }

        Unlock();
    }

    /// <summary>
    /// The getter wraps a clone of a fresh snapshot in a StateItem with an empty label; the setter
    /// applies only SegmentsSnapshot states and restores a clone of them. Clone uses
    /// MemberwiseClone, so the clone shares the same dictionary of saved item states.
    /// </summary>
    public IUndoState CurrentState
    {
        get
        {
            return new StateItem(((SegmentsSnapshot)SaveState()).Clone(), string.Empty);
        }
        set
        {
            if (value.State is SegmentsSnapshot)
            {
                RestoreState(((SegmentsSnapshot)value.State).Clone());
            }
        }
    }

    /// <summary>
    /// Swaps between the undo baseline and the state from before the last undo, inside
    /// Begin/EndOperation so listeners get result events. Example: after an edit, the first call
    /// stores the edited state in _redoState and restores the baseline; the second call restores
    /// the edited state and clears _redoState. _isUndoing makes UndoEnabled false, so EndOperation
    /// keeps the baseline.
    /// </summary>
    public void ToggleUndo()
    {
        if (HasPendingUndo)
        {
            _isUndoing = true;
            GrapeCity.Windows.Text.OperationContext context = BeginOperation();
            if (_redoState == null)
            {
                _redoState = this.CurrentState;
                this.CurrentState = _undoState;
                ((SegmentedText2)(object)Document).ResetSelection();
            }
            else
            {
                this.CurrentState = _redoState;
                _redoState = null;
            }
            EndOperation(context);
            _isUndoing = false;
        }
    }

    /// <summary>
    /// Makes the current state the new baseline for both undo and Redo and drops any pending undo;
    /// does nothing while undo is disabled or an undo is running.
    /// </summary>
    public void ClearUndo()
    {
        if (UndoEnabled)
        {
            _savedState = CurrentState;
            _undoState = CurrentState;
            _redoState = null;
            _hasPendingUndo = false;
        }
    }

    public bool HasPendingUndo
    {
        get
        {
            return _hasPendingUndo;
        }
    }

    /// <summary>
    /// Reports false during ToggleUndo. Enabling captures the current state as the baseline;
    /// disabling drops undo and redo but keeps _savedState.
    /// </summary>
    public bool UndoEnabled
    {
        get
        {
            if (IsUndoing)
            {
                return false;
            }
            return _enableUndoRedo;
        }
        set
        {
            if (_enableUndoRedo != value)
            {
                _enableUndoRedo = value;
                if (value)
                {
                    _savedState = CurrentState;
                    _undoState = CurrentState;
                    _redoState = null;
                    _hasPendingUndo = false;
                }
                else
                {
                    _undoState = null;
                    _redoState = null;
                    _hasPendingUndo = false;
                }
            }
        }
    }

    public bool IsUndoing
    {
        get
        {
            return _isUndoing;
        }
    }

    /// <summary>
    /// Restores the state stored by ClearUndo or by enabling undo, if one exists. Because
    /// _isUndoing stays false, a text change makes EndOperation call ClearUndo, which takes the
    /// restored state as the new baseline.
    /// </summary>
    public void Redo()
    {
        GrapeCity.Windows.Text.OperationContext context = BeginOperation();
        if (_savedState != null)
        {
            this.CurrentState = _savedState;
            ((SegmentedText2)(object)Document).ResetSelection();
        }
        EndOperation(context);
    }

    /// <summary>
    /// After this, Redo only opens and closes an empty operation until the next baseline is taken.
    /// </summary>
    public void ClearSavedState()
    {
        _savedState = null;
    }

    #endregion helper methods

    /// <summary>
    /// Saves the state of each Snapables item when it is constructed, keyed by the item;
    /// RestoreState hands each saved value back to its item.
    /// </summary>
    protected internal class SegmentsSnapshot : ICloneable
    {
        private Dictionary<ISnapable, object> _states;

        public SegmentsSnapshot(SegmentEditor editor)
        {
            if (null == editor)
            {
                throw new ArgumentNullException("segmentsActionExecutor");
            }

            _states = new Dictionary<ISnapable, object>();
            foreach (ISnapable item in editor.Snapables)
            {
                // Dictionary.Add throws if the same item appears twice in Snapables.
                _states.Add(item, item.SaveState());
            }
        }

        internal Dictionary<ISnapable, object> States
        {
            get
            {
                return _states;
            }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public bool SetSegmentInputPosition { get; set; }
    public void SuspendInputPosition() { }
    public void ResumeInputPosition() { }
    public GrapeCity.Windows.Text.OperationContext ExecuteAction(OperationCallback callback, bool undoable, bool validityValidate) => Execute(callback, undoable, validityValidate);
    public GrapeCity.Windows.Text.OperationContext ExecuteAction(OperationCallback callback, bool undoable, bool validityValidate, bool changingEventValidate) => Execute(callback, undoable, validityValidate, changingEventValidate);
    public GrapeCity.Windows.Text.OperationContext ExecuteAction(string actionName, object[] parameters, bool undoable, bool validityValidate) => Execute(actionName, parameters, undoable, validityValidate);
    public GrapeCity.Windows.Text.OperationContext ApplyAction(string actionName, object[] parameters, bool undoable, bool validityValidate) => Execute(actionName, parameters, undoable, validityValidate);
    public bool ExecuteIsInitiatedByUserAction { get; set; }
    public void ApplyUndo() { }
    public void m_akf() { }
    public object m_ajy() => default!;
    public void m_akg() { }
    public bool Reseting { get; set; }
    public void m_ajz(global::System.Action arg0, object state) { }
}
/// <summary>
/// Default map from action names to types used by CreateAction; as a Dictionary it can be extended,
/// and Add throws on a duplicate name.
/// </summary>
internal class ActionRegistry : Dictionary<string, Type>
{
    public ActionRegistry()
    {
        Add(ShowLiteralsActionKey, typeof(ActionTextNotifier));

        Add(InsertActionKey, typeof(InsertAction));
        Add(RemoveActionKey, typeof(RemoveAction));
        Add(ReplaceActionKey, typeof(ReplaceAction));
        Add(SetTextActionKey, typeof(SetTextAction));

        Add(ClearActionKey, typeof(ClearAction));
        
        Add(DeleteLeftActionKey, typeof(DeleteLeftAction));
        Add(DeleteLeftWordActionKey, typeof(DeleteLeftWordAction));
        Add(DeleteRightActionKey, typeof(DeleteRightAction));
        Add(DeleteRightWordActionKey, typeof(DeleteRightWordAction));

        Add(SelectActionKey, typeof(SelectAction));
        Add(CaretLeftActionKey, typeof(CaretLeftAction));
        Add(ShiftCaretLeftActionKey, typeof(ShiftCaretLeftAction));
        Add(WordLeftActionKey, typeof(WordLeftAction));
        Add(ShiftWordLeftActionKey, typeof(ShiftWordLeftAction));
        Add(CaretRightActionKey, typeof(CaretRightAction));
        Add(ShiftCaretRightActionKey, typeof(ShiftCaretRightAction));
        Add(WordRightActionKey, typeof(WordRightAction));
        Add(ShiftWordRightActionKey, typeof(ShiftWordRightAction));

        Add(MoveToStartActionKey, typeof(MoveToStartAction));
        Add(SelectToStartActionKey, typeof(SelectToStartAction));
        Add(MoveToFirstActionKey, typeof(MoveToFirstAction));
        Add(SelectToFirstActionKey, typeof(ExtendSelectionToLineStart));

        Add(MoveToEndActionKey, typeof(MoveCaretToLineEnd));
        Add(SelectToEndActionKey, typeof(ExtendSelectionToLineEnd));
        Add(MoveToLastActionKey, typeof(MoveCaretToDocumentEnd));
        Add(SelectToLastActionKey, typeof(ExtendSelectionToDocumentEnd));

        Add(SelectWordActionKey,typeof(SelectSegmentCommand));
        Add(SelectAllActionKey, typeof(SelectAllCommand));
    }

    /// <summary>
    /// The key strings are what callers pass as actionName to Execute and EndOperation.
    /// </summary>
    public readonly static string ShowLiteralsActionKey = "ShowLiteralsAction";

    public readonly static string InsertActionKey = "InsertAction";
    public readonly static string RemoveActionKey = "RemoveAction";
    public readonly static string ReplaceActionKey = "ReplaceAction";
    public readonly static string SetTextActionKey = "SetTextAction";
    public readonly static string ClearActionKey = "ClearAction";

    public readonly static string DeleteLeftActionKey = "DeleteLeftAction";
    public readonly static string DeleteLeftWordActionKey = "DeleteLeftWordAction";
    public readonly static string DeleteRightActionKey = "DeleteRightAction";
    public readonly static string DeleteRightWordActionKey = "DeleteRightWordAction";

    public readonly static string SelectActionKey = "SelectAction";
    public readonly static string CaretLeftActionKey = "CaretLeftAction";
    public readonly static string ShiftCaretLeftActionKey = "ShiftCaretLeftAction";
    public readonly static string WordLeftActionKey = "WordLeftAction";
    public readonly static string ShiftWordLeftActionKey = "ShiftWordLeftAction";
    public readonly static string CaretRightActionKey = "CaretRightAction";
    public readonly static string ShiftCaretRightActionKey = "ShiftCaretRightAction";
    public readonly static string WordRightActionKey = "WordRightAction";
    public readonly static string ShiftWordRightActionKey = "ShiftWordRightAction";

    public readonly static string MoveToStartActionKey = "MoveToStartAction";
    public readonly static string SelectToStartActionKey = "SelectToStartAction";
    public readonly static string MoveToFirstActionKey = "MoveToFirstAction";
    public readonly static string SelectToFirstActionKey = "SelectToFirstAction";

    public readonly static string MoveToEndActionKey = "MoveToEndAction";
    public readonly static string SelectToEndActionKey = "SelectToEndAction";
    public readonly static string MoveToLastActionKey = "MoveToLastAction";
    public readonly static string SelectToLastActionKey = "SelectToLastAction";

    public readonly static string SelectWordActionKey = "SelectWordAction";
    public readonly static string SelectAllActionKey = "SelectAllAction";

    public static readonly string ShiftCaretDownActionKey = "ShiftCaretDownAction";
}
/// <summary>
/// Carries the editor's shared context, so listeners read and change the same object the editor
/// uses; a null context is rejected with ArgumentNullException.
/// </summary>
internal class OperationEventArgs2 : EventArgs
{
    private OperationContext _context;

    public OperationEventArgs2(GrapeCity.Windows.Text.OperationContext context)
    {
        if (null == context)
        {
            throw new ArgumentNullException("operationContext");
        }

        _context = context;
    }

    public GrapeCity.Windows.Text.OperationContext Context 
    {
        get
        {
            return _context;
        }
    }
}
