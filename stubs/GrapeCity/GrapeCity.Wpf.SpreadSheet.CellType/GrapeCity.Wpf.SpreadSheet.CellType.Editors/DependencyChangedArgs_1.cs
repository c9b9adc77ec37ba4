// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DependencyChangedArgs (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DependencyChangedArgs<T>
    {
        public global::System.Windows.DependencyProperty Property { get; set; }
        public global::System.Windows.Style NewValue { get; set; }
        public DependencyChangedArgs(global::System.Windows.Style oldStyle, global::System.Windows.Style newStyle, global::System.Windows.DependencyProperty @property) { }
    }
}
