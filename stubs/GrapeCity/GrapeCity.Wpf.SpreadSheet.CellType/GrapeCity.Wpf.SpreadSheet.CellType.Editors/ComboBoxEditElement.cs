// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ComboBoxEditElement (class) of the maker's input-control library: the text part of a combo box editor, with its caret brush property.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ComboBoxEditElement : global::System.Windows.Controls.TextBox
    {
        public static readonly new global::System.Windows.DependencyProperty CaretBrushProperty = global::System.Windows.Controls.Primitives.TextBoxBase.CaretBrushProperty.AddOwner(typeof(ComboBoxEditElement));
    }
}
