/*
 * Applies spreadsheet font and cell format settings to WPF text elements and the rich-text editor,
 * resolving colors and fills through a PaintingContext. The SetupFontForTextBlock overloads copy
 * family, weight, style, decorations, color and size onto a TextBlock or Inline; SetEditorSettings
 * does the same for a RichTextEditor and adds alignment and background. It also provides a sealed
 * ListBoxItem style that selects items on hover, a call that waits on the dispatcher, and a
 * stream-to-bitmap loader.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using GrapeCity.Windows.SpreadSheet.Commands;
using GrapeCity.Windows.Interactions.Interactors;
using GrapeCity.Windows.Interaction;
using GrapeCity.Spreadsheet;
using GrapeCity.Windows.Media.TextFormatting;
using Style = System.Windows.Style;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal static class ControlUIHelper
    {
        /// <summary>
        /// Mouser over to select item style
        /// </summary>
        public static readonly Style MoverOverToSelectListBoxItemStyle;

        /// <summary>
        /// Hovering over an item sets IsSelected through a trigger, and the focus rectangle is
        /// removed; Seal locks the style so the single static instance can be shared by many lists.
        /// </summary>
        static ControlUIHelper()
        {
            var style = new Style(typeof(ListBoxItem));
            style.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, (object)null));
            var trigger = new Trigger
            {
                Property = UIElement.IsMouseOverProperty,
                Value = true
            };
            var setter = new Setter(ListBoxItem.IsSelectedProperty, true);
            trigger.Setters.Add(setter);
            style.Triggers.Add(trigger);
            style.Seal();
            MoverOverToSelectListBoxItemStyle = style;
        }

        /// <summary>
        /// With cell data, the cell's own font is used unscaled; without it, the workbook's
        /// normal-style font is used with its size multiplied by the zoom, so 11 points at zoom 1.5
        /// become 16.5.
        /// </summary>
        internal static void SetupFontForTextBlock(PaintingContext paintingContext, CellData paintingData, TextBlock textDisplay)
        {
            GrapeCity.Spreadsheet.Font font;
            if (paintingData != null)
                font = paintingData.CellFormatInternal.Format.Font;
            else
            {
                font = paintingContext.GetNormalStyleFormatRef().Font;
                font.Size *= paintingContext.ZoomScale;
            }
            SetupFontForTextBlock(paintingContext, ref font, textDisplay);
        }

        /// <summary>
        /// Bold and italic are only ever switched on, never reset, so a reused TextBlock keeps
        /// weight or style set earlier.
        /// </summary>
        internal static void SetupFontForTextBlock(PaintingContext paintingContext, ref Font font, TextBlock textDisplay)
        {
            textDisplay.FontFamily = new FontFamily(font.Name);
            if (font.Bold)
            {
                textDisplay.FontWeight = FontWeights.Bold;
            }
            if (font.Italic)
            {
                textDisplay.FontStyle = FontStyles.Italic;
            }
            // When the font is not installed, font.Name is replaced with the normal style's
            // fallback name, and the change reaches the caller's font through ref; FontFamily was
            // already set from the earlier name.
            if (!paintingContext.Spread.SharedObjects.IsFontExisted(font.Name))
            {
                font.Name = (paintingContext.Spread.WorkbookInternal.Styles.NormalStyle.Font).Fallback().Name;
            }
            textDisplay.Foreground = paintingContext.GetBrush(font.Color);
            TextDecorationCollection textDecorations = GenericTextRunProperties.GetTextDecorationCollection(paintingContext.Spread, null, ref font);
            if (textDecorations != null)
            {
                textDisplay.TextDecorations = textDecorations;
            }
            var size = font.Size;
            // A size of zero or less leaves the TextBlock's current font size.
            if (size > 0)
            {
                textDisplay.FontSize = PaintingContext.GetFontSizeFromPoints(size);
            }
        }

        /// <summary>
        /// Unlike the TextBlock overload, this one has no installed-font check and also sets
        /// baseline alignment. A null name is resolved from the workbook theme only for Major or
        /// Minor theme fonts; otherwise the family stays unchanged.
        /// </summary>
        internal static void SetupFontForTextBlock(PaintingContext paintingContext, ref Font font, Inline textDisplay)
        {
            if (font.Name != null)
            {
                textDisplay.FontFamily = new FontFamily(font.Name);
            }
            else if (font.ThemeFont == ThemeFont.Major || font.ThemeFont == ThemeFont.Minor)
            {
                // A blank font that carries only the theme slot is filled in by GetRenderFont, so
                // the caller's font is left untouched.
                var t = Font.Empty;
                t.ThemeFont = font.ThemeFont;
                paintingContext.Workbook.Theme.GetRenderFont(paintingContext.Workbook, ref t);
                if (t.Name != null)
                {
                    textDisplay.FontFamily = new FontFamily(t.Name);
                }
            }
            if (font.Bold)
            {
                textDisplay.FontWeight = FontWeights.Bold;
            }
            if (font.Italic)
            {
                textDisplay.FontStyle = FontStyles.Italic;
            }
            textDisplay.Foreground = paintingContext.GetBrush(font.Color);
            TextDecorationCollection textDecorations = GenericTextRunProperties.GetTextDecorationCollection(paintingContext.Spread, null, ref font);
            if (textDecorations != null)
            {
                textDisplay.TextDecorations = textDecorations;
            }
            if (font.VerticalAlign == VerticalTextAlignment.SuperScript)
            {
                textDisplay.BaselineAlignment = BaselineAlignment.Superscript;
            }
            if (font.VerticalAlign == VerticalTextAlignment.SubScript)
            {
                textDisplay.BaselineAlignment = BaselineAlignment.Subscript;
            }
            var size = font.Size;
            if (size > 0)
            {
                textDisplay.FontSize = PaintingContext.GetFontSizeFromPoints(size);
            }
        }

        /// <summary>
        /// Copies a style format onto the editor. Font size is converted from points and multiplied
        /// by the zoom only when scaleFont is true. Bold and italic are set both ways here, so
        /// earlier values do not persist.
        /// </summary>
        internal static void SetEditorSettings(PaintingContext paintingContext, RichTextEditor rtb, ref StyleFormat styleFormat, bool scaleFont = false, DisplayValueStyle displayStyle = default)
        {
            var fontInfo = styleFormat.Font;
            rtb.Underline = fontInfo.Underline;
            rtb.Strikethrough = fontInfo.Strikethrough;
            rtb.FontFamily = new System.Windows.Media.FontFamily(fontInfo.Name);
            double vsize = PaintingContext.GetFontSizeFromPoints(fontInfo.Size);
            if (scaleFont)
                vsize *= paintingContext.ZoomScale;
            rtb.FontSize = vsize;
            rtb.FontWeight = fontInfo.Bold ? FontWeights.Bold : FontWeights.Normal;
            rtb.FontStyle = fontInfo.Italic ? FontStyles.Italic : FontStyles.Normal;
            switch (styleFormat.Alignment.HAlignment)
            {
                // General alignment follows the value's display style: logical values are
                // centered, general numbers go right and anything else goes left.
                case GrapeCity.Spreadsheet.HorizontalAlignment.General:
                    {
                        if (displayStyle == DisplayValueStyle.LogicalValue)
                        {
                            rtb.Document.TextAlignment = TextAlignment.Center;
                        }
                        else if (displayStyle == DisplayValueStyle.GeneralNumeric)
                        {
                            rtb.Document.TextAlignment = TextAlignment.Right;
                        }
                        else
                        {
                            rtb.Document.TextAlignment = TextAlignment.Left;
                        }
                        break;
                    }
                case GrapeCity.Spreadsheet.HorizontalAlignment.Left:
                case GrapeCity.Spreadsheet.HorizontalAlignment.Fill:
                case GrapeCity.Spreadsheet.HorizontalAlignment.Justify:
                    {
                        rtb.Document.TextAlignment = TextAlignment.Left;
                    }
                    break;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Right:
                    {
                        rtb.Document.TextAlignment = TextAlignment.Right;
                    }
                    break;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Center:
                case GrapeCity.Spreadsheet.HorizontalAlignment.CenterAcrossSelection:
                case GrapeCity.Spreadsheet.HorizontalAlignment.Distributed:
                    {
                        rtb.Document.TextAlignment = TextAlignment.Center;
                    }
                    break;
                default:
                    {
                        rtb.Document.TextAlignment = TextAlignment.Left;
                        break;
                    }
            }
            var brush = paintingContext.GetBrush(fontInfo.Color);
            if (brush != null)
            {
                rtb.Foreground = brush;
            }
            // A fill that converts to null gives the system window background instead.
            var fillBrush = paintingContext.GetBrush(styleFormat.Fill);
            if (fillBrush != null)
                rtb.Background = fillBrush;
            else rtb.Background = SystemColors.WindowBrush;
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the no-op runs at the given priority, so work queued
        /// earlier at the same or a higher priority has been processed by the time it returns.
        /// </summary>
        public static void CompleteBackgroundOperations(System.Windows.Threading.Dispatcher dispatcher, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            dispatcher.Invoke(DoNothing, priority);
        }

        private static void DoNothing()
        {
        }

        /// <summary>
        /// Rewinds data first, so the stream must be seekable. With cloneData the bytes are copied
        /// into a new MemoryStream, leaving data at its end; without it the bitmap reads data
        /// directly. OnLoad decodes during EndInit, and freezing makes the result usable across
        /// threads but unchangeable.
        /// </summary>
        public static BitmapImage GetBitmapImage(Stream data, bool cloneData = true, bool freeze = true)
        {
            var bi = new BitmapImage();
            data.Seek(0, SeekOrigin.Begin);
            if (cloneData)
            {
                var ms = new MemoryStream((int)(data.Length));
                data.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                bi.BeginInit();
                bi.StreamSource = ms;
            }
            else
            {
                bi.BeginInit();
                bi.StreamSource = data;
            }
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.EndInit();
            if (freeze) bi.Freeze();

            return bi;
        }
    }
}
