/*
 * Defines the general cell type: it paints a cell's value as a PlainTextCell and its fill as a
 * CellBackground. Editing goes through one RichTextEditor that is cached per instance.
 * GetEditingElement prepares that editor from the cell's formatted value or formula, and
 * GetEditingValue later parses its text into a value, a formula or an error. Preferred width and
 * height are found by rendering a throwaway PlainTextCell with a zoom-scaled font. FromWorkbook
 * returns the shared instance that a WpfWorkbook holds, and persistence writes only an empty "uct"
 * element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.CalcEngine;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public class UniversalCellType : CellTypeBase
    {
        /// <summary>
        /// Workbook passed to the General number format when building a formatter.
        /// </summary>
        readonly IWorkbook owner;
        /// <summary>
        /// Created on the first GetEditingElement call and reused afterwards. It is reset and
        /// re-pointed at the current spread on each later call.
        /// </summary>
        RichTextEditor _richTextEditor;
        /// <summary>
        /// Identifier returned by UniqueKey.
        /// </summary>
        internal static readonly Guid UNIVERSAL_CELL_TYPE_GUID = new Guid("BB20E759-63E9-4B4F-8CC8-36410EFB8CD6");

        internal UniversalCellType(IWorkbook owner)
        {
            this.owner = owner;
        }

        public static UniversalCellType FromWorkbook(IWorkbook workbook)
        {
            // A WpfWorkbook hands back its own shared instance. Any other workbook gets a new
            // instance on every call.
            if (workbook is WpfWorkbook)
                return ((WpfWorkbook)workbook).UniversalCellType;
            else
                return new UniversalCellType(workbook);
        }

        protected internal override IFormatter GetFormatter(CultureInfo culture)
        {
            // The General format is used whatever the cell's own number format is.
            NumberFormat format = NumberFormat.General;
            return format.GetFormatter(owner, culture);
        }

        protected internal override Spreadsheet.Commands.Command GetEditingCommand(Worksheet worksheet, int row, int column, bool arrayFormula, CellData cellData, FrameworkElement editor)
        {
            var result = base.GetEditingCommand(worksheet, row, column, arrayFormula, cellData, editor);
            return result;
        }

        public override EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
        {
            var re = editor as RichTextEditor;
            // Null or empty edited text means the cell becomes empty.
            var text = re.ReformattedText;
            if (string.IsNullOrEmpty(text))
            {
                return EditingData.Empty;
            }
            EditingData editingValue;
            // Text counts as a formula only when "=" is followed by at least one character. "=1+2"
            // is parsed as a formula, while a lone "=" is parsed as raw input.
            bool isFormula = text.Length > 1 && text.StartsWith("=");
            IPrimitiveValue value;
            GrapeCity.CalcEngine.Expression expression;
            int numberFormatId;
            UIHelper.ParseInput(worksheet, text, null, row, column, out value, out expression, out numberFormatId, isFormula ? ParseInputMode.Formula : ParseInputMode.Raw);
            // No expression came back. This is an error if formula text failed to parse, or if raw
            // text produced no value.
            if (expression == null)
            {
                if (isFormula || value == null)
                {
                    editingValue = EditingData.Error;
                    editingValue.Message = ResourceManagers.Strings.GetString("Formula_MesssageBox_Error");
                    return editingValue;
                }
                editingValue = EditingData.FromValue(value.GetValue());
                string str = editingValue.Value as string;
                // Text with a line break, such as "a\nb", turns on wrapping.
                if (str != null && str.IndexOf('\n') >= 0)
                    editingValue.WrapText = true;
                // Keeps the text exactly as typed next to the parsed value.
                editingValue.OriginalTex = text;
            }
            else
            {
                // Header rows (row < 0) and cells bound in both row and column keep only the
                // formula text. Any other cell evaluates the expression at its position and
                // returns both the result and the formula.
                if (row < 0 || (worksheet.IsBindingData() && worksheet.DataManager.IsColumnBound(column) && worksheet.DataManager.IsRowBound(row)))
                    editingValue = EditingData.FromFormula(text);
                else
                {
                    IValue result;
                    worksheet.Evaluate(row, column, expression, out result);
                    editingValue = EditingData.FromValue(result.GetValue());
                    editingValue.Formula = text;
                }
            }
            // The number format detected during parsing is attached to both the value and formula
            // results. The error path has already returned.
            editingValue.NumberFormatId = numberFormatId;
            return editingValue;
        }

        public override UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData)
        {
            // The public override never creates the transparent hover placeholder.
            return PaintBackground(paintingContext, row, column, cellData, false);
        }

        public UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData, bool createTransparenHoverBackground)
        {
            // An override brush skips every fill check and goes straight to a CellBackground.
            Brush brush = cellData.OverrideBackground;
            if (brush == null)
            {
                Fill fill = cellData.CellFormatInternal.Format.Fill;
                Fill normalFill = paintingContext.Spread.WorkbookInternal.Styles.GetNormalStyleRef().Fill;
                // 单元格有颜色或者底纹时才另外绘制
                if ((fill.PatternType != PatternType.Automatic && fill.PatternType != PatternType.None || normalFill.PatternType != PatternType.Automatic && normalFill.PatternType != PatternType.None)
                    && (paintingContext.HoverCellBackground != null || !paintingContext.Spread.WorkbookInternal.Styles.IsSameAsNormalFill(ref fill)))
                {
                    // Reached only when the cell or the normal style has a real pattern, and
                    // either hover is enabled or the cell's fill differs from the normal fill.
                    brush = paintingContext.GetBrush(ref fill);
                }
                else if (createTransparenHoverBackground && paintingContext.HoverCellBackground != null)
                {
                    // 从单元格直接返回的单元颜色背景，不会触发事件，需要用Transparent颜色创建一个单独的背景元素来支持事件。
                    CellBackground hitCell = new CellBackground(paintingContext.Viewport, row, column, Brushes.Transparent, paintingContext.HoverCellBackground);
                    // The hover placeholder takes part in hit testing so it receives the mouse
                    // events that drive hover.
                    hitCell.IsHitTestVisible = true;
                    // Placeholder with a transparent fill that switches to the hover brush.
                    return hitCell;
                }
                else
                {
                    // No fill worth drawing and no hover placeholder wanted: no background
                    // element.
                    return null;
                }
            }
            // White is used when neither an override brush nor the fill produced a brush.
            return new CellBackground(paintingContext.Viewport, row, column, brush ?? Brushes.White, paintingContext.HoverCellBackground);
        }

        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData paintingData)
        {
            object value = paintingData.Value;
            // A null value paints no content.
            if (value == null)
                return null;
            // When zeros are hidden, a zero is still shown if its format has a third section, as
            // in 0;-0;"-".
            if (!paintingContext.WorksheetInternal.View.DisplayZeros && SpreadsheetHelper.IsZero(value))
            {
                var formatter = paintingData.CellFormatInternal.Format.GetFormatter(paintingContext.WorkbookInternal, paintingContext.Culture);
                if (formatter == null || formatter.SectionCount < 3)
                    return null;
            }
            if (paintingData.IsEmpty())
            {
                // Empty cell data gets an empty PlainTextCell rather than null.
                return PlainTextCell.CreateEmptyPlainTextCell();
            }
            else
            {
                PlainTextCell cell = new PlainTextCell(paintingContext, row, column, value, ref paintingData.CellFormatInternal);
                return cell;
            }
        }

        public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData cellData, EventArgs eventArgs)
        {
            RichTextEditor richTextEditor = _richTextEditor;
            if (richTextEditor == null)
            {
                richTextEditor = new RichTextEditor(paintingContext.Spread);
                richTextEditor.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                richTextEditor.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                _richTextEditor = richTextEditor;
            }
            else
            {
                richTextEditor.Spread = paintingContext.Spread;
                richTextEditor.Reset();
            }

            bool positionCaretToLeftSide = false;
            bool fillInitialText = true;
            // F2 sets the flag that later moves the caret to the document end. Backspace and IME
            // input open the editor without the cell's current text.
            if (eventArgs is KeyEventArgs)
            {
                var key = ((KeyEventArgs)eventArgs).Key;
                switch (key)
                {
                    case Key.F2:
                        positionCaretToLeftSide = true;
                        break;
                    case Key.Back:
                    case Key.ImeProcessed:
                        fillInitialText = false;
                        break;
                }
            }
            else if (eventArgs is System.Windows.Input.TextCompositionEventArgs)
            {
                // Opening by typed text never pre-fills the cell's text. A single digit typed into
                // a cell whose format contains a percentage starts the editor with "%".
                var text = ((System.Windows.Input.TextCompositionEventArgs)eventArgs).Text;
                if (text.Length == 1)
                {
                    var ch = text[0];
                    if (ch >= '0' && ch <= '9')
                    {
                        var fmt = cellData.CellFormatInternal.Format.GetFormatter(paintingContext.WorkbookInternal, paintingContext.Culture);
                        if (fmt != null && fmt.ContainsPercentage())
                        {
                            richTextEditor.Text = "%";
                        }
                    }
                }
                fillInitialText = false;
            }
            // 修改单元格格式时设置编辑器格式
            if (richTextEditor != null && cellData != null)
            {
                // A cell without a formula is shown in its formatted form. CheckRawText is added
                // to the workbook's format options, and the resulting display style configures the
                // editor.
                if (string.IsNullOrEmpty(cellData.Formula))
                {
                    if (cellData.Value != null)
                    {
                        var workbook = paintingContext.WorkbookInternal;
                        var fmt = cellData.CellFormatInternal.Format.NumberFormat.GetFormatter(workbook, null);
                        var fmtOptions = workbook.FormatOptions | FormatOptions.CheckRawText;
                        var fmtResult = fmt.Format(cellData.Value, fmtOptions);

                        ControlUIHelper.SetEditorSettings(paintingContext, richTextEditor, ref cellData.CellFormatInternal.Format, displayStyle: fmtResult.DisplayStyle);

                        if (fillInitialText)
                        {
                            var text = fmtResult.Text;
                            richTextEditor.Text = text;
                            // The whole text gets the editor's foreground. Clearing the undo list
                            // stops the pre-filled text from being undoable.
                            richTextEditor.ApplyStyleForRange(0, text.Length, richTextEditor.Foreground);
                            richTextEditor.ClearUndoList();
                        }
                    }
                    else
                    {
                        ControlUIHelper.SetEditorSettings(paintingContext, richTextEditor, ref cellData.CellFormatInternal.Format);
                    }
                }
                else
                {
                    ControlUIHelper.SetEditorSettings(paintingContext, richTextEditor, ref cellData.CellFormatInternal.Format);
                    if (fillInitialText)
                    {
                        // A formula cell edits its formula text, not its result.
                        richTextEditor.Text = cellData.Formula;
                        richTextEditor.ClearUndoList();
                    }
                }
            }
            else
            {
                // Without cell data the editor takes the normal style's format.
                ControlUIHelper.SetEditorSettings(paintingContext, richTextEditor, ref paintingContext.GetNormalStyleFormatRef(), true);
            }

            // The caret goes to the document end after F2, and to the start in every other case.
            if (positionCaretToLeftSide)
            {
                EditingCommands.MoveToDocumentEnd.Execute(null, richTextEditor);
            }
            else
            {
                EditingCommands.MoveToDocumentStart.Execute(null, richTextEditor);
            }

            return richTextEditor;
        }

        protected internal override NumberFormat ToNumberFormat()
        {
            return NumberFormat.General;
        }

        /// <summary>
        /// Returns the same instance, so the cached editor is shared with every "clone".
        /// </summary>
        protected internal override ICellType Clone()
        {
            return this;
        }

        protected internal override bool ContainsFocus(FrameworkElement editor, IInputElement element)
        {
            return false;
        }

        /// <summary>
        /// The font size is multiplied by the zoom and the cell is rendered with a 10000-unit
        /// bound, so text is not constrained in the measured direction. With ±90° rotation, the
        /// rendered height becomes the width. The result is rounded up before dividing by the zoom:
        /// at zoom 1.5, a width of 100.2 becomes 101 / 1.5 ≈ 67.3, which returns 68.
        /// </summary>
        protected internal override int GetPreferredWidth(PaintingContext paintingContext, object cellValue, ref Spreadsheet.CfExecutedResult cellFormat, double height)
        {
            var zoom = paintingContext.ZoomScale;
            var font = cellFormat.Format.Font;
            if (zoom != 1)
            {
                font.Size *= zoom;
            }
            cellFormat.Format.Font = font;
            var cell = new PlainTextCell(paintingContext, -1, -1, cellValue, ref cellFormat);
            var showVertical = Math.Abs(cellFormat.Format.Alignment.TextRotation) == 90;
            double width;
            if (showVertical)
            {
                width = cell.Render(null, new Size(height, 10000)).Height;
            }
            else
            {
                width = cell.Render(null, new Size(10000, height)).Width;
            }
            if (zoom != 1)
            {
                width = Math.Ceiling(width) / zoom;
            }
            return (int)Math.Ceiling(width);
        }

        /// <summary>
        /// Mirrors GetPreferredWidth with the axes swapped, but divides by the zoom before
        /// rounding. At zoom 2, a rendered height of 35 gives 17.5, which returns 18.
        /// </summary>
        protected internal sealed override int GetPreferredHeight(PaintingContext paintingContext, object cellValue, ref Spreadsheet.CfExecutedResult cellFormat, double width)
        {
            var zoom = paintingContext.ZoomScale;
            var font = cellFormat.Format.Font;
            if (zoom != 1)
            {
                font.Size *= zoom;
            }
            cellFormat.Format.Font = font;
            var cell = new PlainTextCell(paintingContext, -1, -1, cellValue, ref cellFormat);
            var showVertical = Math.Abs(cellFormat.Format.Alignment.TextRotation) == 90;
            double height;
            if (showVertical)
            {
                height = cell.Render(null, new Size(10000, width)).Width;
            }
            else
            {
                height = cell.Render(null, new Size(width, 10000)).Height;
            }
            if (zoom != 1)
            {
                height /= zoom;
            }
            return (int)Math.Ceiling(height);
        }

        protected override Guid UniqueKey
        {
            get { return UNIVERSAL_CELL_TYPE_GUID; }
        }

        protected override void Export(XmlWriter writer, Spreadsheet.IO.OpenXml.ExportContext context)
        {
            // The type stores no settings, so only the empty marker element is written.
            writer.WriteStartElement("uct");
            writer.WriteEndElement();
        }

        protected override void Import(XmlReader reader, Spreadsheet.IO.OpenXml.ImportContext context)
        {
            // Any child content is skipped without reading.
            if (!reader.IsEmptyElement)
                Spreadsheet.IO.OpenXml.OpenXmlHelper.IgnoreReadingElement(reader);
        }
    }
}
