// Stand-in for GrapeCity.Wpf.SpreadSheet.SparseArray (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class SparseArray<T>
    {
        public SparseArray(int length) { }
        public T this[int column] { get => default!; set { } }
        public int DataLength { get; set; }
    }
}
