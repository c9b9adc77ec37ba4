// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.SingleChildEnumerator (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class SingleChildEnumerator : global::System.Collections.IEnumerator
    {
        public SingleChildEnumerator(global::System.Windows.UIElement content) { }
        bool global::System.Collections.IEnumerator.MoveNext() => default!;
        void global::System.Collections.IEnumerator.Reset() { }
        object global::System.Collections.IEnumerator.Current { get => default!; }
    }
}
