// Stand-in for GrapeCity.Wpf.SpreadSheet.Xaml.XamlCollection (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Xaml
{
    public class XamlCollection<T> : global::System.Collections.Generic.IList<T>, global::System.Collections.Generic.IEnumerable<T>
    {
        public virtual T this[int i] { get => default!; set { } }
        public virtual int Count { get; set; }
        public virtual void Clear() { }
        private protected virtual void OnAfterInsert(int index, T item) { }
        private protected virtual void OnAfterClear() { }
        public virtual void RemoveAt(int index) { }
        private protected virtual T CreateInstance() => default!;
        private protected virtual void OnAfterRemove(T item) { }
        protected global::System.Collections.Generic.List<T> _list;
        public int IndexOf(T column) => default!;
        void global::System.Collections.Generic.IList<T>.Insert(int index, T item) { }
        void global::System.Collections.Generic.ICollection<T>.Add(T item) { }
        bool global::System.Collections.Generic.ICollection<T>.Contains(T item) => default!;
        void global::System.Collections.Generic.ICollection<T>.CopyTo(T[] array, int arrayIndex) { }
        bool global::System.Collections.Generic.ICollection<T>.Remove(T item) => default!;
        bool global::System.Collections.Generic.ICollection<T>.IsReadOnly { get => default!; }
        /// <summary>
        /// In this stub, enumerating always yields no items, whatever Count holds or was added, and
        /// _list is never filled; the GrapeCity collection enumerates the items it holds.
        /// </summary>
        public global::System.Collections.Generic.IEnumerator<T> GetEnumerator() => global::System.Linq.Enumerable.Empty<T>().GetEnumerator();
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
