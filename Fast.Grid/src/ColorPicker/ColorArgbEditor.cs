using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Wpf;
using Label = Fast.Wpf.Label;
using TextBox = Fast.Wpf.TextBox;

namespace Fast.Grid.ColorPicker;

/// <summary>Edits the A, R, G and B channels of a colour, each as a decimal and a hex byte.</summary>
public sealed class ColorArgbEditor : UserControl
{
    /// <summary>
    /// One row per channel in A, R, G, B order; the index is the channel number in Commit and the
    /// byte index in Sync.
    /// </summary>
    private readonly (TextBox Decimal, TextBox Hex)[] _rows;
    private readonly List<Label> _labels = new();
    private Color _selectedColor = Colors.White;
    /// <summary>
    /// Set while Sync writes the boxes so Commit ignores anything raised meanwhile.
    /// </summary>
    private bool _suppress;

    public ColorArgbEditor()
    {
        var panel = new StackPanel();
        _rows = new[] { "A", "R", "G", "B" }.Select((name, index) => CreateRow(panel, name, index)).ToArray();
        Content = panel;
        // Fills the boxes with the default white before any colour is set.
        Sync();
    }

    public event EventHandler? SelectedColorChanged;

    public Color SelectedColor
    {
        get => _selectedColor;
        set
        {
            // Setting the colour from outside never raises SelectedColorChanged; only a commit
            // from the boxes does.
            if (_selectedColor == value)
                return;
            _selectedColor = value;
            Sync();
        }
    }

    public void ApplyTheme(ThemePalette palette)
    {
        foreach (var (dec, hex) in _rows)
        {
            dec.ApplyChrome();
            hex.ApplyChrome();
        }

        foreach (var label in _labels)
            label.ApplyChrome();
    }

    private (TextBox, TextBox) CreateRow(Panel panel, string name, int channel)
    {
        var grid = new System.Windows.Controls.Grid { Margin = new Thickness(0, 0, 0, 6) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
        var label = new Label { Text = name, AllowUiZoom = false, VerticalAlignment = VerticalAlignment.Center };
        var dec = new TextBox { AllowUiZoom = false, Margin = new Thickness(6, 0, 6, 0) };
        var hex = new TextBox { AllowUiZoom = false };
        System.Windows.Controls.Grid.SetColumn(dec, 1);
        System.Windows.Controls.Grid.SetColumn(hex, 2);
        grid.Children.Add(label);
        grid.Children.Add(dec);
        grid.Children.Add(hex);
        panel.Children.Add(grid);
        _labels.Add(label);
        // Text that is not a byte puts every row back to the current colour.
        dec.LostFocus += (_, _) => Commit(channel, byte.TryParse(dec.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null);
        // Spaces and a leading '#' are allowed, and hex digits in either case: "#ff" gives 255.
        hex.LostFocus += (_, _) => Commit(channel, byte.TryParse(hex.Text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v) ? v : null);
        return (dec, hex);
    }

    private void Commit(int channel, byte? value)
    {
        if (_suppress)
            return;
        if (value is not { } b)
        {
            Sync();
            return;
        }

        var c = _selectedColor;
        var next = channel switch
        {
            0 => Color.FromArgb(b, c.R, c.G, c.B),
            1 => Color.FromArgb(c.A, b, c.G, c.B),
            2 => Color.FromArgb(c.A, c.R, b, c.B),
            _ => Color.FromArgb(c.A, c.R, c.G, b)
        };
        _selectedColor = next;
        // Rewrites all boxes in canonical form, so a decimal "007" shows as "7" and the hex box as
        // "07".
        Sync();
        // Re-entering the same value raises no event.
        if (next != c)
            SelectedColorChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Sync()
    {
        _suppress = true;
        try
        {
            var c = _selectedColor;
            var bytes = new[] { c.A, c.R, c.G, c.B };
            for (var i = 0; i < _rows.Length; i++)
            {
                _rows[i].Decimal.Text = bytes[i].ToString(CultureInfo.InvariantCulture);
                _rows[i].Hex.Text = bytes[i].ToString("X2", CultureInfo.InvariantCulture);
            }
        }
        finally
        {
            _suppress = false;
        }
    }
}
