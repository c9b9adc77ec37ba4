// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.IntervalArray (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views
{
    public class IntervalArray<T>
    {
        public T this[int row] { get => default!; set { } }
        public int GetIntervalCount() => default!;
        public global::GrapeCity.Wpf.SpreadSheet.Views.IValueFromQuickAccessKey GetValueFromQuickAccessKey(int quickKey) => default!;
        public int ElementCount { get; set; }
        public bool TryGet(int index, out T item) { item = default!; return default!; }
        public int GetQuickAccessKey(int startIndex) => default!;
        public global::GrapeCity.Spreadsheet.MergePolicy MergePolicy { get; set; }
        public void Fill(int viewIndex, int count, T arg2) { }
        public void CopyTo(T[] array, int arrayIndex, int index, int count) { }
    }
}
