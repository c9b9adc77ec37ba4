/*
 * Holds one toolbar item's settings as plain settable properties, with no logic of its own.
 */
namespace Valrebex.WPF.Views.Utilities.Configuration;

public sealed class ToolbarItemConfig
{
    /// <summary>
    /// Name starts empty rather than null; the other string properties stay null until assigned.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public string Tooltip { get; set; }

    public ToolbarItemType Type { get; set; }

    public string Icon { get; set; }

    public string Text { get; set; }

    public bool DefaultChecked { get; set; }

    public string BindingProperty { get; set; }

    public string ClickHandler { get; set; }
}
