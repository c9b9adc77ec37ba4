// Stand-in for DevComponents.WPF.Controls.ItemsControlExtensions (class) of the DevComponents WPF controls: written from their callers in the report designer's copy of the controls.
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public static class ItemsControlExtensions
    {
        /// <summary>The panel that hosts the items control's item containers, once its template has produced one.</summary>
        public static Panel GetItemsHost(this ItemsControl itemsControl)
        {
            if (itemsControl.Items.Count > 0 && itemsControl.ItemContainerGenerator.ContainerFromIndex(0) is System.Windows.DependencyObject container)
                return System.Windows.Media.VisualTreeHelper.GetParent(container) as Panel;
            return VisualTreeExtensions.GetFirstDescendent<Panel>(itemsControl, p => p.IsItemsHost);
        }
    }
}
