// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.ComboboxExt (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class ComboboxExt : global::System.Windows.Controls.ComboBox, global::System.Windows.IInputElement
    {
        public global::System.Windows.Controls.TextBox EditableTextBox { get; set; }
    }
}
