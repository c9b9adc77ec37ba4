/*
 * Adapts the drawing-visual contract to WPF. RenderOpen creates a ShapesLayer for the workbook at
 * a zoom factor and returns it as the drawing context. ToBrush rasterizes the first shape in that
 * stored layer to an in-memory PNG and wraps it as an image brush, so RenderOpen must be called
 * first. The handle getters return zero, and Dispose and Reset do nothing.
 */
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes;
using System.Windows;
using System;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using GrapeCity.Drawing;
using GrapeCity.Wpf.SpreadSheet.UI;
using Rect = System.Windows.Rect;

namespace GrapeCity.Wpf.SpreadSheet.Shapes
{
    sealed class WpfDrawingVisual : IDrawingVisual
    {
        ShapesLayer _shapesLayer;
        WpfWorkbook _wpfWorkbook;

        public void Dispose()
        {
        }

        public nint GetCompatibleBitmapHandle()
        {
            return (nint)0;
        }

        public nint GetEnhanceMetafileHandle()
        {
            return (nint)0;
        }

        public IDrawingContext RenderOpen(GrapeCity.Spreadsheet.IWorkbook workbook, double zoomScale = 0)
        {
            _wpfWorkbook = (WpfWorkbook)workbook;
            // A zoomScale of 0 falls back to the active sheet's zoom percentage as a factor, so
            // 150 becomes 1.5. Any other value is used as given.
            return _shapesLayer = new ShapesLayer(_wpfWorkbook, zoomScale == 0 ? workbook.ActiveSheet.View.ZoomScale / 100f : zoomScale);
        }

        public void Reset()
        {
        }

        public GrapeCity.Drawing.ImageBrush ToBrush()
        {
            var shape = _shapesLayer._shapes[0];
            Visual s = shape;
            var rect = SpreadsheetHelper.ToWpfRect(shape.Bounds);
            // Empty or zero-size bounds produce no brush.
            if (rect.IsEmpty || rect.Width == 0 || rect.Height == 0)
            {
                return null;
            }
            // Bitmap rendering is switched on only for this capture and switched off again before
            // the brush is returned.
            shape.RenderAsBitmap = true;
            double w = rect.Width, h = rect.Height;
            shape.Measure(rect.Size);
            shape.Arrange(new Rect(0, 0, w, h));

            // After layout, the render bounds replace the model bounds because they set the bitmap
            // size.
            rect = shape.GetRenderBounds();
            w = rect.Width;
            h = rect.Height;
            // Non-3D shapes are painted through a VisualBrush into a DrawingVisual at the origin,
            // while 3D shapes are rendered directly.
            if (shape is WpfVisualShape3D == false)
            {
                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    VisualBrush vb = new VisualBrush(shape);
                    dc.DrawRectangle(vb, null, new Rect(0, 0, w, h));
                }
                s = dv;
            }
            // At 96 DPI, one pixel equals one device-independent unit, and fractional sizes round
            // up.
            var rtb = new RenderTargetBitmap((int)Math.Ceiling(rect.Width), (int)Math.Ceiling(rect.Height), 96, 96, PixelFormats.Pbgra32);
            rtb.Render(s);

            // encode to stream
            var ms = new MemoryStream();
            var gifenc = new PngBitmapEncoder();
            gifenc.Frames.Add(BitmapFrame.Create(rtb));
            gifenc.Save(ms);
            // The stream is rewound so the brush reads the PNG from its start, and it is passed to
            // the brush rather than disposed here.
            ms.Position = 0;

            shape.RenderAsBitmap = false;
            return new GrapeCity.Drawing.ImageBrush(ms, null);
        }
    }
}
