/*
 * Paints web and local images held in cells, or returned as visualization results, as ImageCell
 * elements, and tells the painter whether the cell's normal content should still show. IsShowCell
 * loads a web image and, on the first check, decodes its bitmap and keeps it on the brush Tag. It
 * hides the content once the image is known to paint. PaintContent picks the bitmap, clamps the
 * clip rectangle to the bitmap bounds and builds an ImageCell carrying the sizing mode and the
 * cell's alignment. TryGetBitmap serves both methods: it prefers the bitmap kept on the Tag, and
 * PaintContent consumes it.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Spreadsheet;
using GrapeCity.CalcEngine;
using System;
using System.IO;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents the function visualizer that is used to paint a cell image.
    /// </summary>
    public class ImageVisualizer : FunctionVisualizer
    {
        /// <summary>
        /// Gets the default instance of <see cref="ImageVisualizer"/> class.
        /// </summary>
        public static ImageVisualizer Default = new ImageVisualizer();

        /// <inheritdoc />
        public override bool IsBackgroundSupported { get { return false; } }

        /// <inheritdoc />
        public override bool IsShowCell(object cellValue)
        {
            // False hides the cell's normal content. A CellImage that is not a WebImage always
            // hides it; a value with no web image at all keeps it shown.
            WebImage webImage;
            CellImage cellImage = cellValue as CellImage;
            if (cellImage != null)
            {
                webImage = cellImage as WebImage;
                if (webImage == null)
                    return false;
            }
            else
            {
                webImage = null;
                VisualizationData vdata = cellValue as VisualizationData;
                if (vdata != null && vdata.Value.ValueType == GrapeCity.CalcEngine.ValueType.WebImage)
                {
                    webImage = vdata.Value.GetObject(null, true) as WebImage;
                }
                if (webImage == null)
                    return true;
            }
            // The last argument passes whether the calculation engine runs single-threaded; the
            // content is hidden only when the load succeeds and the image reports Connected as
            // true.
            if (webImage.Load(false, ((Workbook)webImage.Worksheet.Workbook).WorkbookSet.CalculationEngine.CalcFeatures.HasFlag(CalculationEngineCalcFeatures.SingleThreadCalculation)) && webImage.Connected == true)
            {
                // IsPaintable is a three-state cache: null means not yet tried. The bitmap decoded
                // here is stored on the brush Tag so that PaintContent can reuse it instead of
                // decoding again.
                if (webImage.IsPaintable == null)
                {
                    BitmapSource bitmap;
                    if (TryGetBitmap(webImage, false, out bitmap))
                    {
                        (webImage.Data as GrapeCity.Drawing.ImageBrush).Tag = bitmap;
                        webImage.IsPaintable = true;
                    }
                    else
                    {
                        webImage.IsPaintable = false;
                    }
                }
                if (webImage.IsPaintable == true)
                    return false;
            }
            return true;
        }

        /// <inheritdoc />
        protected internal override UIElement PaintContent(PaintingContext paintingContext, CellData celldata)
        {
            // Clipping is turned off only for images that come from visualization data; the flag
            // is passed to Load.
            bool clipEnabled = true;
            var cellValue = celldata.Value;
            BitmapSource boundImage;
            CellImage image;
            // The clip starts unbounded (int.MaxValue) so that a local image with no clip
            // rectangle is later clamped to the full bitmap.
            int x = 0, y = 0, width = int.MaxValue, height = int.MaxValue;
            int customWidth = 0, customHeight = 0;
            GrapeCity.CalcEngine.SizingMode sizing = default(GrapeCity.CalcEngine.SizingMode);
            var cfResult = celldata.CellFormat;
            var alignment = cfResult.Format.Alignment;
            var verticalAlign = alignment.VAlignment;
            var horizonalAlign = alignment.HAlignment;
            WebImage webImage = cellValue as WebImage;
            LocalImage locImage = null;
            if (webImage == null)
            {
                if (cellValue is LocalImage)
                {
                    locImage = (LocalImage)cellValue;
                }
                else if (cellValue is VisualizationData)
                {
                    clipEnabled = false;
                    var vdata = (VisualizationData)cellValue;
                    if (vdata.Value.ValueType == GrapeCity.CalcEngine.ValueType.WebImage)
                    {
                        webImage = vdata.Value.GetObject(null, true) as WebImage;
                    }
                    if (webImage == null)
                        return null;
                }
                else
                {
                    return null;
                }
            }
            if (webImage != null)
            {
                // The clip rectangle is read from the web image only after Load succeeds, and the
                // bitmap is taken with removeTag true, so a bitmap cached by IsShowCell is used
                // once and then released.
                image = webImage;
                var url = webImage.Value;
                if (string.IsNullOrEmpty(url))
                    return null;
                if (webImage.Load(clipEnabled, paintingContext.Worksheet.Workbook.WorkbookSet.CalculationEngine.CalcFeatures.HasFlag(CalculationEngineCalcFeatures.SingleThreadCalculation)) == true)
                {
                    if (!TryGetBitmap(webImage, true, out boundImage))
                    {
                        return null;
                    }
                    x = webImage.ClipX;
                    y = webImage.ClipY;
                    width = webImage.ClipWidth;
                    height = webImage.ClipHeight;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                var stream = locImage.Data as System.IO.Stream;
                if (stream == null)
                    return null;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad reads the whole stream during EndInit. That is what makes it possible to
                // restore the stream position right afterwards, so the stream can be read again
                // later, and to freeze the bitmap.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                var oldPos = stream.Position;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                stream.Position = oldPos;
                bitmapImage.Freeze();
                boundImage = bitmapImage;
                image = locImage;
            }
            sizing = image.Sizing;
            if (sizing == SizingMode.Custom)
            {
                // Custom sizing below one unit in either dimension paints nothing; other sizes are
                // rounded half away from zero, so 12.5 becomes 13.
                if (image.Width < 1 || image.Height < 1)
                    return null;
                customWidth = (int)Math.Round(image.Width, MidpointRounding.AwayFromZero);
                customHeight = (int)Math.Round(image.Height, MidpointRounding.AwayFromZero);
            }
            int imgWidth = (int)boundImage.Width, imgHeight = (int)boundImage.Height;
            // The clip is clamped to the bitmap bounds. Example: a 300-wide bitmap with ClipX 250
            // and ClipWidth 100 gets width 50; with ClipX 320 the width becomes -20 and nothing is
            // painted.
            if (x < 0)
                x = 0;
            var dw = imgWidth - x;
            if (width > dw)
                width = dw;
            if (width <= 0)
                return null;
            if (y < 0)
                y = 0;
            var dh = imgHeight - y;
            if (height > dh)
                height = dh;
            if (height <= 0)
                return null;
            var cell = new ImageCell(boundImage, sizing, x, y, width, height)
            {

                VAlign = verticalAlign,
                HAlign = horizonalAlign,
                CustomWidth = customWidth,
                CustomHeight = customHeight,
            };
            return cell;
        }

        /// <summary>
        /// Returns the bitmap cached on the brush Tag if there is one, clearing the Tag when
        /// removeTag is set. Otherwise it builds a new bitmap from the brush's stream, or from its
        /// Link when there is no stream data. A non-ImageBrush Data value, or any exception, gives
        /// false and a null bitmap.
        /// </summary>
        private bool TryGetBitmap(WebImage entry, bool removeTag, out BitmapSource bitmap)
        {
            try
            {
                GrapeCity.Drawing.ImageBrush imgBrush1 = entry.Data as GrapeCity.Drawing.ImageBrush;
                if (imgBrush1 != null)
                {
                    BitmapSource bitmapSource = imgBrush1.Tag as BitmapSource;
                    if (bitmapSource != null)
                    {
                        bitmap = bitmapSource;
                        if (removeTag)
                            imgBrush1.Tag = null;
                        return true;
                    }
                    else
                    {
                        // This bitmap is set up between BeginInit and EndInit and is built from the
                        // brush stream or link.
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        if (imgBrush1.Data != null)
                            bitmapImage.StreamSource = imgBrush1.Data as Stream;
                        else
                            bitmapImage.UriSource = new Uri(imgBrush1.Link);
                        bitmapImage.EndInit();
                        bitmap = bitmapImage;
                        return true;
                    }
                }
            }
            catch
            {

            }
            bitmap = null;
            return false;
        }
    }
}
