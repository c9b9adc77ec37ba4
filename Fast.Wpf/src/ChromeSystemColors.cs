using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>
/// Theme brushes for stock WPF parts: the system-colour keys their templates read, item styles
/// with theme highlight, and a readable foreground for any fill.
/// </summary>
public static class ChromeSystemColors
{
    /// <summary>Black or white, whichever reads better on <paramref name="background"/>; non-solid brushes get black.</summary>
    public static Brush ContrastOf(Brush? background)
    {
        if (background is not SolidColorBrush solid)
            return Brushes.Black;
        var c = solid.Color;
        // The same rule as FastColor.ContrastForeground, so grid cells and chrome agree.
        return FastColor.FromRgb(c.R, c.G, c.B).ContrastForeground().R == 0 ? Brushes.Black : Brushes.White;
    }

    /// <summary>Contrast foreground for the theme colour <paramref name="key"/>.</summary>
    public static Brush ContrastOf(ThemePalette palette, string key) => ContrastOf(palette.Brush(key));

    /// <summary>Points the system-colour keys that stock templates (text boxes, lists, combo drop-downs) read at the theme brushes.</summary>
    public static void ApplyWindowChrome(ResourceDictionary resources, Brush background, Brush foreground, Brush border, Brush selection, Brush selectionForeground)
    {
        resources[SystemColors.WindowBrushKey] = background;
        resources[SystemColors.WindowTextBrushKey] = foreground;
        resources[SystemColors.ControlBrushKey] = background;
        resources[SystemColors.ControlTextBrushKey] = foreground;
        resources[SystemColors.ActiveBorderBrushKey] = border;
        resources[SystemColors.HighlightBrushKey] = selection;
        resources[SystemColors.HighlightTextBrushKey] = selectionForeground;
        resources[SystemColors.InactiveSelectionHighlightBrushKey] = selection;
        resources[SystemColors.InactiveSelectionHighlightTextBrushKey] = selectionForeground;
    }

    /// <summary>Menu variant: highlight and menu surface keys.</summary>
    public static void ApplyMenuHighlight(ResourceDictionary resources, Brush selection, Brush selectionForeground, Brush background, Brush foreground)
    {
        resources[SystemColors.MenuHighlightBrushKey] = selection;
        resources[SystemColors.HighlightBrushKey] = selection;
        resources[SystemColors.HighlightTextBrushKey] = selectionForeground;
        resources[SystemColors.MenuBrushKey] = background;
        resources[SystemColors.MenuBarBrushKey] = background;
        resources[SystemColors.MenuTextBrushKey] = foreground;
    }

    /// <summary>Menu item style with theme colours; sub-menu rows use the shared chrome row template.</summary>
    public static Style CreateMenuItemStyle(Style? basedOn, Brush background, Brush foreground, Brush selection, Brush selectionForeground, bool topLevel)
    {
        var style = new Style(typeof(MenuItem), basedOn);
        style.Setters.Add(new Setter(Control.BackgroundProperty, topLevel ? Brushes.Transparent : background));
        style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
        if (!topLevel)
            style.Setters.Add(new Setter(Control.TemplateProperty, ChromeMenuItem.SubmenuTemplate()));
        var highlighted = new Trigger { Property = MenuItem.IsHighlightedProperty, Value = true };
        highlighted.Setters.Add(new Setter(Control.BackgroundProperty, selection));
        highlighted.Setters.Add(new Setter(Control.ForegroundProperty, selectionForeground));
        style.Triggers.Add(highlighted);
        return style;
    }

    public static Style CreateComboBoxItemStyle(Brush background, Brush foreground, Brush selection, Brush selectionForeground) =>
        CreateItemStyle(typeof(ComboBoxItem), ComboBoxItem.IsHighlightedProperty, background, foreground, selection, selectionForeground);

    public static Style CreateListBoxItemStyle(Brush background, Brush foreground, Brush selection, Brush selectionForeground) =>
        CreateItemStyle(typeof(ListBoxItem), UIElement.IsMouseOverProperty, background, foreground, selection, selectionForeground);

    /// <summary>
    /// A flat item template (border and content) whose colours follow the setters, so hover and
    /// selection show the theme selection colour instead of the stock template's fixed ones.
    /// </summary>
    private static Style CreateItemStyle(Type itemType, DependencyProperty hoverProperty, Brush background, Brush foreground, Brush selection, Brush selectionForeground)
    {
        var template = new ControlTemplate(itemType);
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        border.AppendChild(presenter);
        template.VisualTree = border;

        var style = new Style(itemType);
        style.Setters.Add(new Setter(Control.TemplateProperty, template));
        style.Setters.Add(new Setter(Control.BackgroundProperty, background));
        style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(4, 2, 4, 2)));
        foreach (var property in new[] { hoverProperty, ListBoxItem.IsSelectedProperty })
        {
            var trigger = new Trigger { Property = property, Value = true };
            trigger.Setters.Add(new Setter(Control.BackgroundProperty, selection));
            trigger.Setters.Add(new Setter(Control.ForegroundProperty, selectionForeground));
            style.Triggers.Add(trigger);
        }

        return style;
    }
}

/// <summary>Colour helpers for callers that hold a WPF colour.</summary>
public static class ColorContrastExtensions
{
    /// <summary>Black or white, whichever reads better on <paramref name="color"/>.</summary>
    public static Brush ContrastForegroundBrush(this Color color) => ChromeSystemColors.ContrastOf(new SolidColorBrush(color));
}
