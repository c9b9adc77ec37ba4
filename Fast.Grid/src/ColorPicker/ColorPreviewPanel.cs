/*
 * Shows the selected colour as a rounded swatch over a checkerboard with sample text, plus a hex
 * field and a known-name label, and reports hex edits outward. Assigning SelectedColor runs
 * OnSelectedColorChanged, which calls UpdatePreview to refill the swatch, the sample's foreground,
 * the hex text and the name. Hex edits are parsed on focus loss or Enter. A successful parse only
 * raises HexCommitted and leaves SelectedColor alone, so the owner must assign the colour back. A
 * failed parse rewrites the field from the current colour. _suppressHex keeps CommitHex from
 * acting while UpdatePreview writes the box text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Wpf;
using Label = Fast.Wpf.Label;
using TextBox = Fast.Wpf.TextBox;

namespace Fast.Grid.ColorPicker;

/// <summary>Large swatch, HEX field, and contrast-aware preview for the selected color.</summary>
public sealed class ColorPreviewPanel : UserControl
{
    public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register(
            nameof(SelectedColor),
            typeof(Color),
            typeof(ColorPreviewPanel),
            new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedColorChanged));

    private const double FieldWidth = 120;
    private const double FieldHeight = 28;
    private const double SwatchHeight = 56;
    private const double SwatchRadius = 8;

    private readonly Border _swatchChrome;
    private readonly Border _swatch;
    private readonly TextBlock _sample;
    private readonly Label _hexCaption;
    private readonly TextBox _hexBox;
    private readonly Label _knownName;
    private bool _suppressHex;

    public Color SelectedColor
    {
        get => (Color)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    public event Action<Color>? HexCommitted;

    public ColorPreviewPanel()
    {
        // Outer chrome owns the border stroke and rounded corners; the checkerboard, colour fill
        // and sample text are stacked inside it in one grid so they overlap.
        _swatchChrome = new Border
        {
            Width = FieldWidth,
            Height = SwatchHeight,
            CornerRadius = new CornerRadius(SwatchRadius),
            BorderThickness = new Thickness(1),
            ClipToBounds = false,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 0, 0, 10)
        };

        _swatch = new Border
        {
            BorderThickness = new Thickness(0)
        };

        _sample = new TextBlock
        {
            Text = "Aa Bb 123",
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false
        };

        var inner = new System.Windows.Controls.Grid();
        inner.Children.Add(new System.Windows.Shapes.Rectangle { Fill = CreateCheckerboard() });
        inner.Children.Add(_swatch);
        inner.Children.Add(_sample);
        _swatchChrome.Child = inner;
        // The rounded clip depends on the actual size, so it is rebuilt on every size change
        // rather than once here.
        _swatchChrome.SizeChanged += (_, _) => UpdateSwatchClip(inner);

        _hexCaption = new Label
        {
            Text = "Hex",
            TextKey = "Color.Hex",
            IsMuted = true,
            AllowUiZoom = false,
            Margin = new Thickness(0, 0, 0, 2)
        };

        _hexBox = new TextBox
        {
            AllowUiZoom = false,
            Width = FieldWidth,
            Height = FieldHeight,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        _knownName = new Label
        {
            IsMuted = true,
            AllowUiZoom = false,
            Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };

        var stack = new StackPanel();
        stack.Children.Add(_swatchChrome);
        stack.Children.Add(_hexCaption);
        stack.Children.Add(_hexBox);
        stack.Children.Add(_knownName);

        Content = stack;
        MinWidth = FieldWidth;

        _hexBox.LostFocus += (_, _) => CommitHex();
        _hexBox.KeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                CommitHex();
                e.Handled = true;
            }
        };

        // The property callback does not run for the default White value, so the first preview has
        // to be drawn explicitly.
        UpdatePreview(SelectedColor);
    }

    private void UpdateSwatchClip(FrameworkElement inner)
    {
        var w = inner.ActualWidth;
        var h = inner.ActualHeight;
        // Before layout the size can be zero; no clip is set then, and the next SizeChanged
        // supplies one.
        if (w <= 0 || h <= 0)
        {
            inner.Clip = null;
            return;
        }

        // Keep swatch inside rounded chrome; inset slightly under border stroke.
        var inset = _swatchChrome.BorderThickness.Left;
        // With SwatchRadius 8 and a 1-pixel border, the inner clip uses radius 7, which follows
        // the inside edge of the stroke.
        var r = Math.Max(0, SwatchRadius - inset);
        inner.Clip = new RectangleGeometry(new Rect(0, 0, w, h), r, r);
    }

    private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ColorPreviewPanel panel && e.NewValue is Color color)
        {
            panel.UpdatePreview(color);
        }
    }

    private void UpdatePreview(Color color)
    {
        _swatch.Background = new SolidColorBrush(color);
        _sample.Foreground = color.ContrastForegroundBrush();

        _suppressHex = true;
        try
        {
            // Opaque colours show the shorter RGB form; any alpha below 255, such as 128, switches
            // to the ARGB form so the transparency stays visible and editable.
            _hexBox.Text = color.A == 255
                ? ColorFormatting.FormatHexRgb(color)
                : ColorFormatting.FormatHexArgb(color);
        }
        finally
        {
            _suppressHex = false;
        }

        // A colour with no known name clears the label instead of leaving the previous name.
        _knownName.Text = ColorFormatting.TryGetKnownName(color) ?? string.Empty;
    }

    private void CommitHex()
    {
        if (_suppressHex)
        {
            return;
        }

        if (ColorFormatting.TryParse(_hexBox.Text, out var parsed))
        {
            HexCommitted?.Invoke(parsed);
        }
        else
        {
            // Invalid text is discarded by rewriting the field from the current SelectedColor.
            UpdatePreview(SelectedColor);
        }
    }

    public void ApplyTheme(ThemePalette palette)
    {
        _swatchChrome.BorderBrush = palette.Brush("BorderColor");
        _hexBox.ApplyChrome();
        _hexCaption.ApplyChrome();
        _knownName.ApplyChrome();
    }

    /// <summary>
    /// Builds a 12x12 tile with a light grey base and white 6x6 squares in two opposite corners,
    /// giving 6-pixel checks in absolute units. It shows through translucent swatch colours.
    /// </summary>
    private static DrawingBrush CreateCheckerboard()
    {
        var brush = new DrawingBrush
        {
            TileMode = TileMode.Tile,
            Viewport = new Rect(0, 0, 12, 12),
            ViewportUnits = BrushMappingMode.Absolute
        };

        var dark = new SolidColorBrush(Color.FromRgb(0xE8, 0xE8, 0xEC));
        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing(dark, null, new RectangleGeometry(new Rect(0, 0, 12, 12))));
        group.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 6, 6))));
        group.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(6, 6, 6, 6))));
        brush.Drawing = group;
        return brush;
    }
}
