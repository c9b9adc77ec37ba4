/*
 * Formats one worksheet cell value with its number format and draws it, or only measures it, as a
 * WPF element inside the cell's bounds. The constructor path formats the value, resolves font,
 * colour, icon space and inner border thickness, then CorrectSettings picks the overflow mode and
 * replaces General alignment with a concrete one. Arrange stores a clip rectangle relative to the
 * cell, and OnRender calls Render. Render picks the final string (fill text, repeat characters, a
 * shorter General number, or '#' characters) and applies shrink-to-fit. It then hands off to the
 * horizontal, rotated or top-down layout. A null DrawingContext means measure only: nothing is
 * drawn and the returned rectangle gives the text extent.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Windows.Media.TextFormatting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using CellOverflow = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.CellOverflow;
using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
using VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment;
using Color = GrapeCity.Spreadsheet.Color;
using Border = GrapeCity.Spreadsheet.Border;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Sheet
{
    /// <summary>
    /// Cell text presenter. Its state is the format result, the resolved font and a working copy of
    /// the alignment, which later steps keep rewriting. The IIndexedControlPresenter and
    /// ICellOverflow members expose an index, the overflow mode and the visible clip rectangle to
    /// the code that hosts the cell.
    /// </summary>
    internal class PlainTextCell : UIElement, IIndexedControlPresenter, ICellOverflow
    {
        /// <summary>
        /// Upper bound on the line width handed to TextFormatter.FormatLine in the text layout;
        /// wider rendering rects are cut down to this value.
        /// </summary>
        internal const double MAX_RENDER_SIZE = 3579139.0;
        private const double OVERHAND_SHRINK_TO_FIT_VERTICAL_TEXT = 2;
        FormatResult _formatResult;
        Font _font;
        /// <summary>
        /// Alignment taken from the cell style and then rewritten by CorrectSettings and the
        /// no-overflow branch; every layout method reads this adjusted value.
        /// </summary>
        Alignment _alignment;
        /// <summary>
        /// Set when rotated text is replaced by '#' characters; it forces centred alignment and
        /// turns off dynamic space positions in the line source.
        /// </summary>
        bool _displayHashChars;
        IFormatter _formatter;
        /// <summary>
        /// Raw cell value. IsEmpty compares it by reference against the empty-cell marker, and
        /// GetAutoNumberFormatText reads it to build a shorter General number.
        /// </summary>
        Object _cellValue;
        BelnoRex _spread;
        /// <summary>
        /// Visible area in cell-local coordinates, set by Arrange; X is negative when text may
        /// spill into cells to the left. The rotated and hidden-text paths also replace it.
        /// </summary>
        Rect _clipRect = new Rect();
        /// <summary>
        /// Pixels reserved at the left for a conditional-format icon; CalculateRenderingRect adds
        /// them only for text that is not centred and not made of '#' characters.
        /// </summary>
        int _cfIconWidth;
        private double _zoomScale;
        /// <summary>
        /// Latched to true by the line layout once centred or right-aligned text would start inside
        /// TextPadding; from then on layout uses Left alignment and no wrapping.
        /// </summary>
        private bool _paintCenterRightAsLeft;

        /// <summary>
        /// Leaves every field at its default. CreateEmptyPlainTextCell relies on this and only sets
        /// the empty value, so Render returns an empty rectangle at once.
        /// </summary>
        internal PlainTextCell()
        {
        }

        public PlainTextCell(PaintingContext paintingContext, int row, int column, Object value, ref CfExecutedResult cellFormat)
        {
            // Zero adds no extra FormatOptions; ordinary sheet cells come in with a column of zero
            // or more, so overflow is allowed unless other checks turn it off.
            PlainTextCellInternal(paintingContext, paintingContext.Spread, row, column, value, ref cellFormat, 0);
        }

        /// <summary>
        /// A negative column selects a mode where text must stay inside its own box: overflow is
        /// clipped, repeat characters are dropped and alignment is reset. In every other case the
        /// cell becomes invisible to hit testing. The method can return early, before font, border
        /// and overflow are set, when formatting fails in that mode.
        /// </summary>
        internal void PlainTextCellInternal(PaintingContext paintingContext, BelnoRex spread, int row, int column, Object value, ref CfExecutedResult cellFormat, FormatOptions formatOpt)
        {
            bool preventOverflow = (column < 0);

            ref StyleFormat style = ref cellFormat.Format;

            Workbook workbook = spread.WorkbookInternal;
            WorkbookSet workbookSet = workbook.WorkbookSet;

            _alignment = style.Alignment;

            _zoomScale = paintingContext.ZoomScale;

            // Rotation 255 formats without RotatedText; every other rotation, including 0, sets
            // it. The workbook's 1904 date system and the engine's Excel date-time compatibility
            // are then added, followed by any options from the caller.
            FormatOptions options = _alignment.TextRotation == 255 ? FormatOptions.None : FormatOptions.RotatedText;
            options |= (workbook.Date1904 ? FormatOptions.Date1904 : FormatOptions.None) |
                       (workbookSet.CalculationEngine.EvaluationContext.ExcelDateTimeCompatible ? FormatOptions.ExcelDateTimeCompatible : FormatOptions.None) |
                        formatOpt;

            // The formatter depends on the workbook and its culture. It is kept in _formatter so
            // Render can ask it later whether the format is General.
            IFormatter formatter = style.NumberFormat.GetFormatter(workbook, workbookSet.Culture);

            _formatter = formatter;
            _formatResult = formatter.Format(_cellValue = value, options);

            // When overflow is disabled and the value cannot be formatted, setup stops here;
            // _spread, _font, BorderThickness and Overflow keep their defaults.
            if (preventOverflow && !_formatResult.Success)
            {
                return;
            }

            _spread = spread;
            _font = style.Font;
            // A font name that SharedObjects does not report as existing is replaced by the name
            // of the fallback of the workbook's Normal style font; the other font settings stay as
            // they were.
            if (!spread.SharedObjects.IsFontExisted(_font.Name))
            {
                _font.Name = workbook.Styles.NormalStyle.Font.Fallback().Name;
            }

            // A colour chosen by the number format section takes priority over the style's font
            // colour.
            if (_formatResult.Color != FormatColorEnum.None)
            {
                _font.Color = Color.FromFormatColorEnum(_formatResult.Color);
            }

            // Icon space is reserved only for horizontal text, only when an icon-set rule applied,
            // and only when the icon set's enum value is at most 20.
            if ((_alignment.TextRotation == 0) && (cellFormat.IconSetRule != null) && ((int)cellFormat.Icon.IconSet <= 20))
            {
                _cfIconWidth = spread.SharedObjects.GetCfIconWidth(paintingContext, _font.Size, true);
            }

            Border border = style.Border;
            // GetInnerBorderSize turns each side's line style into 0 or 1. Render later subtracts
            // these from the clip area so text does not paint over thick borders.
            BorderThickness = new Thickness(GetInnerBorderSize(border.Left.Style), GetInnerBorderSize(border.Top.Style),
                                            GetInnerBorderSize(border.Right.Style), GetInnerBorderSize(border.Bottom.Style));
            // Overflow is turned off when any of these holds: the no-overflow mode is on, this
            // exact cell is being edited, the viewport is not the World viewport, or the sheet
            // disallows cell overflow.
            CorrectSettings(preventOverflow || (spread.IsEditing && (spread.EditingRow == row) && (spread.EditingColumn == column) || 
                            paintingContext.Viewport.ViewportType != ViewportType.World || !spread.AllowCellOverflow));
            if (preventOverflow)
            {
                // With a repeat character, wrapping is turned off and the repeat character is
                // taken out of the format result. The text is then laid out without the
                // width-filling expansion Render would otherwise do.
                if (_formatResult.RepeatIndex >= 0)
                {
                    _alignment.WrapText = false;
                    _formatResult.RemoveRepeatChar();
                }
                else
                {
                    // Wrap is kept on only if GetTextWrapping would wrap, which includes Justify
                    // and Distributed alignment even when WrapText was off.
                    _alignment.WrapText = GetTextWrapping() == TextWrapping.Wrap;
                }

                int rotate = _alignment.TextRotation;
                // Straight angles (-90, 0, 90) are turned into plain horizontal left-aligned text.
                // Any other angle, top-down 255 included, keeps its rotation and goes back to
                // General so alignment is worked out again at layout time.
                if (rotate == -90 || rotate == 0 || rotate == 90)
                {
                    _alignment.TextRotation = 0;
                    _alignment.HAlignment = HorizontalAlignment.Left;
                }
                else
                {
                    _alignment.HAlignment = HorizontalAlignment.General;
                }
                // These attributes should be reset as default to make the merged cells look properly.
                _alignment.VAlignment = VerticalAlignment.Top;
                _alignment.ShrinkToFit = false;
            }
            else
            {
                // Only the no-overflow form stays hit-testable; ordinary cell text lets pointer
                // input pass through to the sheet underneath.
                IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Builds a placeholder whose value is the shared empty-cell marker. Render sees this
        /// through IsEmpty and draws nothing.
        /// </summary>
        internal static PlainTextCell CreateEmptyPlainTextCell()
        {
            PlainTextCell plainTextCell = new PlainTextCell();
            plainTextCell._cellValue = CellData.Empty.Value;
            return plainTextCell;
        }

        private bool IsEmpty()
        {
            // Object comparison, so only the exact CellData.Empty.Value instance counts as empty.
            // After a painting Render sets _cellValue to null, the cell is no longer reported as
            // empty.
            return (_cellValue == CellData.Empty.Value);
        }

        /// <summary>
        /// Maps a border line style to the inset it takes from the text area: a style wider than
        /// one pixel gives 1, anything at one pixel or thinner gives 0.
        /// </summary>
        private int GetInnerBorderSize(BorderLineStyle borderLineStyle)
        {
            float borderLineWidth = Spreadsheet.Styles.GetBorderLineWidth(borderLineStyle);
            return (borderLineWidth > 1) ? 1 : 0;
        }

        internal double ZoomScale { get => _zoomScale; }

        /// <summary>
        /// A nonzero value changes many paths. The text origin moves right by this amount, result
        /// rectangles become relative to the text instead of the cell, and the formatter and value
        /// survive a measure-only Render.
        /// </summary>
        public double TextPadding
        {
            get;
            set;
        }

        public TextAlignment TextAlignment
        {
            get { return GetTextAlignment();  }
            // Only the four WPF alignments are mapped onto the cell alignment; any other value
            // leaves HAlignment unchanged.
            set
            {
                switch (value)
                {
                    case TextAlignment.Left: _alignment.HAlignment = HorizontalAlignment.Left; break;
                    case TextAlignment.Center: _alignment.HAlignment = HorizontalAlignment.Center; break;
                    case TextAlignment.Right: _alignment.HAlignment = HorizontalAlignment.Right; break;
                    case TextAlignment.Justify: _alignment.HAlignment = HorizontalAlignment.Justify; break;
                }
            }
        }

        public BelnoRex Spread
        {
            get
            {
                return _spread;
            }
        }

        /// <summary>
        /// Chosen by CorrectSettings and forced to Clip by RenderHashChars. Render clips for Clip
        /// and Overflow but pushes no clip for TopMost.
        /// </summary>
        public CellOverflow Overflow
        {
            get;
            set;
        }

        /// <summary>
        /// Written by the horizontal layout when Overflow is set: widest line plus leading, indent
        /// and TextPadding, and the first line's height plus underline space.
        /// </summary>
        public Size DesiredSize
        {
            get;
            set;
        }

        public int ExtendColumn
        {
            get;
            set;
        }

        public int ExtendColumn2
        {
            get;
            set;
        }

        /// <summary>
        /// Inner border insets derived from the cell style's four border line styles, in left, top,
        /// right, bottom order.
        /// </summary>
        public Thickness BorderThickness
        {
            get;
            set;
        }

        public Rect VisualRect
        {
            get { return _clipRect; }
        }

        /// <summary>
        /// Assigned only through IIndexedControlPresenter.SetIndex.
        /// </summary>
        public int Index
        {
            get;
            private set;
        }

        void IIndexedControlPresenter.SetIndex(int index)
        {
            Index = index;
        }

        /// <summary>
        /// Chooses the overflow mode and resolves General alignment. The tests run in order and the
        /// first match wins: repeat character, Fill, wrap, horizontal Distributed/Justify, then
        /// vertical Distributed/Justify each force Clip. Unless overflow is prevented, rotation is
        /// checked next and can override that result. For example, wrapped text at 45 degrees ends
        /// as TopMost, not Clip.
        /// </summary>
        private void CorrectSettings(bool preventOverflow)
        {
            BelnoRex spread = _spread;
            CellOverflow overflow = preventOverflow ? CellOverflow.Clip : CellOverflow.Overflow;
            if (_formatResult.RepeatIndex >= 0)
            {
                // With no indent the alignment is set to General so the switch below turns it into
                // a concrete value; an explicit indent keeps the user's alignment.
                if (_alignment.Indent == 0)
                {
                    _alignment.HAlignment = HorizontalAlignment.General;
                }
                _alignment.WrapText = false;
                _alignment.ShrinkToFit = false;
                overflow = CellOverflow.Clip;
            }
            else if (_alignment.HAlignment == HorizontalAlignment.Fill)
            {
                _alignment.WrapText = false;
                _alignment.ShrinkToFit = false;
                overflow = CellOverflow.Clip;
            }
            else if (_alignment.WrapText)
            {
                _alignment.ShrinkToFit = false;
                overflow = CellOverflow.Clip;
            }
            else if ((_alignment.HAlignment == HorizontalAlignment.Distributed) || (_alignment.HAlignment == HorizontalAlignment.Justify))
            {
                overflow = CellOverflow.Clip;
            }
            else if ((_alignment.VAlignment == VerticalAlignment.Distributed) || (_alignment.VAlignment == VerticalAlignment.Justify))
            {
                overflow = CellOverflow.Clip;
            }
            // Rotation decides the final mode only when overflow is allowed: vertical and top-down
            // text clip, horizontal accounting numbers clip, and any slanted angle draws TopMost
            // without a clip.
            if (!preventOverflow)
            {
                switch (_alignment.TextRotation)
                {
                    case -90:
                    case 255:
                    case 90:
                        overflow = CellOverflow.Clip;
                        break;
                    case 0:
                        if (_formatResult.DisplayStyle == DisplayValueStyle.Accounting)
                        {
                            overflow = CellOverflow.Clip;
                        }
                        break;
                    default:
                        overflow = CellOverflow.TopMost;
                        break;
                }
            }
            Overflow = overflow;

            // General alignment is turned into a concrete one from rotation and display style. For
            // example, horizontal accounting becomes Right with no wrap, horizontal fractions
            // become Center, other horizontal text becomes Left. A slant of 30 gives Left and -30
            // gives Right.
            if (_alignment.HAlignment == HorizontalAlignment.General)
            {
                switch (_alignment.TextRotation)
                {
                    case -90:
                        _alignment.HAlignment = _formatResult.DisplayStyle == DisplayValueStyle.Fraction
                            ? HorizontalAlignment.Center
                            : HorizontalAlignment.Left;
                        break;
                    case 90:
                        _alignment.HAlignment = _formatResult.DisplayStyle == DisplayValueStyle.Fraction
                            ? HorizontalAlignment.Center
                            : HorizontalAlignment.Right;
                        break;
                    case 0:
                        switch (_formatResult.DisplayStyle)
                        {
                            case DisplayValueStyle.Accounting:
                                _alignment.HAlignment = HorizontalAlignment.Right;
                                _alignment.WrapText = false;
                                break;
                            case DisplayValueStyle.Fraction:
                                _alignment.HAlignment = HorizontalAlignment.Center;
                                _alignment.WrapText = false;
                                break;
                            default:
                                _alignment.HAlignment = HorizontalAlignment.Left;
                                break;
                        }
                        break;
                    case 255:
                        _alignment.HAlignment = HorizontalAlignment.Center;
                        break;
                   default:
                        _alignment.HAlignment = (_formatResult.DisplayStyle == DisplayValueStyle.Fraction)?
                            HorizontalAlignment.Center:
                            (_alignment.TextRotation > 0)? HorizontalAlignment.Left: HorizontalAlignment.Right;
                        break;
                }
            }
        }

        /// <summary>
        /// Places the element over the cell itself and stores the visible area relative to the
        /// cell. For example, finalRect.X 40 with cellX 100 gives a clip X of -60, meaning text may
        /// show up to 60 pixels to the left of the cell.
        /// </summary>
        public void Arrange(Rect finalRect, double cellX, double cellWidth)
        {
            _clipRect = new Rect(finalRect.X - cellX, finalRect.Y, finalRect.Width, finalRect.Height);
            base.Arrange(new Rect(cellX, finalRect.Y, cellWidth, finalRect.Height));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A positive clip width means Arrange gave an overflow area, so text is laid out in
            // that area instead of the element's own size.
            Size textRenderSize = (_clipRect.Width > 0) ? _clipRect.Size : RenderSize;

            Render(drawingContext, textRenderSize);
        }

        /// <summary>
        /// Prints the text.
        /// </summary>
        /// <param name="drawingContext">The DrawingContext on which the text is drawn.</param>
        internal Rect Render(DrawingContext drawingContext, Size textRenderSize)
        {
            // Without a drawing context the method only measures, and the returned rectangle tells
            // the caller how much room the text needs.
            bool paint = (drawingContext != null);

            // Empty cells return an empty rectangle; so does a failed format when only measuring,
            // since '#' characters are drawn only when painting.
            if (IsEmpty() || (!paint && !_formatResult.Success))
            {
                return new Rect();
            }

            bool isClipped = false;
            Thickness borderThickness = BorderThickness;

            // Overflow with a known clip area clips to that area, which may reach past the cell.
            // Otherwise the clip is the render size minus the inner borders. A zero or negative
            // remainder returns before anything is pushed. TopMost pushes no clip at all.
            switch (Overflow)
            {
                case CellOverflow.Clip:
                case CellOverflow.Overflow:
                    if ((Overflow == CellOverflow.Overflow) && (_clipRect.Width > 0))
                    {
                        if (paint)
                        {
                            isClipped = true;
                            drawingContext.PushClip(new RectangleGeometry(_clipRect));
                        }
                    }
                    else
                    {
                        double actualWidth = textRenderSize.Width - borderThickness.Left - borderThickness.Right;
                        double actualHeight = textRenderSize.Height - borderThickness.Top - borderThickness.Bottom;
                        if ((actualWidth <= 0) || (actualHeight <= 0))
                        {
                            return new Rect();
                        }

                        if (paint)
                        {
                            isClipped = true;
                            drawingContext.PushClip(new RectangleGeometry(new Rect(borderThickness.Left, borderThickness.Top, actualWidth, actualHeight)));
                        }
                    }
                    break;
            }

            GenericTextRunProperties textRunProperties = new GenericTextRunProperties(ref _font, _spread);
            int numberOfRep = 0;
            double textHeight = 0;
            // The value could not be formatted, so the width is filled with '#' characters. Their
            // height is measured from a single '#' and vertical alignment is applied, and no text
            // extent is reported.
            if (!_formatResult.Success)
            {
                FormattedText tmpFormattedText = CreateFormattedText("#", textRunProperties);
                textHeight = tmpFormattedText.Height;
                double spaceLeading = GetSpaceLeading(textHeight);
                Rect renderingRect = CalculateRenderingRect(ref textRenderSize, textHeight, true);
                RenderHashChars(drawingContext, spaceLeading, renderingRect, textRunProperties);
                return new Rect();
            }

            string text;
            bool skipShrinkToFit = false;
            bool hideText = false;
            // Fill alignment repeats the whole text as many times as fits across the rendering
            // width.
            if (_alignment.HAlignment == HorizontalAlignment.Fill)
            {
                text = GenerateFillText(_formatResult.UnformattedText, textRunProperties, ref textRenderSize);
            }
            else
            {
                string uText = _formatResult.UnformattedText;
                int repeatIndex = _formatResult.RepeatIndex;
                // Repeat-character formats drop the character at RepeatIndex and insert RepeatChar
                // enough times to fill the rest. For example, with 50 pixels available, text 14.3
                // wide (ceiling 15) and a 5-pixel repeat glyph, (50 - 15) / 5 gives 7 copies
                // between the two parts.
                if (repeatIndex >= 0)
                {
                    string strPre = uText.Substring(0, repeatIndex);
                    string strPost = uText.Substring(repeatIndex + 1);
                    string strPreAndPost = strPre + strPost;
                    FormattedText tmpFormattedText = CreateFormattedText(strPreAndPost, textRunProperties);
                    textHeight = tmpFormattedText.Height;
                    double spaceLeading = GetSpaceLeading(textHeight);
                    Rect renderingRect = CalculateRenderingRect(ref textRenderSize, textHeight);
                    double widthOfContent = renderingRect.Width;
                    // Horizontal text gets the content width minus leading on both sides; rotated
                    // text is measured against the render height.
                    double availableRenderWidth = (_alignment.TextRotation == 0) ?
                        widthOfContent - spaceLeading * 2 : textRenderSize.Height;
                    double textWidth = tmpFormattedText.WidthIncludingTrailingWhitespace;
                    // If the text before and after the repeat point does not fit even without
                    // repeats, the cell shows '#' characters instead.
                    if (textWidth > availableRenderWidth)
                    {
                        renderingRect = CalculateRenderingRect(ref textRenderSize, textHeight, true);
                        RenderHashChars(drawingContext, spaceLeading, renderingRect, textRunProperties);
                        return new Rect();
                    }

                    string strRep = _formatResult.RepeatChar.ToString();
                    FormattedText tmpFormattedTextRep = CreateFormattedText(strRep, textRunProperties);
                    double widthOfRep = tmpFormattedTextRep.WidthIncludingTrailingWhitespace;
                    if (widthOfRep == 0)
                    {
                        text = strPre + strPost;
                    }
                    else
                    {
                        // The width used for repeats is capped at 8192 before the ceiling of the
                        // fixed text width is subtracted. The count is truncated, so a partial
                        // copy is never added.
                        numberOfRep = (int)((Math.Min(8192, availableRenderWidth) - Math.Ceiling(textWidth)) / widthOfRep);
                        if (numberOfRep == 0)
                        {
                            text = strPreAndPost;
                        }
                        else
                        {
                            text = strPre + ((numberOfRep == 1) ? strRep : new string(_formatResult.RepeatChar, numberOfRep)) + strPost;
                        }
                    }
                }
                else
                {
                    DisplayValueStyle displayValueStyle = _formatResult.DisplayStyle;
                    text = null;
                    // The fit check below runs only when painting or when TextPadding is set; a
                    // plain measure pass without padding goes straight to the raw text or the
                    // accounting branch.
                    if (paint || (TextPadding != 0))
                    {
                        TextRunTypographyProperties typographyProperties = textRunProperties.TypographyProperties;
                        // Custom formats, shrink-to-fit and non-normal font variants skip the fit
                        // check; those cases are handled later or by the formatter itself.
                        if ((displayValueStyle != DisplayValueStyle.Custom) && (!_alignment.ShrinkToFit) && ((typographyProperties == null) || (typographyProperties.Variants == FontVariants.Normal)))
                        {
                            FormattedText tmpFormattedText = CreateFormattedText(uText, textRunProperties);
                            double textWidth = tmpFormattedText.Width;
                            textHeight = tmpFormattedText.Height;
                            double spaceLeading = GetSpaceLeading(textHeight);

                            Rect renderingRect = CalculateRenderingRect(ref textRenderSize, textHeight);
                            double widthOfContent = renderingRect.Width;

                            switch (_alignment.TextRotation)
                            {
                                case 0:
                                    {
                                        // Horizontal text must fit between the two leadings.
                                        // Accounting values first try a shorter General-style
                                        // number, and only when none is produced and the text is
                                        // still too wide are '#' characters drawn.
                                        double availableWidth = widthOfContent - spaceLeading * 2;
                                        if (displayValueStyle == DisplayValueStyle.Accounting)
                                        {
                                            text = GetAutoNumberFormatText(_cellValue, _formatter, availableWidth, textRunProperties);
                                        }
                                        if ((text == null) && (textWidth > availableWidth))
                                        {
                                            renderingRect = CalculateRenderingRect(ref textRenderSize, textHeight, true);
                                            RenderHashChars(drawingContext, spaceLeading, renderingRect, textRunProperties);
                                            return new Rect();
                                        }
                                    }
                                    break;

                                default:
                                    // Rotated text is compared with the length a line can run
                                    // along the slanted cell. Text that is too long becomes as
                                    // many '#' characters as fit. If not even one fits, the text
                                    // is hidden and, unless measuring with padding, the clip area
                                    // is cleared.
                                    double rotatedWidth = CalculateRotatedWidth(textRenderSize.Height, textHeight, _alignment.TextRotation);
                                    if (textWidth > rotatedWidth)
                                    {
                                        int numberOfHashChar = CalculateHashCharCount(rotatedWidth, spaceLeading, textRunProperties, out FormattedText reusableTextFormattedText);
                                        if (numberOfHashChar > 0)
                                        {
                                            uText = new string('#', numberOfHashChar);
                                            _displayHashChars = true;
                                            break;
                                        }

                                        if ((TextPadding == 0.0) || paint)
                                        {
                                            _clipRect = new Rect();
                                        }
                                        hideText = true;
                                    }
                                    break;
                            }
                        }
                    }
                    else if ((displayValueStyle == DisplayValueStyle.Accounting) && (textRenderSize.Width == 10000) && (_alignment.TextRotation == 0))
                    {
                        text = GetAutoNumberFormatText(_cellValue, _formatter, textRenderSize.Width, textRunProperties);
                        skipShrinkToFit = (text != null);
                    }
                    // With no replacement chosen, the formatter's display text is used as it is.
                    if (text == null)
                    {
                        text = uText;
                    }
                }
            }

            // Shrink-to-fit runs up to three passes. Each computes a scale, rounds it down to a
            // multiple of 0.25, and stops once the scale reaches 1. The font em size is multiplied
            // by the scale but is never set below 1.
            if (!hideText && _alignment.ShrinkToFit && !skipShrinkToFit)
            {
                double lineHeight = 0;
                switch (_alignment.TextRotation)
                {
                    case 255:// top-down
                        {
                            // Top-down text treats line breaks as spaces and scales so all
                            // characters stack within the height minus 2. For example, height 100,
                            // character height 20 and ten characters give 98 / 200 = 0.49, which
                            // rounds down to 0.25.
                            text = RemoveNewLineCharacters(text, " ");
                            for (int i = 0; i < 3; i++)
                            {
                                if (lineHeight == 0)
                                {
                                    lineHeight = CreateFormattedText(text.Substring(0, 1), textRunProperties).Height;
                                }
                                double scale = (textRenderSize.Height - 2f) / (lineHeight * text.Length);
                                scale = ((int)(scale * 4)) / 4.0; // shrinkscale 적용
                                if (scale >= 1.0)
                                {
                                    break;
                                }
                                textRunProperties.SetFontRenderingEmSize(Math.Max(1, scale * textRunProperties.FontRenderingEmSize));
                                // Clearing the height makes the next pass measure a character
                                // again at the new font size.
                                lineHeight = 0;
                            }
                        }
                        break;

                    default:
                        {
                            // Other rotations drop line breaks entirely. The rendering width is
                            // computed once from the first pass's line height, and only the text
                            // width is measured again on later passes.
                            text = RemoveNewLineCharacters(text, "");
                            double renderWidth = double.NaN;
                            for (int i = 0; i < 3; i++)
                            {
                                FormattedText formattedText = CreateFormattedText(text, textRunProperties);
                                lineHeight = formattedText.Height;
                                double width = formattedText.Width;
                                if (double.IsNaN(renderWidth))
                                {
                                    renderWidth = CalculateRenderingRect(ref textRenderSize, lineHeight).Width;
                                }
                                double leadingSpace = GetSpaceLeading(lineHeight);
                                // For example, rendering width 80, leading 3 and text width 148
                                // give 74 / 148 = 0.5, so the font is halved and measured again on
                                // the next pass.
                                double scale = (renderWidth - leadingSpace * 2) / width;
                                scale = ((int)(scale * 4)) / 4.0; // shrinkscale 적용

                                // 스케일이 1보다 작으면 조정 적용.
                                if (scale >= 1.0) { break; }
                                textRunProperties.SetFontRenderingEmSize(Math.Max(1, scale * textRunProperties.FontRenderingEmSize));
                            }
                        }
                        break;
                }
            }
            // Without wrapping, any remaining line breaks are removed so the text lays out on one
            // line.
            if (!hideText && !_alignment.WrapText)
            {
                text = RemoveNewLineCharacters(text);
            }

            // Hidden text or a null string gives an empty rectangle. Top-down text uses the
            // stacked-column layout, and every other rotation uses the line-based layout.
            Rect rt = (hideText || text == null)
                ? new Rect()
                : (_alignment.TextRotation == 255) ? RenderTopDown(drawingContext, text, textRunProperties, ref textRenderSize) :
                    Render(drawingContext, text, textRunProperties, numberOfRep, ref textRenderSize);

            // A measure with padding reports the size including the inner borders that were taken
            // off the clip area.
            if (!hideText && !paint && TextPadding != 0)
            {
                rt.Width += borderThickness.Left + borderThickness.Right;
                rt.Height += borderThickness.Top + borderThickness.Bottom;
            }

            if (isClipped)
            {
                drawingContext.Pop(); // pop PushClip()
            }
            // After painting, or in any pass without padding, the formatter and value are dropped.
            // A padded measure pass keeps them so a later Render can still build the shortened
            // number text.
            if (TextPadding == 0 || drawingContext != null)
            {
                _formatter = null;
                _cellValue = null;
            }
            return rt;
        }

        #region === Helper Method ===

        /// <summary>
        /// 텍스트를 지정된 렌더 폭에 채우도록 RemoveUnnecessaryZeroInScientificFormat() 메소드를 구현
        /// </summary>
        private static string RemoveUnnecessaryZeroInScientificFormat(string text, char exponentChar, double renderWidth, double fontSize,
                                                                      IDictionary<int, ushort> glyphMap, IDictionary<ushort, double> widths)
        {
            // Shortens scientific text such as "1.23000E+005". A three-digit exponent beginning
            // with '0' loses that zero, and trailing mantissa zeros are removed, giving
            // "1.23E+05". The result is returned only if its measured width, rounded down, fits
            // renderWidth, otherwise null.
            int textLength = text.Length;
            int lastDigitIndex = text.LastIndexOf(exponentChar);
            if (lastDigitIndex >= 0)
            {
                if (text[lastDigitIndex + 1] == '0' && textLength - lastDigitIndex == 4)
                {
                    string leftText = text.Substring(0, lastDigitIndex + 1); // left text includes '+' or '-' exponential symbol.
                    // The mantissa's last digit sits two characters before the sign, just before
                    // the exponent letter.
                    leftText = RemoveUnnecessaryZeroInScientificFormat(leftText, lastDigitIndex - 2); // skip two digit letter of element number.
                    text = leftText + text.Substring(lastDigitIndex + 2);
                }
                else
                {
                    text = RemoveUnnecessaryZeroInScientificFormat(text, lastDigitIndex - 2); // skip two digit letter of element number.
                }
            }
            // Glyph advance widths are in em units, so the sum is multiplied by the font size to
            // get pixels.
            double measureWidth = MeasureWidth(text, 0, text.Length, glyphMap, widths) * fontSize;
            return ((Math.Floor(measureWidth) <= renderWidth) ? text : null);
        }

        /// <summary>
        /// Walks back over '0' characters from lastDigitIndex and cuts them out. If any were cut
        /// and the walk stopped on a non-digit, that separator goes too: "1.00000E+" with the digit
        /// index 6 becomes "1E+". Text with no trailing zero comes back unchanged.
        /// </summary>
        private static string RemoveUnnecessaryZeroInScientificFormat(string text, int lastDigitIndex)
        {
            int index = lastDigitIndex;
            while ((index > 0) && (text[index] == '0'))
            {
                index--;
            }
            if (index < lastDigitIndex)
            {
                if ((index > 0) && !char.IsDigit(text[index])) // skip '.', ',' decimal symbol.
                {
                    index--;
                }
                return text.Substring(0, index + 1) + text.Substring(lastDigitIndex + 1); // remove redundant '0' chars.
            }
            return text;
        }

        /// <summary>
        /// Counts digits before the decimal point, ignoring sign. Zero and anything below 10 give
        /// 1; 123.4 goes through 12.34 and 1.234 and gives 3.
        /// </summary>
        private static int GetDecimalDigits(double value)
        {
            if (value == 0)
            {
                return 1;
            }

            if (value < 0)
            {
                value = -value;
            }

            if (value < 10)
            {
                return 1;
            }

            int decimalDigits = 1;
            do
            {
                decimalDigits++;
                value *= 0.1;
            }
            while (value >= 10);
            return decimalDigits;
        }

        /// <summary>
        /// Builds a General-format number narrow enough for renderWidth, or null when it does not
        /// apply or nothing fits. It applies only to General formats without DBNum, or with no
        /// formatter. Decimal text is tried first, rounded to about ten digits and cut to the
        /// characters that fit. Otherwise scientific notation is tried from E5 down to E0.
        /// </summary>
        internal static string GetAutoNumberFormatText(Object _cellValue, IFormatter formatter, double renderWidth, TextRunProperties textRunProperties)
        {
            TextRunTypographyProperties typographyProperties = textRunProperties.TypographyProperties;
            if ((typographyProperties != null) && (typographyProperties.Variants != FontVariants.Normal))
            {
                // If variants value of typography properties is not normal, do not call this function
                // The default formatter is used to handle specified variants.
                return null;
            }
            if ((formatter == null) || (formatter.IsGeneral() && !formatter.IsFormattedWithDBNum()))
            {
                // A zero value returns "0" without measuring.
                double value = SpreadsheetHelper.GetNumericValue(_cellValue);
                if (value == 0)
                {
                    return "0";
                }

                GlyphTypeface gt;
                // NaN values, or a typeface with no glyph data, skip straight to returning null.
                if (!double.IsNaN(value) && textRunProperties.Typeface.TryGetGlyphTypeface(out gt))
                {
                    double fontSize = textRunProperties.FontRenderingEmSize;
                    IDictionary<int, ushort> glyphMap = gt.CharacterToGlyphMap;
                    IDictionary<ushort, double> widths = gt.AdvanceWidths;

                    double rounded = Math.Round(value, MidpointRounding.AwayFromZero);
                    if (Math.Abs(rounded) < 99999999999.5) // there are 11 integral digits
                    {
                        string str = rounded.ToString();
                        int strLength = str.Length;
                        double strWidth = MeasureWidth(str, 0, strLength, glyphMap, widths) * fontSize;
                        if (strWidth > renderWidth)
                        {
                            // An integer part too wide for the cell returns null when below
                            // 100000, so the caller shows '#' characters; larger values fall
                            // through to scientific notation.
                            if (Math.Abs(rounded) < 100000.0) // this size is always bigger than maximum integral length(11 digits)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            string goodStr = str;
                            // comute rounded decimal value
                            int decimalDigits;
                            // If rounding moved the integer up, digits are counted on the
                            // truncated value instead. Otherwise the rounded string length without
                            // its minus sign gives the count.
                            double stageOne = Math.Truncate(value);
                            if (stageOne != rounded)
                            {
                                str = stageOne.ToString();
                                strLength = str.Length;
                                strWidth = MeasureWidth(str, 0, strLength, glyphMap, widths) * fontSize;
                                if (stageOne < 0)
                                {
                                    stageOne = -stageOne;
                                }
                                decimalDigits = GetDecimalDigits(stageOne);
                            }
                            else
                            {
                                decimalDigits = (value < 0) ? strLength - 1 : strLength;
                            }
                            // The decimals kept are ten minus the integer digits, never below
                            // zero. For example, 1234.56789012 has four integer digits and is
                            // rounded to six decimals, printing as "1234.56789" with the pattern
                            // below.
                            decimalDigits = Math.Max(0, 10 - decimalDigits);
                            double stageTwo = Math.Round(value, decimalDigits, MidpointRounding.AwayFromZero);

                            string str2 = stageTwo.ToString("0.#########");
                            // rest is the width left after the integer part; the loop below adds
                            // characters of str2 one at a time while each still fits.
                            double rest = renderWidth - strWidth;
                            int index;
                            int str2Length = str2.Length;
                            if ((rounded == 0) && (value < 0)) // need to treat special case like -9.9E-05
                            {
                                // fix start value
                                rest -= widths[glyphMap[str2[0]]] * fontSize; // subtract '-' 
                                if (rest < 0)
                                {
                                    return null;
                                }
                                index = strLength + 1; // include '-' symbol
                            }
                            else
                            {
                                index = strLength;
                            }
                            // A remaining width of exactly 10000 skips the per-character loop and
                            // treats the whole of str2 as fitting.
                            if (rest != 10000)
                            {
                                while (index < str2Length)
                                {
                                    // Characters with no glyph in the typeface count as zero
                                    // width.
                                    double t = (glyphMap.TryGetValue(str2[index], out var gi) ? widths[gi] : 0) * fontSize;
                                    if (t > rest)
                                    {
                                        break;
                                    }

                                    rest -= t;
                                    index++;
                                }
                            }
                            else
                            {
                                index = str2Length;
                            }
                            // When all of str2 fits it is returned, except for magnitudes below
                            // 0.000001, which go on to scientific notation.
                            if (index == str2Length)
                            {
                                if (Math.Abs(value) >= 0.000001)
                                {
                                    return str2;
                                }
                            }
                            else
                            {
                                // Only part of str2 fits, so the value is rounded to the decimals
                                // that are visible. For example, str2 "1234.56789" with seven
                                // characters fitting gives two decimals, so x is 1234.57.
                                double x;
                                char decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
                                int dotIdx = str2.LastIndexOf(decimalSeparator);
                                if (dotIdx < 0)
                                {
                                    x = Math.Round(value, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    int numberOfDecimal = Math.Max(0, index - (dotIdx + 1));
                                    x = Math.Round(value, numberOfDecimal, MidpointRounding.AwayFromZero);
                                }
                                // If the visible rounding falls back to the integer, the integer
                                // text is returned, or "-0" for a tiny negative value that rounded
                                // to zero.
                                if (x == rounded)
                                {
                                    if ((Math.Abs(value) <= 99999999999.0)
                                        && ((x != 0.0) || (value >= 0.000001)))
                                    {
                                        if ((rounded == 0) && (value < 0)) // special case like -9.87765E-05
                                        {
                                            return "-0";
                                        }
                                        return goodStr;
                                    }
                                }
                                else if (Math.Abs(x) <= Math.Abs(value))
                                {
                                    if (Math.Abs(x) >= 0.0001)
                                    {
                                        // Only the decimal separator fitted, so the plain rounded
                                        // integer is returned.
                                        if (index == dotIdx + 1)
                                        {
                                            return Math.Round(value, MidpointRounding.AwayFromZero).ToString();
                                        }
                                        if (dotIdx >= 0)
                                        {
                                            while (--index > dotIdx && str2[index] == '0')
                                                ;
                                            if (index != dotIdx)
                                            {
                                                index++;
                                            }
                                        }
                                        return str2.Substring(0, index);
                                    }
                                }
                                else
                                {
                                    // Rounding moved away from zero, so the rounded number's own
                                    // text is used. In the example above this is "1234.57".
                                    return x.ToString();
                                }
                            }
                        }
                    }
                    // Picks the precision for scientific notation. Starting from five decimals, it
                    // drops decimals while rounding the value to one place fewer still gives the
                    // same nonzero result. For example, 1.5000001 ends at one decimal, so "E1" is
                    // tried first.
                    int numberOfDecimalPoint = 5;
                    double temp = Math.Round(value, numberOfDecimalPoint, MidpointRounding.AwayFromZero);
                    if (temp != 0 && temp != value)
                    {
                        for (; numberOfDecimalPoint > 0; numberOfDecimalPoint--)
                        {
                            double t = Math.Round(value, numberOfDecimalPoint - 1, MidpointRounding.AwayFromZero);
                            if (t == 0 || t != temp)
                            {
                                break;
                            }
                        }
                    }

                    string pattern;
                    string text;
                    // Tries E patterns from the chosen precision down to E0 and returns the first
                    // shortened text that fits. The exponent sign searched for is '+' for
                    // magnitudes of 10 or more and '-' otherwise.
                    for (; ; )
                    {
                        switch (numberOfDecimalPoint)
                        {
                            case 5:
                                pattern = "E5";
                                break;
                            case 4:
                                pattern = "E4";
                                break;
                            case 3:
                                pattern = "E3";
                                break;
                            case 2:
                                pattern = "E2";
                                break;
                            case 1:
                                pattern = "E1";
                                break;
                            default:
                                pattern = "E0";
                                break;
                        }
                        text = value.ToString(pattern);
                        double valueAbs = Math.Abs(value);
                        text = RemoveUnnecessaryZeroInScientificFormat(text, (valueAbs >= 10) ? '+' : '-', renderWidth, fontSize, glyphMap, widths);
                        if (text != null)
                        {
                            return text;
                        }

                        // Even E0 did not fit. Values with magnitude below 1 fall back to "0", or
                        // to "-0" if that fits; larger values end with null.
                        if (numberOfDecimalPoint == 0)
                        {
                            if (valueAbs < 1)
                            {
                                if (value < 0)
                                {
                                    // compare to "-0" because of cutting exponential part.
                                    return ((MeasureWidth("-0", 0, 2, glyphMap, widths) * fontSize <= renderWidth) ? "-0" : null);
                                }
                                return "0";
                            }
                            break;
                        }

                        numberOfDecimalPoint--;
                    }
                    return text;
                }
            }
            return null;
        }

        /// <summary>
        /// Sums glyph advance widths in em units for a slice of text; callers multiply by the font
        /// size to get pixels.
        /// </summary>
        private static double MeasureWidth(string text, int index, int length, IDictionary<int, ushort> glyphMap, IDictionary<ushort, double> widths)
        {
            double width = 0.0;
            for (int i = index, n = index + length; i < n; i++)
            {
                width += widths[glyphMap[text[i]]];
            }
            return width;
        }

        private string RemoveNewLineCharacters(string text, string replaceBy = "")
        {
            // 0x0A : LINE FEED
            // 0x0D : CARRIAGE RETURN
            return text.Replace("\r\n", replaceBy).Replace("\n", replaceBy);
        }

        /// <summary>
        /// Repeats the text as many whole times as fit in the rendering width minus leading on both
        /// sides. For example, width 100, leading 3 and text width 20 give 94 / 20 = 4 copies. A
        /// count of 1 or less returns the text once.
        /// </summary>
        private string GenerateFillText(string text, GenericTextRunProperties textRunProperties, ref Size renderSize)
        {
            text = RemoveNewLineCharacters(text);
            FormattedText tmpFormattedText = CreateFormattedText(text, textRunProperties);
            double height = tmpFormattedText.Height;
            Rect renderingRect = CalculateRenderingRect(ref renderSize, height);
            double width = renderingRect.Width;
            int numberOfRepeat = (int)((width - GetSpaceLeading(height) * 2) / tmpFormattedText.Width);
            if (numberOfRepeat > 1)
            {
                switch (numberOfRepeat)
                {
                    case 2:
                        text += text;
                        break;
                    case 3:
                        text = text + text + text;
                        break;
                    case 4:
                        text = text + text + text + text;
                        break;
                    default:
                        // Five or more copies are built with a pooled StringBuilder sized for the
                        // full result; up to four use plain concatenation.
                        StringBuilder sb = StringBuilderCache.Acquire(text.Length * numberOfRepeat);
                        for (int i = 0; i < numberOfRepeat; i++)
                        {
                            sb.Append(text);
                        }
                        text = StringBuilderCache.GetStringAndRelease(sb);
                        break;
                }
            }
            return text;
        }

        /// <summary>
        /// Leading grows with text height. For example, height 15.96 gives ceiling(15.71) = 16,
        /// then 16 / 6 = 2.67, rounded up to 3 pixels.
        /// </summary>
        internal static double GetSpaceLeading(double textHeight)
        {
            return Math.Ceiling(Math.Ceiling(textHeight - 0.25) / 6);
        }

        /// <summary>
        /// Every layout here runs left to right.
        /// </summary>
        static FlowDirection GetFlowDirection()
        {
            return FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Justify and Distributed alignments, horizontal or vertical, need wrapping even when
        /// WrapText is off, because their layout spreads text over several lines.
        /// </summary>
        TextWrapping GetTextWrapping()
        {
            if (_alignment.WrapText)
            {
                return TextWrapping.Wrap;
            }

            switch (_alignment.HAlignment)
            {
                case HorizontalAlignment.Justify:
                case HorizontalAlignment.Distributed:
                    return TextWrapping.Wrap;

            }

            switch (_alignment.VAlignment)
            {
                case VerticalAlignment.Distributed:
                case VerticalAlignment.Justify:
                    return TextWrapping.Wrap;
            }
            return TextWrapping.NoWrap;
        }

        /// <summary>
        /// '#' characters are always centred. Otherwise Center and CenterAcrossSelection centre,
        /// Right aligns right, Justify and Distributed justify, and every other value, including
        /// General and Fill, aligns left.
        /// </summary>
        TextAlignment GetTextAlignment()
        {
            if (_displayHashChars)
            {
                return TextAlignment.Center;
            }

            switch (_alignment.HAlignment)
            {
                case HorizontalAlignment.Center:
                case HorizontalAlignment.CenterAcrossSelection:
                    return TextAlignment.Center;
                case HorizontalAlignment.Right:
                    return TextAlignment.Right;
                case HorizontalAlignment.Justify:
                case HorizontalAlignment.Distributed:
                    return TextAlignment.Justify;
            }
            return TextAlignment.Left;
        }

        /// <summary>
        /// At -90 and 90 degrees the line runs along the cell's height, so the vertical alignment
        /// decides where the line sits along its own length; the two angles map Top to opposite
        /// ends. Other angles use the horizontal alignment.
        /// </summary>
        TextAlignment GetLayoutTextAlignment()
        {
            switch (_alignment.TextRotation)
            {
                case 90:
                    switch (_alignment.VAlignment)
                    {
                        case VerticalAlignment.Top: return TextAlignment.Right;
                        case VerticalAlignment.Distributed:
                        case VerticalAlignment.Justify:
                        case VerticalAlignment.Center: return TextAlignment.Center;
                        default: return TextAlignment.Left;
                     }

                case -90:
                    switch (_alignment.VAlignment)
                    {
                        case VerticalAlignment.Top: return TextAlignment.Left;
                        case VerticalAlignment.Distributed:
                        case VerticalAlignment.Justify:
                        case VerticalAlignment.Center: return TextAlignment.Center;
                        default: return TextAlignment.Right;
                    }
            }
            return GetTextAlignment();
        }

        /// <summary>
        /// True only for padded, unwrapped horizontal text aligned Center or Right that is not
        /// showing '#' characters. Such text may be moved to the left if centring or right
        /// alignment would push it into the padding.
        /// </summary>
        bool PaintCenterRightAsLeftIfNotEnoughWidth()
        {
            return TextPadding != 0 && !_displayHashChars && _alignment.TextRotation == 0 && GetTextWrapping() == TextWrapping.NoWrap &&
                                        (_alignment.HAlignment == HorizontalAlignment.Center || _alignment.HAlignment == HorizontalAlignment.Right);
        }

        /// <summary>
        /// Breaks the text into TextLine objects at the rendering width, then passes them to the
        /// horizontal or rotated layout. A center/right padded line is laid out twice when needed.
        /// The first pass ignores padding; if its last line starts before TextPadding, the layout
        /// is repeated with Left alignment, no wrap and padding applied.
        /// </summary>
        Rect Render(DrawingContext drawingContext, string text, GenericTextRunProperties textRunProperties, int repeatCharCount, ref Size renderSize)
        {
            // A padded measure of '#' text reports no extent.
            if ((TextPadding != 0) && _displayHashChars && (drawingContext == null))
            {
                return new Rect();
            }

            bool paintCenterRightAsLeftIfNotEnoughWidth = PaintCenterRightAsLeftIfNotEnoughWidth();
            int textLength = text.Length;
            // A trailing line break gets a second '\n' appended, and the length counted below
            // grows to match.
            if ((textLength > 0) && (text[textLength - 1] == '\n'))
            {
                text += "\n";
                ++textLength;
            }
            // The repeat-character count is passed minus one to the text source together with the
            // repeat index. Dynamic space positions are left out for '#' text.
            PlainTextSource textSource = new PlainTextSource(text, textRunProperties, _displayHashChars ? null : _formatResult.GetDynamicSpacePositions(),
            _formatResult.RepeatIndex, repeatCharCount - 1);

            TextFormatter formatter = TextFormatter.Create(DrawingHelper.GetTextFormattingMode(_spread, textRunProperties.FontRenderingEmSize));
            double savedPadding = TextPadding;
            // The first pass works out the rendering rect with padding set to zero. The real value
            // is restored right after CalculateRenderingRect inside the loop.
            if (paintCenterRightAsLeftIfNotEnoughWidth && !_paintCenterRightAsLeft)
            {
                TextPadding = 0;
            }

            int startIndex;
            GenericTextParagraphProperties textParagraphProperties;
            TextLine textLine;
            double textHeight;
            Rect renderingRect;
            double textWidth;
            double renderWidth;
            double spaceLeading;
            double sheetHeight;
            double maxRenderWidth;
            double maxLineWidth;
            List<TextLine> textLines;
            List<int> startCharIndexes;
            Rect rt;
            while (true)
            {
                startIndex = 0;
                textParagraphProperties = new GenericTextParagraphProperties(GetFlowDirection(),
                    _paintCenterRightAsLeft ? TextAlignment.Left : GetLayoutTextAlignment(),
                    false, false, textRunProperties, _paintCenterRightAsLeft ? TextWrapping.NoWrap : GetTextWrapping(), 0, 0);

                // A one-pixel-wide line from the start is formatted only to read the line height,
                // and it is disposed straight away.
                textLine = formatter.FormatLine(textSource, startIndex, 1, textParagraphProperties, null);

                textHeight = textLine.Height;
                textLine.Dispose();

                renderingRect = CalculateRenderingRect(ref renderSize, textHeight);
                TextPadding = savedPadding;

                // No room means nothing is drawn: zero width for clipped text, or zero height in
                // any mode.
                if (((renderingRect.Width == 0) && (Overflow == CellOverflow.Clip)) || (renderingRect.Height == 0))
                {
                    return new Rect();
                }

                textWidth = renderingRect.Width;
                sheetHeight = renderingRect.Height;

                spaceLeading = GetSpaceLeading(textHeight);
                // The wrap width is the rect width minus both leadings, at least 1 and at most
                // MAX_RENDER_SIZE.
                renderWidth = Math.Max(1, textWidth - spaceLeading * 2);

                if (renderWidth > MAX_RENDER_SIZE)
                {
                    renderWidth = MAX_RENDER_SIZE;
                }
                maxLineWidth = 0.0;
                textLines = new List<TextLine>();

                // Distributed horizontal text records where each line starts in the string so
                // DrawDistributedText can rebuild each line.
                bool justifyHorizontal = (_alignment.TextRotation == 0) && (_alignment.HAlignment == HorizontalAlignment.Distributed);
                startCharIndexes = justifyHorizontal ? new List<int>() : null;
                if (textLength == 0)
                {
                    textLines.Add(textLine);
                    break;
                }

                // Lines are formatted one after another from the running character index until the
                // whole text is consumed, and the widest line width is tracked.
                do
                {
                    textLine = formatter.FormatLine(textSource, startIndex, renderWidth, textParagraphProperties, null);

                    textLines.Add(textLine);
                    startCharIndexes?.Add(startIndex);

                    double width = textLine.WidthIncludingTrailingWhitespace;
                    if (maxLineWidth < width)
                    {
                        maxLineWidth = width;
                    }
                    startIndex += textLine.Length;
                }
                while (startIndex < textLength);
                // Stops unless this is the first pass of a center/right padded line whose last
                // line starts left of TextPadding; in that case the flag is latched and the loop
                // repeats.
                if (!paintCenterRightAsLeftIfNotEnoughWidth || _paintCenterRightAsLeft || textLine.Start >= TextPadding)
                {
                     break;
                }
                _paintCenterRightAsLeft = true;
            }

            if (_alignment.TextRotation == 0)
            {
                rt = RenderHorizontal(drawingContext, text, textLines, startCharIndexes, textParagraphProperties, textRunProperties, renderingRect, textHeight,
                    spaceLeading, ref renderSize);
                // The horizontal result is widened by the rendering rect's offsets so it covers
                // the shift caused by icons, overhang and indent.
                rt.Width += Math.Abs(renderingRect.X);
                rt.Height += Math.Abs(renderingRect.Y);
            }
            else
            {
                rt = RenderRotated(drawingContext, textRunProperties, textLines, renderWidth, sheetHeight, textHeight, spaceLeading, maxLineWidth,
                    ref renderSize);
            }
            formatter.Dispose();
            return rt;
        }

        /// <summary>
        /// Stacks the lines from the chosen vertical start, draws each normally or distributed, and
        /// adds accounting underlines under the middle line. It disposes each line and returns the
        /// covered rectangle. In measure mode y advances the same way without drawing.
        /// </summary>
        Rect RenderHorizontal(DrawingContext drawingContext, string text, List<TextLine> textLines, List<int> startCharIndexes,
            GenericTextParagraphProperties textParagraphProperties, GenericTextRunProperties textRunProperties,
            Rect textRect, double textHeight, double spaceLeading, ref Size currentRenderSize)
        {
            bool paint = (drawingContext != null);
            double textRenderWidth = textRect.Width; // available rendering width
            double textRenderHeight = textRect.Height;
            int lineCount = textLines.Count;
            double underlineThickness = SharedObjects.GetUnderlineThicknessInPixels(textRunProperties);
            int accountingUnderlinePosition;
            switch (_font.Underline)
            {
                case UnderlineStyle.DoubleAccounting:
                case UnderlineStyle.SingleAccounting:
                    // Accounting underlines go under the middle line: index 1 of three lines,
                    // index 0 of one line.
                    accountingUnderlinePosition = (lineCount >> 1);
                    break;

                default:
                    accountingUnderlinePosition = -1;
                    break;
            }

            double accountingUnderlineHeight = (accountingUnderlinePosition == -1) ? 0 : CalculateAccountingUnderlineHeight(underlineThickness);

            if (Overflow == CellOverflow.Overflow)
            {
                // Indent in pixels is the indent level times the workbook's pixels-per-indent
                // times the zoom.
                double indentWidth = _alignment.Indent * _spread.WorkbookInternal.Styles.PixelsPerIndent * _zoomScale;
                double maxItemWidth = 0;
                for (int i = 0; i < lineCount; i++)
                {
                    maxItemWidth = Math.Max(maxItemWidth, textLines[i].WidthIncludingTrailingWhitespace);
                }
                double contentWidth = maxItemWidth + spaceLeading + indentWidth;
                DesiredSize = new Size(contentWidth + TextPadding, textLines[0].Height + accountingUnderlineHeight + underlineThickness /* includes underline thickness */);
            }
            Pen pen = ((paint && (accountingUnderlinePosition != -1)) ? new Pen(textRunProperties.ForegroundBrush, underlineThickness) : null);
            if (pen != null)
            {
                pen.Freeze();
            }
            double x = spaceLeading + textRect.X;
            // For center/right padded text still in its first-pass alignment, the result rectangle
            // starts at the first line's offset. In every case it then moves left by TextPadding.
            double left = (PaintCenterRightAsLeftIfNotEnoughWidth() && !_paintCenterRightAsLeft && (lineCount > 0)) ? x + textLines[0].Start : x;
            left -= TextPadding;
            double y;
            // Centring subtracts the height of all lines and the accounting underline band. For
            // example, a 60-pixel area with two 16-pixel lines gives y = 14. Top alignment starts
            // one underline thickness down.
            switch (_alignment.VAlignment)
            {
                case VerticalAlignment.Center:
                    y = (textRenderHeight - lineCount * textHeight - accountingUnderlineHeight) / 2;
                    break;

                case VerticalAlignment.Bottom:
                    y = textRenderHeight - lineCount * textHeight - accountingUnderlineHeight - underlineThickness;
                    break;

                default:
                    y = underlineThickness;
                    break;
            }

            double borderY = y;
            double maxLineWidth = 0;
            bool distributedHorizontal = (_alignment.HAlignment == HorizontalAlignment.Distributed);
            for (int i = 0; i < lineCount; ++i)
            {
                TextLine textLine = textLines[i];
                double start = textLine.Start;
                double lineWidth = textLine.WidthIncludingTrailingWhitespace;
                if (paint)
                {
                    if (distributedHorizontal)
                    {
                        DrawDistributedText(drawingContext, text, startCharIndexes[i], textLine, textParagraphProperties, textRunProperties, textRenderWidth - 2 * spaceLeading, new Point(x, y));
                    }
                    else
                    {
                        textLine.Draw(drawingContext, new Point(x, y), InvertAxes.None);
                    }
                    // Accounting display without a repeat character underlines just the text span;
                    // other text is underlined across the cell width minus leading. Double
                    // accounting adds a second line two thicknesses lower. Both are placed from
                    // the line's baseline region, rounded, plus 1.5 thicknesses.
                    if (i == accountingUnderlinePosition)
                    {
                        double left2;
                        double right2;
                        if ((_formatResult.DisplayStyle == DisplayValueStyle.Accounting) && (_formatResult.RepeatIndex < 0))
                        {
                            left2 = x + start;
                            right2 = lineWidth;
                        }
                        else
                        {
                            left2 = spaceLeading;
                            right2 = currentRenderSize.Width - 2 * spaceLeading;
                        }
                        double right = left2 + right2;
                        double lineY = Math.Round(y + textHeight + textLine.OverhangAfter, MidpointRounding.AwayFromZero) + underlineThickness * 1.5;
                        drawingContext.DrawLine(pen, new Point(left2, lineY), new Point(right, lineY));
                        if (_font.Underline == UnderlineStyle.DoubleAccounting)
                        {
                            lineY += underlineThickness * 2;
                            drawingContext.DrawLine(pen, new Point(left2, lineY), new Point(right, lineY));
                        }
                        y += underlineThickness; // top
                    }
                }
                else if (i == accountingUnderlinePosition)
                {
                    y += underlineThickness;
                }

                double lastPosition = start + lineWidth;
                if (maxLineWidth < lastPosition)
                {
                    maxLineWidth = lastPosition;
                }

                y += textHeight;
                textLine.Dispose();
            }

            // The reported width reaches from left to the end of the widest line plus leading, and
            // never exceeds the text rect width.
            double lastLeft = Math.Min((x + maxLineWidth + GetSpaceLeading(textHeight)) - left, textRect.Width);
            Rect rect;
            // With padding the rectangle is relative to the text start and first line; without it,
            // it starts at the cell origin.
            if (TextPadding != 0)
            {
                rect = new Rect(left, borderY, lastLeft, y + accountingUnderlineHeight + underlineThickness - borderY);
            }
            else
            {
                rect = new Rect(0, 0, lastLeft, y + accountingUnderlineHeight + underlineThickness);
            }
            return rect;
        }

        /// <summary>
        /// The band kept for accounting underlines is four times the underline thickness.
        /// </summary>
        double CalculateAccountingUnderlineHeight(double accountingUnderlineThickness)
        {
            return accountingUnderlineThickness * 4;
        }

        /// <summary>
        /// Finds where the first line starts (l, t) from the horizontal alignment, the vertical
        /// alignment and the angle. Each line is drawn rotated about its own origin, and l moves by
        /// newLineSize per line. A bounding box is tracked, which sets the returned size and,
        /// except in padded measuring, the clip rect.
        /// </summary>
        Rect RenderRotated(DrawingContext drawingContext, TextRunProperties textRunProperties, List<TextLine> textLines, double renderWidth, double renderHeight,
                           double textHeight, double spaceLeading, double maxLineWidth, ref Size currentRenderSize)
        {
            int lineCount = textLines.Count;
            int rotate = _alignment.TextRotation;
            double radian = (rotate * Math.PI) / 180;
            double l;
            double sin = Math.Sin(radian);
            double cos = Math.Cos(radian);
            // The horizontal step between successive lines. For example, text height 16 at 30
            // degrees (sine 0.5) gives 32 pixels. Negative angles give a negative step, so lines
            // move left.
            double newLineSize = Math.Ceiling(textHeight / sin);
            double underlineThickness = SharedObjects.GetUnderlineThicknessInPixels(textRunProperties);
            double underlineHeight;
            switch (_font.Underline)
            {
                case UnderlineStyle.SingleAccounting:
                case UnderlineStyle.DoubleAccounting:
                    underlineHeight = CalculateAccountingUnderlineHeight(underlineThickness);
                    break;

                default:
                    underlineHeight = underlineThickness;
                    break;
            }

            // Horizontal start: Right and Center subtract the rotated extent of the first line,
            // the extra lines and the underline from the cell width. Left starts at the underline,
            // or for negative slants shifts left by the lines' offset.
            switch (GetTextAlignment())
            {
                case TextAlignment.Right:
                    switch (rotate)
                    {
                        case -90:
                            l = currentRenderSize.Width - underlineHeight;
                            break;
                        case 90:
                            l = currentRenderSize.Width - underlineHeight - textHeight * lineCount;
                            break;
                        default:
                            if (rotate < 0)
                            {
                                l = currentRenderSize.Width - underlineHeight - (renderWidth * cos);
                            }
                            else
                            {
                                l = (((currentRenderSize.Width - textHeight * sin) - renderWidth * cos) - newLineSize * (lineCount - 1)) - underlineHeight;
                            }
                            break;
                    }
                    break;

                case TextAlignment.Center:
                    switch (rotate)
                    {
                        case -90:
                        case 90:
                            l = (currentRenderSize.Width - newLineSize * lineCount) / 2;
                            break;
                        default:
                            if (rotate < 0)
                            {
                                l = (currentRenderSize.Width - (renderWidth * cos + underlineHeight + (newLineSize * (lineCount - 1)))) / 2;
                            }
                            else
                            {
                                l = (currentRenderSize.Width - (renderWidth * cos + textHeight * sin + newLineSize * (lineCount - 1) + underlineHeight)) / 2;
                            }
                            break;
                    }

                    break;

                default:
                    switch (rotate)
                    {
                        case -90:
                            l = underlineHeight + textHeight * lineCount;
                            break;

                        case 90:
                            l = underlineHeight;
                            break;

                        default:
                            if (rotate < 0)
                            {
                                l = -(textHeight * sin) - newLineSize * (lineCount - 1);
                            }
                            else
                            {
                                l = underlineHeight;
                            }
                            break;
                    }
                    break;
            }

            // Vertical start of the first line's origin. Positive angles rise to the right, so
            // many cases begin near the bottom of the slanted text, at renderWidth times the sine.
            // At ±90 the rendering width equals the cell height.
            double t;
            switch (_alignment.VAlignment)
            {
                case VerticalAlignment.Top:
                    switch (GetTextAlignment())
                    {
                        case TextAlignment.Center:
                            switch (rotate)
                            {
                                case -90:
                                    t = spaceLeading;
                                    break;
                                case 90:
                                    t = renderWidth + spaceLeading;
                                    break;
                                default:
                                    t = rotate < 0 ? (((renderWidth - maxLineWidth) / 2) - spaceLeading) * sin : (spaceLeading + (renderWidth * sin)) - (((renderWidth - maxLineWidth) * sin) / 2);
                                    break;
                            }

                            break;

                        case TextAlignment.Right:
                            switch (rotate)
                            {
                                case -90:
                                    t = spaceLeading;
                                    break;
                                case 90:
                                    t = renderWidth + spaceLeading;
                                    break;
                                default:
                                    t = rotate < 0 ? ((renderWidth - maxLineWidth) * sin) + spaceLeading : (renderWidth * sin) + spaceLeading;
                                    break;
                            }
                            break;

                        default:
                            switch (rotate)
                            {
                                case -90:
                                    t = spaceLeading;
                                    break;
                                case 90:
                                    t = renderWidth + spaceLeading;
                                    break;
                                default:
                                    t = rotate < 0 ? underlineHeight : (maxLineWidth + spaceLeading) * sin;
                                    break;
                            }
                            break;
                    }

                    break;

                case VerticalAlignment.Center:
                    switch (rotate)
                    {
                        case -90:
                            t = (renderHeight - renderWidth) / 2;
                            break;
                        case 90:
                            t = (renderHeight + renderWidth) / 2;
                            break;
                        default:
                            if (rotate < 0)
                            {
                                switch (GetTextAlignment())
                                {
                                    case TextAlignment.Left:
                                        t = (renderHeight + ((maxLineWidth * sin) - (textHeight * cos))) / 2;
                                        break;

                                    case TextAlignment.Right:
                                        t = ((renderHeight - ((maxLineWidth * sin) - (textHeight * cos)))
                                            / 2) + (renderWidth * sin) - (textHeight * cos);
                                        break;

                                    default:
                                        t = 0;
                                        break;
                                }
                            }
                            else
                            {
                                switch (GetTextAlignment())
                                {
                                    case TextAlignment.Center:
                                        {
                                            double s = renderWidth * sin;
                                            t = s + ((renderHeight - (s + (textHeight * cos))) / 2);
                                        }
                                        break;

                                    case TextAlignment.Right:
                                        t = (renderHeight + (((renderWidth * 2) - maxLineWidth) * sin) - (textHeight * cos)) / 2;
                                        break;

                                    default:
                                        t = renderHeight - ((renderHeight - ((maxLineWidth * sin) - (textHeight * cos))) / 2);
                                        break;
                                }
                            }
                            break;
                    }
                    break;

                default:
                    switch (GetTextAlignment())
                    {
                        case TextAlignment.Center:
                            switch (rotate)
                            {
                                case -90:
                                    t = renderHeight - spaceLeading - renderWidth;
                                    break;
                                case 90:
                                    t = renderHeight - spaceLeading;
                                    break;
                                default:
                                    t = rotate < 0 ? ((renderHeight - spaceLeading) - (textHeight * cos)) + ((renderWidth * sin) - (((renderWidth - maxLineWidth) * sin) / 2)) :
                                        ((renderHeight - spaceLeading) - (textHeight * cos)) + (((renderWidth - maxLineWidth) * sin) / 2);
                                    break;
                            }

                            break;

                        case TextAlignment.Right:
                            switch (rotate)
                            {
                                case -90:
                                    t = renderHeight - spaceLeading - renderWidth;
                                    break;
                                case 90:
                                    t = renderHeight - spaceLeading;
                                    break;
                                default:
                                    t = rotate < 0 ? renderHeight - spaceLeading - (textHeight * cos) + (renderWidth * sin) :
                                        (renderHeight - (textHeight * cos)) + ((renderWidth - maxLineWidth - spaceLeading) * sin);
                                    break;
                            }
                            break;

                        default:
                            switch (rotate)
                            {
                                case -90:
                                    t = renderHeight - spaceLeading - renderWidth;
                                    break;

                                case 90:
                                    t = renderHeight - spaceLeading;
                                    break;

                                default:
                                    t = rotate < 0 ? renderHeight + ((spaceLeading + maxLineWidth) * sin) - (textHeight * cos) :
                                        (renderHeight - (spaceLeading * sin)) - (textHeight * cos);
                                    break;
                            }

                            break;
                    }
                    break;
            }

            Pen underlinePen = null;
            bool paintUnderline = false;
            bool paint = (drawingContext != null);

            // Accounting underlines are drawn only for text at exactly 90 or -90 degrees; other
            // angles get none here.
            if (paint && (_font.Underline == UnderlineStyle.DoubleAccounting || _font.Underline == UnderlineStyle.SingleAccounting))
            {
                if (rotate == 90 || rotate == -90)
                {
                    paintUnderline = true;
                    underlinePen = new Pen(textRunProperties.ForegroundBrush, underlineThickness);
                }
            }
            l = Math.Round(l, MidpointRounding.AwayFromZero);
            l += TextPadding; // right-to-left padding for 90 and -90 degree rotation
            double minimumLeft = l;
            double maximumLeft = l;
            t = Math.Round(t, MidpointRounding.AwayFromZero);
            double minimumTop = t;
            double maximumTop = t;
            for (int i = 0; i < lineCount; ++i)
            {
                TextLine textLine = textLines[i];
                double width = textLine.Width;
                if (paint)
                {
                    // WPF rotates clockwise for positive angles, so the angle is negated to turn
                    // positive TextRotation values counterclockwise about the line origin.
                    drawingContext.PushTransform(new RotateTransform(-rotate, l, t));
                    textLine.Draw(drawingContext, new Point(l, t), InvertAxes.None);

                    if (paintUnderline)
                    {
                        double underlineY = t + textHeight;
                        double underlineLeft = l + textLine.Start;
                        drawingContext.DrawLine(underlinePen, new Point(underlineLeft, underlineY), new Point(underlineLeft + width, underlineY));
                        if (_font.Underline == UnderlineStyle.DoubleAccounting)
                        {
                            underlineY += underlineThickness * 2;
                            drawingContext.DrawLine(underlinePen, new Point(underlineLeft, underlineY), new Point(underlineLeft + width, underlineY));
                        }
                    }
                    drawingContext.Pop();
                }

                // Estimates the horizontal reach of this line, with text height padded by ten
                // percent, and widens the running left and right bounds; the vertical reach below
                // works the same way.
                double lastOffsetX = sin < 0
                    ? Math.Floor(textHeight * sin * 1.1) - Math.Ceiling(width * cos)
                    : Math.Ceiling(textHeight * sin * 1.1) + Math.Ceiling(width * cos);
                double lastTextLineLeft = l + lastOffsetX;
                if (lastOffsetX >= 0)
                {
                    if (minimumLeft > l)
                    {
                        minimumLeft = l;
                    }
                    if (maximumLeft < lastTextLineLeft)
                    {
                        maximumLeft = lastTextLineLeft;
                    }
                }
                else
                {
                    if (minimumLeft > lastTextLineLeft)
                    {
                        minimumLeft = lastTextLineLeft;
                    }
                    if (maximumLeft < l)
                    {
                        maximumLeft = l;
                    }
                }

                double lastOffsetY = sin < 0 ?
                    Math.Floor(width * sin) - Math.Ceiling(textHeight * cos * 1.1) :
                    Math.Ceiling(width * sin) + Math.Ceiling(textHeight * cos * 1.1);
                double lastTextLineTop = t + lastOffsetY;
                if (lastOffsetY >= 0)
                {
                    if (minimumTop > t)
                    {
                        minimumTop = t;
                    }
                    if (maximumTop < lastTextLineTop)
                    {
                        maximumTop = lastTextLineTop;
                    }
                }
                else
                {
                    if (minimumTop > lastTextLineTop)
                    {
                        minimumTop = lastTextLineTop;
                    }
                    if (maximumTop < t)
                    {
                        maximumTop = t;
                    }
                }
                l += newLineSize;
                textLine.Dispose();
            }

            double width3;
            double height;
            // Upward slants measure from the cell's left edge to the rightmost reach, and the clip
            // rect starts at 0. Downward slants use the spread between extremes and clip against
            // the right edge.
            if (sin >= 0)
            {
                width3 = Math.Ceiling(Math.Max(0, (Math.Max(minimumLeft, maximumLeft)))) + (2 * spaceLeading);
                if ((TextPadding == 0) || paint)
                {
                    _clipRect = new Rect(0, 0, width3, renderHeight);
                }
            }
            else
            {
                width3 = (maximumLeft - minimumLeft) + (2 * spaceLeading);
                if ((TextPadding == 0) || paint)
                {
                    _clipRect = new Rect(currentRenderSize.Width - width3, 0, width3, renderHeight);
                }
            }
            // Without padding the height is the vertical extent plus leading scaled by the sine;
            // with padding it is the full render height.
            height = TextPadding == 0 ? ((maximumTop - minimumTop) + Math.Ceiling(2 * spaceLeading * Math.Abs(sin))) : currentRenderSize.Height;
            Rect rect = new Rect(0, 0, width3, height);
            if (TextPadding != 0)
            {
                rect.X = spaceLeading;
            }
            return rect;
        }

        /// <summary>
        /// Top-down text: each column is one FormattedText with a line break after every character,
        /// centred horizontally. Columns run left to right at a fixed pitch. The text is pinned so
        /// the line breaker can walk its characters through a pointer.
        /// </summary>
        [SecuritySafeCritical]
        unsafe Rect RenderTopDown(DrawingContext drawingContext, string text, GenericTextRunProperties textRunProperties, ref Size renderSize)
        {
            bool paint = (drawingContext != null);
            int textLen = text.Length;
            PlainTextSource textSource = new PlainTextSource(text, textRunProperties, _formatResult.GetDynamicSpacePositions(), -1, 0);
            TextAlignment alignment = GetTextAlignment();
            CultureInfo cultureInfo = _spread.WorkbookInternal.WorkbookSet.Culture;
            Typeface f = textRunProperties.Typeface;
            double d = textRunProperties.FontRenderingEmSize;
            Brush d2 = textRunProperties.ForegroundBrush;
            NumberSubstitution ns = textRunProperties.NumberSubstitution;
            TextFormattingMode ptfm = DrawingHelper.GetTextFormattingMode(_spread, textRunProperties.FontRenderingEmSize);
            double dipper = textRunProperties.PixelsPerDip;

            // The height of the first character serves as the line height for all layout
            // arithmetic.
            FormattedText formattedText = new FormattedText(text[0].ToString(), cultureInfo, FlowDirection.LeftToRight, f, d, d2, ns, ptfm, dipper);
            double textHeight = formattedText.Height;
            Rect renderingRect = CalculateRenderingRect(ref renderSize, textHeight);
            if (renderingRect.Width == 0 || renderingRect.Height == 0)
                return new Rect();
            double spaceLeading = GetSpaceLeading(textHeight);
            double textRenderWidth = renderingRect.Width; // available rendering width
            double textRenderHeight = renderingRect.Height;
            // wrap is true when WrapText is off. Then the per-column character limit is
            // int.MaxValue, so each source line is a single column. Otherwise a column holds as
            // many characters as fit the height, at least one. For example, a height of 100 with
            // 16-pixel characters allows 6.
            bool wrap = !_alignment.WrapText;
            int numberOfCharPerLineAvailable = (wrap) ? int.MaxValue : Math.Max(1, (int)(textRenderHeight / textHeight));
            fixed (char* pText = text)
            {
                int startCharIndex;
                int totalLines = 0;
                var breakInfos = new List<Chunk>();
                var breaker = new TextLineBreaker(pText, textLen, wrap, true);

                // Each source line from the breaker is cut into chunks that become columns. A
                // Chunk holds the start index and the character count, and totalLines counts
                // columns.
                while ((startCharIndex = breaker.MoveToNextLine(out int length)) != -1)
                {
                    int endCharIndex = startCharIndex + length;
                    int i = startCharIndex;
                    int nextCharIndex = breaker.MoveToNextBreakInLineVertical(pText, ref i, numberOfCharPerLineAvailable, length, out int lastChunkLength);
                    while (true)
                    {
                        ++totalLines;
                        breakInfos.Add(new Chunk(i, lastChunkLength));
                        if (nextCharIndex >= endCharIndex)
                        {
                            break;
                        }
                        length -= (nextCharIndex - i);
                        i = nextCharIndex;
                        nextCharIndex = breaker.MoveToNextBreakInLineVertical(pText, ref i, numberOfCharPerLineAvailable, length, out lastChunkLength);
                    }
                }

                double maxLineWidth = 0;
                double maxLineHeight = 0;
                TextDecorationCollection textDecorations = textRunProperties.TextDecorations;
                StringBuilder sb = StringBuilderCache.Acquire(16);
                FormattedText[] formattedTexts = new FormattedText[totalLines];
                for (int i = 0; i < totalLines; i++)
                {
                    sb.Clear();
                    Chunk c = breakInfos[i];
                    int lastIndex = c.Index + c.Index2 - 1;
                    // Every character except the last is followed by '\n', so the FormattedText
                    // stacks the column's characters vertically.
                    for (int j = c.Index; j < lastIndex; j++)
                    {
                        sb.Append(pText[j]);
                        sb.Append('\n');
                    }
                    sb.Append(pText[lastIndex]);
                    formattedText = new FormattedText(sb.ToString(), cultureInfo, FlowDirection.LeftToRight, f, d, d2, ns, ptfm, dipper)
                    {
                        TextAlignment = TextAlignment.Center
                    };
                    if (textDecorations != null)
                    {
                        formattedText.SetTextDecorations(textDecorations);
                    }
                    double w = formattedText.Width;
                    if (maxLineWidth < w)
                        maxLineWidth = w;
                    double h = formattedText.Height;
                    if (maxLineHeight < h)
                    {
                        maxLineHeight = h;
                    }
                    formattedTexts[i] = formattedText;
                }
                // Column pitch is the widest column plus half a character height, rounded.
                maxLineWidth = Math.Round(maxLineWidth + (textHeight * 0.5), MidpointRounding.AwayFromZero);
                double x = renderingRect.X;
                double y = renderingRect.Y;
                double firstX = x;
                if (paint)
                {
                    // Centred FormattedText is drawn around its x, so x is the centre of the first
                    // column. Left alignment, for example, gives X + leading + half a pitch.
                    switch (alignment)
                    {
                        case TextAlignment.Right:
                            x += textRenderWidth - spaceLeading - (maxLineWidth * totalLines) + (maxLineWidth / 2);
                            break;

                        case TextAlignment.Center:
                            x = ((textRenderWidth - (maxLineWidth * totalLines)) / 2) + (maxLineWidth / (double)2);
                            break;

                        default:
                            x += spaceLeading + (maxLineWidth / 2);
                            break;
                    }

                    VerticalAlignment alignment2 = _alignment.VAlignment;
                    for (int i = 0; i < totalLines; i++)
                    {
                        // Vertical position is computed per column from that column's own
                        // character count. Top alignment keeps the previous y.
                        switch (alignment2)
                        {
                            case VerticalAlignment.Center:
                                y = renderingRect.Y + ((textRenderHeight - breakInfos[i].Index2 * textHeight) / 2);
                                break;
                            case VerticalAlignment.Bottom:
                                y = renderingRect.Y + textRenderHeight - spaceLeading - (textHeight * breakInfos[i].Index2);
                                break;
                        }

                        drawingContext.DrawText(formattedTexts[i], new Point(x, y));
                        x += maxLineWidth;
                    }
                }

                // The reported size covers all columns plus leading, and the last y plus the
                // tallest column plus 2.
                Size sheetSize = new Size(firstX + (2 * spaceLeading) + (maxLineWidth * totalLines), y + maxLineHeight + 2);
                Rect rect = new Rect(new Point(0, 0), sheetSize);
                if (TextPadding != 0)
                {
                    rect.X = spaceLeading;
                    rect.Height = renderSize.Height;
                }
                return rect;
            }
        }

        FormattedText CreateFormattedText(string text, TextRunProperties textRunProperties)
        {
            return CreateFormatedText(text, _spread, textRunProperties);
        }

        /// <summary>
        /// Text is measured with the workbook culture and a formatting mode chosen from the spread
        /// and the font size, so measured and drawn widths use the same mode.
        /// </summary>
        protected static FormattedText CreateFormatedText(string text, BelnoRex spread, TextRunProperties textRunProperties)
        {
            TextFormattingMode ptfm = DrawingHelper.GetTextFormattingMode(spread, textRunProperties.FontRenderingEmSize);
            return new FormattedText(text, spread.WorkbookInternal.WorkbookSet.Culture, GetFlowDirection(), textRunProperties.Typeface, textRunProperties.FontRenderingEmSize,
                                        textRunProperties.ForegroundBrush, textRunProperties.NumberSubstitution, ptfm, textRunProperties.PixelsPerDip);
        }

        /// <summary>
        /// Counts how many '#' fit in the width after one leading. For example, width 50, leading 3
        /// and a 7-pixel '#' give 47 / 7 = 6. The single-'#' text is passed back for reuse.
        /// </summary>
        private int CalculateHashCharCount(double renderWidth, double spaceLeading, TextRunProperties textRunProperties, out FormattedText reusableFormattedText)
        {
            TextFormattingMode ptfm = DrawingHelper.GetTextFormattingMode(_spread, textRunProperties.FontRenderingEmSize);
            reusableFormattedText = new FormattedText("#", _spread.WorkbookInternal.WorkbookSet.Culture, GetFlowDirection(), textRunProperties.Typeface, textRunProperties.FontRenderingEmSize, textRunProperties.ForegroundBrush, textRunProperties.NumberSubstitution, ptfm, textRunProperties.PixelsPerDip);
            double width = reusableFormattedText.Width;
            return (int)((renderWidth - spaceLeading) / width);
        }

        /// <summary>
        /// Draws centred '#' characters across the given rect. With no drawing context it does
        /// nothing. It switches Overflow to Clip so the characters stay inside the cell.
        /// </summary>
        void RenderHashChars(DrawingContext drawingContext, double spaceLeading, Rect textRect, TextRunProperties textRunProperties)
        {
            if (drawingContext == null)
            {
                return;
            }
            Overflow = CellOverflow.Clip;

            double textRenderHeight = textRect.Height;
            CultureInfo cultureInfo = _spread.WorkbookInternal.WorkbookSet.Culture;
            TextFormattingMode ptfm = DrawingHelper.GetTextFormattingMode(_spread, textRunProperties.FontRenderingEmSize);
            int numberOfCharacters = CalculateHashCharCount(textRect.Width, spaceLeading, textRunProperties, out FormattedText formattedText);
            // The measured single '#' is drawn directly when exactly one fits; any other count
            // builds a new string of that many.
            if (numberOfCharacters != 1)
            {
                formattedText = new FormattedText(new string('#', numberOfCharacters), cultureInfo, GetFlowDirection(), textRunProperties.Typeface, textRunProperties.FontRenderingEmSize, textRunProperties.ForegroundBrush, textRunProperties.NumberSubstitution, ptfm, textRunProperties.PixelsPerDip);
            }
            formattedText.TextAlignment = TextAlignment.Center;
            double renderY;
            switch (_alignment.VAlignment)
            {
                case VerticalAlignment.Center:
                    renderY = textRect.Y + ((textRenderHeight - formattedText.Height) / 2);
                    break;
                case VerticalAlignment.Bottom:
                    renderY = textRect.Y + textRenderHeight - formattedText.Height;
                    break;

                default:
                    renderY = textRect.Y;
                    break;
            }
            // With Center alignment FormattedText is centred on the x passed, so the midpoint of
            // the rect is used.
            drawingContext.DrawText(formattedText, new Point(textRect.X + textRect.Width / 2, renderY));
        }

        /// <summary>
        /// Stretches one line of Distributed text to the full width. A long run of filler
        /// characters is appended after a space, the result is formatted once with wrapping, and
        /// only the first line is drawn. That line is broken at the space and stretched by the
        /// paragraph's justify alignment.
        /// </summary>
        private void DrawDistributedText(DrawingContext drawingContext, string text, int startCharIndex, TextLine textLine, GenericTextParagraphProperties textParagraphProperties, GenericTextRunProperties textRunProperties, double textRenderWidth, Point origin)
        {
            if (textRenderWidth <= 0)
            {
                return;
            }

            // Trailing CR and LF are left out of the stretched text; a line made only of line
            // breaks is drawn unchanged.
            int endIndex = Math.Min(text.Length, startCharIndex + textLine.Length) - 1;
            char ch;
            for (; endIndex >= startCharIndex; endIndex--)
            {
                ch = text[endIndex];
                if (ch != '\n' && ch != '\r')
                {
                    break;
                }
            }
            if (endIndex < startCharIndex)
            {
                textLine.Draw(drawingContext, origin, InvertAxes.None);
                return;
            }

            double charWidth;
            string fillText;
            // The filler repeats the line's first character when it is a letter or digit,
            // otherwise 'A'. Its count is the width divided by that character's width, plus 2, so
            // the filler is longer than the line.
            if (char.IsLetterOrDigit(text[startCharIndex]))
            {
                TextBounds textBounds = textLine.GetTextBounds(startCharIndex, 1)[0];
                charWidth = textBounds.Rectangle.Width;
                fillText = new string(text[startCharIndex], (int)(textRenderWidth / charWidth) + 2);
            }
            else
            {
                FormattedText ruler = new FormattedText("A", textRunProperties.CultureInfo, GetFlowDirection(), textRunProperties.Typeface, textRunProperties.FontRenderingEmSize, textRunProperties.ForegroundBrush, textRunProperties.PixelsPerDip);
                charWidth = ruler.Width;
                fillText = new string('A', (int)(textRenderWidth / charWidth) + 2);
            }

            string line = text.Substring(startCharIndex, endIndex - startCharIndex + 1);
            bool isWhiteSpace = char.IsWhiteSpace(text[endIndex]);
            if (isWhiteSpace)
            {
                line = line.Insert(endIndex - startCharIndex + 1, fillText);
            }
            else
            {
                line = line.Insert(endIndex - startCharIndex + 1, " " + fillText);
            }

            int[] dynamicSpacePositions = _formatResult.GetDynamicSpacePositions();
            // Dynamic space positions are rebased to this line's start so they index into the new
            // line string.
            PlainTextSource textSource = new PlainTextSource(line, textRunProperties, (dynamicSpacePositions != null) ? GetTextLineDynamicSpacePositions(dynamicSpacePositions, startCharIndex, endIndex) : null, -1, 0);
            TextFormatter formatter = TextFormatter.Create(DrawingHelper.GetTextFormattingMode(_spread, textRunProperties.FontRenderingEmSize));
            TextWrapping textWrapping = textParagraphProperties.TextWrapping;
            // The paragraph properties belong to the caller, so wrapping and alignment are changed
            // only for this formatting call and restored afterwards.
            bool isTextWrappingChanged = textWrapping != TextWrapping.Wrap;
            if (isTextWrappingChanged)
            {
                textParagraphProperties.SetTextWrapping(TextWrapping.Wrap);
            }
            TextLine newTextLine = formatter.FormatLine(textSource, 0, textRenderWidth, textParagraphProperties, null);
            // A result narrower than the width could not be stretched, for example a single word,
            // so it is formatted again centred.
            if (newTextLine.Width < textRenderWidth)
            {
                newTextLine.Dispose();
                TextAlignment textAlignment = textParagraphProperties.TextAlignment;
                textParagraphProperties.SetTextAlignment(TextAlignment.Center);
                newTextLine = formatter.FormatLine(textSource, 0, textRenderWidth, textParagraphProperties, null);
                textParagraphProperties.SetTextAlignment(textAlignment);
            }
            if (isTextWrappingChanged)
            {
                textParagraphProperties.SetTextWrapping(textWrapping);
            }
            newTextLine.Draw(drawingContext, origin, InvertAxes.None);
            newTextLine.Dispose();
            formatter.Dispose();
        }

        /// <summary>
        /// Picks the entries of a sorted position array between startIndex and endIndex inclusive
        /// and rebases them to startIndex. For example, {2,7,12} with start 5 and end 10 gives {2}.
        /// It returns null when no entry falls in the range.
        /// </summary>
        private int[] GetTextLineDynamicSpacePositions(int[] spacePositions, int startIndex, int endIndex)
        {
            int l = spacePositions.Length;
            int i = Array.BinarySearch(spacePositions, startIndex);
            if (i < 0)
            {
                i = ~i;
                if (i >= l)
                {
                    return null;
                }
            }
            // The second search starts at the first candidate; a miss gives the complement of the
            // next larger entry, so one less is the last entry not past endIndex.
            int j = Array.BinarySearch(spacePositions, i, l - i, endIndex);
            if (j < 0)
            {
                j = ~j - 1;
                if (i > j)
                {
                    return null;
                }
            }
            int count = j - i + 1;
            int[] dsp = new int[count];
            for (int k = 0; k < count; k++)
            {
                dsp[k] = spacePositions[i + k] - startIndex;
            }
            return dsp;
        }

        /// <summary>
        /// Length available to a line at this angle: cell height divided by the sine, minus twice
        /// half the text height over the tangent, rounded down and never negative. For example,
        /// height 100, text height 16 and 30 degrees give 200 - 28 = 172.
        /// </summary>
        private double CalculateRotatedWidth(double height, double textHeight, int rotation)
        {
            double angle = (rotation * Math.PI) / 180; // 라디안
            return Math.Max(0, Math.Floor(height / Math.Abs(Math.Sin(angle)) - (2 * Math.Ceiling((textHeight / 2) / Math.Abs(Math.Tan(angle))))));
        }

        /// <summary>
        /// Works out where text starts and how wide it may run in cell-local coordinates. It
        /// accounts for the clip offset, centred overhang, icon space, padding, rotation and
        /// indent. The hash-character mode ignores icon space, padding and indent.
        /// </summary>
        private Rect CalculateRenderingRect(ref Size renderSize, double textHeight, bool paintingHashChars = false)
        {
            TextAlignment textAlignment = GetTextAlignment();
            double clipX = _clipRect.X;
            double width2 = renderSize.Width;
            // Centred text spreads evenly on both sides, so the width is the cell width plus twice
            // the larger overhang. For example, render width 300, clip X -60 and cell width 100
            // give overhangs 60 and 140, a width of 380 and a start at -140.
            if (textAlignment == TextAlignment.Center)
            {
                double leftOverhang = -_clipRect.X;
                Size currentRenderSize = base.RenderSize;
                double cellWidth = currentRenderSize.Width;
                double rightOverhang = width2 - cellWidth - leftOverhang;
                width2 = cellWidth + 2 * Math.Max(leftOverhang, rightOverhang);
                if (rightOverhang > leftOverhang)
                {
                    clipX = -rightOverhang;
                }
            }
            double x = (paintingHashChars || textAlignment == TextAlignment.Center) ? clipX : clipX + _cfIconWidth;
            // Any nonzero start moves 2 pixels further right.
            if (x != 0)
            {
                x += 2;
            }
            if (!paintingHashChars)
            {
                x += TextPadding;
            }
            double y = 0;
            double width = width2 - (x - clipX);
            double height = renderSize.Height;
            int rotate = _alignment.TextRotation;
            // At ±90 the line runs along the height. Slanted text is limited to the rotated
            // length, plus both leadings when that is less than the available width. Horizontal
            // and top-down text keep the width.
            switch (rotate)
            {
                case -90:
                case 90:
                    width = height;
                    break;
                case 0:
                case 255:
                    break;
                default:
                    double sizeForTextRotated = CalculateRotatedWidth(height, textHeight, rotate);
                    if (sizeForTextRotated < width)
                    {
                        double leading = GetSpaceLeading(textHeight);
                        width = Math.Min(width, sizeForTextRotated + leading * 2);
                    }
                    else
                    {
                        width = sizeForTextRotated;
                    }
                    break;
            }
            // Indent shifts the start for Left and Distributed and narrows the width for Left,
            // Right and twice for Distributed. Top-down text uses the height instead, and Top
            // alignment moves the start down.
            if (!paintingHashChars && (_alignment.Indent != 0))
            {
                double indentWidth = _alignment.Indent * _spread.WorkbookInternal.Styles.PixelsPerIndent * _zoomScale;
                double dx;
                double dy;
                if (rotate == 255) // top-down
                {
                    dx = 0;
                    switch (_alignment.VAlignment)
                    {
                        case VerticalAlignment.Top:
                            dy = indentWidth;
                            height -= indentWidth;
                            break;
                        case VerticalAlignment.Bottom:
                            dy = 0;
                            height -= indentWidth;
                            break;
                        default:
                            dy = 0;
                            break;
                    }
                }
                else
                {
                    dy = 0;
                    switch (_alignment.HAlignment)
                    {
                        case HorizontalAlignment.Left:
                            dx = indentWidth;
                            width -= indentWidth;
                            break;
                        case HorizontalAlignment.Right:
                            dx = 0;
                            width -= indentWidth;
                            break;
                        case HorizontalAlignment.Distributed:
                            dx = indentWidth;
                            width -= indentWidth * 2;
                            break;
                        default:
                            dx = 0;
                            break;
                    }
                }
                return new Rect(dx + x, dy + y, Math.Max(0, width), Math.Max(height, 0));
            }
            else
            {
                return new Rect(x, y, Math.Max(0, width), Math.Max(height, 0));
            }
        }

        /// <summary>
        /// The element takes all the space offered, so the arranged cell rectangle sets the render
        /// size.
        /// </summary>
        protected override Size MeasureCore(Size availableSize)
        {
            return availableSize;
        }
        #endregion
    }
}
