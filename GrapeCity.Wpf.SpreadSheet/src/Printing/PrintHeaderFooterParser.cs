/*
 * Turns a header or footer code string into WPF text blocks for the left, center and right
 * sections of one printed page. The base HeaderFooterParser drives the work: it calls
 * OnStartSection before each section's content, then the Append overrides for text, formatting
 * codes, fonts, colors, page numbers and pictures. All of these write into the current section's
 * TextBlock, kept in _textBlock. Font state lives in _font and is reset to the workbook's normal
 * style font at each section start. Consecutive text shares one Run until a formatting change
 * clears _lastRun. Callers read the finished blocks through the three RenderElement properties.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using System.Security;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Spreadsheet.Printing;
using System.Windows.Documents;
using System.Windows.Controls;
using GrapeCity.Spreadsheet.Drawing;

using Image = System.Windows.Controls.Image;
using GrapeCity.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Window = System.Windows.Window;
using GrapeCity.Wpf.SpreadSheet.Helpers;

namespace GrapeCity.Wpf.SpreadSheet.Printing
{
    internal class PrintHeaderFooterParser : HeaderFooterParser
    {
        /// <summary>
        /// The block that Append calls currently write into. It is switched by OnStartSection, so
        /// appending before any section has started has no target.
        /// </summary>
        TextBlock _textBlock;
        TextBlock _leftTextBlock;
        TextBlock _centerTextBlock;
        TextBlock _rightTextBlock;
        /// <summary>
        /// The run that plain text is concatenated into. It is null whenever the next text must
        /// start a new run that picks up the current _font.
        /// </summary>
        Run _lastRun;
        PrintPage _printPage;
        PaintingContext _paintingContext;
        /// <summary>
        /// The font of the workbook's normal style, loaded once on the first Initialize. It is
        /// reapplied at each section start.
        /// </summary>
        Font _normalFont;
        /// <summary>
        /// The formatting applied to the next new run. Codes such as bold and underline toggle its
        /// fields.
        /// </summary>
        Font _font;
        Section _currentSection;
        bool _isHeader;
        int _firstPageNumber;

        public PrintHeaderFooterParser(Workbook workbook, string code, bool isHeader, PrintPage printPage)
            : base(workbook, code)
        {
            _isHeader = isHeader;
            // Page numbers below 1 are clamped, so a setup value of 0 or -3 numbers pages as if
            // starting at 1.
            _firstPageNumber = Math.Max(1, printPage.PageSetup.FirstPageNumber);
            _printPage = printPage;
        }
        /// <summary>
        /// Resetting _font and _lastRun here makes formatting from one section not carry into the
        /// next. On the very first section _normalFont is still unset, so Initialize assigns _font
        /// as well.
        /// </summary>
        protected override void OnStartSection(Section section)
        {
            _font = _normalFont;
            _lastRun = null;
            switch (_currentSection = section)
            {
                case Section.Left:
                    // Each section block is created lazily and reused if the code string names the
                    // same section again, so its inlines accumulate in one block.
                    if (_leftTextBlock == null)
                    {
                        _leftTextBlock = new System.Windows.Controls.TextBlock();
                        Initialize(_leftTextBlock);
                    }
                    _textBlock = _leftTextBlock;
                    break;
                case Section.Center:
                    if (_centerTextBlock == null)
                    {
                        _centerTextBlock = new System.Windows.Controls.TextBlock();
                        Initialize(_centerTextBlock);
                    }
                    _textBlock = _centerTextBlock;
                    break;
                case Section.Right:
                    if (_rightTextBlock == null)
                    {
                        _rightTextBlock = new System.Windows.Controls.TextBlock();
                        Initialize(_rightTextBlock);
                    }
                    _textBlock = _rightTextBlock;
                    break;
            }
        }
        /// <summary>
        /// Runs once per new block. The painting context and normal font are loaded only on the
        /// first call, because the cached _paintingContext is checked first.
        /// </summary>
        private void Initialize(TextBlock textBlock)
        {
            textBlock.Background = Brushes.Transparent;
            textBlock.TextWrapping = TextWrapping.Wrap;

            PaintingContext paintingContext = _paintingContext;
            if (paintingContext == null)
            {
                Workbook workBook = this.Workbook;
                paintingContext = _paintingContext = new PaintingContext(((WpfWorkbook)workBook).Spread, null);
                _normalFont = _font = workBook.Styles.GetNormalStyleRef().Font;
            }
        }
        /// <summary>
        /// Formatting codes mutate _font and clear _lastRun so that later text lands in a new run.
        /// Field codes expand to text through AppendText and may join the current run.
        /// </summary>
        protected override void Append(Codes code)
        {
            switch (code)
            {
                case Codes.Underline:
                    // Underline toggles between Single and None. A Double underline becomes Single
                    // rather than None.
                    if (_font.Underline == UnderlineStyle.Single)
                    {
                        _font.Underline = UnderlineStyle.None;
                    }
                    else
                    {
                        _font.Underline = UnderlineStyle.Single;
                    }
                    _lastRun = null;
                    break;

                case Codes.MergeSuperscript:
                    // Superscript and subscript share VerticalAlign, so turning one on replaces
                    // the other.
                    if (_font.VerticalAlign == VerticalTextAlignment.Superscript)
                    {
                        _font.VerticalAlign = VerticalTextAlignment.None;
                    }
                    else
                    {
                        _font.VerticalAlign = VerticalTextAlignment.Superscript;
                    }
                    _lastRun = null;
                    break;

                case Codes.MergeSubscript:
                    if (_font.VerticalAlign == VerticalTextAlignment.Subscript)
                    {
                        _font.VerticalAlign = VerticalTextAlignment.None;
                    }
                    else
                    {
                        _font.VerticalAlign = VerticalTextAlignment.Subscript;
                    }
                    _lastRun = null;
                    break;
                case Codes.Bold:
                    _font.Bold = !_font.Bold;
                    _lastRun = null;

                    break;
                case Codes.Italic:
                    _font.Italic = !_font.Italic;
                    _lastRun = null;
                    break;

                case Codes.DoubleUnderline:
                    if (_font.Underline == UnderlineStyle.Double)
                    {
                        _font.Underline = UnderlineStyle.None;
                    }
                    else
                    {
                        _font.Underline = UnderlineStyle.Double;
                    }
                    _lastRun = null;
                    break;

                case Codes.Strikethrough:
                    _font.Strikethrough = !_font.Strikethrough;
                    _lastRun = null;
                    break;

                case Codes.Date:
                    AppendText(DateTime.Today);
                    break;

                case Codes.Time:
                    // Only the time of day is passed on. The TimeSpan overload formats it with the
                    // culture's short time pattern.
                    AppendText(DateTime.Now.TimeOfDay);
                    break;

                case Codes.FileName:
                    AppendText(this.Workbook.Name);
                    break;

                case Codes.SheetName:
                    AppendText(_printPage.Worksheet.Name);
                    break;

                // The false flag selects the current page number offset by the first page number
                // rather than the total count.
                case Codes.PageNumber:
                    AppendPageNumber(0, false);
                    break;

                case Codes.AmpersandCode:
                    AppendText("&");
                    break;

                case Codes.TotalsPage:
                    AppendText(_printPage.TotalsPageCount);
                    break;

                // A null or empty workbook path appends nothing. Otherwise a directory separator
                // is added when missing, so the text always ends with one.
                case Codes.FilePath:
                    string fullPath = this.Workbook.Path;
                    if (!string.IsNullOrEmpty(fullPath))
                    {
                        char sep = System.IO.Path.DirectorySeparatorChar;
                        if (fullPath[fullPath.Length - 1] != sep)
                        {
                            fullPath += $"{sep}";
                        }
                        AppendText(fullPath);
                    }
                    break;

                case Codes.Picture:
                    AppendGraphic();
                    break;

                // These codes are accepted and ignored here. Color, font and size changes arrive
                // through the dedicated Append overrides instead.
                case Codes.Color:
                case Codes.FontSize:
                case Codes.FontName:
                case Codes.ModePosition:
                case Codes.StartJustifyMode:
                case Codes.Characters:
                case Codes.ModeKanji:
                case Codes.CloseLinkBrief:
                case Codes.CloseLinkDetails:
                case Codes.LeftMargin:
                case Codes.RightMargin:
                case Codes.TopMargin:
                case Codes.BottomMargin:
                case Codes.StartRightJustifyMode:
                case Codes.StartCenterJustifyMode:
                case Codes.StartLeftJustifyMode:
                case Codes.PageDataByPhysicalPage:
                case Codes.ModeNormal:
                case Codes.PageDataByPhysicalSheet:
                    break;
            }
        }
        /// <summary>
        /// Clearing _lastRun makes text after a picture start a new run placed after the picture,
        /// instead of extending a run before it.
        /// </summary>
        void AppendGraphic()
        {
            AppendGraphicCore();
            _lastRun = null;
        }
        /// <summary>
        /// Returns null with a null graphic when the page has no worksheet paginator. Callers must
        /// test the image before touching the graphic.
        /// </summary>
        protected virtual BitmapImage GetHeaderFooterImage(Section section, bool isHeader, IPageSetup pageSetup, out IGraphic graphic)
        {
            var worksheetPaginator = _printPage._worksheetPaginator;
            if (worksheetPaginator != null)
            {
                return worksheetPaginator.GetHeaderFooterImage(section, isHeader, _printPage._printSheetIndex, _printPage.PageNumber, pageSetup, out graphic);
            }
            else
            {
                graphic = null;
                return null;
            }
        }
        /// <summary>
        /// Builds an Image inside an InlineUIContainer and appends it to the current block. It
        /// applies size, brightness and contrast, and grayscale or black-and-white conversion taken
        /// from the graphic's settings.
        /// </summary>
        protected void AppendGraphicCore()
        {
            BitmapImage bmImage = GetHeaderFooterImage(_currentSection, _isHeader, _printPage.PageSetup, out IGraphic graphic);
            if (bmImage != null)
            {
                var viewBox = new InlineUIContainer();
                Image image = new Image()
                {
                    Source = bmImage,
                };

                FrameworkElement control = image;

                // A positive width and height stretch the image to that size. Otherwise it keeps
                // its natural pixel size.
                if (graphic.Width > 0 && graphic.Height > 0)
                {
                    image.Width = graphic.Width;
                    image.Height = graphic.Height;
                    image.Stretch = System.Windows.Media.Stretch.Fill;
                }
                else
                {
                    image.Stretch = System.Windows.Media.Stretch.None;
                }
                double brightness = graphic.Brightness;
                double contrast = graphic.Contrast;
                // 0.5 is treated as neutral for both values, so the effect is added only when
                // either differs.
                if (brightness != 0.5 || contrast != 0.5)
                {
                    // Maps the value around zero: 0.5 becomes 0, 0.75 becomes 0.5, and 0 becomes
                    // -1.
                    brightness = brightness * 2 - 1;
                    contrast = contrast * 2 - 1;
                    BrightnessContrastEffect effect = new BrightnessContrastEffect(brightness, contrast);
                    image.Effect = effect;
                }

                switch (graphic.ColorType)
                {
                    case PictureColorType.GrayScale:
                        {
                            bool replaced = false;
                            // When printing for real to a device without native color support, the
                            // bitmap pixels are converted directly. In preview, with color
                            // support, or with no paginator, a shader effect is used instead.
                            if (_printPage._worksheetPaginator != null)
                            {
                                var printDocumentPaginator = _printPage._worksheetPaginator._printDocumentPaginator;
                                if (!printDocumentPaginator.SupportNativeColorPrinting && !printDocumentPaginator.InPreview)
                                {
                                    if (image.Source is BitmapSource bmp)
                                    {
                                        image.Source = ColorHelper.GetGrayscaleImage(bmp);
                                        replaced = true;
                                    }
                                }
                            }
                            if (replaced == false)
                            {
                                // A WPF element holds a single Effect. If the brightness and
                                // contrast effect is already set, the image is wrapped in a
                                // presenter that carries the grayscale effect.
                                if (image.Effect == null)
                                {
                                    image.Effect = new GrayscaleEffect();
                                }
                                else
                                {
                                    control = EffectHelper.GetEffectPresenter(image, new GrayscaleEffect());
                                    if (graphic.Width > 0 && graphic.Height > 0)
                                    {
                                        control.Width = graphic.Width;
                                        control.Height = graphic.Height;
                                    }
                                    else
                                    {
                                        // Without a graphic size, the wrapper takes the bitmap's
                                        // pixel dimensions so it does not collapse or stretch.
                                        control.Width = bmImage.PixelWidth;
                                        control.Height = bmImage.PixelHeight;
                                    }
                                }
                            }
                        }
                        break;

                    case PictureColorType.BlackAndWhite:
                        {
                            bool replaced = false;
                            if (_printPage._worksheetPaginator != null)
                            {
                                var printDocumentPaginator = _printPage._worksheetPaginator._printDocumentPaginator;
                                // Same choice as the grayscale case, but the conversion is called
                                // with the black-and-white flag.
                                if (!printDocumentPaginator.SupportNativeColorPrinting && !printDocumentPaginator.InPreview)
                                {
                                    if (image.Source is BitmapSource bmp)
                                    {
                                        image.Source = ColorHelper.GetGrayscaleImage(bmp, true);
                                        replaced = true;
                                    }
                                }
                            }
                            if (replaced == false)
                            {
                                if (image.Effect == null)
                                {
                                    image.Effect = new BlackWhiteEffect();
                                }
                                else
                                {
                                    control = EffectHelper.GetEffectPresenter(image, new BlackWhiteEffect());
                                    if (graphic.Width > 0 && graphic.Height > 0)
                                    {
                                        control.Width = graphic.Width;
                                        control.Height = graphic.Height;
                                    }
                                    else
                                    {
                                        control.Width = bmImage.PixelWidth;
                                        control.Height = bmImage.PixelHeight;
                                    }
                                }
                            }
                            break;
                        }
                    default:

                        // Color pictures are still rendered in grayscale when the page setup asks
                        // for black-and-white printing.
                        if (_printPage.PageSetup.BlackAndWhite)
                        {
                            goto case PictureColorType.GrayScale;
                        }
                        break;
                }

                // The control is the bare image, or the effect presenter wrapping it when two
                // effects were needed.
                viewBox.Child = control;
                _textBlock.Inlines.Add(viewBox);
            }
        }

        /// <summary>
        /// The color is copied into _font, and the run is cleared so only later text takes it.
        /// </summary>
        protected override void AppendColor(ref Spreadsheet.Color color)
        {
            _font.Color = color;
            _lastRun = null;
        }

        /// <summary>
        /// Copies style fields and the name but not size or color, so those keep their earlier
        /// values.
        /// </summary>
        protected override void AppendFont(ref Font font)
        {
            _font.Bold = font.Bold;
            _font.Italic = font.Italic;
            _font.Name = font.Name;
            _font.Strikethrough = font.Strikethrough;
            _font.Underline = font.Underline;
            _font.VerticalAlign = font.VerticalAlign;
            _lastRun = null;
        }

        protected override void AppendFontSize(int fontSize)
        {
            _font.Size = fontSize;
            _lastRun = null;
        }

        /// <summary>
        /// With the flag set, the result is the total page count plus adjustment. Otherwise it is
        /// PageNumber + _firstPageNumber + adjustment, so page 2 with a first page number of 1
        /// prints 3.
        /// </summary>
        protected override void AppendPageNumber(int adjustment, bool isPageNumber)
        {
            AppendText(isPageNumber ? (_printPage.TotalsPageCount + adjustment) : (_printPage.PageNumber + _firstPageNumber + adjustment));
        }

        protected override void AppendText(string text)
        {
            // Carriage returns are turned into line feeds so the wrapping TextBlock breaks lines
            // on them.
            text = text.Replace('\r', '\n');

            var lastRun = _lastRun;
            // A new run takes the current _font through the painting context. A later text joins
            // the existing run and keeps the formatting it was created with.
            if (lastRun == null)
            {
                _lastRun = lastRun = new Run(text);
                ControlUIHelper.SetupFontForTextBlock(_paintingContext, ref _font, lastRun);
                _textBlock.Inlines.Add(lastRun);
            }
            else
            {
                lastRun.Text += text;
            }
        }

        private void AppendText(int number)
        {
            AppendText(number.ToString());
        }
        private void AppendText(DateTime dt)
        {
            AppendText(dt.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
        }
        /// <summary>
        /// The TimeSpan is added to today's date because the short time pattern formats a DateTime.
        /// </summary>
        private void AppendText(TimeSpan ts)
        {
            AppendText((DateTime.Today + ts).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern));
        }

        /// <summary>
        /// Each property is null for a section the code string never started.
        /// </summary>
        public TextBlock LeftRenderElement { get { return _leftTextBlock; } }
        public TextBlock CenterRenderElement { get { return _centerTextBlock; } }
        public TextBlock RightRenderElement { get { return _rightTextBlock; } }
    }
}
