/*
 * Declares event-handler delegate types for column, drag-and-drop, item-container, items-changed
 * and sort-request events, each taking a sender plus a matching event-argument object.
 */
namespace DevComponents.WPF.Controls
{
    public delegate void ColumnEventHandler(object sender, ColumnEventArgs args);

    public delegate void ColumnRoutedEventHandler(object sender, ColumnRoutedEventArgs args);

    public delegate void DragDropEventHandler(object sender, DragDropRoutedEventArgs e);

    public delegate void ItemContainerEventHandler(object sender, ItemContainerEventArgs e);

    public delegate void ItemsChangedRoutedEventHandler(object sender, ItemsChangedRoutedEventArgs e);

    public delegate void SortByColumnRequestedEventHandler(object sender, SortByColumnRequestedEventArgs args);

    /// <summary>
    /// TEventArgs has no constraint, so any type, including a value type, can serve as the
    /// argument.
    /// </summary>
    public delegate void WeakEventHandler<TEventArgs>(object sender, TEventArgs args);
}
