/*
 * Holds HTML with optional separate text for the clipboard.
 */
namespace Fast.Model;

public readonly record struct HtmlContent(string Html, string? ClipboardText = null) : IClipboardText
{
    public override string ToString() => Html;

    /// <summary>
    /// Null or empty ClipboardText falls back to the raw HTML.
    /// </summary>
    public string ForClipboard() => string.IsNullOrEmpty(ClipboardText) ? Html : ClipboardText;

    /// <inheritdoc/>
    string IClipboardText.ToClipboardText() => ForClipboard();
}
