using System.Windows;
using System.Windows.Media;
using Fast.Dock.Layout;

namespace Fast.Dock.Host;

/// <summary>Finds the dock tab that shows a view.</summary>
public static class LayoutContentDiscovery
{
    /// <summary>The tab, in any live dock control, whose Content is <paramref name="view"/> itself.</summary>
    public static LayoutContent? FindLayoutContentFor(object view)
    {
        ArgumentNullException.ThrowIfNull(view);
        foreach (var dock in DockControl.LiveInstances())
        {
            var match = dock.Layout?.Descendents().OfType<LayoutContent>()
                .FirstOrDefault(c => ReferenceEquals(c.Content, view));
            if (match is not null)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>The tab whose view is <paramref name="element"/> or one of its ancestors.</summary>
    public static LayoutContent? FindHostingLayoutContent(DependencyObject element)
    {
        for (var current = element; current is not null; current = GetParent(current))
        {
            if (FindLayoutContentFor(current) is { } content)
            {
                return content;
            }
        }

        return null;
    }

    private static DependencyObject? GetParent(DependencyObject element)
    {
        var parent = element is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
        return parent ?? LogicalTreeHelper.GetParent(element);
    }
}
