/*
 * Draws a cropped part of a bitmap inside a cell and places it using the cell's horizontal and
 * vertical alignment. The clip rectangle given to the constructor selects the part of the source
 * bitmap. CustomWidth and CustomHeight matter only in Custom sizing, and Stretch ignores both
 * alignments. Layout is recomputed from RenderSize in OnRender on each render, so changing a
 * property takes effect at the next render.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class ImageCell : CellBackground
    {
        SizingMode _sizing;
        /// <summary>
        /// Clip rectangle inside the source bitmap. Every sizing mode crops to it, and in Clip mode
        /// it also gives the drawn size.
        /// </summary>
        int _clipWidth, _clipHeight;
        int _clipX, _clipY;
        BitmapSource _imgSource;

        int _customWidth, _customHeight;

        GrapeCity.Spreadsheet.VerticalAlignment _vAlign;
        GrapeCity.Spreadsheet.HorizontalAlignment _hAlign;

        public ImageCell(BitmapSource bitmap, SizingMode sizing,
            int x, int y, int width, int height)
        {
            _imgSource = bitmap;
            _sizing = sizing;

            _clipWidth = width;
            _clipHeight = height;
            _clipX = x;
            _clipY = y;
        }

        public GrapeCity.Spreadsheet.VerticalAlignment VAlign
        {
            get
            {
                return _vAlign;
            }
            set
            {
                _vAlign = value;
            }
        }

        public GrapeCity.Spreadsheet.HorizontalAlignment HAlign
        {
            get { return _hAlign; }
            set
            {
                _hAlign = value;
            }
        }

        public int CustomWidth
        {
            get { return _customWidth; }
            set
            {
                _customWidth = value;
            }
        }

        public int CustomHeight
        {
            get { return _customHeight; }
            set
            {
                _customHeight = value;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = RenderSize;
            // The target area starts one unit above and left of the element and ends at its right
            // and bottom edges, so it is one unit larger each way than RenderSize.
            Rect destRect = new Rect(-1, -1, size.Width + 1, size.Height + 1);
            System.Windows.Media.ImageBrush imgBrush = new System.Windows.Media.ImageBrush() { ImageSource = _imgSource };
            int imgWidth, imgHeight;
            switch (_sizing)
            {
                // Clip draws the crop at its own size, so it can spill past the cell or leave
                // empty space.
                case SizingMode.Clip:
                    imgWidth = _clipWidth;
                    imgHeight = _clipHeight;
                    break;
                // Stretch fills the whole target area with the crop, distorting its aspect ratio,
                // and returns before any alignment is applied.
                case SizingMode.Stretch:
                    CroppedBitmap croppedSource = new CroppedBitmap(_imgSource, new Int32Rect(_clipX, _clipY, _clipWidth, _clipHeight));
                    drawingContext.DrawImage(croppedSource, destRect);
                    return;
                case SizingMode.Custom:
                    imgWidth = _customWidth;
                    imgHeight = _customHeight;
                    break;
                // Any other mode scales the crop uniformly by the smaller ratio so it fits.
                // Example: a 101x51 area with a 200x100 crop gives rate min(0.505, 0.51) = 0.505,
                // so the size is 101 by 50.5, rounded to 51.
                default:
                    imgWidth = _clipWidth;
                    imgHeight = _clipHeight;
                    double rate = Math.Min(destRect.Width / imgWidth, destRect.Height / imgHeight);
                    imgWidth = (int)Math.Round(imgWidth * rate, MidpointRounding.AwayFromZero);
                    imgHeight = (int)Math.Round(imgHeight * rate, MidpointRounding.AwayFromZero);
                    break;
            }
            int x;
            switch (_hAlign)
            {
                case GrapeCity.Spreadsheet.HorizontalAlignment.Center:
                    // Centering splits the spare space evenly. Example: a 41-wide image in a
                    // 101-wide area starting at -1 gives x = -1 + 30 = 29.
                    x = (int)Math.Round(destRect.X + (destRect.Width - imgWidth) / 2, MidpointRounding.AwayFromZero);

                    break;
                case GrapeCity.Spreadsheet.HorizontalAlignment.Right:
                    // Right alignment puts the image's right edge on the area's right edge; a
                    // 41-wide image in an area ending at 100 starts at 59.
                    x = (int)Math.Round(destRect.Right - imgWidth, MidpointRounding.AwayFromZero);

                    break;
                default:
                    x = (int)Math.Round(destRect.X, MidpointRounding.AwayFromZero);

                    break;
            }

            int y;
            switch (_vAlign)
            {
                case GrapeCity.Spreadsheet.VerticalAlignment.Center:
                    y = (int)Math.Round(destRect.Y + (destRect.Height - imgHeight) / 2, MidpointRounding.AwayFromZero);
                    break;
                // Justify and Distributed have no separate image layout and are treated as bottom
                // alignment.
                case GrapeCity.Spreadsheet.VerticalAlignment.Bottom:
                case GrapeCity.Spreadsheet.VerticalAlignment.Justify:
                case GrapeCity.Spreadsheet.VerticalAlignment.Distributed:
                    y = (int)Math.Round(destRect.Bottom - imgHeight, MidpointRounding.AwayFromZero);
                    break;
                default:
                    y = (int)Math.Round(destRect.Y, MidpointRounding.AwayFromZero);
                    break;
            }

            // The placed rectangle keeps the computed image size, so in Clip and Custom modes it
            // can extend outside the element.
            destRect = new Rect(x, y, imgWidth, imgHeight);

            CroppedBitmap cBitmap = new CroppedBitmap(_imgSource, new Int32Rect(_clipX, _clipY, _clipWidth, _clipHeight));
            drawingContext.DrawImage(cBitmap, destRect);
        }
    }
}
