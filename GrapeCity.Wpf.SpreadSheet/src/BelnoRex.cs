/*
 * A WPF RichTextBox is turned into a plain-text formula editor for spreadsheet cells, with a
 * sealed variant for the formula bar. A second part converts between character offsets and
 * FlowDocument TextPointers, and a base command sends filter and sort commands to a workbook's
 * command manager. The editor reports text, key, click and formula changes through the
 * IFormulaEditor events. The SkipHighlighting flag stops the text-changed notification while text
 * is replaced or styled from code. Pasted input is reduced to plain text, and line breaks are
 * stored as lone '\r' and read back as "\r\n".
 */
using System;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.CalcEngine;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;
using Expression = GrapeCity.CalcEngine.Expression;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Caret and selection offsets are measured in the same character units as TextRange.Text,
    /// where a paragraph break counts as two characters. The extension methods in
    /// FlowDocumentExtensions work in these units too.
    /// </summary>
    internal class RichTextEditor : RichTextBox, IFormulaEditor
    {
        /// <summary>
        /// Built lazily by the Typeface property from the current font settings, and dropped by
        /// Reset.
        /// </summary>
        private Typeface _typeface;
        /// <summary>
        /// Built lazily from Underline and Strikethrough and then reused. Reset clears it so that
        /// new values of those properties take effect.
        /// </summary>
        private TextDecorationCollection _textDecorations;
        private TextRange _textRange;

        /// <summary>
        /// The pasting handler is registered first so that every paste passes through OnPasting.
        /// Border and scrollbars are removed so the editor looks like plain cell content.
        /// </summary>
        public RichTextEditor()
        {
            DataObject.AddPastingHandler(this, OnPasting);
            BorderBrush = null;
            BorderThickness = new Thickness();
            IsDocumentEnabled = false;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        public RichTextEditor(BelnoRex spreadsheet) : this()
        {
            Spread = spreadsheet;
            // The negative left padding moves the content 3 units to the left.
            Padding = new Thickness(-3, 0, 0, 0);
        }

        /// <summary>
        /// Holds the IsAppendingMode value captured when focus arrives. OnLostFocus writes it back,
        /// so any change made during the focus session is discarded.
        /// </summary>
        private bool _appendingMode;
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            IsAppendingMode = _appendingMode;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// While the spread is editing or modeless-selecting, this editor is registered with the
        /// formula selection feature before Highlight(false) is called on its connector.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // stores the appending mode setting when got focus.
            _appendingMode = IsAppendingMode;
            base.OnGotFocus(e);

            var spread = Spread;
            if (spread is not null)
            {
                if (spread.IsEditing || spread.IsModelessSelecting)
                {
                    spread.FormulaSelectionFeauture.SetEditor(this);
                    spread.FormulaSelectionFeauture.FormulaEditorConnector.Highlight(false);
                }
            }
        }

        #region IFormulaEditor
        bool IFormulaEditor.IsSupportedFormula => true;

        /// <summary>
        /// Each of the four explicit events below removes a handler before adding it. Subscribing
        /// the same delegate twice therefore leaves a single subscription and a single invocation
        /// per raise.
        /// </summary>
        private event EventHandler _textChanged;
        event EventHandler IFormulaEditor.TextChanged
        {
            add
            {
                _textChanged -= value;
                _textChanged += value;
            }
            remove => _textChanged -= value;
        }

        private event EventHandler _formulaChanged;
        event EventHandler IFormulaEditor.FormulaChanged
        {
            add
            {
                _formulaChanged -= value;
                _formulaChanged += value;
            }
            remove => _formulaChanged -= value;
        }

        /// <summary>
        /// Raised from OnPreviewKeyDown for keys that are not Enter, Escape or Alt+Enter.
        /// </summary>
        private event EventHandler<KeyEventArgs> _keyChanged;
        event EventHandler<KeyEventArgs> IFormulaEditor.OnKeyDown
        {
            add
            {
                _keyChanged -= value;
                _keyChanged += value;
            }
            remove => _keyChanged -= value;
        }

        /// <summary>
        /// Raised from OnGotMouseCapture unless _ignoreOnClicked is set.
        /// </summary>
        private event EventHandler _mouseCaptureHandler;
        event EventHandler IFormulaEditor.Clicked
        {
            add
            {
                _mouseCaptureHandler -= value;
                _mouseCaptureHandler += value;
            }
            remove => _mouseCaptureHandler -= value;
        }
        #endregion

        #region public method
        /// <summary>
        /// Clears the content and the cached typeface and decorations. It also empties the undo
        /// history, so Undo cannot bring back the previous cell's text.
        /// </summary>
        internal void Reset()
        {
            Document.Blocks.Clear();
            _textDecorations = null;
            _typeface = null;
            ClearUndoList();
        }

        internal void ClearUndoList()
        {
            // workaround : reserveUndoLimit will be the same as undoLimit(100)
            var reserveUndoLimit = UndoLimit;
            // Setting the limit to zero discards the stack, and restoring the saved limit turns
            // undo back on for later edits.
            UndoLimit = 0; // clears undo stack.
            UndoLimit = reserveUndoLimit;
        }
        #endregion

        #region internal property
        public BelnoRex Spread { get; internal set; }
        #endregion

        #region public property

        /// <summary>
        /// True while SetTextWithoutFormulaChanged or ApplyStyleForRange changes the document.
        /// OnTextChanged reads it to suppress the IFormulaEditor TextChanged event.
        /// </summary>
        public bool SkipHighlighting { get; private set; }

        public string Text
        {
            // Returns "" when there are no blocks. Otherwise it takes the text from the first to
            // the last block and passes it through GetReformattedText, so every line break comes
            // back as "\r\n".
            get
            {
                var doc = Document;
                var docBlocks = doc.Blocks;
                if (docBlocks.Count == 0)
                    return "";
                var first = docBlocks.FirstBlock;
                var last = docBlocks.LastBlock;

                var range = new TextRange(first.ContentStart, last.ContentEnd);
                var text = range.Text;

                // workaround: RichTextEditor changes "\r" to "\r\n".
                return GetReformattedText(text);
            }
            // Unlike SetTextWithoutFormulaChanged, this setter raises FormulaChanged after
            // replacing the content.
            set
            {
                SetTextWithoutFormulaChanged(value);
                _formulaChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Null becomes "". Any "\r\n" or '\n' becomes a single '\r', so "a\r\nb\nc" is stored as
        /// "a\rb\rc". SkipHighlighting stays true during the replacement, which keeps TextChanged
        /// listeners from firing.
        /// </summary>
        internal void SetTextWithoutFormulaChanged(string value)
        {
            if (value == null)
            {
                value = "";
            }
            else if (value.Length > 0)
            {
                value = value.Replace("\r\n", "\r").Replace('\n', '\r');
            }
            SkipHighlighting = true;
            Document.Blocks.Clear();
            var doc = Document;
            var range = new TextRange(doc.ContentStart, doc.ContentEnd);
            range.Text = value;
            SkipHighlighting = false;
        }

        /// <summary>
        /// Turns every '\r' not already followed by '\n' into "\r\n". A StringBuilder is used only
        /// after the first such '\r', so text that needs no change is returned as the same
        /// instance. For example, "a\rb" hits '\r' at i=1 with 'b' next: "a\r" and '\n' are
        /// appended, start becomes 2, and the tail "b" is added, giving "a\r\nb".
        /// </summary>
        internal unsafe static string GetReformattedText(string text)
        {
            var length = text.Length;
            if (length > 0)
            {
                var last = length - 1;
                System.Text.StringBuilder sb = null;
                bool noAppended = true;
                int i = 0, start = 0;
                fixed (char* chars = text)
                {
                    do
                    {
                        if (chars[i] == '\r')
                        {
                            // A '\r' as the final character cannot look ahead, so the line break
                            // is completed here and the method returns at once.
                            if (i == last)
                            {
                                if (noAppended)
                                {
                                    // No earlier change was made, so plain concatenation is
                                    // enough: "ab\r" becomes "ab\r\n".
                                    return text + "\n";
                                }
                                else
                                {
                                    if (i > start)
                                    {
                                        sb.Append(chars + start, i - start);
                                    }
                                    sb.Append('\r');
                                    sb.Append('\n');
                                    return StringBuilderCache.GetStringAndRelease(sb);
                                }
                            }
                            else if (chars[i + 1] != '\n')
                            {
                                if (noAppended)
                                {
                                    noAppended = false;
                                    // The extra 16 characters of capacity leave room for several
                                    // inserted '\n' characters before the builder has to grow.
                                    sb = StringBuilderCache.Acquire(length + 16); // enough for edited text
                                }
                                sb.Append(chars + start, i - start + 1);
                                sb.Append('\n');
                                start = i + 1;
                            }
                            else
                            {
                                // Skips the '\n' of an existing "\r\n" pair so it is not examined
                                // again.
                                ++i;
                            }
                        }

                    } while (++i < length);

                    // Appends whatever followed the last rewritten '\r'. For example, it adds the
                    // "b" after "a\r\n".
                    if (!noAppended)
                    {
                        if (start < length)
                        {
                            sb.Append(chars + start, length - start);
                        }
                        return StringBuilderCache.GetStringAndRelease(sb);
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Text is already reformatted, so this second pass finds every '\r' followed by '\n' and
        /// returns the string unchanged.
        /// </summary>
        public string ReformattedText
        {
            [SecuritySafeCritical]
            get => GetReformattedText(Text);
        }

        /// <summary>
        /// The base method is not called, so the routed TextChanged event is not raised from here.
        /// Notification goes only through the IFormulaEditor event, and only when SkipHighlighting
        /// is false.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!SkipHighlighting)
                _textChanged?.Invoke(this, EventArgs.Empty);

            e.Handled = true;
        }

        /// <summary>
        /// Enter and Escape are passed to the spread's command manager together with its editing
        /// control and marked handled, so they end or cancel the edit instead of inserting text. If
        /// Spread is null the method returns without handling them and without calling the base.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Enter:
                    case Key.Escape:
                        {
                            var spread = Spread;
                            if (spread != null)
                            {
                                spread._spreadCommandManager.TranslateInput(spread.EditingControl, e, true);
                                e.Handled = true;
                            }
                            return;
                        }
                    default:
                        // Alt+Enter arrives as Key.System with the real key in SystemKey. It
                        // inserts a line break inside the cell text and is not forwarded to
                        // _keyChanged.
                        if (e.Key == Key.System
                            && e.SystemKey == Key.Enter
                            && Keyboard.Modifiers == ModifierKeys.Alt
                            )
                        {
                            if (EditingCommands.EnterLineBreak.CanExecute(null, this))
                                EditingCommands.EnterLineBreak.Execute(null, this);
                            e.Handled = true;
                            return;
                        }
                        _keyChanged?.Invoke(this, e);
                        break;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Rich formats are switched to UnicodeText when that format is present and cancelled
        /// otherwise. The listed plain-text formats pass unchanged, and every other format is
        /// cancelled, so no formatting can be pasted in.
        /// </summary>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            switch (e.FormatToApply)
            {
                case "Xaml":
                case "Rich Text Format":
                    var dataObject = e.DataObject;
                    if (dataObject != null
                        && dataObject.GetDataPresent("UnicodeText", true))
                    {
                        e.FormatToApply = "UnicodeText";
                    }
                    else
                    {
                        e.CancelCommand();
                    }
                    break;
                case "Text":
                case "OEMText":
                case "UnicodeText":
                case "System.String":
                case "CSV":
                    break;
                default:
                    e.CancelCommand();
                    break;
            }
        }

        public bool FormulaAsRelative => true;

        /// <summary>
        /// Same value as SelectionStart: the selection start when text is selected, otherwise the
        /// caret offset.
        /// </summary>
        public int CurrentPosition
        {
            get => SelectionStart;
        }

        public int SelectionLength
        {
            // Counts the characters of the selected text, in which a paragraph break counts as
            // two.
            get => Selection.Text.Length;
        }

        public int SelectionStart
        {
            get
            {
                // Measures the text from the document start to the selection start, or to the
                // caret when nothing is selected. The offset is therefore in the same units as
                // Text.
                var doc = Document;
                var start = doc.ContentStart;
                TextPointer end;
                if (!Selection.IsEmpty)
                {
                    end = Selection.Start;
                }
                else
                {
                    end = CaretPosition;
                }
                var range = new TextRange(start, end);
                var text = range.Text;
                var actualLength = text.Length;
                return actualLength;
            }
            set
            {
                // Values of zero or less put the caret at the start, and values at or past the
                // full text length put it at the end.
                if (value <= 0)
                {
                    CaretPosition = Document.ContentStart;
                    return;
                }

                var doc = Document;
                string text = new TextRange(doc.ContentStart, doc.ContentEnd).Text;
                int actualLength = text.Length;
                if (value >= actualLength)
                {
                    CaretPosition = Document.ContentEnd;
                    return;
                }

                // GetPositionAtOffset counts symbols, including element boundaries, so the text
                // before newPos can be shorter than value. The loop moves on by the remaining
                // difference and measures again. For example, if value is 5 and the first pointer
                // covers 3 characters, it advances 2 more symbols. If it overshoots, the caret
                // goes to the end.
                TextPointer newPos = Document.ContentStart.GetPositionAtOffset(value, LogicalDirection.Forward);
                TextRange range = new TextRange(Document.ContentStart, newPos);
                int posToAdd = value - range.Text.Length;
                while (posToAdd != 0)
                {
                    newPos = newPos.GetPositionAtOffset(posToAdd, LogicalDirection.Forward);

                    range = new TextRange(Document.ContentStart, newPos);
                    posToAdd = value - range.Text.Length;

                    // Prevent looping eternally if newPos is
                    // always set before ContentEnd.
                    if (posToAdd < 0)
                    {
                        newPos = Document.ContentEnd;
                        break;
                    }
                }
                CaretPosition = newPos;
            }
        }

        /// <summary>
        /// A change only reaches TextDecorations after its cache is cleared by Reset.
        /// </summary>
        public Spreadsheet.UnderlineStyle Underline { get; internal set; }

        private Typeface Typeface
        {
            get
            {
                if (_typeface == null)
                {
                    _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                }
                return _typeface;
            }
        }

        public bool Strikethrough { get; internal set; }

        /// <summary>
        /// SingleUnderscore uses the built-in underline, and DoubleUnderscore asks
        /// Spread.SharedObjects for a collection sized to the typeface and font size. Any other
        /// style gives no underline. Strikethrough is then added, or used alone if there is no
        /// underline.
        /// </summary>
        private TextDecorationCollection TextDecorations
        {
            get
            {
                if (_textDecorations == null)
                {
                    TextDecorationCollection textDecorations;
                    switch (Underline)
                    {
                        case Spreadsheet.UnderlineStyle.SingleUnderscore:
                            textDecorations = System.Windows.TextDecorations.Underline;
                            break;
                        case Spreadsheet.UnderlineStyle.DoubleUnderscore:
                            textDecorations = Spread.SharedObjects.GetUnderlineDouble(Typeface, FontSize);
                            break;
                        default:
                            textDecorations = null;
                            break;

                    }
                    if (Strikethrough)
                    {
                        if (textDecorations == null)
                        {
                            textDecorations = System.Windows.TextDecorations.Strikethrough;
                        }
                        else
                        {
                            // Cloning before Add leaves the collection obtained above unchanged,
                            // whether it is the built-in underline or the one from SharedObjects.
                            textDecorations = textDecorations.Clone();
                            textDecorations.Add(System.Windows.TextDecorations.Strikethrough);
                        }
                    }
                    _textDecorations = textDecorations;
                }
                return _textDecorations;
            }
        }

        /// <summary>
        /// Restored on focus loss to the value it had when focus arrived.
        /// </summary>
        public bool IsAppendingMode { get; set; }

        public bool IncludeReferenceSource => false;

        public bool FocusOnWorkingSheet => false;

        public bool CanChangeReferenceSource => true;

        public bool IncludeStructureObjectReference => true;

        /// <summary>
        /// Delegates to the table, which builds the structured-reference expression for the given
        /// column id range.
        /// </summary>
        Expression IFormulaEditor.GetTableSelectionExpression(Spreadsheet.Table table, StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId)
        {
            return table.GetTableExpression(itemSpecifiers, fromColumnId, toColumnId);
        }

        public bool StartWithEqualSign => true;

        /// <summary>
        /// Select the all the text
        /// </summary>
        public void SelectEntireText()
        {
            if (EditingCommands.MoveToDocumentStart.CanExecute(null, this))
                EditingCommands.MoveToDocumentStart.Execute(null, this);
            if (EditingCommands.SelectToDocumentEnd.CanExecute(null, this))
                EditingCommands.SelectToDocumentEnd.Execute(null, this);
        }

        /// <summary>
        /// Apply color to a range of characters in the text
        /// </summary>
        /// <param name="charIndex">Start char</param>
        /// <param name="charLength">Length</param>
        /// <param name="color">Color</param>
        public void ApplyStyleForRange(int charIndex, int charLength, Brush color)
        {
            var saved = SkipHighlighting;
            SkipHighlighting = true;
            TextPointer pointStart;
            TextPointer pointEnd;
            if (charIndex == -1)
            {
                pointStart = Document.ContentStart;
                pointEnd = Document.ContentEnd;
            }
            else
            {
                pointStart = Document.ContentStart.GetInsertionPositionAtOffset(charIndex, LogicalDirection.Forward);
                pointEnd = Document.ContentStart.GetInsertionPositionAtOffset(charIndex + charLength, LogicalDirection.Forward);
            }
            if (pointStart != null && pointEnd != null)
            {
                TextRange range = new TextRange(pointStart, pointEnd);
                // Apply to ForeGround color
                range.ApplyPropertyValue(TextElement.ForegroundProperty, color);
                // Apply to TextDecoration
                var underline = Underline;
                // Decorations are applied only when an underline or strikethrough is set, which
                // keeps existing decorations when neither is active.
                if (underline == Spreadsheet.UnderlineStyle.SingleUnderscore
                    || underline == Spreadsheet.UnderlineStyle.DoubleUnderscore
                    || Strikethrough)
                {
                    range.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations);
                }

            }
            SkipHighlighting = saved;
        }

        /// <summary>
        /// Raises Clicked unless the current mouse-down was flagged to be ignored. The flag is
        /// cleared after the base call so that later captures report again.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            if (!_ignoreOnClicked && _mouseCaptureHandler != null)
                _mouseCaptureHandler.Invoke(this, e);

            base.OnGotMouseCapture(e);

            _ignoreOnClicked = false;
        }

        /// <summary>
        /// Set on mouse-down during modeless selection when the editor is not yet focused, so that
        /// click does not raise Clicked. It is cleared on mouse-up and after capture.
        /// </summary>
        private bool _ignoreOnClicked;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (Spread is not null && Spread.IsModelessSelecting)
            {
                _ignoreOnClicked = !IsFocused;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            _ignoreOnClicked = false;
        }

        Brush IFormulaEditor.Foreground => Foreground;

        #endregion

    }

    /// <summary>
    /// This rich text editor class is used for formula bar.
    /// </summary>
    internal sealed class GcFormulaBarRichTextEditor : RichTextEditor, IFormulaEditor
    {
        /// <summary>
        /// Must be assigned before IsSupportedFormula is read, because that getter dereferences it
        /// and its spread.
        /// </summary>
        internal GcFormulaBar _formulaBar;

        public GcFormulaBarRichTextEditor()
        {
        }

        /// <summary>
        /// Overrides the base's constant true. Formulas are supported when the spread's current
        /// editing control is an IFormulaEditor that supports them, or when the formula bar is
        /// editing without an editor.
        /// </summary>
        bool IFormulaEditor.IsSupportedFormula
        {
            get
            {
                IFormulaEditor editor;
                return (editor = _formulaBar._spread.EditingControl as IFormulaEditor) != null && editor.IsSupportedFormula
                    || _formulaBar.IsEditingWithoutEditor;
            }
        }

        Brush IFormulaEditor.Foreground => Foreground;
    }

    internal static class FlowDocumentExtensions
    {
        /// <summary>
        ///     Get the offset from E,g "start.GetPositionAtOffset(-1);"
        ///     From the the <see cref="E: System.Windows.Controls.RichTextBox" /> Value property,
        ///     it will reset the caret Offset.
        ///     In this property , CaretPosition may get the wrong Pointer.
        ///     We should use this method to get the right CharOffset.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="pointer"></param>
        /// <returns></returns>
        public static int GetCharOffsetFromPointer(this FlowDocument document, TextPointer pointer)
        {
            // A null document gives offset 0.
            if (document is null) return 0;

            // Walks backward to ContentStart. A text run before the pointer adds its length and
            // jumps to the run's start. Any other context steps to the previous insertion position
            // and counts as one character.
            int charOffset = 0;
            while (pointer != null && pointer.CompareTo(document.ContentStart) > 0)
            {
                if (pointer.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text)
                {
                    string pointerText = pointer.GetTextInRun(LogicalDirection.Backward);
                    charOffset += pointerText.Length;
                    pointer = pointer.GetPositionAtOffset(-pointerText.Length);
                }
                else
                {
                    pointer = pointer.GetNextInsertionPosition(LogicalDirection.Backward);
                    charOffset += 1;
                }
            }

            return charOffset;
        }


        //http://stackoverflow.com/questions/4421824/distance-between-two-textpointer
        public static TextPointer GetTextPointAt(TextPointer from, int pos)
        {
            // Steps forward one symbol at a time and counts only steps whose preceding context is
            // text or None. It stops once pos is counted, and at the document end it returns the
            // last valid pointer instead of null.
            TextPointer current = from;
            for (int i = 0; i < pos && current != null; current = current.GetPositionAtOffset(1, LogicalDirection.Forward))
            {
                if (current.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text ||
                    current.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.None)
                {
                    i++;
                }

                if (current.GetPositionAtOffset(1, LogicalDirection.Forward) == null)
                    return current;
            }
            return current;
        }

        /// <summary>
        /// Walks forward from ContentStart. A run that passes charOffset is entered partway, so
        /// with offset 3 and run "abcde" the pointer moves 5-(5-3)=3 symbols into it. Non-text
        /// contexts count as one character, and a null pointer falls back to ContentEnd.
        /// </summary>
        public static TextPointer GetPointerFromCharOffset(this FlowDocument document, int charOffset)
        {
            int charCount = 0;
            TextPointer pointer = document.ContentStart;
            while (pointer != null && charCount < charOffset)
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string pointerText = pointer.GetTextInRun(LogicalDirection.Forward);
                    charCount += pointerText.Length;
                    if (charCount > charOffset)
                    {
                        pointer = pointer.GetPositionAtOffset(pointerText.Length - (charCount - charOffset));
                    }
                    else
                    {
                        pointer = pointer.GetPositionAtOffset(pointerText.Length);
                    }
                }
                else
                {
                    pointer = pointer.GetNextInsertionPosition(LogicalDirection.Forward);
                    charCount += 1;
                }
            }

            if (pointer != null)
            {
                return pointer;
            }
            else
            {
                return document.ContentEnd;
            }
        }
        /// <summary>
        /// Each step moves to the next insertion position and uses one unit of offset. A line start
        /// uses one more when NewLine is two characters, so a break matches "\r\n" in Text. For
        /// example, in "a" followed by paragraph "b", offset 3 reaches after 'a' (offset 2), then
        /// the start of "b" (offset 0). That is index 3 of "a\r\nb".
        /// </summary>
        public static TextPointer GetInsertionPositionAtOffset(this TextPointer position, int offset, LogicalDirection direction)
        {
            // Walk forward to the next insertion position if current one is not.
            if (!position.IsAtInsertionPosition)
            {
                position = position.GetNextInsertionPosition(direction);
            }

            TextPointer start = null;
            // Move through each insertion position going in the desired direction
            while (offset > 0 && position != null)
            {
                start = position;
                position = position.GetNextInsertionPosition(direction);
                offset--;

                // statement "offset--" is a compensation for '\r\n' while '\n' ( not '\r' ) is inserted
                if (Environment.NewLine.Length == 2 && position != null && position.IsAtLineStartPosition)
                    --offset;
            }

            // On running out of positions, the last non-null position is returned. That is null if
            // no step was taken.
            if (position == null)
            {
                // If position is null, we've reached the end of the document, so start is as close as we get
                return start;
            }

            return position;
        }
    }

    /// <summary>
    /// Shared RoutedCommand instances that bindings match by reference.
    /// </summary>
    internal static class SpreadsheetCommands
    {
        internal static RoutedCommand Scroll = new();
        internal static RoutedCommand ThumbDraggingFinished = new();

    }

    /// <summary>
    /// Wraps a spreadsheet filter or sort command as a WPF ICommand. Subclasses build the command
    /// in GetCommand, and Execute runs it through the worksheet's workbook set.
    /// </summary>
    internal abstract class FilterSortBaseCommand : ICommand
    {
        private Spreadsheet.AutoFilter _autoFilter;
        protected internal Spreadsheet.Fill fill;
        protected internal Spreadsheet.CfIcon cfIcon;
        protected internal int sortIndex;
        protected internal Spreadsheet.Color color;
        protected internal Spreadsheet.SortOn sortOn;

        internal abstract Spreadsheet.Commands.Command GetCommand();

        /// <summary>
        /// Leaves _autoFilter null, so subclasses using this constructor need their own Worksheet
        /// override before Execute is called.
        /// </summary>
        protected FilterSortBaseCommand()
        { }

        public FilterSortBaseCommand(Spreadsheet.AutoFilter autoFilter, int columnIndex)
        {
            _autoFilter = autoFilter;
            sortIndex = columnIndex;
        }

        /// <summary>
        /// Each overload records what the sort is keyed on: fill gives CellColor, color gives
        /// FontColor and icon gives Icon. The two-argument constructor leaves sortOn at its
        /// default.
        /// </summary>
        public FilterSortBaseCommand(Spreadsheet.AutoFilter autoFilter, int columnIndex, Spreadsheet.Fill fill) : this(autoFilter, columnIndex)
        {
            _autoFilter = autoFilter;
            sortOn = Spreadsheet.SortOn.CellColor;
            this.fill = fill;
        }

        public FilterSortBaseCommand(Spreadsheet.AutoFilter autoFilter, int columnIndex, Spreadsheet.Color color) : this(autoFilter, columnIndex)
        {
            _autoFilter = autoFilter;
            sortOn = Spreadsheet.SortOn.FontColor;
            this.color = color;
        }
        public FilterSortBaseCommand(Spreadsheet.AutoFilter autoFilter, int columnIndex, Spreadsheet.CfIcon icon) : this(autoFilter, columnIndex)
        {
            _autoFilter = autoFilter;
            sortOn = Spreadsheet.SortOn.Icon;
            cfIcon = icon;
        }

        protected virtual Spreadsheet.Worksheet Worksheet => _autoFilter.Worksheet;

        protected Spreadsheet.AutoFilter AutoFilter => _autoFilter;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true, and CanExecuteChanged is never raised here.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
            var command = GetCommand();
            var worksheet = Worksheet;
            var result = worksheet.WorkbookSet.CommandManager.Execute(command, worksheet.Workbook, true);
            // When the command fails and carries custom data, that data's text is shown in a
            // warning dialog. A failure without custom data is silent.
            if (!result.Success
                && result.CustomData is not null)
            {
                MessageBox.Show(result.CustomData.ToString(), Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
