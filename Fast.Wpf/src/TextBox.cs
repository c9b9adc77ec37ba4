using System.Windows;
using System.Windows.Controls;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>Themed single-line text box (input fill, border and selection colours from the theme).</summary>
public sealed class TextBox : ChromeControl, IFastAttachable<TextBox>
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(TextBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((TextBox)d).OnTextPropertyChanged((string?)e.NewValue)));

    private readonly System.Windows.Controls.TextBox _inner = new() { VerticalContentAlignment = VerticalAlignment.Center };

    public TextBox()
    {
        // The wrapper does not take focus, so keyboard focus goes to the inner box; Focus below
        // forwards to it.
        Focusable = false;
        _inner.TextChanged += (_, e) =>
        {
            // The ordinal comparison stops the loop with OnTextPropertyChanged. SetCurrentValue
            // updates Text without replacing a binding on it.
            if (!string.Equals(Text, _inner.Text, StringComparison.Ordinal))
                SetCurrentValue(TextProperty, _inner.Text);
            TextChanged?.Invoke(this, e);
        };
        Content = _inner;
        ApplyChrome();
    }

    public event TextChangedEventHandler? TextChanged;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public bool IsReadOnly
    {
        get => _inner.IsReadOnly;
        set => _inner.IsReadOnly = value;
    }

    /// <summary>The inner stock text box.</summary>
    public System.Windows.Controls.TextBox Inner => _inner;

    public new TextBox Attach(FastServices services)
    {
        base.Attach(services);
        return this;
    }

    /// <summary>
    /// This hides UIElement.Focus. A call made through a base-type reference still reaches the base
    /// method, not the inner box.
    /// </summary>
    public new bool Focus() => _inner.Focus();

    public void SelectAll() => _inner.SelectAll();

    protected override void OnApplyChrome()
    {
        InputChrome.ApplyTextBox(_inner, Palette);
        _inner.FontSize = Palette.FontSize;
    }

    protected override void ApplyDisabledLook() => DimWhenDisabled(0.45, System.Windows.Input.Cursors.IBeam);

    private void OnTextPropertyChanged(string? text)
    {
        // Null becomes an empty string. The inner box is written only when its text differs, which
        // avoids an extra TextChanged.
        if (!string.Equals(_inner.Text, text ?? string.Empty, StringComparison.Ordinal))
            _inner.Text = text ?? string.Empty;
    }
}
