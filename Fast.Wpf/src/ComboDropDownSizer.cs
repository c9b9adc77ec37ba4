using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>Drop-down sizing and surface colours for combo boxes.</summary>
public static class ComboDropDownSizer
{
    private static readonly DependencyProperty TextReaderProperty =
        DependencyProperty.RegisterAttached("TextReader", typeof(object), typeof(ComboDropDownSizer));

    /// <summary>The drop-down opens at least as wide as the combo and wide enough for its longest item text.</summary>
    public static void Attach(System.Windows.Controls.ComboBox combo)
    {
        combo.DropDownOpened += (_, _) =>
        {
            if (combo.Template?.FindName("PART_Popup", combo) is not Popup { Child: FrameworkElement surface })
                return;
            var typeface = new Typeface(combo.FontFamily, combo.FontStyle, combo.FontWeight, combo.FontStretch);
            var dpi = VisualTreeHelper.GetDpi(combo).PixelsPerDip;
            var widest = 0.0;
            foreach (var item in combo.Items)
            {
                var text = item is null ? string.Empty : GetDisplayText(combo, item);
                var formatted = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, combo.FontSize, Brushes.Black, dpi);
                widest = Math.Max(widest, formatted.WidthIncludingTrailingWhitespace);
            }

            // Room for the item padding and a vertical scroll bar.
            surface.MinWidth = Math.Max(combo.ActualWidth, widest + 16 + SystemParameters.VerticalScrollBarWidth);
        };
    }

    /// <summary>Paints the drop-down surface: the template's drop-down border and the system keys stock parts read.</summary>
    public static void ApplyDropDownSurface(System.Windows.Controls.ComboBox combo, Brush background, Brush foreground)
    {
        combo.Resources[SystemColors.WindowBrushKey] = background;
        combo.Resources[SystemColors.WindowTextBrushKey] = foreground;
        combo.ApplyTemplate();
        if (combo.Template?.FindName("DropDownBorder", combo) is Border border)
            border.Background = background;
        TextElementForeground(combo, foreground);
    }

    /// <summary>The text an item shows: TextSearch.TextPath, else DisplayMemberPath, else ToString.</summary>
    public static string GetDisplayText(System.Windows.Controls.ComboBox combo, object item)
    {
        var path = TextSearch.GetTextPath(combo);
        if (string.IsNullOrEmpty(path))
            path = combo.DisplayMemberPath;
        if (string.IsNullOrEmpty(path))
            return item.ToString() ?? string.Empty;
        var reader = new FrameworkElement { DataContext = item };
        reader.SetBinding(TextReaderProperty, new Binding(path) { Mode = BindingMode.OneTime });
        return reader.GetValue(TextReaderProperty)?.ToString() ?? string.Empty;
    }

    private static void TextElementForeground(System.Windows.Controls.ComboBox combo, Brush foreground)
    {
        if (combo.Template?.FindName("PART_Popup", combo) is Popup { Child: Control surface })
            surface.Foreground = foreground;
    }
}
