/*
 * Chooses which of two data templates a ComboBox uses for an item. SelectTemplate returns
 * SelectedItemTemplate when the container's TemplatedParent is a ComboBox, and ItemTemplate
 * otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedItemTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            bool isSelectedItemTemplate = false;

            // A container that is not a FrameworkElement, or has no templated parent, leaves the
            // flag false and so gets ItemTemplate.
            FrameworkElement frameworkElement = container as FrameworkElement;
            if (null != frameworkElement)
            {
                DependencyObject parent = frameworkElement.TemplatedParent;
                if (null != parent)
                {
                    // Containers in the ComboBox's own template, such as its selection box, have
                    // the ComboBox as templated parent; dropdown item containers do not.
                    ComboBox comboBox = parent as ComboBox;
                    if (null != comboBox)
                    {
                        isSelectedItemTemplate = true;
                    }
                }
            }
            if (isSelectedItemTemplate)
            {
                return SelectedItemTemplate;
            }
            else
            {
                return ItemTemplate;
            }
        }
    }
}
