using System.Windows;
using System.Windows.Controls;
using Fast.Wpf;
using TabControl = Fast.Wpf.TabControl;
using TabItem = Fast.Wpf.TabItem;

namespace Fast.Grid.ColorPicker;

public sealed partial class ColorSelectionPanel
{
    /// <summary>Preview on the left; known colours, wheel, ARGB and (when given) grid colours as tabs; OK and Cancel below.</summary>
    public ColorSelectionPanel()
    {
        _previewPanel = new ColorPreviewPanel { Margin = new Thickness(0, 0, 8, 0) };
        _knownColorGrid = new KnownColorListView();
        _gridColorGrid = new KnownColorListView();
        _wheelControl = new ColorWheelControl();
        _argbEditor = new ColorArgbEditor();
        // The grid tab is built but not added here; Initialize adds it only when grid colors are
        // given.
        _standardTab = new TabItem { Header = "Known", Content = WrapTabBody(_knownColorGrid) };
        _wheelTab = new TabItem { Header = "Wheel", Content = WrapTabBody(_wheelControl) };
        _argbTab = new TabItem { Header = "ARGB", Content = WrapTabBody(_argbEditor) };
        _gridTab = new TabItem { Header = "Grid", Content = WrapTabBody(_gridColorGrid) };
        _tabs = new TabControl { MinWidth = 280, Height = 260 };
        _tabs.Items.Add(_standardTab);
        _tabs.Items.Add(_wheelTab);
        _tabs.Items.Add(_argbTab);
        _tabs.SelectedItem = _standardTab;

        _buttons = new ButtonBar { AllowUiZoom = false, Padding = new Thickness(6) };
        // As the default button, OK also accepts on Enter.
        _buttons.AddOk(Accept, isDefault: true);
        _buttons.AddCancel(Cancel);
        _footerBar = new Border { Child = _buttons, BorderThickness = new Thickness(0, 1, 0, 0) };

        var body = new DockPanel { Margin = new Thickness(8) };
        // The preview docks left and the tabs, added last, fill the remaining width.
        DockPanel.SetDock(_previewPanel, Dock.Left);
        body.Children.Add(_previewPanel);
        body.Children.Add(_tabs);
        var root = new DockPanel();
        DockPanel.SetDock(_footerBar, Dock.Bottom);
        // The footer is added before the body so it docks at the bottom and the body fills the
        // rest.
        root.Children.Add(_footerBar);
        root.Children.Add(body);
        Content = root;
        // Wired last, once every child exists.
        WireEvents();
    }
}
