using Valrebex.WPF.Views.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Provides panel-focused keyboard behavior for dialog windows.
/// </summary>
public static class DialogKeyboard {
    /// <summary>
    /// Enables Enter to activate the default dialog button.
    /// </summary>
    /// <param name="window">The dialog window.</param>
    /// <param name="acceptOnGridDoubleClick">Whether a grid double-click may activate the default button.</param>
    public static void EnableDefaultButtonEnter(Window window, bool acceptOnGridDoubleClick = true) {
        // The acceptOnGridDoubleClick argument is not read here, so only the Enter handler is
        // attached whatever is passed.
        window.PreviewKeyDown += OnWindowPreviewKeyDown;
    }
    private static void OnWindowPreviewKeyDown(object sender, KeyEventArgs e) {
        if (sender is not Window window)
            return;

        // This check comes first so Enter or Escape reaches an open grid cell editor and does not
        // close the dialog.
        if (ShouldDeferToGridEditor(window, e.Key))
            return;

        if (e.Key != Key.Return || Keyboard.Modifiers != ModifierKeys.None)
            return;

        // A multi-line text box keeps Enter for a new line, so the default button is not pressed.
        if (e.OriginalSource is TextBox { AcceptsReturn: true })
            return;
        // Handled is set only when a button was clicked, so Enter still bubbles when no default
        // button is enabled.
        if (TryInvokeDefaultButton(window))
            e.Handled = true;
    }
    /// <summary>
    /// Handles Enter from a single-line text box inside a grid-hosted dialog.
    /// </summary>
    /// <param name="e">The key event arguments.</param>
    /// <param name="window">The owning window.</param>
    /// <param name="commit">Optional current-property commit action.</param>
    public static void HandleTextBoxEnter(KeyEventArgs e, Window window, Action? commit = null) {
        if (e.Key != Key.Return || Keyboard.Modifiers != ModifierKeys.None)
            return;

        if (e.OriginalSource is TextBox { AcceptsReturn: true })
            return;

        if (ShouldDeferToGridEditor(window, e.Key))
            return;

        // The commit runs before the click so the focused value is saved before the default action
        // sees it.
        commit?.Invoke();
        TryInvokeDefaultButton(window);
        // Enter is marked handled even when no default button is enabled, so it never reaches
        // later handlers.
        e.Handled = true;
    }
    /// <summary>
    /// Returns whether Enter or Escape belongs to an active grid editor.
    /// </summary>
    /// <param name="window">The dialog window.</param>
    /// <param name="key">The pressed key.</param>
    public static bool ShouldDeferToGridEditor(Window window, Key key) {
        return (key == Key.Return || key == Key.Escape) && window.IsGridEditing();
    }
    /// <summary>
    /// Invokes the enabled default button in a window.
    /// </summary>
    /// <param name="window">The dialog window.</param>
    public static bool TryInvokeDefaultButton(Window window) {
        foreach (var button in FindButtons(window)) {
            if (!button.IsDefault || !button.IsEnabled)
                continue;

            // Raising ClickEvent runs the Click handlers; a bound Command is executed separately.
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, button));
            if (button.Command is RoutedCommand routed) {
                var target = button.CommandTarget ?? button;
                if (routed.CanExecute(button.CommandParameter, target))
                    routed.Execute(button.CommandParameter, target);
            } else if (button.Command?.CanExecute(button.CommandParameter) == true) {
                button.Command.Execute(button.CommandParameter);
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Depth-first walk of the visual tree, so the first default button found in tree order wins;
    /// buttons not yet in the visual tree are skipped.
    /// </summary>
    private static IEnumerable<Button> FindButtons(DependencyObject root) {
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++) {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is Button button)
                yield return button;
            foreach (var nested in FindButtons(child))
                yield return nested;
        }
    }
}
