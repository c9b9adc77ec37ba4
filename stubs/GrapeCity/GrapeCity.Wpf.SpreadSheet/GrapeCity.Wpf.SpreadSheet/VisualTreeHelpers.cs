// Stand-in for the visual-tree helpers of GrapeCity.Wpf.SpreadSheet that its own code calls but does not hold:
// TreeHelper (in GrapeCity.Wpf.SpreadSheet), the missing FindVisualParrent piece of UI.Helper.TreeHelper,
// Dialogs.MyHelper, and the FindChild / GetVisualParentOrSelf extension methods. They walk the WPF visual tree.
#nullable disable
using System.Windows;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet
{
    public static class TreeHelper
    {
        public static bool IsBelongTo(DependencyObject container, DependencyObject originalSource)
            => global::GrapeCity.Wpf.SpreadSheet.UI.Helper.TreeHelper.IsBelongTo(container, originalSource);

        public static double GetListBoxPreferredHeight(global::System.Windows.Controls.ListBox listBox, int itemCount, int minItems)
            => global::GrapeCity.Wpf.SpreadSheet.UI.Helper.TreeHelper.GetListBoxPreferredHeight(listBox, itemCount, minItems);

        public static T FindVisualParrent<T>(DependencyObject child) where T : class
            => global::GrapeCity.Wpf.SpreadSheet.UI.Helper.TreeHelper.FindVisualParrent<T>(child);

        public static T FindParent<T>(object source) where T : class
            => source is DependencyObject d ? global::GrapeCity.Wpf.SpreadSheet.UI.Helper.TreeHelper.FindVisualParrent<T>(d) : null;
    }

    internal static class VisualTreeExtensions
    {
        public static T FindChild<T>(this DependencyObject parent, string name) where T : FrameworkElement
            => global::GrapeCity.Wpf.SpreadSheet.Dialogs.MyHelper.FindChild<T>(parent, name);

        public static T GetVisualParentOrSelf<T>(this DependencyObject element) where T : class
        {
            for (var current = element; current != null; current = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
                if (current is T match) return match;
            return null;
        }
    }
}

namespace GrapeCity.Wpf.SpreadSheet.UI.Helper
{
    public static partial class TreeHelper
    {
        internal static T FindVisualParrent<T>(DependencyObject child) where T : class
        {
            var current = child;
            while (current != null)
            {
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
                if (current is T match) return match;
            }
            return null;
        }
    }
}

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal static class MyHelper
    {
        public static T FindChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && (string.IsNullOrEmpty(name) || element.Name == name)) return element;
                var found = FindChild<T>(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}
