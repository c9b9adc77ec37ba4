// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonEditElement (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ButtonEditElement : global::System.Windows.FrameworkElement
    {
        public object CustomCommandParameter { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.CellCommandParameter CommandParameter { get; set; }
        public global::System.Windows.Thickness Padding { get; set; }
    }
}
