/*
 * An ItemsControl whose items panel is a Canvas, built once as a shared template in the static
 * constructor and assigned to every instance. Each item's container comes from CreateItemPresenter
 * and is filled through PreparePresenter with the item cast to T.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal abstract class CollectionBinderBase<T> : ItemsControl
    {
        static ItemsPanelTemplate DefaultItemsTemplate;

        private static ItemsPanelTemplate CreateItemTemplate()
        {
            var template = new ItemsPanelTemplate();
            var panel = new FrameworkElementFactory(typeof(System.Windows.Controls.Canvas));
            template.VisualTree = panel;

            return template;
        }

        static CollectionBinderBase()
        {
            DefaultItemsTemplate = CreateItemTemplate();
        }
        public CollectionBinderBase()
        {
            ItemsPanel = DefaultItemsTemplate;
        }

        internal abstract DependencyObject CreateItemPresenter();

        internal abstract void PreparePresenter(T item, FrameworkElement presenter);

        protected override DependencyObject GetContainerForItemOverride()
        {
            return CreateItemPresenter();
        }
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {

            // The cast throws for an item that is not a T, and a container that is not a
            // FrameworkElement arrives as null.
            PreparePresenter((T)item, element as FrameworkElement);
        }
    }
}
