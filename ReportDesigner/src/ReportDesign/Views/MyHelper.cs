/*
 * Searches the WPF visual tree below a parent, depth-first and in child index order, for the first
 * descendant of type T, optionally requiring its FrameworkElement Name to equal childName. The
 * parent itself is never tested, and null is returned when the parent is null or nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace ReportDesign.Views
{
    /// <summary>
    /// 一些用于帮助简化操作的扩展
    /// </summary>
    static class MyHelper
    {
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childType = child as T;

                // A child that is not a T is searched recursively, and a hit anywhere in its
                // subtree ends the loop before later siblings are visited.
                if (childType == null)
                {
                    foundChild = FindChild<T>(child, childName);
                    if (null != foundChild) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // A T with a different name is not a match, but its own children are searched.
                    if (frameworkElement == null || frameworkElement.Name != childName)
                    {
                        foundChild = FindChild<T>(child, childName);
                        if (null != foundChild) break;
                        continue;
                    }
                    foundChild = (T)child;
                    break;
                }
                else
                {
                    // With a null or empty childName, the first T reached is returned whatever its
                    // name.
                    foundChild = (T)child;
                    break;
                }
            }
            return foundChild;
        }
    }
}
