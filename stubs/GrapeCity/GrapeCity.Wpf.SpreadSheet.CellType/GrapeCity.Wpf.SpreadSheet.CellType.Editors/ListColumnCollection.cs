// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumnCollection (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ListColumnCollection : global::System.Collections.Generic.IEnumerable<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn>
    {
        public void Add(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn newColumn) { }
        public int Count { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IListColumnCollectionItem this[int i] { get => default!; set { } }
        public void RemoveAt(int i) { }
        public global::System.Collections.Generic.IEnumerator<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn> GetEnumerator() => global::System.Linq.Enumerable.Empty<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn>().GetEnumerator();
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
