/*
 * Provides the two editable string columns of the Format Editor, their fixed order, and the row
 * type behind them. The columns set no getter or setter here. The row's property setters write
 * straight into AppSettings.Settings and mark the settings changed, so each accepted edit updates
 * the shared format map at once.
 */
using Valrebex.Core.Configuration;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// FAST column catalog for the Format Editor grid — Name (editable) and Format
/// string columns backed by <see cref="FormatEditorRow"/>.
/// </summary>
internal static class FastFormatCatalog
{
    /// <summary>
    /// Holds the same two keys Create uses, in the same order.
    /// </summary>
    public static IReadOnlyList<FastFieldKey> ColumnOrder { get; } =
    [
        new("FormatEditorRow", "Name"),
        new("FormatEditorRow", "Format")
    ];

    public static List<FastColumnDefinition> Create()
    {
        return new List<FastColumnDefinition>(2)
        {
            new()
            {
                Key = new FastFieldKey("FormatEditorRow", "Name"),
                Header = "Name",
                Width = 160,
                IsEssential = true,
                IsReadOnly = false,
                ValueType = typeof(string)
            },
            new()
            {
                Key = new FastFieldKey("FormatEditorRow", "Format"),
                Header = "Format",
                Width = 180,
                IsEssential = true,
                IsReadOnly = false,
                ValueType = typeof(string)
            }
        };
    }
}

/// <summary>Editable format row — pushes changes to Valrebex's format map.</summary>
internal sealed class FormatEditorRow
{
    private string _name;
    private string _format;

    public FormatEditorRow(string name, string format)
    {
        _name = name;
        _format = format;
    }

    public string Name
    {
        get => _name;
        set
        {
            // Blank or unchanged names are ignored, and a name already in the map is refused
            // silently, so the row keeps its old name.
            if (_name == value || string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            var map = AppSettings.Settings.FormatsMap;
            if (map.ContainsKey(value))
            {
                return;
            }

            // The rename moves the existing format to the new key: renaming "Short" to "Brief"
            // removes "Short" and adds "Brief" with the same format string.
            var oldName = _name;
            var oldFmt = map[oldName];
            map.Remove(oldName);
            map[value] = oldFmt;
            _name = value;
            AppSettings.Settings.SetSettingsChanged();
        }
    }

    public string Format
    {
        get => _format;
        set
        {
            if (_format == value)
            {
                return;
            }

            // Null is stored as an empty string, and SetFormat writes it under the row's current
            // name, so a rename must happen first for a format edit to land under the new key.
            _format = value ?? string.Empty;
            AppSettings.Settings.SetFormat(_name, _format);
            AppSettings.Settings.SetSettingsChanged();
        }
    }
}
