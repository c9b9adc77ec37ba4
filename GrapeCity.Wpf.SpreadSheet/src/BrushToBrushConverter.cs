/*
 * Turns spreadsheet drawing fills into WPF brushes for the BelnoRex instance it is built with.
 * ConvertCore is the cached entry point: it returns null for the empty fill, checks a 64-entry LRU
 * cache keyed by the fill, and otherwise calls the static GetBrush and caches the result for some
 * fill kinds only. GetBrush picks a branch by fill type (pattern, image, solid, gradient,
 * inherited), resolves scheme colors through the instance's SharedObjects, and recurses for
 * inherited fills. ClearCache empties the cache so that later calls rebuild their brushes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Wpf.SpreadSheet.Core;
using GrapeCity.Wpf.SpreadSheet.Converter;
using GrapeCity.BaseFrameworkLib;
using GrapeCity.Spreadsheet;
using GrapeCity.Windows.Media.TextFormatting;
using GC.Spread.Calc;
using GrapeCity.Core;
using GC.BaseFrameworkLib.Events;
using GrapeCity.Windows.SpreadSheet.Data;
using GrapeCity.Windows.SpreadSheet.Drawing;
using GrapeCity.Windows.SpreadSheet.Editing;
using GrapeCity.Windows.SpreadSheet.Editing.RichTextEditing;
using GrapeCity.Windows.SpreadSheet.Message;
using GrapeCity.Windows.SpreadSheet.EventHelper.Event;
using GrapeCity.Windows.SpreadSheet;
using GrapeCity.Windows.SpreadSheet.Ext.Commands;
using GrapeCity.Windows.SpreadSheet.Accessibility;
using GrapeCity.Windows.BaseFrameworkLib.UserInputControls.ListControls;
using GrapeCity.Windows.BaseFrameworkLib.UserInputControls.ItemControls;
using GrapeCity.Windows.BaseFrameworkLib.UserInputControls.ExtendedTreeList.ListControlHelper;
using GrapeCity.Windows.Command;
using GrapeCity.Windows.Interaction;
using GrapeCity.Windows.SpreadSheet.Headers;
using GrapeCity.Windows.Interactions.Interactors;
using GrapeCity.Windows.SpreadSheet.Commands;
using GrapeCity.Windows.DragDrop;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Windows.ExportModel;
using GrapeCity.Windows.ExportModel.Framework;
using GrapeCity.Windows.ExportModel.PdfBackend;
using GrapeCity.Windows.ExportModel.XlsxBackend;
using GrapeCity.Documents.Pdf;
using GrapeCity.Windows.DataVisualization;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using GrapeCity.Windows.Interactions;
using GradientStop = System.Windows.Media.GradientStop;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class BrushToBrushConverter : ConverterBase<Brush, GrapeCity.Drawing.Brush>
    {
        const int CACHED_SIZE = 64;
        private static GeometryGroup[] _geometryGroups = new GeometryGroup[54];
        private static readonly RectangleGeometry _backgroundPatternGeometry;
        private BelnoRex _spread;
        /// <summary>
        /// Keyed by the source fill and holding at most CACHED_SIZE brushes; only ConvertCore adds
        /// to it, GetBrush never does.
        /// </summary>
        private LruCache<GrapeCity.Drawing.Brush, Brush> _recentUsedBrushes;

        /// <summary>
        /// Builds one 16 by 16 rectangle per process and freezes it, so the shared geometry cannot
        /// be changed and can be used from any thread.
        /// </summary>
        static BrushToBrushConverter()
        {
            var geometry = new RectangleGeometry(new Rect(0, 0, 16, 16));
            geometry.Freeze();
            _backgroundPatternGeometry = geometry;
        }

        internal BrushToBrushConverter(BelnoRex belnoRex)
        {
            _spread = belnoRex;
            _recentUsedBrushes = new LruCache<GrapeCity.Drawing.Brush, Brush>(CACHED_SIZE);
        }
        /// <summary>
        /// Cached brushes keep the colors resolved when they were built, so emptying the cache is
        /// the only way to make later conversions resolve them again.
        /// </summary>
        internal void ClearCache()
        {
            this._recentUsedBrushes.Clear();
        }

        /// <summary>
        /// The ref overload only forwards; the caller's fill is not changed.
        /// </summary>
        public override Brush ConvertCore(ref GrapeCity.Drawing.Brush fill)
        {
            return this.ConvertCore(fill);
        }

        public override Brush ConvertCore(GrapeCity.Drawing.Brush fill)
        {
            // Brush.Empty maps to null here, before the cache is consulted; GetBrush has its own
            // Empty check near its end that yields Transparent instead.
            if (fill == GrapeCity.Drawing.Brush.Empty)
            {
                return null;
            }
            Brush brush;
            if (this._recentUsedBrushes.TryGetValue(fill, out brush))
            {
                return brush;
            }
            // GetBrush gets default(Size), which is 0 by 0 and not Size.Empty, so its IsEmpty
            // checks are false and size-based math works with zero width and height.
            brush = GetBrush(this._spread, fill);
            // Only pattern and solid fills, image fills not tiled as a texture, and gradient fills
            // with RotateWithShape false are stored; every other kind is rebuilt on each call.
            if (fill is GrapeCity.Drawing.PatternBrush || fill is GrapeCity.Drawing.SolidColorBrush
                || fill is GrapeCity.Drawing.ImageBrush && (fill as GrapeCity.Drawing.ImageBrush).TitlePictureAsTexture == false
                || fill is GrapeCity.Drawing.GradientBrush && (fill as GrapeCity.Drawing.GradientBrush).RotateWithShape == false)
            {
                this._recentUsedBrushes.Add(fill, brush);
            }
            return brush;
        }

        /// <summary>
        /// Builds a new WPF brush for one fill, with no caching. renderSize feeds tiled image
        /// alignment, the non-rotating linear gradient wrapper and inherited-fill viewports; scale
        /// is passed only to pattern brushes. A null or hidden fill gives null.
        /// </summary>
        internal static Brush GetBrush(BelnoRex spread, GrapeCity.Drawing.Brush fill, Size renderSize = default(Size), double scale = 1.0)
        {
            if (fill == null || !fill.Visible)
            {
                return null;
            }
            if (fill is GrapeCity.Drawing.PatternBrush)
            {
                var patternBrush = (GrapeCity.Drawing.PatternBrush)fill;
                SchemeColor backgroundThemeColor = patternBrush.BackgroundThemeColor;
                // Unset pattern colors fall back to the theme's Background1 and Text1 slots before
                // they are resolved to concrete colors.
                if (backgroundThemeColor.IsDefault())
                {
                    backgroundThemeColor = SchemeColor.CreateThemeColor(SchemeThemeColors.Background1);
                }
                SchemeColor foregroundThemeColor = patternBrush.ForegroundThemeColor;
                if (foregroundThemeColor.IsDefault())
                {
                    foregroundThemeColor = SchemeColor.CreateThemeColor(SchemeThemeColors.Text1);
                }
                var colorConverter = spread.SharedObjects;
                return FillToBrushConverter.CreatePatternBrush(patternBrush.Preset,
                    colorConverter.GetColor(foregroundThemeColor), colorConverter.GetColor(backgroundThemeColor), scale);
            }
            else if (fill is GrapeCity.Drawing.ImageBrush)
            {
                var imageBrush = (GrapeCity.Drawing.ImageBrush)fill;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the stream or link is not read
                // after that, and Freeze lets the bitmap be shared across threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                var stream = imageBrush.Data;
                if (stream != null)
                {
                    // The stream may already have been read, so it is rewound to start decoding at
                    // its first byte; a stream that cannot seek is used from its current position.
                    if (stream.CanSeek) stream.Seek(0, SeekOrigin.Begin);
                    image.StreamSource = stream;
                }
                else
                {
                    // With no data, Link must parse as an absolute URI, or the Uri constructor
                    // throws.
                    image.UriSource = new Uri(imageBrush.Link);
                }
                image.EndInit();
                image.Freeze();
                ImageBrush ret = new ImageBrush(image);
                // Only tiled textures get a tile mode and an absolute viewport; otherwise the
                // ImageBrush keeps its default, non-tiled mapping.
                if (imageBrush.TitlePictureAsTexture)
                {
                    switch (imageBrush.TileFlipMode)
                    {
                        case GrapeCity.Drawing.TileFlipMode.Both:
                            ret.TileMode = TileMode.FlipXY;
                            break;
                        case GrapeCity.Drawing.TileFlipMode.X:
                            ret.TileMode = TileMode.FlipX;
                            break;
                        case GrapeCity.Drawing.TileFlipMode.Y:
                            ret.TileMode = TileMode.FlipY;
                            break;
                        default:
                            ret.TileMode = TileMode.Tile;
                            break;
                    }
                    double offsetX = 0;
                    double offsetY = 0;
                    // Offsets place the tiles inside the render area by alignment, using the
                    // image's pixel size. Example: render area 100 by 50 and image 40 by 20 give
                    // 30 and 15 for Center and 60 and 30 for BottomRight. Any alignment not listed
                    // leaves both offsets at 0.
                    if (!renderSize.IsEmpty)
                    {
                        switch (imageBrush.Alignment)
                        {
                            case GrapeCity.Drawing.RectAlignment.Bottom:
                                offsetX = (renderSize.Width - image.PixelWidth) / 2;
                                offsetY = (renderSize.Height - image.PixelHeight);
                                break;
                            case GrapeCity.Drawing.RectAlignment.BottomLeft:
                                offsetX = 0;
                                offsetY = (renderSize.Height - image.PixelHeight);
                                break;
                            case GrapeCity.Drawing.RectAlignment.BottomRight:
                                offsetX = (renderSize.Width - image.PixelWidth);
                                offsetY = (renderSize.Height - image.PixelHeight);
                                break;
                            case GrapeCity.Drawing.RectAlignment.Center:
                                offsetX = (renderSize.Width - image.PixelWidth) / 2;
                                offsetY = (renderSize.Height - image.PixelHeight) / 2;
                                break;
                            case GrapeCity.Drawing.RectAlignment.Left:
                                offsetX = 0;
                                offsetY = (renderSize.Height - image.PixelHeight) / 2;
                                break;
                            case GrapeCity.Drawing.RectAlignment.Right:
                                offsetX = (renderSize.Width - image.PixelWidth);
                                offsetY = (renderSize.Height - image.PixelHeight) / 2;
                                break;
                            case GrapeCity.Drawing.RectAlignment.Top:
                                offsetX = (renderSize.Width - image.PixelWidth) / 2;
                                offsetY = 0;
                                break;
                            case GrapeCity.Drawing.RectAlignment.TopLeft:
                                offsetX = 0;
                                offsetY = 0;
                                break;
                            case GrapeCity.Drawing.RectAlignment.TopRight:
                                offsetX = (renderSize.Width - image.PixelWidth);
                                offsetY = 0;
                                break;
                        }
                    }
                    // The tile rectangle starts at the fill's own offsets plus the alignment
                    // offset and is the image's WPF size times ScaleX and ScaleY, in absolute
                    // units.
                    ret.Viewport = new Rect(imageBrush.HorizontalOffset + offsetX, imageBrush.VerticalOffset + offsetY, image.Width * imageBrush.ScaleX, image.Height * imageBrush.ScaleY);
                    ret.ViewportUnits = BrushMappingMode.Absolute;
                }

                // RelativeTransform works in the target's 0 to 1 box, so the four offsets act as
                // fractions: LeftOffset 0.1 and RightOffset 0.2 scale the image to 0.7 of the
                // width and move it 0.1 to the right.
                ret.RelativeTransform = new MatrixTransform(1 - imageBrush.RightOffset - imageBrush.LeftOffset, 0, 0, 1 - imageBrush.BottomOffset - imageBrush.TopOffset, imageBrush.LeftOffset, imageBrush.TopOffset);
                // Transparency 0 gives full opacity; 1 gives an invisible brush.
                ret.Opacity = 1 - (float)fill.Transparency;
                return ret;
            }
            else if (fill is GrapeCity.Drawing.SolidColorBrush)
            {
                var solidBrush = (GrapeCity.Drawing.SolidColorBrush)fill;
                SchemeColor color = solidBrush.Color;
                // A transparent color returns the shared Brushes.Transparent instead of building a
                // new brush.
                if (color.IsTransparent())
                {
                    return Brushes.Transparent;
                }
                var ret = new SolidColorBrush(spread.SharedObjects.GetColor(color));
                ret.Freeze();
                return ret;
            }
            else if (fill is GrapeCity.Drawing.GradientBrush)
            {
                var gradientBrush = (GrapeCity.Drawing.GradientBrush)fill;
                Brush ret;
                // A NaN angle means no linear direction. Unless the path shade is Rectangle, the
                // gradient becomes a plain brush in the Accent1 theme color; a NaN angle with
                // Rectangle shading goes to the radial branch.
                if (double.IsNaN(gradientBrush.Angle) && gradientBrush.PathShadeType != GrapeCity.Drawing.PathShadeType.Rectangle)
                {
                    ret = new SolidColorBrush(spread.SharedObjects.GetColor(SchemeColor.CreateThemeColor(SchemeThemeColors.Accent1)));
                }
                else
                {
                    var colorConverter = spread.SharedObjects;
                    GradientStopCollection stops = new GradientStopCollection();
                    foreach (var stop in gradientBrush.GradientStops)
                    {
                        stops.Add(new GradientStop(colorConverter.GetColor(stop.Color), stop.Position));
                    }
                    if (!double.IsNaN(gradientBrush.Angle))
                    {
                        double radAngle = gradientBrush.Angle;
                        Point start, end;
                        // The angle is passed unchanged to GetLinearGradientPoints, which supplies
                        // the start and end points of the linear brush.
                        SpreadsheetHelper.GetLinearGradientPoints(radAngle, out start, out end);
                        ret = new LinearGradientBrush(stops, start, end);
                        // When the gradient must not rotate with the shape, it is painted onto a
                        // rectangle the size of renderSize, and that rectangle becomes a tiled
                        // VisualBrush stretched over the target.
                        if (!gradientBrush.RotateWithShape)
                        {
                            var fillRectangle = new System.Windows.Shapes.Rectangle();
                            fillRectangle.Fill = ret;
                            fillRectangle.Width = renderSize.Width;
                            fillRectangle.Height = renderSize.Height;
                            var newBrush = new VisualBrush(fillRectangle);
                            newBrush.Stretch = Stretch.Fill;
                            newBrush.TileMode = TileMode.Tile;
                            ret = newBrush;
                        }
                    }
                    else
                    {
                        var radialBrush = new RadialGradientBrush(stops);
                        GrapeCity.Drawing.Rect tileRect = gradientBrush.TileRect;
                        // TileRect edges are in units of 1/100000, so 25000 becomes 0.25. Left and
                        // Top are used as fractions; the other two arguments are 1 minus the Right
                        // and Bottom fractions.
                        var gradientBounds = new GrapeCity.Drawing.Rectangle(tileRect.Left * 0.00001, tileRect.Top * 0.00001,
                          1 - tileRect.Right * 0.00001, 1 - tileRect.Bottom * 0.00001);
                        GrapeCity.Drawing.Rectangle fillToRect = gradientBrush.FillToRect;
                        // An invalid FillToRect leaves the radial brush at WPF's defaults for
                        // origin and radii.
                        if (!fillToRect.IsInvalid)
                        {
                            Point fillCenter;
                            double focusScaleX;
                            double focusScaleY;
                            CalculateRectangularGradient(gradientBounds, fillToRect, out fillCenter, out focusScaleX, out focusScaleY);
                            radialBrush.GradientOrigin = fillCenter;
                            radialBrush.RadiusX = focusScaleX;
                            radialBrush.RadiusY = focusScaleY;
                        }
                        ret = radialBrush;
                    }
                    // A VisualBrush wrapping a shape may not be freezable, so Freeze is attempted
                    // only when CanFreeze allows it.
                    if (ret.CanFreeze)
                    {
                        ret.Freeze();
                    }
                }
                return ret;
            }
            else if (fill is GrapeCity.Drawing.InheritedBrush)
            {
                var inheritBrush = (GrapeCity.Drawing.InheritedBrush)fill;
                // The inner fill is built recursively with the same render size but the default
                // scale of 1.
                var brush = GetBrush(spread, inheritBrush.Brush, renderSize);
                var inheritedBounds = new Rect(inheritBrush.Bounds.X, inheritBrush.Bounds.Y, inheritBrush.Bounds.Width, inheritBrush.Bounds.Height);
                var fillRectangle = new System.Windows.Shapes.Rectangle();
                fillRectangle.Fill = brush;
                fillRectangle.Width = inheritedBounds.Width;
                fillRectangle.Height = inheritedBounds.Height;
                var ret = new VisualBrush(fillRectangle);
                ret.TileMode = TileMode.Tile;
                // The viewport is the inherited bounds divided by the render size, which makes it
                // relative to the target. Example: bounds 10, 20, 50, 40 on a 100 by 200 target
                // give 0.1, 0.1, 0.5, 0.2.
                ret.Viewport = new Rect(inheritedBounds.X / renderSize.Width, inheritedBounds.Y / renderSize.Height,
                    inheritedBounds.Width / renderSize.Width, inheritedBounds.Height / renderSize.Height);
                ret.ViewboxUnits = BrushMappingMode.RelativeToBoundingBox;
                return ret;
            }

            // Reached only by a fill that matches none of the kinds above.
            if (fill == GrapeCity.Drawing.Brush.Empty)
            {
                return Brushes.Transparent;
            }

            return null;
        }

        /// <summary>
        /// Turns FillToRect edges, in 1/100000 units, into a radial origin inside gradientBounds.
        /// Left and top become fractions; the opposite edges become 1 minus their fraction, clamped
        /// so they never pass left or top. On each axis the origin is left / (1 - span), or 0.5
        /// when both edges are 0. Example: Left 20000 and Right 60000 give left 0.2, right 0.4,
        /// span 0.2 and origin X 0.2 / 0.8 = 0.25.
        /// </summary>
        private static void CalculateRectangularGradient(GrapeCity.Drawing.Rectangle gradientBounds, GrapeCity.Drawing.Rectangle fillToRect, out Point fillCenter, out double focusScaleX, out double focusScaleY)
        {
            var left = fillToRect.Left * 0.00001;
            var right = Math.Max(1 - fillToRect.Right * 0.00001, left);
            var top = fillToRect.Top * 0.00001;
            var bottom = Math.Max(1 - fillToRect.Bottom * 0.00001, top);

            focusScaleX = right - left;
            focusScaleY = bottom - top;
            fillCenter = new Point();
            if (fillToRect.Left == 0 && fillToRect.Right == 0)
            {
                fillCenter.X = 0.5d;
            }
            else
            {
                // Edges that meet in the middle, Left 50000 and Right 50000, give span 0 and
                // origin 0.5; a span of 1 with both edges 0 is handled by the branch above.
                fillCenter.X = (fillToRect.Left * 0.00001) / (1 - focusScaleX);
            }

            if (fillToRect.Top == 0 && fillToRect.Bottom == 0)
            {
                fillCenter.Y = 0.5d;
            }
            else
            {
                fillCenter.Y = (fillToRect.Top * 0.00001) / (1 - focusScaleY);
            }
            // From here on the radii are the bounds' Width and Height, replacing the spans
            // computed above, and the origin is scaled and shifted into the bounds.
            var scaleX = (focusScaleX = gradientBounds.Width);
            var scaleY = focusScaleY = gradientBounds.Height;

            fillCenter.X = gradientBounds.Left + fillCenter.X * scaleX;
            fillCenter.Y = gradientBounds.Top + fillCenter.Y * scaleY;
        }
    }
}
