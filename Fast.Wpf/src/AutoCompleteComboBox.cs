/*
 * Wraps a DotNetKit AutoCompleteComboBox inside a ChromeControl, exposing its items, selection and
 * text and re-raising its SelectionChanged and TextChanged with the wrapper as sender. The
 * constructor sets the inner combo up as editable with a shared setting, a virtualizing item panel
 * and the caret, free-text and drop-down-size helpers. Palette colors flow through OnApplyChrome
 * into the inner combo and its drop-down. ApplyEditableFace repaints the template's edit box on
 * load, drop-down open, focus and visibility changes, because that box is reached only through the
 * template. Focus requests and keyboard focus on the wrapper are passed on to the edit box.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DotNetKit.Windows.Controls;
using Fast.Config;

namespace Fast.Wpf;

/// <summary>候補を選ぶ編集可能な ComboBox（DotNetKit）。</summary>
public sealed class AutoCompleteComboBox : ChromeControl
{
    private readonly DotNetKit.Windows.Controls.AutoCompleteComboBox _inner;
    /// <summary>
    /// The edit box whose focus and visibility events are subscribed; kept so a new box from a
    /// rebuilt template replaces the old subscriptions instead of adding to them.
    /// </summary>
    private System.Windows.Controls.TextBox? _hookedTextBox;
    /// <summary>
    /// Null means no path; the setter turns an empty string into null.
    /// </summary>
    private string? _displayMemberPath;

    public AutoCompleteComboBox()
    {
        _inner = new DotNetKit.Windows.Controls.AutoCompleteComboBox
        {
            IsEditable = true,
            StaysOpenOnEdit = true
        };
        _inner.IsTextSearchEnabled = false;
        _inner.BorderThickness = new Thickness(1);
        _inner.Padding = new Thickness(6, 2, 18, 2);
        _inner.VerticalContentAlignment = VerticalAlignment.Center;
        _inner.HorizontalContentAlignment = HorizontalAlignment.Left;
        _inner.Template = ChromeComboBox.EditableTemplate();
        _inner.Setting = FormAutoCompleteComboBoxSetting.Instance;

        Focusable = true;
        // A virtualizing panel keeps long candidate lists from creating a container for every item
        // up front.
        _inner.ItemsPanel = CreateVirtualizingPanel();
        // Each guard keeps its own attached flag on the inner combo, so attaching it again
        // elsewhere has no further effect.
        AutoCompleteCaretGuard.Attach(_inner);
        AutoCompleteFreeTextGuard.Attach(_inner);
        ApplyHighlightTemplate();
        ComboDropDownSizer.Attach(_inner);
        // Handlers receive the wrapper as sender, while the event args still describe the inner
        // combo's change.
        _inner.SelectionChanged += (_, e) => SelectionChanged?.Invoke(this, e);
        // TextChanged from the edit box bubbles up to the inner combo and is reported with empty
        // args.
        _inner.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) => TextChanged?.Invoke(this, EventArgs.Empty)));
        // The edit box can appear or be replaced after construction, so its colors are reapplied
        // on load, drop-down open and keyboard focus.
        _inner.Loaded += (_, _) => ApplyEditableFace();
        _inner.DropDownOpened += (_, _) => ApplyEditableFace();
        _inner.GotKeyboardFocus += (_, _) => ApplyEditableFace();

        Content = _inner;
        ApplyChrome();
    }

    public event SelectionChangedEventHandler? SelectionChanged;

    public event EventHandler? TextChanged;

    public System.Collections.IEnumerable? ItemsSource
    {
        get => _inner.ItemsSource;
        set => _inner.ItemsSource = value;
    }

    public ItemCollection Items => _inner.Items;

    public object? SelectedItem
    {
        get => _inner.SelectedItem;
        set => _inner.SelectedItem = value;
    }

    public int SelectedIndex
    {
        get => _inner.SelectedIndex;
        set => _inner.SelectedIndex = value;
    }

    public string Text
    {
        // Text never yields null and never stores null; null becomes an empty string.
        get => _inner.Text ?? "";
        set => _inner.Text = value ?? "";
    }

    public string? DisplayMemberPath
    {
        get => _displayMemberPath;
        set
        {
            _displayMemberPath = string.IsNullOrEmpty(value) ? null : value;
            ApplyHighlightTemplate();
        }
    }

    public bool IsDropDownOpen
    {
        get => _inner.IsDropDownOpen;
        set => _inner.IsDropDownOpen = value;
    }

    /// <summary>親の FastServices を適用する。</summary>
    public AutoCompleteComboBox Attach(FastServices services)
    {
        // Returns this so the call can be chained.
        base.Attach(services);
        return this;
    }

    /// <summary>グリッド編集などで、編集欄にキーボードフォーカスを当てる。</summary>
    public new bool Focus()
    {
        // Hides UIElement.Focus for callers using this type; focus goes to the edit box, falling
        // back to the inner combo when no edit box is found.
        _inner.ApplyTemplate();
        if (AutoCompleteCaretGuard.FindEditableTextBox(_inner) is { } editor)
        {
            return editor.Focus();
        }

        return _inner.Focus();
    }

    protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        ApplyEditableFace();

        // テンプレート上の編集欄へキーボードフォーカスを振り分ける。
        if (!ReferenceEquals(e.NewFocus, this))
        {
            return;
        }

        if (AutoCompleteCaretGuard.FindEditableTextBox(_inner) is { } editor)
        {
            editor.Focus();
            return;
        }

        _inner.Focus();
    }

    protected override void OnApplyChrome()
    {
        var (background, foreground) = InputChrome.Brushes(Palette);
        var selectionColor = Palette.Brush("SelectionColor");
        var selectionHighlightText = ChromeSystemColors.ContrastOf(Palette, "SelectionColor");
        var borderBrush = InputChrome.BorderBrush(Palette);
        var dropDownBackground = Palette.Brush("Background");
        var dropDownForeground = ChromeSystemColors.ContrastOf(Palette, "Background");

        // The template is reassigned only when the reference differs, since assigning one rebuilds
        // the visual tree and the edit box.
        if (!ReferenceEquals(_inner.Template, ChromeComboBox.EditableTemplate()))
        {
            _inner.Template = ChromeComboBox.EditableTemplate();
        }

        Background = background;
        Foreground = foreground;
        _inner.Background = background;
        _inner.Foreground = foreground;
        _inner.BorderBrush = borderBrush;
        _inner.FontSize = Palette.FontSize;
        // Minimum height is font size plus 10, clamped to 22 through 34: size 12 gives 22, 16
        // gives 26, 30 gives 34.
        _inner.MinHeight = Math.Clamp(Palette.FontSize + 10, 22, 34);

        // The drop-down colors go into the inner combo's resources, where its popup and items look
        // them up.
        var resources = _inner.Resources;
        ChromeSystemColors.ApplyWindowChrome(
            resources,
            dropDownBackground,
            dropDownForeground,
            borderBrush,
            selectionColor,
            selectionHighlightText);

        _inner.ItemContainerStyle = ChromeSystemColors.CreateComboBoxItemStyle(
            dropDownBackground,
            dropDownForeground,
            selectionColor,
            selectionHighlightText);

        ApplyHighlightTemplate();
        ComboDropDownSizer.ApplyDropDownSurface(_inner, dropDownBackground, dropDownForeground);
        // Repainted here as well because OnApplyChrome does not style the edit box itself.
        ApplyEditableFace();
    }

    private void ApplyHighlightTemplate()
    {
        AutoCompleteHighlight.ApplyItemTemplate(_inner, _displayMemberPath);
        TextSearch.SetTextPath(_inner, _displayMemberPath);
    }

    private void ApplyEditableFace()
    {
        // The template must be applied before FindEditableTextBox can see the edit box.
        _inner.ApplyTemplate();

        var (background, foreground) = InputChrome.Brushes(Palette);
        var selectionColor = Palette.Brush("SelectionColor");
        var selectionHighlightText = ChromeSystemColors.ContrastOf(Palette, "SelectionColor");
        var borderBrush = InputChrome.BorderBrush(Palette);

        Background = background;
        Foreground = foreground;
        _inner.Background = background;
        _inner.Foreground = foreground;
        _inner.BorderBrush = borderBrush;
        TextElement.SetForeground(_inner, foreground);

        if (AutoCompleteCaretGuard.FindEditableTextBox(_inner) is not { } editor)
        {
            return;
        }

        // Subscribing to the box lets later focus or visibility changes repaint it without going
        // through the wrapper.
        HookTextBox(editor);

        // A transparent background and zero border let the inner combo's own background and border
        // show around the text.
        editor.Background = Brushes.Transparent;
        editor.Foreground = foreground;
        TextElement.SetForeground(editor, foreground);
        editor.CaretBrush = foreground;
        editor.SelectionBrush = selectionColor;
        editor.SelectionTextBrush = selectionHighlightText;
        editor.BorderThickness = new Thickness(0);
        editor.FontSize = Palette.FontSize;
        // The edit box gets its own resources built from the input colors, so lookups inside it
        // use them instead of the drop-down colors set on the inner combo.
        ChromeSystemColors.ApplyWindowChrome(
            editor.Resources,
            background,
            foreground,
            borderBrush,
            selectionColor,
            selectionHighlightText);
    }

    private void HookTextBox(System.Windows.Controls.TextBox textBox)
    {
        // Same box as before: already subscribed.
        if (ReferenceEquals(_hookedTextBox, textBox))
        {
            return;
        }

        if (_hookedTextBox != null)
        {
            _hookedTextBox.GotKeyboardFocus -= OnTextBoxNeedsFace;
            _hookedTextBox.IsVisibleChanged -= OnTextBoxNeedsFace;
        }

        _hookedTextBox = textBox;
        textBox.GotKeyboardFocus += OnTextBoxNeedsFace;
        textBox.IsVisibleChanged += OnTextBoxNeedsFace;
    }

    /// <summary>
    /// Two overloads because GotKeyboardFocus and IsVisibleChanged use different delegate types.
    /// </summary>
    private void OnTextBoxNeedsFace(object? sender, RoutedEventArgs e) => ApplyEditableFace();

    private void OnTextBoxNeedsFace(object? sender, DependencyPropertyChangedEventArgs e) => ApplyEditableFace();

    private static ItemsPanelTemplate CreateVirtualizingPanel() =>
        new(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
}

/// <summary>フォーム用: 入力遅延短縮と候補上限。</summary>
internal sealed class FormAutoCompleteComboBoxSetting : WildcardAutoCompleteComboBoxSetting
{
    /// <summary>
    /// One shared instance serves every wrapper.
    /// </summary>
    public static FormAutoCompleteComboBoxSetting Instance { get; } = new();

    public override TimeSpan Delay => TimeSpan.FromMilliseconds(50);

    public override int MaxSuggestionCount => 100;

    public FormAutoCompleteComboBoxSetting()
    {
    }
}
