using System.Text;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid;

/// <summary>
/// Character-range selection inside the rendered text of one column over one or more rows. The selection covers
/// rendered characters <c>[StartChar .. EndChar)</c>; the grid draws a highlight over exactly those glyphs and
/// copy takes just that substring of each covered cell rather than the whole cell.
/// </summary>
public sealed class TextBlockSelection
{
    /// <summary>View column of the selected text. The selection can't leave this column.</summary>
    public int Column { get; init; }

    /// <summary>Anchor view row and char index within the rendered text.</summary>
    public int AnchorRow { get; set; }
    public int AnchorChar  { get; set; }

    /// <summary>Focus view row and char index — the current end of the selection; stays at the anchor for a caret (zero-length) selection.</summary>
    public int FocusRow { get; set; }
    public int FocusChar  { get; set; }

    /// <summary>Length of the rendered text recorded at selection time. When the selection runs from the right,
    /// positions keep their distance from the end of the text, so a text whose length differs from this one
    /// still gets the same trailing run.</summary>
    public int AnchorLength { get; set; }

    public int TopRow => Math.Min(AnchorRow, FocusRow);
    public int BottomRow => Math.Max(AnchorRow, FocusRow);
    public int StartChar => Math.Min( AnchorChar, FocusChar );
    public int EndChar => Math.Max( AnchorChar, FocusChar );
    /// <summary>
    /// A caret sits at the right end when the anchor was at or past the recorded length, so it
    /// follows the end of text; AnchorLength 0 never counts as from the right.
    /// </summary>
    public bool FromRight => FocusChar < AnchorChar || (FocusChar == AnchorChar && AnchorLength > 0 && AnchorChar >= AnchorLength);

    /// <summary>True when <paramref name="col"/> is the selection's column and <paramref name="viewRow"/> lies
    /// between <see cref="TopRow"/> and <see cref="BottomRow"/>.</summary>
    public bool Covers( int viewRow, int col ) =>
        col == Column && viewRow >= TopRow && viewRow <= BottomRow;

    /// <summary>Maps (<see cref="StartChar"/>..<see cref="EndChar"/>) onto <paramref name="text"/>. Usually 1:1 with
    /// clamping; when the selection runs from the right, the end is measured from the end of the text against
    /// <see cref="AnchorLength"/> so the span tracks the same trailing run.</summary>
    public (int start, int end) SpanFor(string? text)
    {
        text ??= string.Empty;
        int len = text.Length;
        // Zero or negative count means a caret; it still maps through the right-end rule so a
        // caret at the end stays at the end.
        var count = EndChar - StartChar;
        int anchorLen = AnchorLength;
        if ( count <= 0 )
        {
            int caret = FromRight ? MapFromRight( StartChar, anchorLen, len ) : Math.Clamp( StartChar, 0, len );
            return (caret, caret);
        }
        int start, end;
        if ( !FromRight )
        {
            start = Math.Clamp( StartChar, 0, len );
            end   = Math.Clamp( EndChar,   0, len );
        }
        else
        {
            // Keep the end's distance from the end of the text, then take the same character count before it.
            end   = MapFromRight( EndChar, anchorLen, len );
            // The start comes from the character count, not a mapped StartChar. Example: chars
            // 7..10 of an 10-char text on a 12-char text map the end to 12 and the start to 9.
            start = end - count;
            start = Math.Clamp( start, 0, len );
            end   = Math.Clamp( end,   0, len );
        }
        // Clamping can put end before start when the text is shorter than the count; the span then
        // collapses to empty.
        if ( end < start ) { end = start; }
        return (start, end);
    }

    /// <summary>Translate a character position in a text of length <paramref name="referenceLength"/> into an index
    /// into a text of length <paramref name="textLength"/> — i.e. the distance from the end is conserved, so growing
    /// or shrinking the text keeps the selection anchored to the same trailing run.</summary>
    private static int MapFromRight( int referenceIndex, int referenceLength, int textLength)
    {
        // Math.Max stops an index past the recorded length from giving a negative distance, which
        // would otherwise map past the end before the clamp.
        var fromEnd = Math.Max( referenceLength, referenceIndex ) - referenceIndex;
        return Math.Clamp( textLength - fromEnd, 0, textLength );
    }

    /// <summary>The text this selection covers — the glyphs a highlight would tint, the string ctrl+c copies.</summary>
    public string Extract(string text)
    {
        if ( string.IsNullOrEmpty( text ) ) { return string.Empty; }
        var (start, end) = SpanFor( text );
        // An empty or collapsed span gives an empty string, not a Substring call with zero length.
        return end <= start ? string.Empty : text.Substring(start, end - start);
    }

    /// <summary>Text with the selection replaced by <paramref name="insert"/>.</summary>
    public string Replace(string text, string insert)
    {
        text ??= string.Empty;
        insert ??= string.Empty;
        var (start, end) = SpanFor( text );
        // SpanFor keeps start and end within 0..text length with start at most end, so both
        // Substring calls stay in range.
        return text.Substring(0, start) + insert + text.Substring(end);
    }

    /// <summary>Text with the selection removed — the after-state of deleting the selection.</summary>
    public string Remove(string text) => Replace( text, string.Empty );
}

/// <summary>Pixel↔character hit/measurement math shared by editor + renderer. Uses the same render context the
/// grid draws with, so hit testing, caret and highlight rect all line up with the glyphs on screen.</summary>
internal static class TextBlockLayout
{
    /// <summary>The formatted display text of the cell at (<paramref name="viewRow"/>, <paramref name="col"/>),
    /// or an empty string when the view row has no model row.</summary>
    public static string DisplayText(GridControl grid, int viewRow, int col)
    {
        var modelRow = grid.Model.ViewToModelRow( viewRow );
        // A negative model row means the view row has no data row, so the text is empty rather
        // than read from the model.
        if ( modelRow < 0 ) { return string.Empty; }
        var value = grid.Model.GetCellValue( modelRow, col );
        var style = grid.Model.GetCellStyle( modelRow, col );
        return grid.CreateRenderContext( modelRow, col, style, value, viewRow, null, null ).FormatValue();
    }

    /// <summary>Returns false for out-of-range cells. Otherwise fills <paramref name="text"/>/<paramref name="typeface"/>/
    /// <paramref name="fontSize"/>, the cell rect, its padded inner rect, the text's left-edge origin
    /// (alignment-correct) and the horizontal text alignment, so every char↔pixel conversion agrees with
    /// what the renderer actually draws.</summary>
    public static bool TryGetLayout(GridControl grid, int viewRow, int col,
        out string text, out System.Windows.Media.Typeface typeface, out double fontSize,
        out System.Windows.Rect cellRect, out System.Windows.Rect inner, out double textOriginX,
        out HAlign hAlign)
    {
        // The outs get defaults before the range check because C# requires them set on every
        // return path, including false.
        text = string.Empty; typeface = grid.Palette.GetTypeface( null, false, false ); fontSize = grid.Palette.FontSize;
        cellRect = default; inner = default; textOriginX = 0; hAlign = default;
        if ( viewRow < 0 || col < 0 || viewRow >= grid.Model.RowCount || col >= grid.Model.ColumnCount )
        {
            return false;
        }
        var mr = grid.Model.ViewToModelRow( viewRow );
        var value = grid.Model.GetCellValue( mr, col );
        var style = grid.Model.GetCellStyle( mr, col );
        var ctx = grid.CreateRenderContext( mr, col, style, value, viewRow, null, null );
        text = ctx.FormatValue();
        typeface = ctx.Typeface;
        fontSize = ctx.FontSize;
        hAlign = ctx.HAlign;
        cellRect = grid.Engine.GetCellRect( viewRow, col );
        inner = new System.Windows.Rect( cellRect.X + ctx.PaddingX, cellRect.Y + ctx.PaddingY,
            Math.Max( 0, cellRect.Width - 2 * ctx.PaddingX ), Math.Max( 0, cellRect.Height - 2 * ctx.PaddingY ) );
        // Empty text or a zero-width inner rect skips measuring; the origin is the inner left edge
        // whatever the alignment.
        if ( string.IsNullOrEmpty( text ) || inner.Width <= 0 )
        {
            textOriginX = inner.X;
            return true;
        }
        var sz    = grid.TextCache.Measure( text, typeface, fontSize, false, double.PositiveInfinity );
        // The text width is capped at the inner width, so overflowing text starts at the inner
        // left edge even when aligned center or right.
        var clipW = Math.Min( sz.Width, inner.Width );
        double left = hAlign switch
        {
            HAlign.Center => inner.X + (inner.Width - clipW) / 2.0,
            HAlign.Right  => inner.X + inner.Width - clipW,
            _             => inner.X,
        };
        textOriginX = left;
        return true;
    }

    /// <summary>Among the view rows between <paramref name="rowA"/> and <paramref name="rowB"/> (clamped to the grid),
    /// the one whose display text in column <paramref name="col"/> is longest; the first such row wins ties.</summary>
    public static int RowWithLongestText(GridControl grid, int col, int rowA, int rowB)
    {
        var low = Math.Min( rowA, rowB );
        var high = Math.Max( rowA, rowB );
        low  = Math.Clamp( low,  0, Math.Max( 0, grid.Model.RowCount - 1 ) );
        high = Math.Clamp( high, 0, Math.Max( 0, grid.Model.RowCount - 1 ) );
        int anchor = low;
        // Starting at -1 lets the first row win even when every row is empty, and the strict
        // greater-than keeps the first row on ties.
        int rowLength = -1;
        for ( int vi = low; vi <= high; vi++ )
        {
            var s = DisplayText( grid, vi, col );
            if ( s.Length > rowLength ) { rowLength = s.Length; anchor = vi; }
        }
        return anchor;
    }

    /// <summary>How many TRAILING glyphs the cell’s ‘pixels’-wide strip covers: walks the suffix of the cell string
    /// glyph by glyph (measurement-derived, so kerning is honoured) until the strip is covered,
    /// return 0 for an empty cell.</summary>
    public static int TrailingCharCount(GridControl grid, int viewRow, int col, double pixels)
    {
        if ( pixels <= 0 ) { return 0; }
        if ( !TryGetLayout(grid, viewRow, col, out var text, out var typeface, out var fontSize,
                out _, out _, out _, out _) )
        {
            return 0;
        }
        if ( text.Length == 0 ) { return 0; }
        double prev = 0;
        var tc = grid.TextCache;
        for ( int n = 1; n <= text.Length; n++ )
        {
            // Each suffix is measured whole rather than by summing glyph widths, so kerning
            // between glyphs is included; this costs about length squared over 2 measured
            // characters.
            double cur = tc.Measure(text.Substring(text.Length - n), typeface, fontSize, false,
                double.PositiveInfinity ).Width;
            if ( pixels <= cur )
            {
                // ‘pixels’ lies inside the n-th glyph from the right — decide edge-proximity to it.
                double mid = (prev + cur) * 0.5;
                // Snapping at the glyph midpoint: with suffix widths 10 then 18 and 15 pixels, mid
                // is 14, so 2 glyphs count.
                return pixels >= mid ? n : n - 1;
            }
            prev = cur;
        }
        return text.Length;
    }

    /// <summary>Character index (0..len) nearest the logical-space x; picks the glyph boundary a click sits in
    /// or next to — a click on a glyph's right half puts the cursor after that glyph. Measured with the same
    /// cache the renderer uses.</summary>
    public static int CharIndexAtX(GridControl grid, int viewRow, int col, double logicalX)
    {
        if ( !TryGetLayout(grid, viewRow, col, out var text, out var typeface, out var fontSize,
                out _, out _, out var textOriginX, out _) )
        {
            return 0;
        }
        if ( text.Length == 0 ) { return 0; }
        var tc = grid.TextCache;
        var relX = logicalX - textOriginX;
        // A click left of the text origin puts the index at 0, matching clicks in the padding or
        // alignment gap.
        if ( relX <= 0 ) { return 0; }
        double prev = 0;
        for ( int n = 1; n <= text.Length; n++ )
        {
            var cur = tc.Measure(text.Substring(0, n), typeface, fontSize, false, double.PositiveInfinity ).Width;
            // A click on the right half of a glyph puts the index after it; widths 0 to 8 with
            // relX 5 gives mid 4 and index 1.
            if ( relX <= cur ) { var mid = (prev + cur) * 0.5; return relX >= mid ? n : n - 1; }
            prev = cur;
        }
        return text.Length;
    }

    /// <summary>X (logical) of a character boundary — the left edge of glyph <paramref name="charIndex"/>.
    /// 0 when the cell is out of range.</summary>
    public static double XAtCharIndex(GridControl grid, int viewRow, int col, int charIndex)
    {
        if ( !TryGetLayout(grid, viewRow, col, out var text, out var typeface, out var fontSize,
                out _, out _, out var textOriginX, out _) )
        {
            return 0d;
        }
        int c = Math.Clamp(charIndex, 0, text.Length);
        return c == 0 ? textOriginX : textOriginX + grid.TextCache.Measure(text.Substring(0, c), typeface, fontSize,
            false, double.PositiveInfinity ).Width;
    }

    /// <summary>Pixel rect of the glyph span [<paramref name="startChar"/>..<paramref name="endChar"/>), or null for
    /// empty/degenerate spans. At least one pixel wide; vertically it covers the cell's padded inner rect, or the
    /// whole cell when the inner rect is shorter than two pixels.</summary>
    public static System.Windows.Rect? HighlightRect(GridControl grid, int viewRow, int col,
        int startChar, int endChar)
    {
        if ( !TryGetLayout(grid, viewRow, col, out var text, out var typeface, out var fontSize,
                out var cell, out var inner, out var textOriginX, out _) )
        {
            return null;
        }
        if ( text.Length == 0 || endChar <= startChar ) { return null; }
        int a = Math.Clamp( startChar, 0, text.Length );
        int b = Math.Clamp( endChar,   0, text.Length );
        if ( b <= a ) { return null; }
        var tc  = grid.TextCache;
        var x0  = textOriginX + (a == 0 ? 0d : tc.Measure(text.Substring(0, a), typeface, fontSize, false,
            double.PositiveInfinity ).Width);
        var x1  = textOriginX + tc.Measure(text.Substring(0, b), typeface, fontSize, false,
            double.PositiveInfinity ).Width;
        // A span whose glyphs measure under a pixel, such as a space, still gets a visible
        // one-pixel highlight.
        if ( x1 - x0 < 1 ) { x1 = x0 + 1; }
        var top = inner.Y;
        var h   = Math.Max( 1, inner.Height );
        // With very tight padding the inner rect is near zero height, so the highlight falls back
        // to the full cell height.
        if ( h < 2 ) { top = cell.Y; h = cell.Height; }
        return new System.Windows.Rect( x0, top, x1 - x0, h );
    }

    /// <summary>Selected glyphs, one line per view row the selection covers — the Ctrl+C clipboard shape.</summary>
    public static string BuildClipboardText(GridControl grid, TextBlockSelection sel)
    {
        var sb = new StringBuilder();
        for ( int vi = sel.TopRow; vi <= sel.BottomRow; vi++ )
        {
            // Line breaks go only between rows, so the clipboard text has no trailing newline and
            // a single row copies with no line break.
            if ( vi > sel.TopRow ) { sb.AppendLine(); }
            var display = DisplayText(grid, vi, sel.Column);
            // Each row's span is mapped against that row's own text, so a right-anchored selection
            // takes the same trailing run from texts of different lengths.
            sb.Append(sel.Extract(display));
        }
        return sb.ToString();
    }
}
