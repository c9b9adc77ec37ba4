using System.Text;

namespace Fast.Grid;

/// <summary>
/// Slim HTML-fragment rendering: a mini-parser producing plain text +
/// bold/italic/underline runs.
///
/// Tags: &lt;b&gt; &lt;strong&gt; / &lt;i&gt; &lt;em&gt; / &lt;u&gt; and
/// &lt;br&gt; (→ newline); entities via <see cref="System.Net.WebUtility.HtmlDecode(string)"/>.
/// </summary>
public static class HtmlLite
{
    /// <summary>A styled run over the DECODED text, as (start, length, flags).</summary>
    public readonly record struct Run(int Start, int Length, bool Bold, bool Italic, bool Underline);

    public static (string Text, List<Run> Runs) Parse(string? html)
    {
        var text = new StringBuilder();
        // Decoding waits for a style boundary, so run offsets count decoded characters: "&amp;"
        // counts as 1.
        var raw = new StringBuilder(); // pending text, not yet entity-decoded
        var runs = new List<Run>();
        int bold = 0, italic = 0, underline = 0;
        int runStart = 0;
        // Null input gives empty text and no runs.
        if (html is null) return (string.Empty, runs);

        void Flush()
        {
            if (raw.Length == 0) return;
            text.Append(System.Net.WebUtility.HtmlDecode(raw.ToString()));
            raw.Clear();
        }

        void CloseRun()
        {
            Flush();
            // Only non-empty styled spans produce a run; unstyled text has no run.
            if (text.Length > runStart && (bold > 0 || italic > 0 || underline > 0))
                runs.Add(new Run(runStart, text.Length - runStart, bold > 0, italic > 0, underline > 0));
            runStart = text.Length;
        }

        for (int i = 0; i < html.Length; i++)
        {
            char c = html[i];
            if (c != '<') { raw.Append(c); continue; }

            int close = html.IndexOf('>', i);
            // A '<' with no later '>' is kept as literal text.
            if (close < 0) { raw.Append(c); continue; }
            // Matching is case- and space-insensitive ("< B >" is bold). A tag with attributes
            // matches nothing and is dropped.
            string tag = html[(i + 1)..close].Trim().ToLowerInvariant();
            switch (tag)
            {
                case "b" or "strong": CloseRun(); bold++; break;
                // The counters never go below zero, so a stray closing tag has no effect.
                case "/b" or "/strong": CloseRun(); bold = Math.Max(0, bold - 1); break;
                case "i" or "em": CloseRun(); italic++; break;
                case "/i" or "/em": CloseRun(); italic = Math.Max(0, italic - 1); break;
                case "u": CloseRun(); underline++; break;
                case "/u": CloseRun(); underline = Math.Max(0, underline - 1); break;
                // The newline goes into pending text and does not split a run.
                case "br" or "br/" or "br /": raw.Append('\n'); break;
                default: break; // unknown tag → dropped
            }
            i = close; // continue after '>'
        }
        // Flushes trailing text and ends any run that is still open from an unclosed tag.
        CloseRun();
        return (text.ToString(), runs);
    }
}
