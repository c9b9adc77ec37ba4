/*
 * Keeps the caret of a DotNetKit AutoCompleteComboBox's edit box from being left on a whole-text
 * selection: when every character is selected, it collapses the selection to a caret after the
 * last character. Attach registers key-up, text-input and text-changed handlers once per combo,
 * guarded by an attached flag. Typing or releasing a non-navigation key turns on a per-combo
 * keep-at-end flag and schedules the correction. AllowSelectAll clears that flag, after which the
 * correction does nothing. FindEditableTextBox also gives the other helpers their route to the
 * template's edit box.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DotNetKit.Windows.Controls;

namespace Fast.Wpf;

/// <summary>AutoCompleteComboBox の編集欄で全文選択されたとき、キャレットを複数段で末尾へ戻す。</summary>
public static class AutoCompleteCaretGuard
{
    /// <summary>
    /// Marks a combo as already attached, so repeated Attach calls on the same combo add no second
    /// set of handlers.
    /// </summary>
    private static readonly DependencyProperty AttachedProperty =
        DependencyProperty.RegisterAttached(
            "CaretGuardAttached",
            typeof(bool),
            typeof(AutoCompleteCaretGuard));

    /// <summary>
    /// Per-combo switch read by Fix, OnTextChanged and the DropDownOpened handler; it defaults to
    /// false, so nothing is corrected until typing, a key release or KeepCaretAtEnd turns it on.
    /// </summary>
    private static readonly DependencyProperty KeepCaretAtEndProperty =
        DependencyProperty.RegisterAttached(
            "KeepCaretAtEnd",
            typeof(bool),
            typeof(AutoCompleteCaretGuard));

    public static void Attach(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        if (combo == null)
        {
            return;
        }

        if ((bool)combo.GetValue(AttachedProperty))
        {
            return;
        }

        combo.SetValue(AttachedProperty, true);
        // Turns off WPF's own prefix text search, so the base ComboBox doesn't complete and select
        // text in the edit box on its own.
        combo.IsTextSearchEnabled = false;

        // handledEventsToo makes the key and text handlers run even when the edit box or the
        // DotNetKit control has already marked the event handled; the TextChanged handler below is
        // registered without it.
        combo.AddHandler(UIElement.KeyUpEvent, new System.Windows.Input.KeyEventHandler(OnKeyUp), handledEventsToo: true);
        combo.AddHandler(TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(OnTextInput), handledEventsToo: true);
        combo.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        // Opening the drop-down can select the whole text, so the fix is scheduled again while
        // keep-at-end mode is on.
        combo.DropDownOpened += (_, _) =>
        {
            if (GetKeepCaretAtEnd(combo))
            {
                ScheduleFix(combo);
            }
        };
    }

    /// <summary>キャレットを末尾へ戻す。</summary>
    public static void KeepCaretAtEnd(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        // The flag is set first because Fix returns at once while it is false.
        SetKeepCaretAtEnd(combo, true);
        ScheduleFix(combo);
    }

    /// <summary>自由入力はすぐ再編集できるよう全文選択を許可する。</summary>
    public static void AllowSelectAll(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        SetKeepCaretAtEnd(combo, false);
    }

    private static bool GetKeepCaretAtEnd(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        return (bool)combo.GetValue(KeepCaretAtEndProperty);
    }

    private static void SetKeepCaretAtEnd(DotNetKit.Windows.Controls.AutoCompleteComboBox combo, bool value)
    {
        combo.SetValue(KeepCaretAtEndProperty, value);
    }

    private static void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // A key released with any modifier held, such as Ctrl+A, is skipped, so a deliberate
        // select-all survives.
        if (Keyboard.Modifiers != ModifierKeys.None)
        {
            return;
        }

        // Navigation, Tab, Escape and bare modifier keys neither enable keep-at-end nor move the
        // caret; other keys such as letters or Backspace do.
        switch (e.Key)
        {
            case Key.Tab:
            case Key.Escape:
            case Key.End:
            case Key.Home:
            case Key.Left:
            case Key.Up:
            case Key.Right:
            case Key.Down:
            case Key.LWin:
            case Key.RWin:
            case Key.LeftShift:
            case Key.RightShift:
            case Key.LeftCtrl:
            case Key.RightCtrl:
            case Key.LeftAlt:
            case Key.RightAlt:
            case Key.System:
                return;
        }

        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        SetKeepCaretAtEnd(combo, true);
        ScheduleFix(combo);
    }

    private static void OnTextInput(object sender, TextCompositionEventArgs e)
    {
        // Text input with no characters carries nothing typed and is ignored.
        if (string.IsNullOrEmpty(e.Text))
        {
            return;
        }

        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        SetKeepCaretAtEnd(combo, true);
        ScheduleFix(combo);
    }

    private static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        // With keep-at-end off, as after AllowSelectAll, a full selection following a text change
        // is left in place.
        if (!GetKeepCaretAtEnd(combo))
        {
            return;
        }

        ScheduleFix(combo);
    }

    private static void ScheduleFix(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        // Runs Fix now and again at Input, Loaded and ContextIdle priority, so a full selection
        // made by work queued after the current event is still collapsed. Each pass re-checks the
        // flag and the selection, so a pass finding nothing to do changes nothing.
        Fix(combo);
        var dispatcher = combo.Dispatcher;

        dispatcher.BeginInvoke(
            new Action(() => Fix(combo)),
            System.Windows.Threading.DispatcherPriority.Input);
        dispatcher.BeginInvoke(
            new Action(() => Fix(combo)),
            System.Windows.Threading.DispatcherPriority.Loaded);
        dispatcher.BeginInvoke(
            new Action(() => Fix(combo)),
            System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    private static void Fix(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        if (!GetKeepCaretAtEnd(combo))
        {
            return;
        }

        var textBox = FindEditableTextBox(combo);
        // A missing edit box or empty text leaves nothing to correct.
        if (textBox == null || textBox.Text.Length == 0)
        {
            return;
        }

        // Only a selection covering exactly the whole text is collapsed: for "abc", start 0 and
        // length 3 becomes a caret at 3, while start 0 and length 2 is left alone.
        if (textBox.SelectionLength != textBox.Text.Length || textBox.SelectionStart != 0)
        {
            return;
        }

        textBox.Select(textBox.Text.Length, 0);
    }

    public static System.Windows.Controls.TextBox? FindEditableTextBox(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        // Applying the template first lets the named part be found before the combo has loaded.
        combo.ApplyTemplate();

        // Tries the template's named part, then the control's EditableTextBox property, then a
        // visual tree search; returns null when all three fail.
        if (combo.Template?.FindName("PART_EditableTextBox", combo) is System.Windows.Controls.TextBox named)
        {
            return named;
        }

        if (combo.EditableTextBox is { } property)
        {
            return property;
        }

        return FindDescendant(combo, "PART_EditableTextBox");
    }

    private static System.Windows.Controls.TextBox? FindDescendant(DependencyObject root, string name)
    {
        // Depth-first search that returns the first TextBox with the given name, descending into
        // each child before trying its next sibling.
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is FrameworkElement element && element.Name == name && child is System.Windows.Controls.TextBox found)
            {
                return found;
            }

            if (FindDescendant(child, name) is { } descendant)
            {
                return descendant;
            }
        }

        return null;
    }
}
