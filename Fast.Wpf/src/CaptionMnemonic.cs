using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Fast.Wpf;

/// <summary>
/// Access keys written into captions with an underscore ("_Save"): the caption is shown with the
/// key underlined, and the key is registered on a target element. "__" stands for a literal underscore.
/// </summary>
public static class CaptionMnemonic
{
    /// <summary>Shows <paramref name="raw"/> in <paramref name="text"/> without the marker, the access key underlined.</summary>
    public static void Apply(TextBlock text, string? raw)
    {
        text.Inlines.Clear();
        var (plain, index) = Parse(raw);
        if (index < 0)
        {
            text.Inlines.Add(new Run(plain));
            return;
        }

        if (index > 0)
            text.Inlines.Add(new Run(plain[..index]));
        text.Inlines.Add(new Underline(new Run(plain.Substring(index, 1))));
        if (index + 1 < plain.Length)
            text.Inlines.Add(new Run(plain[(index + 1)..]));
    }

    /// <summary>Registers the access key of <paramref name="raw"/> on <paramref name="target"/>, replacing the one bound before.</summary>
    public static void Bind(IInputElement target, string? raw, ref string? accessKey)
    {
        Unbind(target, ref accessKey);
        var (plain, index) = Parse(raw);
        if (index < 0)
            return;
        accessKey = plain.Substring(index, 1);
        AccessKeyManager.Register(accessKey, target);
    }

    /// <summary>Removes the access key bound by <see cref="Bind"/>.</summary>
    public static void Unbind(IInputElement target, ref string? accessKey)
    {
        if (accessKey is null)
            return;
        AccessKeyManager.Unregister(accessKey, target);
        accessKey = null;
    }

    /// <summary>The caption without markers and the index of its access key (-1 when it has none).</summary>
    internal static (string Plain, int Index) Parse(string? raw)
    {
        if (string.IsNullOrEmpty(raw))
            return (string.Empty, -1);
        var plain = new System.Text.StringBuilder(raw.Length);
        var index = -1;
        for (var i = 0; i < raw.Length; i++)
        {
            if (raw[i] == '_' && i + 1 < raw.Length)
            {
                if (raw[i + 1] == '_')
                {
                    plain.Append('_');
                    i++;
                    continue;
                }

                // The first marker wins; later ones are dropped.
                if (index < 0 && !char.IsWhiteSpace(raw[i + 1]))
                    index = plain.Length;
                continue;
            }

            plain.Append(raw[i]);
        }

        return (plain.ToString(), index);
    }
}
