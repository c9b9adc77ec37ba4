// Stand-in for the outside ribbon library's ribbon, tabs, groups and backstage (namespace Fluent), written from their callers in Valrebex.WPF.Views and ReportDesigner.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    public class RibbonWindow : Window { }

    /// <summary>The ribbon: a tab control over its tabs (one selected at a time), with the application menu and the quick access items.</summary>
    [ContentProperty(nameof(Tabs))]
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register(nameof(Menu), typeof(UIElement), typeof(Ribbon));

        public Ribbon()
        {
            ItemsSource = Tabs;
            SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource != this) return;
                foreach (var tab in Tabs) tab.IsSelected = tab == SelectedItem;
                SelectedTabChanged?.Invoke(this, e);
            };
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new();
        public ObservableCollection<QuickAccessMenuItem> QuickAccessItems { get; } = new();
        public UIElement? Menu { get => (UIElement?)GetValue(MenuProperty); set => SetValue(MenuProperty, value); }
        public RibbonTabItem? SelectedTabItem { get => SelectedItem as RibbonTabItem; set => SelectedItem = value; }
        public int SelectedTabIndex { get => SelectedIndex; set => SelectedIndex = value; }

        public event SelectionChangedEventHandler? SelectedTabChanged;

        /// <summary>Each tab is shown in a tab page whose header is the tab's header.</summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is TabItem page && item is RibbonTabItem tab)
            {
                page.SetBinding(HeaderedContentControl.HeaderProperty, new System.Windows.Data.Binding(nameof(RibbonTabItem.Header)) { Source = tab });
                page.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(Visibility)) { Source = tab });
            }
        }
    }

    /// <summary>A ribbon tab: a header over the group boxes it holds.</summary>
    [ContentProperty(nameof(Groups))]
    public class RibbonTabItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(RibbonTabItem));

        public RibbonTabItem()
        {
            ItemsSource = Groups;
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)) { });
            ItemsPanel.VisualTree.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        }

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public ObservableCollection<RibbonGroupBox> Groups { get; } = new();
    }

    /// <summary>A group of controls on a tab, with an optional launcher button in its corner.</summary>
    public class RibbonGroupBox : HeaderedItemsControl
    {
        public static readonly RoutedEvent LauncherClickEvent = EventManager.RegisterRoutedEvent(nameof(LauncherClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RibbonGroupBox));
        public static readonly DependencyProperty IsLauncherVisibleProperty = DependencyProperty.Register(nameof(IsLauncherVisible), typeof(bool), typeof(RibbonGroupBox));
        public static readonly DependencyProperty LauncherToolTipProperty = DependencyProperty.Register(nameof(LauncherToolTip), typeof(object), typeof(RibbonGroupBox));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(RibbonGroupBox));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(RibbonGroupBox));

        /// <summary>The image the group shows when it is collapsed into a button.</summary>
        public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
        /// <summary>Whether the collapsed group's drop-down is open.</summary>
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }

        public bool IsLauncherVisible { get => (bool)GetValue(IsLauncherVisibleProperty); set => SetValue(IsLauncherVisibleProperty, value); }
        public object? LauncherToolTip { get => GetValue(LauncherToolTipProperty); set => SetValue(LauncherToolTipProperty, value); }
        public event RoutedEventHandler LauncherClick { add => AddHandler(LauncherClickEvent, value); remove => RemoveHandler(LauncherClickEvent, value); }
    }

    public class RibbonToolBar : ItemsControl { }

    /// <summary>The panel that lays out the group boxes of a tab.</summary>
    public class RibbonGroupsContainer : StackPanel
    {
    }

    /// <summary>The application menu: a header that opens a full-window page (its content).</summary>
    public class Backstage : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Backstage),
            new PropertyMetadata(false, (d, e) => ((Backstage)d).IsOpenChanged?.Invoke(d, e)));
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public event DependencyPropertyChangedEventHandler? IsOpenChanged;
    }

    public class BackstageTabControl : TabControl { }
    public class BackstageTabItem : TabItem { }

    /// <summary>The access keys shown on a control while the ribbon's key tips are on.</summary>
    public static class KeyTip
    {
        public static readonly DependencyProperty KeysProperty = DependencyProperty.RegisterAttached("Keys", typeof(string), typeof(KeyTip));
        public static void SetKeys(DependencyObject element, string? value) => element.SetValue(KeysProperty, value);
    }
}
