/*
 * Lays out a shape's rich text with the WPF TextFormatter and paints it either as formatted text
 * lines or as filled outline geometries. The Create factories skip boxes where the text cannot
 * show, then the constructor picks a default format and runs DrawText once with no drawing context
 * to measure the text into _textBounds. When any paragraph or run has a Stroke, that same pass
 * also turns every run into outline geometry, which OnRender later fills and strokes. Otherwise
 * the formatter, text source and paragraph properties are kept so that OnRender can run DrawText
 * again against its DrawingContext. DrawText handles stacked and Rotate270 vertical text as
 * columns, trims overflowing text with an ellipsis when asked, and aligns lines only after all of
 * them are laid out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

using GrapeCity.Drawing;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.TextFormatting;
using GrapeCity.Windows.Media.TextFormatting;
using ReachableRect = GrapeCity.Drawing.Rectangle;
using WinRect = System.Windows.Rect;
using WinPoint = System.Windows.Point;
using WinSize = System.Windows.Size;
using Rect = System.Windows.Rect;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    /// <summary>
    /// Represents the element that renders the text of the shape.
    /// </summary>
    internal sealed class ShapeTextElement : UIElement, ICloneable
    {
        /// <summary>
        /// Filled outlines, one per text run, built by the constructor when ShouldUseGeometries is
        /// true; DrawText returns null otherwise, and a null list makes OnRender format and draw
        /// the lines again.
        /// </summary>
        private List<WpfTextGeometry> _textRunGeometries;

        private BelnoRex _spread;
        /// <summary>
        /// Box the text is laid out in: its Width and Height limit the lines when measuring, and
        /// its X is used when OnRender draws lines.
        /// </summary>
        private ReachableRect _textRect;
        /// <summary>
        /// Union of the line rectangles from the constructor's measuring pass, relative to a box at
        /// the origin; when it is empty OnRender draws nothing.
        /// </summary>
        private WinRect _textBounds;
        private TextDocument _txDoc;
        /// <summary>
        /// This field and the next two are kept only when text is drawn as lines; in geometry mode
        /// they stay null because OnRender fills _textRunGeometries instead.
        /// </summary>
        private TextFormatter _textFormatter;
        private TextFormatTextSource _textSource;
        private GenericTextParagraphProperties _textParagraphProperties;
        private double _textZoom;

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        internal string Text { get => _txDoc.Text; }

        /// <summary>
        /// Used by Clone, which assigns every field itself.
        /// </summary>
        private ShapeTextElement()
        {
        }

        /// <summary>
        /// Builds the formatter, text source and paragraph properties, then calls DrawText with a
        /// null context over a box at the origin sized like textRect, which measures the text and,
        /// for stroked text, builds outlines. wrapByCharacter true selects Wrap, and false selects
        /// WrapWithOverflow, which in WPF lets a long word run past the width rather than break
        /// inside it.
        /// </summary>
        private ShapeTextElement(BelnoRex spread, TextDocument txDoc, TextFormat defaultFormat, ReachableRect textRect, double textZoom, bool wrapByCharacter = true)
        {
            _spread = spread;
            _textRect = textRect;
            _txDoc = txDoc;
            _textZoom = textZoom;

            // Fallback order for a missing format: the first paragraph's DefaultFormat, then its
            // EndParagraphFormat, then TextFormat.Empty, so the text source and run properties
            // never get null.
            if (defaultFormat == null)
            {
                if (txDoc.ParagraphCount > 0)
                {
                    var paragraph = txDoc[0];
                    defaultFormat = paragraph.DefaultFormat ?? paragraph.EndParagraphFormat;
                }

                if (defaultFormat == null)
                {
                    defaultFormat = TextFormat.Empty;
                }
            }

            var textSource = new TextFormatTextSource(spread, txDoc, defaultFormat, textZoom);
            // The document's font size decides, through DrawingHelper, which TextFormattingMode
            // the formatter is created with.
            double fontSize = DrawingHelper.GetFontSize(spread.WorkbookInternal, txDoc);
            TextFormattingMode textFormattingMode = DrawingHelper.GetTextFormattingMode(spread, fontSize);

            var textFormatter = TextFormatter.Create(textFormattingMode);
            var rProps = new TextFormatRunProperties(spread, defaultFormat, textZoom);
            var bodyProps = txDoc.BodyProperties;
            // No body properties means no wrapping; Stacked and Rotate270 always wrap, because
            // DrawText formats those with a line width of 1 and relies on wrapping to split the
            // text into the short pieces placed down each column.
            TextWrapping textWrapping = bodyProps == null ? TextWrapping.NoWrap :
                bodyProps.VerticalText switch
                {
                    TextOrientation.Rotate270 or TextOrientation.Stacked => TextWrapping.Wrap,
                    _ => (
                        bodyProps.WrapText ?
                        (wrapByCharacter ? TextWrapping.Wrap : TextWrapping.WrapWithOverflow) :
                        TextWrapping.NoWrap
                    )
                };

            var pProps = new GenericTextParagraphProperties(
                FlowDirection.LeftToRight,
                DrawingHelper.GetLayoutTextAlignment(txDoc),
                false,
                false,
                rProps,
                textWrapping,
                0,
                0);

            // Outlines are needed only when some text has a Stroke, so a pen can trace the glyph
            // shapes; plain text avoids building them.
            bool shouldUseGeometries = ShouldUseGeometries(txDoc);
            // With a null context, top starts at 0 and bottom is the box height, so the bounds
            // written to _textBounds are relative to the box origin.
            _textRunGeometries = DrawText(null, txDoc, textFormatter, textSource, pProps, new WinRect(0, 0, textRect.Width, textRect.Height), shouldUseGeometries, out _textBounds);

            // Only the line path needs this state later, because OnRender passes it back into
            // DrawText.
            if (!shouldUseGeometries)
            {
                _textFormatter = textFormatter;
                _textSource = textSource;
                _textParagraphProperties = pProps;
            }
        }

        /// <summary>
        /// Formats txDoc one line at a time and serves three uses: measuring (null context, no
        /// geometries), drawing into a context, or building one filled geometry per text run. Lines
        /// are placed at the running top; a line that would pass bottom either starts a new column
        /// for wrapped vertical text, ends the loop, or triggers ellipsis trimming. Lines to draw
        /// are collected first and positioned after the loop, since the alignment offsets need the
        /// final unionRect. Returns the geometry list, or null when buildGeometries is false.
        /// </summary>
        internal List<WpfTextGeometry> DrawText(DrawingContext drawingContext, TextDocument txDoc, TextFormatter textFormatter,
            TextFormatTextSource textSource, GenericTextParagraphProperties textParagraphProperties, WinRect textRect, bool buildGeometries, out WinRect unionRect)
        {
            bool breakByCharacter = false;

            int textPos = 0;
            int textLen = txDoc.Text.Length;
            // Keeps the formatting width at least 1 even for a box with no width.
            double width = Math.Max(1, textRect.Width);

            TextBodyProperties bodyProps = txDoc.BodyProperties;
            // Only Ellipsis overflow makes the last visible line a trimmed FormattedText; missing
            // body properties count as Clip.
            TextOverflowType vOverflow = bodyProps == null ? TextOverflowType.Clip : bodyProps.VerticalOverflow;
            bool getTextAsFormattedText = vOverflow == TextOverflowType.Ellipsis;
            bool wrapText = bodyProps != null && bodyProps.WrapText;

            // Supplies a single TextRun at a time, so each run can be formatted as a line of its
            // own when outlines are built.
            var tSource = buildGeometries ? new TextRunTextSource() : null;

            // isVertical stays true only for Stacked and Rotate270; rotateMode marks Rotate270,
            // whose columns are mirrored in the drawing pass.
            bool isVertical = bodyProps != null;
            bool rotateMode = false;
            if (isVertical)
            {
                switch (bodyProps.VerticalText)
                {
                    case TextOrientation.Stacked:
                        break;
                    case TextOrientation.Rotate270:
                        rotateMode = true;
                        break;
                    default:
                        isVertical = false;
                        break;
                }
            }

            // One size per column of vertical text: Width is the widest line in the column and
            // Height the sum of its line heights; the first entry starts Empty.
            List<WinSize> rectRotatedLines = isVertical ? new List<WinSize> { WinSize.Empty } : null;

            // Measuring uses a box at the origin, while drawing uses the caller's rectangle, so
            // top and bottom come from textRect.Y and textRect.Bottom.
            double top = drawingContext == null ? 0 : textRect.Y;
            double bottom = drawingContext == null ? textRect.Height : textRect.Bottom;
            // bottom and newTop are both rounded to one decimal so tiny floating-point excess does
            // not count as overflow; a line ending at 20.04 rounds to 20.0 and still fits a bottom
            // of 20.
            bottom = Math.Round(bottom, 1, MidpointRounding.AwayFromZero);
            unionRect = Rect.Empty;

            var geometries = buildGeometries ? new List<WpfTextGeometry>() : null;
            TextLineBreak previousLineBreak = null;

            TextLine lastTextLine = null;
            FormattedText textAsFormattedText = null;

            // Vertical text gets a line width of 1, so a wrapping formatter breaks after the
            // smallest piece it can place and each piece becomes one entry down the column.
            double lineWidth = isVertical ? 1 : width;

            // Each line is stored with its unaligned X and Y; the pass after the loop adds the
            // alignment offsets and draws it.
            var lines = new List<(TextLine TextLine, double X, double Y)>();
            // Running X offset of the current column, equal to the summed widths of the finished
            // columns.
            double rotateWidth = 0;

            do
            {
                TextLine textLine = textFormatter.FormatLine(
                    textSource,
                    textPos,
                    lineWidth,
                    textParagraphProperties,
                    previousLineBreak);

                double newTop = top + textLine.Height;
                // The overflow test is skipped for the first line, so at least one line is always
                // laid out even when it is taller than the box.
                if (Math.Round(newTop, 1, MidpointRounding.AwayFromZero) > bottom && lastTextLine != null)
                {
                    if (isVertical && wrapText)
                    {
                        // During measuring the box starts at zero, so the limit is the width and
                        // the top resets to 0; when drawing, the limit is also the width and
                        // the top resets to the box's Y.
                        if (drawingContext == null)
                        {
                            // Closes the current column and stops once the columns fill the box
                            // width. Example: box width 30 with columns 12 wide gives offsets 12
                            // and then 24, both below 30, so a second and a third column start;
                            // when the third overflows, 36 reaches 30 and the loop ends.
                            rotateWidth += rectRotatedLines[rectRotatedLines.Count - 1].Width;
                            if (rotateWidth >= textRect.Width)
                            {
                                break;
                            }
                            rectRotatedLines.Add(WinSize.Empty);
                            top = 0;
                        }
                        else
                        {
                            rotateWidth += rectRotatedLines[rectRotatedLines.Count - 1].Width;
                            if (rotateWidth >= textRect.Width)
                            {
                                break;
                            }
                            rectRotatedLines.Add(WinSize.Empty);
                            top = textRect.Y;
                        }
                        // Measures the new line from the new column's top instead of from the
                        // bottom of the previous column.
                        newTop = top + textLine.Height;
                    }
                    else if (getTextAsFormattedText)
                    {
                        // Ellipsis overflow: measuring just stops at the last line that fits,
                        // while drawing replaces that line and everything after it with one
                        // trimmed FormattedText.
                        if (drawingContext == null)
                        {
                            break;
                        }
                        int textAsFormattedTextPosition = 0;
                        TextFormatRunProperties textAsFormattedTextRunProperties = (TextFormatRunProperties)textParagraphProperties.DefaultTextRunProperties;

                        int lastlyTextLinesLength = lastTextLine.Length;
                        // Steps back to the start of the last fitting line, so the FormattedText
                        // covers that line and all of the remaining text.
                        textPos -= lastlyTextLinesLength;

                        // Created with the paragraph's default run properties; the loop below then
                        // applies each run's own formatting by character range.
                        textAsFormattedText = new FormattedText(
                            txDoc.Text.Substring(textPos),
                            textAsFormattedTextRunProperties.CultureInfo,
                            FlowDirection.LeftToRight,
                            textAsFormattedTextRunProperties.Typeface,
                            textAsFormattedTextRunProperties.FontRenderingEmSize,
                            textAsFormattedTextRunProperties.ForegroundBrush,
                            textAsFormattedTextRunProperties.PixelsPerDip);

                        textAsFormattedText.Trimming = TextTrimming.CharacterEllipsis;

                        // Copies the formatting of each run in the last fitting line and the
                        // overflowing line onto the FormattedText by character offset; text past
                        // those two lines keeps the defaults. Example: runs of 5 and 3 characters
                        // set the ranges starting at 0 and at 5.
                        foreach (var textLineInfo in new TextLine[] { lastTextLine, textLine })
                        {
                            var textRunSpans = textLineInfo.GetTextRunSpans();
                            for (int i = 0, count = textRunSpans.Count; i < count; i++)
                            {
                                var span = textRunSpans[i];
                                var runLen = span.Length;
                                var r = textRunSpans[i].Value;

                                textAsFormattedTextRunProperties = (TextFormatRunProperties)r.Properties;
                                if (textAsFormattedTextRunProperties != null)
                                {
                                    textAsFormattedText.SetFontFamily(textAsFormattedTextRunProperties.Typeface.FontFamily, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetFontSize(textAsFormattedTextRunProperties.FontRenderingEmSize, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetFontStyle(textAsFormattedTextRunProperties.Typeface.Style, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetFontWeight(textAsFormattedTextRunProperties.Typeface.Weight, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetForegroundBrush(textAsFormattedTextRunProperties.ForegroundBrush, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetFontStretch(textAsFormattedTextRunProperties.Typeface.Stretch, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetTextDecorations(textAsFormattedTextRunProperties.TextDecorations, textAsFormattedTextPosition, runLen);
                                    textAsFormattedText.SetNumberSubstitution(textAsFormattedTextRunProperties.NumberSubstitution, textAsFormattedTextPosition, runLen);
                                }

                                textAsFormattedTextPosition += runLen;
                            }
                        }

                        // The overflowing line is not drawn; only its formatting was needed, so it
                        // is released here.
                        textLine.Dispose();

                        // One line capped at the box width, so characters beyond it are replaced
                        // by the ellipsis.
                        textAsFormattedText.MaxTextWidth = textRect.Width;
                        textAsFormattedText.MaxLineCount = 1;

                        // The last fitting line is still in lines; the drawing pass draws this
                        // FormattedText in its place because it is the final entry.
                        break;
                    }
                }

                // Subtracting textLine.Start removes the offset the formatter gave the line for
                // alignment, since the second pass aligns lines against unionRect instead;
                // Rotate270 keeps just the column offset and is mirrored later.
                double textLineX = rotateMode ? rotateWidth : rotateWidth - textLine.Start;
                double textLineY = top;
                // Geometry mode: each run of the line is formatted again on its own at its
                // measured width, drawn into a DrawingGroup and flattened to a geometry, then
                // moved down to the line's top.
                if (buildGeometries)
                {
                    IList<TextBounds> textBounds = textLine.GetTextBounds(textPos, textLine.Length);
                    for (int i = 0, count = textBounds.Count; i < count; i++)
                    {
                        TextBounds textBound = textBounds[i];
                        var list = textBound.TextRunBounds;
                        // TextBounds entries without run details have nothing to turn into
                        // geometry.
                        if (list == null)
                        {
                            continue;
                        }

                        for (int j = 0, jCount = list.Count; j < jCount; j++)
                        {
                            TextRunBounds textRunBounds = list[j];
                            TextRun textRun = textRunBounds.TextRun;
                            tSource.TextRun = textRun;
                            Rect bound = textRunBounds.Rectangle;
                            // Moves the run into its column, or removes the formatter's alignment
                            // offset for horizontal text.
                            bound.X += textLineX;
                            var textLine2 = textFormatter.FormatLine(
                                tSource,
                                0,
                                bound.Width,
                                textParagraphProperties,
                                null);

                            GeometryGroup geometry = null;
                            var drawingGroup = new DrawingGroup();
                            {
                                var drawCtx = drawingGroup.Open();
                                textLine2.Draw(drawCtx, bound.Location, InvertAxes.None);
                                drawingContext = drawCtx;
                            }

                            drawingContext.Close();

                            // Glyph runs become outline geometry, and decoration lines become thin
                            // rectangles.
                            CombineGeometryRecursive(drawingGroup, ref geometry);

                            if (geometry != null && !geometry.IsEmpty())
                            {
                                // X is already part of the drawn position, so the transform adds
                                // only the line's top.
                                geometry.Transform = new TranslateTransform(0, textLineY);
                                TextFormatRunProperties prop = (TextFormatRunProperties)textRun.Properties;

                                // Brush and pen come from the run's own properties, so stroked
                                // runs keep their outline pen.
                                var wpfTextGeometry = new WpfTextGeometry(geometry, prop.ForegroundBrush, prop.Pen);
                                geometries.Add(wpfTextGeometry);
                            }

                            textLine2.Dispose();
                        }
                    }
                }
                else if (drawingContext != null)
                {
                    if (getTextAsFormattedText)
                    {
                        lastTextLine = textLine;
                    }

                    // Kept undisposed until the drawing pass after the loop uses and releases it.
                    lines.Add((textLine, textLineX, textLineY));
                }

                // A vertical line's rectangle is at least as wide as it is tall, since the larger
                // of its width and height is used as the width.
                double maxValue = isVertical ? Math.Max(textLine.Width, textLine.Height) : textLine.Width;
                // Starts at the column offset, so the union spans whole columns and not each
                // line's own X.
                Rect wpfRect = new Rect(rotateWidth, textLineY, maxValue, textLine.Height);

                if (isVertical)
                {
                    var rect = rectRotatedLines[rectRotatedLines.Count - 1];
                    // Grows the current column: its first line sets the size, later lines widen it
                    // to the widest line and add their heights. Example: lines of 10×14 and 8×14
                    // give a column of 10×28.
                    rectRotatedLines[rectRotatedLines.Count - 1] = rect.IsEmpty ? wpfRect.Size : new WinSize(Math.Max(rect.Width, wpfRect.Width), rect.Height + wpfRect.Height);
                }

                if (unionRect.IsEmpty)
                {
                    unionRect = wpfRect;
                }
                else
                {
                    unionRect = Rect.Union(unionRect, wpfRect);
                }

                top = newTop;

                // Carries the break state so the next FormatLine continues exactly where this line
                // stopped.
                previousLineBreak = textLine.GetTextLineBreak();

                textPos += textLine.Length;
                lastTextLine = textLine;
            } while (!breakByCharacter && textPos < textLen);

            // Lines are collected only when drawing without geometries, so measuring and geometry
            // passes skip this block.
            if (lines.Count > 0)
            {
                // addX and addY place the whole text block inside textRect; alignment of each line
                // within the block is added in the loop below.
                double addY = 0;
                double addX = 0;
                if (bodyProps != null)
                {
                    // Vertical text swaps the axes: paragraph alignment moves the block along Y
                    // and the vertical anchor moves it along X. Example: box height 100 and block
                    // height 40 with centre alignment give addY 30.
                    if (isVertical)
                    {
                        switch (textParagraphProperties.TextAlignment)
                        {
                            case System.Windows.TextAlignment.Right:
                                addY = textRect.Height - unionRect.Height;
                                break;
                            case System.Windows.TextAlignment.Center:
                                addY = (textRect.Height - unionRect.Height) / 2;
                                break;
                        }

                        switch (bodyProps.VerticalAnchor)
                        {
                            case VerticalAnchor.Middle:
                                addX = (textRect.Width - unionRect.Width) / 2;
                                break;
                            case VerticalAnchor.Bottom:
                                addX = textRect.Width - unionRect.Width;
                                break;
                        }
                    }
                    else
                    {
                        // Example: box width 200 and block width 150 with right alignment give
                        // addX 50; with the Bottom anchor, box height 100 and block height 60 give
                        // addY 40.
                        switch (textParagraphProperties.TextAlignment)
                        {
                            case System.Windows.TextAlignment.Right:
                                addX = textRect.Width - unionRect.Width;
                                break;
                            case System.Windows.TextAlignment.Center:
                                addX = (textRect.Width - unionRect.Width) / 2;
                                break;
                        }

                        switch (bodyProps.VerticalAnchor)
                        {
                            case VerticalAnchor.Middle:
                                addY = (textRect.Height - unionRect.Height) / 2;
                                break;
                            case VerticalAnchor.Bottom:
                                addY = textRect.Height - unionRect.Height;
                                break;
                        }
                    }
                }

                // line indexes the column sizes, and fontSize holds the right edge of the current
                // column as the running sum of column widths.
                int line = 0;
                double fontSize = isVertical ? rectRotatedLines[line].Width : 0;
                for (int i = 0, count = lines.Count; i < count; ++i)
                {
                    (TextLine TextLine, double X, double Y) parameters = lines[i];
                    TextLine textLine = parameters.TextLine;
                    rotateWidth = parameters.X;

                    double ypos = parameters.Y;

                    // The final entry is replaced by the trimmed FormattedText, which is aligned
                    // on its own against the full box width.
                    if (i == count - 1 && textAsFormattedText != null)
                    {
                        switch (textParagraphProperties.TextAlignment)
                        {
                            case System.Windows.TextAlignment.Right:
                                rotateWidth = textRect.Width - textAsFormattedText.Width;
                                break;
                            case System.Windows.TextAlignment.Center:
                                rotateWidth = (textRect.Width - textAsFormattedText.Width) / 2;
                                break;
                            default:
                                rotateWidth = 0;
                                break;
                        }

                        drawingContext.DrawText(textAsFormattedText, new WinPoint(rotateWidth + addX, ypos + addY));
                    }
                    else
                    {
                        if (isVertical)
                        {
                            // A line whose X reaches the current column's right edge belongs to
                            // the next column; lines past the recorded columns are released
                            // without drawing.
                            if (rotateWidth >= fontSize)
                            {
                                ++line;
                                if (line < rectRotatedLines.Count)
                                {
                                    fontSize += rectRotatedLines[line].Width;
                                }
                                else
                                {
                                    textLine.Dispose();
                                    continue;
                                }
                            }

                            var currentFontSize = rectRotatedLines[line];
                            // Centres the line within its column's width.
                            rotateWidth += (currentFontSize.Width - textLine.Width) / 2;

                            // Aligns each column within the block height: Right pushes a shorter
                            // column to the bottom and Center places it halfway.
                            switch (textParagraphProperties.TextAlignment)
                            {
                                case System.Windows.TextAlignment.Right:
                                    ypos += unionRect.Height - currentFontSize.Height;
                                    break;
                                case System.Windows.TextAlignment.Center:
                                    ypos += (unionRect.Height - currentFontSize.Height) / 2;
                                    break;
                            }

                            // Mirrors X within unionRect, so a line with offset 0 (the first
                            // column) ends up at the right edge.
                            if (rotateMode)
                                rotateWidth = unionRect.Right - textLine.Width - rotateWidth - textLine.Start;
                        }
                        else
                        {
                            // Aligns each horizontal line within the block width. Example: block
                            // width 150 and line width 90 with centre alignment add 30.
                            switch (textParagraphProperties.TextAlignment)
                            {
                                case System.Windows.TextAlignment.Right:
                                    rotateWidth += unionRect.Width - textLine.Width;
                                    break;
                                case System.Windows.TextAlignment.Center:
                                    rotateWidth += (unionRect.Width - textLine.Width) / 2;
                                    break;
                            }
                        }

                        textLine.Draw(drawingContext, new WinPoint(rotateWidth + addX, ypos + addY), InvertAxes.None);
                    }

                    // Each collected line, including one replaced by the ellipsis text, is
                    // released here after drawing.
                    textLine.Dispose();
                }
            }

            // Null unless buildGeometries was true.
            return geometries;
        }

        /// <summary>
        /// Measured line bounds from the constructor's pass, relative to the box origin.
        /// </summary>
        internal WinRect TextBounds { get => _textBounds; }

        internal ReachableRect TextRect
        {
            get => _textRect;
            set => _textRect = value;
        }

        internal ReachableRect TextRect3D { get; set; }

        /// <summary>
        /// Returns null when the box has no area and overflow cannot show text; missing body
        /// properties or Overflow on either axis still produce an element for an empty box. The
        /// default font comes from the shape's properties, and a format without a fill gets the
        /// shape's default text fill.
        /// </summary>
        internal static ShapeTextElement Create(BelnoRex spread, TextDocument txDoc, GrapeCity.Spreadsheet.Drawing.Shape shape, ReachableRect textRect, double textZoom, bool wrapByCharacter = true)
        {
            var bodyProps = txDoc.BodyProperties;
            // && binds before ||, so the element is visible when the box has area or when overflow
            // lets text draw outside it.
            bool visible = textRect.Width > 0 && textRect.Height > 0
                || (bodyProps == null
                || bodyProps.HorizontalOverflow == TextOverflowType.Overflow
                || bodyProps.VerticalOverflow == TextOverflowType.Overflow);
            if (!visible)
                return null;

            TextFormat defaultFormat = ShapeProperties.GetDefaultFont(spread.WorkbookInternal, shape.ShapeProperties);
            // Sets Fill on the format object returned by GetDefaultFont itself.
            if (defaultFormat != null && defaultFormat.Fill == null)
                defaultFormat.Fill = shape.GetDefaultTextFill();

            return new ShapeTextElement(spread, txDoc, defaultFormat, textRect, textZoom);
        }

        /// <summary>
        /// Same visibility rule as the shape overload; a null defaultFormat lets the constructor
        /// take the format from the first paragraph, and wrapByCharacter is passed through.
        /// </summary>
        internal static ShapeTextElement Create(BelnoRex spread, TextDocument txDoc, TextFormat defaultFormat, ReachableRect textRect, double textZoom, bool wrapByCharacter = true)
        {
            var bodyProps = txDoc.BodyProperties;
            bool visible = textRect.Width > 0 && textRect.Height > 0
                || (bodyProps == null || bodyProps.HorizontalOverflow == TextOverflowType.Overflow || bodyProps.VerticalOverflow == TextOverflowType.Overflow);

            if (!visible)
                return null;

            return new ShapeTextElement(spread, txDoc, defaultFormat, textRect, textZoom, wrapByCharacter);
        }

        private void BuildTextAsFormattedText(BelnoRex spread, TextDocument txDoc, TextFormat defaultFormat, ReachableRect textRect)
        {
            var ft = DrawingHelper.ToFormattedText(spread, txDoc, defaultFormat, 1);
            ft.MaxTextWidth = textRect.Width;
            ft.MaxTextHeight = textRect.Height;
        }

        /// <summary>
        /// Draws nothing when measuring found no lines. y is the block's vertical offset: only with
        /// Overflow vertical overflow is the block anchored here by its measured height; otherwise
        /// drawing starts at 0 with the full box height as the limit, and DrawText applies the
        /// anchor itself. Example: box height 100, text height 140, Middle anchor gives y = -20, so
        /// the text spills equally above and below.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (_textBounds.IsEmpty)
                return;

            double y = 0;
            double w = _textBounds.Width, h = _textBounds.Height;
            var bodyProps = _txDoc.BodyProperties;
            if (bodyProps != null)
            {
                if (bodyProps.VerticalOverflow == TextOverflowType.Overflow)
                {
                    switch (bodyProps.VerticalAnchor)
                    {
                        case VerticalAnchor.Middle:
                            y = (_textRect.Height - h) / 2;
                            break;

                        case VerticalAnchor.Bottom:
                            y = _textRect.Height - h;
                            break;

                        default:
                            y = 0;
                            break;
                    }
                }
                else
                {
                    y = 0;
                    h = _textRect.Height;
                }
            }

            if (_textRunGeometries == null)
            {
                // Formats again with the stored formatter state and draws the lines straight into
                // dc.
                DrawText(dc, _txDoc, _textFormatter, _textSource, _textParagraphProperties, new Rect(_textRect.X, y, _textRect.Width, h), false, out _);
            }
            else
            {
                // The geometries already hold each line's top, so only the anchor offset is
                // pushed, and it is popped after drawing.
                dc.PushTransform(new TranslateTransform(0, y));
                foreach (WpfTextGeometry geometry in _textRunGeometries)
                {
                    dc.DrawGeometry(geometry.Brush, geometry.Pen, geometry.GetGeometry());
                }
                dc.Pop();
            }
        }

        /// <summary>
        /// True as soon as any paragraph default format or any run has a Stroke; empty or null text
        /// always yields false.
        /// </summary>
        private bool ShouldUseGeometries(TextDocument txDoc)
        {
            if (!String.IsNullOrEmpty(txDoc.Text))
            {
                for (int i = 0, count = txDoc.ParagraphCount; i < count; i++)
                {
                    TextParagraph paragraph = txDoc[i];
                    var paragraphDefFmt = paragraph.DefaultFormat;
                    if (paragraphDefFmt != null && paragraphDefFmt.Stroke != null)
                        return true;
                    for (int j = 0, jCount = paragraph.TextRunCount; j < jCount; j++)
                    {
                        if (paragraph.GetRun(j, out _, out _).Stroke != null)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds run outlines line by line with no overflow, vertical or alignment handling,
        /// stores them in _textRunGeometries and returns the union of their bounds as reported by
        /// GetGeometry.
        /// </summary>
        private Rect BuildTextAsGeometries(BelnoRex spread, TextDocument txDoc, TextFormat defaultFormat, ReachableRect textRect, double textZoom)
        {
            textRect.Location = default;
            var geometries = new List<WpfTextGeometry>();
            var textSource = new TextFormatTextSource(spread, txDoc, defaultFormat, textZoom);
            double fontSize = DrawingHelper.GetFontSize(spread.WorkbookInternal, txDoc);
            var textFormatter = TextFormatter.Create(DrawingHelper.GetTextFormattingMode(spread, fontSize));
            var rProps = new TextFormatRunProperties(spread, defaultFormat, textZoom);
            var wrapping = txDoc.BodyProperties.WrapText ? TextWrapping.Wrap : TextWrapping.NoWrap;
            var pProps = new GenericTextParagraphProperties(
                FlowDirection.LeftToRight,
                DrawingHelper.GetLayoutTextAlignment(txDoc),
                false,
                false,
                rProps,
                wrapping,
                0,
                0);

            int textPos = 0;
            int textLen = txDoc.Text.Length;
            double width = Math.Max(1, textRect.Width);
            var tSource = new TextRunTextSource();

            double top = 0;
            Rect boundRect = Rect.Empty;
            do
            {
                int n = textPos;
                TextLine textLine = textFormatter.FormatLine(
                    textSource,
                    textPos,
                    width,
                    pProps,
                    null);

                IList<TextBounds> textBounds = textLine.GetTextBounds(textPos, textLine.Length);
                for (int i = 0, count = textBounds.Count; i < count; i++)
                {
                    TextBounds textBound = textBounds[i];
                    var list = textBound.TextRunBounds;
                    if (list == null)
                    {
                        continue;
                    }

                    for (int j = 0, jCount = list.Count; j < jCount; j++)
                    {
                        TextRunBounds textRunBounds = list[j];
                        TextRun textRun = textRunBounds.TextRun;
                        tSource.TextRun = textRun;
                        Rect bound = textRunBounds.Rectangle;
                        var textLine2 = textFormatter.FormatLine(
                            tSource,
                            0,
                            bound.Width + 0.0000001,
                            pProps,
                            null);

                        GeometryGroup geometry = null;
                        var drawingGroup = new DrawingGroup();
                        var drawingContext = drawingGroup.Open();
                        textLine2.Draw(drawingContext, bound.Location, InvertAxes.None);
                        textLine2.Dispose();

                        drawingContext.Close();
                        CombineGeometryRecursive(drawingGroup, ref geometry);

                        if (geometry != null && !geometry.IsEmpty())
                        {
                            // Moves the run geometry down to the top of its line.
                            geometry.Transform = new TranslateTransform(0, top);

                            TextFormatRunProperties prop = (TextFormatRunProperties)textRun.Properties;

                            var wpfTextGeometry = new WpfTextGeometry(geometry, prop.ForegroundBrush, prop.Pen);
                            geometries.Add(wpfTextGeometry);

                            var geoBounds = wpfTextGeometry.GetGeometry().Bounds;
                            if (boundRect.IsEmpty)
                            {
                                boundRect = geoBounds;
                            }
                            else
                            {
                                boundRect = Rect.Union(boundRect, geoBounds);
                            }
                        }
                    }
                }


                // Lines are stacked by height with no limit, so every line of the text is turned
                // into geometry.
                top += textLine.Height;
                textLine.Dispose();
                textPos += textLine.Length;
            } while (textPos < textLen);

            _textRunGeometries = geometries;
            return boundRect;
        }

        /// <summary>
        /// Walks a drawing tree and flattens glyph runs into outline geometry and geometry drawings
        /// into one group. The group is created only when there is something to add, so it stays
        /// null for an empty drawing. A Nonzero fill rule keeps overlapping glyph contours filled
        /// instead of cancelling out.
        /// </summary>
        private static void CombineGeometryRecursive(System.Windows.Media.Drawing drawing, ref GeometryGroup accumulatedGeometry)
        {
            if (drawing is DrawingGroup drawingGroup)
            {
                foreach (System.Windows.Media.Drawing child in drawingGroup.Children)
                {
                    CombineGeometryRecursive(child, ref accumulatedGeometry);
                }
            }
            else if (drawing is GlyphRunDrawing glyphRunDrawing) // GlyphRunDrawings , which are derived from Drawing, represent a run of text with the same formatting.
            {
                var glyphRun = glyphRunDrawing.GlyphRun;
                if (glyphRun != null)
                {
                    var geo = glyphRun.BuildGeometry();
                    if (!geo.IsEmpty())
                    {
                        if (accumulatedGeometry == null)
                        {
                            accumulatedGeometry = new GeometryGroup() { FillRule = FillRule.Nonzero };
                        }

                        accumulatedGeometry.Children.Add(geo);
                    }
                }
            }
            else if (drawing is GeometryDrawing geometryDrawing)
            {
                var geo = geometryDrawing.Geometry;
                if (geo != null)
                {
                    // A line has no area and would vanish when filled, so it becomes a rectangle
                    // as thick as the pen. Example: an underline from x 0 to 50 drawn with a pen
                    // of 1 becomes a 50×1 rectangle.
                    if (geo is LineGeometry lineGeometry)
                    {
                        var bounds = lineGeometry.Bounds;
                        if (bounds.Height == 0)
                            bounds.Height = geometryDrawing.Pen.Thickness;
                        else if (bounds.Width == 0)
                            bounds.Width = geometryDrawing.Pen.Thickness;

                        geo = new RectangleGeometry(bounds);
                    }

                    if (accumulatedGeometry == null)
                    {
                        accumulatedGeometry = new GeometryGroup() { FillRule = FillRule.Nonzero };
                    }

                    accumulatedGeometry.Children.Add(geo);
                }
            }
        }

        /// <summary>
        /// Fields are assigned directly from this instance; only the geometry list is a new List,
        /// which holds the same entries, so the clone can add or remove entries without changing
        /// the original's list.
        /// </summary>
        object ICloneable.Clone()
        {
            var clone = new ShapeTextElement();
            clone._spread = _spread;
            clone._textRect = _textRect;
            clone._textBounds = _textBounds;
            clone._textFormatter = _textFormatter;
            clone._textParagraphProperties = _textParagraphProperties;
            clone._textSource = _textSource;
            clone._textZoom = _textZoom;
            clone._txDoc = _txDoc;
            if (_textRunGeometries != null)
            {
                clone._textRunGeometries = new List<WpfTextGeometry>(_textRunGeometries);
            }

            return clone;
        }
    }
}
