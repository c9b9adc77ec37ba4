// Stand-in for the outside DotNetKit auto-complete combo box: an editable ComboBox that filters its items by the typed text, written from the callers in Fast.Grid and Fast.Wpf.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace DotNetKit.Windows.Controls;

/// <summary>
/// An editable combo box whose drop-down lists only the items that match the typed text, as the
/// <see cref="Setting"/> decides, refreshed a short delay after the last keystroke.
/// </summary>
public class AutoCompleteComboBox : ComboBox
{
    private readonly DispatcherTimer _timer;
    private readonly ItemTextReader _reader = new();
    private bool _filtering;

    public AutoCompleteComboBox()
    {
        IsEditable = true;
        _timer = new DispatcherTimer(DispatcherPriority.Input, Dispatcher);
        _timer.Tick += (_, _) =>
        {
            _timer.Stop();
            ApplyFilter();
        };
    }

    /// <summary>The filter, delay and cap; null uses a contains-filter.</summary>
    public AutoCompleteComboBoxSetting? Setting { get; set; }

    /// <summary>The text box of the editable template, once the template is applied.</summary>
    public TextBox? EditableTextBox { get; private set; }

    public override void OnApplyTemplate()
    {
        if (EditableTextBox is not null)
        {
            EditableTextBox.TextChanged -= OnEditorTextChanged;
        }

        base.OnApplyTemplate();
        EditableTextBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
        if (EditableTextBox is not null)
        {
            EditableTextBox.TextChanged += OnEditorTextChanged;
        }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        // Picking an item writes its text into the editor; that is no new query.
        if (SelectedItem is not null)
        {
            _timer.Stop();
        }
    }

    private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
    {
        // Only typing starts a new query: text written by a selection or by the filter itself does not.
        if (_filtering || EditableTextBox is null || !EditableTextBox.IsKeyboardFocusWithin)
        {
            return;
        }

        if (SelectedItem is not null && string.Equals(TextOf(SelectedItem), EditableTextBox.Text, StringComparison.CurrentCulture))
        {
            return;
        }

        _timer.Stop();
        _timer.Interval = (Setting ?? AutoCompleteComboBoxSetting.Default).Delay;
        if (_timer.Interval <= TimeSpan.Zero)
        {
            ApplyFilter();
            return;
        }

        _timer.Start();
    }

    /// <summary>Filters the items by the editor text and opens the drop-down when some match.</summary>
    private void ApplyFilter()
    {
        if (EditableTextBox is null)
        {
            return;
        }

        var setting = Setting ?? AutoCompleteComboBoxSetting.Default;
        var query = EditableTextBox.Text ?? string.Empty;
        var caret = EditableTextBox.CaretIndex;
        var filter = setting.GetFilter(query, TextOf);
        var max = setting.MaxSuggestionCount;
        var shown = 0;

        _filtering = true;
        try
        {
            // Filtering may drop the selected item, which would clear the editor: the typed text and
            // caret are put back afterwards.
            Items.Filter = item => shown < max && filter(item) && ++shown > 0;
            if (!string.Equals(EditableTextBox.Text, query, StringComparison.Ordinal))
            {
                EditableTextBox.Text = query;
                EditableTextBox.CaretIndex = Math.Min(caret, query.Length);
            }

            IsDropDownOpen = shown > 0 && IsKeyboardFocusWithin;
        }
        finally
        {
            _filtering = false;
        }
    }

    /// <summary>The text of an item: its TextSearch.TextPath or DisplayMemberPath value, else ToString.</summary>
    private string TextOf(object item)
    {
        var path = TextSearch.GetTextPath(this);
        if (string.IsNullOrEmpty(path))
        {
            path = DisplayMemberPath;
        }

        return string.IsNullOrEmpty(path) ? item?.ToString() ?? string.Empty : _reader.Read(item, path);
    }

    /// <summary>Reads a property path of an item through a one-time binding.</summary>
    private sealed class ItemTextReader : FrameworkElement
    {
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ItemTextReader));

        public string Read(object item, string path)
        {
            DataContext = item;
            SetBinding(ValueProperty, new Binding(path) { Mode = BindingMode.OneTime });
            var text = GetValue(ValueProperty)?.ToString() ?? string.Empty;
            BindingOperations.ClearBinding(this, ValueProperty);
            return text;
        }
    }
}
