// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.VisualTreeExtensions: visual-tree helpers of the private copy of a third-party control set.
#nullable disable
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public static class VisualTreeExtensions
    {
        /// <summary>The nearest visual ancestor of the given type, or null.</summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var current = element == null ? null : VisualTreeHelper.GetParent(element); current != null; current = VisualTreeHelper.GetParent(current))
                if (current is T match) return match;
            return null;
        }

        /// <summary>The visual descendants of the given type, depth first.</summary>
        public static IEnumerable<T> GetVisuals<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match) yield return match;
                foreach (var descendant in child.GetVisuals<T>()) yield return descendant;
            }
        }

        /// <summary>The first visual descendant of the given type that matches the predicate (any, when it is null), depth first.</summary>
        public static T GetFirstDescendent<T>(this DependencyObject element, System.Func<T, bool> predicate = null) where T : DependencyObject
        {
            foreach (var candidate in element.GetVisuals<T>())
                if (predicate == null || predicate(candidate)) return candidate;
            return null;
        }

        /// <summary>Whether a point given in screen coordinates falls inside the element.</summary>
        public static bool IsPointWithin(this UIElement element, Point screenPoint)
        {
            if (element == null || PresentationSource.FromVisual(element) == null) return false;
            var local = element.PointFromScreen(screenPoint);
            return local.X >= 0 && local.Y >= 0 && local.X <= element.RenderSize.Width && local.Y <= element.RenderSize.Height;
        }

        /// <summary>The height left for content inside the scroll viewer, without its horizontal scroll bar.</summary>
        public static double UsableActualHeight(this ScrollViewer scrollViewer)
            => scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? scrollViewer.ViewportHeight : scrollViewer.ActualHeight;

        /// <summary>The width left for content inside the scroll viewer, without its vertical scroll bar.</summary>
        public static double UsableActualWidth(this ScrollViewer scrollViewer)
            => scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth;
    }
}
