using System.Text.Json.Serialization;

namespace Valrebex.Core.Models;

/// <summary>A master list of the batch: every item of one kind, deleted ones included.</summary>
public interface IItemList
{
    BatchData? Data { get; }

    Type ItemType { get; }

    void AddItem(Item item);
}

/// <summary>
/// An item of the batch model. Items live in their master list (<see cref="BatchData.GetList{T}"/>)
/// at <see cref="MasterIndex"/>; deleting one marks it, it stays in the list.
/// </summary>
public abstract class Item
{
    protected Item()
    {
    }

    /// <summary>Creates the item at the end of its master list.</summary>
    protected Item(IItemList masterList)
    {
        masterList.AddItem(this);
    }

    [JsonIgnore]
    public BatchData? Data => MasterList?.Data;

    [JsonIgnore]
    public IItemList? MasterList { get; internal set; }

    [JsonIgnore]
    public int MasterIndex { get; internal set; } = -1;

    [JsonInclude]
    public bool IsDeleted { get; private set; }

    public virtual void Delete() => IsDeleted = true;
}

/// <summary>The master list of one item kind. Adding an item that the list holds already does nothing.</summary>
public class ItemList<T> : List<T>, IItemList, IAttachableList where T : Item
{
    public ItemList()
    {
    }

    internal ItemList(BatchData data)
    {
        Data = data;
    }

    [JsonIgnore]
    public BatchData? Data { get; internal set; }

    Type IItemList.ItemType => typeof(T);

    void IItemList.AddItem(Item item) => Add((T)item);

    public new void Add(T item)
    {
        if (ReferenceEquals(item.MasterList, this))
            return;
        item.MasterList = this;
        item.MasterIndex = Count;
        base.Add(item);
    }

    /// <summary>Points the list at its store and every item at the list again, after the list was read from a file.</summary>
    void IAttachableList.Attach(BatchData data)
    {
        Data = data;
        for (int i = 0; i < Count; i++)
        {
            this[i].MasterList = this;
            this[i].MasterIndex = i;
        }
    }
}
