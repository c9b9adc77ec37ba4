/*
 * A ListBox with its own default style that wraps each item in a SelectableItem, so every row gets
 * that item's highlight and click behaviour.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class SelectableItemBox : ListBox
    {
        static SelectableItemBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectableItemBox), new FrameworkPropertyMetadata(typeof(SelectableItemBox)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SelectableItem();
        }
    }
}
