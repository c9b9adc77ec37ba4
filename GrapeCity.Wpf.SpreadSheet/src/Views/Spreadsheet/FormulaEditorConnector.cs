/*
 * Connects a formula text editor to the spreadsheet's formula-selection feature, so that the
 * editor's text, its syntax coloring and the sheet's highlighted "choosing ranges" stay in step
 * while the user picks cell references with the keyboard or mouse. The Editor setter attaches
 * text-changed, key-down and click handlers: text changes and clicks re-run Highlight, which asks
 * the workbook's formula engine to highlight the text and hands the result to the selection
 * feature, and navigation keys are turned into spread commands. Picking a range ends in Input,
 * UpdateText or ChangePickedRangeReference, which splice the range's formula text into the editor
 * around the caret and then highlight again. The shared AppendingParamInfo records whether a
 * reference is being appended, where it starts in the text and the anchor row and column that
 * keyboard extension grows from; Reset and ConfirmAppendingParam clear it.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using GrapeCity.Wpf.SpreadSheet.UI.Primitives;
using GrapeCity.Wpf.SpreadSheet.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DirectionSpreadsheet = GrapeCity.Spreadsheet.Direction;
using Reference = GrapeCity.Spreadsheet.Reference;
using ReferenceStyle = GrapeCity.Spreadsheet.ReferenceStyle;
using Table = GrapeCity.Spreadsheet.Table;
using Workbook = GrapeCity.Spreadsheet.Workbook;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using Expression = GrapeCity.CalcEngine.Expression;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// One instance serves one FormulaSelectionFeature, whose Spread and FormulaSelectionItems it
    /// reads and rewrites. It works on whichever IFormulaEditor is currently assigned to Editor;
    /// apart from Highlight, Input and InputableRange, which return early when no editor is set,
    /// members read the editor without checking it first.
    /// </summary>
    internal class FormulaEditorConnector
    {
        #region fields

        /// <summary>
        /// Set by StartChoosingRangeReference and cleared by StopChoosingRangeReference. While it
        /// is set, Input's leftward scan stops at a colon and ends the choosing mode, instead of
        /// stepping back over the colon.
        /// </summary>
        private bool startChoosinglRangeRef = false;

        /// <summary>
        /// ConfirmAppendingParam resets this to RangeReference.Empty; no other member here reads or
        /// writes it.
        /// </summary>
        internal RangeReference tempChooseRangeRef;

        /// <summary>
        /// The first character of the current culture's list separator, read once during type
        /// initialization, so a later culture change is not seen. Input uses it to join a second
        /// reference onto earlier text, and it is one of the characters after which a reference may
        /// be inserted. Under a culture whose separator is ";", appended arguments are joined with
        /// ';'.
        /// </summary>
        private static char COMMA_CHAR = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];

        /// <summary>
        /// Input joins a new reference with '+' when the text before it ends in an operand and no
        /// reference was being appended before the call, e.g. "=A1" plus "B2" becomes "=A1+B2".
        /// </summary>
        private static char ADD_CHART = '+';

        private FormulaSelectionFeature _formulaSelectionFeature;

        private IFormulaEditor _editor;

        private const char COLON_CHAR = ':';

        private const string EQUAL_STRING = "=";

        /// <summary>
        /// Acts as a set: only the keys matter and every value is null. InputableRange looks up the
        /// character just before the caret here, and ChangePickedRangeReference checks whether the
        /// character at an item's offset is one of these before replacing the text after it.
        /// </summary>
        private static Hashtable _inputingCellRangeCharHashtable = null;

        /// <summary>
        /// Turned on by every Input call that gets past the null-editor check and turned off only
        /// by StopInputingRangeRef; IsInputingRangeRef exposes it.
        /// </summary>
        private bool _inputingRangeRef = false;

        /// <summary>
        /// While true, Highlight skips the formula-engine pass but still clears the selection
        /// items, syncs the formula bar and rebuilds the choosing ranges. Highlight sets it around
        /// its own engine call and clears it in the finally block.
        /// </summary>
        internal bool SuspendHighlight;

        /// <summary>
        /// Guards Highlight against re-entry: a call made while a highlight pass is already
        /// running, for example through Editor_TextChanged, returns at once without touching
        /// anything.
        /// </summary>
        private bool _highlighting = false;

        /// <summary>
        /// When set, the next click that leaves appending mode keeps the spread's formula choosing
        /// ranges instead of clearing them. The click handler and the default branch of the key
        /// handler both reset it to false once they see it.
        /// </summary>
        internal bool _suspendStopAppendingMode = false;

        /// <summary>
        /// State of the reference being appended: IsAppending; AppendingStartLocation, the text
        /// offset where the appended reference begins; AppendingClearLocation, used when a further
        /// reference is added or a mouse drag is in progress; and RowMain and ColumnMain, the
        /// anchor cell from which keyboard extension grows. Each of the four numbers uses -1 for
        /// "not set".
        /// </summary>
        internal AppendingParamInfo _appendingParamInfo = new AppendingParamInfo();

        #endregion fields

        #region static
        /// <summary>
        /// Fills the lookup set once per process. Hashtable.Add throws on a duplicate key, so the
        /// culture's list separator must differ from every character added before it.
        /// </summary>
        static FormulaEditorConnector()
        {
            _inputingCellRangeCharHashtable = new Hashtable(15);
            _inputingCellRangeCharHashtable.Add('!', null);
            _inputingCellRangeCharHashtable.Add('+', null);
            _inputingCellRangeCharHashtable.Add('-', null);
            _inputingCellRangeCharHashtable.Add('*', null);
            _inputingCellRangeCharHashtable.Add('/', null);
            _inputingCellRangeCharHashtable.Add('.', null);
            _inputingCellRangeCharHashtable.Add('^', null);
            _inputingCellRangeCharHashtable.Add('&', null);
            _inputingCellRangeCharHashtable.Add('=', null);
            _inputingCellRangeCharHashtable.Add(':', null);
            _inputingCellRangeCharHashtable.Add('<', null);
            _inputingCellRangeCharHashtable.Add('>', null);
            _inputingCellRangeCharHashtable.Add('(', null);
            _inputingCellRangeCharHashtable.Add(' ', null);
            _inputingCellRangeCharHashtable.Add('@', null);
            // COMMA_CHAR already holds the list separator here, because static field initializers
            // run before the body of the static constructor.
            _inputingCellRangeCharHashtable.Add(COMMA_CHAR, null);
        }
        #endregion static

        #region ctor
        /// <summary>
        /// Only stores the feature; no editor handlers exist until Editor is assigned.
        /// </summary>
        public FormulaEditorConnector(FormulaSelectionFeature formulaSelectionFeature)
        {
            _formulaSelectionFeature = formulaSelectionFeature;
        }
        #endregion ctor

        #region properties
        /// <summary>
        /// Assigning the same instance does nothing. Assigning a different one detaches the old
        /// editor and leaves it showing plain text, then attaches the handlers to the new one; null
        /// detaches without attaching.
        /// </summary>
        internal IFormulaEditor Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                IFormulaEditor oldEditor = _editor;
                if (!(oldEditor == value))
                {
                    if (oldEditor != null)
                    {
                        // The handlers come off before the text is rewritten below, so rewriting
                        // the old editor's text cannot reach Editor_TextChanged and re-highlight a
                        // detached editor.
                        oldEditor.TextChanged -= Editor_TextChanged;
                        oldEditor.OnKeyDown -= Editor_OnKeyDown;
                        oldEditor.Clicked -= Editor_OnClicked;
                        // _editor still refers to the old editor at this point. Its own text is
                        // written back to it; a RichTextEditor gets the text without a
                        // formula-changed notification and the whole text repainted in its
                        // foreground brush, which removes the reference coloring Highlight
                        // applied.
                        string currentEditingText = _editor.Text;
                        if (oldEditor is RichTextEditor oldRichTextEditor)
                        {
                            oldRichTextEditor.SetTextWithoutFormulaChanged(currentEditingText);
                            oldRichTextEditor.ApplyStyleForRange(0, currentEditingText.Length, oldRichTextEditor.Foreground);
                        }
                        else
                        {
                            oldEditor.Text = currentEditingText;
                        }
                    }
                    _editor = value;
                    if (value != null)
                    {
                        value.TextChanged += Editor_TextChanged;
                        value.OnKeyDown += Editor_OnKeyDown;
                        // The click handler is attached only to editors that support formulas. The
                        // unconditional removal above is harmless when it was never attached,
                        // since removing an absent delegate from a C# event has no effect.
                        if (value.IsSupportedFormula)
                        {
                            value.Clicked += Editor_OnClicked;
                        }
                    }
                }
            }
        }
        #endregion properties

        #region event handler
        /// <summary>
        /// A click while the editor is not in its own appending mode ends this connector's
        /// appending state through StopAppendingMode; the choosing ranges are cleared unless
        /// _suspendStopAppendingMode was set, and the click consumes that flag. If the editor was
        /// in appending mode, the click only switches that mode off and keeps the appending state.
        /// Either way the text is highlighted again, because the caret may now sit in a different
        /// reference.
        /// </summary>
        private void Editor_OnClicked(object sender, EventArgs e)
        {
            if (!_editor.IsAppendingMode)
            {
                var clearFormulaChoosingRanges = !_suspendStopAppendingMode;
                if (_suspendStopAppendingMode)
                {
                    _suspendStopAppendingMode = false;
                }

                StopAppendingMode(clearFormulaChoosingRanges);
            }
            else
            {
                _editor.IsAppendingMode = false;
            }

            Highlight();
        }

        /// <summary>
        /// Routes navigation keys to spread commands so that, while a formula is being edited,
        /// arrows, Home, End, Page keys and Tab act on the sheet's selection or the reference being
        /// picked. A key that produces an executable command is marked handled, so the editor does
        /// not also move its caret.
        /// </summary>
        private void Editor_OnKeyDown(object sender, KeyEventArgs e)
        {
            // While the spread refuses to cancel its current action, every key is swallowed here
            // and nothing else runs.
            BelnoRex spread = _formulaSelectionFeature.Spread;
            if (spread.IsPreventCancellingAction())
            {
                e.Handled = true;
                return;
            }

            // Outside cell editing and modeless selection the handler leaves the key to the editor
            // untouched.
            if (!spread.IsEditing && !spread.IsModelessSelecting)
                return;

            // Shift and Ctrl only count when the editor supports formulas. In a plain editor,
            // Ctrl+Down falls into the first switch and maps to MoveDown, and Shift+Down also maps
            // to MoveDown rather than extending the selection.
            var isSupportedFormula = _editor.IsSupportedFormula;
            var key = e.Key;
            var modifierKeys = Keyboard.Modifiers;
            bool isShiftPressed = isSupportedFormula && ((modifierKeys & ModifierKeys.Shift) == ModifierKeys.Shift);
            bool isCtrlPressed = isSupportedFormula &&
                                ((modifierKeys & ModifierKeys.Control) == ModifierKeys.Control);
            // Commands receive the key event by default; only the Tab case replaces this with a
            // direction.
            object param = e;
            // Enter is returned without marking the event handled, so it is left to other
            // handlers.
            if (e.Key == Key.Enter)
            {
                return;
            }
            SpreadCommand commandToExecute = null;
            if (!isCtrlPressed)
            {
                switch (key)
                {
                    case Key.CapsLock:
                    // These keys produce no command and skip the default branch, so they do not
                    // confirm the appended reference. In WPF's Key enum the range from LWin to
                    // LaunchApplication2 includes the numeric keypad, the function keys and the
                    // Shift, Ctrl and Alt keys themselves, so pressing a modifier alone keeps the
                    // current pick open.
                    case >= Key.LWin and <= Key.LaunchApplication2:
                        break;

                    case Key.Down:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendOneCellDownSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveDown;
                        }

                        break;

                    case Key.Up:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendOneCellUpSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveUp;
                        }

                        break;

                    case Key.Left:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendOneCellLeftSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveLeft;
                        }

                        break;

                    case Key.Right:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendOneCellRightSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveRight;
                        }

                        break;

                    case Key.End:
                        commandToExecute = BuiltInCommands.MoveToLastCellInRow;

                        break;

                    case Key.Home:
                        commandToExecute = BuiltInCommands.MoveToFirstCellInRow;

                        break;

                    case Key.PageDown:
                        commandToExecute = BuiltInCommands.MoveDownByScreen;
                        break;

                    case Key.PageUp:
                        commandToExecute = BuiltInCommands.MoveUpByScreen;
                        break;

                    // Delete confirms the current reference (ending appending and clearing the
                    // choosing ranges) but is not marked handled, so the editor still deletes.
                    // With the caret at the end of the text, highlighting is forced even if the
                    // text no longer counts as a formula.
                    case Key.Delete:
                        if (!isSupportedFormula)
                            break;
                        ConfirmAppendingParam();
                        if (Editor.SelectionStart == Editor.Text.Length)
                        {
                            Highlight(true);
                        }
                        break;

                    // In modeless selection Tab is left to the editor. Otherwise Tab moves the
                    // active cell right and Shift+Tab left; other modifier combinations produce no
                    // command.
                    case Key.Tab:
                        if (spread.IsModelessSelecting)
                            break;
                        switch (modifierKeys)
                        {
                            case ModifierKeys.None:
                                commandToExecute = BuiltInCommands.MoveActiveCell;
                                param = ExpandDirection.Right;

                                break;

                            case ModifierKeys.Shift:
                                commandToExecute = BuiltInCommands.MoveActiveCell;
                                param = ExpandDirection.Left;
                                break;
                        }

                        break;

                    // Any other key, typically a typed character, confirms the picked reference in
                    // a formula editor, so the next pick starts a new reference instead of
                    // replacing this one. During modeless selection, when the editor is not in its
                    // own appending mode, appending mode is also stopped and the choosing ranges
                    // cleared.
                    default:
                        if (!isSupportedFormula)
                            break;
                        ConfirmAppendingParam();

                        if (spread.IsModelessSelecting && !_editor.IsAppendingMode)
                        {
                            if (_suspendStopAppendingMode)
                            {
                                _suspendStopAppendingMode = false;
                            }

                            StopAppendingMode();
                        }
                        break;
                }
            }
            else
            {
                // With Ctrl held only the arrow keys map to commands, jumping or extending to the
                // last cell in that direction; Ctrl with any other key falls through to the
                // editor.
                switch (key)
                {
                    case Key.Down:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendLastCellDownSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveLastCellDown;
                        }
                        break;

                    case Key.Up:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendLastCellUpSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveLastCellUp;
                        }
                        break;

                    case Key.Left:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendLastCellLeftSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveLastCellLeft;
                        }
                        break;

                    case Key.Right:
                        if (isShiftPressed)
                        {
                            commandToExecute = BuiltInCommands.ExtendLastCellRightSelection;
                        }
                        else
                        {
                            commandToExecute = BuiltInCommands.MoveLastCellRight;
                        }
                        break;
                }
            }

            // When the command can run, it runs against the spread and the key is consumed. When
            // it cannot, the key is still swallowed during formula selection if IsAcceptKeyMove
            // holds, so an arrow that would move the reference does not move the caret inside the
            // text instead.
            if (commandToExecute != null)
            {
                if (commandToExecute.CanExecute(param, spread))
                {
                    commandToExecute.Execute(param, spread);
                    e.Handled = true;
                }
                else if (isSupportedFormula && spread.IsFormulaSelecting && IsAcceptKeyMove)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Every text change re-highlights; the _highlighting guard stops the nested call that
        /// Highlight's own text and style updates might trigger.
        /// </summary>
        private void Editor_TextChanged(object sender, EventArgs e)
        {
            Highlight();
        }
        #endregion event handler

        #region methods
        /// <summary>
        /// These three pass-through properties read the attached editor directly and need Editor to
        /// be set.
        /// </summary>
        internal bool CanChangeReferenceSource
        {
            get
            {
                return _editor.CanChangeReferenceSource;
            }
        }

        internal bool IncludeReferenceSource
        {
            get
            {
                return _editor.IncludeReferenceSource;
            }
        }

        internal bool IncludeStructureObjectReference
        {
            get
            {
                return _editor.IncludeStructureObjectReference;
            }
        }
        /// <summary>
        /// 当前编辑器的值是否必须以等号开始
        /// 单元格编辑状态编辑器的值不以等号开始
        /// </summary>
        internal bool StartWithEqualSign
        {
            get
            {
                return _editor.StartWithEqualSign;
            }
        }
        /// <summary>
        /// Rebuilds the formula selection items from the current text. It clears the items, then
        /// either resets the text to plain foreground when the text is not a formula, or asks the
        /// workbook's formula engine to highlight it in the context of the working sheet and the
        /// active cell and lets the result rebuild the items. Afterward it mirrors the text into
        /// the formula bar when this editor is the in-cell editor and refills the choosing ranges.
        /// forceHighLight runs the engine even when an editor that needs '=' has text without it.
        /// </summary>
        internal void Highlight(bool forceHighLight = false)
        {
            if (_highlighting)
            {
                return;
            }
            IFormulaEditor editor = _editor;
            if (editor == null)
                return;
            _highlighting = true;

            string value = editor.Text;

            _formulaSelectionFeature.ClearFormulaSelectionItems();

            var spread = _formulaSelectionFeature.Spread;
            // For an editor that requires '=', text "A1+B1" is not a formula, so it is drawn in
            // plain foreground and produces no items; with forceHighLight it is highlighted
            // anyway. Empty text is skipped by the styling call.
            if (!forceHighLight &&
                !IsFormulaString(value) && _editor.StartWithEqualSign)
            {
                // may be the formula has been deleted.
                spread.InvalidateFormulaSelectionLayer();
                if (!string.IsNullOrEmpty(value))
                    editor.ApplyStyleForRange(0, value.Length, editor.Foreground);
            }
            else
            {
                // Line breaks become '\n' before highlighting, as in the other members that
                // compute offsets into the text, so offsets are counted over the same form of the
                // text.
                value = value.Replace("\r\n", "\n");
                if (!SuspendHighlight)
                {
                    SyntaxHighlight syntaxHighlight = null;
                    var calcService = ((Workbook)spread.Workbook).FormulaEngine;
                    var workingWorksheet = spread.WorkingWorksheet;
                    if (workingWorksheet == null)
                        workingWorksheet = spread.ActiveSheet;
                    int activeRow, activeCol;
                    GetActiveIndex(out activeRow, out activeCol);
                    // Set only around the engine pass and cleared in finally, so SuspendHighlight
                    // reads false again once any pass ends, even after an exception.
                    SuspendHighlight = true;
                    try
                    {
                        editor.ApplyStyleForRange(0, value.Length, editor.Foreground);
                        // The engine runs with the working sheet, or the active sheet when none is
                        // set, and the active cell from GetActiveIndex as its context; ExitContext
                        // in the finally block pairs with this call.
                        calcService.EnterContext(workingWorksheet, activeRow, activeCol);
                        syntaxHighlight = calcService.Highlight(value, true);
                    }
                    catch
                    {
                        // On any failure the text is left in plain foreground and the selection
                        // layer redrawn; syntaxHighlight stays null, so no items are accepted and
                        // the layer is only invalidated once.
                        editor.ApplyStyleForRange(0, value.Length, editor.Foreground);
                        spread.InvalidateFormulaSelectionLayer(true);
                        _highlighting = false;
                    }
                    finally
                    {
                        // Accept receives the same active row and column the engine context used,
                        // so the rebuilt items share that base cell.
                        if (syntaxHighlight != null)
                        {
                            syntaxHighlight.Accept(_formulaSelectionFeature, activeRow, activeCol);
                            spread.InvalidateFormulaSelectionLayer(true);
                        }

                        calcService.ExitContext();

                        SuspendHighlight = false;
                    }
                }
            }

            // Only when this editor is the spread's editing control is the normalized text copied
            // into the formula bar, without raising the bar's formula-changed notification, so the
            // two views show the same text.
            if (editor == spread.EditingControl)
            {
                GcFormulaBar formulaBar = spread.FormulaBar;
                if (formulaBar != null)
                {
                    formulaBar.formulaTextBox.SetTextWithoutFormulaChanged(value);
                }
            }

            // Runs in every branch, so choosing ranges are refilled from the freshly rebuilt items
            // after each pass.
            AddFormulaChoosingRanges();
            _highlighting = false;
        }

        /// <summary>
        /// Fills the spread's choosing ranges only when the list is empty, taking the range of
        /// every selection item that belongs to the active sheet and is flickering. A non-empty
        /// list is left as it is, so callers that want a rebuild clear it first, as
        /// ChangePickedRangeReference does.
        /// </summary>
        internal void AddFormulaChoosingRanges()
        {
            var spread = _formulaSelectionFeature.Spread;
            var formulaChoosingRanges = spread.FormulaChoosingRanges;
            if (formulaChoosingRanges.Count == 0)
            {
                var activeSheet = spread.ActiveSheet;
                var items = _formulaSelectionFeature.FormulaSelectionItems;
                if (items != null && items.Count != 0)
                {
                    foreach (var item in items)
                    {
                        if (item.BelongTo(activeSheet) && item.IsFlickering)
                        {
                            formulaChoosingRanges.Add(item.Range);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the picked references so they refer to newWorksheet, used when the sheet
        /// changes while a reference is being picked. The qualifying items are the one being
        /// appended or, when nothing is appended, those at or after the caret and, with a
        /// selection, inside it. Items are visited from last to first, so replacing text at a later
        /// offset does not shift the offsets of items still to be visited. The caret is restored
        /// relative to the rewritten text and the text highlighted again.
        /// </summary>
        internal void ChangePickedRangeReference(Worksheet newWorksheet)
        {
            string text = _editor.Text;
            text = text.Replace("\r\n", "\n");
            int selStart = _editor.SelectionStart;
            int newSelectionStart = -1;
            int oldSelEnd = selStart;
            var editorSelectionLength = _editor.SelectionLength;
            var itemList = _formulaSelectionFeature.FormulaSelectionItems;

            // isAppending is captured but the loop below re-reads _appendingParamInfo.IsAppending,
            // because that flag can be switched on later in this method.
            bool isAppending = _appendingParamInfo.IsAppending;

            // oldSelEnd is clamped to the text length. isAllSelected holds when the selection
            // covers the whole text, e.g. text of length 10 with start 0 and length 10, and is
            // used to select everything again afterward.
            bool isAllSelected = false;
            if (_editor.SelectionLength > 0)
            {
                oldSelEnd = Math.Min(text.Length, (selStart + _editor.SelectionLength));
                isAllSelected = text.Length == (oldSelEnd - selStart);
            }


            if (itemList != null && itemList.Count != 0)
            {
                for (int i = _formulaSelectionFeature.FormulaSelectionItems.Count - 1; i >= 0; i--)
                {
                    FormulaSelectionItem item = itemList[i];
                    // When nothing is being appended and the selection is empty, every item whose
                    // offset is at or after the caret qualifies; with caret 1 that is every item
                    // at offset 1 or later. With a selection, an item must also end at or before
                    // the selection end.
                    if ((IsAppendingParam(item)) ||
                        (!_appendingParamInfo.IsAppending &&
                        (selStart <= item.Offset && (editorSelectionLength == 0 ||
                        (item.Offset + item.FormulaString.Length <= oldSelEnd)))))
                    {
                        // An item that already has both a start and an end source ends the whole
                        // method before the editor text, caret or choosing ranges are changed, so
                        // replacements made to the local text for earlier items are discarded.
                        if (item.StartSource != null && item.EndSource != null)
                            return;
                        var spread = _formulaSelectionFeature.Spread;
                        var workingWorksheet = (spread.WorkingWorksheet ?? spread.ActiveSheet);
                        int activeRow, activeCol;
                        GetActiveIndex(out activeRow, out activeCol);
                        RangeReference range = item.Range;
                        // An empty range likewise ends the method with nothing written back to the
                        // editor.
                        if (range.IsEmpty())
                            return;
                        // When the editor does not use relative formulas, the range is converted
                        // to absolute form before its text is built.
                        if (!Editor.FormulaAsRelative)
                        {
                            range = range.ToAbsolute();
                        }
                        String formulaString = null;
                        // A structured table reference is tried first when the editor allows one
                        // and a table sits at the range's top-left cell; a row or column of -1,
                        // meaning a whole column or row, is looked up from index 0.
                        if (IncludeStructureObjectReference)
                        {
                            int row1 = range.Row == -1 ? 0 : range.Row;
                            int col1 = range.Column == -1 ? 0 : range.Column;
                            Table table = newWorksheet.Tables.Find(row1, col1);
                            if (table != null)
                            {
                                FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                                    range, spread, newWorksheet, table, activeRow, activeCol, spread.IsModelessSelecting);
                                if (tableItem != null)
                                {
                                    formulaString = tableItem.FormulaString;
                                }
                            }
                        }

                        if (formulaString == null)
                        {
                            // The anchor cell is clamped into the new sheet's bounds, the range is
                            // widened to a merged cell when one is found, and then the anchor is
                            // clamped into the range. For a range over rows 5 to 9, RowMain 2
                            // becomes 5 and RowMain 12 becomes 9; a row of -1 leaves RowMain
                            // alone.
                            if (_appendingParamInfo.RowMain > newWorksheet.RowCount - 1)
                            {
                                _appendingParamInfo.RowMain = newWorksheet.RowCount - 1;
                            }
                            if (_appendingParamInfo.ColumnMain > newWorksheet.ColumnCount - 1)
                            {
                                _appendingParamInfo.ColumnMain = newWorksheet.ColumnCount - 1;
                            }
                            Reference refNew;
                            // The merged-cell lookup keeps the range's original relation flags on
                            // both corners and only replaces its coordinates.
                            if (newWorksheet.LayoutManager.FindMergedCell(range.Row, range.Column, range.Row2, range.Column2, out refNew))
                            {
                                range = new RangeReference(refNew.Row, refNew.Column, range.TopLeft.Relation,
                                refNew.Row2, refNew.Column2, range.BottomRight.Relation);
                            }
                            if (range.Row != -1)
                            {
                                if (_appendingParamInfo.RowMain < range.Row)
                                {
                                    _appendingParamInfo.RowMain = range.Row;
                                }
                                else if (_appendingParamInfo.RowMain > range.Row2)
                                {
                                    _appendingParamInfo.RowMain = range.Row2;
                                }
                            }

                            if (range.Column != -1)
                            {
                                if (_appendingParamInfo.ColumnMain < range.Column)
                                {
                                    _appendingParamInfo.ColumnMain = range.Column;
                                }
                                else if (_appendingParamInfo.ColumnMain > range.Column2)
                                {
                                    _appendingParamInfo.ColumnMain = range.Column2;
                                }
                            }

                            // A range that exactly matches a dynamic-array spill range is written
                            // in anchor form (top-left cell followed by '#'); any other range is
                            // parsed with the item's own base row and column.
                            if (!TryParseAnchorReference(ref range, newWorksheet, CellRelation.AllRelative, out formulaString, newWorksheet))
                            {
                                formulaString = _formulaSelectionFeature.ParseRangeToFormula(range,
                                    newWorksheet, null,
                                    item.BaseRow, item.BaseCol);
                            }
                        }

                        // If the character at the item's offset is an operator or separator from
                        // the lookup set, the replacement starts one character later so that
                        // character is kept; otherwise it starts at the offset itself.
                        int insertStart = _inputingCellRangeCharHashtable.Contains(text[item.Offset]) ?
                            item.Offset + 1 : item.Offset;
                        text = text.Remove(insertStart, item.FormulaString.Length);
                        text = text.Insert(insertStart, formulaString);

                        // The first replaced item whose span contains the caret puts the caret
                        // right after the new reference text. Once the caret is placed, a
                        // replacement starting before it shifts it by the length difference: caret
                        // 12 with "A1" at an earlier offset growing to "Sheet2!A1" moves it to 19.
                        if (newSelectionStart == -1 && selStart >= insertStart &&
                            selStart <= insertStart + item.FormulaString.Length)
                        {
                            newSelectionStart = insertStart + formulaString.Length;
                        }
                        else if (newSelectionStart >= 0 && insertStart < newSelectionStart)
                        {
                            newSelectionStart += formulaString.Length - item.FormulaString.Length;
                        }

                        // Outside appending the item's offset becomes the start location, which
                        // switches appending on below; while appending it is recorded as the clear
                        // location.
                        if (!_appendingParamInfo.IsAppending)
                        {
                            _appendingParamInfo.AppendingStartLocation = item.Offset;
                        }
                        else
                        {
                            _appendingParamInfo.AppendingClearLocation = item.Offset;
                        }
                    }
                }

                // No replaced span held the caret, so the caret keeps its old position.
                if (newSelectionStart == -1)
                {
                    newSelectionStart = _editor.SelectionStart;
                }

                // A start location recorded by the loop turns appending on, so the rewritten
                // reference stays the one further key presses act on.
                if (!_appendingParamInfo.IsAppending
                    && _appendingParamInfo.AppendingStartLocation != -1)
                {
                    _appendingParamInfo.IsAppending = true;
                }

                // Text is assigned before the caret so the caret index applies to the new text;
                // when everything was selected and the caret lands at 0, the whole text is
                // selected again.
                _editor.Text = text;
                _editor.SelectionStart = newSelectionStart;
                if (isAllSelected && newSelectionStart == 0)
                {
                    _editor.SelectEntireText();
                }

                // Cleared before Highlight so AddFormulaChoosingRanges refills the list from the
                // rebuilt, flickering items.
                _formulaSelectionFeature.Spread.FormulaChoosingRanges.Clear();

                Highlight();
            }
        }

        /// <summary>
        /// Whether accept moving the active cell, if it is false, move the range reference cell.
        /// </summary>
        internal bool IsAcceptKeyMove
        {
            // While appending, a key move is always accepted; otherwise only with the caret at the
            // end of the text. For "=SUM(" caret 5 gives true and caret 2 gives false.
            get
            {
                if (_appendingParamInfo.IsAppending)
                {
                    return true;
                }

                int activeIndex = _editor.CurrentPosition;
                String text = _editor.Text;
                return activeIndex == text.Length;
            }
        }

        /// <summary>
        /// check input char
        /// </summary>
        internal bool InputableRange
        {
            // Without an editor the answer is false and while appending it is true. Otherwise the
            // editor must support formulas, the text must count as a formula, and the character
            // just before the caret must be in the lookup set: "=A1+" with caret 4 sees '+' and
            // gives true, "=A1" with caret 3 sees '1' and gives false.
            get
            {
                IFormulaEditor editor = _editor;
                if (editor == null)
                    return false;

                if (_appendingParamInfo.IsAppending)
                {
                    return true;
                }

                string value = editor.Text;
                if (!editor.IsSupportedFormula || !IsFormulaString(value))
                {
                    return false;
                }

                if (value != null)
                {
                    value = value.Replace("\r\n", "\n");
                }

                // Caret 0 has no preceding character and a caret past the normalized text length
                // has no valid one, so both give false.
                int pos = editor.CurrentPosition;

                if (pos < 1 || pos > value.Length)
                {
                    return false;
                }

                char c = value[pos - 1];

                return _inputingCellRangeCharHashtable.ContainsKey(c);
            }
        }

        /// <summary>
        /// Null and empty text are never formulas. Other text counts when it starts with "=" or
        /// when the editor does not require the sign, so "5" in a cell editor that needs no '='
        /// counts.
        /// </summary>
        internal bool IsFormulaString(string text)
        {
            if (text == null) return false;
            if (text == string.Empty) return false;
            if (text.StartsWith(EQUAL_STRING) || !StartWithEqualSign)
                return true;
            return false;
        }

        /// <summary>
        /// Tells whether an item belongs to the reference being appended; false when the item is
        /// null or nothing is appended. Normally its offset must lie from the start location up to,
        /// but excluding, the selection end: start 4 and caret 9 accept an item at 4 and reject one
        /// at 9. With forAdjust, an item whose span contains the start location also counts, e.g.
        /// offset 2 with text length 5 covers start 4.
        /// </summary>
        internal bool IsAppendingParam(FormulaSelectionItem item, bool forAdjust = false)
        {
            if (item == null)
            {
                return false;
            }
            if (!_appendingParamInfo.IsAppending)
            {
                return false;
            }

            // The && pairs bind before ||, so the forAdjust test is an alternative to the
            // offset-range test, not an extra condition on it.
            int selectionEnd = _editor.SelectionStart + _editor.SelectionLength;
            if ((item.Offset >= _appendingParamInfo.AppendingStartLocation) &&
                (item.Offset < selectionEnd) ||
                (forAdjust &&
                 item.Offset <= _appendingParamInfo.AppendingStartLocation &&
                 _appendingParamInfo.AppendingStartLocation <=
                 item.Offset + item.FormulaString.Length))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaving appending mode redraws the selection layer and clears the choosing ranges unless
        /// told to keep them; when nothing was appended, the choosing ranges are cleared anyway.
        /// </summary>
        private void StopAppendingMode(bool clearFormulaChoosingRanges = true)
        {
            if (_appendingParamInfo.IsAppending)
            {
                _appendingParamInfo.IsAppending = false;
                _formulaSelectionFeature.Spread.InvalidateFormulaSelectionLayer();
                if (clearFormulaChoosingRanges)
                {
                    _formulaSelectionFeature.Spread.FormulaChoosingRanges.Clear();
                }
            }
            else
            {
                _formulaSelectionFeature.Spread.FormulaChoosingRanges.Clear();
            }
        }

        /// <summary>
        /// Resets all appending state and clears the choosing ranges, but unlike
        /// ConfirmAppendingParam it neither redraws the selection layer nor touches
        /// tempChooseRangeRef.
        /// </summary>
        internal void Reset()
        {
            _appendingParamInfo.IsAppending = false;
            _appendingParamInfo.RowMain = -1;
            _appendingParamInfo.ColumnMain = -1;
            _appendingParamInfo.AppendingStartLocation = -1;
            _appendingParamInfo.AppendingClearLocation = -1;
            _formulaSelectionFeature.Spread.FormulaChoosingRanges.Clear();
        }

        /// <summary>
        /// Makes the current reference final: the next pick starts a new reference instead of
        /// replacing this one. The layer is redrawn because flickering highlights depend on this
        /// state.
        /// </summary>
        internal void ConfirmAppendingParam()
        {
            _appendingParamInfo.IsAppending = false;
            _appendingParamInfo.RowMain = -1;
            _appendingParamInfo.ColumnMain = -1;
            _appendingParamInfo.AppendingStartLocation = -1;
            _appendingParamInfo.AppendingClearLocation = -1;
            _formulaSelectionFeature.Spread.InvalidateFormulaSelectionLayer();
            tempChooseRangeRef = RangeReference.Empty;
            _formulaSelectionFeature.Spread.FormulaChoosingRanges.Clear();
        }

        /// <summary>
        /// Only sets the flag; Input and StopChoosingRangeReference act on it.
        /// </summary>
        internal void StartChoosingRangeReference()
        {
            startChoosinglRangeRef = true;
        }

        /// <summary>
        /// Returns keyboard focus to the editor when it is a WPF UIElement.
        /// </summary>
        internal void StopChoosingRangeReference()
        {
            startChoosinglRangeRef = false;
            if (_editor is UIElement element)
            {
                element.Focus();
            }
        }

        /// <summary>
        /// Builds the range from the anchor cell to (row, column) with each pair ordered small to
        /// large: anchor (5,2) and target (3,4) give rows 3 to 5 and columns 2 to 4. A negative row
        /// or column gives -1 for both ends, i.e. a whole-column or whole-row range. Merged cells
        /// widen the result when all four bounds are non-negative, and the corner relations are
        /// taken from the last appending item.
        /// </summary>
        internal RangeReference ExtendFormulaSelection(int row, int column)
        {
            var spread = _formulaSelectionFeature.Spread;
            var worksheet = spread.ActiveSheet;
            int row1 = _appendingParamInfo.RowMain;
            int column1 = _appendingParamInfo.ColumnMain;
            // No anchor at all gives an empty range; an anchor with only one of RowMain and
            // ColumnMain set passes this test.
            if (row1 == -1 && column1 == -1)
            {
                return RangeReference.Empty;
            }

            // A negative target row discards the anchor row as well, so the result spans whole
            // columns.
            if (row < 0)
            {
                row = -1;
                row1 = -1;
            }

            if (column < 0)
            {
                column = -1;
                column1 = -1;
            }
            // After the swap the lower index sits in row or column and the higher in row1 or
            // column1.
            if (row >= 0 && row > row1)
            {
                Swap(ref row, ref row1);
            }

            if (column >= 0 && column > column1)
            {
                Swap(ref column, ref column1);
            }

            if (row1 >= 0 && column1 >= 0 && row >= 0 && column >= 0 &&
                worksheet.LayoutManager.FindMergedCell(row, column, row1, column1,
                out Reference mergedCell))
            {
                row = mergedCell.Row;
                column = mergedCell.Column;
                row1 = mergedCell.Row2;
                column1 = mergedCell.Column2;
            }

            // Without an appending item there are no relations to copy, so the result is empty
            // even when the anchor is set.
            FormulaSelectionItem lastItem = _formulaSelectionFeature.GetLastAppendingItem();
            if (lastItem == null)
            {
                return RangeReference.Empty;
            }
            RangeReference lastRange = lastItem.Range;
            RangeReference ret = new RangeReference(row, column, lastRange.TopLeft.Relation,
                row1, column1, lastRange.BottomRight.Relation);
            return ret;
        }

        /// <summary>
        /// Splices formulaSelectionItem's text into the editor. With adding, the reference is added
        /// next to those already there; without it, the reference currently being appended is
        /// replaced, and clearTempAppending first deletes its old text. The method then works out
        /// where the prefix ends and the suffix starts, adds a '+' or list separator when needed,
        /// enforces or strips the leading '=', sets text and caret, highlights, and repairs the
        /// appending start location. modelessMode forces highlighting and relaxes the '=' rule;
        /// isMouseDragChoosing changes where deletion and replacement begin.
        /// </summary>
        internal void Input(FormulaSelectionItem formulaSelectionItem, bool adding, bool clearTempAppending, bool modelessMode = false, bool isMouseDragChoosing = false)
        {
            if (_editor == null)
            {
                return;
            }

            // The start location before this call decides later whether a joiner is '+' (no
            // earlier reference) or the list separator.
            int oldAppendingStartLocation = _appendingParamInfo.AppendingStartLocation;
            // Adding while already appending records the caret as the clear location; adding with
            // nothing appended starts appending at the caret.
            if (adding)
            {
                if (_appendingParamInfo.IsAppending)
                {
                    _appendingParamInfo.AppendingClearLocation = _editor.SelectionStart;
                }
                else
                {
                    _appendingParamInfo.AppendingStartLocation = _editor.SelectionStart;
                    _appendingParamInfo.IsAppending = true;
                }
            }
            else
            {
                // The old appended text is deleted first. With a selection, the selection goes;
                // without one, the text from the start location (or, during a mouse drag, the
                // later of clear and start location) up to the caret goes: start 4 and caret 9
                // remove 5 characters and leave the caret at 4.
                if (_appendingParamInfo.IsAppending && clearTempAppending)
                {
                    int sStart = _editor.SelectionStart;
                    int sLength = _editor.SelectionLength;
                    sLength = Math.Min(_editor.Text.Length, sStart + sLength) - sStart;

                    bool allSelecting = false;
                    int start, length, index;
                    if (sLength > 0)
                    {
                        start = _editor.SelectionStart;
                        length = sLength;
                        index = start;
                        allSelecting = true;
                    }
                    else
                    {
                        int appendingEndLocation = _editor.SelectionStart;
                        // If an anchor reference is selected, appendingClearLocation will be updated in the UpdateText,
                        // but now it is still -1.
                        start = isMouseDragChoosing ?
                            Math.Max(_appendingParamInfo.AppendingClearLocation, _appendingParamInfo.AppendingStartLocation) : _appendingParamInfo.AppendingStartLocation;
                        allSelecting = (start == _appendingParamInfo.AppendingStartLocation);
                        length = appendingEndLocation - start;
                        index = _editor.SelectionStart - length;
                    }

                    // A zero length, e.g. caret at the start location, deletes nothing.
                    if (length > 0)
                    {
                        string t = _editor.Text;
                        // Here every line break becomes a single '\r' before the removal.
                        t = t.Replace("\r\n", "\r").Replace('\n', '\r');
                        t = t.Remove(start, length);
                        _editor.Text = t;
                        _editor.SelectionStart = index;
                    }

                    // When the whole appended reference was removed, appending is switched off so
                    // the block below starts it again at the current caret.
                    if (allSelecting)
                    {
                        _appendingParamInfo.IsAppending = false;
                    }
                }

                // Starting a new reference: when the character before the caret cannot precede a
                // reference, the start location is 0 with the caret at the end of the text and the
                // caret otherwise; when it can, it is the caret. "=A1+" with caret 4 gives 4,
                // "=A1" with caret at its end gives 0.
                if (!_appendingParamInfo.IsAppending)
                {
                    if (!InputableRange)
                    {
                        if (_editor.SelectionStart == _editor.Text.Length)
                        {
                            _appendingParamInfo.AppendingStartLocation = 0;
                        }
                        else
                        {
                            _appendingParamInfo.AppendingStartLocation = _editor.SelectionStart;
                        }
                    }
                    else
                    {
                        _appendingParamInfo.AppendingStartLocation = _editor.SelectionStart;
                    }

                    _appendingParamInfo.IsAppending = true;
                }
            }

            // The flag is set before any text work and stays set until StopInputingRangeRef.
            int selStart = _editor.SelectionStart;
            _inputingRangeRef = true;
            String append = formulaSelectionItem.FormulaString;
            String editingText = _editor.Text;

            editingText = editingText.Replace("\r\n", "\n");

            // The caret is clamped because normalizing "\r\n" to "\n" can make the text shorter
            // than the editor's index.
            if (selStart > editingText.Length)
            {
                selStart = editingText.Length;
            }
            bool entireCellEditing = false;
            int prefixEndPosition = selStart;
            int suffixStartPosition = -1;
            // Not adding: decide which span the new reference replaces. A non-empty selection is
            // replaced, with the prefix pulled back to the start location while appending; with no
            // selection, the caret at the end and clearTempAppending, everything from the start
            // location to the end is replaced; otherwise the reference just left of the caret is
            // found by scanning back.
            if (!adding)
            {
                //插入状态处理已选中部分文本 问题：如果有半角空格将被清除
                int start = _editor.SelectionStart;
                int length = _editor.SelectionLength;
                length = Math.Min(editingText.Length, start + length) - start;

                // end and length are clamped to the normalized text, so a selection reaching past
                // it cannot make Substring throw.
                int end = start + length;
                string content = editingText.Substring(start, length);

                // suffixStartPosition is the last replaced index; the suffix is later taken from
                // the index after it.
                if (!string.IsNullOrEmpty(content))
                {
                    prefixEndPosition = start;
                    suffixStartPosition = end - 1;
                    entireCellEditing = true;
                    if (_appendingParamInfo != null && _appendingParamInfo.IsAppending &&
                        (_appendingParamInfo.AppendingStartLocation != -1))
                    {
                        prefixEndPosition = _appendingParamInfo.AppendingStartLocation;
                    }
                }

                // With the caret at the end and nothing selected, a drag picks up from the later
                // of clear and start location, since the clear location may still be -1 at that
                // point.
                if ((!entireCellEditing) && end == editingText.Length &&
                    clearTempAppending)
                {
                    entireCellEditing = true;
                    // If an anchor reference is selected, appendingClearLocation will be updated in the UpdateText,
                    // so this value may be -1 when mouse up trigger this method.
                    prefixEndPosition = isMouseDragChoosing ?
                        Math.Max(_appendingParamInfo.AppendingClearLocation, _appendingParamInfo.AppendingStartLocation) : _appendingParamInfo.AppendingStartLocation;
                    suffixStartPosition = end - 1;
                }

                // Steps prefixEndPosition left over the characters of the reference before the
                // caret until a boundary character or the start location. With start 0 and caret
                // at the end of "=SUM(A1:B", the scan passes 'B', steps over ':' because '1'
                // precedes it, passes "A1", and stops after '(' at 5, so "A1:B" is replaced.
                if (!adding && !entireCellEditing && !isMouseDragChoosing)
                {
                    // 往左匹配到上一个字符替换位置
                    while (prefixEndPosition > 0 && prefixEndPosition <= editingText.Length &&
                        prefixEndPosition > _appendingParamInfo.AppendingStartLocation)
                    {
                        char c = editingText[prefixEndPosition - 1];
                        if (IsPrefixChar(editingText, prefixEndPosition - 1))
                        {
                            // A colon is stepped over only when a letter or digit precedes it, so
                            // "A1:" stays part of the reference; at position 1 or less, or after
                            // any other character, it ends the scan.
                            if (c.Equals(COLON_CHAR)) //冒号
                            {
                                if (startChoosinglRangeRef)
                                {
                                    // While a range reference is being chosen, a colon ends both
                                    // the scan and the choosing mode and returns focus to the
                                    // editor, so the new reference goes after the colon.
                                    StopChoosingRangeReference();
                                    break;
                                }

                                //do not replace colon
                                if (prefixEndPosition <= 1)
                                {
                                    break;
                                }

                                if (char.IsLetterOrDigit(editingText[prefixEndPosition - 2]))
                                {
                                    prefixEndPosition--;
                                    continue;
                                }

                                break;
                            }

                            // A list separator is stepped over only in the pattern "],[" inside
                            // structured table references; any other separator ends the scan.
                            if (c.Equals(COMMA_CHAR))
                            {
                                if (prefixEndPosition >= editingText.Length)
                                {
                                    break;
                                }
                                char x = editingText[prefixEndPosition];
                                if (!x.Equals('['))
                                {
                                    break;
                                }
                                if (prefixEndPosition - 1 <= 0)
                                {
                                    break;
                                }
                                x = editingText[prefixEndPosition - 2];
                                if (!x.Equals(']'))
                                {
                                    break;
                                }
                                prefixEndPosition--;
                                continue;
                            }

                            break;
                        }
                        prefixEndPosition--;
                    }
                }
            }
            else
            {
                // Adding with a selection and clearTempAppending replaces the selection; a
                // selection that reaches the end of the text pulls the prefix back to the start
                // location.
                if (_editor.SelectionLength != 0)
                {
                    int start = _editor.SelectionStart;
                    int length = _editor.SelectionLength;
                    int end = Math.Min(editingText.Length, start + length);
                    if ((!entireCellEditing) && clearTempAppending)
                    {
                        entireCellEditing = true;
                        suffixStartPosition = end - 1;
                        if (end == editingText.Length)
                        {
                            prefixEndPosition = _appendingParamInfo.AppendingStartLocation;
                        }
                        else
                        {
                            prefixEndPosition = start;
                        }
                    }
                }
            }

            // When appending with no known start location, the new reference's start is taken as
            // the end of the prefix.
            string prefix = editingText.Substring(0, prefixEndPosition);
            if (_appendingParamInfo.IsAppending &&
                _appendingParamInfo.AppendingStartLocation == -1)
            {
                _appendingParamInfo.AppendingStartLocation = prefix.Length;
            }

            // A joiner is added only when the prefix ends in an operand, such as "=A1". With no
            // reference appended before the call, or no selection items, "B2" gives "=A1+B2";
            // otherwise it gives "=A1,B2" using the list separator.
            if (prefix.Length > 0 &&
                prefix[prefix.Length - 1] != COMMA_CHAR &&
                prefix[prefix.Length - 1] != '(' &&
                prefix[prefix.Length - 1] != '=' && prefix[prefix.Length - 1] != COLON_CHAR &&
                prefix[prefix.Length - 1] != '!' && prefix[prefix.Length - 1] != '@' &&
                !IsPrefixChar(prefix, prefix.Length - 1))
            {
                if (oldAppendingStartLocation == -1 || _formulaSelectionFeature.FormulaSelectionItems.Count == 0)
                {
                    prefix = prefix + ADD_CHART;
                }
                else
                {
                    prefix = prefix + COMMA_CHAR;
                }
            }

            // The suffix starts after the replaced span, or at the caret when no span was chosen.
            string text = prefix + append +
                (entireCellEditing ? editingText.Substring(suffixStartPosition + 1) : editingText.Substring(selStart));

            // An editor that needs '=' gets it prepended unless this is modeless mode with a
            // non-empty prefix. The prefix gets it too so the caret still lands after the inserted
            // reference: empty prefix and "A1" give "=A1" with the caret at 3.
            if (StartWithEqualSign)
            {
                if (!modelessMode || string.IsNullOrEmpty(prefix))
                {
                    if (!text.StartsWith(EQUAL_STRING))
                    {
                        text = EQUAL_STRING + text;
                        if (!prefix.StartsWith(EQUAL_STRING))
                        {
                            prefix = EQUAL_STRING + prefix;
                        }
                    }
                }
            }
            else
            {
                // An editor that must not start with '=' has a leading one dropped from both text
                // and prefix, keeping the caret arithmetic aligned.
                if (text.StartsWith(EQUAL_STRING))
                {
                    text = text.Substring(1);
                    if (prefix.StartsWith(EQUAL_STRING))
                    {
                        prefix = prefix.Substring(1);
                    }
                }
            }

            // The caret is placed right after the inserted reference, before any suffix.
            _editor.Text = text;
            _editor.SelectionStart = prefix.Length + append.Length;

            // In modeless mode highlighting is forced, so items exist even for text without '='.
            Highlight(modelessMode);

            {
                // After highlighting has rebuilt the items, a start location still unknown is
                // taken from the last item that belongs to the appended reference, or else from
                // the first item, and that item is marked flickering.
                List<FormulaSelectionItem> selectionItems = _formulaSelectionFeature.FormulaSelectionItems;

                if (_appendingParamInfo.IsAppending && selectionItems.Count > 0)
                {
                    int appendingItemIndex = -1;
                    for (int i = selectionItems.Count - 1; i >= 0; i--)
                    {
                        FormulaSelectionItem item = selectionItems[i];
                        if (IsAppendingParam(item))
                        {
                            appendingItemIndex = i;
                            break;
                        }
                    }

                    if (_appendingParamInfo.AppendingStartLocation == -1)
                    {
                        if (appendingItemIndex != -1)
                        {
                            if (selectionItems[appendingItemIndex].Offset != _appendingParamInfo.AppendingStartLocation &&
                                appendingItemIndex >= 0)
                            {
                                _appendingParamInfo.AppendingStartLocation = selectionItems[appendingItemIndex].Offset;
                                selectionItems[appendingItemIndex].IsFlickering = true;
                            }
                        }
                        else
                        {
                            _appendingParamInfo.AppendingStartLocation = selectionItems[0].Offset;
                            selectionItems[0].IsFlickering = true;
                        }
                    }
                }
            }

            // When no reference remains appended, the sheet shows no choosing ranges.
            if (!_appendingParamInfo.IsAppending)
            {
                _formulaSelectionFeature.Spread.FormulaChoosingRanges.Clear();
            }
        }

        /// <summary>
        /// Boundary characters that end a reference when scanning left. A '-' right after '[' and a
        /// ':' right after ']' do not count, keeping them inside structured references; the
        /// preceding character is only examined when index is 2 or more.
        /// </summary>
        private bool IsPrefixChar(string s, int index)
        {
            if (s[index] == '(' ||
                s[index] == COMMA_CHAR ||
                s[index] == ' ' ||
                s[index] == '=' || s[index] == '+' ||
                (s[index] == '-' && (index - 1 > 0 ? s[index - 1] != '[' : true)) ||
                s[index] == '*' ||
                s[index] == '/' ||
                s[index] == '^' ||
                s[index] == '&' ||
                s[index] == '<' || s[index] == '>' ||
                (s[index] == COLON_CHAR && (index - 1 > 0 ? s[index - 1] != ']' : true)))
                return true;
            return false;
        }

        internal void StopInputingRangeRef()
        {
            _inputingRangeRef = false;
        }

        public bool IsInputingRangeRef
        {
            get
            {
                return _inputingRangeRef;
            }
        }

        /// <summary>
        /// Returns true with anchor text when rangeRef exactly matches the dynamic-array spill
        /// range reported for its top-left cell: that cell's reference in the workbook's A1 or R1C1
        /// style followed by '#', e.g. "A1#" for a spill over A1:A5 with all-relative relation.
        /// Otherwise returns false with an empty string. statrSource is passed to the unparse call
        /// as the reference's source.
        /// </summary>
        private bool TryParseAnchorReference(ref RangeReference rangeRef, Worksheet worksheet,
            CellRelation cellRelation, out string formulaString, IReferenceSource statrSource = null)
        {
            Reference nativeRef = rangeRef;
            int row = nativeRef.Row;
            int column = nativeRef.Column;
            int row2 = nativeRef.Row2;
            int column2 = nativeRef.Column2;
            formulaString = "";

            Reference spillRange, spillRef;
            // The spill lookup starts from the range's top-left cell; the match below also
            // requires the same bottom-right corner.
            spillRef = spillRange = worksheet.GetDynamicArrayRange(row, column, false, false);
            if (!spillRef.IsEmpty() &&
                spillRange.Row == row && spillRange.Column == column &&
                spillRange.Row2 == row2 && spillRange.Column2 == column2)
            {
                if (spillRange.Column < 0) spillRange.Column = ~spillRange.Column;
                var cellRef = new CellReference(row, column, cellRelation);
                var sb = StringBuilderCache.Acquire(32);
                // The reference style is the workbook calculation engine's, so the anchor text
                // matches how other references in the formula are written.
                if (worksheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.R1C1)
                {
                    FormulaEngine.UnparseR1C1Reference(cellRef, sb, statrSource);
                }
                else
                {
                    FormulaEngine.UnparseA1Reference(cellRef, sb, statrSource);
                }
                sb.Append('#');
                formulaString = StringBuilderCache.GetStringAndRelease(sb);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps the anchor form of rangeRef in a selection item, or returns null when there is no
        /// editing sheet or the range is not an exact spill range. The item's base cell is the
        /// active sheet's active cell and its range is the original range.
        /// </summary>
        internal FormulaSelectionItem ChangeRangeReferenceToAnchorReference
            (ref RangeReference rangeRef, CellRelation cellRelation = CellRelation.AllRelative)
        {
            Reference nativeRef = rangeRef;
            BelnoRex spread = _formulaSelectionFeature.Spread;
            var activateSheet = spread.ActiveSheet;
            var editingSheet = spread.EditingWorksheet;
            // The source is null when picking on the sheet being edited and the active sheet
            // otherwise.
            IReferenceSource statrSource = activateSheet == editingSheet ? null : activateSheet;
            if (editingSheet != null && TryParseAnchorReference(ref rangeRef, activateSheet, cellRelation,
                    out string formulaString, statrSource))
            {
                FormulaSelectionItem parsedItem = new FormulaSelectionItem(spread, statrSource, formulaString,
                    activateSheet.ActiveCell.Row, activateSheet.ActiveCell.Column,
                    activateSheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.R1C1);
                parsedItem.Range = nativeRef;
                return parsedItem;
            }

            return null;
        }

        /// <summary>
        /// Prefers the attached editor's table expression builder and falls back to the table's own
        /// when there is no connector or no editor.
        /// </summary>
        private static Expression CreateTableExpression(FormulaEditorConnector formulaEditorConnector,
            Table table, StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId)
        {
            if (formulaEditorConnector != null && formulaEditorConnector.Editor != null)
            {
                return formulaEditorConnector.Editor.GetTableSelectionExpression(table, itemSpecifiers, fromColumnId, toColumnId);
            }

            return table.GetTableExpression(itemSpecifiers, fromColumnId, toColumnId);
        }

        /// <summary>
        /// Maps a range inside a table to a structured reference item, or null when none fits. A
        /// single row equal to baseRow inside the data rows becomes a this-row reference unless
        /// ignoreThisRowSpecifiers is set. Other ranges are classified by which of header, data and
        /// totals rows their top and bottom rows hit. The expression is unparsed by the workbook's
        /// formula engine and the item's sheet is null when worksheet is the working sheet.
        /// </summary>
        internal static FormulaSelectionItem GetTableFormulaSelectionItem(RangeReference newCell,
            BelnoRex spread,
            Worksheet worksheet,
            Table table,
            int baseRow, int baseCol, bool ignoreThisRowSpecifiers = false)
        {
            // isR1C1 is only passed to EnterContext, negated.
            var isR1C1 = worksheet.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.R1C1;
            StructuredItemSpecifiers itemSpecifiers;
            int tableLeft, tableRight;
            //cell leftTop cell rightBottom
            tableLeft = table.Range.Column;
            tableRight = table.Range.Column2;
            // Whole-column (-1 row) and whole-row (-1 column) ranges are treated as reaching from
            // 0 to the last row or column of the sheet.
            int row = newCell.Row == -1 ? 0 : newCell.Row;
            int col = newCell.Column == -1 ? 0 : newCell.Column;
            int row2 = newCell.Row2 == -1 ? worksheet.RowCount - 1 : newCell.Row2;
            int col2 = newCell.Column2 == -1 ? worksheet.ColumnCount - 1 : newCell.Column2;
            // The spread's own connector is used so the editor's table expression builder applies
            // when one is attached.
            var fSelItemConnector = spread.FormulaSelectionFeauture.FormulaEditorConnector;
            // Columns outside the table's span mean no structured reference.
            if (col < tableLeft || col2 > tableRight)
                return null;

            int headerRowCount = table.HeaderRowCount;
            int totalsRowCount = table.TotalsRowCount;

            // tableRangeTop and tableRangeBottom are the first and last data rows, skipping header
            // and totals rows.
            int tableRangeTop = table.Range.Row + headerRowCount;
            int tableRangeBottom = table.Range.Row2 - totalsRowCount;


            Expression tableReference = null;

            // Example for a table over rows 0 to 10 with headers and totals, so data rows 1 to 9:
            // rows 0 to 0 give Headers, 0 to 10 All, 0 to 9 Headers and Data, 1 to 10 Data and
            // Totals, 10 to 10 Totals, and 1 to 9 the plain data body below. Rows 2 to 5 match
            // nothing and give null, unless it is the single base row.
            if (row != baseRow || row2 != baseRow || row < tableRangeTop || row2 > tableRangeBottom)
            {
                itemSpecifiers = StructuredItemSpecifiers.None;
                // With headers shown, the top table row is the header, so a range starting there
                // is Headers-based.
                if (table.ShowHeaders)
                {
                    if (row == table.Range.Row) //In the tabel range top
                    {
                        if (row2 == table.Range.Row)
                        {
                            itemSpecifiers = StructuredItemSpecifiers.Headers;
                        }
                        else if (table.ShowTotals)
                        {
                            if (row2 == table.Range.Row2)
                            {
                                itemSpecifiers = StructuredItemSpecifiers.All;
                            }
                            else if (row2 == tableRangeBottom)
                            {
                                itemSpecifiers = StructuredItemSpecifiers.Headers | StructuredItemSpecifiers.Data;
                            }
                        }
                        else if (row2 == tableRangeBottom)
                        {
                            itemSpecifiers = StructuredItemSpecifiers.All;
                        }
                    }
                    else if (row == tableRangeTop) //In the table range
                    {
                        if (table.ShowTotals && row2 == table.Range.Row2)
                        {
                            itemSpecifiers = StructuredItemSpecifiers.Data | StructuredItemSpecifiers.Totals;
                        }
                    }
                    else if (table.ShowTotals && row == table.Range.Row2)
                    {
                        if (row2 == table.Range.Row2)
                        {
                            itemSpecifiers = StructuredItemSpecifiers.Totals;//明确化指定
                        }
                    }
                }
                else // do not show headers.
                {
                    // Without headers, a range starting at the first data row and ending at the
                    // last table row (or last data row when totals are hidden) counts as All.
                    if (row == tableRangeTop)
                    {
                        if ((table.ShowTotals && row2 == table.Range.Row2) ||
                            (!table.ShowTotals && row2 == tableRangeBottom))
                        {
                            itemSpecifiers = StructuredItemSpecifiers.All;
                        }
                    }
                    else if (table.ShowTotals && row == table.Range.Row2)
                    {
                        if (row2 == table.Range.Row2)
                        {
                            itemSpecifiers = StructuredItemSpecifiers.Totals;
                        }
                    }
                }

                // A range over the table's full width needs no column ids; otherwise the first
                // column's id and, for more than one column, the last column's id are used, -1
                // marking "no second column".
                if (itemSpecifiers != StructuredItemSpecifiers.None)
                {
                    if (col == tableLeft && col2 == tableRight)
                    {
                        tableReference = CreateTableExpression(fSelItemConnector, table, itemSpecifiers, -1, -1);
                    }
                    else
                    {
                        // Columns are looked up by their offset from the table's left edge: for a
                        // table over columns 3 to 6, range columns 4 to 5 use table[1] and
                        // table[2].
                        int leftId = table.GetColumnId(table[col - tableLeft].Name);
                        int rightId = col2 == col ? -1 : table.GetColumnId(table[col2 - tableLeft].Name);
                        tableReference = CreateTableExpression(fSelItemConnector,
                                table, itemSpecifiers, leftId, rightId);
                    }
                }
                else if (row == tableRangeTop && row2 == tableRangeBottom)
                {
                    // The data body of the whole table is written without column names only when
                    // the table has more than one column; a single-column table is named by its
                    // column.
                    if (col == tableLeft && col2 == tableRight && tableLeft != tableRight)
                    {
                        tableReference = CreateTableExpression(fSelItemConnector, table,
                        StructuredItemSpecifiers.None, -1, -1);
                    }
                    else
                    {
                        int leftId = table.GetColumnId(table[col - tableLeft].Name);
                        int rightId = col2 == col ? -1 : table.GetColumnId(table[col2 - tableLeft].Name);
                        tableReference = CreateTableExpression(fSelItemConnector,
                            table, StructuredItemSpecifiers.None, leftId, rightId);
                    }
                }
            }
            else if (!ignoreThisRowSpecifiers)
            {
                // A single row at the base row inside the data gives a this-row reference to the
                // chosen columns.
                int leftId = table.GetColumnId(table[col - tableLeft].Name);
                int rightId = col2 == col ? -1 : table.GetColumnId(table[col2 - tableLeft].Name);
                tableReference = CreateTableExpression(fSelItemConnector, table, StructuredItemSpecifiers.ThisRow, leftId, rightId);
            }

            String s = null;
            if (tableReference != null)
            {
                // The engine context is entered only outside modeless selection, and the finally
                // block exits it under the same condition so the two calls stay paired.
                FormulaEngine formulaEngine = spread.WorkbookInternal.FormulaEngine;
                try
                {
                    if (!spread.IsModelessSelecting)
                    {
                        formulaEngine.EnterContext(spread.WorkingWorksheet ?? spread.ActiveSheet,
                            baseRow, baseCol, !isR1C1);
                    }
                    s = formulaEngine.Unparse(tableReference);
                }
                catch
                {
                    // An unparse failure gives null, and the method then returns null.
                    s = null;
                }
                finally
                {
                    if (!spread.IsModelessSelecting)
                    {
                        formulaEngine.ExitContext();
                    }
                }
                // StructuredReferenceExpression.ToString没有参数、不知道当前环境;
                if (s != null)
                {
                    // The item's sheet is null when worksheet is the working sheet, so a reference
                    // on the edited sheet is written without a sheet prefix.
                    return new FormulaSelectionItem(
                        worksheet == spread.WorkingWorksheet ? null : worksheet, null, newCell, s);
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the text span of an existing item with freshly built text for its range and
        /// puts the caret right after it. With "=A1+B2", an item at offset 4 of length 2 whose
        /// range is now B2:C3 gives "=A1+B2:C3" with the caret at 9.
        /// </summary>
        internal void UpdateText(FormulaSelectionItem replaceSelectionItem)
        {
            var spread = _formulaSelectionFeature.Spread;
            Worksheet worksheet = _formulaSelectionFeature.Spread.ActiveSheet;
            var workingWorksheet = (_formulaSelectionFeature.Spread.WorkingWorksheet ?? worksheet);
            // A different active sheet is the source; on the same sheet the item's own start
            // source is kept, and the start location moves to the item's offset.
            IReferenceSource source = worksheet == workingWorksheet ? null : worksheet;
            if (source == null && replaceSelectionItem.StartSource != null)
            {
                source = replaceSelectionItem.StartSource;
                _appendingParamInfo.AppendingStartLocation = replaceSelectionItem.Offset;
            }

            RangeReference range = replaceSelectionItem.Range;
            GetActiveIndex(out int activeRow, out int activeCol);
            String parsedText = null;
            // As elsewhere, a structured table reference wins over a plain one when allowed and a
            // table is found at the top-left cell.
            if (IncludeStructureObjectReference)
            {
                int row1 = range.Row == -1 ? 0 : range.Row;
                int col1 = range.Column == -1 ? 0 : range.Column;
                Table table = worksheet.Tables.Find(row1, col1);
                if (table != null)
                {
                    FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                        range, spread, worksheet, table, activeRow, activeCol, spread.IsModelessSelecting);
                    if (tableItem != null)
                    {
                        parsedText = tableItem.FormulaString;
                    }
                }
            }
            if (parsedText == null)
            {
                parsedText = _formulaSelectionFeature.ParseRangeToFormula(range, source, null,
                    activeRow, activeCol);
            }

            String editorText = _editor.Text;
            editorText = editorText.Replace("\r\n", "\n");
            int offset = replaceSelectionItem.Offset;
            // lastIndex is the item's last character, so the suffix starts right after the old
            // reference text.
            int lastIndex = offset + replaceSelectionItem.FormulaString.Length - 1;


            String pre = editorText.Substring(0, offset);
            String suffix = editorText.Substring(lastIndex + 1);
            string newText = pre + parsedText + suffix;
            _editor.Text = newText;
            _editor.SelectionStart = newText.Length - suffix.Length;
            Highlight();
        }

        /// <summary>
        /// While appending with no source given, the items belonging to the appended reference
        /// decide the source: if any has a start source, or the editor includes reference sources,
        /// the active sheet is returned and the start location moves to that item's offset. The
        /// loop runs from last to first, so the earliest qualifying item in the list sets the final
        /// offset.
        /// </summary>
        internal IReferenceSource RefineReferenceSource(IReferenceSource startSource)
        {
            if (_appendingParamInfo.IsAppending)
            {
                BelnoRex spread = _formulaSelectionFeature.Spread;
                List<FormulaSelectionItem> itemList = _formulaSelectionFeature.FormulaSelectionItems;

                // A non-null startSource, or nothing appended, is returned unchanged.
                if (startSource == null &&
                    itemList != null && itemList.Count != 0)
                {
                    int oldLastOffset = -1;
                    for (int i = itemList.Count - 1; i >= 0; i--)
                    {
                        FormulaSelectionItem item = itemList[i];
                        if (IsAppendingParam(item))
                        {
                            if (item.StartSource != null || IncludeReferenceSource)
                            {
                                startSource = spread.ActiveSheet;
                                oldLastOffset = item.Offset;
                            }
                        }
                    }

                    if (oldLastOffset != -1)
                    {
                        _appendingParamInfo.AppendingStartLocation = oldLastOffset;
                    }
                }
            }

            return startSource;
        }

        /// <summary>
        /// Extends the reference being picked one step in direction, or by nextCell's larger step
        /// as handled by ExtendReference, growing from the anchor. With no appending item yet, a
        /// single-cell range at the anchor or active cell is extended and inserted through Input;
        /// otherwise the item's range is extended, turned into whole-row or whole-column form where
        /// it spans the sheet, and rewritten through UpdateText. In both cases the last choosing
        /// range is replaced by the new one, and originalRange returns the range before extension.
        /// </summary>
        internal RangeReference ExtendAppendingCell(ExpandDirection direction, bool nextCell, out RangeReference originalRange)
        {
            FormulaSelectionItem item = _formulaSelectionFeature.GetLastAppendingItem();
            BelnoRex spread = _formulaSelectionFeature.Spread;
            Worksheet worksheet = spread.ActiveSheet;

            var workingWorksheet = (spread.WorkingWorksheet ?? spread.ActiveSheet);
            RangeReference newRange = RangeReference.Empty;

            if (item == null)
            {
                int activeRow1; int activeCol;
                if (_appendingParamInfo.RowMain != -1 && _appendingParamInfo.ColumnMain != -1)
                {
                    activeRow1 = _appendingParamInfo.RowMain;
                    activeCol = _appendingParamInfo.ColumnMain;
                }
                else
                {
                    GetActiveIndex(out activeRow1, out activeCol);
                }
                // The relation is AllRelative when the editor writes relative formulas and 0
                // otherwise, on both corners.
                var originalRangeRef = new RangeReference(activeRow1, activeCol, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                    activeRow1, activeCol, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                originalRange = originalRangeRef;
                _appendingParamInfo.RowMain = activeRow1;
                _appendingParamInfo.ColumnMain = activeCol;
                // The anchor is set to the starting cell before extending, so further extension
                // keeps growing from it.
                newRange = spread.ExtendReference(direction, originalRangeRef,
                    _appendingParamInfo.RowMain, _appendingParamInfo.ColumnMain, nextCell);

                IReferenceSource source = worksheet == spread.WorkingWorksheet ? null : worksheet;
                source = RefineReferenceSource(source);
                if (source == null && IncludeReferenceSource)
                {
                    source = worksheet;
                }
                String parsedText = null;
                // The base for parsing is re-read as the active cell, not the anchor.
                GetActiveIndex(out activeRow1, out activeCol);
                if (IncludeStructureObjectReference)
                {
                    int row1 = newRange.Row == -1 ? 0 : newRange.Row;
                    int col1 = newRange.Column == -1 ? 0 : newRange.Column;
                    Table table = worksheet.Tables.Find(row1, col1);
                    if (table != null)
                    {
                        FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                            newRange, spread, worksheet, table, activeRow1, activeCol, spread.IsModelessSelecting);
                        if (tableItem != null)
                        {
                            parsedText = tableItem.FormulaString;
                        }
                    }
                }
                if (parsedText == null)
                {
                    parsedText = _formulaSelectionFeature.ParseRangeToFormula(newRange, source, null,
                        activeRow1, activeCol);
                }
                item = new FormulaSelectionItem(source, null, newRange, parsedText);
                Input(item, false, true);
                // Only the last choosing range is swapped for the new one; earlier ranges from
                // other references stay highlighted.
                List<Reference> choosingRanges = spread.FormulaChoosingRanges;
                if (choosingRanges.Count > 0)
                {
                    choosingRanges.RemoveAt(choosingRanges.Count - 1);
                }
                choosingRanges.Add(newRange);
            }
            else
            {
                RangeReference range = item.Range;
                originalRange = range;
                if (!_editor.FormulaAsRelative)
                {
                    range = range.ToAbsolute();
                }

                // An unset anchor takes the top-left of the current range, so later steps keep
                // that corner fixed.
                if (_appendingParamInfo.RowMain == -1)
                {
                    _appendingParamInfo.RowMain = range.Row;
                }
                if (_appendingParamInfo.ColumnMain == -1)
                {
                    _appendingParamInfo.ColumnMain = range.Column;
                }

                newRange = spread.ExtendReference(direction, range,
                    _appendingParamInfo.RowMain, _appendingParamInfo.ColumnMain, nextCell);
                if (!newRange.IsEmpty())
                {
                    // The refined range is stored only when extension produced one; UpdateText
                    // runs either way, rewriting the item's current range.
                    item.Range = RefineSelectingRange(worksheet, ref newRange);
                }
                UpdateText(item);

                // Update the choosing ranges
                List<Reference> choosingRanges = spread.FormulaChoosingRanges;
                if (choosingRanges.Count > 0)
                {
                    choosingRanges.RemoveAt(choosingRanges.Count - 1);
                }
                choosingRanges.Add(newRange);
            }

            return newRange;
        }

        /// <summary>
        /// A range that spans every column (0 to ColumnCount-1) with a real row is rewritten as a
        /// whole-row reference with columns -1; one that spans every row with a real column becomes
        /// a whole-column reference with rows -1. The relation flags are masked with the constants
        /// shown. With 100 columns, rows 3 to 5 over columns 0 to 99 become rows 3 to 5 with
        /// columns -1; the column test runs first, so a range covering the whole sheet ends up in
        /// whole-row form.
        /// </summary>
        internal static RangeReference RefineSelectingRange(Worksheet worksheet, ref RangeReference range)
        {
            if (range.Column == 0 && range.Column2 == worksheet.ColumnCount - 1)
            {
                if (range.Row >= 0)
                    return new RangeReference(range.Row, -1, range.TopLeft.Relation & (CellRelation)254,
                        range.Row2, -1, range.BottomRight.Relation & (CellRelation)254);
            }
            else if (range.Row == 0 && range.Row2 == worksheet.RowCount - 1)
            {
                if (range.Column >= 0)
                    return new RangeReference(-1, range.Column, range.TopLeft.Relation & (CellRelation)253,
                        -1, range.Column2, range.BottomRight.Relation & (CellRelation)253);
            }

            return range;
        }

        /// <summary>
        /// Moves the picked reference to the first or last column in the anchor row (Home and End
        /// during picking). The column is the model index the cell viewport's column layout reports
        /// for its first or last position, and a merged cell there is replaced by its top-left
        /// cell. The new single-cell reference replaces the appended one through Input and becomes
        /// the only choosing range; afterwards the anchor follows the new cell unless it already
        /// lies inside the same merged cell.
        /// </summary>
        internal RangeReference MoveToFirstOrLastCellInRow(bool isLast)
        {
            FormulaSelectionItem item = _formulaSelectionFeature.GetLastAppendingItem();
            BelnoRex spread = _formulaSelectionFeature.Spread;
            Worksheet worksheet = spread.ActiveSheet;
            RangeReference newRange = RangeReference.Empty;

            var workingWorksheet = (_formulaSelectionFeature.Spread.WorkingWorksheet ?? spread.ActiveSheet);
            if (item == null)
            {
                int activeRow1; int activeCol;
                if (_appendingParamInfo.RowMain != -1 && _appendingParamInfo.ColumnMain != -1)
                {
                    activeRow1 = _appendingParamInfo.RowMain;
                    activeCol = _appendingParamInfo.ColumnMain;
                }
                else
                {
                    GetActiveIndex(out activeRow1, out activeCol);
                }
                var originalRangeRef = new RangeReference(activeRow1, activeCol, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                    activeRow1, activeCol, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                _appendingParamInfo.RowMain = activeRow1;
                _appendingParamInfo.ColumnMain = activeCol;
                // In this path the reference is built without a merged-cell lookup or a structured
                // table reference; only the existing-item path below tries those.
                LayoutModel columns = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                if (isLast)
                {
                    int modelIndex = columns.GetModelIndex(columns.Count - 1);
                    newRange = new RangeReference(activeRow1, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                        activeRow1, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                }
                else
                {
                    int modelIndex = columns.GetModelIndex(0);
                    newRange = new RangeReference(activeRow1, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                        activeRow1, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                }

                IReferenceSource source = worksheet == spread.WorkingWorksheet ? null : worksheet;
                source = RefineReferenceSource(source);
                String parsedText = _formulaSelectionFeature.ParseRangeToFormula(newRange, source, null,
                        activeRow1, activeCol);
                item = new FormulaSelectionItem(source, null, newRange, parsedText);
                Input(item, false, true);
                List<Reference> choosingRanges = spread.FormulaChoosingRanges;
                if (choosingRanges.Count > 0)
                {
                    choosingRanges.Clear();
                }
                choosingRanges.Add(newRange);
            }
            else
            {
                RangeReference range = item.Range;

                if (_appendingParamInfo.RowMain == -1)
                {
                    _appendingParamInfo.RowMain = range.Row;
                }
                if (_appendingParamInfo.ColumnMain == -1)
                {
                    _appendingParamInfo.ColumnMain = range.Column;
                }

                if (isLast)
                {
                    LayoutModel columns = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                    int modelIndex = columns.GetModelIndex(columns.Count - 1);
                    int row = _appendingParamInfo.RowMain;
                    // Landing inside a merged cell uses its top-left cell as the reference.
                    if (worksheet.LayoutManager.FindMergedCell(row, modelIndex, out Reference mergedCell))
                    {
                        row = mergedCell.Row;
                        modelIndex = mergedCell.Column;
                    }
                    newRange = new RangeReference(row, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                        row, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                }
                else
                {
                    LayoutModel columns = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                    int modelIndex = columns.GetModelIndex(0);
                    int row = _appendingParamInfo.RowMain;
                    if (worksheet.LayoutManager.FindMergedCell(row, modelIndex, out Reference mergedCell))
                    {
                        row = mergedCell.Row;
                        modelIndex = mergedCell.Column;
                    }
                    newRange = new RangeReference(row, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                        row, modelIndex, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                }

                if (!newRange.IsEmpty())
                {
                    item.Range = newRange;

                    IReferenceSource source = worksheet == _formulaSelectionFeature.Spread.WorkingWorksheet ? null : worksheet;
                    source = RefineReferenceSource(source);
                    String parsedText = null;
                    // The base cell here comes straight from the working sheet's active cell
                    // rather than GetActiveIndex, so the new-row handling there does not apply.
                    workingWorksheet.View.GetActiveCell(out int row1, out int col);
                    if (IncludeStructureObjectReference)
                    {
                        int row2 = newRange.Row == -1 ? 0 : newRange.Row;
                        int col2 = newRange.Column == -1 ? 0 : newRange.Column;
                        Table table = worksheet.Tables.Find(row2, col2);
                        if (table != null)
                        {
                            FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                                newRange, spread, worksheet, table, row1, col, spread.IsModelessSelecting);
                            if (tableItem != null)
                            {
                                parsedText = tableItem.FormulaString;
                            }
                        }
                    }
                    if (parsedText == null)
                    {
                        parsedText = _formulaSelectionFeature.ParseRangeToFormula(newRange, source, null,
                            row1, col);
                    }
                    item = new FormulaSelectionItem(
                        worksheet == spread.WorkingWorksheet ? null : worksheet, null, newRange, parsedText);
                    Input(item, false, true);
                    List<Reference> choosingRanges = spread.FormulaChoosingRanges;
                    if (choosingRanges.Count > 0)
                    {
                        choosingRanges.Clear();
                    }
                    choosingRanges.Add(newRange);
                }
            }

            // When the new cell is inside a merged cell, the anchor is kept while it already lies
            // within that merged cell and otherwise moves to the new cell; outside merged cells
            // the anchor always moves to the new cell.
            if (!newRange.IsEmpty())
            {
                if (worksheet.LayoutManager.FindMergedCell(newRange.Row, newRange.Column, out Reference mergedCell))
                {
                    //光标至合并单元格内再次操作，生成公式范围不是合并单元格范围
                    int mainRow = _appendingParamInfo.RowMain;
                    if (mergedCell.Row > mainRow || mainRow > mergedCell.Row2)
                    {
                        _appendingParamInfo.RowMain = newRange.Row;
                    }
                    int mainCol = _appendingParamInfo.ColumnMain;
                    if (mergedCell.Column > mainCol || mainCol > mergedCell.Column2)
                    {
                        _appendingParamInfo.ColumnMain = newRange.Column;
                    }
                }
                else
                {
                    _appendingParamInfo.RowMain = newRange.Row;
                    _appendingParamInfo.ColumnMain = newRange.Column;
                }
            }
            return newRange;
        }

        /// <summary>
        /// Replaces the appended reference with a single cell and makes that cell both the anchor
        /// and the only choosing range. A merged cell is written as its top-left cell, while the
        /// anchor keeps the exact cell passed in.
        /// </summary>
        internal void AppendingOneCell(int row, int column)
        {
            BelnoRex spread = _formulaSelectionFeature.Spread;
            bool isFormulaAsRelative = _editor.FormulaAsRelative;
            // The anchor is set before the merged-cell adjustment, so it records the cell that was
            // clicked or moved to.
            _appendingParamInfo.RowMain = row;
            _appendingParamInfo.ColumnMain = column;
            Worksheet worksheet = spread.ActiveSheet;
            if (worksheet.LayoutManager.FindMergedCell(row, column, out Reference mergedCell))
            {
                row = mergedCell.Row;
                column = mergedCell.Column;
            }
            RangeReference newRange = new RangeReference(row, column,
                isFormulaAsRelative ? CellRelation.AllRelative : 0, row, column,
                isFormulaAsRelative ? CellRelation.AllRelative : 0);

            var workingWorksheet = (spread.WorkingWorksheet ?? spread.ActiveSheet);
            // Sheet source rules as elsewhere: null on the working sheet, refined by the appended
            // items, and the active sheet when the editor always includes sources.
            IReferenceSource source = worksheet == workingWorksheet ? null : worksheet;
            source = RefineReferenceSource(source);
            if (source == null && IncludeReferenceSource)
            {
                source = worksheet;
            }
            String parsedText = null;
            if (IncludeStructureObjectReference)
            {
                int row1 = newRange.Row == -1 ? 0 : newRange.Row;
                int col = newRange.Column == -1 ? 0 : newRange.Column;
                Table table = worksheet.Tables.Find(row1, col);
                if (table != null)
                {
                    workingWorksheet.View.GetActiveCell(out int activeRow, out int activeCol);
                    FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                        newRange, spread, worksheet, table, activeRow, activeCol, spread.IsModelessSelecting);
                    if (tableItem != null)
                    {
                        parsedText = tableItem.FormulaString;
                    }
                }
            }
            if (parsedText == null)
            {
                GetActiveIndex(out int baseRow, out int baseCol);
                parsedText = _formulaSelectionFeature.ParseRangeToFormula(newRange, source, null,
                    baseRow, baseCol);
            }
            FormulaSelectionItem item = new FormulaSelectionItem(source, null, newRange, parsedText);
            // Input replaces the previously appended text, since clearTempAppending is true.
            Input(item, false, true);
            List<Reference> choosingRanges = spread.FormulaChoosingRanges;
            if (choosingRanges.Count > 0)
            {
                choosingRanges.Clear();
            }
            choosingRanges.Add(newRange);
        }

        /// <summary>
        /// Gives the base cell used when building references. Normally it is the working sheet's
        /// active cell; when the new-data row is selected the row is RowCount if that row sits
        /// inside the sheet and -1 otherwise, and the column is the new row's anchor column.
        /// </summary>
        private void GetActiveIndex(out int activeRow, out int activeCol)
        {
            var spread = _formulaSelectionFeature.Spread;
            var workingSheet = spread.WorkingWorksheet ?? spread.ActiveSheet;

            // The spread's own new-row flags describe only the active sheet, so another working
            // sheet reads them from its per-sheet UI data, creating that data when missing.
            if (workingSheet == spread.ActiveSheet)
            {
                if (spread.IsNewRowSelected)
                {
                    activeRow = workingSheet.DataManager.NewRowPosition ==
                        GrapeCity.Spreadsheet.NewRowPosition.INSIDE ? workingSheet.RowCount : -1;
                    activeCol = spread._newRowAnchorColumn;
                }
                else
                {
                    workingSheet.View.GetActiveCell(out activeRow, out activeCol);
                }
            }
            else
            {
                WorksheetUIData uiData = WorksheetUIData.Get(spread, workingSheet, create: true);
                if (uiData.IsNewRowSelected)
                {
                    activeRow = workingSheet.DataManager.NewRowPosition ==
                        GrapeCity.Spreadsheet.NewRowPosition.INSIDE ? workingSheet.RowCount : -1;
                    activeCol = uiData.NewRowAnchorColumn;
                }
                else
                {
                    workingSheet.View.GetActiveCell(out activeRow, out activeCol);
                }
            }
        }

        /// <summary>
        /// Like ExtendAppendingCell but moves the picked reference through AdjustRangeReference
        /// instead of growing it. With no appending item, a reference is only inserted when
        /// adjustment gave a range or the anchor was unset before this call, falling back to the
        /// single starting cell. With an existing item, text is rewritten only when the new range
        /// differs from the current one, and Input is used rather than UpdateText. The anchor is
        /// then updated with the same merged-cell rule as MoveToFirstOrLastCellInRow.
        /// </summary>
        internal RangeReference AdjustAppendingCell(DirectionSpreadsheet direction, bool nextCell)
        {
            FormulaSelectionItem item = _formulaSelectionFeature.GetLastAppendingItem();
            BelnoRex spread = _formulaSelectionFeature.Spread;
            Worksheet worksheet = spread.ActiveSheet;
            RangeReference newRange = RangeReference.Empty;

            var workingWorksheet = (_formulaSelectionFeature.Spread.WorkingWorksheet ?? spread.ActiveSheet);

            if (item == null)
            {
                int activeRow1; int activeCol;
                if (_appendingParamInfo.RowMain != -1 && _appendingParamInfo.ColumnMain != -1)
                {
                    activeRow1 = _appendingParamInfo.RowMain;
                    activeCol = _appendingParamInfo.ColumnMain;
                }
                else
                {
                    GetActiveIndex(out activeRow1, out activeCol);
                }
                var originalRange = new RangeReference(activeRow1, activeCol, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0,
                    activeRow1, activeCol, _editor.FormulaAsRelative ? CellRelation.AllRelative : 0);
                // The anchor's row is captured before it is overwritten, to tell a first pick (-1)
                // from a later one.
                var oldRowMain = _appendingParamInfo.RowMain;
                _appendingParamInfo.RowMain = activeRow1;
                _appendingParamInfo.ColumnMain = activeCol;
                newRange = spread.AdjustRangeReference(direction, originalRange,
                    _appendingParamInfo.RowMain, _appendingParamInfo.ColumnMain, nextCell, true);

                // The range is same as the active cell range, if it is a new general formula, newRange = range
                // If it is a new array formula, newRangeRef will be the whole array range.
                if (!newRange.IsEmpty() || oldRowMain == -1)
                {
                    // An empty adjustment on the first pick falls back to the starting cell
                    // itself.
                    if (newRange.IsEmpty())
                    {
                        newRange = originalRange;
                    }

                    GetActiveIndex(out activeRow1, out activeCol);
                    IReferenceSource source = worksheet == spread.WorkingWorksheet ? null : worksheet;
                    source = RefineReferenceSource(source);
                    if (source == null && IncludeReferenceSource)
                    {
                        source = worksheet;
                    }
                    String parsedText = null;
                    if (IncludeStructureObjectReference)
                    {
                        int row1 = newRange.Row == -1 ? 0 : newRange.Row;
                        int col = newRange.Column == -1 ? 0 : newRange.Column;
                        Table table = worksheet.Tables.Find(row1, col);
                        if (table != null)
                        {
                            FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                                newRange, spread, worksheet, table, activeRow1, activeCol, spread.IsModelessSelecting);
                            if (tableItem != null)
                            {
                                parsedText = tableItem.FormulaString;
                            }
                        }
                    }
                    if (parsedText == null)
                    {
                        parsedText = _formulaSelectionFeature.ParseRangeToFormula(newRange, source, null,
                        activeRow1, activeCol);
                    }
                    item = new FormulaSelectionItem(source, null, newRange, parsedText);
                    Input(item, false, true);
                    List<Reference> choosingRanges = spread.FormulaChoosingRanges;
                    if (choosingRanges.Count > 0)
                    {
                        choosingRanges.Clear();
                    }
                    choosingRanges.Add(newRange);

                }
            }
            else
            {
                // The item's range is made absolute first when the editor does not use relative
                // formulas, so the comparison below uses the same form as the adjusted result.
                RangeReference range = item.Range;
                if (!_editor.FormulaAsRelative)
                {
                    range = range.ToAbsolute();
                }

                if (_appendingParamInfo.RowMain == -1)
                {
                    _appendingParamInfo.RowMain = range.Row;
                }
                if (_appendingParamInfo.ColumnMain == -1)
                {
                    _appendingParamInfo.ColumnMain = range.Column;
                }

                newRange = spread.AdjustRangeReference(direction, range,
                    _appendingParamInfo.RowMain, _appendingParamInfo.ColumnMain, nextCell, true);

                // An unchanged or empty adjustment leaves the text and choosing ranges as they
                // are.
                if (!newRange.IsEmpty() && !newRange.Equals(range))
                {
                    item.Range = newRange;

                    IReferenceSource source = worksheet == _formulaSelectionFeature.Spread.WorkingWorksheet ? null : worksheet;
                    source = RefineReferenceSource(source);
                    if (source == null && IncludeReferenceSource)
                    {
                        source = worksheet;
                    }

                    String parsedText = null;
                    GetActiveIndex(out int activeRow, out int activeCol);
                    if (IncludeStructureObjectReference)
                    {
                        int row1 = newRange.Row == -1 ? 0 : newRange.Row;
                        int col1 = newRange.Column == -1 ? 0 : newRange.Column;
                        Table table = worksheet.Tables.Find(row1, col1);
                        if (table != null)
                        {
                            FormulaSelectionItem tableItem = GetTableFormulaSelectionItem(
                                newRange, spread, worksheet, table, activeRow, activeCol, spread.IsModelessSelecting);
                            if (tableItem != null)
                            {
                                parsedText = tableItem.FormulaString;
                            }
                        }
                    }
                    if (parsedText == null)
                    {
                        parsedText = _formulaSelectionFeature.ParseRangeToFormula(newRange, source, null,
                        activeRow, activeCol);
                    }



                    item = new FormulaSelectionItem(
                        worksheet == spread.WorkingWorksheet ? null : worksheet, null, newRange, parsedText);
                    // Input with clearTempAppending replaces the old appended text with the new
                    // reference.
                    Input(item, false, true);

                    // Update the choosing ranges
                    List<Reference> choosingRanges = spread.FormulaChoosingRanges;
                    if (choosingRanges.Count > 0)
                    {
                        choosingRanges.Clear();
                    }
                    choosingRanges.Add(newRange);
                }
            }

            // Same anchor rule as in MoveToFirstOrLastCellInRow: the anchor stays when it already
            // lies inside the merged cell containing the new cell.
            if (!newRange.IsEmpty())
            {
                if (worksheet.LayoutManager.FindMergedCell(newRange.Row, newRange.Column, out Reference mergedCell))
                {
                    //光标至合并单元格内再次操作，生成公式范围不是合并单元格范围
                    int mainRow = _appendingParamInfo.RowMain;
                    if (mergedCell.Row > mainRow || mainRow > mergedCell.Row2)
                    {
                        _appendingParamInfo.RowMain = newRange.Row;
                    }
                    int mainCol = _appendingParamInfo.ColumnMain;
                    if (mergedCell.Column > mainCol || mainCol > mergedCell.Column2)
                    {
                        _appendingParamInfo.ColumnMain = newRange.Column;
                    }
                }
                else
                {
                    _appendingParamInfo.RowMain = newRange.Row;
                    _appendingParamInfo.ColumnMain = newRange.Column;
                }
            }

            return newRange;
        }
        #endregion methods

        #region private helpers
        /// <summary>
        /// Exchanges the two values; ExtendFormulaSelection uses it to order row and column bounds.
        /// </summary>
        internal static void Swap(ref int left, ref int right)
        {
            int t = left;
            left = right;
            right = t;
        }
        #endregion
    }
}
