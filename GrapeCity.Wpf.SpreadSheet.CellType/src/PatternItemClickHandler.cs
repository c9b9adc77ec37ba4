/*
 * Handles a click on a pattern menu item by putting the item's Keywords template into the TextBox.
 * Every Holder occurrence in the template is replaced, either by the editor's whole text
 * (ReplaceAll) or by the current selection. The caret is then placed where the last holder's
 * replacement ends.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog;

internal class PatternItemClickHandler
{
    protected TextBox Editor;
    protected PatternItem PatternItem;

    public PatternItemClickHandler(TextBox editor, PatternItem patternItem)
    {
        this.Editor = editor;
        this.PatternItem = patternItem;
    }

    public void OnItemClick(object sender, RoutedEventArgs e)
    {
        ReplaceHolderText();
    }

    protected virtual void ReplaceHolderText()
    {
        if (Editor != null)
        {
            Editor.Focus();
            int selCount = 0;
            if (PatternItem.ReplaceAll)
            {
                // Example: Keywords "[*]", Holder "*", text "abc": selCount = 3 - 1 - 1 = 1, the
                // text becomes "[abc]", and the caret lands at 5 - 1 = 4, just before "]".
                selCount = PatternItem.Keywords.LastIndexOf(PatternItem.Holder) != -1 ?
                    PatternItem.Keywords.Length - PatternItem.Keywords.LastIndexOf(PatternItem.Holder) - PatternItem.Holder.Length : 0;
                Editor.Text = PatternItem.Keywords.Replace(PatternItem.Holder, Editor.Text);
                Editor.SelectionStart = Editor.Text.Length - selCount;
                Editor.SelectionLength = 0;
            }
            else
            {
                // selCount also counts the text after the selection, so it must be taken before
                // SelectedText changes. Example: "abcdef" with "cd" selected, Keywords "[*]": 1 +
                // 2 = 3, result "ab[cd]ef", caret at 8 - 3 = 5.
                selCount = (PatternItem.Keywords.LastIndexOf(PatternItem.Holder) != -1 ?
                    PatternItem.Keywords.Length - PatternItem.Keywords.LastIndexOf(PatternItem.Holder) - PatternItem.Holder.Length : 0) +
                    Editor.Text.Length - Editor.SelectionStart - Editor.SelectionLength;
                Editor.SelectedText = PatternItem.Keywords.Replace(PatternItem.Holder, Editor.SelectedText);
                Editor.SelectionStart = Editor.Text.Length - selCount;
                Editor.SelectionLength = 0;
            }
        }
        else
        {
            throw new NotSupportedException();
        }
    }
}
