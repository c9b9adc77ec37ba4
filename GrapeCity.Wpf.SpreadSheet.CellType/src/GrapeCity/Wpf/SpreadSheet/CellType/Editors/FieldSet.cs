/*
 * An abstract owner of a lazily created field collection that ties those fields to a
 * FieldsEditorControl. Assigning a different owner first runs Discard(false), which clears the
 * inner editor's segment list, detaches each field and resets the input container. It then stores
 * the new owner and calls OnOwnerChanged, which hooks the collection events if needed, sends an
 * Add notification to the input container and adds the field segments back to the inner editor.
 * While an owner is attached, collection change events are forwarded to it through the thunks.
 * IsExpandable is a dependency property whose value is mirrored into a plain field.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using GrapeCity.Windows.Text;
using GrapeCity.Windows.Views;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

public abstract class FieldSet : DependencyObject
{
    internal string Format;

    private FieldsEditorControl _fieldsEditorControl;

    private FieldCollection _fields;

    private bool _isAttachedInternalEvents;

    internal static readonly DependencyProperty IsExpandableProperty;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    [System.Diagnostics.DebuggerHidden]
    internal FieldCollection FieldsInternal
    {
        get
        {
            // Double-checked locking: the collection comes from the subclass factory and gets its
            // event handlers before it is stored, so any caller that sees a non-null _fields
            // already has the handlers in place.
            if (_fields == null)
            {
                lock (this)
                {
                    if (_fields == null)
                    {
                        FieldCollection fieldsCollection = CreateFieldsCollection();
                        TryAddNotifyEventsHandler(fieldsCollection);
                        _fields = fieldsCollection;
                    }
                }
            }
            return _fields;
        }
    }

    /// <summary>
    /// These checks never create the collection. HasFields is false both when no collection exists
    /// and when it is empty.
    /// </summary>
    internal bool HasFieldCollection => _fields != null;

    internal bool HasFields
    {
        get
        {
            if (_fields != null)
            {
                return _fields.Count > 0;
            }
            return false;
        }
    }

    internal bool IsAttachedInternalEvents => _isAttachedInternalEvents;

    internal bool IsExpandable
    {
        get
        {
            return (bool)GetValue(IsExpandableProperty);
        }
        set
        {
            SetValue(IsExpandableProperty, value);
        }
    }

    private static void OnIsExpandableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is FieldSet fieldSet)
        {
            // Keeps _isExpandable in step with the property, so IsExpandableCLR can be read
            // without a dependency-property lookup.
            fieldSet._isExpandable = (bool)e.NewValue;
        }
    }

    /// <summary>
    /// Starts true to match the metadata default, because the callback runs only on a change.
    /// </summary>
    private bool _isExpandable = true;

    internal bool IsExpandableCLR => _isExpandable;

    internal abstract FieldCollection CreateFieldsCollection();

    static FieldSet()
    {
        IsExpandableProperty = DependencyProperty.Register("IsExpandable", typeof(bool), typeof(FieldSet), new PropertyMetadata(true, OnIsExpandableChanged));
    }

    /// <summary>
    /// The owner is stored directly without OnOwnerChanged, so nothing is pushed to the editor at
    /// construction.
    /// </summary>
    internal FieldSet(FieldsEditorControl ownedControl)
    {
        _fieldsEditorControl = ownedControl;
    }

    internal bool IsAttachedToFieldsEditorControl => _fieldsEditorControl != null;

    internal FieldsEditorControl FieldsEditorControl
    {
        get
        {
            return _fieldsEditorControl;
        }
        set
        {
            // Assigning the same owner again is a no-op, which avoids a needless detach and
            // reattach.
            if (_fieldsEditorControl == value)
            {
                return;
            }
            // Discard(false) detaches from the old owner but keeps the collection's event handlers
            // hooked.
            Discard(disposing: false);
            _fieldsEditorControl = value;
            OnOwnerChanged();
        }
    }

    internal void Discard()
    {
        Discard(disposing: true);
    }

    /// <summary>
    /// The owner is cleared last because both detach steps need it to reach the inner editor and
    /// the input container.
    /// </summary>
    internal virtual void Discard(bool disposing)
    {
        DetachFieldsFromEditor();
        DetachFromRenderScope();
        if (disposing)
        {
            DiscardFieldsCollection();
        }
        _fieldsEditorControl = null;
    }

    internal bool TryAddNotifyEventsHandler()
    {
        return TryAddNotifyEventsHandler(_fields);
    }

    /// <summary>
    /// If fields is null nothing is hooked and the earlier flag value is returned.
    /// </summary>
    private bool TryAddNotifyEventsHandler(FieldCollection fields)
    {
        if (fields != null)
        {
            fields.e_b += OnFieldsCollectionChangingThunk;
            fields.CollectionChanged += OnFieldsCollectionChangedThunk;
            _isAttachedInternalEvents = true;
        }
        return _isAttachedInternalEvents;
    }

    internal bool TryRemoveNotifyEventsHandler()
    {
        if (_fields != null)
        {
            _fields.e_b -= OnFieldsCollectionChangingThunk;
            _fields.CollectionChanged -= OnFieldsCollectionChangedThunk;
            _isAttachedInternalEvents = false;
        }
        return !_isAttachedInternalEvents;
    }

    /// <summary>
    /// The base behavior only unhooks the events; _fields keeps its reference.
    /// </summary>
    internal virtual void DiscardFieldsCollection()
    {
        TryRemoveNotifyEventsHandler();
    }

    internal virtual void AttachToRenderScope()
    {
        if (IsAttachedToFieldsEditorControl && HasFields && _fieldsEditorControl.InputContainerElement is FieldsInputContainer fieldsInputContainer)
        {
            // An Add notification with the whole collection at index 0 makes the input container
            // treat every field as newly inserted.
            fieldsInputContainer.OnFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, FieldsInternal, 0));
        }
    }

    internal virtual void DetachFromRenderScope()
    {
        if (IsAttachedToFieldsEditorControl && HasFields && _fieldsEditorControl.InputContainerElement is FieldsInputContainer fieldsInputContainer)
        {
            // A Reset notification tells the input container to drop everything it shows for these
            // fields.
            fieldsInputContainer.OnFieldsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    internal virtual void AttachFieldsToEditor()
    {
        if (!IsAttachedToFieldsEditorControl || !HasFields)
        {
            return;
        }
        FieldsEditor innerEditor = _fieldsEditorControl.InnerEditor;
        if (innerEditor == null)
        {
            return;
        }
        // Only fields that have a segment go into the segment list, but every field is still
        // attached in the loop below.
        List<ISegment> list = new List<ISegment>();
        // m_akf and m_akg are called before and after all of the segment and field work.
        innerEditor.SegmentsActionExecutor.m_akf();
        foreach (Field field in _fields)
        {
            if (field.Segment != null)
            {
                list.Add(field.Segment);
            }
        }
        if (list.Count > 0)
        {
            innerEditor.SegmentsActionExecutor.m_ajz(delegate
            {
                NotifyCollection<ISegment> segmentCollection = innerEditor.Segments.SegmentList;
                // A locked list is unlocked only for the add and then locked again, so its lock
                // state stays as it was.
                if (segmentCollection.IsLocked)
                {
                    segmentCollection.Unlock();
                    segmentCollection.AddRange(list);
                    segmentCollection.Lock();
                }
                else
                {
                    segmentCollection.AddRange(list);
                }
            }, innerEditor.SegmentsActionExecutor.m_ajy());
        }
        foreach (Field field in _fields)
        {
            // Fields are attached only after their segments are in the editor's list.
            field.AttachTo(innerEditor);
        }
        innerEditor.SegmentsActionExecutor.m_akg();
        innerEditor.UpdateFieldText();
    }

    internal virtual void DetachFieldsFromEditor()
    {
        // With no fields nothing happens, and the editor's segment list is not cleared either.
        if (!HasFields)
        {
            return;
        }
        if (IsAttachedToFieldsEditorControl && _fieldsEditorControl.InnerEditor != null)
        {
            FieldsEditor innerEditor = _fieldsEditorControl.InnerEditor;
            // This clears the editor's whole segment list, not just the segments that belong to
            // this set.
            innerEditor.SegmentsActionExecutor.m_ajz(delegate
            {
                NotifyCollection<ISegment> segmentCollection = innerEditor.Segments.SegmentList;
                if (segmentCollection.IsLocked)
                {
                    segmentCollection.Unlock();
                    segmentCollection.Clear();
                    segmentCollection.Lock();
                }
                else
                {
                    segmentCollection.Clear();
                }
            }, innerEditor.SegmentsActionExecutor.m_ajy());
        }
        // Fields are detached even when there is no owner or inner editor.
        foreach (Field field in _fields)
        {
            field.DetachFromEditor();
        }
    }

    internal virtual void OnOwnerChanged()
    {
        // This hooks the handlers again after Discard(true) removed them, or when they were never
        // hooked.
        if (!IsAttachedInternalEvents)
        {
            TryAddNotifyEventsHandler();
        }
        if (IsAttachedToFieldsEditorControl && HasFields)
        {
            // The render scope is filled before the editor segments are added.
            AttachToRenderScope();
            AttachFieldsToEditor();
        }
    }

    private void OnFieldsCollectionChangingThunk(object sender, ItemChangedEventArgs e)
    {
        OnFieldsCollectionChanging(e);
    }

    internal virtual void OnFieldsCollectionChanging(ItemChangedEventArgs e)
    {
        // Without an owner, changing notifications are dropped.
        if (IsAttachedToFieldsEditorControl)
        {
            FieldsEditorControl.OnFieldsCollectionChanging(e);
        }
    }

    private void OnFieldsCollectionChangedThunk(object sender, NotifyCollectionChangedEventArgs e)
    {
        OnFieldsCollectionChanged(e);
    }

    internal virtual void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (IsAttachedToFieldsEditorControl)
        {
            FieldsEditorControl.OnFieldsCollectionChanged2(e);
        }
    }

    /// <summary>
    /// Fields is a plain stored value and is separate from FieldsInternal, the collection the
    /// attach and detach logic works with.
    /// </summary>
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IFields Fields { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISignPrefix SignPrefix { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISignSuffix SignSuffix { get; set; }
}
