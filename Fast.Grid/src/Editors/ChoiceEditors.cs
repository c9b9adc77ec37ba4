using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Grid.ColorPicker;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid.Editors
{
    /// <summary>Cells with a source list (or an enum type) pick their value from an auto-complete list.</summary>
    public sealed class AutoCompleteEditorFactory : ICellEditorFactory
    {
        public bool CanEdit(System.Type valueType, object value, IReadOnlyList<object> sourceList) =>
            sourceList is { Count: > 0 } || TypeUtil.Strip(valueType)?.IsEnum == true || value is System.Enum;

        public ICellEditor Create() => new AutoCompleteEditor();
    }

    /// <summary>An editable combo that lists the cell's choices; typed text filters them (the current text shows all).</summary>
    public sealed class AutoCompleteEditor : ICellEditor
    {
        private readonly DotNetKit.Windows.Controls.AutoCompleteComboBox _combo = new() { IsEditable = true, IsTextSearchEnabled = false };
        private readonly GridAutoCompleteComboBoxSetting _setting = new();
        private System.Type? _targetType;

        public AutoCompleteEditor()
        {
            _combo.Setting = _setting;
            _combo.Template = ChromeComboBox.EditableTemplate();
        }

        public FrameworkElement Element => _combo;

        public void Begin(CellEditContext ctx)
        {
            _targetType = ctx.TargetType;
            var type = TypeUtil.Strip(ctx.TargetType);
            IEnumerable<object> choices = ctx.SourceList is { Count: > 0 } list
                ? list
                : type?.IsEnum == true ? System.Enum.GetValues(type).Cast<object>() : System.Array.Empty<object>();
            var items = choices.Select(v => new AutoCompleteListItem(v)).ToList();
            _combo.ItemsSource = items;
            AutoCompleteHighlight.ApplyItemTemplate(_combo, nameof(AutoCompleteListItem.Text));
            TextSearch.SetTextPath(_combo, nameof(AutoCompleteListItem.Text));
            EditorStyling.MakeBorderless(_combo, ctx);
            PopupThemeStyling.ApplyComboDropdown(_combo, ctx);
            var current = items.FirstOrDefault(i => Equals(i.Value, ctx.Value));
            _combo.SelectedItem = current;
            _combo.Text = ctx.InitialText ?? current?.Text ?? ctx.Value?.ToString() ?? string.Empty;
            _setting.UnfilteredQuery = ctx.InitialText is null ? _combo.Text : null;
        }

        /// <summary>The chosen item's value; free text is converted to the cell type (refused when it does not convert).</summary>
        public bool TryGetValue(out object value)
        {
            if (_combo.SelectedItem is AutoCompleteListItem item && string.Equals(item.Text, _combo.Text, System.StringComparison.CurrentCulture))
            {
                value = item.Value;
                return true;
            }

            var match = (_combo.ItemsSource as IEnumerable<AutoCompleteListItem>)?
                .FirstOrDefault(i => string.Equals(i.Text, _combo.Text, System.StringComparison.CurrentCultureIgnoreCase));
            if (match is not null)
            {
                value = match.Value;
                return true;
            }

            if (_targetType is null || _targetType == typeof(string) || _targetType == typeof(object))
            {
                value = _combo.Text;
                return true;
            }

            value = ValueConversion.ConvertTo(_combo.Text, _targetType);
            return value is not null || string.IsNullOrEmpty(_combo.Text);
        }

        public bool HandlesKey(Key key) => _combo.IsDropDownOpen && key is Key.Up or Key.Down or Key.Enter or Key.Escape;

        public void FocusEditor()
        {
            _combo.ApplyTemplate();
            if (AutoCompleteCaretGuard.FindEditableTextBox(_combo) is { } editor)
            {
                editor.Focus();
                editor.CaretIndex = editor.Text.Length;
                return;
            }

            _combo.Focus();
        }
    }

    /// <summary>Bool cells toggle through a centred check box.</summary>
    public sealed class CheckBoxEditorFactory : ICellEditorFactory
    {
        public bool CanEdit(System.Type valueType, object value, IReadOnlyList<object> sourceList) =>
            value is bool || TypeUtil.Strip(valueType) == typeof(bool);

        public ICellEditor Create() => new CheckBoxEditor();
    }

    /// <summary>A check mark over the cell; opening it by typing or F2 toggles once, Space toggles again.</summary>
    public sealed class CheckBoxEditor : ICellEditor
    {
        private readonly BoolCheckElement _check = new() { HAlign = HAlign.Center, Focusable = true, FocusVisualStyle = null };
        private readonly Border _host = new();

        public CheckBoxEditor()
        {
            _host.Child = _check;
        }

        public FrameworkElement Element => _host;

        public void Begin(CellEditContext ctx)
        {
            _check.IsChecked = ctx.Value is true;
            _check.HAlign = ctx.HAlign;
            _check.PaddingX = ctx.PaddingX * ctx.Zoom;
            _check.Zoom = ctx.Zoom;
            _check.CheckBorderBrush = ctx.Palette.Brush("CheckBoxBorderColor");
            _check.CheckForeground = PopupThemeStyling.CellForeground(ctx);
            _host.Background = PopupThemeStyling.CellBackground(ctx);
            // Starting the edit with a typed space toggles, as a click on the cell does.
            if (ctx.InitialText == " ")
                _check.Toggle();
        }

        public bool TryGetValue(out object value)
        {
            value = _check.IsChecked;
            return true;
        }

        public bool HandlesKey(Key key) => key is Key.Space;

        public void FocusEditor() => _check.Focus();
    }

    /// <summary>Colour cells open the colour picker.</summary>
    public sealed class ColorEditorFactory : ICellEditorFactory
    {
        public bool CanEdit(System.Type valueType, object value, IReadOnlyList<object> sourceList)
        {
            var type = TypeUtil.Strip(valueType);
            return value is FastColor or Color || type == typeof(FastColor) || type == typeof(Color);
        }

        public ICellEditor Create() => new ColorEditor();
    }

    /// <summary>Shows the colour as hex text over the cell and opens the picker below it.</summary>
    public sealed class ColorEditor : ICellEditor
    {
        private static readonly ColorPickerPopup Picker = new();
        private readonly System.Windows.Controls.TextBox _box = new();
        private CellEditContext? _ctx;
        private bool _wasFastColor;

        public FrameworkElement Element => _box;

        public void Begin(CellEditContext ctx)
        {
            _ctx = ctx;
            _wasFastColor = ctx.Value is FastColor || TypeUtil.Strip(ctx.TargetType) == typeof(FastColor);
            var color = ctx.Value switch
            {
                FastColor f => ColorFormatting.ToMediaColor(f),
                Color c => c,
                _ => Colors.White
            };
            EditorStyling.MakeBorderless(_box, ctx);
            _box.Text = ctx.InitialText ?? ColorFormatting.Format(color);
            _box.Loaded += OpenPicker;
        }

        public bool TryGetValue(out object value)
        {
            value = null!;
            if (!ColorFormatting.TryParse(_box.Text, out var color))
                return false;
            value = _wasFastColor ? ColorFormatting.ToGridColor(color) : color;
            return true;
        }

        public bool HandlesKey(Key key) => false;

        public void FocusEditor()
        {
            _box.Focus();
            _box.SelectAll();
        }

        private void OpenPicker(object sender, RoutedEventArgs e)
        {
            _box.Loaded -= OpenPicker;
            if (_ctx is null || _ctx.InitialText is not null || !ColorFormatting.TryParse(_box.Text, out var initial))
                return;
            // The picker runs a nested frame; an accepted colour replaces the text, which the grid then commits.
            _box.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (Picker.Show(_box, initial, _ctx.ColorPaletteProvider?.Invoke(), _ctx.Palette, out var picked))
                {
                    _box.Text = ColorFormatting.Format(picked);
                    _box.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(_box)!, 0, Key.Enter)
                    { RoutedEvent = Keyboard.PreviewKeyDownEvent });
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }
    }
}
