/*
 * Control kinds that a configured toolbar item can be.
 */
namespace Valrebex.WPF.Views.Utilities.Configuration
{
    public enum ToolbarItemType
    {
        CheckBox,
        Button,
        Separator,
        ComboBox,
        TextBox
    }
}
