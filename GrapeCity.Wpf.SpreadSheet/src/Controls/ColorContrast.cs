/*
 * A vertical strip that shows one hue and saturation at every lightness, and lets the user pick a
 * lightness from it. BaseColor supplies the hue and saturation. The strip is drawn as bands, white
 * at the top and black at the bottom. Mouse drags and the Up and Down keys all go through
 * SetLuminance, which stores the chosen lightness, rebuilds SelectedColor from the base hue and
 * saturation, and clears the cached marker so the next render redraws it. Changes to SelectedColor
 * raise SelectedColorChanged, except while a BaseColor change is being applied.
 */
#nullable disable
using GrapeCity.Wpf.SpreadSheet.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    [System.ComponentModel.DesignTimeVisible(false)]
    internal class ColorContrast : Control
    {
        #region Dependency Properties

        /// <summary>
        /// Null means no colour is chosen; the change callback turns every real change into a
        /// SelectedColorChanged routed event.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorContrast),
                new UIPropertyMetadata(null,
                    OnSelectedColorChanged));

        /// <summary>
        /// AffectsRender makes WPF redraw the bands whenever the base colour changes.
        /// </summary>
        public static readonly DependencyProperty BaseColorProperty =
            DependencyProperty.Register("BaseColor", typeof(Color), typeof(ColorContrast),
                new FrameworkPropertyMetadata(Colors.Transparent,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBaseColorChanged));

        #endregion Dependency Properties

        #region Private Fields
        /// <summary>
        /// Chosen lightness from 0 (bottom, black) to 1 (top, white); a negative value means
        /// nothing is chosen and no marker is drawn.
        /// </summary>
        private double _SelectedLuminance = -1;
        /// <summary>
        /// Set only for the length of OnBaseColorChanged, so a SelectedColor change caused by the
        /// new base colour raises no event.
        /// </summary>
        private bool _ignoreNoitifyChanged;
        /// <summary>
        /// Cached marker triangle, built at the position for _SelectedLuminance; SetLuminance nulls
        /// it so the next render rebuilds it.
        /// </summary>
        private StreamGeometry _SignGeometry;
        #endregion Private Fields

        #region Constructor

        public ColorContrast()
        {
            // Focus is needed for OnPreviewKeyDown to receive arrow keys; a mouse release also
            // calls Focus.
            Focusable = true;
        }

        /// <summary>
        ///   Raises the <see cref = "E:System.Windows.Controls.Control.PreviewKeyDown" /> event.
        /// </summary>
        /// <param name = "e"> The <see cref = "System.Windows.Input.KeyEventArgs" /> that contains the event data. </param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Each press moves 0.04 of the range, so 25 presses cross the whole strip; the result
            // is clamped before SetLuminance.
            if(e.Key == Key.Up)
            {
                e.Handled = true;
                var d = _SelectedLuminance + 0.04;
                if(d > 1)
                {
                    d = 1;
                }
                SetLuminance(d);
            }
            else if(e.Key == Key.Down)
            {
                e.Handled = true;
                var d = _SelectedLuminance - 0.04;
                if(d < 0)
                {
                    d = 0;
                }
                SetLuminance(d);
            }
            base.OnPreviewKeyDown(e);
        }

        #endregion Constructor

        #region SelectedColor

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set
            {
                SetValue(SelectedColorProperty, value);
                // Redraws only when the value is set through this accessor, not when it is set
                // through SetValue directly.
                InvalidateVisual();
            }
        }

        private static void OnSelectedColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var uc = o as ColorContrast;
            uc?.OnSelectedColorChanged((Color?)e.OldValue, (Color?)e.NewValue);
        }

        protected virtual void OnSelectedColorChanged(Color? oldValue, Color? newValue)
        {
            OnSelectedColorChanged();
        }

        /// <summary>
        /// When true, the next SetLuminance call keeps the current lightness and only takes the new
        /// hue and saturation, instead of jumping to the base colour's own lightness; SetLuminance
        /// always clears it afterwards.
        /// </summary>
        public bool IsBaseColorChangeFromBlender { get; set; }

        #endregion SelectedColor

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
   "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorContrast));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        // This method raises the SelectedColorChanged event 
        protected virtual void OnSelectedColorChanged()
        {
            if (_ignoreNoitifyChanged)
                return;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectedColorChangedEvent);
            RaiseEvent(newEventArgs);
        }

        #region BaseColor Property

        public Color BaseColor
        {
            get { return (Color)GetValue(BaseColorProperty); }
            set { SetValue(BaseColorProperty, value); }
        }

        private static void OnBaseColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorContrast uc = o as ColorContrast;
            if (uc != null)
                uc.OnBaseColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }

        protected virtual void OnBaseColorChanged(Color oldValue, Color newValue)
        {
            // Moves the selection to the new base colour's own lightness, or keeps the old one if
            // IsBaseColorChangeFromBlender is set, without firing SelectedColorChanged.
            _ignoreNoitifyChanged = true;
            var H = (double)0;
            var S = (double)0;
            var L = (double)0;
            GetHSLFromRGB(BaseColor, ref H, ref S, ref L);
            SetLuminance(L);
            InvalidateVisual();
            _ignoreNoitifyChanged = false;
        }

        #endregion BaseColor Property

        #region Override MeasureOverride

        protected override Size MeasureOverride(Size constraint)
        {
            var res = base.MeasureOverride(constraint);
            // Forces a width of at least 19. At that width the 12-pixel band ends at x = 12, and
            // the marker spans from its tip at x = 13 to x = 20.
            if (res.Width < 19)
            {
                res.Width = 19;
            }
            return res;
        }

        #endregion Override MeasureOverride

        #region Override OnRender

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var rect = new Rect(RenderSize);
            // The transparent fill makes the whole area respond to hit tests, so clicks to the
            // right of the bands still reach the mouse handlers.
            drawingContext.DrawRectangle(Brushes.Transparent, null, rect);

            var topColor = BaseColor;
            // Band height is the strip height divided by its whole number of 4-pixel steps, so the
            // bands fill the height exactly. For a height of 100 there are 25 bands of 4 pixels;
            // for a height of 10 there are 2 bands of 5 pixels.
            var itemHeight = rect.Height / (Math.Floor(rect.Height / 4));

            var itemWidth = 12;

            var left = rect.X;
            var top = rect.Y;
            var H = (double)0;
            var S = (double)0;
            var L = (double)0;
            GetHSLFromRGB(topColor, ref H, ref S, ref L);
            for (var loop = rect.Y; loop <= rect.Height; loop += itemHeight)
            {
                // The lightness of each band comes from its top edge: 1 at the top, falling to 0
                // at the bottom.
                var l = 1 - (loop / rect.Height);
                var color = GetColorFromHSL(H, S, l);
                var brush = new SolidColorBrush(color);
                // Each band reaches half a pixel into the next one, which then paints over it. A
                // band that would pass the bottom edge is cut at it; for example, with a height of
                // 100 the last step starts at 100 and gets a height of 0.
                var itemRect = new Rect(left, top, itemWidth, itemHeight + 0.5);
                if (itemRect.Bottom > rect.Bottom)
                    itemRect.Height = rect.Bottom - top;

                drawingContext.DrawRectangle(brush, null, itemRect);
                top += itemHeight;
            }

            if (_SelectedLuminance >= 0)
            {
                if (_SignGeometry == null)
                {
                    _SignGeometry = new StreamGeometry();
                    using (var sgc = _SignGeometry.Open())
                    {
                        // The marker's tip sits at the height that matches the chosen lightness.
                        // It is a left-pointing triangle, 8 pixels tall, that starts 6 pixels in
                        // from the right edge.
                        top = rect.Height * (1 - _SelectedLuminance);
                        left = rect.Width - 6;
                        sgc.BeginFigure(new Point(left, top), true, true);
                        sgc.LineTo(new Point(left + 7, top - 4), true, true);
                        sgc.LineTo(new Point(left + 7, top + 4), true, true);
                        sgc.Close();
                    }
                    _SignGeometry.Freeze();
                }
                drawingContext.DrawGeometry(Brushes.Black, null, _SignGeometry);
            }
        }

        internal static void GetHSLFromRGB(Color color, ref double H, ref double S, ref double L)
        {
            // The hue is divided by 360 to get the 0 to 1 fraction that GetColorFromHSL expects.
            H = ColorHelper.GetHue(color) / (double)360;
            L = ColorHelper.GetBrightness(color);
            S = ColorHelper.GetSaturation(color);
        }

        /// <summary>
        /// Converts hue, saturation and lightness, each from 0 to 1, into an opaque RGB colour.
        /// Lightness 0 gives black and saturation 0 gives grey.
        /// </summary>
        private Color GetColorFromHSL(double H, double S, double L)
        {
            double v1;
            double v2;
            double r;
            double g;
            double b;

            if (L == 0)
            {
                r = g = b = 0;
            }
            else
            {
                if (S == 0)
                {
                    r = g = b = L;
                }
                else
                {
                    // v2 and v1 are the upper and lower channel limits. For H = 0, S = 1 and L =
                    // 0.5, they are 1 and 0.
                    v2 = ((L <= 0.5) ? (L * (1.0 + S)) : ((L + S) - (L * S)));
                    v1 = 2 * L - v2;

                    // The red, green and blue channels sample the hue shifted by +1/3, 0 and -1/3,
                    // each wrapped back into 0 to 1. For H = 0, red lands in the flat top section
                    // (v2 = 1), green gets 0, and blue wraps to 2/3 and takes v1 = 0, which gives
                    // pure red.
                    double[] v3 = { H + (1.0 / 3.0), H, H - (1.0 / 3.0) };
                    double[] RGB = new double[3];
                    for (int i = 0; i < 3; i++)
                    {
                        if (v3[i] < 0)
                            v3[i] = v3[i] + 1;
                        if (v3[i] > 1)
                            v3[i] = v3[i] - 1;

                        if (6 * v3[i] < 1)
                            RGB[i] = v1 + (v2 - v1) * v3[i] * 6;
                        else if (2 * v3[i] < 1)
                            RGB[i] = v2;
                        else if (3 * v3[i] < 2)
                            RGB[i] = (v1 + (v2 - v1) * ((2.0 / 3.0) - v3[i]) * 6);
                        else
                            RGB[i] = v1;
                    }
                    r = RGB[0];
                    g = RGB[1];
                    b = RGB[2];
                }
            }
            return Color.FromArgb(255, (byte)Math.Round(255 * r), (byte)Math.Round(255 * g), (byte)Math.Round(255 * b));
        }

        #region SetLuminance
        /// <summary>
        /// The point where keyboard, mouse and base-colour changes all meet. It recomputes
        /// SelectedColor from BaseColor and the stored lightness, or sets it to null when no
        /// lightness is chosen.
        /// </summary>
        private void SetLuminance(double d)
        {
            if(!IsBaseColorChangeFromBlender)
            {
                _SelectedLuminance = d;
            }
            _SignGeometry = null;
            if (_SelectedLuminance >= 0)
            {
                var H = (double)0;
                var S = (double)0;
                var L = (double)0;
                GetHSLFromRGB(BaseColor, ref H, ref S, ref L);
                SelectedColor = GetColorFromHSL(H, S, _SelectedLuminance);
            }
            else if(IsBaseColorChangeFromBlender)
            {
                _SelectedLuminance = d;
            }
            else
            {
                SelectedColor = null;
            }
            IsBaseColorChangeFromBlender = false;
            InvalidateVisual();
        }
        #endregion SetLuminance

        #endregion Override OnRender

        #region Mouse

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var height = RenderSize.Height;
            // A zero height would make the Y-to-lightness division meaningless, so input is
            // ignored until the control has been laid out.
            if (height == 0)
                return;
            var ptMouse = e.GetPosition(this);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Y is clamped to the control, so dragging above or below it pins the lightness to
                // 1 or 0.
                var realY = Math.Min(Math.Max(ptMouse.Y, 0), height);
                var l = 1 - realY / height;

                SetLuminance(l);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var height = RenderSize.Height;
            if (height == 0)
                return;
            var ptMouse = e.GetPosition(this);

            var l = 1 - ptMouse.Y / height;
            SetLuminance(l);

            // Capturing the mouse keeps OnMouseMove events coming while the drag leaves the
            // control.
            CaptureMouse();

            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            base.OnMouseLeftButtonUp(e);
            // Gives the control keyboard focus after a click, so the Up and Down keys can
            // fine-tune the pick.
            Focus();
        }
        #endregion Mouse
    }
}
