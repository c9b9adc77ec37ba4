/*
 * A color-picker control that paints a hue-by-saturation color field into a bitmap shown by the
 * template's Image part. Clicks, left-button drags and arrow keys become a point on that bitmap,
 * and the pixel under the point becomes SelectedColor. Each render-size change rebuilds the
 * bitmap. A color set from outside is placed on the field from its HSL hue and saturation. The
 * private _SelectedPoint and the PART_Marker border track the current position, and (-1,-1) means
 * nothing is selected. Every change of SelectedColor runs the property callback, which moves the
 * marker and then raises the bubbling SelectedColorChanged event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using GrapeCity.Wpf.SpreadSheet.Helpers;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    [DesignTimeVisible(true)]
    class ColorBlender : Control
    {
        #region Fields

        /// <summary>
        /// Binds two-way by default, so a binding receives colors picked with the mouse or keys.
        /// The null default stands for no selection, and the callback routes every change to the
        /// instance handler.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorBlender), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultValue = null,
                PropertyChangedCallback = OnSelectedColorChanged,
                Inherits = false,
                AffectsRender = false,
                AffectsArrange = false,
                AffectsMeasure = false
            });


        /// <summary>
        /// Bubbles, so an ancestor element can handle changes from any ColorBlender below it with
        /// one handler.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorBlender));
        #endregion

        #region Events

        /// <summary>
        /// Only ColorBlender instances reach the instance handler; for any other sender, the
        /// callback does nothing.
        /// </summary>
        static void OnSelectedColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var c = o as ColorBlender;
            if (c != null)
            {
                c.OnSelectedColorChanged((Color?)e.OldValue, (Color?)e.NewValue);
            }
        }
        /// <summary>
        /// Handles the SelectedColorChanged event.
        /// </summary>
        protected virtual void OnSelectedColorChanged(Color? oldValue, Color? newValue)
        {
            // Null hides the marker through the (-1,-1) sentinel. A real color re-places the
            // marker from the color's hue and saturation rather than from the pixel that was
            // clicked.
            if (!newValue.HasValue)
            {
                SetSelectedPoint(new Point(-1, -1));
            }
            else
            {
                UpdateSelectionPoint();
            }
            // Raised after the marker has been updated, for both null and non-null values.
            this.OnSelectedColorChanged();
        }
        #endregion

        #region Properties


        /// <summary>
        /// Gets or sets the selected color.
        /// </summary>
        /// <value>The selected color, or null when no point is selected.</value>
        [Category("Appearance")]
        public Color? SelectedColor
        {
            get
            {
                return (Color?)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }
        #endregion
        /// <summary>
        /// Occurs after the <see cref="SelectedColor" /> property value has changed.
        /// </summary>
        public event RoutedEventHandler SelectedColorChanged
        {
            add
            {
                AddHandler(SelectedColorChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedColorChangedEvent, value);
            }
        }

        /// <summary>
        /// Raises the SelectedColorChanged event.
        /// </summary>
        protected virtual void OnSelectedColorChanged()
        {
            var args = new RoutedEventArgs(SelectedColorChangedEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Gives the control its own default style key, so the theme style for ColorBlender
        /// supplies the template. That template is expected to contain PART_Image and PART_Marker.
        /// </summary>
        static ColorBlender()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorBlender), new FrameworkPropertyMetadata(typeof(ColorBlender)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Clears the old Image's source before the parts are fetched again, so an Image from a
            // replaced template no longer holds the bitmap.
            if (_Image != null)
            {
                _Image.Source = null;
            }
            // The as-casts leave these fields null when a part is missing or has another type. The
            // methods that use them check for null first, either directly or through UpdateBitmap.
            _Image = GetTemplateChild("PART_Image") as Image;
            _Marker = GetTemplateChild("PART_Marker") as Border;

        }

        #region Event Handlers

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Each arrow key moves the point 5 units. Up/Down and Left/Right are tested
            // separately, so one key affects one axis. Other keys leave p equal to _SelectedPoint,
            // so SetSelectedPoint returns at once. From no selection (-1,-1), Right gives (4,-1),
            // which clipping turns into (4,0).
            Point p = _SelectedPoint;
            if (e.Key == Key.Up)
            {
                e.Handled = true;
                p.Y -= 5;
            }
            else if (e.Key == Key.Down)
            {
                e.Handled = true;
                p.Y += 5;
            }
            if (e.Key == Key.Left)
            {
                e.Handled = true;
                p.X -= 5;
            }
            else if (e.Key == Key.Right)
            {
                e.Handled = true;
                p.X += 5;
            }

            SetSelectedPoint(p);

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            SetSelectedPoint(p);
            base.OnMouseLeftButtonDown(e);
            // Focusable is enabled on the first click and focus is taken, so later arrow keys
            // reach OnPreviewKeyDown.
            this.Focusable = true;
            Focus();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moving with the left button held keeps reselecting, so dragging scrubs across the
            // color field.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(this);
                SetSelectedPoint(p);
            }
            base.OnMouseMove(e);
        }
        #endregion

        #region Methods
        private void SetSelectedPoint(Point p)
        {
            // Returns early when there is no image part or the point has not changed. This avoids
            // a repeated pixel read and a property change for the same spot.
            if (_Image == null || _SelectedPoint == p)
            {
                return;
            }
            Rect clientRect = new Rect(this.RenderSize);

            BitmapSource bitmap = _Image.Source as BitmapSource;
            // No bitmap exists until UpdateBitmap has run with a render size over 1×1.
            if (bitmap == null)
            {
                return;
            }
            // The (-1,-1) sentinel skips clipping, so it can reach the clear-selection branch
            // below.
            bool pIsAbsent = (p.X == -1 && p.Y == -1);
            if (!pIsAbsent)
            {
                // Clip point
                if (Math.Ceiling(p.X) >= Math.Floor(clientRect.Width))
                {
                    // Keeps the point inside the pixel grid, which has (int)width columns. For a
                    // width of 200.5, p.X = 199.6 gives Ceiling 200 ≥ Floor 200, so X becomes
                    // 199.5 and is read from column 199.
                    p.X = clientRect.Width - 1;
                }
                if (Math.Ceiling(p.Y) >= Math.Floor(clientRect.Height))
                {
                    p.Y = clientRect.Height - 1;
                }
                if (p.X < 0)
                {
                    p.X = 0;
                }
                if (p.Y < 0)
                {
                    p.Y = 0;
                }
            }
            UpdateMarkerLocation(p);
            if (pIsAbsent)
            {
                SelectedColor = null;
            }
            else
            {
                // The buffer holds one 4-byte Pbgra32 pixel. The stride is computed for the whole
                // bitmap row; for 200 pixels at 32 bits it is (6400+7)/8 = 800 bytes.
                byte[] pixels = new byte[4];
                int stride = (bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
                // Copies the single pixel at the truncated coordinates. The bytes arrive in blue,
                // green, red, alpha order.
                bitmap.CopyPixels(new Int32Rect((int)p.X, (int)p.Y, 1, 1), pixels, stride, 0);
                // BGRA to ARGB
                SelectedColor = Color.FromArgb(pixels[3], pixels[2], pixels[1], pixels[0]);
            }
            // Stored after SelectedColor is set, so the equality check at the top compares against
            // the last clipped point.
            _SelectedPoint = p;
        }

        /// <summary>
        /// Places the marker's top-left corner 5 units above and to the left of p. Canvas.SetLeft
        /// and Canvas.SetTop only position the marker when its parent in the template is a Canvas.
        /// </summary>
        private void UpdateMarkerLocation(Point p)
        {
            bool pIsAbsent = (p.X == -1 && p.Y == -1);
            if (_Marker != null)
            {
                if (pIsAbsent)
                {
                    _Marker.Visibility = Visibility.Collapsed;
                    return;
                }
                Canvas.SetLeft(_Marker, p.X - 5);
                Canvas.SetTop(_Marker, p.Y - 5);
                if (_Marker.Visibility != Visibility.Visible)
                {
                    _Marker.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Draws the color field into a DrawingVisual. The context is closed in finally so the
        /// drawing is committed even if rendering throws, and Close must come before Render. The
        /// result is rasterized into a Pbgra32 bitmap whose pixel size is the client size truncated
        /// to integers, at the resolution ColorHelper returns.
        /// </summary>
        private void CreateBitmap(Rect clientRect)
        {
            Point resolution = ColorHelper.GetResolution(this);
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            try
            {
                RenderBlender(drawingContext, clientRect);
            }
            finally
            {
                drawingContext.Close();
            }
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)clientRect.Width, (int)clientRect.Height, resolution.X, resolution.Y, PixelFormats.Pbgra32);
            bmp.Render(drawingVisual);
            _Image.Source = bmp;
        }

        private void UpdateBitmap()
        {
            // Requires the image part and a size over one unit in each direction; otherwise no
            // bitmap is built.
            if (_Image == null || RenderSize.Width <= 1 || RenderSize.Height <= 1)
            {
                return;
            }
            CreateBitmap(new Rect(this.RenderSize));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Rebuilds the bitmap on every size change. RenderBlender ends by re-placing the
            // marker, so the marker follows the new size.
            UpdateBitmap();
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Squared Euclidean distance in RGB with no square root, so it only ranks colors. For
        /// example, (255,0,0) to (0,0,0) gives 65025.
        /// </summary>
        double ColorDistance(Color c1, Color c2)
        {
            return Math.Pow(c1.R - c2.R, 2) + Math.Pow(c1.G - c2.G, 2) + Math.Pow(c1.B - c2.B, 2);
        }

        /// <summary>
        /// Maps hue to x and inverse saturation to y. With a size of 300×100, h = 0.5 and s = 0.8
        /// put the marker at (150, 20). It writes _SelectedPoint directly, so the bitmap is not
        /// re-read and SelectedColor is not set again.
        /// </summary>
        private void UpdateSelectionPoint()
        {
            if (_Image == null || RenderSize.Width <= 1 || RenderSize.Height <= 1)
            {
                return;
            }
            if (SelectedColor.HasValue)
            {
                double h = 0;
                double s = 0;
                double l = 0;
                ColorContrast.GetHSLFromRGB(SelectedColor.Value, ref h, ref s, ref l);
                _SelectedPoint = new Point(RenderSize.Width * h, RenderSize.Height * (1 - s));
                UpdateMarkerLocation(_SelectedPoint);
            }
        }

        /// <summary>
        /// Splits the width into six equal bands: red→yellow, yellow→green, green→cyan, cyan→blue,
        /// blue→magenta and magenta→red. Each band starts at its base color, and one channel
        /// changes by rate per column. The variable named height is the column width, and width1 is
        /// the row height.
        /// </summary>
        private void RenderBlender(DrawingContext drawingContext, Rect clientRect)
        {
            int colorCount = 6;
            double width = clientRect.Width / colorCount;
            const int maxOffset = 127;
            double left = clientRect.X;
            for (int index = 0; index < colorCount; index++)
            {
                // Horizontal step is at least 4
                double height = 4;
                // Aims for 4-unit columns. For a 100-unit band there are 25 columns, and rate =
                // 255/25 = 10 per column. A band wider than 1020 gives a rate below 1, so columns
                // shrink to width/255 and the step becomes 1.
                int rate = (int)(255 / (width / height));
                if (rate < 1)
                {
                    height = width / 255;
                    rate = 1;
                }

                // Vertical step is at least 4
                double width1 = 4;
                // Aims for 4-unit rows. For a control taller than 508, rows become Height/127 tall
                // instead.
                int offsetRate = (int)(maxOffset / (clientRect.Height / width1));
                if (offsetRate < 1)
                {
                    width1 = clientRect.Height / maxOffset;
                    offsetRate = 1;
                }
                double rectLeft = left;
                double rectTop = clientRect.Y;
                int r = 0;
                int g = 0;
                int b = 0;
                int rOffset = 0;
                int gOffset = 0;
                int bOffset = 0;
                int toR = 0;
                int toG = 0;
                int toB = 0;
                if (index == 0)
                {
                    r = 255;
                    g = 0;
                    b = 0;
                    gOffset = rate;
                }
                else if (index == 1)
                {
                    r = 255;
                    g = 255;
                    b = 0;
                    rOffset = -rate;
                }
                else if (index == 2)
                {
                    r = 0;
                    g = 255;
                    b = 0;
                    bOffset = rate;
                }
                else if (index == 3)
                {
                    r = 0;
                    g = 255;
                    b = 255;
                    gOffset = -rate;
                }
                else if (index == 4)
                {
                    r = 0;
                    g = 0;
                    b = 255;
                    rOffset = rate;
                }
                else if (index == 5)
                {
                    r = 255;
                    g = 0;
                    b = 255;
                    bOffset = -rate;
                }
                for (double x = 0; x < width; x += height)
                {
                    // Move current color from light to dark.
                    int currentR = r;
                    int currentG = g;
                    int currentB = b;
                    // Each column fades downward from its top color toward gray (127,127,127). For
                    // r = 255 at half the height, the value is 255 + (-128)·0.5 = 191. This
                    // vertical fade matches the (1 - s) mapping in UpdateSelectionPoint.
                    toR = maxOffset - r;
                    toG = maxOffset - g;
                    toB = maxOffset - b;
                    for (double y = clientRect.Y; y < clientRect.Height; y += width1)
                    {
                        Color c = Color.FromArgb(255, (byte)currentR, (byte)currentG, (byte)currentB);
                        SolidColorBrush s = new SolidColorBrush(c);
                        Rect l = new Rect(rectLeft, rectTop, height, width1);
                        drawingContext.DrawRectangle(s, null, l);
                        rectTop += width1;
                        // The next row's color is computed after the current row is drawn, so each
                        // row uses the y of the row above it.
                        currentR = r + (int)(toR * ((float)y / (float)clientRect.Height));
                        currentG = g + (int)(toG * ((float)y / (float)clientRect.Height));
                        currentB = b + (int)(toB * ((float)y / (float)clientRect.Height));
                    }
                    // Moves to the next column, returns to the top, and applies the band's
                    // per-column channel step.
                    rectLeft += height;
                    rectTop = clientRect.Y;
                    r += rOffset;
                    g += gOffset;
                    b += bOffset;
                }
                // The next band starts where this band's last column ended.
                left = rectLeft;
                if (index == colorCount - 1)
                {
                    break;
                }
            }
            // After repainting, the marker is re-placed for the current SelectedColor.
            this.UpdateSelectionPoint();
        }
        #endregion

        #region Variables
        Image _Image;
        Border _Marker;
        /// <summary>
        /// Starts at the (-1,-1) sentinel, meaning no selection. SetSelectedPoint and
        /// UpdateMarkerLocation share this meaning.
        /// </summary>
        Point _SelectedPoint = new Point(-1, -1);
        #endregion
    }
}
