// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ElementFactory<T>, ElementFactory2 and ElementHandle<T>: the cell types keep one display or editing element per kind
// and hand it out through a handle; the factory creates the element on first use.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public static class ElementFactory2
    {
        public static ElementFactory<T> Create<T>() where T : global::System.Windows.FrameworkElement, new() => new ElementFactory<T>();
        public static ElementFactory<T> CreateFactory<T>() where T : global::System.Windows.FrameworkElement, new() => new ElementFactory<T>();
    }

    public class ElementFactory<T> where T : global::System.Windows.FrameworkElement, new()
    {
        private ElementHandle<T> _handle;

        /// <summary>The handle of this factory's element, created on first use.</summary>
        internal ElementHandle<T> Acquire() => _handle ??= new ElementHandle<T>(new T());
        internal ElementHandle<T> Initialize() => Acquire();
        internal ElementHandle<T> GetItem() => Acquire();
    }

    public class ElementHandle<T> where T : global::System.Windows.FrameworkElement
    {
        internal ElementHandle(T element) => Element = element;

        public T Element { get; }
        public T Object => Element;
        public T Value => Element;
        public bool IsValid => Element != null;
        public bool IsAlive => IsValid;
        public bool IsInitialized => IsValid;
        public bool IsInUse => IsValid;
    }
}
