/*
 * Feeds spreadsheet rich text to the WPF TextFormatter. TextFormatRunProperties turns a
 * spreadsheet TextFormat into WPF run properties: typeface, em size at a zoom, decorations, brush,
 * outline pen and super/subscript alignment. TextFormatTextSource walks a TextDocument's
 * paragraphs and formatted runs and returns one TextRun per request, caching run properties in
 * each format's Tag; in East Asian vertical text it turns CJK characters into rotated embedded
 * objects. TextRunTextSource serves a single prebuilt run, and TextLineBreaker splits a raw
 * character buffer into lines at '\n' and then into column-sized pieces, keeping its position
 * between calls.
 */
namespace GrapeCity.Windows.Media.TextFormatting
{
    using GrapeCity.Drawing;
    using GrapeCity.Spreadsheet;
    using GrapeCity.Wpf.SpreadSheet;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    using System.Runtime.CompilerServices;
    using Brush = System.Windows.Media.Brush;
    using Pen = System.Windows.Media.Pen;
    using Rect = System.Windows.Rect;
    using Point = System.Windows.Point;
    using Size = System.Windows.Size;

    /// <summary>
    /// Run properties built from a TextFormat at a given zoom. After construction, the code here
    /// changes only the em size, the foreground brush and the Pen field.
    /// </summary>
    internal sealed class TextFormatRunProperties : TextRunProperties
    {
        private Typeface _typeface;
        private double _emSize;
        private double _emHintingSize;
        private TextDecorationCollection _textDecorations;
        private Brush _foregroundBrush;
        /// <summary>
        /// Outline pen built from the format's stroke; it stays null when the format has no stroke.
        /// </summary>
        internal Pen Pen;
        private BaselineAlignment _baselineAlignment;
        private CultureInfo _culture;
        private TextRunTypographyProperties _textRunTypographyProperties;

        /// <summary>
        /// Used only by Clone, which sets every field itself.
        /// </summary>
        private TextFormatRunProperties() { }


        public TextFormatRunProperties(BelnoRex spread, TextFormat font, double textZoom)
        {
            // PixelsPerDip lets the formatter and FormattedText lay glyphs out for the DPI the
            // spread is shown at.
            var dpiInfo = VisualTreeHelper.GetDpi(spread);
            PixelsPerDip = dpiInfo.PixelsPerDip;

            var book = spread.WorkbookInternal;
            _culture = book.WorkbookSet.Culture;

            // If the resolved font is not available, the name is taken from the normal style's
            // font after Fallback. Only the name is replaced, so bold, italic and size still come
            // from this format.
            string fontName = font.GetRenderFontName(spread.WorkbookInternal, out var themeFont);
            if (!spread.SharedObjects.IsFontExisted(fontName))
            {
                var normalStyle = spread.WorkbookInternal.Styles.NormalStyle;
                var font2 = normalStyle.Font;
                font2 = font2.Fallback();
                fontName = font2.Name;
            }

            // A positive baseline is treated as superscript and a negative one as subscript. The
            // run is aligned to the text top or bottom and drawn at 70% size: 11 pt at zoom 1
            // becomes 11 × 0.7 × 96 / 72 ≈ 10.27 px instead of 14.67 px.
            double baseline = font.Baseline;
            if (baseline > 0)
            {
                _baselineAlignment = BaselineAlignment.TextTop;
                textZoom = textZoom * 0.7;
            }
            else if (baseline < 0)
            {
                _baselineAlignment = BaselineAlignment.TextBottom;
                textZoom = textZoom * 0.7;
            }
            else
            {
                _baselineAlignment = BaselineAlignment.Baseline;
            }

            _typeface = new Typeface(
                new FontFamily(fontName),
                font.Italic ? FontStyles.Italic : FontStyles.Normal,
                font.Bold ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
            // Converts points to device-independent pixels (96 per inch, 72 points per inch) at a
            // zoom that already includes the 0.7 factor. Hinting and rendering sizes start equal;
            // SetFontRenderingEmSize later changes only the rendering size.
            _emHintingSize = _emSize = font.FontSize * textZoom * 96.0 / 72.0;
            // Passing the scaled zoom keeps the underline sized to the smaller glyphs.
            _textDecorations = GetTextDecorationCollection(spread, _typeface, font, textZoom);
            _foregroundBrush = BrushToBrushConverter.GetBrush(spread, font.Fill, new Size(), 1.0);
            var stroke = font.Stroke;
            // When a stroke exists, a missing fill becomes Transparent, so the run still has a
            // foreground brush while its outline comes from Pen.
            if (stroke != null)
            {
                this.Pen = DrawingHelper.GetPen(spread, stroke);
                if (_foregroundBrush == null)
                {
                    _foregroundBrush = Brushes.Transparent;
                }
            }
        }

        public override BaselineAlignment BaselineAlignment
        {
            get { return _baselineAlignment; }
        }

        /// <summary>
        /// Maps the format's underline and strike settings to a WPF decoration collection, or
        /// returns null when neither is set. A double underline comes from SharedObjects, sized to
        /// the typeface and em size, and is null when spread is null. Every other non-None
        /// underline becomes the built-in single underline. A strike on its own is the built-in
        /// strikethrough; together with an underline, both go into a new frozen collection.
        /// </summary>
        internal static TextDecorationCollection GetTextDecorationCollection(
            BelnoRex spread,
            Typeface typeface,
            TextFormat font,
            double textZoom)
        {
            TextDecorationCollection textDecorations = null;
            // Same points-to-pixels formula as the constructor, applied to the zoom this method
            // receives.
            double emSize = font.FontSize * textZoom * 96.0 / 72.0;
            switch (font.Underline)
            {
                case TextUnderline.None:
                    break;

                case TextUnderline.Double:

                    // A null typeface is rebuilt from font.FontName directly, without the
                    // existence check and fallback the constructor does.
                    if (typeface == null)
                    {
                        typeface = new Typeface(
                            new FontFamily(font.FontName),
                            font.Italic ? FontStyles.Italic : FontStyles.Normal,
                            font.Bold ? FontWeights.Bold : FontWeights.Normal,
                            FontStretches.Normal);
                    }
                    textDecorations = spread?.SharedObjects.GetUnderlineDouble(typeface, emSize);
                    break;

                default:
                    textDecorations = System.Windows.TextDecorations.Underline;
                    break;
            }

            if (font.Strike != TextStrike.None)
            {
                if (textDecorations != null)
                {
                    // The underline decorations are copied into a new collection, so the existing
                    // collection is not modified. Freeze then makes the combined collection
                    // read-only.
                    TextDecorationCollection decorations = new TextDecorationCollection();
                    decorations.Add(textDecorations);
                    decorations.Add(System.Windows.TextDecorations.Strikethrough);
                    decorations.Freeze();
                    textDecorations = decorations;
                }
                else
                {
                    textDecorations = System.Windows.TextDecorations.Strikethrough;
                }
            }

            return textDecorations;
        }


        /// <summary>
        /// Shallow copy: typeface, brush, pen and decorations are shared with the original.
        /// GetTextFormatRunProperties uses it so that shrinking the em size for small caps does not
        /// alter an instance cached in a format's Tag.
        /// </summary>
        public TextFormatRunProperties Clone()
        {
            TextFormatRunProperties cloned = new TextFormatRunProperties();
            cloned._typeface = this._typeface;
            cloned._emHintingSize = this._emHintingSize;
            cloned._emSize = this._emSize;
            cloned._textDecorations = this._textDecorations;
            cloned._foregroundBrush = this._foregroundBrush;
            cloned._baselineAlignment = this._baselineAlignment;
            cloned._culture = this._culture;
            cloned._textRunTypographyProperties = this._textRunTypographyProperties;
            cloned.PixelsPerDip = this.PixelsPerDip;
            cloned.Pen = this.Pen;
            return cloned;
        }

        public override Typeface Typeface
        {
            get { return _typeface; }
        }

        public override double FontRenderingEmSize
        {
            get { return _emSize; }
        }

        /// <summary>
        /// Changes only the rendering size; FontHintingEmSize keeps its value from construction.
        /// </summary>
        internal void SetFontRenderingEmSize(double emSize)
        {
            this._emSize = emSize;
        }

        public override double FontHintingEmSize
        {
            get { return _emHintingSize; }
        }

        public override TextDecorationCollection TextDecorations
        {
            get { return _textDecorations; }
        }

        public override Brush ForegroundBrush
        {
            get { return _foregroundBrush; }
        }

        /// <summary>
        /// Instances cached in a format's Tag are returned for every run using that format, so a
        /// brush set here reaches all of those runs.
        /// </summary>
        internal void SetForegroundBrush(Brush foregroundBrush)
        {
            _foregroundBrush = foregroundBrush;
        }

        /// <summary>
        /// Runs built here never get a background, text effects or number substitution.
        /// </summary>
        public override Brush BackgroundBrush
        {
            get { return null; }
        }

        public override CultureInfo CultureInfo
        {
            get { return _culture; }
        }

        public override TextRunTypographyProperties TypographyProperties
        {
            get { return _textRunTypographyProperties; }
        }

        public override TextEffectCollection TextEffects
        {
            get { return null; }
        }

        public override NumberSubstitution NumberSubstitution
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Text source over a TextDocument for the WPF TextFormatter. It keeps state between GetTextRun
    /// calls: a merged paragraph default format and a pending end-of-paragraph marker. The results
    /// therefore depend on the order of requests.
    /// </summary>
    internal sealed class TextFormatTextSource : TextSource
    {
        private TextDocument _txDoc;
        private TextFormat _defaultFormat;
        private BelnoRex _spread;
        private double _textZoom;
        /// <summary>
        /// These two fields are set when a run reaching a paragraph's last character is returned. A
        /// later request at exactly that index, when it is a paragraph start, gets a
        /// TextEndOfParagraph instead of text.
        /// </summary>
        private int _endParaIndex;
        private bool _indicateEndPara;
        private TextFormat _paraTextFormat;

        public TextFormatTextSource(BelnoRex spread, TextDocument txDoc, TextFormat defaultFormat, double textZoom)
        {
            _spread = spread;
            _txDoc = txDoc;
            _defaultFormat = defaultFormat;
            _textZoom = textZoom;
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
        {
            throw new NotImplementedException();
        }

        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns run properties for runFormat, merged with defaultFormat when one is given. A
        /// TextFormatRunProperties already in the Tag is reused. An empty Tag receives the new
        /// instance when cacheable. A Tag holding anything else is left alone, and a fresh instance
        /// is built on every call. Small caps then get a copy at 80% em size, so 14.67 px becomes
        /// about 11.73 px.
        /// </summary>
        private TextFormatRunProperties GetTextFormatRunProperties(TextFormat runFormat, TextFormat defaultFormat, bool cacheable)
        {
            TextFormatRunProperties runProp;
            object tag = runFormat.Tag;
            if (tag != null)
            {
                if (!(tag is TextFormatRunProperties cache))
                {
                    if (defaultFormat != null)
                    {
                        // Cloning before Merge keeps the caller's format from being modified.
                        runFormat = runFormat.Clone(true);
                        runFormat.Merge(defaultFormat);
                    }
                    runProp = new TextFormatRunProperties(_spread, runFormat, _textZoom);
                }
                else
                {
                    runProp = cache;
                }
            }
            else
            {
                if (defaultFormat != null)
                {
                    runFormat = runFormat.Clone(true);
                    runFormat.Merge(defaultFormat);
                }
                runProp = new TextFormatRunProperties(_spread, runFormat, _textZoom);
                if (cacheable)
                {
                    // The Tag is set on runFormat as it stands here, which is the merged copy when
                    // defaultFormat was given.
                    runFormat.Tag = runProp;
                }
            }

            var caps = runFormat.Capitalization;
            switch(caps)
            {
                case TextCaps.SmallCaps:
                // Shrinking a copy of a cached instance keeps the 0.8 factor from compounding on
                // every later lookup of the same format.
                if (runFormat.Tag == runProp)
                {
                    runProp = runProp.Clone();
                }
                var size = runProp.FontRenderingEmSize;
                runProp.SetFontRenderingEmSize(size * 0.8);
                break;
            }

            return runProp;
        }

        /// <summary>
        /// Finds the paragraph containing the requested index, then the formatted run covering it.
        /// It returns text from that index to the end of that run, to the start of the next run, or
        /// to the paragraph end. An index at or past the text length, or one left uncovered after
        /// the paragraph scan, gets a TextEndOfParagraph of length 1.
        /// </summary>
        public override TextRun GetTextRun(int textSourceCharacterIndex)
        {
            var txDoc = _txDoc;
            var text = txDoc.Text;
            int len = text.Length;
            if (textSourceCharacterIndex < len)
            {
                // Only East Asian vertical text takes the CJK splitting path in the private
                // GetTextRun overload.
                bool isEaVertical = txDoc.BodyProperties != null && (VerticalTextType)txDoc.BodyProperties.VerticalText == VerticalTextType.EAVertical;
                for (int i = 0, count = txDoc.ParagraphCount; i < count; i++)
                {
                    var para = txDoc[i];
                    var defaultFormat = _paraTextFormat;
                    if (defaultFormat == null)
                    {
                        // The paragraph default merged with the source-wide default; run formats
                        // are merged over this.
                        _paraTextFormat = defaultFormat = TextFormat.Merge(para.DefaultFormat, _defaultFormat);
                    }
                    int index = para.Start;
                    int length = para.Length;
                    int endIndex = index + length;
                    if (textSourceCharacterIndex >= index && textSourceCharacterIndex < endIndex)
                    {
                        // end para run
                        if (_indicateEndPara && textSourceCharacterIndex == index && textSourceCharacterIndex == _endParaIndex)
                        {
                            // Clearing the flag first means the marker is returned once per
                            // paragraph end.
                            _indicateEndPara = false;
                            return new TextEndOfParagraph(1);
                        }
                        // normal run
                        int runCount = para.TextRunCount;
                        // A paragraph without formatted runs is returned from the requested index
                        // to its end in the default format. For a paragraph starting at 10 with
                        // length 5, a request at 12 gets characters 12 to 14.
                        if (runCount == 0)
                        {
                            // empty para or empty string
                            if (index < textSourceCharacterIndex)
                            {
                                index = textSourceCharacterIndex;
                            }
                            return GetTextRun(isEaVertical, text, index, endIndex - index, GetTextFormatRunProperties(defaultFormat, null, true));
                        }
                        else
                        {
                            // start tracks the first character not covered by a run that ended
                            // before the request.
                            int start = Math.Max(index, textSourceCharacterIndex);
                            for (int j = 0; j < runCount; j++)
                            {
                                var runFormat = para.GetRun(j, out var runStart, out var runEnd);
                                // The request falls in an unformatted gap before run j, so
                                // default-format text is returned from start up to the run's first
                                // character. runEnd is inclusive, as the lengths below show.
                                if (textSourceCharacterIndex < runStart)
                                {
                                    return GetTextRun(isEaVertical, text, start, runStart - start, GetTextFormatRunProperties(defaultFormat, null, true));
                                }
                                else if (textSourceCharacterIndex >= runStart && textSourceCharacterIndex <= runEnd)
                                {
                                    // This run reaches the paragraph's last character, so the
                                    // end-of-paragraph marker is armed at endIndex. For a
                                    // paragraph 0 to 9 (endIndex 10) and a run 5 to 9, the test is
                                    // 9 + 1 == 10.
                                    if (runEnd + 1 == endIndex)
                                    {
                                        _indicateEndPara = true;
                                        _endParaIndex = endIndex;
                                    }
                                    // parafont merge with paraformat
                                    var rp = GetTextFormatRunProperties(runFormat, defaultFormat, true);
                                    // All-caps and small-caps runs are upper-cased with the
                                    // workbook culture and returned as a new string, so they skip
                                    // the vertical CJK splitting. Small caps also carry the
                                    // reduced em size from GetTextFormatRunProperties.
                                    switch (runFormat.Capitalization)
                                    {
                                        case TextCaps.SmallCaps:
                                        case TextCaps.AllCaps:
                                            // Takes text from the request through the inclusive
                                            // runEnd: a request at 3 in a run ending at 7 takes 5
                                            // characters.
                                            var word = text.Substring(textSourceCharacterIndex, runEnd - textSourceCharacterIndex + 1);
                                            var wordUpper = word.ToUpper(_spread.WorkbookInternal.WorkbookSet.Culture);
                                            return new TextCharacters(wordUpper, rp);
                                        default:
                                            return GetTextRun(isEaVertical, text, textSourceCharacterIndex, runEnd - textSourceCharacterIndex + 1, rp);
                                    }
                                }
                                else
                                {
                                    // Run j ends before the request, so uncovered text can only
                                    // begin after it.
                                    if (start <= runEnd) start = runEnd + 1;
                                }
                            }

                            // Every run ended before the request and nothing is left in the
                            // paragraph, so control falls through to the end-of-paragraph result.
                            if (start >= endIndex)
                            {
                                break;
                            }
                            if (start < textSourceCharacterIndex)
                            {
                                start = textSourceCharacterIndex;
                            }
                            // Trailing unformatted text after the last run, from the request or
                            // the first uncovered character to the paragraph end, in the default
                            // format.
                            return GetTextRun(isEaVertical, text, start, endIndex - start, GetTextFormatRunProperties(defaultFormat, null, true));
                        }
                    }
                }
            }
            return new TextEndOfParagraph(1);
        }

        /// <summary>
        /// In East Asian vertical text, a character for which CoreRT.IsCJKText reports true becomes
        /// a one-character rotated object. Otherwise the run stops before the next such character,
        /// up to length. If only start+2 reports true, a length of 5 returns 2 characters, and the
        /// next request at start+2 gets the rotated object.
        /// </summary>
        TextRun GetTextRun(bool isEaVertical, string text, int startIndex, int length, TextFormatRunProperties runProperties)
        {
            if (isEaVertical)
            {
                var isCJK = CoreRT.IsCJKText(text, startIndex);
                if (isCJK)
                {
                    return new RotateTextEmbeddedObject(text.Substring(startIndex, 1), runProperties);
                }
                else
                {
                    int j = 1;
                    for (int i = 1; i < length; i++)
                    {
                        if (CoreRT.IsCJKText(text, startIndex + i))
                        {
                            break;
                        }
                        else
                        {
                            j++;
                        }
                    }
                    return new TextCharacters(text, startIndex, j, runProperties);
                }
            }
            return new TextCharacters(text, startIndex, length, runProperties);
        }

        /// <summary>
        /// Text laid out with its width and height swapped and drawn rotated -90 degrees about its
        /// origin.
        /// </summary>
        private class RotateTextEmbeddedObject : TextEmbeddedObject
        {
            TextFormatRunProperties _runProperties;
            string _text;
            FormattedText _formattedText;

            public RotateTextEmbeddedObject(string text, TextFormatRunProperties runProp)
            {
                _runProperties = runProp;
                _text = text;
            }

            public RotateTextEmbeddedObject() { }

            public override LineBreakCondition BreakBefore => LineBreakCondition.BreakAlways;

            public override LineBreakCondition BreakAfter => LineBreakCondition.BreakAlways;

            public override bool HasFixedSize => true;

            public override CharacterBufferReference CharacterBufferReference => throw new NotImplementedException();

            public override int Length => _text.Length;

            public override TextRunProperties Properties => _runProperties;

            public override Rect ComputeBoundingBox(bool rightToLeft, bool sideways)
            {
                // The FormattedText is built on first use and kept. The box is its height by its
                // width, matching the rotation in Draw.
                var f = _formattedText ?? (_formattedText = new FormattedText(_text, _runProperties.CultureInfo, FlowDirection.LeftToRight, _runProperties.Typeface, _runProperties.FontRenderingEmSize, _runProperties.ForegroundBrush, _runProperties.PixelsPerDip));
                return new Rect(new Size(f.Height, f.Width));
            }

            /// <summary>
            /// Draw reads _formattedText without creating it, so it depends on Format or
            /// ComputeBoundingBox having run on this instance. The drawing point is shifted by half
            /// the difference between the text's width and height.
            /// </summary>
            public override void Draw(DrawingContext drawingContext, Point origin, bool rightToLeft, bool sideways)
            {
                drawingContext.PushTransform(new RotateTransform(-90, origin.X, origin.Y));
                drawingContext.DrawText(_formattedText, new Point(origin.X + (_formattedText.Width - _formattedText.Height) / 2, origin.Y));
                drawingContext.Pop();
            }

            /// <summary>
            /// Reports the text height as the object's width and the text width as its height, with
            /// the unrotated baseline.
            /// </summary>
            public override TextEmbeddedObjectMetrics Format(double remainingParagraphWidth)
            {
                var f = _formattedText ?? (_formattedText = new FormattedText(_text, _runProperties.CultureInfo, FlowDirection.LeftToRight, _runProperties.Typeface, _runProperties.FontRenderingEmSize, _runProperties.ForegroundBrush, _runProperties.PixelsPerDip));
                return new TextEmbeddedObjectMetrics(f.Height, f.Width, f.Baseline);
            }
        }
    }

    /// <summary>
    /// Any index below the run's length gets the same whole run, whatever the index; from the
    /// length on, the result is a TextEndOfParagraph of length 1. With the parameterless
    /// constructor, TextRun must be assigned before GetTextRun is called.
    /// </summary>
    internal sealed class TextRunTextSource : TextSource
    {
        internal TextRun TextRun;

        public TextRunTextSource() { }

        public TextRunTextSource(TextRun textRun)
        {
            this.TextRun = textRun;
        }

        public override TextSpan<CultureSpecificCharacterBufferRange> GetPrecedingText(int textSourceCharacterIndexLimit)
        {
            throw new NotImplementedException();
        }

        public override int GetTextEffectCharacterIndexFromTextSourceCharacterIndex(int textSourceCharacterIndex)
        {
            throw new NotImplementedException();
        }

        public override TextRun GetTextRun(int textSourceCharacterIndex)
        {
            if (textSourceCharacterIndex >= this.TextRun.Length)
            {
                return new TextEndOfParagraph(1);
            }
            return TextRun;
        }
    }

    /// <summary>
    /// Walks a character buffer through a raw pointer, so that memory must stay valid and unchanged
    /// while the breaker is used. It first splits the buffer into lines at '\n', built lazily on
    /// first use, with separators trimmed from both ends of every line but the last. It then splits
    /// lines into column-sized pieces. Being a struct, each copy advances its own cursor.
    /// </summary>
    internal struct TextLineBreaker
    {
        unsafe char* _textPtr;
        int _length;
        int _currentIndex;
        int _lineCount;
        Chunk[] _chunks;
        bool _singleLine;
        bool _preventTrimming;

        /// <summary>
        /// _lineCount of -1 marks the line table as not built yet.
        /// </summary>
        public unsafe TextLineBreaker(char* textPtr, int length, bool singleLine, bool preventTrimming)
        {
            _textPtr = textPtr;
            _length = length;
            _currentIndex = 0;
            _lineCount = -1;
            _chunks = null;
            _singleLine = singleLine;
            _preventTrimming = preventTrimming;
        }

        /// <summary>
        /// Tests the category's bit against a mask of spaces, line and paragraph separators,
        /// control and format characters, connector, dash, bracket and quote punctuation, and math,
        /// currency, modifier and other symbols. OtherPunctuation is in the mask but excluded by
        /// the final test, so characters such as '.' and ',' count as word characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsWordSeparator(System.Globalization.UnicodeCategory category)
        {
            return ((1 << (int)category) & ((1 << (int)System.Globalization.UnicodeCategory.SpaceSeparator)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.LineSeparator)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.ParagraphSeparator)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.Control)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.Format)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.ConnectorPunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.DashPunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.OpenPunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.ClosePunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.InitialQuotePunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.FinalQuotePunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.OtherPunctuation)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.MathSymbol)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.CurrencySymbol)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.ModifierSymbol)
                                                    | (1 << (int)System.Globalization.UnicodeCategory.OtherSymbol))) > 0
                                            && category != System.Globalization.UnicodeCategory.OtherPunctuation;
        }

        public int GetLineLength(int index)
        {
            // Index2 of a chunk is the line's length. _chunks exists only after GetLinesCount or
            // MoveToNextLine has built it.
            return _chunks[index].Index2;
        }

        unsafe int BuildLines()
        {
            // In single-line mode the whole buffer is one untrimmed line. Otherwise each '\n' ends
            // a line; the range first includes the '\n' or the '\r' before it, and since both are
            // control characters, trimming removes them. The text ab\r\ncd gives the lines (0,2)
            // and (4,2).
            if (_singleLine)
            {
                _chunks = new Chunk[] { new Chunk(0, _length) };
                return _lineCount = 1;
            }

            List<Chunk> lines = new List<Chunk>(0);
            var textPtr = _textPtr;
            var cells = _length;
            int start = -1;
            int next = CoreRT.IndexOf(textPtr, '\n', 0, cells);
            while (next >= 0)
            {
                int startIndex = start + 1;
                int endIndex = (next > 0 && textPtr[next - 1] == '\r') ? next - 1 : next;
                // remove cells of separator at the beginning of a line.
                while (startIndex <= endIndex && IsWordSeparator(Char.GetUnicodeCategory(textPtr[startIndex])))
                {
                    startIndex++;
                }

                // blank line.
                if (startIndex > endIndex)
                {
                    // A line of only separators is stored with length 0. A buffer holding just
                    // '\n' gives the single line (0,0).
                    lines.Add(new Chunk(endIndex, 0));
                }
                else
                {
                    // remove cells of separator at the end of a line.
                    while (endIndex >= startIndex && IsWordSeparator(Char.GetUnicodeCategory(textPtr[endIndex])))
                    {
                        endIndex--;
                    }

                    if (startIndex > endIndex)
                        lines.Add(new Chunk(startIndex, 0));
                    else
                        lines.Add(new Chunk(startIndex, endIndex - startIndex + 1));
                }
                start = next;
                // A '\n' as the last character ends the scan without adding an empty line after
                // it.
                if ((next = next + 1) == cells)
                    break;
                next = CoreRT.IndexOf(textPtr, '\n', next, cells - next);
            }
            // Text after the last '\n', or all of it when there is none, becomes the final line
            // without separator trimming. Nothing is added when the buffer ends in '\n'.
            if (start != cells - 1)
            {
                int startIndex = start + 1;
                int length = cells - startIndex;
                lines.Add(new Chunk(startIndex, length));
            }
            _chunks = lines.ToArray();
            return _lineCount = _chunks.Length;
        }

        public int GetLinesCount()
        {
            var lineCount = _lineCount;
            if (lineCount == -1)
            {
                // The line table is built on the first call and reused afterwards.
                return BuildLines();
            }
            return lineCount;
        }

        /// <summary>
        /// Returns the next line's start and length and advances the cursor. After the last line it
        /// returns -1 with length 0 on every call.
        /// </summary>
        public int MoveToNextLine(out int lineLength)
        {
            var lineCount = _lineCount;
            if (lineCount == -1)
            {
                lineCount = BuildLines();
            }
            var currentIndex = _currentIndex;
            if (currentIndex == lineCount)
            {
                lineLength = 0;
                return -1;
            }
            _currentIndex = currentIndex + 1;
            var chunk = _chunks[currentIndex];
            lineLength = chunk.Index2;
            return chunk.Index;
        }

        /// <summary>
        /// Takes one column of at most charsPerColumn characters from the line at start. It returns
        /// where the next column begins and sets breakLength to the characters kept. Unless
        /// trimming is prevented, start moves past leading spaces and trailing spaces are left out
        /// of breakLength. A column that would end inside a word ends before the last separator
        /// found by scanning back; if there is none, the word is cut.
        /// </summary>
        public unsafe int MoveToNextBreakInLineVertical(char* currentTextPtr, ref int start, int charsPerColumn, int lineLength, out int breakLength)
        {

            bool lastCharIsSpace = false;
            int lineStart = start;
            int lineEnd = lineStart + lineLength;

            int end;
            if (charsPerColumn >= lineLength)
            {
                // The rest of the line fits in one column.
                charsPerColumn = lineLength;
                end = lineStart + lineLength - 1;
            }
            else
            {
                end = lineStart + charsPerColumn - 1;
                // The character just after the column is a separator, so the full column is kept
                // and the next column starts past that separator. For ab cd with 2 per column,
                // breakLength is 2 and the result is 3.
                if (IsWordSeparator(Char.GetUnicodeCategory(currentTextPtr[end + 1])))
                {
                    lastCharIsSpace = true;
                }
                else if ((end > lineStart) && IsWordSeparator(Char.GetUnicodeCategory(currentTextPtr[end])))
                {
                    // The column ends on separators, so it backs off over them. For ab cd with 3
                    // per column it ends at 'b' and returns 2, so the next column starts on the
                    // space, which left trimming skips unless trimming is prevented.
                    while (--end > lineStart && IsWordSeparator(Char.GetUnicodeCategory(currentTextPtr[end])))
                        ;
                }
                else if (end > lineStart)
                {
                    // do trimming.
                    if ((end + 1) >= lineEnd || IsWordSeparator(Char.GetUnicodeCategory(currentTextPtr[end])) || IsWordSeparator(Char.GetUnicodeCategory(currentTextPtr[end + 1])))
                    {
                        // do nothing
                    }
                    else
                    {
                        // Scans back for a separator inside the column. For abc de with 5 per
                        // column, the space at 3 is found, so the column is abc (breakLength 3)
                        // and the next one starts at 4.
                        int idx = end;
                        while (--idx > lineStart)
                        {
                            if (IsWordSeparator(Char.GetUnicodeCategory(currentTextPtr[idx])))
                            {
                                break;
                            }
                        }
                        if (idx > lineStart)
                        {
                            end = idx - 1;
                            lastCharIsSpace = true;
                        }
                        else
                        {
                            // No separator in the column: the word is cut at the column size,
                            // bypassing the trimming below.
                            breakLength = end - lineStart + 1;
                            return lastCharIsSpace ? end + 2 : end + 1;
                        }
                    }
                }
                else
                {
                    // A column whose end is not past its start (one character when charsPerColumn
                    // is 1) is returned as is.
                    breakLength = end - lineStart + 1;
                    return lastCharIsSpace ? end + 2 : end + 1;
                }
            }

            // Only the ' ' character is trimmed here, not other separators.
            int trimEnd = end;
            if (!_preventTrimming)
            {
                // trim left
                while (start <= end && currentTextPtr[start] == ' ')
                {
                    start++;
                }

                // trim right
                while (trimEnd > start && currentTextPtr[trimEnd] == ' ')
                {
                    trimEnd--;
                }
            }

            breakLength = trimEnd - start + 1;
            // The returned index ignores the trimming, so trimmed spaces are not revisited. Adding
            // 2 also steps over the separator that ended the column.
            return lastCharIsSpace ? end + 2 : end + 1;
        }
    }
}
