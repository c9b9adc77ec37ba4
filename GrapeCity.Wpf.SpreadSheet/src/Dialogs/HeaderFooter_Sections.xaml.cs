/*
 * Provides a WPF panel with three rich-text editors for the left, center and right parts of a page
 * header or footer, chosen by `_isHeader`. `FillData` parses the stored section codes with
 * `EditHeaderFooterParser` into formatted paragraphs. Toolbar buttons go through `InsertContext`,
 * which inserts localized field tokens, changes fonts or picks pictures for the section in
 * `_curSection`; `GotFocus` keeps that field current unless `_isEditing` is set. When the dialog
 * commits, `ValidateValue` reconciles section pictures with the picture tokens in the text.
 * `Execute` then turns each editor's runs back into ampersand codes through
 * `RenderHeaderFooterCode` and `AppendFont` and writes them to `_pageSetup`. Pictures are read
 * from and written to `_orgPageSetup`, while text codes go to `_pageSetup`.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using GrapeCity.Windows.Media.TextFormatting;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Spreadsheet.Localization;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.UI;
using FontStyle = System.Windows.FontStyle;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// HeaderFooter_Sections.xaml 的交互逻辑
    /// </summary>
    internal partial class HeaderFooter_Sections : UserControl
    {
        /// <summary>
        /// Owning BelnoRex control: the source of the workbook normal style, color conversion, the
        /// owner window for dialogs and the shared double-underline decorations.
        /// </summary>
        private BelnoRex _spread;
        /// <summary>
        /// Localized strings for labels, tooltips, file filters and the picture-replace prompt;
        /// static so that the static `GetDialogPicture` can use it.
        /// </summary>
        private static ResourceManager resourceManager
        {
            get { return UI.ResourceManagers.PageSetup; }
        }

        /// <summary>
        /// PageSetup.HeaderFooter的实例
        /// </summary>
        private IPageSetup _pageSetup;
        /// <summary>
        /// Page setup whose six header and footer pictures are checked, loaded, reset and
        /// formatted; the text codes are written to `_pageSetup` instead.
        /// </summary>
        private IPageSetup _orgPageSetup;
        /// <summary>
        /// Selects the header properties when true and the footer properties when false, in every
        /// read and write of codes and pictures.
        /// </summary>
        private bool _isHeader;
        private bool _isSelectAll = false;//Select all texts after first loaded event
        /// <summary>
        /// True while `InsertContext` runs, so that focus events raised by its dialogs and its
        /// final `Focus` call do not reassign `_curSection`.
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// Section of the editor that last got focus, Left by default; toolbar buttons act on this
        /// section.
        /// </summary>
        private HeaderFooterParser.Section _curSection = HeaderFooterParser.Section.Left;
        /// <summary>
        /// Visible field tokens: an ampersand followed by localized text, with the bracketed name
        /// as the fallback. The picture checks and `RemovePictureCode` search editor text for
        /// `PICTURE_CODE`.
        /// </summary>
        private string PAGE_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("PageCode", "[Page]");
        private string PAGES_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("PagesCode", "[Pages]");
        private string DATE_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("DateCode", "[Date]");
        private string TIME_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("TimeCode", "[Time]");
        private string TAB_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("TabCode", "[Tab]");
        private string PATH_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("PathCode", "[Path]");
        private string FILE_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("FileCode", "[File]");
        private string PICTURE_CODE = "&" + Localizer.ResourceStrings.GetLocalizedText("PictureCode", "[Picture]");

        /// <summary>
        /// Pixel font size applied by `UpdateEditorFont` when the format dialog returns a size of
        /// 0.
        /// </summary>
        private const double MIN_FONT_SIZE = 14.6666666667;
        /// <summary>
        /// Line height given to each paragraph in the editors, both on load and after every text
        /// change.
        /// </summary>
        private const int TEXTBLOCK_LINEHEIGHT = 2;

        /// <summary>
        /// Point/pixel converter, created in `Init` before `FillData` because `InitDefaultSetting`
        /// needs it.
        /// </summary>
        UnitConverter unitConverter;

        /// <summary>
        /// Default constructor
        /// </summary>
        public HeaderFooter_Sections()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pageSetup">Current PageSetup.HeaderFooter instance</param>
        public HeaderFooter_Sections(BelnoRex spread, IPageSetup pageSetup, IPageSetup orgPageSetup, bool isHeader)
        {
            // Must run first: `Init` and `FillData` use the editors that the XAML creates.
            InitializeComponent();

            _spread = spread;
            _pageSetup = pageSetup;
            _orgPageSetup = orgPageSetup;
            this._isHeader = isHeader;
            // Filling the editors before `AttachEvents` means the blocks added during load do not
            // raise `Editor_TextChanged` or the picture-button updates. `FillData` sets alignment
            // itself for that reason.
            Init();
            InitResource();
            AttachEvents();
        }

        /// <summary>
        ///  HeaderFooter的Value
        /// </summary>
        public object Value
        {
            // Returns the page setup that `Execute` writes to; the setter ignores its value.
            get { return _pageSetup; }
            set { }
        }

        /// <summary>
        /// Shared by all three editors. It refreshes the Format Picture button and, when the editor
        /// has been emptied, adds a paragraph with an empty run in the workbook normal font so new
        /// typing starts in that font. It then reapplies alignment and line height to every
        /// paragraph.
        /// </summary>
        private void Editor_TextChanged(object sender, EventArgs e)
        {
            RichTextEditor editor = (RichTextEditor)sender;
            // The button is enabled only when the text holds a picture token and the current
            // section already has a picture with a non-zero size.
            this.btnFormatPicture.IsEnabled = IsContainPictureCode(editor.Text) && IsContainPicture(_orgPageSetup, _isHeader, _curSection);
            UpdateImage4Button(btnFormatPicture);
            // Both checks are needed: text can be empty while a paragraph still exists, and the
            // default run is added only when no block remains.
            if (editor.Text.Length == 0 && editor.Document.Blocks.Count == 0)
            {
                Run run = new Run("");
                StyleFormat normal = this._spread.Workbook.Styles.NormalStyle;
                InitDefaultSetting(ref run, normal.Font);

                Paragraph p1 = new Paragraph(run);
                editor.Document.Blocks.Add(p1);
            }

            System.Windows.TextAlignment textAlignment = System.Windows.TextAlignment.Left;
            // Alignment follows `_curSection`, not the sender: Center gives centered, Right gives
            // right-aligned, and Left or any other value gives left-aligned.
            textAlignment = (_curSection == HeaderFooterParser.Section.Center) ? TextAlignment.Center : (_curSection == HeaderFooterParser.Section.Right) ? TextAlignment.Right : TextAlignment.Left;
            foreach (Block block in editor.Document.Blocks)
            {
                block.TextAlignment = textAlignment;
                block.LineHeight = TEXTBLOCK_LINEHEIGHT;
            }
        }

        /// <summary>
        /// Records which section the focused editor edits; it is skipped while `InsertContext` is
        /// running so that refocusing does not move the target section.
        /// </summary>
        private void Editor_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_isEditing == true)
                return;

            RichTextEditor editor = (RichTextEditor)sender;
            // Editors are matched by their `Name`; any editor that is neither the center nor the
            // right one counts as Left.
            if (editor != null && editor.Name.Equals(rtbCenterSection.Name))
            {
                _curSection = HeaderFooterParser.Section.Center;
            }
            else if (editor != null && editor.Name.Equals(rtbRightSection.Name))
            {
                _curSection = HeaderFooterParser.Section.Right;
            }
            else
            {
                _curSection = HeaderFooterParser.Section.Left;
            }

            // On focus, only the presence of a section picture is checked, not whether a token
            // appears in the text.
            this.btnFormatPicture.IsEnabled = IsContainPicture(_orgPageSetup, _isHeader, _curSection);
            UpdateImage4Button(btnFormatPicture);
        }

        /// <summary>
        /// A null path clears the picture with `Reset`. A path equal to the current file name,
        /// ignoring case, keeps the file and only refreshes width and height from the image's pixel
        /// size. Any other path replaces the file name. In every non-null case the color type,
        /// brightness, contrast, aspect lock and relative-size settings are set back to fixed
        /// values.
        /// </summary>
        private void UpdatePicture(IGraphic picture, string picPath)
        {
            if (picPath == null)
            {
                picture.Reset();
                return;
            }
            if (string.Equals(picture.Filename, picPath, StringComparison.OrdinalIgnoreCase))
            {
                // The size is refreshed only if the image can be loaded; otherwise the previous
                // width and height stay.
                var image = PageSetup_HeaderFooter.GetGraphicImage(picture);
                if (image != null)
                {
                    picture.Width = image.PixelWidth;
                    picture.Height = image.PixelHeight;
                }
            }
            else
            {
                picture.Filename = picPath;
            }
            picture.ColorType = PictureColorType.Automatic;
            // Brightness and contrast are both set to 0.5.
            picture.Brightness = 0.5;
            picture.Contrast = 0.5;
            picture.LockAspectRatio = true;
            picture.RelativeOriginalSize = true;
        }

        /// <summary>
        /// A section counts as having a picture only when its graphic has both width and height
        /// greater than 0; a file name with a zero size counts as no picture.
        /// </summary>
        private bool IsContainPicture(IPageSetup pageSetup, bool isHeader, HeaderFooterParser.Section section)
        {
            IGraphic picture = GetPicture(pageSetup, section, isHeader);
            return picture.Width > 0 && picture.Height > 0;
        }

        /// <summary>
        /// Returns true when the text contains the localized picture token, compared without case,
        /// or an ampersand followed by the parser's graphic code character. Null or empty text
        /// gives false. For example, "Logo &amp;[Picture]" matches when the fallback token text is
        /// in use.
        /// </summary>
        private bool IsContainPictureCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            
            // Raw two-character form of the graphic field, as it may appear in text that was not
            // converted to the localized token.
            var gContent = "&" + new string((char)HeaderFooterParser.Codes.Graphic, 1);
            if (code.ToUpper().Contains(PICTURE_CODE.ToUpper()) || code.ToUpper().Contains(gContent))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// All three editors share the same text-changed, focus and key handlers, so each handler
        /// must work out its target from the sender or from `_curSection`.
        /// </summary>
        private void AttachEvents()
        {
            this.rtbLeftSection.TextChanged += Editor_TextChanged;
            this.rtbCenterSection.TextChanged += Editor_TextChanged;
            this.rtbRightSection.TextChanged += Editor_TextChanged;

            this.rtbLeftSection.GotFocus += Editor_GotFocus;
            this.rtbCenterSection.GotFocus += Editor_GotFocus;
            this.rtbRightSection.GotFocus += Editor_GotFocus;
            // The handler named for the left section also filters keys for the center and right
            // editors.
            this.rtbLeftSection.PreviewKeyDown += RtbLeftSection_PreviewKeyDown;
            this.rtbCenterSection.PreviewKeyDown += RtbLeftSection_PreviewKeyDown;
            this.rtbRightSection.PreviewKeyDown += RtbLeftSection_PreviewKeyDown;
        }

        /// <summary>
        /// 确定修改
        /// </summary>
        public bool Execute()
        {
            // Serializes each editor and adds the section marker only to non-empty parts. For
            // example, if the left part is `&"Calibri,Regular"&11Page`, the center is empty and
            // the right is "X" with its font prefix, the result is "&L" plus the left part
            // followed by "&R" plus the right part, with no "&C".
            string code;
            RenderHeaderFooterCode(ref rtbLeftSection, out code);
            string lcode = code;
            RenderHeaderFooterCode(ref rtbCenterSection, out code);
            string ccode = code;
            RenderHeaderFooterCode(ref rtbRightSection, out code);
            string rcode = code;
            string expresion = string.Concat(
                string.IsNullOrEmpty(lcode) ? string.Empty : "&L", lcode,
                string.IsNullOrEmpty(ccode) ? string.Empty : "&C", ccode,
                string.IsNullOrEmpty(rcode) ? string.Empty : "&R", rcode);
            // The combined string is parsed again and split per section; the parsed section codes,
            // not the raw editor strings, are what get stored.
            TextHeaderFooterParser textHeaderFooterParser = new TextHeaderFooterParser(_spread.Workbook, expresion, true);
            textHeaderFooterParser.ParseSection(HeaderFooterParser.Section.All);
            // Only the header or only the footer triple of `_pageSetup` is changed, depending on
            // `_isHeader`.
            if (_isHeader)
            {
                _pageSetup.LeftHeader = textHeaderFooterParser.LeftCode;
                _pageSetup.CenterHeader = textHeaderFooterParser.CenterCode;
                _pageSetup.RightHeader = textHeaderFooterParser.RightCode;
            }
            else
            {
                _pageSetup.LeftFooter = textHeaderFooterParser.LeftCode;
                _pageSetup.CenterFooter = textHeaderFooterParser.CenterCode;
                _pageSetup.RightFooter = textHeaderFooterParser.RightCode;
            }

            // Returns true in every case.
            return true;
        }

        /// <summary>
        /// 数据验证
        /// </summary>
        public bool ValidateValue()
        {
            // Reconciles pictures with tokens before `Execute`. A section whose text has a picture
            // token but no existing picture needs a file. If a file is chosen, each such section
            // gets that same file. If the dialog is cancelled, those sections lose their token and
            // their picture is reset. Every section whose text has no token then has its picture
            // reset. Example: left has a token and no picture, center has no token; after a
            // cancel, the left token is stripped and both the left and center pictures are reset.
            // Returns true in every case.
            if (_pageSetup != null)
            {
                string code = null;

                RenderHeaderFooterCode(ref rtbLeftSection, out code);
                var lcode = code;
                RenderHeaderFooterCode(ref rtbCenterSection, out code);
                var ccode = code;
                RenderHeaderFooterCode(ref rtbRightSection, out code);
                var rcode = code;
                // Text is rendered to codes first, so the token search runs on the same text that
                // `Execute` will store.
                bool isContainLPicCode = IsContainPictureCode(lcode);
                bool isContainCPicCode = IsContainPictureCode(ccode);
                bool isContainRPicCode = IsContainPictureCode(rcode);
                bool insertLPictureCode, insertCPictureCode, insertRPictureCode;
                insertLPictureCode = (!IsContainPicture(_orgPageSetup, _isHeader, HeaderFooterParser.Section.Left)) && isContainLPicCode;
                insertCPictureCode = (!IsContainPicture(_orgPageSetup, _isHeader, HeaderFooterParser.Section.Center)) && isContainCPicCode;
                insertRPictureCode = (!IsContainPicture(_orgPageSetup, _isHeader, HeaderFooterParser.Section.Right)) && isContainRPicCode;
                if (insertLPictureCode || insertCPictureCode || insertRPictureCode)
                {
                    // One file dialog serves every section that needs a picture, so all of them
                    // receive the same path.
                    string picPath = GetDialogPicture(Window.GetWindow(_spread));
                    if (!string.IsNullOrEmpty(picPath))
                    {
                        if (insertLPictureCode)
                        {
                            UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Left, _isHeader), picPath);
                        }
                        if (insertCPictureCode)
                        {
                            UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Center, _isHeader), picPath);
                        }
                        if (insertRPictureCode)
                        {
                            UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Right, _isHeader), picPath);
                        }
                    }
                    else
                    {
                        if (insertLPictureCode)
                        {
                            RemovePictureCode(this.rtbLeftSection);
                            UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Left, _isHeader), null);
                        }
                        if (insertCPictureCode)
                        {
                            RemovePictureCode(this.rtbCenterSection);
                            UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Center, _isHeader), null);
                        }
                        if (insertRPictureCode)
                        {
                            RemovePictureCode(this.rtbRightSection);
                            UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Right, _isHeader), null);
                        }
                    }
                }
                // If every section contains a token, no picture is reset here; otherwise each
                // section without a token has its picture cleared so no picture outlives its
                // token.
                if (!(isContainLPicCode && isContainCPicCode && isContainRPicCode))
                {
                    if (!isContainLPicCode)
                    {
                        UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Left, _isHeader), null);
                    }
                    if (!isContainCPicCode)
                    {
                        UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Center, _isHeader), null);
                    }
                    if (!isContainRPicCode)
                    {
                        UpdatePicture(GetPicture(_orgPageSetup, HeaderFooterParser.Section.Right, _isHeader), null);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the paragraphs, casting each block to `Paragraph`. In each paragraph it removes
        /// both the raw graphic code and the localized picture token from the first run that
        /// contains either. The `break` leaves only the inline loop, so scanning continues with the
        /// next paragraph. Matching here uses `Contains` and `Replace` with case-sensitive
        /// comparison.
        /// </summary>
        private void RemovePictureCode(RichTextEditor rtbEdit)
        {
            if (rtbEdit == null || rtbEdit.Document.Blocks.FirstBlock == null)
            {
                return;
            }
            // Same raw graphic form that `IsContainPictureCode` looks for.
            var gContent = "&" + new string((char)HeaderFooterParser.Codes.Graphic, 1);

            var blockCount = rtbEdit.Document.Blocks.Count;
            if (blockCount > 0)
            {
                for (Block block = rtbEdit.Document.Blocks.FirstBlock; block != null; block = block.NextBlock)
                {
                    var inlineCollection = ((Paragraph)block).Inlines;
                    if (inlineCollection.Count > 0)
                    {
                        for (var inline = inlineCollection.FirstInline; inline != null; inline = inline.NextInline)
                        {
                            var run = inline as Run;
                            if (run != null && run != null)
                            {
                                string content = run.Text;
                                if (content.Contains(gContent) || content.Contains(PICTURE_CODE))
                                {
                                    content = content.Replace(gContent, "");
                                    content = content.Replace(PICTURE_CODE, "");
                                    run.Text = content;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Button click事件
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's `Name` picks the action in `InsertContext`, so XAML button names must
            // match its case labels.
            Button button = (Button)sender;
            if (button == null)
                return;
            // Acts on the section of the editor that last had focus, not on the button.
            InsertContext(button.Name, _curSection);
        }
        /// <summary>
        /// 是否标准字体
        /// </summary>
        /// <param name="normalFont"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private bool IsNormalFont(Font normalFont, Font font)
        {
            // True only when name, bold, italic, size, underline, vertical alignment,
            // strikethrough and color all match. Colors are compared after conversion to platform
            // colors, so two colors that resolve to the same rendered value count as equal.
            bool rav = true;
            rav = font.Name == normalFont.Name
                && font.Bold == normalFont.Bold
                && font.Italic == normalFont.Italic
                && font.Size == normalFont.Size
                && font.Underline == normalFont.Underline
                && font.VerticalAlign == normalFont.VerticalAlign
                && font.Strikethrough == normalFont.Strikethrough
                && SpreadsheetHelper.ToPlatformColor(font.Color, _spread.Workbook) == SpreadsheetHelper.ToPlatformColor(normalFont.Color, _spread.Workbook);
            return rav;
        }

        /// <summary>
        /// Runs one toolbar action on the editor for `section`. `_isEditing` is set for the whole
        /// action, and each path that ends normally refocuses the editor before clearing the flag.
        /// </summary>
        private void InsertContext(string btnName, HeaderFooterParser.Section section)
        {
            _isEditing = true;
            RichTextEditor rtbEdit = (section == HeaderFooterParser.Section.Center) ? rtbCenterSection :
                                       (section == HeaderFooterParser.Section.Right) ? rtbRightSection : rtbLeftSection;
            string codes = null;
            switch (section)
            {
                case HeaderFooterParser.Section.Left:
                    codes = _isHeader ? _pageSetup.LeftHeader : _pageSetup.LeftFooter;
                    break;
                case HeaderFooterParser.Section.Center:
                    codes = _isHeader ? _pageSetup.CenterHeader : _pageSetup.CenterFooter;
                    break;
                case HeaderFooterParser.Section.Right:
                    codes = _isHeader ? _pageSetup.RightHeader : _pageSetup.RightFooter;
                    break;
                default:
                    break;
            }
            switch (btnName)
            {
                case "btnFormat":
                    {
                        // Starts the Format Cells dialog from the selection's formatting, or from
                        // the normal style when there is no selection or the selection's font
                        // equals the normal font.
                        StyleFormat normal = this._spread.Workbook.Styles.NormalStyle;
                        StyleFormat styleFormat = GetStyleFormatByTextSelection(rtbEdit.Selection);
                        StyleFormat notNormal = (rtbEdit.Selection == null || IsNormalFont(normal.Font, styleFormat.Font)) ? normal : styleFormat;
                        var dialog = BuiltInDialogs.FormatCells(_spread, null, notNormal);
                        if (dialog != null)
                        {
                            // A cancelled dialog leaves the editor unchanged but still reaches the
                            // refocus at the end.
                            if (!dialog.ShowDialog())
                            {
                                break;
                            }

                            DesignerDialog dialog1 = dialog as DesignerDialog;
                            FormatCellsControl formatCells = dialog1.DialogControl as FormatCellsControl;
                            Font font = formatCells.StyleFormat.Font;

                            // An empty font from the dialog means there is nothing to apply.
                            if (font.IsEmpty())
                            {
                                break;
                            }

                            UpdateEditorFont(ref rtbEdit, font);
                        }

                        break;
                    }
                case "btnPageNumber":
                    {
                        UpdateEditorText(ref rtbEdit, PAGE_CODE);
                        break;
                    }
                case "btnNumberOfPages":
                    {
                        UpdateEditorText(ref rtbEdit, PAGES_CODE);
                        break;
                    }
                case "btnDate":
                    {
                        UpdateEditorText(ref rtbEdit, DATE_CODE);
                        break;
                    }
                case "btnTime":
                    {
                        UpdateEditorText(ref rtbEdit, TIME_CODE);
                        break;
                    }
                case "btnFilePath":
                    {
                        // The file path field is written as the path token followed by the file
                        // token.
                        UpdateEditorText(ref rtbEdit, PATH_CODE + FILE_CODE);
                        break;
                    }
                case "btnFileName":
                    {
                        UpdateEditorText(ref rtbEdit, FILE_CODE);
                        break;
                    }
                case "btnSheetName":
                    {
                        UpdateEditorText(ref rtbEdit, TAB_CODE);
                        break;
                    }
                // If the section already has a picture and its text has no token, only the token
                // is inserted and no file is asked for. If the token is present, the user confirms
                // replacing the picture, and No ends the action. Otherwise the user picks a file,
                // and a cancel ends the action. The chosen file is loaded into the section's
                // picture. A token is added only when none was there before and the loaded picture
                // has a non-zero size.
                case "btnPicture":
                    {
                        var containPicture = IsContainPicture(_orgPageSetup, _isHeader, section);
                        var containPictureCode = false;
                        if (containPicture)
                        {
                            if (!IsContainPictureCode(rtbEdit.Text))
                            {
                                UpdateEditorText(ref rtbEdit, PICTURE_CODE);
                                rtbEdit.Focus();
                                // Early returns skip the common tail, so they refocus and clear
                                // `_isEditing` themselves.
                                _isEditing = false;
                                return;
                            }
                            else
                            {
                                // The prompt text is filled with the localized word for header or
                                // footer.
                                var result = string.Format(resourceManager.GetString("ReplacePictureConfirm"), _isHeader ? resourceManager.GetString("HeaderText") : resourceManager.GetString("FooterText"));
                                if (MessageBox.Show(result, UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                                {
                                    rtbEdit.Focus();
                                    _isEditing = false;
                                    return;
                                }
                            }
                            containPictureCode = true;
                        }
                        string picPath = GetDialogPicture(Window.GetWindow(_spread));
                        if (string.IsNullOrEmpty(picPath))
                        {
                            break;
                        }
                        var graph = GetPicture(_orgPageSetup, section, _isHeader);
                        UpdatePicture(graph, picPath);

                        // `containPictureCode` is true only on the replace path, where a token
                        // already exists, so no second token is added.
                        if (!(containPictureCode) && graph.Width > 0 && graph.Height > 0)
                        {
                            UpdateEditorText(ref rtbEdit, PICTURE_CODE);
                        }
                        break;
                    }
                case "btnFormatPicture":
                    {
                        // Opens the format dialog on the picture of the current section in
                        // `_orgPageSetup`.
                        IGraphic picture = GetPicture(_orgPageSetup, _curSection, _isHeader);
                        ProcessFormatPicture(picture);
                        break;
                    }
                default:
                    break;
            }
            // Focus is restored while `_isEditing` is still true, so `Editor_GotFocus` leaves
            // `_curSection` as it is.
            rtbEdit.Focus();
            _isEditing = false;
        }

        /// <summary>
        /// Converts one editor into header/footer code text. A null editor or one with no blocks
        /// gives an empty string. Each non-empty `Run` is written as a full font prefix from
        /// `AppendFont` followed by its text. A `LineBreak`, or the start of each later paragraph
        /// that has inlines, adds '\n'. Other inline types and empty paragraphs add nothing.
        /// Example: paragraphs "A" and "B" in regular Calibri 11 give
        /// `&amp;"Calibri,Regular"&amp;11A`, then '\n', then `&amp;"Calibri,Regular"&amp;11B`, each
        /// followed by any decoration or color codes.
        /// </summary>
        private void RenderHeaderFooterCode(ref RichTextEditor rtbEdit, out string code)
        {
            if (rtbEdit == null || rtbEdit.Document.Blocks.FirstBlock == null)
            {
                code = string.Empty;
                return;
            }

            StringBuilder content = new StringBuilder();
            var blockCount = rtbEdit.Document.Blocks.Count;
            if (blockCount > 0)
            {
                for (Block block = rtbEdit.Document.Blocks.FirstBlock; block != null; block = block.NextBlock)
                {
                    // Every block is cast to `Paragraph`, so the editors are expected to hold only
                    // paragraphs.
                    var inlineCollection = ((Paragraph)block).Inlines;
                    if (inlineCollection.Count > 0)
                    {
                        // Paragraph breaks are written as '\n' before a paragraph, never after the
                        // last one.
                        if (block != rtbEdit.Document.Blocks.FirstBlock)
                        {
                            content.Append('\n');
                        }
                        for (var inline = inlineCollection.FirstInline; inline != null; inline = inline.NextInline)
                        {
                            var run = inline as Run;
                            if (run != null)
                            {
                                if (run != null && !string.IsNullOrEmpty(run.Text))
                                {
                                    AppendFont(ref run, ref content);
                                    content.Append(run.Text);
                                }
                            }
                            else if (inline is LineBreak)
                            {
                                content.Append('\n');
                            }
                        }
                    }
                }
            }
            code = content.ToString();
        }

        /// <summary>
        /// 获取组合后的字体
        /// </summary>
        /// <param name="normalFont">基础字体</param>
        /// <param name="run">富文本选中的内容</param>
        /// <returns>合成后的字体</returns>
        private Font GetCompositeFont(Font normalFont, Run run)
        {
            Font compositeFont = normalFont;
            if (run.FontFamily != null && run.FontFamily.Source != compositeFont.Name)
                compositeFont.Name = run.FontFamily.Source;
            // Bold and italic are set from the run in every case, so they never keep the normal
            // font's values.
            compositeFont.Bold = (run.FontWeight == FontWeights.Bold) ? true : false;
            compositeFont.Italic = (run.FontStyle == FontStyles.Italic) ? true : false;

            double fontSize = run.FontSize;
            if (fontSize > 0)
            {
                // The pixel size is truncated to an integer before conversion and the point result
                // is rounded half away from zero; for example, 14.9 px is converted as 14.
                fontSize = Math.Round(unitConverter.PixelsToPoints((int)fontSize), MidpointRounding.AwayFromZero);
                compositeFont.Size = fontSize;
            }
            TextDecorationCollection textDecoration = run.TextDecorations;
            if (textDecoration != null)
            {
                var updatedDecorations = UnderlineStyle.None;
                // Any underline decoration means Single, and one with a non-zero pen offset means
                // Double, matching how the double underline is built from offset lines.
                foreach (TextDecoration decoration in textDecoration)
                {
                    if (decoration.Location == TextDecorationLocation.Underline)
                    {
                        updatedDecorations = UnderlineStyle.Single;
                        if (decoration.PenOffset != 0)
                        {
                            updatedDecorations = UnderlineStyle.Double;
                        }
                    }
                    else if (decoration.Location == TextDecorationLocation.Strikethrough)
                    {
                        compositeFont.Strikethrough = !compositeFont.Strikethrough;
                    }
                }

                if (updatedDecorations != UnderlineStyle.None)
                {
                    if (compositeFont.Underline == updatedDecorations)
                    {
                        compositeFont.Underline = UnderlineStyle.None;
                    }
                    else
                    {
                        compositeFont.Underline = updatedDecorations;
                    }
                }
            }

            if (run.Foreground != null)
            {
                SolidColorBrush color = run.Foreground as SolidColorBrush;
                if (color != null)
                {
                    // Only a solid brush carries a color over; other brush types keep the normal
                    // font's color.
                    compositeFont.Color = GrapeCity.Spreadsheet.Color.FromArgb(color.Color.A, color.Color.R, color.Color.G, color.Color.B);
                }
            }
            if (run.BaselineAlignment == BaselineAlignment.Superscript)
            {
                if (compositeFont.VerticalAlign == VerticalTextAlignment.Superscript)
                    compositeFont.VerticalAlign = VerticalTextAlignment.Normal;
                else
                    compositeFont.VerticalAlign = VerticalTextAlignment.Superscript;
            }
            else if (run.BaselineAlignment == BaselineAlignment.Subscript)
            {
                if (compositeFont.VerticalAlign == VerticalTextAlignment.Subscript)
                    compositeFont.VerticalAlign = VerticalTextAlignment.Normal;
                else
                    compositeFont.VerticalAlign = VerticalTextAlignment.Subscript;
            }

            return compositeFont;
        }



        /// <summary>
        /// Writes the formatting prefix for one run. It gives the quoted font name with a Regular,
        /// Bold, Italic or Bold Italic style, then the size, then a code per strikethrough
        /// decoration, an underline code, a color code when the color is not automatic, and a
        /// superscript or subscript code. For example, bold italic Arial at 12 pt starts with
        /// `&amp;"Arial,Bold Italic"&amp;12`.
        /// </summary>
        private void AppendFont(ref Run run, ref StringBuilder sb)
        {
            if (run == null)
            {
                return;
            }
            StyleFormat normal = this._spread.Workbook.Styles.NormalStyle;
            // The font comes from `GetCompositeFont`, so the written codes reflect the run's
            // formatting combined with the normal font.
            Font font = GetCompositeFont(normal.Font, run);

            const char CODE_CHAR = '&';
            //&"fontname,fontstyle"
            sb.Append(CODE_CHAR);
            sb.Append('"');
            if (font.Name != null)
                sb.Append(font.Name);

            //fontstyle
            if (font.Bold)
            {
                if (font.Italic)
                    sb.Append(",Bold Italic");
                else
                    sb.Append(",Bold");
            }
            else if (font.Italic)
                sb.Append(",Italic");
            else
                sb.Append(",Regular");
            sb.Append('"');

            //&"fontSize
            var fontSize = font.Size;
            // A size of 0 or less writes no size code, so the parsed text uses the size the parser
            // falls back to.
            if (fontSize > 0)
            {
                sb.Append(CODE_CHAR);//&
                sb.Append(fontSize.ToString());

            }

            // Decorations are rebuilt from the composite font, not read from the run, so the codes
            // follow the toggled underline and strikethrough values.
            TextDecorationCollection textDecoration =
                GenericTextRunProperties.GetTextDecorationCollection(_spread, null, ref font);
            if (textDecoration != null)
            {
                var undoUnderlineStyle = UnderlineStyle.None;
                foreach (TextDecoration decoration in textDecoration)
                {
                    if (decoration.Location == TextDecorationLocation.Underline)
                    {
                        undoUnderlineStyle = UnderlineStyle.Single;
                        if (decoration.PenOffset != 0)
                        {
                            undoUnderlineStyle = UnderlineStyle.Double;
                        }
                    }
                    else if (decoration.Location == TextDecorationLocation.Strikethrough)
                    {
                        sb.Append(CODE_CHAR);//&S
                        sb.Append(HeaderFooterParser.Codes.Strikethrough);
                    }
                }

                if (undoUnderlineStyle != UnderlineStyle.None)
                {
                    //&E or &D
                    sb.Append(CODE_CHAR);
                    sb.Append(undoUnderlineStyle == UnderlineStyle.Single ? HeaderFooterParser.Codes.SingleUnderline : HeaderFooterParser.Codes.DoubleUnderline);
                }
            }

            var color = font.Color;
            // Automatic colors add no code.
            if (!color.IsAutoColor())
            {
                var temp = font.Color;
                // A copy is passed because the helper takes the color by reference.
                TextHeaderFooterParser.AppendColorFormatCode(ref temp, ref sb);
            }

            if (font.VerticalAlign == VerticalTextAlignment.Superscript)
            {
                sb.Append(CODE_CHAR);
                sb.Append(HeaderFooterParser.Codes.Superscript);  //&X
            }
            if (font.VerticalAlign == VerticalTextAlignment.Subscript)
            {
                sb.Append(CODE_CHAR);
                sb.Append(HeaderFooterParser.Codes.Subscript);  //&Y
            }
        }

        /// <summary>
        /// Reads the formatting of the current selection into a style whose font starts as the
        /// workbook normal font. `GetPropertyValue` returns `DependencyProperty.UnsetValue` when
        /// the selection mixes values, and then the normal font's value is kept for that attribute.
        /// </summary>
        private StyleFormat GetStyleFormatByTextSelection(TextSelection selection)
        {
            StyleFormat TempStyle = StyleFormat.Empty;
            StyleFormat normal = this._spread.Workbook.Styles.NormalStyle;
            Font font = normal.Font;
            object propertyValue = selection.GetPropertyValue(TextElement.FontFamilyProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                font.Name = ((FontFamily)propertyValue).Source;
            }

            propertyValue = selection.GetPropertyValue(TextElement.FontWeightProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)//加粗
            {
                font.Bold = ((FontWeight)propertyValue == FontWeights.Bold) ? true : false;
            }

            propertyValue = selection.GetPropertyValue(TextElement.FontStyleProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)//斜体
            {
                font.Italic = ((FontStyle)propertyValue == FontStyles.Italic) ? true : false;
            }

            propertyValue = selection.GetPropertyValue(TextElement.FontSizeProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                Double fontSize = 0;
                // If the text does not parse, the size stays 0 and is converted as 0.
                Double.TryParse(propertyValue.ToString(), out fontSize);
                font.Size = Math.Round(unitConverter.PixelsToPoints((int)fontSize), MidpointRounding.AwayFromZero);
            }

            //UnderLine
            propertyValue = selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                System.Windows.TextDecorationCollection decorations = propertyValue as System.Windows.TextDecorationCollection;
                if (decorations != null)
                {
                    // Underline and strikethrough are cleared first, so only decorations present
                    // on the selection survive.
                    font.Underline = UnderlineStyle.None;
                    font.Strikethrough = false;

                    var newDecorationsAtribute = UnderlineStyle.None;
                    foreach (TextDecoration decoration in decorations)
                    {
                        if (decoration.Location == TextDecorationLocation.Underline)
                        {
                            newDecorationsAtribute = UnderlineStyle.Single;
                            if (decoration.PenOffset != 0)
                            {
                                newDecorationsAtribute = UnderlineStyle.Double;
                            }
                        }
                        else if (decoration.Location == TextDecorationLocation.Strikethrough)
                        {
                            font.Strikethrough = true;
                        }
                    }
                    // The underline is set only when an underline decoration was found; otherwise
                    // it stays None from the reset above.
                    if (newDecorationsAtribute != UnderlineStyle.None)
                    {
                        font.Underline = newDecorationsAtribute;
                    }
                }
            }

            //Color
            propertyValue = selection.GetPropertyValue(TextElement.ForegroundProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                SolidColorBrush color = (SolidColorBrush)propertyValue;
                if (color != null)
                {
                    font.Color = GrapeCity.Spreadsheet.Color.FromArgb(color.Color.A, color.Color.R, color.Color.G, color.Color.B);
                }
            }

            //VerticalAlign
            propertyValue = selection.GetPropertyValue(Inline.BaselineAlignmentProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                BaselineAlignment baseline = (BaselineAlignment)propertyValue;
                // Any baseline other than subscript or superscript maps to Normal.
                if (baseline == BaselineAlignment.Subscript)
                {
                    font.VerticalAlign = VerticalTextAlignment.Subscript;
                }
                else if (baseline == BaselineAlignment.Superscript)
                {
                    font.VerticalAlign = VerticalTextAlignment.Superscript;
                }
                else
                {
                    font.VerticalAlign = VerticalTextAlignment.Normal;
                }
            }
            TempStyle.Font = font;
            return TempStyle;
        }

        /// <summary>
        /// Maps a section and the header flag to one of the six picture properties of the given
        /// page setup; a section other than Left, Center or Right returns null.
        /// </summary>
        private IGraphic GetPicture(IPageSetup pageSetup, HeaderFooterParser.Section section, bool isHeader = true)
        {
            IGraphic graph = null;
            switch (section)
            {
                case HeaderFooterParser.Section.Left:
                    graph = isHeader ? pageSetup.LeftHeaderPicture : pageSetup.LeftFooterPicture;
                    break;
                case HeaderFooterParser.Section.Center:
                    graph = isHeader ? pageSetup.CenterHeaderPicture : pageSetup.CenterFooterPicture;
                    break;
                case HeaderFooterParser.Section.Right:
                    graph = isHeader ? pageSetup.RightHeaderPicture : pageSetup.RightFooterPicture;
                    break;
            }
            return graph;
        }

        /// <summary>
        /// Shows the built-in Format Picture dialog for the given graphic; the dialog result is
        /// ignored.
        /// </summary>
        private void ProcessFormatPicture(IGraphic picture)
        {
            var dialog = BuiltInDialogs.FormatPicture(_spread, picture);
            if (dialog != null)
                dialog.ShowDialog();
        }

        /// <summary>
        /// Shows a single-file picker with a localized filter built from a format string and two
        /// localized descriptions. Returns the chosen path, or an empty string when the dialog is
        /// cancelled; callers check with `IsNullOrEmpty`.
        /// </summary>
        private static string GetDialogPicture(Window owner)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Multiselect = false;
            op.Filter = string.Format(resourceManager.GetString("FileType.Filter"), resourceManager.GetString("FileType.AllPictures"), resourceManager.GetString("FileType.AllFiles"));
            op.RestoreDirectory = true;
            // `ShowDialog` returns a nullable bool, so only an explicit true counts as a choice.
            if (op.ShowDialog(owner) == true)
            {
                return op.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// With no selection, the token is inserted at the caret inside the current run. Layout is
        /// updated, and the caret is then moved forward by the token's length so it sits after the
        /// inserted text; if either position is null, the caret stays where it is. With a
        /// selection, the token replaces the selected text.
        /// </summary>
        private void UpdateEditorText(ref RichTextEditor rtbEdit, string code)
        {
            if (rtbEdit.Selection.IsEmpty)
            {
                TextPointer insertpos = rtbEdit.CaretPosition;

                // The token takes the formatting of the run it is inserted into.
                insertpos.InsertTextInRun(code);
                rtbEdit.UpdateLayout();
                TextPointer currentpos = insertpos.GetInsertionPosition(LogicalDirection.Forward);
                if (currentpos != null)
                {
                    currentpos = currentpos.GetPositionAtOffset(code.Length);
                    if (currentpos != null)
                    {
                        rtbEdit.CaretPosition = currentpos;
                        return;
                    }
                }
            }
            else
            {
                TextSelection textSelection = rtbEdit.Selection;
                // The run at the selection start is captured before the replacement, because
                // setting `Text` rebuilds the selected content.
                Run oldRun = textSelection.Start.Parent as Run;
                textSelection.Text = code;
                if (oldRun != null)
                {
                    // Copies that run's font, decorations, color and baseline onto the inserted
                    // token, so it keeps the formatting of the text it replaced.
                    textSelection.ApplyPropertyValue(TextElement.FontFamilyProperty, oldRun.FontFamily);
                    textSelection.ApplyPropertyValue(TextElement.FontWeightProperty, oldRun.FontWeight);
                    textSelection.ApplyPropertyValue(TextElement.FontStyleProperty, oldRun.FontStyle);
                    textSelection.ApplyPropertyValue(TextElement.FontSizeProperty, oldRun.FontSize);
                    textSelection.ApplyPropertyValue(Inline.TextDecorationsProperty, oldRun.TextDecorations);
                    textSelection.ApplyPropertyValue(TextElement.ForegroundProperty, oldRun.Foreground);
                    textSelection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, oldRun.BaselineAlignment);
                }
                TextSelection selection = rtbEdit.Selection;
                // Collapses the selection to its end, placing the caret after the token.
                selection.Select(selection.End, selection.End);
            }
        }
        /// <summary>
        /// Init resources
        /// </summary>
        private void InitResource()
        {
            // Old inlines are cleared so that the localized text is not added to any existing
            // content.
            this.txtCustomSentence1.Inlines.Clear();
            this.txtCustomSentence2.Inlines.Clear();
            this.txtCustomSentence3.Inlines.Clear();
            this.txtCustomSentence1.Inlines.Add(resourceManager.GetString("txtCustomSentence1"));
            this.txtCustomSentence2.Inlines.Add(resourceManager.GetString("txtCustomSentence2"));
            this.txtCustomSentence3.Inlines.Add(resourceManager.GetString("txtCustomSentence3"));

            // Button Tool Tip
            this.btnFormat.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("FormatText") };
            this.btnPageNumber.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertPageNumber") };
            this.btnNumberOfPages.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertNumberOfPages") };
            this.btnDate.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertDate") };
            this.btnTime.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertTime") };
            this.btnFilePath.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertFilePath") };
            this.btnFileName.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertFileName") };
            this.btnSheetName.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertSheetName") };
            this.btnPicture.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("InsertPicture") };
            this.btnFormatPicture.ToolTip = new EnhancedToolTip() { Content = resourceManager.GetString("FormatPicture") };

            // Section captions come from resources.
            lblLeftSection.Content = resourceManager.GetString("LeftSection");
            lblCenterSection.Content = resourceManager.GetString("CenterSection");
            lblRightSection.Content = resourceManager.GetString("RightSection");
        }

        private void Init()
        {
            // Created with 96, the number of WPF device-independent units per inch; it must exist
            // before `FillData`, which converts normal-font sizes through it.
            unitConverter = new UnitConverter(96);

            FillData();
        }

        /// <summary>
        /// Cancels Ctrl+A, Ctrl+E, Ctrl+L, Ctrl+R and Ctrl+Z in all three editors. In a WPF rich
        /// text box, Ctrl+E, L and R are paragraph-alignment commands, so cancelling them keeps the
        /// alignment set for each section.
        /// </summary>
        private void RtbLeftSection_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))
            {
                switch (e.Key)
                {
                    case Key.A:
                    case Key.E:
                    case Key.L:
                    case Key.R:
                    case Key.Z:
                        {
                            // Marking the preview event handled stops the editor from running its
                            // built-in command for these keys.
                            e.Handled = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Finds the image named in the button's template and swaps in the enabled or disabled
        /// image from this control's resources; nothing changes if the template holds no such
        /// element.
        /// </summary>
        private void UpdateImage4Button(Button button)
        {
            var image = (Image)button.Template.FindName("imgFormatPicture", button);
            if (image != null)
            {
                image.Source = ((Image)(button.IsEnabled ? this.Resources["imgFormatPicture"] : this.Resources["imgFormatPictureDisabled"])).Source;
            }
        }

        /// <summary>
        /// Builds an underline with one line at an offset of `underlineThickness` × `aboveOffset`;
        /// unless `isSignle` is true, it adds a second line at `underlineThickness` ×
        /// `belowOffset`. Offsets are in font-recommended units and thickness in pixels. The
        /// collection is frozen before it is returned.
        /// </summary>
        private TextDecorationCollection CreateUnderlineDouble(double underlineThickness, int aboveOffset, int belowOffset, bool isSignle = true)
        {
            TextDecorationCollection collection = new TextDecorationCollection();

            collection.Add(new TextDecoration(TextDecorationLocation.Underline, null, underlineThickness * aboveOffset, TextDecorationUnit.FontRecommended, TextDecorationUnit.Pixel)); // Should use same value from font from Excel.
            if (!isSignle)
            {
                collection.Add(new TextDecoration(TextDecorationLocation.Underline, null, underlineThickness * belowOffset, TextDecorationUnit.FontRecommended, TextDecorationUnit.Pixel));
            }

            collection.Freeze();

            return collection;
        }

        /// <summary>
        /// Rounds the typeface's underline thickness, scaled to the em size, to the nearest half
        /// and uses at least 1. For example, 0.07 × 20 = 1.4 becomes 1.5, while 0.05 × 15 = 0.75
        /// becomes 1.
        /// </summary>
        public TextDecorationCollection GetUnderlineDouble(Typeface typeface, double emSize, int aboveOffset, int belowOffset, bool isSignle = true)
        {
            var rav = Math.Max(1, Math.Round(typeface.UnderlineThickness * emSize * 2d, MidpointRounding.AwayFromZero) / 2d);
            var collection = CreateUnderlineDouble(rav, aboveOffset, belowOffset, isSignle);
            return collection;
        }

        /// <summary>
        /// Copies a style's font onto a range. When every attribute is set, the whole font is
        /// applied. Otherwise only the flagged attributes are applied: a name only if it is
        /// non-empty, which also clears the theme font; bold and italic together if either is
        /// flagged. For vertical alignment, Superscript or Subscript sets that flag, and any other
        /// value sets only `Superscript` to false.
        /// </summary>
        internal void ApplyFont(IRange range, StyleFormat newStyleFormat)
        {
            if (newStyleFormat.Font.IsSet(FontAttributes.AllAttributes) == true)
            {
                range.Font.ApplyFont(newStyleFormat.Font);
            }
            else
            {
                if (newStyleFormat.Font.IsSet(FontAttributes.Name) == true)
                {
                    if (!string.IsNullOrEmpty(newStyleFormat.Font.Name))
                    {
                        range.Font.ThemeFont = ThemeFont.None;
                        range.Font.Name = newStyleFormat.Font.Name;
                    }
                }
                if ((newStyleFormat.Font.IsSet(FontAttributes.Bold) == true) || (newStyleFormat.Font.IsSet(FontAttributes.Italic) == true))
                {
                    range.Font.Bold = newStyleFormat.Font.Bold;
                    range.Font.Italic = newStyleFormat.Font.Italic;
                }
                if (newStyleFormat.Font.IsSet(FontAttributes.Color) == true)
                {
                    range.Font.Color = newStyleFormat.Font.Color;
                }
                if (newStyleFormat.Font.IsSet(FontAttributes.Size) == true)
                {
                    range.Font.Size = newStyleFormat.Font.Size;
                }
                if (newStyleFormat.Font.IsSet(FontAttributes.Strikethrough) == true)
                {
                    range.Font.Strikethrough = newStyleFormat.Font.Strikethrough;
                }
                if (newStyleFormat.Font.IsSet(FontAttributes.Underline) == true)
                {
                    range.Font.Underline = newStyleFormat.Font.Underline;
                }
                if (newStyleFormat.Font.IsSet(FontAttributes.VerticalAlign) == true)
                {
                    switch (newStyleFormat.Font.VerticalAlign)
                    {
                        case VerticalTextAlignment.Superscript:
                            range.Font.Superscript = true;
                            break;
                        case VerticalTextAlignment.Subscript:
                            range.Font.Subscript = true;
                            break;
                        default:
                            range.Font.Superscript = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the set attributes of a dialog font to the selection. It sets the name, bold,
        /// italic and size first, then reads back the family, style, weight and stretch to build
        /// the typeface for decorations. It then sets the decorations, the color and the baseline,
        /// and finally reselects the same range.
        /// </summary>
        private void UpdateEditorFont(ref RichTextEditor rtbEdit, Font font)
        {
            // An empty font changes nothing.
            if (font.IsEmpty())
                return;

            TextSelection selection = rtbEdit.Selection;

            //Font Name
            if (!string.IsNullOrEmpty(font.Name) && font.IsSet(FontAttributes.Name))
            {
                selection.ApplyPropertyValue(TextElement.FontFamilyProperty, new FontFamily(font.Name));
            }

            //Bold
            if (font.IsSet(FontAttributes.Bold))
            {
                selection.ApplyPropertyValue(TextElement.FontWeightProperty, font.Bold ? FontWeights.Bold : FontWeights.Regular);
            }

            //Italic
            if (font.IsSet(FontAttributes.Italic))
            {
                selection.ApplyPropertyValue(TextElement.FontStyleProperty, font.Italic ? FontStyles.Italic : FontStyles.Normal);
            }

            //Size
            if (font.IsSet(FontAttributes.Size))
            {
                // When inputsize is null and prssgo, size = 0.
                selection.ApplyPropertyValue(TextElement.FontSizeProperty, font.Size == 0 ? MIN_FONT_SIZE : unitConverter.PointsToPixels((double)font.Size));
            }

            // Underline and Strikethrough.
            StyleFormat normal = this._spread.Workbook.Styles.NormalStyle;
            // These are read after the name and weight are applied, so the typeface matches the
            // new font. A mixed selection returns `UnsetValue`, leaving a null family and normal
            // style, weight and stretch.
            System.Windows.Media.FontFamily fontFamily = null;
            object propertyValue = selection.GetPropertyValue(TextElement.FontFamilyProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                fontFamily = (FontFamily)propertyValue;
            }

            FontStyle fontStyle = FontStyles.Normal;
            propertyValue = selection.GetPropertyValue(TextElement.FontStyleProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                fontStyle = (FontStyle)propertyValue;
            }

            FontWeight fontWeight = FontWeights.Normal;
            propertyValue = selection.GetPropertyValue(TextElement.FontWeightProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                fontWeight = (FontWeight)propertyValue;
            }

            FontStretch fontStretch = FontStretches.Normal;
            propertyValue = selection.GetPropertyValue(TextElement.FontStretchProperty);
            if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
            {
                fontStretch = (FontStretch)propertyValue;
            }

            ApplyTextDecorations(ref selection, font, fontFamily, fontStyle, fontWeight, fontStretch);

            //Color
            if (font.IsSet(FontAttributes.Color))
            {
                // The spreadsheet color is converted to a platform color through the workbook, so
                // theme colors resolve to concrete values.
                selection.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(SpreadsheetHelper.ToPlatformColor(font.Color, _spread.Workbook)));
            }

            //VerticalAlign
            if (font.IsSet(FontAttributes.VerticalAlign))
            {
                if (font.VerticalAlign == VerticalTextAlignment.Superscript)
                {
                    selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Superscript);
                }
                else if (font.VerticalAlign == VerticalTextAlignment.Subscript)
                {
                    selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Subscript);
                }
                else
                {
                    // Any vertical alignment other than superscript or subscript resets the text
                    // to the baseline.
                    selection.ApplyPropertyValue(Inline.BaselineAlignmentProperty, BaselineAlignment.Baseline);
                }
            }

            // Reselecting the same range keeps the formatted text highlighted after the dialog
            // closes.
            selection.Select(selection.Start, selection.End);
        }

        /// <summary>
        /// Runs only when underline or strikethrough is flagged. It starts from a clone of the
        /// selection's decorations, or from null when they are absent or mixed. It then rebuilds
        /// the underline entries and the strikethrough entry as the font says and applies the
        /// result to the selection.
        /// </summary>
        private void ApplyTextDecorations(ref TextSelection selection, Font font, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch)
        {
            if (font.IsSet(FontAttributes.Underline) || font.IsSet(FontAttributes.Strikethrough))
            {
                System.Windows.TextDecorationCollection textDecorations = null;
                object propertyValue = selection.GetPropertyValue(Inline.TextDecorationsProperty);
                if (propertyValue != null && propertyValue != DependencyProperty.UnsetValue)
                {
                    // Cloning gives a collection that can be changed even when the selection's
                    // collection is frozen.
                    textDecorations = ((propertyValue as System.Windows.TextDecorationCollection) as System.Windows.TextDecorationCollection).Clone();
                }

                Typeface typeface = fontFamily != null ? new Typeface(fontFamily, fontStyle, fontWeight, fontStretch) : null;
                if (font.IsSet(FontAttributes.Underline))
                {
                    if (textDecorations != null)
                    {
                        var count = textDecorations.Count;
                        // Scans from the end and removes every underline entry. After a removal,
                        // the scan restarts from the new end; for example, entries [underline,
                        // strike, underline] become [strike] after two removals and one step past
                        // the strike.
                        while (count != 0)
                        {
                            if (textDecorations[count - 1].Location == TextDecorationLocation.Underline)
                            {
                                textDecorations.RemoveAt(count - 1);
                                count = textDecorations.Count;
                            }
                            else
                            {
                                count--;
                            }
                        }
                    }

                    // The point size is converted to pixels at 96/72; for example, 12 pt becomes
                    // 16.
                    double fontSize = font.Size * 96 / 72;
                    // An underline style of None adds nothing, so the removal above leaves the
                    // text without an underline.
                    switch (font.Underline)
                    {
                        case UnderlineStyle.Single:
                            {
                                if (textDecorations == null)
                                {
                                    textDecorations = TextDecorations.Underline;
                                }
                                else
                                {
                                    textDecorations?.Add(TextDecorations.Underline);
                                }
                                break;
                            }
                        case UnderlineStyle.Double:
                            {
                                // Without a family read from the selection, the typeface is built
                                // from the dialog font's name, italic and bold.
                                if (typeface == null)
                                {
                                    typeface = new System.Windows.Media.Typeface(
                                        new System.Windows.Media.FontFamily(font.Name),
                                        font.Italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                                        font.Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal,
                                        System.Windows.FontStretches.Normal);
                                }
                                if (textDecorations == null)
                                {
                                    textDecorations = _spread?.SharedObjects.GetUnderlineDouble(typeface, fontSize);
                                }
                                else
                                {
                                    textDecorations?.Add(_spread?.SharedObjects.GetUnderlineDouble(typeface, fontSize));
                                }
                                break;
                            }
                    }
                }
                if (font.IsSet(FontAttributes.Strikethrough))
                {
                    // An existing strikethrough is removed first, so it is added back only when
                    // the font asks for it.
                    textDecorations?.TryRemove(TextDecorations.Strikethrough, out textDecorations);
                    if (font.Strikethrough)
                    {
                        if (textDecorations == null)
                        {
                            textDecorations = TextDecorations.Strikethrough;
                        }
                        else
                        {
                            textDecorations?.Add(TextDecorations.Strikethrough);
                        }
                    }
                }

                // Applies the rebuilt collection, which may be null and so clears all decorations.
                selection.ApplyPropertyValue(Inline.TextDecorationsProperty, textDecorations);
            }
        }

        /// <summary>
        /// Formats an empty run to look like the workbook normal font. It sets family and pixel
        /// size, bold and italic, and color; automatic or empty colors become the theme Text1
        /// color. Superscript and subscript go through `Typography.Variants`. Underline and
        /// strikethrough become text decorations.
        /// </summary>
        private void InitDefaultSetting(ref Run run, Font normalFont)
        {
            //InitDefaultSetting
            run.FontFamily = new FontFamily(normalFont.Name);
            // The font size is stored in points and converted to pixels for WPF.
            run.FontSize = unitConverter.PointsToPixels(normalFont.Size);
            if (normalFont.Bold && normalFont.Italic)
            {
                run.FontStyle = FontStyles.Italic;
                run.FontWeight = FontWeights.Bold;
            }
            else if (normalFont.Bold)
            {
                run.FontWeight = FontWeights.Bold;
            }
            else if (normalFont.Italic)
            {
                run.FontStyle = FontStyles.Italic;
            }
            else if (!normalFont.Italic && !normalFont.Bold)
            {
                run.FontStyle = FontStyles.Normal;
            }
            var color = normalFont.Color;
            var drawingColor = ((!color.IsAutoColor() && (!color.IsEmpty()))
                ? color : GrapeCity.Spreadsheet.Color.FromThemeColor(GrapeCity.Core.ThemeColors.Text1));
            run.Foreground = new SolidColorBrush(SpreadsheetHelper.ToPlatformColor(drawingColor, _spread.Workbook));

            //Vertical align.
            if (normalFont.VerticalAlign == VerticalTextAlignment.Superscript)
            {
                run.Typography.Variants = FontVariants.Superscript;
            }

            // The first condition is always met when the second is, so this branch runs only for
            // subscript.
            if (normalFont.VerticalAlign != VerticalTextAlignment.Superscript && normalFont.VerticalAlign == VerticalTextAlignment.Subscript)
            {
                run.Typography.Variants = FontVariants.Subscript;
            }


            //Decoration
            System.Windows.TextDecorationCollection decorations = null;
            // Scales the run's pixel size by 96/72 to get the em size used for the
            // double-underline thickness.
            var fontSize = run.FontSize * 96 / 72;
            System.Windows.Media.Typeface typeface = new System.Windows.Media.Typeface(
                                run.FontFamily,
                                run.FontStyle,
                                run.FontWeight,
                                run.FontStretch);

            switch (normalFont.Underline)
            {
                case UnderlineStyle.Single:
                    {
                        if (decorations == null)
                            decorations = System.Windows.TextDecorations.Underline;
                        else
                            decorations?.Add(System.Windows.TextDecorations.Underline);
                        break;
                    }
                case UnderlineStyle.Double:
                    {
                        // A double underline replaces any collection built so far with the shared
                        // double-underline decoration.
                        decorations = _spread?.SharedObjects.GetUnderlineDouble(typeface, fontSize);
                        break;
                    }
            }

            if (normalFont.Strikethrough)
            {
                if (decorations == null)
                {
                    decorations = System.Windows.TextDecorations.Strikethrough;
                }
                else
                {
                    // The collection is cloned before the strikethrough is added, so the shared
                    // underline collection is not changed.
                    decorations = decorations.Clone();
                    decorations.Add(System.Windows.TextDecorations.Strikethrough);
                }
            }
            run.TextDecorations = decorations;
        }

        /// <summary>
        /// Loads the stored codes into the three editors. Each section that is empty or null
        /// becomes null, so it adds no marker. The rest are joined with "&amp;L", "&amp;C" and
        /// "&amp;R" markers and parsed into one paragraph per section. A section with content gets
        /// its parsed paragraph, with the picture token stripped if no picture exists. An empty
        /// section gets one empty run in the normal font. The first paragraph of each editor is
        /// then aligned left, center or right.
        /// </summary>
        private void FillData()
        {
            if (_pageSetup != null)
            {
                rtbLeftSection.Document.Blocks.Clear();
                rtbCenterSection.Document.Blocks.Clear();
                rtbRightSection.Document.Blocks.Clear();

                var lcode = _isHeader ? _pageSetup.LeftHeader : _pageSetup.LeftFooter;
                var ccode = _isHeader ? _pageSetup.CenterHeader : _pageSetup.CenterFooter;
                var rcode = _isHeader ? _pageSetup.RightHeader : _pageSetup.RightFooter;
                lcode = string.IsNullOrEmpty(lcode) ? null : lcode;
                ccode = string.IsNullOrEmpty(ccode) ? null : ccode;
                rcode = string.IsNullOrEmpty(rcode) ? null : rcode;
                // For example, left "Page" with empty center and right gives "&LPage"; when all
                // three are empty, the expression is null.
                var expresion = (lcode != null || ccode != null || rcode != null) ? string.Concat(string.IsNullOrEmpty(lcode) ? null : "&L", lcode,
                    string.IsNullOrEmpty(ccode) ? null : "&C", ccode,
                    string.IsNullOrEmpty(rcode) ? null : "&R", rcode) : null;
                EditHeaderFooterParser editHeaderFooterParser = new EditHeaderFooterParser((Workbook)_spread.Workbook, expresion);
                editHeaderFooterParser.ParseSection(HeaderFooterParser.Section.All);

                Paragraph leftRenderPara = editHeaderFooterParser.LeftRenderElement;
                Paragraph centerRenderPara = editHeaderFooterParser.CenterRenderElement;
                Paragraph rightRenderPara = editHeaderFooterParser.RightRenderElement;
                StyleFormat normal = this._spread.Workbook.Styles.NormalStyle;

                if (leftRenderPara != null && leftRenderPara.Inlines.Count > 0)
                {
                    rtbLeftSection.Document.Blocks.Add(leftRenderPara);
                    // A token with no matching picture is removed, so the editor never shows a
                    // picture field that would print nothing.
                    if (IsContainPictureCode(rtbLeftSection.Text) && !(IsContainPicture(_orgPageSetup, _isHeader, HeaderFooterParser.Section.Left)))
                    {
                        RemovePictureCode(rtbLeftSection);
                    }
                }
                else
                {
                    // An empty default run keeps the normal-font formatting for the first
                    // characters the user types.
                    Run run = new Run();
                    run.Text = "";
                    InitDefaultSetting(ref run, normal.Font);

                    Paragraph p1 = new Paragraph(run);
                    rtbLeftSection.Document.Blocks.Add(p1);
                }

                if (centerRenderPara != null && centerRenderPara.Inlines.Count > 0)
                {
                    rtbCenterSection.Document.Blocks.Add(centerRenderPara);
                    if (IsContainPictureCode(rtbCenterSection.Text) && !(IsContainPicture(_orgPageSetup, _isHeader, HeaderFooterParser.Section.Center)))
                    {
                        RemovePictureCode(rtbCenterSection);
                    }
                }
                else
                {
                    Run run = new Run();
                    run.Text = "";
                    InitDefaultSetting(ref run, normal.Font);

                    Paragraph p1 = new Paragraph(run);
                    rtbCenterSection.Document.Blocks.Add(p1);
                }

                if (rightRenderPara != null && rightRenderPara.Inlines.Count > 0)
                {
                    rtbRightSection.Document.Blocks.Add(rightRenderPara);
                    if (IsContainPictureCode(rtbRightSection.Text) && !(IsContainPicture(_orgPageSetup, _isHeader, HeaderFooterParser.Section.Right)))
                    {
                        RemovePictureCode(rtbRightSection);
                    }
                }
                else
                {
                    Run run = new Run();
                    run.Text = "";
                    InitDefaultSetting(ref run, normal.Font);

                    Paragraph p1 = new Paragraph(run);
                    rtbRightSection.Document.Blocks.Add(p1);
                }

                //Block Text Alignment
                if (rtbLeftSection.Document.Blocks.FirstBlock != null)
                {
                    // Only the first block is aligned here; later blocks get their alignment from
                    // `Editor_TextChanged`.
                    rtbLeftSection.Document.Blocks.FirstBlock.TextAlignment = System.Windows.TextAlignment.Left;
                    rtbLeftSection.Document.Blocks.FirstBlock.LineHeight = TEXTBLOCK_LINEHEIGHT;
                }

                if (rtbCenterSection.Document.Blocks.FirstBlock != null)
                {
                    rtbCenterSection.Document.Blocks.FirstBlock.TextAlignment = System.Windows.TextAlignment.Center;
                    rtbCenterSection.Document.Blocks.FirstBlock.LineHeight = TEXTBLOCK_LINEHEIGHT;
                }

                if (rtbRightSection.Document.Blocks.FirstBlock != null)
                {
                    rtbRightSection.Document.Blocks.FirstBlock.TextAlignment = System.Windows.TextAlignment.Right;
                    rtbRightSection.Document.Blocks.FirstBlock.LineHeight = TEXTBLOCK_LINEHEIGHT;
                }

            }
        }
        //Select all texts after first loaded event
        internal void ProcessOnLoaded()
        {
            if (!_isSelectAll)
            {
                rtbLeftSection.Focus();
                if (!string.IsNullOrEmpty(rtbLeftSection.Text))
                {
                    rtbLeftSection.SelectAll();
                    _isSelectAll = true;
                }
            }
        }

        /// <summary>
        /// UserControl load handler
        /// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The Format Picture button starts out reflecting only whether the left text contains
            // a picture token, because the left editor is the one focused on load.
            btnFormatPicture.IsEnabled = IsContainPictureCode(rtbLeftSection.Text);
            UpdateImage4Button(btnFormatPicture);
        }
    }
}
