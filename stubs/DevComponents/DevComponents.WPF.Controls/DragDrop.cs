// Stand-in for DevComponents.WPF.Controls.DragDrop (class) of the DevComponents WPF controls: the attached drag and drop settings and events, written from their callers in the report designer's copy of the controls.
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Registers attached drag and drop settings, whose flags default to false, and two bubbling
    /// routed events. In this stub the accessors only store and read values, and no drag or drop
    /// behaviour is wired to them.
    /// </summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));
        public static readonly DependencyProperty CapturesMouseOkProperty = DependencyProperty.RegisterAttached("CapturesMouseOk", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(DropHandler), typeof(DragDrop));
        public static readonly DependencyProperty DropAdornerTemplateProperty = DependencyProperty.RegisterAttached("DropAdornerTemplate", typeof(DataTemplate), typeof(DragDrop));

        public static readonly RoutedEvent DroppingEvent = EventManager.RegisterRoutedEvent("Dropping", RoutingStrategy.Bubble, typeof(DragDropEventHandler), typeof(DragDrop));
        public static readonly RoutedEvent DroppedEvent = EventManager.RegisterRoutedEvent("Dropped", RoutingStrategy.Bubble, typeof(DragDropEventHandler), typeof(DragDrop));

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);
        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);
        public static void SetCapturesMouseOk(UIElement element, bool value) => element.SetValue(CapturesMouseOkProperty, value);
        public static DropHandler GetDropHandler(UIElement element) => (DropHandler)element.GetValue(DropHandlerProperty);
        public static DataTemplate GetDropAdornerTemplate(UIElement element) => (DataTemplate)element.GetValue(DropAdornerTemplateProperty);
    }
}
