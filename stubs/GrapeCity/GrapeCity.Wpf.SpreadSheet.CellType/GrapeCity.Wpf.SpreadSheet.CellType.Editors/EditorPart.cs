// Stand-in for the text part of a GcTextBox (GcTextBox.EditorPart) of the maker's input-control library.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class EditorPart : global::System.Windows.Controls.TextBox
    {
        public void CompleteTextInput() { }
    }
}
