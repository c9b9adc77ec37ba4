/*
 * Extends the segmented text editor with two flags that it pushes onto its segments. IsLocked sets
 * IsRequired on numeric and item-list segments, and IsHidden sets RequiresFullValue on date and
 * item-list segments. Existing segments are updated when a flag changes, and ApplySegmentSettings
 * applies the same flags to each segment the base class configures. Insertions report through the
 * OperationCompleted event, whose handlers can adjust the returned result, and snapshots carry
 * both flags alongside the base state.
 */
using System;

internal class SegmentedText : SegmentedText2
{
  /// <summary>
  /// Starts true, so segments configured before any change are marked required.
  /// </summary>
  private bool _locked = true;
  private bool _hidden;
  private EventHandler<OperationEventArgs> _operationCompleted;

  public bool IsLocked
  {
    get
    {
      return this._locked;
    }
    set
    {
      if (this._locked == value)
        return;
      this._locked = value;
      // Only segments of the two listed types are touched; other segment kinds keep their
      // settings.
      foreach (GrapeCity.Windows.Text.ISegment segment in this.Segments)
      {
        NumericSegment numericSegment = segment as NumericSegment;
        if (numericSegment != null)
        {
          numericSegment.IsRequired = value;
        }
        else
        {
          ItemListSegment itemListSegment = segment as ItemListSegment;
          if (itemListSegment != null)
            itemListSegment.IsRequired = value;
        }
      }
      // Reached only when the value actually changes, after every matching segment has its new
      // flag.
      this.ClampSelection();
    }
  }

  public bool IsHidden
  {
    get
    {
      return this._hidden;
    }
    set
    {
      if (this._hidden == value)
        return;
      this._hidden = value;
      foreach (GrapeCity.Windows.Text.ISegment segment in this.Segments)
      {
        DateDefaults dateSegment = segment as DateDefaults;
        if (dateSegment != null)
        {
          dateSegment.RequiresFullValue = value;
        }
        else
        {
          ItemListSegment itemListSegment = segment as ItemListSegment;
          if (itemListSegment != null)
            itemListSegment.RequiresFullValue = value;
        }
      }
    }
  }

  public override void Clear()
  {
    base.Clear();
    // The caret is repositioned only when hidden and not in plain-text mode.
    if (!this.IsHidden || this.IsPlainTextMode)
      return;
    int segment = this.Segments.FindIndex<GrapeCity.Windows.Text.ISegment>(0, SegmentedText2.IsFocusableSegment);
    if (segment == -1)
      return;
    // Places a collapsed caret at the end of the first focusable segment; if that segment is index
    // 1 with length 4, the caret goes to (1, 4). When no segment is focusable, the selection is
    // left as the base Clear set it.
    GrapeCity.Windows.Text.CharPosition charPosition = new GrapeCity.Windows.Text.CharPosition(segment, this.Segments[segment].Length);
    this.SetSelection(charPosition, charPosition);
  }

  protected override GrapeCity.Windows.Text.OperationResult InsertIntoSegments(ref string text, bool overwrite, bool select)
  {
    GrapeCity.Windows.Text.OperationResult operationResult = base.InsertIntoSegments(ref text, overwrite, select);
    if (this.IsHidden && this.SelectionEnd.SegmentIndex != -1)
    {
      GrapeCity.Windows.Text.ISegment segment = this.Segments[this.SelectionEnd.SegmentIndex];
      // While hidden, the caret cannot sit before Text.Length - CurrentLength. With text length 6
      // and current length 2, for example, an offset of 3 becomes 4, and the selection collapses
      // to that point.
      int offset = Math.Max(this.SelectionEnd.Offset, segment.Text.Length - segment.CurrentLength);
      GrapeCity.Windows.Text.CharPosition charPosition = new GrapeCity.Windows.Text.CharPosition(this.SelectionEnd.SegmentIndex, offset);
      this.SetSelection(charPosition, charPosition);
    }
    // Combines the base result with whatever the OperationCompleted handlers leave in Result,
    // which starts as Success.
    operationResult |= this.RaiseResult(new OperationOptions?());
    return operationResult;
  }

  protected override void ApplySegmentSettings(GrapeCity.Windows.Text.ISegment segment)
  {
    base.ApplySegmentSettings(segment);
    DateDefaults dateSegment = segment as DateDefaults;
    if (dateSegment != null)
    {
      dateSegment.RequiresFullValue = this.IsHidden;
      // A date segment gets IsRequired only if it is also a numeric segment; an item-list segment
      // gets both flags.
      NumericSegment numericSegment = dateSegment as NumericSegment;
      if (numericSegment == null)
        return;
      numericSegment.IsRequired = this.IsLocked;
    }
    else
    {
      ItemListSegment itemListSegment = segment as ItemListSegment;
      if (itemListSegment == null)
        return;
      itemListSegment.RequiresFullValue = this.IsHidden;
      itemListSegment.IsRequired = this.IsLocked;
    }
  }

  public override object CreateState()
  {
    return (object) new SegmentedText.SegmentedTextSnapshot(this);
  }

  public override void RestoreState(object state)
  {
    // Base state is restored first. The two flags are then written to the fields directly, so
    // unlike the property setters this neither updates the segments nor calls ClampSelection.
    base.RestoreState(state);
    SegmentedText.SegmentedTextSnapshot snapshot = state as SegmentedText.SegmentedTextSnapshot;
    if (snapshot == null)
      return;
    this._locked = snapshot.Locked;
    this._hidden = snapshot.Hidden;
  }

  public event EventHandler<OperationEventArgs> OperationCompleted
  {
    add
    {
      // Lock-free subscription: the handler list is rebuilt and swapped in with CompareExchange,
      // retrying if another thread replaced it in between.
      EventHandler<OperationEventArgs> eventHandler1 = this._operationCompleted;
      EventHandler<OperationEventArgs> comparand;
      do
      {
        comparand = eventHandler1;
        EventHandler<OperationEventArgs> eventHandler2 = (EventHandler<OperationEventArgs>) Delegate.Combine((Delegate) comparand, (Delegate) value);
        eventHandler1 = System.Threading.Interlocked.CompareExchange<EventHandler<OperationEventArgs>>(ref this._operationCompleted, eventHandler2, comparand);
      }
      while (eventHandler1 != comparand);
    }
    remove
    {
      EventHandler<OperationEventArgs> eventHandler1 = this._operationCompleted;
      EventHandler<OperationEventArgs> comparand;
      do
      {
        comparand = eventHandler1;
        EventHandler<OperationEventArgs> eventHandler2 = (EventHandler<OperationEventArgs>) Delegate.Remove((Delegate) comparand, (Delegate) value);
        eventHandler1 = System.Threading.Interlocked.CompareExchange<EventHandler<OperationEventArgs>>(ref this._operationCompleted, eventHandler2, comparand);
      }
      while (eventHandler1 != comparand);
    }
  }

  protected virtual void OnOperationCompleted(OperationEventArgs e)
  {
    if (this._operationCompleted == null)
      return;
    this._operationCompleted((object) this, e);
  }

  /// <summary>
  /// Fires OperationCompleted with Success and the given options, then returns the Result the
  /// handlers leave. With no handler attached, it returns Success.
  /// </summary>
  internal GrapeCity.Windows.Text.OperationResult RaiseResult(OperationOptions? options = null)
  {
    OperationEventArgs e = new OperationEventArgs();
    e.Result = GrapeCity.Windows.Text.OperationResult.Success;
    e.Options = options;
    this.OnOperationCompleted(e);
    return e.Result;
  }

  /// <summary>
  /// Adds the two flags to the base state so RestoreState can bring them back.
  /// </summary>
  protected internal class SegmentedTextSnapshot : SegmentedText2.SegmentedTextState
  {
    public bool Locked;
    public bool Hidden;

    public SegmentedTextSnapshot(SegmentedText owner)
      : base((SegmentedText2) owner)
    {
      this.Locked = owner._locked;
      this.Hidden = owner._hidden;
    }
  }
}
