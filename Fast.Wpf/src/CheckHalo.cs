using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>An identity-colour ring drawn around a check box.</summary>
public static class CheckHalo
{
    /// <summary>Colour of an optional theme colour; a missing or fully transparent one gives no halo.</summary>
    public static Color? FromFast(FastColor? color) =>
        color is { A: > 0 } c ? Color.FromArgb(c.A, c.R, c.G, c.B) : null;

    /// <summary>Paints <paramref name="halo"/> as a rounded ring <paramref name="pad"/> wide around the host's child.</summary>
    public static void Apply(Border host, Color halo, double pad)
    {
        var brush = new SolidColorBrush(halo);
        brush.Freeze();
        host.Background = brush;
        host.Padding = new Thickness(pad);
        host.CornerRadius = new CornerRadius(3 + pad);
    }
}
