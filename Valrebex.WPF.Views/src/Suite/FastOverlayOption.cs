/*
 * Immutable record for one option, compared by value; IsText defaults to false.
 */
namespace Valrebex.WPF.Views.Suite;

public sealed record FastOverlayOption(string Key, string Group, string Label, string ToolTip, bool IsText = false);
