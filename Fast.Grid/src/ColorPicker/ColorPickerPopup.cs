/*
 * Shows a ColorSelectionPanel in a WPF Popup and blocks the caller until the user makes a choice.
 * Show applies zoom and theme, then fills the panel. It anchors the popup below the target and
 * pushes a nested DispatcherFrame. Panel Accepted or Cancelled events, or the popup closing, end
 * that frame, and Show then returns the result. The popup and panel are created once in the
 * constructor and reused by each Show call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
namespace Fast.Grid.ColorPicker;

/// <summary>
/// Modal-ish popup that hosts <see cref="ColorSelectionPanel"/>. The caller passes
/// the theme palette so the popup matches the editor visually.
/// </summary>
public sealed class ColorPickerPopup
{
    private readonly Popup _popup;
    private readonly ColorSelectionPanel _panel;
    private readonly System.Windows.Controls.Border _chrome;
    /// <summary>
    /// Shared layout transform whose scale Show sets from the current UI zoom on each call.
    /// </summary>
    private readonly ScaleTransform _zoom = new(1, 1);

    public ColorPickerPopup()
    {
        _panel = new ColorSelectionPanel();

        var chrome = new System.Windows.Controls.Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(2),
            Child = _panel,
            SnapsToDevicePixels = true,
            Effect = new DropShadowEffect
            {
                BlurRadius = 24,
                ShadowDepth = 6,
                Opacity = 0.38,
                Direction = 270,
                Color = Colors.Black,
            },
            LayoutTransform = _zoom,
        };

        _chrome = chrome;

        // StaysOpen = true keeps clicks outside from closing it, so it closes only through the
        // panel's events or Close.
        _popup = new Popup
        {
            AllowsTransparency = true,
            StaysOpen = true,
            Placement = PlacementMode.Bottom,
            Child = _chrome,
        };
    }

    public bool IsOpen => _popup.IsOpen;

    /// <summary>
    /// Closing this way while Show is waiting fires OnClosed, which ends the frame with the result
    /// not accepted.
    /// </summary>
    public void Close() => _popup.IsOpen = false;

    /// <summary>
    /// Shows the popup anchored under <paramref name="placementTarget"/> and blocks
    /// (modally, via a nested dispatcher frame) until the user accepts or cancels.
    /// </summary>
    /// <returns>True when accepted; selected color is returned in <paramref name="selectedColor"/>.</returns>
    public bool Show(FrameworkElement placementTarget, Color initialColor,
        IEnumerable<Color>? gridColors, Fast.Wpf.ThemePalette palette, out Color selectedColor)
    {
        selectedColor = initialColor;

        // Mirror the control zoom onto the picker.
        double zoom = UiZoom.Snap((Fast.Wpf.ChromeControl.Zoom ?? UiZoom.Current).Value);
        _zoom.ScaleX = zoom;
        _zoom.ScaleY = zoom;
        Fast.Grid.Editors.PopupThemeStyling.ApplyChrome(_chrome, palette);
        _chrome.BorderBrush = Fast.Wpf.InputChrome.BorderBrush(palette);
        _panel.ApplyTheme(palette);

        // The panel is reset on every Show because the same instance is reused.
        _panel.Initialize(initialColor, gridColors);

        _popup.PlacementTarget = placementTarget;
        _popup.Placement = PlacementMode.Bottom;
        _popup.HorizontalOffset = 0;
        _popup.VerticalOffset = 4;

        var frame = new DispatcherFrame();
        bool accepted = false;
        Color picked = initialColor;

        // Only an accept copies the panel's selection. A cancel leaves picked at initialColor.
        void Finish(bool ok)
        {
            accepted = ok;
            if (ok)
            {
                picked = _panel.SelectedColor;
            }

            _popup.IsOpen = false;
            frame.Continue = false;
        }

        _panel.Accepted += OnAccepted;
        _panel.Cancelled += OnCancelled;
        _popup.Closed += OnClosed;

        _popup.IsOpen = true;
        // Runs a nested message loop here until a handler sets frame.Continue to false.
        Dispatcher.PushFrame(frame);

        selectedColor = picked;
        return accepted;

        void OnAccepted(object? s, System.EventArgs e)
        {
            // Unhooking before Finish keeps OnClosed from running for the close that Finish itself
            // causes. It also stops later Show calls from stacking handlers.
            Unhook();
            Finish(true);
        }

        void OnCancelled(object? s, System.EventArgs e)
        {
            Unhook();
            Finish(false);
        }

        // Handles closes that come from outside the panel. accepted stays false, so Show returns
        // false.
        void OnClosed(object? s, System.EventArgs e)
        {
            Unhook();
            frame.Continue = false;
        }

        void Unhook()
        {
            _panel.Accepted -= OnAccepted;
            _panel.Cancelled -= OnCancelled;
            _popup.Closed -= OnClosed;
        }
    }
}
