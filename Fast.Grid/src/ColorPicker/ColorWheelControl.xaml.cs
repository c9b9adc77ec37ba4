/*
 * Lets the user pick a colour on a hue/saturation wheel, with separate brightness and alpha
 * sliders. On Loaded, EnsureWheelBitmap draws a 220-pixel bitmap in which angle gives hue and
 * distance from the centre gives saturation at full brightness. It then records the centre and
 * radius that the marker and mouse maths reuse. Mouse input and slider moves build a new colour in
 * HSV and write it through SetSelectedColor. Outside writes to SelectedColor go through
 * SyncControlsFromColor to move the sliders and marker. _suppressUpdates stops the slider handlers
 * from reacting while the controls are being positioned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fast.Wpf;

namespace Fast.Grid.ColorPicker;

/// <summary>Hue/saturation wheel, alpha, and brightness controls for custom color selection.</summary>
public partial class ColorWheelControl : UserControl
{
    public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register(
            nameof(SelectedColor),
            typeof(Color),
            typeof(ColorWheelControl),
            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

    private WriteableBitmap? _wheelBitmap;
    private bool _suppressUpdates;
    private bool _draggingWheel;
    // Last known hue and saturation, kept so a colour at zero brightness can regain them.
    private double _lastHue;
    private double _lastSat;
    /// <summary>
    /// Stays 0 until the bitmap is built; UpdateWheelMarker and UpdateFromWheelPoint return early
    /// until then.
    /// </summary>
    private double _wheelRadius;
    private Point _wheelCenter;

    public Color SelectedColor
    {
        get => (Color)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    public event EventHandler? SelectedColorChanged;
    public event EventHandler? ColorAccepted;

    public ColorWheelControl()
    {
        InitializeComponent();
        Loaded += (_, _) => EnsureWheelBitmap();
    }

    private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ColorWheelControl control && e.NewValue is Color color)
        {
            control.SyncControlsFromColor(color);
            control.SelectedColorChanged?.Invoke(control, EventArgs.Empty);
        }
    }

    private void EnsureWheelBitmap()
    {
        _wheelBitmap = new WriteableBitmap(220, 220, 96, 96, PixelFormats.Bgra32, null);
        var pixels = new byte[220 * 220 * 4];
        const double cx = 110;
        const double cy = 110;
        // A radius of 108 leaves a 2-pixel transparent margin inside the 220-pixel square.
        var radius = cx - 2;

        for (var y = 0; y < 220; y++)
        {
            for (var x = 0; x < 220; x++)
            {
                var dx = x - cx;
                var dy = y - cy;
                var dist = Math.Sqrt((dx * dx) + (dy * dy));
                var idx = ((y * 220) + x) * 4;
                // Pixels outside the disc get alpha 0, and the rest of their bytes stay zero, so
                // the corners are transparent.
                if (dist > radius)
                {
                    pixels[idx + 3] = 0;
                    continue;
                }

                // Atan2 gives -180 to 180 degrees; adding 360 and taking mod 360 maps this to [0,
                // 360). For example, a point straight above the centre is -90, which becomes 270.
                // Because y grows downward, hue 90 sits below the centre.
                var hue = (((Math.Atan2(dy, dx) * 180.0 / Math.PI) + 360.0) % 360.0);
                var sat = dist / radius;
                var color = new HsvColor(hue, sat, 1.0).ToRgb(255);
                // Bgra32 stores bytes in blue, green, red, alpha order.
                pixels[idx] = color.B;
                pixels[idx + 1] = color.G;
                pixels[idx + 2] = color.R;
                pixels[idx + 3] = 255;
            }
        }

        _wheelBitmap.WritePixels(new Int32Rect(0, 0, 220, 220), pixels, 220 * 4, 0);
        WheelImage.Source = _wheelBitmap;
        WheelImage.Width = 220;
        WheelImage.Height = 220;
        WheelHitArea.Width = 220;
        WheelHitArea.Height = 220;
        WheelOverlay.Width = 220;
        WheelOverlay.Height = 220;
        BrightnessSlider.Height = 220;
        _wheelCenter = new Point(cx, cy);
        _wheelRadius = radius;
        // Property changes made before the bitmap existed were skipped by SyncControlsFromColor,
        // so the controls are synced now.
        SyncControlsFromColor(SelectedColor);
    }

    private void SyncControlsFromColor(Color color)
    {
        if (_suppressUpdates || _wheelBitmap is null)
        {
            return;
        }

        _suppressUpdates = true;
        try
        {
            var hsv = HsvColor.FromRgb(color);
            // Hue and saturation are remembered only from colours with some brightness, so passing
            // through black does not overwrite them.
            if (hsv.V > 0)
            {
                _lastHue = hsv.H;
                _lastSat = hsv.S;
            }

            // These assignments raise the sliders' ValueChanged; the flag set above makes those
            // handlers return without rebuilding the colour.
            BrightnessSlider.Value = hsv.V;
            AlphaSlider.Value = color.A;
            UpdateAlphaGradient(color);
            UpdateWheelMarker(hsv.H, hsv.S);
        }
        finally
        {
            _suppressUpdates = false;
        }
    }

    private void UpdateAlphaGradient(Color color)
    {
        // The alpha track runs from a fully transparent copy of the colour to its opaque form.
        var full = Color.FromArgb(0xFF, color.R, color.G, color.B);
        AlphaGradient.GradientStops.Clear();
        AlphaGradient.GradientStops.Add(new GradientStop(Color.FromArgb(0x00, full.R, full.G, full.B), 0));
        AlphaGradient.GradientStops.Add(new GradientStop(full, 1));
    }

    private void UpdateWheelMarker(double hue, double saturation)
    {
        if (_wheelRadius <= 0)
        {
            return;
        }

        // This uses the same angle convention as the bitmap. For example, hue 90 with saturation
        // 0.5 and radius 108 places the marker centre at (110, 164).
        var angle = hue * Math.PI / 180.0;
        var dist = saturation * _wheelRadius;
        var x = _wheelCenter.X + (Math.Cos(angle) * dist);
        var y = _wheelCenter.Y + (Math.Sin(angle) * dist);
        Canvas.SetLeft(WheelMarker, x - (WheelMarker.Width / 2));
        Canvas.SetTop(WheelMarker, y - (WheelMarker.Height / 2));
    }

    private void ApplyHueSat(double hue, double saturation)
    {
        if (_suppressUpdates)
        {
            return;
        }

        _lastHue = hue;
        _lastSat = saturation;
        var current = HsvColor.FromRgb(SelectedColor);
        // Brightness comes from the slider rather than from the current colour, so dragging across
        // the wheel keeps the chosen brightness.
        var next = current.WithHueSat(hue, saturation).WithValue(BrightnessSlider.Value);
        SetSelectedColor(next.ToRgb((byte)AlphaSlider.Value));
    }

    private void SetSelectedColor(Color color)
    {
        // The flag makes the property callback's SyncControlsFromColor return early, so the
        // sliders are not repositioned during a drag.
        _suppressUpdates = true;
        try
        {
            SelectedColor = color;
            UpdateAlphaGradient(color);
            var hsv = HsvColor.FromRgb(color);
            UpdateWheelMarker(hsv.H, hsv.S);
        }
        finally
        {
            _suppressUpdates = false;
        }

        SelectedColorChanged?.Invoke(this, EventArgs.Empty);
    }

    private void WheelHitArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        WheelHitArea.Focus();
        // A double-click sets the colour from that point, ends any drag and raises ColorAccepted.
        if (e.ClickCount == 2)
        {
            UpdateFromWheelPoint(e.GetPosition(WheelHitArea));
            _draggingWheel = false;
            WheelHitArea.ReleaseMouseCapture();
            e.Handled = true;
            ColorAccepted?.Invoke(this, EventArgs.Empty);
            return;
        }

        _draggingWheel = true;
        // Capturing the mouse keeps MouseMove arriving while the pointer is outside the wheel
        // during a drag.
        WheelHitArea.CaptureMouse();
        UpdateFromWheelPoint(e.GetPosition(WheelHitArea));
        e.Handled = true;
    }

    private void WheelHitArea_MouseMove(object sender, MouseEventArgs e)
    {
        if (!_draggingWheel)
        {
            return;
        }

        UpdateFromWheelPoint(e.GetPosition(WheelHitArea));
    }

    private void WheelHitArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        _draggingWheel = false;
        WheelHitArea.ReleaseMouseCapture();
    }

    private void UpdateFromWheelPoint(Point point)
    {
        if (_wheelRadius <= 0)
        {
            return;
        }

        var dx = point.X - _wheelCenter.X;
        var dy = point.Y - _wheelCenter.Y;
        // The distance is clamped so a pointer outside the disc gives saturation 1 at that angle.
        var dist = Math.Min(Math.Sqrt((dx * dx) + (dy * dy)), _wheelRadius);
        var hue = (((Math.Atan2(dy, dx) * 180.0 / Math.PI) + 360.0) % 360.0);
        var sat = dist / _wheelRadius;
        UpdateWheelMarker(hue, sat);
        ApplyHueSat(hue, sat);
    }

    private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_suppressUpdates)
        {
            return;
        }

        var current = HsvColor.FromRgb(SelectedColor);
        // At zero brightness the remembered hue and saturation are restored, so raising brightness
        // from black returns the earlier hue instead of grey.
        if (current.V <= 0)
        {
            current = current.WithHueSat(_lastHue, _lastSat);
        }
        else
        {
            _lastHue = current.H;
            _lastSat = current.S;
        }

        var result = current.WithValue(e.NewValue).ToRgb((byte)AlphaSlider.Value);
        SetSelectedColor(result);
    }

    private void AlphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_suppressUpdates)
        {
            return;
        }

        var c = SelectedColor;
        // Rounds the slider value, so 127.6 becomes alpha 128; the HSV paths elsewhere cast to
        // byte, which truncates instead.
        SetSelectedColor(Color.FromArgb((byte)Math.Round(e.NewValue), c.R, c.G, c.B));
    }

    public void ApplyTheme(ThemePalette palette)
    {
        Foreground = palette.Brush("Foreground");
        TransparencyLabel.ApplyChrome();
        BrightnessLabel.ApplyChrome();
        BrightnessSlider.ApplyChrome();
        AlphaSlider.ApplyChrome();
        AlphaBorder.BorderBrush = palette.Brush("BorderColor");
    }
}
