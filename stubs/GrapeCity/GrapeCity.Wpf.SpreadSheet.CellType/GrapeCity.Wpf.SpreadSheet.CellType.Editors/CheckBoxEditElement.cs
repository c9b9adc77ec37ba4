// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CheckBoxEditElement (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class CheckBoxEditElement : global::System.Windows.FrameworkElement
    {
        public bool? IsChecked { get; set; }
        public global::System.Windows.Input.ICommand CustomCommand { get; set; }
        public object CustomCommandParameter { get; set; }
        public bool IsThreeState { get; set; }
        public object DefaultContent { get; set; }
        public object FalseContent { get; set; }
        public object TrueContent { get; set; }
        public object IndeterminateContent { get; set; }
        public void UpdateContent() { }
        public static bool? GetNextCheckState(bool? nullable, bool isThreeState) => default!;
    }
}
