/*
 * Moves formatted text between WPF rich text controls and a header/footer code string, and builds
 * the custom-margin entry for a page setup margins list. Instance methods read and apply font
 * family, size, weight, style, color and decorations on the current selection of the RichTextBox
 * given to the constructor. Static GetFormatedString walks Paragraph and Run inlines and writes
 * &-prefixed codes for font, size, bold, italic, underline, strikethrough and color before each
 * run's text. The two clone methods copy runs between a RichTextBox document and a TextBlock,
 * mapping paragraphs to LineBreaks and back. The margin methods convert IPageSetup inch values
 * with 96 as the DPI argument and label them in centimeters or inches depending on the current
 * region.
 */
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Spreadsheet.IO.OpenXml;
using ReportDesign.Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace ReportDesign.Views
{
    internal partial class PageSetupHelper
    {
        /// <summary>
        /// The editor whose Selection every instance getter and setter reads or changes; it is set
        /// once, by the constructor.
        /// </summary>
        private RichTextBox _richTextBox;

        public PageSetupHelper(RichTextBox richTextBox)
        {
            _richTextBox = richTextBox;
        }

        public void SetFontFamily(FontFamily family)
        {
            _richTextBox.Selection.ApplyPropertyValue(RichTextBox.FontFamilyProperty, family);
        }

        public FontFamily GetFontFamily()
        {
            var ret = _richTextBox.Selection.GetPropertyValue(RichTextBox.FontFamilyProperty);
            // GetPropertyValue yields UnsetValue when the selection spans runs with different
            // values, so a mixed selection reports a default FontFamily instead of reaching the
            // cast.
            if (ret == DependencyProperty.UnsetValue)
                return new FontFamily();
            else
                return (FontFamily)ret;
        }
        
        public void SetFontSize(double size)
        {
            _richTextBox.Selection.ApplyPropertyValue(RichTextBox.FontSizeProperty, size);
        }
        
        public double GetFontSize()
        {
            var ret = _richTextBox.Selection.GetPropertyValue(RichTextBox.FontSizeProperty);
            // Mixed sizes across the selection come back as UnsetValue and are reported as 11.
            if (ret == DependencyProperty.UnsetValue)
                return 11;
            else
                return (double)ret;
        }
        
        public void SetFontWeight(FontWeight fontWeight)
        {
            _richTextBox.Selection.ApplyPropertyValue(RichTextBox.FontWeightProperty, fontWeight);
        }
        
        public FontWeight GetFontWeight()
        {
            var ret = _richTextBox.Selection.GetPropertyValue(RichTextBox.FontWeightProperty);
            // A mixed weight across the selection falls back to Normal; the style and color
            // getters below use the same fallback pattern.
            if (ret == DependencyProperty.UnsetValue)
                return FontWeights.Normal;
            else
                return (FontWeight)ret;
        }
        
        public void SetFontStyle(FontStyle fontStyle)
        {
            _richTextBox.Selection.ApplyPropertyValue(RichTextBox.FontStyleProperty, fontStyle);
        }
        
        public FontStyle GetFontStyle()
        {
            var ret = _richTextBox.Selection.GetPropertyValue(RichTextBox.FontStyleProperty);
            if (ret == DependencyProperty.UnsetValue)
                return FontStyles.Normal;
            else
                return (FontStyle)ret;
        }
        
        public void SetFontColor(Brush brush)
        {
            _richTextBox.Selection.ApplyPropertyValue(RichTextBox.ForegroundProperty, brush);
        }
        
        public Brush GetFontColor()
        {
            var ret = _richTextBox.Selection.GetPropertyValue(RichTextBox.ForegroundProperty);
            if (ret == DependencyProperty.UnsetValue)
                return Brushes.Black;
            else
                return (Brush)ret;
        }
        
        public bool GetUnderline()
        {
            // Reports true when any decoration on the selection is an underline; a selection with
            // mixed decorations reports false.
            var ret = _richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (ret == DependencyProperty.UnsetValue)
                return false;

            // Only the Location of each decoration is checked, so any pen or offset still counts
            // as an underline.
            TextDecorationCollection coll = ret as TextDecorationCollection;
            foreach (var item in coll)
            {
                if (item.Location == TextDecorationLocation.Underline)
                    return true;
            }

            return false;
        }
        
        public bool GetStrikethrough()
        {
            var ret = _richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (ret == DependencyProperty.UnsetValue)
                return false;

            TextDecorationCollection coll = ret as TextDecorationCollection;
            foreach (var item in coll)
            {
                if (item.Location == TextDecorationLocation.Strikethrough)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the header/footer code string from a RichTextBox or a TextBlock; any other
        /// element yields an empty string. Each non-empty Run becomes a font header, toggle codes,
        /// an &amp;K color code and its text. Each LineBreak and each paragraph end adds CRLF.
        /// Example: the runs "&amp;" and "P" give the "&amp;" run with its own header, then "P"
        /// appended bare, so the two characters form &amp;P.
        /// </summary>
        public static string GetFormatedString(System.Windows.FrameworkElement element)
        {
            RichTextBox rtb = element as RichTextBox;
            TextBlock tbk = element as TextBlock;
            InlineCollection[] collects;

            // Each block's Inlines collection goes into collects in document order; the cast
            // assumes every block is a Paragraph.
            if (rtb is not null)
            {
                FlowDocument doc = rtb.Document;
                collects = new InlineCollection[doc.Blocks.Count];

                int index = 0;
                foreach (var item in doc.Blocks)
                {
                    collects[index++] = (item as Paragraph).Inlines;
                }
            }
            else if (tbk is not null)
            {
                // A TextBlock is handled as a single paragraph.
                collects = new InlineCollection[] { tbk.Inlines };
            }
            else
            {
                return string.Empty;
            }

            // The toggle state is declared outside the paragraph loop. A style still on at the end
            // of one paragraph is not written again at the start of the next, and a plain first
            // run in the next paragraph writes the closing code.
            bool isFontWeightBold = false;
            bool isFontStyleItalic = false;
            bool isUnderline = false;
            bool isStrikethrough = false;
            string strResult = string.Empty;

            foreach (var collect in collects)
            {
                // This flag is reset per paragraph, so a lone "&" run ending one paragraph never
                // joins a P, N, D or T run in the next.
                bool beforeRunText = false;

                foreach (Inline inline in collect)
                {
                    if (inline is Run)
                    {
                        var run = inline as Run;
                        string runText = run.Text;
                        if (!string.IsNullOrEmpty(runText))
                        {
                            if (beforeRunText)
                            {
                                // After a run that was exactly "&", a run of just P, N, D or T is
                                // appended with no header or codes so the pair stays adjacent. The
                                // continue skips the update of beforeRunText, which therefore
                                // stays true for the next run.
                                if (runText == "P" ||
                                    runText == "N" ||
                                    runText == "D" ||
                                    runText == "T")
                                {
                                    strResult += runText;
                                    continue;
                                }
                            }

                            string strTemp = string.Empty;
                            // Every emitted run repeats the font header. For example, Arial at
                            // size 11 gives &"Arial,-"&11. The size is written in the double's
                            // current-culture form.
                            string strHeader = "&\"" + run.FontFamily + ",-\"&" + run.FontSize;

                            // Bold is a toggle: the state flags persist across runs and
                            // paragraphs, so &B is written only when bold turns on or off. Only a
                            // local FontWeight heavier than Normal counts as bold here.
                            if (run.ReadLocalValue(RichTextBox.FontWeightProperty) != DependencyProperty.UnsetValue && run.FontWeight > FontWeights.Normal)
                            {
                                if (!isFontWeightBold)
                                {
                                    strTemp += "&B";
                                    isFontWeightBold = true;
                                }

                            }
                            else
                            {
                                // Turning bold off also writes &B. For example, the runs bold,
                                // bold, plain produce &B before the first, nothing before the
                                // second and &B before the third.
                                if (isFontWeightBold)
                                {
                                    strTemp += "&B";
                                }
                                isFontWeightBold = false;
                            }


                            // Italic follows the same toggle rule as bold; any local FontStyle
                            // value other than Normal counts as italic.
                            if (run.ReadLocalValue(RichTextBox.FontStyleProperty) != DependencyProperty.UnsetValue && run.FontStyle != FontStyles.Normal)
                            {
                                if (!isFontStyleItalic)
                                {
                                    strTemp += "&I";
                                    isFontStyleItalic = true;
                                }
                            }
                            else
                            {
                                if (isFontStyleItalic)
                                {
                                    strTemp += "&I";
                                }
                                isFontStyleItalic = false;
                            }


                            // Underline follows the same toggle. isDecURL is set for any underline
                            // found, which keeps the state on, while the break runs only after &U
                            // is written.
                            bool isDecURL = false;
                            foreach (var textDecor in run.TextDecorations)
                            {
                                if (textDecor.Location == TextDecorationLocation.Underline)
                                {
                                    isDecURL = true;
                                    if (!isUnderline)
                                    {
                                        strTemp += "&U";
                                        isUnderline = true;
                                        break;
                                    }
                                }
                            }

                            if (!isDecURL)
                            {
                                if (isUnderline)
                                {
                                    strTemp += "&U";
                                }
                                isUnderline = false;
                            }



                            // Strikethrough mirrors the underline toggle, using &S.
                            bool isDecStrike = false;
                            foreach (var textDecor in run.TextDecorations)
                            {
                                if (textDecor.Location == TextDecorationLocation.Strikethrough)
                                {
                                    isDecStrike = true;
                                    if (!isStrikethrough)
                                    {
                                        strTemp += "&S";
                                        isStrikethrough = true;
                                        break;
                                    }
                                }
                            }

                            if (!isDecStrike)
                            {
                                if (isStrikethrough)
                                {
                                    strTemp += "&S";
                                }
                                isStrikethrough = false;
                            }

                            // &K takes the color as six hex digits. Color.ToString() gives
                            // #AARRGGBB and Substring(3) drops the # and the alpha, so opaque red
                            // #FFFF0000 becomes FF0000. Foreground must resolve to a
                            // SolidColorBrush for this cast.
                            string strValue = strHeader + strTemp + "&K" + (run.Foreground as SolidColorBrush).Color.ToString().Substring(3) + runText;
                            strResult += strValue;
                            // Remembers whether this run was exactly "&" for the P/N/D/T check on
                            // the next run; empty runs leave the flag unchanged.
                            beforeRunText = runText == "&";
                        }
                    }
                    else if (inline is LineBreak)
                    {
                        // A LineBreak inside a paragraph adds CRLF without resetting beforeRunText
                        // or any toggle state.
                        strResult += "\r\n";
                    }
                }
                // This is the paragraph separator. The TrimEnd below removes the final one, along
                // with any CR/LF left by trailing line breaks or empty paragraphs.
                strResult += "\r\n";
            }

            return strResult.TrimEnd(new char[] { '\r', '\n' });
        }

        /// <summary>
        /// Flattens the document into the TextBlock. LineBreaks inside a paragraph are dropped,
        /// each paragraph's runs are cloned and followed by one LineBreak, and the last inline is
        /// then removed. Example: the paragraphs "A" and "B" give Run A, LineBreak, Run B. Does
        /// nothing when either control is null.
        /// </summary>
        public static void CloneRichTextBoxContentToTextBlock(RichTextBox richTextBox, TextBlock textBlock)
        {
            if (textBlock is null || richTextBox is null)
                return;

            textBlock.Inlines.Clear();
            foreach (var block in richTextBox.Document.Blocks)
            {
                foreach (var inline in (block as Paragraph).Inlines)
                {
                    if (inline is LineBreak)
                    {
                        continue;
                    }
                    else if (inline is Run)
                    {
                        textBlock.Inlines.Add(CloneRun(inline as Run));
                    }
                }
                textBlock.Inlines.Add(new LineBreak());
            }

            // Drops the LineBreak added after the final paragraph so the TextBlock does not end
            // with an empty line.
            textBlock.Inlines.Remove(textBlock.Inlines.LastInline);
        }

        /// <summary>
        /// Reverses the clone above: each LineBreak starts a new Paragraph. Existing blocks after
        /// the first are removed and the first block is cleared. The first
        /// block must be a Paragraph.
        /// </summary>
        public static void CloneTextBlockContentToRichTextBox(TextBlock textBlock, RichTextBox richTextBox)
        {
            if (textBlock is null || richTextBox is null)
                return;

            var doc = richTextBox.Document;
            Paragraph para = doc.Blocks.FirstBlock as Paragraph;
            para.Inlines.Clear();
            while (doc.Blocks.Count > 1)
                doc.Blocks.Remove(doc.Blocks.LastBlock);
            foreach (var inline in textBlock.Inlines)
            {
                if (inline is LineBreak)
                {
                    para = new Paragraph();
                    doc.Blocks.Add(para);
                }
                else if (inline is Run)
                {
                    // Runs are cloned rather than moved because an Inline can have only one
                    // parent, and the TextBlock keeps its own runs.
                    para.Inlines.Add(CloneRun(inline as Run));
                }
            }
        }

        /// <summary>
        /// Copies the text and only the properties set locally on the source run, so anything the
        /// source inherited is inherited afresh from wherever the clone is placed. TextDecorations
        /// is assigned unconditionally.
        /// </summary>
        public static Run CloneRun(Run run)
        {
            Run newRun = new Run();

            newRun.Text = run.Text;
            if (run.ReadLocalValue(RichTextBox.FontFamilyProperty) != DependencyProperty.UnsetValue)
            {
                newRun.FontFamily = run.FontFamily;
            }
            if (run.ReadLocalValue(RichTextBox.FontStyleProperty) != DependencyProperty.UnsetValue)
            {
                newRun.FontStyle = run.FontStyle;
            }
            if (run.ReadLocalValue(RichTextBox.FontWeightProperty) != DependencyProperty.UnsetValue)
            {
                newRun.FontWeight = run.FontWeight;
            }
            if (run.ReadLocalValue(RichTextBox.ForegroundProperty) != DependencyProperty.UnsetValue)
            {
                newRun.Foreground = run.Foreground;
            }
            if (run.ReadLocalValue(RichTextBox.FontSizeProperty) != DependencyProperty.UnsetValue)
            {
                newRun.FontSize = run.FontSize;
            }
            newRun.TextDecorations = run.TextDecorations;

            return newRun;
        }

        /// <summary>
        /// Each Load method here only empties the given TextBlock's inlines.
        /// </summary>
        public static void LoadHeaderLeft(TextBlock textBlock, PrintPagerHelper printPagerHelper)
        {
            textBlock.Inlines.Clear();
        }

        public static void LoadHeaderCenter(TextBlock textBlock, PrintPagerHelper printPagerHelper)
        {
            textBlock.Inlines.Clear();
        }

        public static void LoadHeaderRight(TextBlock textBlock, PrintPagerHelper printPagerHelper)
        {
            textBlock.Inlines.Clear();
        }

        public static void LoadFooterLeft(TextBlock textBlock, PrintPagerHelper printPagerHelper)
        {
            textBlock.Inlines.Clear();
        }

        public static void LoadFooterCenter(TextBlock textBlock, PrintPagerHelper printPagerHelper)
        {
            textBlock.Inlines.Clear();
        }

        public static void LoadFooterRight(TextBlock textBlock, PrintPagerHelper printPagerHelper)
        {
            textBlock.Inlines.Clear();
        }

        /// <summary>
        /// Relative comparison scaled by v1. For v1 = 100 the tolerance is 0.01, so 100.005 matches
        /// and 100.02 does not. With v1 = 0 only equal values match, and swapping the arguments can
        /// change the result.
        /// </summary>
        public static bool IsEqual(double v1, double v2)
        {
            double epsilon = Math.Abs(v1 * 0.0001);
            return Math.Abs(v1 - v2) <= epsilon;
        }

        /// <summary>
        /// Appends a new item carrying the resource label and the custom-margin icon. The page,
        /// header and footer margins are converted from the page setup's inches with 96 as the DPI
        /// argument, then UpdateLastCustomMarginsItem fills in the display texts.
        /// </summary>
        public static void AddCustomMarginsItem(ref List<PrintMarginsCombBoxItem> list, IPageSetup pageSetup)
        {
            PrintMarginsCombBoxItem newItem = new PrintMarginsCombBoxItem();
            newItem.Header = ResourceHelper.GetString("Print_PrintMargins_LastCustomSetting", false);
            newItem.Icon = "pack://application:,,,/ReportDesigner;component\\" +
                            "Images/PageMarginCustom48.png";
            newItem.Margin = new Thickness()
            {
                Top = UnitConverter.InchesToPixels(pageSetup.TopMargin, 96),
                Left = UnitConverter.InchesToPixels(pageSetup.LeftMargin, 96),
                Right = UnitConverter.InchesToPixels(pageSetup.RightMargin, 96),
                Bottom = UnitConverter.InchesToPixels(pageSetup.BottomMargin, 96)
            };
            UpdateLastCustomMarginsItem(
                newItem,
                newItem.Margin,
                UnitConverter.InchesToPixels(pageSetup.HeaderMargin, 96),
                UnitConverter.InchesToPixels(pageSetup.FooterMargin, 96)
                );
            list.Add(newItem);
        }

        /// <summary>
        /// Does the same work as AddCustomMarginsItem, but overwrites the given item in place
        /// instead of adding one to a list.
        /// </summary>
        public static void UpdateCustomMarginsItem(ref PrintMarginsCombBoxItem printMarginsCombBoxItem, IPageSetup pageSetup)
        {
            printMarginsCombBoxItem.Header = ResourceHelper.GetString("Print_PrintMargins_LastCustomSetting", false);
            printMarginsCombBoxItem.Icon = "pack://application:,,,/ReportDesigner;component\\" +
                                        "Images/PageMarginCustom48.png";
            printMarginsCombBoxItem.Margin = new Thickness()
            {
                Top = UnitConverter.InchesToPixels(pageSetup.TopMargin, 96),
                Left = UnitConverter.InchesToPixels(pageSetup.LeftMargin, 96),
                Right = UnitConverter.InchesToPixels(pageSetup.RightMargin, 96),
                Bottom = UnitConverter.InchesToPixels(pageSetup.BottomMargin, 96)
            };
            UpdateLastCustomMarginsItem(
                printMarginsCombBoxItem,
                printMarginsCombBoxItem.Margin,
                UnitConverter.InchesToPixels(pageSetup.HeaderMargin, 96),
                UnitConverter.InchesToPixels(pageSetup.FooterMargin, 96)
                );
        }

        /// <summary>
        /// Stores the pixel margins and writes each one as a display string, dividing by 96 to get
        /// inches. Under a metric region the inches are multiplied by 2.54, so 48 px gives 1.27 cm;
        /// otherwise 48 px gives 0.5 followed by a double quote. Values are rounded to two decimals
        /// and formatted by the current culture.
        /// </summary>
        public static void UpdateLastCustomMarginsItem(PrintMarginsCombBoxItem item, Thickness margin, double headerMargin, double footerMargin)
        {
            item.Margin = margin;
            item.HeaderMargin = headerMargin;
            item.FooterMargin = footerMargin;

            if (System.Globalization.RegionInfo.CurrentRegion.IsMetric)
            {
                item.LeftContent = Math.Round(margin.Left / 96 * 2.54, 2) + " cm";
                item.TopContent = Math.Round(margin.Top / 96 * 2.54, 2) + " cm";
                item.RightContent = Math.Round(margin.Right / 96 * 2.54, 2) + " cm";
                item.BottomContent = Math.Round(margin.Bottom / 96 * 2.54, 2) + " cm";
                item.HeaderContent = Math.Round(headerMargin / 96 * 2.54, 2) + " cm";
                item.FooterContent = Math.Round(footerMargin / 96 * 2.54, 2) + " cm";
            }
            else
            {
                item.LeftContent = Math.Round(margin.Left / 96, 2) + "\"";
                item.TopContent = Math.Round(margin.Top / 96, 2) + "\"";
                item.RightContent = Math.Round(margin.Right / 96, 2) + "\"";
                item.BottomContent = Math.Round(margin.Bottom / 96, 2) + "\"";
                item.HeaderContent = Math.Round(headerMargin / 96, 2) + "\"";
                item.FooterContent = Math.Round(footerMargin / 96, 2) + "\"";
            }
        }
    }
}
