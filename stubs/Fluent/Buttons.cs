// Stand-in for the outside ribbon library's buttons (namespace Fluent), written from their callers in Valrebex.WPF.Views and ReportDesigner.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Button));
        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(Button));
        /// <summary>The small image (an ImageSource, or a pack URI string) and the large one.</summary>
        public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public object? LargeIcon { get => GetValue(LargeIconProperty); set => SetValue(LargeIconProperty, value); }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(Button));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(Button));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public RibbonControlSize Size { get => (RibbonControlSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public string SizeDefinition { get => (string)GetValue(SizeDefinitionProperty); set => SetValue(SizeDefinitionProperty, value); }
    }

    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(ToggleButton));
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(ToggleButton));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public RibbonControlSize Size { get => (RibbonControlSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public string SizeDefinition { get => (string)GetValue(SizeDefinitionProperty); set => SetValue(SizeDefinitionProperty, value); }
    }

    public class CheckBox : System.Windows.Controls.CheckBox
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(CheckBox));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(CheckBox));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public string SizeDefinition { get => (string)GetValue(SizeDefinitionProperty); set => SetValue(SizeDefinitionProperty, value); }
    }

    /// <summary>
    /// Empty in this stub, so it is a plain WPF ComboBox, unlike Fluent's own ComboBox, which adds
    /// ribbon members such as Header.
    /// </summary>
    public class ComboBox : System.Windows.Controls.ComboBox { }

    /// <summary>
    /// Empty in this stub, so it is a plain WPF TextBox, unlike Fluent's own TextBox, which adds
    /// ribbon members such as Header.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox { }

    /// <summary>A button that drops down a menu of its items.</summary>
    public class DropDownButton : HeaderedItemsControl, IDropDownControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(DropDownButton));
        public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(DropDownButton));
        /// <summary>The small image (an ImageSource, or a pack URI string) and the large one.</summary>
        public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public object? LargeIcon { get => GetValue(LargeIconProperty); set => SetValue(LargeIconProperty, value); }
        public static readonly DependencyProperty SizeProperty = RibbonProperties.SizeProperty.AddOwner(typeof(DropDownButton));
        public static readonly DependencyProperty SizeDefinitionProperty = RibbonProperties.SizeDefinitionProperty.AddOwner(typeof(DropDownButton));
        /// <summary>
        /// In this stub, setting IsDropDownOpen only raises DropDownOpened or DropDownClosed. There
        /// is no popup, and clicking the button opens nothing, unlike Fluent's DropDownButton,
        /// which shows its items in a drop-down when clicked.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DropDownButton)d).OnIsDropDownOpenChanged((bool)e.NewValue)));

        public RibbonControlSize Size { get => (RibbonControlSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public string SizeDefinition { get => (string)GetValue(SizeDefinitionProperty); set => SetValue(SizeDefinitionProperty, value); }
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }

        public event EventHandler? DropDownOpened;
        public event EventHandler? DropDownClosed;

        protected virtual void OnIsDropDownOpenChanged(bool isOpen)
        {
            if (isOpen) DropDownOpened?.Invoke(this, EventArgs.Empty);
            else DropDownClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A drop-down button whose main part is a button of its own.</summary>
    public class SplitButton : DropDownButton
    {
        /// <summary>
        /// Nothing in this stub raises Click, and IsChecked never changes by itself. Fluent's
        /// SplitButton raises Click when its button part is clicked, and when IsCheckable is true
        /// it toggles IsChecked.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));
        public static readonly DependencyProperty IsCheckableProperty = DependencyProperty.Register(nameof(IsCheckable), typeof(bool), typeof(SplitButton));
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(SplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsCheckable { get => (bool)GetValue(IsCheckableProperty); set => SetValue(IsCheckableProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event RoutedEventHandler Click { add => AddHandler(ClickEvent, value); remove => RemoveHandler(ClickEvent, value); }
    }

    public class MenuItem : System.Windows.Controls.MenuItem
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(nameof(GroupName), typeof(string), typeof(MenuItem));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(MenuItem));
        /// <summary>Marks the item as the current choice of its menu.</summary>
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        /// <summary>Checkable items of one group are exclusive: checking one unchecks the others under the same parent.</summary>
        public string? GroupName { get => (string?)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }

        public event EventHandler? DropDownOpened;

        protected override void OnSubmenuOpened(RoutedEventArgs e)
        {
            base.OnSubmenuOpened(e);
            DropDownOpened?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (string.IsNullOrEmpty(GroupName) || ItemsControl.ItemsControlFromItemContainer(this) is not { } parent) return;
            foreach (var other in parent.Items.OfType<MenuItem>())
                if (other != this && other.GroupName == GroupName) other.IsChecked = false;
        }
    }

    public class QuickAccessMenuItem : MenuItem { }

    public class ScreenTip : ToolTip
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ScreenTip));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ScreenTip));
        public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        /// <summary>True places the tip under the ribbon rather than under the control.</summary>
        public bool IsRibbonAligned { get; set; } = true;
    }

    /// <summary>A list of items shown in rows, grouped by the value of the item property that GroupBy names.</summary>
    public class Gallery : ListBox
    {
        public static readonly DependencyProperty GroupByProperty = DependencyProperty.Register(nameof(GroupBy), typeof(string), typeof(Gallery),
            new PropertyMetadata(null, (d, e) => ((Gallery)d).ApplyGrouping()));
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(nameof(ItemWidth), typeof(double), typeof(Gallery), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxItemsInRowProperty = DependencyProperty.Register(nameof(MaxItemsInRow), typeof(int), typeof(Gallery), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty SelectableProperty = DependencyProperty.Register(nameof(Selectable), typeof(bool), typeof(Gallery), new PropertyMetadata(true));

        public string? GroupBy { get => (string?)GetValue(GroupByProperty); set => SetValue(GroupByProperty, value); }
        public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
        public int MaxItemsInRow { get => (int)GetValue(MaxItemsInRowProperty); set => SetValue(MaxItemsInRowProperty, value); }
        /// <summary>False keeps a clicked item from staying selected.</summary>
        public bool Selectable { get => (bool)GetValue(SelectableProperty); set => SetValue(SelectableProperty, value); }

        protected override DependencyObject GetContainerForItemOverride() => new GalleryItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is GalleryItem;

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplyGrouping();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!Selectable && SelectedIndex != -1) SelectedIndex = -1;
        }

        void ApplyGrouping()
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(ItemsSource ?? Items);
            if (view?.GroupDescriptions == null) return;
            view.GroupDescriptions.Clear();
            if (!string.IsNullOrEmpty(GroupBy)) view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription(GroupBy));
        }
    }

    /// <summary>The panel that lays out a gallery's items in rows.</summary>
    public class GalleryPanel : WrapPanel { }

    /// <summary>An item of a gallery: clicking it raises Click and runs its command.</summary>
    public class GalleryItem : ListBoxItem
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GalleryItem));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(GalleryItem));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(GalleryItem));
        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(nameof(Group), typeof(string), typeof(GalleryItem));
        public static readonly DependencyProperty IsHighlightProperty = DependencyProperty.Register(nameof(IsHighlight), typeof(bool), typeof(GalleryItem));
        /// <summary>Whether the item is drawn as the one under the pointer or keyboard.</summary>
        public bool IsHighlight { get => (bool)GetValue(IsHighlightProperty); set => SetValue(IsHighlightProperty, value); }

        public GalleryItem() { }

        /// <summary>A separator item (true) takes no clicks.</summary>
        public GalleryItem(bool isSeparator)
        {
            if (isSeparator) { IsEnabled = false; Focusable = false; }
        }

        public System.Windows.Input.ICommand? Command { get => (System.Windows.Input.ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string? Group { get => (string?)GetValue(GroupProperty); set => SetValue(GroupProperty, value); }

        public event RoutedEventHandler Click { add => AddHandler(ClickEvent, value); remove => RemoveHandler(ClickEvent, value); }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsEnabled) return;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Fluent's IDropDownControl, which declares members such as
    /// IsDropDownOpen. Code holding only this interface can reach none of them here.
    /// </summary>
    public interface IDropDownControl
    {
    }
}
