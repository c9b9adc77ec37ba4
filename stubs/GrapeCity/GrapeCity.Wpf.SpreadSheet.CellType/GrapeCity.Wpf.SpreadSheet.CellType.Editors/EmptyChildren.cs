// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.EmptyChildren: the shared enumerator over no children that the editors return as their logical children when they have none.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal sealed class EmptyChildren : global::System.Collections.IEnumerator
    {
        public static readonly EmptyChildren Instance = new EmptyChildren();
        public static EmptyChildren Enumerator => Instance;

        private EmptyChildren() { }

        public object Current => throw new global::System.InvalidOperationException();
        public bool MoveNext() => false;
        public void Reset() { }
    }
}
