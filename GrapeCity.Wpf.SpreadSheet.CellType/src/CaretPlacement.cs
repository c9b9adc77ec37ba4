/*
 * Places a text editor's caret from a mouse or touch position, and decides whether arrow, Home,
 * End and page keys should leave the editor. The two placement methods first select index 0. If no
 * caret brush is set, they hide the caret with a transparent brush. They then queue a
 * Send-priority dispatcher callback that turns the event position into an index with
 * GetCaretIndexFromPoint, selects it and clears the brush again. GetCaretIndexFromPoint uses the
 * editor's own hit testing when it offers it, and otherwise measures growing prefixes of the text
 * through TextMeasurer. ShouldExitEditorOnKey combines the editor's navigation mode, its
 * selection, the caret line and the current keyboard modifiers.
 */
#nullable disable
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Wpf.SpreadSheet.Core;

internal static class CaretPlacement
{
    #region Mouse
    /// <summary>
    /// Places the caret under the mouse in two steps: an immediate reset to the start, then a
    /// queued selection at the hit-tested index. Does nothing when the args are null. The editor is
    /// assumed to be a Control, because its dispatcher and dependency properties are used directly.
    /// </summary>
    public static void StartMouseCaretPlacement(ITextEditor editor, MouseEventArgs e)
    {
        if (e != null)
        {
            //在单击文本框时应该将光标重置到文本框的起始位置，否则会出现一长串文字很难定位光标的问题。
            editor.Select(0, 0);

            var ctrlEditor = editor as Control;

            // Reads the effective caret brush. When none is set, the caret is made transparent so
            // it is not seen blinking at index 0 while the real position waits in the dispatcher
            // queue. The local value is cleared only after placement, so an existing brush is
            // never touched.
            var captureMouse = ctrlEditor.GetValue(editor.CaretBrushDependenceProperty) as Brush;
            if (captureMouse == null)
            {
                ctrlEditor.SetValue(editor.CaretBrushDependenceProperty, new SolidColorBrush(Colors.Transparent));
            }

            // Deferring the work lets the current mouse handling finish first. Send is the highest
            // dispatcher priority, so the callback runs ahead of lower-priority queued work. The
            // point is read from the event args relative to the editor when the callback runs.
            ctrlEditor.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (e != null)
                {
                    var pos = GetCaretIndexFromPoint(editor, e.GetPosition(ctrlEditor));
                    editor.Select(pos, 0);
                    if (captureMouse == null)
                    {
                        ctrlEditor.ClearValue(editor.CaretBrushDependenceProperty);
                    }
                    // Clears the captured args so the callback cannot place the caret a second
                    // time from the same event.
                    e = null;
                }
            })
                                , DispatcherPriority.Send);
        }
    }

    /// <summary>
    /// Touch counterpart of StartMouseCaretPlacement, with the same hide, defer and restore steps.
    /// </summary>
    public static void StartTouchCaretPlacement(ITextEditor editor, TouchEventArgs e)
    {
        if (e != null)
        {
            //在单击文本框时应该将光标重置到文本框的起始位置，否则会出现一长串文字很难定位光标的问题。
            editor.Select(0, 0);

            var ctrlEditor = editor as Control;

            var captureMouse = ctrlEditor.GetValue(editor.CaretBrushDependenceProperty) as Brush;
            if (captureMouse == null)
            {
                ctrlEditor.SetValue(editor.CaretBrushDependenceProperty, new SolidColorBrush(Colors.Transparent));
            }

            ctrlEditor.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (e != null)
                {
                    // The point comes from the touch device relative to the editor. The editor's
                    // stored touch args are dropped before the selection is set, so it no longer
                    // holds this touch once the caret is placed.
                    var pos = GetCaretIndexFromPoint(editor, e.GetTouchPoint(ctrlEditor).Position);
                    
                    // 修复26611: [SSEditor]触摸模式下，单元格编辑时光标定位不准确
                    editor.TouchEventArgs = null;
                    editor.Select(pos, 0);
                    if (captureMouse == null)
                    {
                        ctrlEditor.ClearValue(editor.CaretBrushDependenceProperty);
                    }
                    e = null;
                }
            })
                                , DispatcherPriority.Send);
        }
    }

    #endregion

    #region Navigation keys
    /// <summary>
    /// Returns true when a navigation key should end editing instead of moving inside the text. A
    /// null editor returns false.
    /// </summary>
    public static bool ShouldExitEditorOnKey(ITextEditor editor, Key key)
    {
        if (editor == null)
        {
            return false;
        }

        // Only these eight keys can ever exit; every other key returns false here.
        switch (key)
        {
            case Key.Left:
            case Key.Up:
            case Key.Right:
            case Key.Down:
            case Key.Home:
            case Key.End:
            case Key.PageUp:
            case Key.PageDown:
                break;
            default:
                return false;
        }

        // Editor mode keeps every navigation key in the editor and ExitEditor always leaves. Any
        // mode other than the three tested falls through to false.
        if (editor.ProcessNavigationKeys == ProcessNavigationKeys.Editor)
        {
            return false;
        }
        if (editor.ProcessNavigationKeys == ProcessNavigationKeys.ExitEditor)
        {
            return true;
        }
        if (editor.ProcessNavigationKeys == ProcessNavigationKeys.ExitEditorAtEnds)
        {
            // Selecting the whole text makes any navigation key exit. This includes empty text
            // with no selection, since 0 equals 0.
            if (editor.SelectionLength == editor.Text.Length)
            {
                return true;
            }

            // Only a plain key or Ctrl+key can exit at an end; Shift or Alt combinations stay in
            // the editor.
            var modifiers = Keyboard.Modifiers;
            var plainOrControl = modifiers == ModifierKeys.Control || modifiers == ModifierKeys.None;
            // Example: with text "abc", the caret at 3 and no selection, Right or Ctrl+End exits,
            // while the caret at 2 keeps the key in the editor.
            if (key == Key.Right || key == Key.End || key == Key.PageDown)
            {
                if (plainOrControl && editor.SelectionLength == 0 && editor.SelectionStart == editor.Text.Length)
                {
                    return true;
                }
            }
            else if (key == Key.Left || key == Key.Home || key == Key.PageUp)
            {
                if (plainOrControl && editor.SelectionLength == 0 && editor.SelectionStart == 0)
                {
                    return true;
                }
            }
            else if (key == Key.Up)
            {
                // Ctrl+Up always exits. Plain Up exits only on the first line, and only when the
                // editor can map a character index to a line. Other modifier sets return false.
                if (modifiers == ModifierKeys.Control)
                {
                    return true;
                }
                if (modifiers == ModifierKeys.None)
                {
                    return editor.CanGetLineIndexFromCharacterIndex
                        && editor.GetLineIndexFromCharacterIndex(editor.CaretIndex) == 0;
                }
            }
            else if (key == Key.Down)
            {
                if (modifiers == ModifierKeys.Control)
                {
                    return true;
                }
                if (modifiers == ModifierKeys.None)
                {
                    return editor.CanGetLineIndexFromCharacterIndex
                        && editor.GetLineIndexFromCharacterIndex(editor.CaretIndex) == editor.LineCount - 1;
                }
            }
        }
        return false;
    }
    #endregion

    #region Caret position
    /// <summary>
    /// Maps a point in editor coordinates to a caret index between 0 and Text.Length. It returns 0
    /// when the editor is not a Control or the text is null or empty.
    /// </summary>
    public static int GetCaretIndexFromPoint(ITextEditor editor, Point point)
    {
        var control = editor as Control;
        if (control == null)
        {
            return 0;
        }
        if (string.IsNullOrEmpty(editor.Text))
        {
            return 0;
        }

        if (editor.CanGetCharacterIndexFromPoint)
        {
            // The hit-tested character index is snapped to the nearest edge. A negative result,
            // meaning nothing was hit, becomes 0.
            var index = editor.GetCharacterIndexFromPoint(point, true);
            if (index < 0)
            {
                index = 0;
            }
            if (editor.FlowDirection == FlowDirection.LeftToRight)
            {
                // A click past the midpoint of the hit character moves the caret after it.
                // Example: leading 10 and trailing 18 give width 8; X 15 gives 19 > 18, so the
                // index increments, while X 13 gives 17 and the index stays.
                var leading = editor.GetRectFromCharacterIndex(index, false);
                var trailing = editor.GetRectFromCharacterIndex(index, true);
                var charWidth = trailing.X - leading.X;
                if (point.X + charWidth / 2 > leading.X + charWidth)
                {
                    index++;
                }
            }
            else
            {
                // In right-to-left text the leading edge lies to the right, so a click left of the
                // midpoint moves the caret after the character. Example: trailing 10 and leading
                // 18 give width 8; X 12 gives 16 < 18, so the index increments.
                var leading = editor.GetRectFromCharacterIndex(index, false);
                var trailing = editor.GetRectFromCharacterIndex(index, true);
                var charWidth = leading.X - trailing.X;
                if (point.X + charWidth / 2 < trailing.X + charWidth)
                {
                    index++;
                }
            }
            return index;
        }

        // Without hit testing, wrapped or multi-line text cannot be measured as one line, so the
        // caret goes to the end.
        if (editor.TextWrappingForMeasure == TextWrapping.Wrap || editor.Text.Contains(Environment.NewLine))
        {
            return editor.Text.Length;
        }

        double textWidth = TextMeasurer.MeasureText(editor.Text, control).Width;
        double x = point.X;
        // Turns X into a distance from where the text starts. This only happens when the text is
        // narrower than the control. Example, left-to-right and centered with width 100 and text
        // 40: the text starts at 30, so X 50 becomes 20.
        if (textWidth < control.ActualWidth)
        {
            if (editor.FlowDirection == FlowDirection.LeftToRight)
            {
                if (editor.TextAlignment == TextAlignment.Center)
                {
                    x -= (control.ActualWidth - textWidth) / 2;
                }
                else if (editor.TextAlignment == TextAlignment.Right)
                {
                    x -= control.ActualWidth - textWidth;
                }
            }
            else if (editor.TextAlignment == TextAlignment.Left)
            {
                // In right-to-left text, distance runs leftward from the text's right edge. That
                // edge is at textWidth for Left, (width+textWidth)/2 for Center and the control
                // width for Right.
                x = textWidth - x;
            }
            else if (editor.TextAlignment == TextAlignment.Center)
            {
                x = (control.ActualWidth + textWidth) / 2 - x;
            }
            else if (editor.TextAlignment == TextAlignment.Right)
            {
                x = control.ActualWidth - x;
            }
        }

        // Finds the first prefix wider than x, and returns either the index before or after that
        // character, depending on which half x falls in. Example: prefix widths 7, 14, 21 and x 10
        // stop at count 2 with offset 3 < 3.5, returning 1, while x 11 returns 2. An x past every
        // prefix returns the text length.
        double previousWidth = 0;
        int count = 1;
        for (; count <= editor.Text.Length; count++)
        {
            textWidth = TextMeasurer.MeasureText(editor.Text.Substring(0, count), control).Width;
            if (textWidth > x)
            {
                double charWidth = textWidth - previousWidth;
                double offset = x - previousWidth;
                if (offset < charWidth / 2)
                {
                    return count - 1;
                }
                return count;
            }
            previousWidth = textWidth;
        }
        return editor.Text.Length;
    }
    #endregion
}
