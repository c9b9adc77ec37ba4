/*
 * Backs a dialog control that creates or modifies a named workbook style. On load it looks up the
 * style by the given name, falls back to the built-in Normal style, copies its format into a
 * working StyleFormat, proposes a name and fills six include checkboxes whose labels summarize
 * each part of that format. The Format button opens the spreadsheet's Format Cells dialog seeded
 * from the working format, merges the result back, ticks the checkbox of every part the result
 * sets and rebuilds the label texts. ValidateValue checks the typed name, and Value packs the
 * format, names and include flags into a NamedStyleInfo. Two static helpers copy a StyleFormat
 * onto an IStyle and build a gradient Fill from an interior.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Commands;
using ReportDesign.Common;
using ReportDesign.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Border = GrapeCity.Spreadsheet.Border;
using Color = GrapeCity.Spreadsheet.Color;
using FontStyle = GrapeCity.Spreadsheet.FontStyle;
using GradientStop = GrapeCity.Spreadsheet.GradientStop;
using HorizontalAlignment = GrapeCity.Spreadsheet.HorizontalAlignment;
using VerticalAlignment = GrapeCity.Spreadsheet.VerticalAlignment;

namespace ReportDesign.Controls
{
    using BorderLine = GrapeCity.Spreadsheet.BorderLine;
    using BorderLineStyle = GrapeCity.Spreadsheet.BorderLineStyle;
    /// <summary>
    /// Interaction logic for NamedStyleCreateControl.xaml
    /// </summary>
    internal partial class NamedStyleCreateConrol : UserControl, IDesignerDialogControl, IValidateSupportControl
    {
        /// <summary>
        /// Spreadsheet whose Workbook supplies the style collection, the active selection and the
        /// culture used by the methods below.
        /// </summary>
        private readonly BelnoRex _spread;
        /// <summary>
        /// Name given by the caller: looked up on load, compared with the edited name in
        /// ValidateValue, and carried in Value as the original name.
        /// </summary>
        internal readonly string _styleName;
        /// <summary>
        /// Style resolved on load; it is the Normal style when _styleName is not found in the
        /// workbook.
        /// </summary>
        private IStyle _style;
        /// <summary>
        /// Working format: seeded from _style on load, merged with each confirmed Format Cells
        /// result, summarized into the label texts and returned through Value.
        /// </summary>
        private StyleFormat _styleFormat;
        /// <summary>
        /// Create or Modify; it picks the proposed name, the includes caption, whether the name box
        /// is enabled and how ValidateValue treats an existing name.
        /// </summary>
        private NamedStyleCreateAction _action;

        /// <summary>
        /// Loaded is hooked here, so all setup that reads _spread and _styleName runs later, after
        /// the public constructor has stored them.
        /// </summary>
        private NamedStyleCreateConrol()
        {
            InitializeComponent();
            Loaded += NamedStyleCreateConrol_Loaded;
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent and the Loaded hookup first; the fields are
        /// set before the control can be loaded.
        /// </summary>
        public NamedStyleCreateConrol(BelnoRex spread, NamedStyleCreateAction action, string styleName) : this()
        {
            _spread = spread;
            _action = action;
            _styleName = styleName;
        }

        /// <summary>
        /// Label texts for the six checkboxes: each is the bare category caption, or the caption
        /// plus a summary of that part of the format; UpdateFormatText builds them and
        /// CheckBox_ContentUpdate shows them while the box is checked.
        /// </summary>
        private string NumberFormatText { get; set; }
        private string AlignFormatText { get; set; }
        private string FontFormatText { get; set; }
        private string BorderFormatText { get; set; }
        private string FillFormatText { get; set; }
        private string ProtectFormatText { get; set; }

        public ICommand Command { get; set; }

        /// <summary>
        /// Read by the dialog host: each get builds a new NamedStyleInfo from the working format,
        /// the trimmed text of the name box, the original _styleName and the six checkbox states,
        /// and the casts need every IsChecked to be true or false rather than null. Assignments are
        /// ignored.
        /// </summary>
        public object Value
        {
            get
            {
                return new NamedStyleInfo(_styleFormat, txtStyleName.Text.Trim(), _styleName)
                {
                    IncludeNumber = (bool)chkIncludeNumber.IsChecked,
                    IncludeAlignment = (bool)chkIncludeAlignment.IsChecked,
                    IncludeFont = (bool)chkIncludeFont.IsChecked,
                    IncludeBorder = (bool)chkIncludeBorder.IsChecked,
                    IncludePatterns = (bool)chkIncludeFill.IsChecked,
                    IncludeProtection = (bool)chkIncludeProtect.IsChecked
                };
            }
            set
            {

            }
        }
        public IDesignerDialogControl DialogControl { get; set; }

        /// <summary>
        /// Proposes an unused name made of a prefix, a space and a number. Create takes the prefix
        /// from resource Ribbon_Style_Text and starts at 1; any other action uses the source
        /// style's own name and starts at 2. Example with prefix P: if "P 1" and "P 2" exist, the
        /// loop tries "P 3" and returns it.
        /// </summary>
        private string GetNewStyleName(IStyle style, NamedStyleCreateAction action)
        {
            // Without a source style no name is proposed.
            if (style == null)
                return null;

            var name = string.Empty;
            var styles = _spread.Workbook.Styles;
            int i = action == NamedStyleCreateAction.Create ? 1 : 2;
            string prefix = action == NamedStyleCreateAction.Create ? ResourceHelper.GetString("Ribbon_Style_Text") : style.Name;
            name = $"{prefix} {i}";
            // A null lookup counts as a free name, so the loop stops at the first number not
            // already in the collection.
            while (styles[name] != null)
            {
                i++;
                name = $"{prefix} {i}";
            }
            return name;
        }

        /// <summary>
        /// Sets the localized captions; the includes caption has a separate resource for Create.
        /// </summary>
        private void UpdateUIResources()
        {
            lblStyleName.Content = ResourceHelper.GetString("Ribbon_Home_NamedStyle_StyleName");
            btnFormat.Content = ResourceHelper.GetString("Ribbon_Home_Format_Text");
            lblIncludes.Text = _action == NamedStyleCreateAction.Create ? ResourceHelper.GetString("Ribbon_Home_NamedStyle_StyleIncludesCreate") : ResourceHelper.GetString("Ribbon_Home_NamedStyle_StyleIncludes");
        }

        /// <summary>
        /// Rebuilds all six label texts. Each first gets its bare caption, and an empty format
        /// leaves them that way; otherwise every part gets its summary appended to the caption.
        /// </summary>
        private void UpdateFormatText(StyleFormat styleFormat)
        {
            NumberFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Number");
            AlignFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment");
            FontFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Font");
            BorderFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Border");
            FillFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Fill");
            ProtectFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Protection");
            if (styleFormat.IsEmpty())
                return;

            // A number format equal to General shows the localized General category name; any
            // other shows its raw format code.
            NumberFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Number") +
                (styleFormat.NumberFormat.Equals(NumberFormat.General) ? ResourceHelper.GetString("HomeRibbonNumberFormat.Category.General") : styleFormat.NumberFormatCode);

            // Joins the horizontal text, ", ", the vertical text with its wrap and rotation
            // details, and the shrink part, which brings its own leading ", " when present.
            AlignFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment") +
                GetAlignmentSettingText(styleFormat, true) + ", " +
                GetAlignmentSettingText(styleFormat, false) +
                GetAlignmentSettingText(styleFormat, null);

            FontFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Font") +
                GetFontSettingText(styleFormat.Font);

            BorderFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Border") +
                GetBordersSettingText(styleFormat.Border);

            // Fill is summarized only as shaded or not shaded; its colors are not listed.
            FillFormatText = ResourceHelper.GetString("Ribbon_Home_NamedStyle_Fill") +
                (styleFormat.Fill.IsNoFill() ? ResourceHelper.GetString("Ribbon_Home_NamedStyle_NoShading") : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Shaded"));
            // Protection is shown only through the Locked flag.
            ProtectFormatText = $"{ResourceHelper.GetString("Ribbon_Home_NamedStyle_Protection")}" +
                $"{(styleFormat.Protection.Locked ? ResourceHelper.GetString("Ribbon_DiagonalDown_Locked") : ResourceHelper.GetString("Ribbon_DiagonalDown_NoProtection"))}";
        }

        /// <summary>
        /// The nullable flag selects one part of the alignment summary: true gives the horizontal
        /// text, false the vertical text with wrap and rotation, and null only the shrink-to-fit
        /// text. Callers pass each value in turn.
        /// </summary>
        private string GetAlignmentSettingText(StyleFormat style, bool? isHozAlign = true)
        {
            var sb = new System.Text.StringBuilder();
            if (isHozAlign == true)
            {
                switch (style.Alignment.HAlignment)
                {
                    case GrapeCity.Spreadsheet.HorizontalAlignment.Left:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Left"));
                        // Indent is shown only for Left. An indent above 1 uses the MultiIndent
                        // resource as a format string with the indent as its argument, and an
                        // indent of exactly 1 formats the Left resource; either result is wrapped
                        // in parentheses, e.g. indent 3 appends "(" + MultiIndent formatted with 3
                        // + ")".
                        if (style.Alignment.Indent > 0)
                        {
                            string indentStr = string.Format(style.Alignment.Indent > 1 ? ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_MultiIndent") : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Left"), style.Alignment.Indent);
                            sb.Append($"({indentStr})");
                        }
                        break;

                    case GrapeCity.Spreadsheet.HorizontalAlignment.Center:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Center"));
                        break;

                    case GrapeCity.Spreadsheet.HorizontalAlignment.Right:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Right"));
                        break;

                    case GrapeCity.Spreadsheet.HorizontalAlignment.Justify:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Justify"));
                        break;

                    case GrapeCity.Spreadsheet.HorizontalAlignment.Distributed:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Distributed"));
                        break;

                    case GrapeCity.Spreadsheet.HorizontalAlignment.Fill:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Fill"));
                        break;

                    case GrapeCity.Spreadsheet.HorizontalAlignment.CenterAcrossSelection:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_CenterAcrossSelection"));
                        break;

                    // General and any value not listed above both get the General text.
                    default:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_General"));
                        break;
                }
            }
            else if (isHozAlign == false)
            {
                switch (style.Alignment.VAlignment)
                {
                    case GrapeCity.Spreadsheet.VerticalAlignment.Top:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Top"));
                        break;

                    case GrapeCity.Spreadsheet.VerticalAlignment.Bottom:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Bottom"));
                        break;

                    case GrapeCity.Spreadsheet.VerticalAlignment.Justify:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Justify"));
                        break;

                    case GrapeCity.Spreadsheet.VerticalAlignment.Distributed:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Distributed"));
                        break;

                    // Center itself and any value not listed above both get the Center text.
                    default:
                        sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Center"));
                        break;
                }

                // The "aligned" word always follows the vertical name, and wrap text is then added
                // in parentheses.
                sb.Append($" {ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_Aligned")}");
                if (style.Alignment.WrapText)
                {
                    sb.Append($" ({ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_WrapText")})");
                }

                // A rotation of 0 adds nothing. The value 255 gets the RotatedVertical text,
                // positive values fill their degrees into RotatedUp, and negative values fill
                // their absolute value into RotatedDown, e.g. -45 formats 45.
                if (style.Alignment.TextRotation != 0)
                {
                    sb.Append(", ");
                    if (style.Alignment.TextRotation == 255)
                    {
                        sb.Append(string.Format($"{ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_RotatedVertical")}"));
                    }
                    else if (style.Alignment.TextRotation > 0)
                    {
                        sb.Append(string.Format($"{ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_RotatedUp")}", style.Alignment.TextRotation));
                    }
                    else
                    {
                        sb.Append(string.Format($"{ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_RotatedDown")}", Math.Abs(style.Alignment.TextRotation)));
                    }
                }
            }
            else
            {
                // The shrink part is empty unless ShrinkToFit is set, so the caller can append it
                // directly after the vertical text.
                if (style.Alignment.ShrinkToFit)
                {
                    sb.Append(", ");
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_ShrinkToFit"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the font summary in a fixed order: name and size, bold/italic, underline,
        /// strikethrough, superscript or subscript, then color with tint. Example: a bold,
        /// single-underlined font of size 11 gives the name, " 11", ", " + Bold text and " " +
        /// Underline text.
        /// </summary>
        private string GetFontSettingText(Font font)
        {
            var sb = new System.Text.StringBuilder();
            string strDouhao = ", ";
            sb.Append(font.Name);
            sb.Append(" " + font.Size.ToString());
            // Bold and italic together get one combined text instead of two.
            if (font.Italic || font.Bold)
            {
                sb.Append(", ");
                if (font.Italic && font.Bold)
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_BoldItalic"));
                }
                else if (font.Italic)
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_Italic"));
                }
                else
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_Bold"));
                }
            }

            // Single, Double and SingleAccounting have their own texts; any other underline that
            // is not None gets the DoubleAccounting text.
            if (font.Underline != UnderlineStyle.None)
            {
                sb.Append(" ");
                if (font.Underline == UnderlineStyle.Single)
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_Underline"));
                }
                else if (font.Underline == UnderlineStyle.Double)
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_UnderlineDouble"));
                }
                else if (font.Underline == UnderlineStyle.SingleAccounting)
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_SingleAccounting"));
                }
                else
                {
                    sb.Append(ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_DoubleAccounting"));
                }
            }

            if (font.Strikethrough)
            {
                sb.Append(" " + ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_Strikethrough"));
            }
            // Superscript and subscript exclude each other here; only one of them can be appended.
            if (font.VerticalAlign == VerticalTextAlignment.Superscript)
            {
                sb.Append(" " + ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_Superscript"));
            }
            else if (font.VerticalAlign == VerticalTextAlignment.Subscript)
            {
                sb.Append(" " + ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment_FontStyle_Subscript"));
            }

            // An unset color adds nothing. Color types other than Theme and RGB are printed as
            // "RGB(r, g, b)" from their components with a trailing space; a Theme color uses its
            // own ToString as the resource key; an RGB color is converted to an indexed color and
            // shown by that color's ToString with square brackets removed.
            if (font.Color.Type != ColorType.UnSet)
            {
                string colorText = string.Empty;
                if (!(font.Color.Type == ColorType.Theme || font.Color.Type == ColorType.RGB))
                {
                    sb.Append($" RGB({font.Color.R}, {font.Color.G}, {font.Color.B}) ");
                }
                else
                {
                    if (font.Color.Type == ColorType.Theme)
                    {
                        sb.Append(strDouhao + ResourceHelper.GetString(font.Color.ToString()));
                    }
                    else
                    {
                        var c = font.Color.ToIndexedColor();
                        string colorString = Color.FromIndexedColor(c).ToString().Replace("[", "").Replace("]", "");
                        sb.Append(strDouhao + colorString);
                    }

                    // Only Theme and RGB colors reach the tint text. The tint is rounded to two
                    // decimals and shown as a percentage, e.g. 0.4 gives Lighter 40% and -0.25
                    // gives Darker 25%.
                    if (font.Color.Tint != 0)
                    {
                        var tint = Math.Round(font.Color.Tint, 2);
                        if (tint > 0)
                        {
                            sb.Append($"{strDouhao}{ResourceHelper.GetString("Dialog_Colors_Lighter")} {(tint * 100).ToString()}%");
                        }
                        else
                        {
                            sb.Append($"{strDouhao}{ResourceHelper.GetString("Dialog_Colors_Darker")} {(-tint * 100).ToString()}%");
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The &amp;&amp; terms bind before ||, so the no-border text is used when all four sides
        /// are None and both diagonals are off, or when border.IsEmpty() is true. Otherwise each
        /// drawn side is listed in the order left, right, top, bottom, diagonal up, diagonal down,
        /// and i counts them to pick the singular or plural border word.
        /// </summary>
        private string GetBordersSettingText(Border border)
        {
            var sb = new System.Text.StringBuilder();

            if (border.Left.Style == BorderLineStyle.None && border.Right.Style == BorderLineStyle.None && border.Top.Style == BorderLineStyle.None && border.Bottom.Style == BorderLineStyle.None
                && border.DiagonalUp == false && border.DiagonalDown == false || border.IsEmpty())
            {
                sb.Append(ResourceHelper.GetString("Ribbon_NoBorder_Text"));
            }
            else
            {
                //Border
                int i = 0;
                // Every piece is appended as " name,", so one trailing comma has to be dropped
                // afterwards. Example: left and top give " Left, Top," before trimming.
                var sbTypes = new System.Text.StringBuilder();
                if (border.Left.Style != BorderLineStyle.None)
                {
                    sbTypes.Append($" {ResourceHelper.GetString("Ribbon_Left_Text")},");
                    i++;
                }

                if (border.Right.Style != BorderLineStyle.None)
                {
                    sbTypes.Append($" {ResourceHelper.GetString("Ribbon_Right_Text")},");
                    i++;
                }

                if (border.Top.Style != BorderLineStyle.None)
                {
                    sbTypes.Append($" {ResourceHelper.GetString("Ribbon_Top_Text")},");
                    i++;
                }
                if (border.Bottom.Style != BorderLineStyle.None)
                {
                    sbTypes.Append($" {ResourceHelper.GetString("Ribbon_Bottom_Text")},");
                    i++;
                }

                if (border.DiagonalUp)
                {
                    sbTypes.Append($" {ResourceHelper.GetString("Ribbon_DiagonalUp_Text")},");
                    i++;
                }

                if (border.DiagonalDown)
                {
                    sbTypes.Append($" {ResourceHelper.GetString("Ribbon_DiagonalDown_Text")},");
                    i++;
                }

                string typeStr = sbTypes.ToString();
                if (typeStr.Length > 0 && typeStr.LastIndexOf(',') != -1)
                {
                    // Removes the final character, which is the comma after the last listed side.
                    typeStr = typeStr[..^1];
                }
                sb.Append(typeStr);
                // One listed side uses the single-border text and two or more use the plural one,
                // e.g. " Left, Top" followed by the plural word.
                sb.Append($" {(i == 1 ? ResourceHelper.GetString("Ribbon_SingleBorder_Text") : ResourceHelper.GetString("Ribbon_Borders_Text"))}");

            }
            return sb.ToString();
        }

        /// <summary>
        /// For every part the dialog result sets, ticks its checkbox and adds that part's flag to
        /// _styleFormat.Applyment. Parts the result leaves empty keep their current checkbox state
        /// and flags, so this method never unchecks a box.
        /// </summary>
        private void CheckBox_StateUpdate(ref StyleFormat newFormat)
        {
            if (!newFormat.NumberFormat.IsEmpty())
            {
                chkIncludeNumber.IsChecked = true;
                _styleFormat.Applyment |= StyleFormatApplyment.NumberFormat;
            }

            if (!newFormat.Alignment.IsEmpty())
            {
                chkIncludeAlignment.IsChecked = true;
                _styleFormat.Applyment |= StyleFormatApplyment.Alignment;
            }

            if (!newFormat.Font.IsEmpty())
            {
                chkIncludeFont.IsChecked = true;
                _styleFormat.Applyment |= StyleFormatApplyment.Font;
            }

            if (!newFormat.Border.IsEmpty())
            {
                chkIncludeBorder.IsChecked = true;
                _styleFormat.Applyment |= StyleFormatApplyment.Border;
            }

            if (!newFormat.Fill.IsEmpty())
            {
                chkIncludeFill.IsChecked = true;
                _styleFormat.Applyment |= StyleFormatApplyment.Fill;
            }

            if (!newFormat.Protection.IsEmpty())
            {
                chkIncludeProtect.IsChecked = true;
                _styleFormat.Applyment |= StyleFormatApplyment.Protection;
            }
        }

        /// <summary>
        /// Finds the checkbox by Name among the six and sets its label: the full summary text while
        /// checked, the bare caption while unchecked. A null checkbox is ignored, and
        /// IsChecked.Value needs a non-null state.
        /// </summary>
        private void CheckBox_ContentUpdate(CheckBox checkBox)
        {
            if (checkBox == null)
                return;

            if (chkIncludeNumber.Name.Equals(checkBox.Name))
            {
                chkIncludeNumberAccessText.Text = checkBox.IsChecked.Value ? NumberFormatText : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Number") + "";
            }
            else if (chkIncludeAlignment.Name.Equals(checkBox.Name))
            {
                chkIncludeAlignmentAccessText.Text = checkBox.IsChecked.Value ? AlignFormatText : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Alignment") + "";
            }
            else if (chkIncludeFont.Name.Equals(checkBox.Name))
            {
                chkIncludeFontAccessText.Text = checkBox.IsChecked.Value ? FontFormatText : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Font") + " ";
            }
            else if (chkIncludeBorder.Name.Equals(checkBox.Name))
            {
                chkIncludeBorderAccessText.Text = checkBox.IsChecked.Value ? BorderFormatText : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Border") + "";
            }
            else if (chkIncludeFill.Name.Equals(checkBox.Name))
            {
                chkIncludeFillAccessText.Text = checkBox.IsChecked.Value ? FillFormatText : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Fill") + "";
            }
            else if (chkIncludeProtect.Name.Equals(checkBox.Name))
            {
                chkIncludeProtectAccessText.Text = checkBox.IsChecked.Value ? ProtectFormatText : ResourceHelper.GetString("Ribbon_Home_NamedStyle_Protection") + "";
            }
        }

        /// <summary>
        /// Runs once the control is loaded, so _spread and _styleName are already set. The order
        /// matters: the style and its format must be resolved before the name and texts are built,
        /// and the checkbox labels can only be refreshed after UpdateFormatText has filled the six
        /// texts.
        /// </summary>
        private void NamedStyleCreateConrol_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUIResources();

            // An unknown name, including one for a style about to be created, falls back to the
            // built-in Normal style.
            this._style = _spread.Workbook.Styles[_styleName];
            if (_style == null)
                _style = _spread.Workbook.Styles[BuiltInStyle.Normal];
            // Reads the style's format through the concrete Workbook's style collection, so the
            // workbook must be a Workbook.
            _styleFormat = ((Workbook)_spread.Workbook).Styles.GetStyleFormat(_style);

            string initialName;
            if (_action == NamedStyleCreateAction.Modify)
            {
                // Modify keeps the current name, and a built-in style's name box is disabled,
                // which also makes ValidateValue skip its checks.
                txtStyleName.IsEnabled = !_style.BuiltIn;
                initialName = _style.Name;
            }
            else
            {
                // Create and any other action get a freshly proposed, unused name.
                txtStyleName.IsEnabled = true;
                initialName = GetNewStyleName(_style, _action);
            }

            txtStyleName.Text = initialName;
            UpdateFormatText(_styleFormat);

            // Selecting the whole proposed name lets typing replace it at once.
            txtStyleName.Focus();
            txtStyleName.SelectAll();

            //initial check states
            if (_style == null)
                return;

            // The checkboxes start from the style's own include flags, not from which parts of its
            // format are set.
            chkIncludeNumber.IsChecked = _style.IncludeNumber;
            chkIncludeAlignment.IsChecked = _style.IncludeAlignment;
            chkIncludeFont.IsChecked = _style.IncludeFont;
            chkIncludeBorder.IsChecked = _style.IncludeBorder;
            chkIncludeFill.IsChecked = _style.IncludePatterns;
            chkIncludeProtect.IsChecked = _style.IncludeProtection;

            CheckBox_ContentUpdate(chkIncludeNumber);
            CheckBox_ContentUpdate(chkIncludeAlignment);
            CheckBox_ContentUpdate(chkIncludeFont);
            CheckBox_ContentUpdate(chkIncludeBorder);
            CheckBox_ContentUpdate(chkIncludeFill);
            CheckBox_ContentUpdate(chkIncludeProtect);
        }

        /// <summary>
        /// Builds the format shown in Format Cells. It starts from StyleFormat.Empty and gives a
        /// concrete default for each alignment attribute the working format does not set: General
        /// horizontal, a vertical value chosen by the culture LCID (Center for 1041, Bottom
        /// otherwise), no rotation, no wrap, no shrink and indent 0. It also sets the font's
        /// vertical alignment to None when unset, then combines this provider with the working
        /// format through Styles.Composite.
        /// </summary>
        private void btnFormat_Click(object sender, RoutedEventArgs e)
        {
            var range = _spread.Workbook.ActiveSheet.Selection;
            var wbSet = ((WorkbookBase)_spread.Workbook).WorkbookSet;
            StyleFormat formatProvider = StyleFormat.Empty;
            // Every branch writes align back into formatProvider.Alignment, so the defaults pile
            // up in the same alignment value.
            Alignment align = formatProvider.Alignment;
            if (!_styleFormat.Alignment.IsSet(AlignmentAttributes.HAlignment))
            {
                align.HAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.General;
                formatProvider.Alignment = align;
            }
            if (!_styleFormat.Alignment.IsSet(AlignmentAttributes.VAlignment))
            {
                align.VAlignment = wbSet.Culture.LCID == 1041 ? GrapeCity.Spreadsheet.VerticalAlignment.Center : GrapeCity.Spreadsheet.VerticalAlignment.Bottom;
                formatProvider.Alignment = align;
            }
            if (!_styleFormat.Alignment.IsSet(AlignmentAttributes.TextRotation))
            {
                align.TextRotation = 0;
                formatProvider.Alignment = align;
            }
            if (!_styleFormat.Alignment.IsSet(AlignmentAttributes.WrapText))
            {
                align.WrapText = false;
                formatProvider.Alignment = align;
            }
            if (!_styleFormat.Alignment.IsSet(AlignmentAttributes.ShrinkToFit))
            {
                align.ShrinkToFit = false;
                formatProvider.Alignment = align;
            }
            if (!_styleFormat.Alignment.IsSet(AlignmentAttributes.Indent))
            {
                align.Indent = 0;
                formatProvider.Alignment = align;
            }
            // This test reads the font of the provider, which comes from StyleFormat.Empty, and
            // not the font of the working format.
            var font = formatProvider.Font;
            if (!font.IsSet(FontAttributes.VerticalAlignVal))
            {
                font.VerticalAlign = VerticalTextAlignment.None;
                formatProvider.Font = font;
            }
            Styles.Composite(ref formatProvider, ref _styleFormat);
            // Opens the built-in Format Cells dialog with the prepared format, the spreadsheet's
            // last used tab and the active selection's value.
            var dialog = GrapeCity.Wpf.SpreadSheet.Dialogs.BuiltInDialogs.FormatCells(_spread, null, formatProvider, _spread.FormatCellsRecentTab, 0, range.Value, false);

            // A null dialog and an empty confirmed result both leave the working format and the
            // checkboxes as they were.
            if (dialog == null)
                return;
            if (dialog.ShowDialog(double.NaN, double.NaN))
            {
                StyleFormat newFormat = (StyleFormat)dialog.Value;
                if (newFormat.IsEmpty())
                    return;

                // Checkboxes are ticked from the raw dialog result, before its fill is replaced
                // below.
                CheckBox_StateUpdate(ref newFormat);
                //patch with CF for exsited Fill attribute of existed makeup
                var tmpFill = _styleFormat.Fill;
                if (!newFormat.Fill.IsEmpty())
                    Styles.CompositeCfFill(ref tmpFill, newFormat.Fill);
                newFormat.Fill = tmpFill;
                // Merges the result into the working format, then the texts and all six labels are
                // rebuilt from it.
                Styles.Composite(ref _styleFormat, ref newFormat);
                UpdateFormatText(_styleFormat);

                CheckBox_ContentUpdate(chkIncludeNumber);
                CheckBox_ContentUpdate(chkIncludeAlignment);
                CheckBox_ContentUpdate(chkIncludeFont);
                CheckBox_ContentUpdate(chkIncludeBorder);
                CheckBox_ContentUpdate(chkIncludeFill);
                CheckBox_ContentUpdate(chkIncludeProtect);
            }
        }

        /// <summary>
        /// Shared Click handler of the six checkboxes: it only swaps the clicked box's label
        /// between summary and caption and does not touch _styleFormat.Applyment.
        /// </summary>
        private void CheckBoxInclude_Click(object sender, RoutedEventArgs e)
        {
            CheckBox_ContentUpdate((CheckBox)sender);
        }

        /// <summary>
        /// Validate the input value, it will be used in OK click event.
        /// </summary>
        /// <returns>Whether the value is valid.</returns>
        public bool ValidateValue()
        {
            // A disabled name box, used for built-in styles in Modify, is always valid. Otherwise
            // an empty or whitespace name is rejected, and so is an existing name unless the
            // action is Modify and the text equals the original name. Example: modifying "A" and
            // keeping "A" passes; creating a style named after any existing one fails.
            if (txtStyleName.IsEnabled)
            {
                if (string.IsNullOrWhiteSpace(txtStyleName.Text))
                {
                    MessageBox.Show(ResourceHelper.GetString("Ribbon_Home_NamedStyle_EmptytMsg"), ResourceHelper.GetString("Message_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtStyleName.Focus();
                    return false;
                }
                else if (_spread.Workbook.Styles[txtStyleName.Text.Trim()] != null && (_action != NamedStyleCreateAction.Modify || _styleName != txtStyleName.Text))
                {
                    MessageBox.Show(ResourceHelper.GetString("Ribbon_Home_NamedStyle_ExistMsg"), ResourceHelper.GetString("Message_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    txtStyleName.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Apply StyleFormat to GrapeCity.Spreadsheet.IStyle. 
        /// </summary>
        public static void ApplyIStyleByStyleFormat(StyleFormat styleFormat, GrapeCity.Spreadsheet.IStyle style)
        {
            // An empty format or a null style leaves the style untouched.
            if (styleFormat.IsEmpty() || style == null)
                return;

            // The byte casts convert the enums by numeric value. Alignment is copied only as its
            // horizontal and vertical values, and the number format as its code.
            style.HorizontalAlignment = (HorizontalAlignment)(byte)styleFormat.Alignment.HAlignment;
            style.VerticalAlignment = (VerticalAlignment)(byte)styleFormat.Alignment.VAlignment;
            style.NumberFormat = styleFormat.NumberFormatCode;

            // The subscript or superscript state comes from styleFormat when it sets one, and
            // otherwise from the target style's current font. If both are set on the target font,
            // superscript wins because it is checked last.
            var verticalTextAlignment = VerticalTextAlignment.None;
            // Superscript wins over subscript on the target font because it is checked last, and a
            // vertical alignment set in styleFormat overrides both.
            if (style.Font.Subscript)
            { verticalTextAlignment = VerticalTextAlignment.Subscript; }

            if (style.Font.Superscript)
            { verticalTextAlignment = VerticalTextAlignment.Superscript; }

            if (styleFormat.Font.IsSet(FontAttributes.VerticalAlignVal))
            { verticalTextAlignment = styleFormat.Font.VerticalAlign; }

            // Builds a new Font from styleFormat's font name, size, style, color, underline and
            // theme font together with the resolved vertical alignment, then applies it to the
            // style's font.
            var font = new Font(styleFormat.Font.Name, styleFormat.Font.Size, (FontStyle)(byte)styleFormat.Font.Style,
                styleFormat.Font.Color, (UnderlineStyle)(byte)styleFormat.Font.Underline, (VerticalTextAlignment)(byte)verticalTextAlignment, (ThemeFont)(byte)styleFormat.Font.ThemeFont);
            style.Font.ApplyFont(font);

            // Borders, fill and the Locked flag come straight from styleFormat.
            style.Borders.ApplyBorder(styleFormat.Border);
            style.Interior.ApplyInterior(styleFormat.Fill);
            style.Locked = styleFormat.Protection.Locked;
        }

        /// <summary>
        /// Copies each color stop of the interior's gradient as a position and color pair, keeping
        /// their order, then creates a gradient effect from the gradient's degree and those stops
        /// and has the concrete Workbook's styles turn it into a Fill. With no stops the effect
        /// gets an empty stop array.
        /// </summary>
        public static Fill GetGradientFill(BelnoRex spread, IInterior interior)
        {
            var iStops = new List<GradientStop>();
            GradientFillEffect gradientFillEffect = GradientFillEffect.Empty;
            for (int i = 0; i < interior.Gradient.ColorStops.Count; i++)
            {
                iStops.Add(new GradientStop(interior.Gradient.ColorStops[i].Position,
                    interior.Gradient.ColorStops[i].Color));
            }

            // The Empty value assigned above is always replaced here.
            gradientFillEffect = GradientFillEffect.Create(interior.Gradient.Degree, iStops.ToArray());
            return ((Workbook)spread.Workbook).Styles.CreateGradientFill(gradientFillEffect);
        }
    }
}
