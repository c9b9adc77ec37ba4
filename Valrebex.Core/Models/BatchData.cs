namespace Valrebex.Core.Models;

/// <summary>
/// The item store of a batch: one master list per item kind, and the change notice that the views
/// listen to.
/// </summary>
public sealed class BatchData
{
    private readonly Dictionary<Type, IItemList> _lists = new();
    private readonly object _coalesceLock = new();
    private bool _coalescePending;

    /// <summary>Raised with the sender after the data changed.</summary>
    public event Action<object>? DataChanged;

    /// <summary>The batch this store belongs to.</summary>
    public Batch? Batch { get; internal set; }

    /// <summary>True once anything changed since the batch was opened or saved.</summary>
    public bool IsChanged { get; internal set; }

    public ItemList<T> GetList<T>() where T : Item
    {
        lock (_lists)
        {
            if (!_lists.TryGetValue(typeof(T), out IItemList? list))
                _lists[typeof(T)] = list = new ItemList<T>(this);
            return (ItemList<T>)list;
        }
    }

    internal IReadOnlyList<IItemList> Lists
    {
        get
        {
            lock (_lists)
                return _lists.Values.ToList();
        }
    }

    /// <summary>Takes a list read from a file as the master list of its kind.</summary>
    internal void Attach(IItemList list)
    {
        lock (_lists)
            _lists[list.ItemType] = list;
        ((IAttachableList)list).Attach(this);
    }

    public void SetDataChanged(object sender)
    {
        IsChanged = true;
        DataChanged?.Invoke(sender);
    }

    /// <summary>
    /// Marks the data changed and raises one notice for a burst of calls: on a thread with a
    /// synchronization context the notice is posted once; elsewhere it is raised at once.
    /// </summary>
    public void SetDataChangedCoalesced(object sender)
    {
        IsChanged = true;
        SynchronizationContext? context = SynchronizationContext.Current;
        if (context is null)
        {
            DataChanged?.Invoke(sender);
            return;
        }

        lock (_coalesceLock)
        {
            if (_coalescePending)
                return;
            _coalescePending = true;
        }

        context.Post(_ =>
        {
            lock (_coalesceLock)
                _coalescePending = false;
            DataChanged?.Invoke(sender);
        }, null);
    }
}

/// <summary>A master list read from a file, to be joined to its store.</summary>
internal interface IAttachableList
{
    void Attach(BatchData data);
}
