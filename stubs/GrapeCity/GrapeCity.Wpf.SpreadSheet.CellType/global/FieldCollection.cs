// Stand-in for FieldCollection (interface): the field list of a field set, as the date, number and mask collections implement it
// (the number collection names the owner OwnerFieldSet, the others Owner).
#nullable disable
public interface FieldCollection : global::System.Collections.IList, global::System.Collections.Specialized.INotifyCollectionChanged
{
    // raised before the list changes; the collections of GrapeCity.Wpf.SpreadSheet.CellType declare no such event, so nothing raises it
    internal event global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsChangingHandler e_b { add { } remove { } }
    global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldSet Owner => OwnerFieldSet;
    global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldSet OwnerFieldSet => Owner;
    bool IsLocked { get; }
    void AddRange(global::FieldCollection fields);
    void Lock();
    void Unlock();
}
