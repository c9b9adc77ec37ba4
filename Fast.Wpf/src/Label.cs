using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// A textual caption control. It gives other data-entry controls, or any
/// element, a <b>label</b>: a readable name that a user links to a field.
///
/// Every caption binds its accelerator on whichever <see cref="Target"/> is
/// assigned (see <see cref="CaptionMnemonic"/>). When no target is set, the
/// label binds it on itself.
/// </summary>
public sealed class Label : ChromeControl
{
    public Label() {
        Background = Brushes.Transparent;
        // The TextBlock stays the single content child and is only updated in place.
        Content = _text;
        ApplyChrome();
        // Releases the accelerator from whichever element was bound last, so an unloaded label
        // leaves no key binding behind.
        Unloaded += (_, _) => CaptionMnemonic.Unbind(_boundTarget ?? this, ref _accessKey);
    }

    /// <summary>
    /// Changing any of these properties reruns ApplyChrome, which rebinds the accelerator and
    /// recolours the text.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(Label),
            new PropertyMetadata(string.Empty, (d, _) => (d as Label)?.ApplyChrome()));

    public static readonly DependencyProperty TextKeyProperty =
        DependencyProperty.Register(nameof(TextKey), typeof(string), typeof(Label),
            new PropertyMetadata(null, (d, _) => (d as Label)?.ApplyChrome()));

    public static readonly DependencyProperty IsMutedProperty =
        DependencyProperty.Register(nameof(IsMuted), typeof(bool), typeof(Label),
            new PropertyMetadata(false, (d, _) => (d as Label)?.ApplyChrome()));

    public static readonly DependencyProperty TargetProperty =
        DependencyProperty.Register(nameof(Target), typeof(UIElement), typeof(Label),
            new PropertyMetadata(null, (d, _) => (d as Label)?.ApplyChrome()));

    /// <summary>The element whose accelerator the caption's access key names
    /// (see <see cref="CaptionMnemonic"/>). When it is unset, the accelerator
    /// is bound on the label itself.</summary>
    public UIElement Target {
        get => (UIElement)GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    /// <summary>The label text. It is also the fallback when
    /// <see cref="TextKey"/> is set.</summary>
    public string Text {
        get => (string)GetValue(TextProperty);
        // Through this setter, null is stored as an empty string.
        set => SetValue(TextProperty, value ?? string.Empty);
    }

    /// <summary>A key for the label's text, localized via
    /// <see cref="ChromeControl.Translate"/>. Optional.</summary>
    public string TextKey {
        get => (string)GetValue(TextKeyProperty);
        set => SetValue(TextKeyProperty, value);
    }

    /// <summary>Render in the muted secondary colour (e.g. a helper/caption).</summary>
    public bool IsMuted {
        get => (bool)GetValue(IsMutedProperty);
        set => SetValue(IsMutedProperty, value);
    }

    /// <inheritdoc cref="TextBlock.TextWrapping"/>
    public TextWrapping TextWrapping {
        get => _text.TextWrapping;
        set => _text.TextWrapping = value;
    }

    /// <inheritdoc cref="TextBlock.FontWeight"/>
    public FontWeight FontWeight {
        get => _text.FontWeight;
        set => _text.FontWeight = value;
    }

    /// <summary>Inject the library services after construction. Returns
    /// <c>this</c> so a caller may write <c>new Label().Attach(services)</c>.</summary>
    public Label Attach(FastServices services) { base.Attach(services); return this; }

    protected override void OnApplyChrome() {
        // An empty TextKey counts as unset. Text is passed as the fallback for a missing
        // translation.
        var raw = !string.IsNullOrEmpty(TextKey) ? Translate(TextKey, Text) : Text;
        // Unbind from the element bound last time, not from the current Target, which may already
        // have changed. Otherwise the old element keeps a stale accelerator.
        CaptionMnemonic.Unbind(_boundTarget ?? this, ref _accessKey);
        _boundTarget = Target;
        CaptionMnemonic.Apply(_text, raw);
        CaptionMnemonic.Bind(_boundTarget ?? this, raw, ref _accessKey);
        _text.FontSize = Palette.FontSize;
        var background = Palette.GridColorOf("Background");
        var muted = Palette.GridColorOf("HeaderForeground");
        var foreground = Palette.GridColorOf("Foreground");
        _text.Foreground = IsMuted
            ? Palette.BrushOf(EnsureContrast(muted, background, foreground))
            : Palette.Brush("Foreground");
    }

    /// <summary>
    /// Compares perceived brightness on a 0..1 scale using 0.299/0.587/0.114 weights. For example,
    /// grey 200 on white gives 0.784 against 1.0, a gap of 0.216. That is under 0.35, so the
    /// fallback is used. Grey 128 on white gives a gap of 0.498, so the muted colour is kept.
    /// </summary>
    private static FastColor EnsureContrast(FastColor fg, FastColor bg, FastColor fallback) {
        double lf = (0.299 * fg.R + 0.587 * fg.G + 0.114 * fg.B) / 255.0;
        double lb = (0.299 * bg.R + 0.587 * bg.G + 0.114 * bg.B) / 255.0;
        return Math.Abs(lf - lb) < 0.35 ? fallback : fg;
    }

    private readonly TextBlock _text = new() { VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
    private UIElement? _boundTarget;
    private string? _accessKey;
}
