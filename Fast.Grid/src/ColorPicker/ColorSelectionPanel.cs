/*
 * Hosts the colour preview, a known-colour list, a wheel, an ARGB editor and an optional
 * grid-colour list as tabs, and keeps them all showing one SelectedColor. Initialize stores the
 * grid colours, loads both lists and adds or removes the grid tab depending on whether any grid
 * colours were given. Hex commits and list picks go through SetSelectedColor, which pushes the
 * colour to every editor. Wheel and ARGB changes are pulled from their source and pushed only to
 * the other editors. _suppressSync stops the change events raised by those pushes from feeding
 * back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fast.Wpf;
using TabControl = Fast.Wpf.TabControl;
using TabItem = Fast.Wpf.TabItem;

namespace Fast.Grid.ColorPicker;

/// <summary>Color picker body: preview + HEX + known colors + extended wheel / ARGB tabs.</summary>
public sealed partial class ColorSelectionPanel : UserControl
{
    private readonly Border _footerBar;
    private readonly ButtonBar _buttons;
    private readonly ColorPreviewPanel _previewPanel;
    private readonly TabControl _tabs;
    private readonly KnownColorListView _knownColorGrid;
    private readonly ColorWheelControl _wheelControl;
    private readonly ColorArgbEditor _argbEditor;
    private readonly KnownColorListView _gridColorGrid;
    private readonly TabItem _standardTab;
    private readonly TabItem _wheelTab;
    private readonly TabItem _argbTab;
    private readonly TabItem _gridTab;

    private bool _suppressSync;
    /// <summary>
    /// Copied to a list so the sequence is enumerated once and can be reloaded whenever the grid
    /// tab is selected.
    /// </summary>
    private IReadOnlyList<Color>? _gridColors;

    public Color SelectedColor { get; private set; }

    public string SelectedColorText => ColorFormatting.Format(SelectedColor);

    public event EventHandler? Accepted;
    public event EventHandler? Cancelled;

    public void Initialize(Color initialColor, IEnumerable<Color>? gridColors = null)
    {
        _gridColors = gridColors?.ToList();
        SelectedColor = initialColor;
        _knownColorGrid.LoadColors(null);
        _gridColorGrid.LoadColors(_gridColors);
        if (_gridColors is { Count: > 0 })
        {
            // The Contains check keeps repeated Initialize calls from adding the grid tab twice.
            if (!_tabs.Items.Contains(_gridTab))
            {
                _tabs.Items.Add(_gridTab);
            }
        }
        else
        {
            // Selection moves to the standard tab before the grid tab is removed, so the tab
            // control is never left selecting an item it no longer holds.
            if (ReferenceEquals(_tabs.SelectedItem, _gridTab))
            {
                _tabs.SelectedItem = _standardTab;
            }

            _tabs.Items.Remove(_gridTab);
        }

        SyncAllFromSelectedColor();
    }

    public void ApplyTheme(ThemePalette palette)
    {
        Background = palette.Brush("Background");
        Foreground = palette.Brush("Foreground");
        Editors.PopupThemeStyling.ApplyToolbar(_footerBar, palette);
        _buttons.ApplyChrome();
        _tabs.ApplyChrome();
        _previewPanel.ApplyTheme(palette);
        _knownColorGrid.ApplyTheme(palette);
        _gridColorGrid.ApplyTheme(palette);
        _wheelControl.ApplyTheme(palette);
        _argbEditor.ApplyTheme(palette);
    }

    private static FrameworkElement WrapTabBody(UIElement content)
    {
        var border = new Border { Padding = new Thickness(6) };
        border.Child = content;
        return border;
    }

    private void WireEvents()
    {
        // List picks and hex commits replace the colour everywhere; the Accepted variants also set
        // the colour first so the owner reads the final value.
        _previewPanel.HexCommitted += hexColor => SetSelectedColor(hexColor);
        _knownColorGrid.ColorSelected += color => SetSelectedColor(color);
        _knownColorGrid.ColorAccepted += color =>
        {
            SetSelectedColor(color);
            Accept();
        };
        _gridColorGrid.ColorSelected += color => SetSelectedColor(color);
        _gridColorGrid.ColorAccepted += color =>
        {
            SetSelectedColor(color);
            Accept();
        };
        _wheelControl.SelectedColorChanged += (_, _) => PullFromWheel();
        _wheelControl.ColorAccepted += (_, _) =>
        {
            PullFromWheel();
            Accept();
        };
        _argbEditor.SelectedColorChanged += (_, _) => PullFromArgb();
        // The grid list is reloaded each time its tab becomes selected; other tab switches do
        // nothing.
        _tabs.SelectionChanged += (_, _) =>
        {
            if (!ReferenceEquals(_tabs.SelectedItem, _gridTab))
            {
                return;
            }

            _gridColorGrid.LoadColors(_gridColors);
        };
    }

    private void SetSelectedColor(Color color)
    {
        if (_suppressSync)
        {
            return;
        }

        SelectedColor = color;
        SyncAllFromSelectedColor();
    }

    private void SyncAllFromSelectedColor()
    {
        // Setting the wheel's SelectedColor raises its SelectedColorChanged from the property
        // callback. With this flag set, PullFromWheel returns at once instead of echoing the
        // colour back.
        _suppressSync = true;
        try
        {
            _previewPanel.SelectedColor = SelectedColor;
            _wheelControl.SelectedColor = SelectedColor;
            _argbEditor.SelectedColor = SelectedColor;
        }
        finally
        {
            _suppressSync = false;
        }
    }

    private void PullFromWheel()
    {
        if (_suppressSync)
        {
            return;
        }

        // The wheel is the source here, so only the preview and the ARGB editor are updated.
        SelectedColor = _wheelControl.SelectedColor;
        _suppressSync = true;
        try
        {
            _previewPanel.SelectedColor = SelectedColor;
            _argbEditor.SelectedColor = SelectedColor;
        }
        finally
        {
            _suppressSync = false;
        }
    }

    private void PullFromArgb()
    {
        if (_suppressSync)
        {
            return;
        }

        // The same as PullFromWheel, with the ARGB editor as the source.
        SelectedColor = _argbEditor.SelectedColor;
        _suppressSync = true;
        try
        {
            _previewPanel.SelectedColor = SelectedColor;
            _wheelControl.SelectedColor = SelectedColor;
        }
        finally
        {
            _suppressSync = false;
        }
    }

    private void Accept()
    {
        Accepted?.Invoke(this, EventArgs.Empty);
    }

    private void Cancel()
    {
        Cancelled?.Invoke(this, EventArgs.Empty);
    }
}
