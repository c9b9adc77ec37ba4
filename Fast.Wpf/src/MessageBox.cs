using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>A themed message box: text, an icon glyph, and the requested buttons; Enter and Esc work as in the stock one.</summary>
public static class MessageBox
{
    /// <summary>Accent colour (#AARRGGBB) of the primary button and the icon; null uses the theme's selection colour.</summary>
    public static string? AccentHex { get; set; }

    /// <summary>
    /// Returns the result of the button that was clicked, or the close result chosen below when the
    /// window is closed any other way.
    /// </summary>
    public static MessageBoxResult Show(Window? owner, string text, string caption,
        MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None,
        MessageBoxResult defaultResult = MessageBoxResult.None)
    {
        // A new palette is built on each call; the ChromeControl providers are used only when they
        // are set.
        var palette = new ThemePalette();
        if (ChromeControl.Themes is { } themes) palette.Theme = themes;
        if (ChromeControl.Layouts is { } layouts) palette.Layout = layouts;
        // AccentHex must be text that ColorConverter accepts; for other text ConvertFromString
        // throws.
        var accent = AccentHex is { } hex && ColorConverter.ConvertFromString(hex) is Color c ? new SolidColorBrush(c) : palette.Brush(ThemeKeys.SelectionColor);

        // Closing the window without a button gives the Cancel or No answer where there is one.
        var result = buttons switch
        {
            MessageBoxButton.OKCancel or MessageBoxButton.YesNoCancel => MessageBoxResult.Cancel,
            MessageBoxButton.YesNo => MessageBoxResult.No,
            _ => MessageBoxResult.OK
        };
        // Without an owner, the box appears in the taskbar and is centred on the screen.
        var window = new Window
        {
            Title = caption,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = owner is null,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner,
            Background = palette.Brush(ThemeKeys.Background),
            Foreground = palette.Brush(ThemeKeys.Foreground),
            MaxWidth = 640
        };

        // Aliases of the enum such as Stop, Hand, Exclamation and Asterisk share these values and
        // get the same glyphs; None gets no icon.
        var glyph = image switch
        {
            MessageBoxImage.Error => "\uEA39",
            MessageBoxImage.Warning => "\uE7BA",
            MessageBoxImage.Question => "\uE9CE",
            MessageBoxImage.Information => "\uE946",
            _ => null
        };
        var body = new DockPanel { Margin = new Thickness(16, 16, 16, 8) };
        if (glyph is not null)
        {
            var icon = new TextBlock
            {
                Text = glyph,
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 28,
                Margin = new Thickness(0, 0, 14, 0),
                Foreground = image switch
                {
                    MessageBoxImage.Error => palette.Brush(ThemeKeys.MessageError),
                    MessageBoxImage.Warning => palette.Brush(ThemeKeys.MessageWarning),
                    _ => accent
                }
            };
            DockPanel.SetDock(icon, Dock.Left);
            body.Children.Add(icon);
        }

        // As the last child of the DockPanel, the text fills whatever space the icon leaves.
        body.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = palette.FontSize, VerticalAlignment = VerticalAlignment.Center });

        var bar = new ButtonBar();
        void Add(string key, string fallback, MessageBoxResult value)
        {
            // With no defaultResult, OK or Yes is primary; a defaultResult that matches none of
            // the shown buttons leaves every button non-primary.
            var primary = defaultResult == MessageBoxResult.None ? value is MessageBoxResult.OK or MessageBoxResult.Yes : value == defaultResult;
            // Cancel, or No in a Yes/No box, is the cancel button, so Esc gives the same answer as
            // closing the window.
            var button = bar.Add(key, fallback, () =>
            {
                result = value;
                window.Close();
            }, primary, isCancel: value is MessageBoxResult.Cancel || (value == MessageBoxResult.No && buttons == MessageBoxButton.YesNo));
            if (primary)
            {
                button.Background = accent;
                button.BorderBrush = accent;
                button.Foreground = ChromeSystemColors.ContrastOf(accent);
            }
        }

        switch (buttons)
        {
            case MessageBoxButton.OK:
                Add("Dialog.Ok", "OK", MessageBoxResult.OK);
                break;
            case MessageBoxButton.OKCancel:
                Add("Dialog.Ok", "OK", MessageBoxResult.OK);
                Add("Dialog.Cancel", "Cancel", MessageBoxResult.Cancel);
                break;
            case MessageBoxButton.YesNo:
                Add("Dialog.Yes", "Yes", MessageBoxResult.Yes);
                Add("Dialog.No", "No", MessageBoxResult.No);
                break;
            case MessageBoxButton.YesNoCancel:
                Add("Dialog.Yes", "Yes", MessageBoxResult.Yes);
                Add("Dialog.No", "No", MessageBoxResult.No);
                Add("Dialog.Cancel", "Cancel", MessageBoxResult.Cancel);
                break;
        }

        var root = new DockPanel();
        DockPanel.SetDock(bar, Dock.Bottom);
        // The bar must be added before the body, because the DockPanel's last child fills the
        // remaining space.
        root.Children.Add(bar);
        root.Children.Add(body);
        window.Content = root;
        // ShowDialog blocks until the window closes, and the result written by the button handlers
        // is returned afterwards.
        window.ShowDialog();
        return result;
    }
}
