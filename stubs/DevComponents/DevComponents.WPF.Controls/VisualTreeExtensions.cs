// Stand-in for DevComponents.WPF.Controls.VisualTreeExtensions (class) of the DevComponents WPF controls: visual tree helpers written from their callers in the report designer's copy of the controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DevComponents.WPF.Controls
{
    public static class VisualTreeExtensions
    {
        static DependencyObject ParentOf(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(element);
                if (parent != null) return parent;
            }
            return LogicalTreeHelper.GetParent(element);
        }

        /// <summary>The nearest ancestor of type T (the element itself when includeSelf), stopping below stopAt.</summary>
        public static T GetVisualParent<T>(this DependencyObject element, DependencyObject stopAt = null, bool includeSelf = false) where T : class
        {
            for (var current = includeSelf ? element : (element == null ? null : ParentOf(element)); current != null && current != stopAt; current = ParentOf(current))
                if (current is T found) return found;
            return null;
        }

        /// <summary>The visual descendants of type T, depth first, that match the filter.</summary>
        public static IEnumerable<T> GetVisuals<T>(this DependencyObject element, Func<T, bool> filter = null) where T : class
        {
            if (element == null) yield break;
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match && (filter == null || filter(match))) yield return match;
                foreach (var deeper in GetVisuals(child, filter)) yield return deeper;
            }
        }

        public static T GetFirstDescendent<T>(this DependencyObject element, Func<T, bool> filter = null) where T : class
        {
            return GetVisuals(element, filter).FirstOrDefault();
        }

        /// <summary>The top of the element's visual tree.</summary>
        public static UIElement GetVisualRoot(this DependencyObject element)
        {
            DependencyObject root = element;
            for (var parent = element == null ? null : VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent)) root = parent;
            return root as UIElement;
        }

        /// <summary>The elements of type T under the point, topmost first.</summary>
        public static IEnumerable<T> HitTestForAll<T>(this Visual visual, Point point) where T : class
        {
            var hits = new List<T>();
            VisualTreeHelper.HitTest(visual, null, result =>
            {
                var found = result.VisualHit.GetVisualParent<T>(null, true);
                if (found != null && !hits.Contains(found)) hits.Add(found);
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(point));
            return hits;
        }

        public static T HitTestForOne<T>(this Visual visual, Point point, Func<T, bool> filter = null) where T : class
        {
            return HitTestForAll<T>(visual, point).FirstOrDefault(t => filter == null || filter(t));
        }

        /// <summary>Whether the point (relative to relativeTo, or to the element) lies within the element's bounds.</summary>
        public static bool IsPointWithin(this FrameworkElement element, Point point, UIElement relativeTo = null)
        {
            if (relativeTo != null && relativeTo != element) point = relativeTo.TranslatePoint(point, element);
            return point.X >= 0 && point.Y >= 0 && point.X <= element.ActualWidth && point.Y <= element.ActualHeight;
        }

        /// <summary>The mouse position relative to the element.</summary>
        public static Point TrueCursorPosition(this UIElement element)
        {
            return Mouse.GetPosition(element);
        }

        /// <summary>A picture of the element as it is drawn now.</summary>
        public static Image ToImage(this UIElement element)
        {
            var size = element.RenderSize;
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(size.Width)), Math.Max(1, (int)Math.Ceiling(size.Height)), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            return new Image { Source = bitmap, Width = size.Width, Height = size.Height };
        }
    }
}
