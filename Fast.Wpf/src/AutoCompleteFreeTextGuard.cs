/*
 * Makes an editable DotNetKit AutoCompleteComboBox behave as a free-text field: when the combo
 * replaces typed text with a candidate's text without the user choosing it, the typed text is put
 * back. Per-combo state lives in attached properties: the recorded typed text, whether any has
 * been recorded, a list-choice flag, an editing flag and a syncing flag. Preview key and
 * text-input handlers drop any selected item while keeping the text. TextChanged and
 * SelectionChanged compare the shown text with the recorded one. Both restoring and dropping the
 * selection raise the syncing flag, so the changes they cause are not taken as user input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DotNetKit.Windows.Controls;

namespace Fast.Wpf;

/// <summary>
/// 編集可能な AutoCompleteComboBox を、入力を起点にした自由入力欄として扱う。
/// 候補の選択で、入力中の文字が候補の文字へ上書きされる挙動を打ち消す。
/// </summary>
public static class AutoCompleteFreeTextGuard
{
    /// <summary>
    /// Marks a combo as attached, so a second Attach adds no duplicate handlers.
    /// </summary>
    private static readonly DependencyProperty AttachedProperty =
        DependencyProperty.RegisterAttached(
            "FreeTextGuardAttached",
            typeof(bool),
            typeof(AutoCompleteFreeTextGuard));

    /// <summary>
    /// The last text recorded as the user's own; HasTyped tells "nothing recorded yet" apart from a
    /// recorded empty string.
    /// </summary>
    private static readonly DependencyProperty TypedTextProperty =
        DependencyProperty.RegisterAttached(
            "TypedText",
            typeof(string),
            typeof(AutoCompleteFreeTextGuard));

    private static readonly DependencyProperty HasTypedProperty =
        DependencyProperty.RegisterAttached(
            "HasTyped",
            typeof(bool),
            typeof(AutoCompleteFreeTextGuard));

    /// <summary>
    /// True while the latest mouse press or key was a choice from the list; while set, no restore
    /// happens.
    /// </summary>
    private static readonly DependencyProperty UserChoseProperty =
        DependencyProperty.RegisterAttached(
            "UserChoseFromList",
            typeof(bool),
            typeof(AutoCompleteFreeTextGuard));

    /// <summary>
    /// Set by an editing key or text input and cleared by the next TextChanged, which records that
    /// change as typed text.
    /// </summary>
    private static readonly DependencyProperty UserEditingProperty =
        DependencyProperty.RegisterAttached(
            "UserEditing",
            typeof(bool),
            typeof(AutoCompleteFreeTextGuard));

    /// <summary>
    /// Re-entrancy guard raised while this class changes the text or selection itself.
    /// </summary>
    private static readonly DependencyProperty SyncingProperty =
        DependencyProperty.RegisterAttached(
            "Syncing",
            typeof(bool),
            typeof(AutoCompleteFreeTextGuard));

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
        combo.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        combo.AddHandler(TextCompositionManager.TextInputEvent, new TextCompositionEventHandler(OnTextInput), handledEventsToo: true);
        combo.SelectionChanged += OnSelectionChanged;
        // Preview events arrive before the list or edit box reacts, so the flags are set before
        // the resulting selection and text changes come in.
        combo.AddHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown), handledEventsToo: true);
        combo.AddHandler(Keyboard.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(OnPreviewKeyDown), handledEventsToo: true);
    }

    /// <summary>候補から選んだ確定時以外で、上書きされた表示文字を入力値へ戻すべきか。</summary>
    public static bool ShouldRestoreTypedText(string typedText, string displayedText, bool userChoseFromList)
    {
        // Returns true only when the change was not a list choice and the texts differ by
        // current-culture comparison, with null shown text taken as empty: typed "ab" shown "abc"
        // gives true, typed "ab" shown "ab" gives false.
        if (userChoseFromList)
        {
            return false;
        }

        return !string.Equals(typedText, displayedText ?? string.Empty, StringComparison.CurrentCulture);
    }

    private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        // Every press sets the flag: true when it lands on or inside a ComboBoxItem, false
        // elsewhere, so a click in the edit box ends an earlier list choice.
        combo.SetValue(UserChoseProperty, IsOverComboBoxItem(e.OriginalSource as DependencyObject));
    }

    private static void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        // These keys move through the candidates and count as choosing from the list.
        if (e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.Up || e.Key == Key.Down)
        {
            combo.SetValue(UserChoseProperty, true);
            return;
        }

        // Every other key ends list-choice mode, including the navigation keys listed below.
        combo.SetValue(UserChoseProperty, false);

        // 編集キーで自由入力。入力欄のカーソル移動は候補テキストへ差し替えない。
        switch (e.Key)
        {
            case Key.Tab:
            case Key.Enter:
            case Key.Escape:
            case Key.End:
            case Key.Home:
            case Key.Left:
            case Key.Right:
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

        combo.SetValue(UserEditingProperty, true);
        DetachSelectionKeepText(combo);
    }

    private static void OnTextInput(object sender, TextCompositionEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Text))
        {
            return;
        }

        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        combo.SetValue(UserChoseProperty, false);
        combo.SetValue(UserEditingProperty, true);

        DetachSelectionKeepText(combo);
    }

    private static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        // Changes made by RestoreTypedText or DetachSelectionKeepText are ignored.
        if ((bool)combo.GetValue(SyncingProperty))
        {
            return;
        }

        var displayed = DisplayedText(combo);
        var userEditing = (bool)combo.GetValue(UserEditingProperty);

        // ユーザー編集中、または候補から選びかけている最中は、今見えている文字列を入力値として保持。
        if (!(bool)combo.GetValue(HasTypedProperty)
            || userEditing
            || (bool)combo.GetValue(UserChoseProperty))
        {
            combo.SetValue(TypedTextProperty, displayed);
            combo.SetValue(HasTypedProperty, true);
            combo.SetValue(UserEditingProperty, false);
            return;
        }

        var typed = combo.GetValue(TypedTextProperty) as string ?? string.Empty;
        if (!ShouldRestoreTypedText(typed, displayed, userChoseFromList: false))
        {
            return;
        }

        RestoreTypedText(combo, typed);
    }

    private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
        {
            return;
        }

        if ((bool)combo.GetValue(SyncingProperty))
        {
            return;
        }

        if (!(bool)combo.GetValue(HasTypedProperty))
        {
            return;
        }

        // A change of selection the user made from the list is accepted as it is.
        if ((bool)combo.GetValue(UserChoseProperty))
        {
            return;
        }

        var typed = combo.GetValue(TypedTextProperty) as string ?? string.Empty;
        var displayed = DisplayedText(combo);
        if (!ShouldRestoreTypedText(typed, displayed, userChoseFromList: false))
        {
            return;
        }

        RestoreTypedText(combo, typed);
    }

    /// <summary>入力欄は維持し、候補ボックスの選択だけ解除（文字入力を妨げない）。</summary>
    private static void DetachSelectionKeepText(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        // With no selected item there is nothing to drop.
        if (combo.SelectedItem == null)
        {
            return;
        }

        var editor = AutoCompleteCaretGuard.FindEditableTextBox(combo);
        // Text and selection are read before clearing SelectedItem, which may change the combo's
        // text.
        var text = editor?.Text ?? combo.Text ?? string.Empty;
        var caret = editor?.SelectionStart ?? text.Length;
        var selectionLength = editor?.SelectionLength ?? 0;

        combo.SetValue(SyncingProperty, true);
        try
        {
            combo.SelectedItem = null;
            combo.Text = text;
            if (editor != null)
            {
                // The old selection is clamped to the text: with "abc", caret 5 and length 2
                // become start 3 and length 0.
                var start = Math.Clamp(caret, 0, text.Length);
                var len = Math.Clamp(selectionLength, 0, text.Length - start);
                editor.Select(start, len);
            }
        }
        finally
        {
            combo.SetValue(SyncingProperty, false);
        }
    }

    /// <summary>表示を、今の入力文字列へ戻す。</summary>
    private static void RestoreTypedText(DotNetKit.Windows.Controls.AutoCompleteComboBox combo, string typed)
    {
        combo.SetValue(SyncingProperty, true);
        try
        {
            combo.Text = typed;
            // Turns on keep-at-end, so a whole-text selection left by the text change is collapsed
            // by the caret guard.
            AutoCompleteCaretGuard.KeepCaretAtEnd(combo);

            if (AutoCompleteCaretGuard.FindEditableTextBox(combo) is { } editor)
            {
                // When the edit box still shows other text, it is set directly and the caret
                // placed at the end: "ab" puts the caret at 2.
                if (editor.Text != typed)
                {
                    editor.Text = typed;
                    editor.Select(typed.Length, 0);
                }
            }
        }
        finally
        {
            combo.SetValue(SyncingProperty, false);
        }
    }

    private static string DisplayedText(DotNetKit.Windows.Controls.AutoCompleteComboBox combo)
    {
        // The edit box text is preferred because it is what is shown; the combo's Text is the
        // fallback.
        if (AutoCompleteCaretGuard.FindEditableTextBox(combo) is { } editor)
        {
            return editor.Text ?? string.Empty;
        }

        return combo.Text ?? string.Empty;
    }

    private static bool IsOverComboBoxItem(DependencyObject? source)
    {
        while (source != null)
        {
            if (source is ComboBoxItem)
            {
                return true;
            }

            // Climbs visual parents, or the logical parent where an element has no visual one;
            // returns true at the first ComboBoxItem and false at the top.
            source = VisualTreeHelper.GetParent(source)
                ?? (source as FrameworkElement)?.Parent;
        }

        return false;
    }
}
