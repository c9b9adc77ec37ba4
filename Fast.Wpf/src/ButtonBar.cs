/*
 * Builds a right-aligned footer of themed dialog buttons whose captions are localized and
 * re-themed together. Each Add records the button with its text key, fallback caption and primary
 * flag, then reruns ApplyChrome so the new button is themed and translated at once. ApplyChrome
 * resolves theme, layout, language and zoom from per-instance services first and the ChromeControl
 * class statics second. A ScaleTransform on the whole bar applies UI zoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>
/// A dialog footer: a right-aligned row of themed buttons (OK, Cancel, Close, Save or any text),
/// the primary one drawn in the selection colour and triggered by Enter.
/// </summary>
public sealed class ButtonBar : UserControl, IFastAttachable<ButtonBar>
{
    /// <summary>
    /// Changing the flag reapplies chrome at once, so the zoom switches between the snapped zoom
    /// and 1.0.
    /// </summary>
    public static readonly DependencyProperty AllowUiZoomProperty =
        DependencyProperty.Register(nameof(AllowUiZoom), typeof(bool), typeof(ButtonBar),
            new PropertyMetadata(true, (d, _) => ((ButtonBar)d).ApplyChrome()));

    private readonly ChromeProviderSupport _hooks;
    private readonly ThemePalette _palette = new();
    private readonly ScaleTransform _zoomTransform = new(1, 1);
    private readonly StackPanel _row = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
    /// <summary>
    /// Key and fallback are kept per button so every ApplyChrome can translate the captions again
    /// after a language change.
    /// </summary>
    private readonly List<(System.Windows.Controls.Button Button, string Key, string Fallback, bool Primary)> _buttons = new();

    public ButtonBar()
    {
        Focusable = false;
        // A LayoutTransform, not a RenderTransform, so the zoomed bar also takes more layout
        // space.
        LayoutTransform = _zoomTransform;
        Padding = new Thickness(8);
        Content = _row;
        // Created before the first ApplyChrome, whose guard returns while _hooks is still
        // unassigned.
        _hooks = new ChromeProviderSupport(Dispatcher, ApplyChrome);
        _hooks.FollowStaticsWhileLoaded(this);
        ApplyChrome();
    }

    public bool AllowUiZoom
    {
        get => (bool)GetValue(AllowUiZoomProperty);
        set => SetValue(AllowUiZoomProperty, value);
    }

    public ButtonBar Attach(FastServices services)
    {
        _hooks.Set(services);
        return this;
    }

    /// <summary>Adds a button with a localized caption; <paramref name="primary"/> makes it the default (Enter) button.</summary>
    public System.Windows.Controls.Button Add(string textKey, string fallback, Action click, bool primary = false, bool isCancel = false)
    {
        // A primary button is drawn in the selection colour and becomes the Enter button; isCancel
        // makes it the Escape button.
        var button = ChromeButton.Create(fallback, _palette, primary, primary, isCancel);
        button.Margin = new Thickness(8, 0, 0, 0);
        button.Click += (_, _) => click();
        _buttons.Add((button, textKey, fallback, primary));
        _row.Children.Add(button);
        // Reapplies to every button, not only the new one.
        ApplyChrome();
        return button;
    }

    public System.Windows.Controls.Button AddOk(Action click, bool isDefault = false) => Add("Dialog.Ok", "OK", click, isDefault);

    public System.Windows.Controls.Button AddCancel(Action click) => Add("Dialog.Cancel", "Cancel", click, isCancel: true);

    /// <summary>
    /// Close can be both the default and the cancel button, so Enter and Escape can both trigger
    /// it.
    /// </summary>
    public System.Windows.Controls.Button AddClose(Action click, bool isDefault = false) => Add("Dialog.Close", "Close", click, isDefault, isCancel: true);

    public System.Windows.Controls.Button AddSave(Action click, bool primary = false) => Add("Dialog.Save", "Save", click, primary);

    /// <summary>Re-reads theme, language and zoom.</summary>
    public void ApplyChrome()
    {
        if (_hooks is null)
            return;
        if ((_hooks.Themes ?? ChromeControl.Themes) is { } themes)
            _palette.Theme = themes;
        if ((_hooks.Layouts ?? ChromeControl.Layouts) is { } layouts)
            _palette.Layout = layouts;
        _palette.Invalidate();
        // The zoom comes from the per-instance provider, then the class static, then
        // UiZoom.Current, and is snapped; with AllowUiZoom false it stays 1.0.
        var zoom = AllowUiZoom ? UiZoom.Snap((_hooks.Zoom ?? ChromeControl.Zoom ?? UiZoom.Current).Value) : 1.0;
        _zoomTransform.ScaleX = _zoomTransform.ScaleY = zoom;
        Background = _palette.Brush(ThemeKeys.Background);
        var languages = _hooks.Languages ?? ChromeControl.Languages;
        foreach (var (button, key, fallback, primary) in _buttons)
        {
            var text = languages?.Translate(key, LocalizedField.Title);
            // A missing translation, or one that comes back equal to the key, falls back to the
            // English caption; for example "Dialog.Ok" with no translation shows "OK".
            button.Content = string.IsNullOrEmpty(text) || text == key ? fallback : text;
            ChromeButton.Apply(button, _palette, primary);
        }
    }
}
