// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.VisibleContainers (class), a type of the third-party control set that 015 carries a private copy of, missing from that copy (compiled into 015's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class VisibleContainers : global::System.Collections.Generic.IEnumerable<object>
    {
        public global::System.Collections.Generic.IEnumerator<object> GetEnumerator() => global::System.Linq.Enumerable.Empty<object>().GetEnumerator();
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
