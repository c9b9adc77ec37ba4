/*
 * Declares contracts for column-owning items controls, drag-drop adorners, enumerable and ranged
 * item providers, property-grid validators and root-line adorners. IColumnsOwner extends
 * IItemsControl, so an implementer must provide the container members and item state as well as
 * scrolling, focus and sorting members.
 */
namespace DevComponents.WPF.Controls
{
    using System.Collections;
    using System.ComponentModel;
    using System.Windows;

    public interface IColumnsOwner : IItemsControl
    {
        bool IsKeyboardFocusWithin { get; }
        System.Windows.Controls.ScrollViewer ScrollViewer { get; }
        bool IsSelectionFocusAware { get; }
        bool HighlightSelectedCellColumnHeader { get; }
        void SortByColumn(ColumnDefinition column, ListSortDirection direction);
        event DependencyPropertyChangedEventHandler IsKeyboardFocusWithinChanged;
    }

    public interface IDragDropAdorner
    {
        void Detach();
        void SetPosition(Point position);
        Point PositionOffset { get; set; }
        double Height { get; set; }
        double Width { get; set; }
    }

    public interface IEnumerableProvider
    {
        bool HasItems { get; }
        IEnumerable GetEnumerable();
    }

    public interface IItemsControl
    {
        bool IsItemItsOwnContainer(object item);
        FrameworkElement GetContainerForItem(object item);
        void PrepareContainer(FrameworkElement container, object item);
        void ClearContainer(FrameworkElement container);
        ItemContainerManager ItemContainerManager { get; }
        System.Windows.Controls.Panel ItemsHost { get; }
        ItemsCollection Items { get; }
        bool HasItems { get; }
    }

    /// <summary>
    /// GetRange(start, count) returns a slice of the Count items; extending INotifyPropertyChanged
    /// lets consumers subscribe to PropertyChanged on the provider.
    /// </summary>
    public interface IItemsProvider : INotifyPropertyChanged
    {
        bool HasItems { get; }
        int Count { get; }
        IList GetRange(int start, int count);
    }

    public interface IPropertyGridPropertyValidator
    {
        string Validate(PropertyGridProperty property);
    }

    public interface IRootLineAdorner
    {
        void Attach();
        void Detatch();
        void Refresh();
    }

    /// <summary>
    /// Internal, so only this assembly can implement or consume it; Element is read-only through
    /// the interface.
    /// </summary>
    internal interface IWeakElementHelper<T>
    {
        T Element { get; }
    }
}
