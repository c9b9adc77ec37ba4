using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Wpf;

namespace Fast.Grid.ColorPicker;

/// <summary>A list of colour swatches with their names; click selects, double click or Enter accepts.</summary>
public sealed class KnownColorListView : UserControl
{
    private readonly ListBox _list = new() { BorderThickness = new Thickness(0) };

    public KnownColorListView()
    {
        ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);
        _list.SelectionChanged += (_, _) =>
        {
            if (_list.SelectedItem is ListBoxItem { Tag: Color color })
                ColorSelected?.Invoke(color);
        };
        _list.MouseDoubleClick += (_, _) => AcceptSelected();
        _list.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                AcceptSelected();
                e.Handled = true;
            }
        };
        Content = _list;
    }

    public event Action<Color>? ColorSelected;

    public event Action<Color>? ColorAccepted;

    /// <summary>Fills the list: the given colours, or every known named colour when null.</summary>
    public void LoadColors(IEnumerable<Color>? colors)
    {
        _list.Items.Clear();
        var entries = colors?.Select(c => (Color: c, Name: ColorFormatting.TryGetKnownName(c) ?? ColorFormatting.Format(c)))
                      ?? ColorFormatting.KnownColorNamesList.Select(n => (Color: (Color)ColorConverter.ConvertFromString(n), Name: n));
        foreach (var (color, name) in entries)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(new Border
            {
                Width = 16,
                Height = 16,
                Margin = new Thickness(0, 1, 6, 1),
                CornerRadius = new CornerRadius(2),
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray,
                Background = new SolidColorBrush(color)
            });
            row.Children.Add(new TextBlock { Text = name, VerticalAlignment = VerticalAlignment.Center });
            _list.Items.Add(new ListBoxItem { Content = row, Tag = color });
        }
    }

    public void ApplyTheme(ThemePalette palette)
    {
        var background = palette.Brush("Background");
        _list.Background = background;
        _list.Foreground = palette.Brush("Foreground");
        _list.ItemContainerStyle = ChromeSystemColors.CreateListBoxItemStyle(background, palette.Brush("Foreground"),
            palette.Brush("SelectionColor"), ChromeSystemColors.ContrastOf(palette, "SelectionColor"));
    }

    private void AcceptSelected()
    {
        if (_list.SelectedItem is ListBoxItem { Tag: Color color })
            ColorAccepted?.Invoke(color);
    }
}
