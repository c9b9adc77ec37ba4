using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// The themed check box: a <see cref="BoolCheckElement"/> mark (square, or round when
/// <see cref="IsRadio"/>) beside a text label; the mark can carry an identity-colour halo.
/// Clicking the label, Space or the caption's access key toggles it.
/// </summary>
public class LabeledBoolCheck : ChromeControl, IThemeableCheck, IFastAttachable<LabeledBoolCheck>
{
    private readonly Border _halo = new() { VerticalAlignment = VerticalAlignment.Center, SnapsToDevicePixels = true };
    private string _text = string.Empty;
    private string? _textKey;
    private Color? _checkHaloColor;
    private double _haloPad = 2;
    private bool _themed;
    private string? _accessKey;

    public LabeledBoolCheck()
    {
        Focusable = true;
        Background = Brushes.Transparent;
        Check = new BoolCheckElement
        {
            Width = 16,
            Height = 16,
            HAlign = HAlign.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
        _halo.Child = Check;
        var row = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.Transparent };
        row.Children.Add(_halo);
        row.Children.Add(Label);
        Content = row;

        Check.IsCheckedChanged += (_, _) => IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        // A click anywhere on the row toggles; the mark handles its own clicks.
        row.MouseLeftButtonDown += (_, e) =>
        {
            if (e.Handled || !IsEnabled)
                return;
            Check.Toggle();
            Focus();
            e.Handled = true;
        };
        Unloaded += (_, _) => CaptionMnemonic.Unbind(this, ref _accessKey);
        ApplyChrome();
    }

    public event EventHandler? IsCheckedChanged;

    /// <summary>The mark element (colours, zoom and size can be set on it directly).</summary>
    public BoolCheckElement Check { get; }

    /// <summary>The caption element.</summary>
    public TextBlock Label { get; }

    public bool IsChecked
    {
        get => Check.IsChecked;
        set => Check.IsChecked = value;
    }

    public bool IsRadio
    {
        get => Check.IsRadio;
        set => Check.IsRadio = value;
    }

    /// <summary>The caption; an underscore marks the access key.</summary>
    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? string.Empty;
            ApplyCaption();
        }
    }

    /// <summary>Localization key; when set, the translated text replaces <see cref="Text"/>.</summary>
    public string? TextKey
    {
        get => _textKey;
        set
        {
            _textKey = value;
            ApplyCaption();
        }
    }

    /// <summary>The caption as shown, access-key marker included.</summary>
    public string MnemonicCaption => string.IsNullOrEmpty(TextKey) ? Text : Translate(TextKey, Text);

    /// <summary>Identity colour painted as a ring around the mark; null paints none.</summary>
    public Color? CheckHaloColor
    {
        get => _checkHaloColor;
        set
        {
            _checkHaloColor = value;
            ApplyHalo();
        }
    }

    /// <summary>Width of the halo ring.</summary>
    public void SetHaloPad(double pad)
    {
        _haloPad = Math.Max(0, pad);
        ApplyHalo();
    }

    public new LabeledBoolCheck Attach(FastServices services)
    {
        base.Attach(services);
        return this;
    }

    /// <summary>Colours from a presenter (a toolbar or an editor); they stay until the next call.</summary>
    public void ApplyTheme(Brush foreground, Brush checkBorder, double? fontSize)
    {
        _themed = true;
        Label.Foreground = foreground;
        Check.CheckBorderBrush = checkBorder;
        Check.CheckForeground ??= foreground;
        if (fontSize is { } size)
            Label.FontSize = size;
    }

    protected override void OnApplyChrome()
    {
        ApplyCaption();
        if (_themed)
            return;
        var (fill, _) = InputChrome.Brushes(Palette);
        Label.Foreground = Palette.Brush(ThemeKeys.Foreground);
        Label.FontSize = Palette.FontSize;
        Check.CheckBorderBrush = Palette.Brush(ThemeKeys.CheckBoxBorderColor);
        Check.CheckBackground = fill;
        Check.CheckForeground = ChromeSystemColors.ContrastOf(fill);
    }

    protected override void ApplyDisabledLook() => DimWhenDisabled(0.45, Cursors.Arrow);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (IsEnabled && e.Key is Key.Space)
        {
            Check.Toggle();
            e.Handled = true;
            return;
        }

        base.OnKeyDown(e);
    }

    protected override void OnAccessKey(AccessKeyEventArgs e)
    {
        if (!IsEnabled)
            return;
        Check.Toggle();
        Focus();
    }

    private void ApplyCaption()
    {
        var caption = MnemonicCaption;
        CaptionMnemonic.Apply(Label, caption);
        Label.Visibility = string.IsNullOrEmpty(caption) ? Visibility.Collapsed : Visibility.Visible;
        if (IsLoaded)
            CaptionMnemonic.Bind(this, caption, ref _accessKey);
    }

    private void ApplyHalo()
    {
        if (_checkHaloColor is { } halo)
        {
            CheckHalo.Apply(_halo, halo, _haloPad);
            return;
        }

        _halo.Background = null;
        _halo.Padding = new Thickness(0);
    }
}
