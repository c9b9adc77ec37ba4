/*
 * Edits a Color through a hue/saturation wheel and brightness and alpha sliders, kept in step with
 * the two-way SelectedColor property. On load, EnsureWheelBitmap paints the wheel and calls
 * SyncControlsFromColor, which pushes the colour into the sliders, the alpha gradient and the
 * marker. User input (a wheel drag or a slider move) goes through ApplyHueSat or a slider handler
 * to SetSelectedColor. Both directions share the _suppressUpdates flag, so writing the sliders or
 * the property does not loop back into the handlers. Until the bitmap exists, colour syncs are
 * skipped and marker updates do nothing, because the radius is still zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fast.Grid.ColorPicker;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Controls
{
    /// <summary>
    /// Hue/saturation wheel with inline brightness and alpha strips.
    ///
    /// Wheel is rendered once into a 220x220 WriteableBitmap so we never pay per-frame
    /// rasterization cost. Pointer capture lets drag continue when the cursor leaves the
    /// canvas. The wheel marker tracks the chosen hue + saturation; the brightness and alpha
    /// sliders write the V / A channel.
    /// </summary>
    public partial class ColorWheelControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a binding receives the colour the user picks; the change
        /// callback re-syncs the controls and raises SelectedColorChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(
                nameof(SelectedColor),
                typeof(Color),
                typeof(ColorWheelControl),
                new FrameworkPropertyMetadata(
                    Colors.White,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedColorChanged));

        /// <summary>
        /// Null until Loaded; SyncControlsFromColor treats a null bitmap as "wheel not ready" and
        /// returns.
        /// </summary>
        private WriteableBitmap _wheelBitmap;
        /// <summary>
        /// True while the control writes its own sliders or property; the slider handlers,
        /// ApplyHueSat and SyncControlsFromColor return early while it is set, which breaks the
        /// feedback loop.
        /// </summary>
        private bool _suppressUpdates;
        /// <summary>
        /// True from a left-button press on the hit area until its release; MouseMove only changes
        /// the colour while it is set.
        /// </summary>
        private bool _draggingWheel;
        /// <summary>
        /// Last known hue and saturation, kept so a colour at zero brightness can regain them.
        /// </summary>
        private double _lastHue;
        private double _lastSat;
        /// <summary>
        /// Disc radius in pixels and the centre in wheel coordinates; both stay zero until the
        /// bitmap is built, which disables marker and pointer updates.
        /// </summary>
        private double _wheelRadius;
        private Point _wheelCenter;

        public event EventHandler SelectedColorChanged;

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ColorWheelControl()
        {
            InitializeComponent();
            // The wheel is rebuilt on every Loaded; before the first one, colour changes are not
            // shown in the controls.
            Loaded += delegate { EnsureWheelBitmap(); };
        }

        private static void OnSelectedColorChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            if( d is not ColorWheelControl ctrl || e.NewValue is not Color newColor ) return;
            ctrl.SyncControlsFromColor( newColor );
            ctrl.SelectedColorChanged?.Invoke( ctrl, EventArgs.Empty );
        }

        private void EnsureWheelBitmap()
        {
            // The centre is (110, 110) and the disc radius is 110 - 2 = 108, which leaves a
            // two-pixel transparent margin.
            const int size = 220;
            _wheelBitmap = new WriteableBitmap( size, size, 96, 96, PixelFormats.Bgra32, null );
            byte[] buf = new byte[size * size * 4];
            double cx = size / 2.0;
            double cy = size / 2.0;
            double r = cx - 2;
            for( int y = 0; y < size; y++ )
            {
                for( int x = 0; x < size; x++ )
                {
                    double dx = x - cx;
                    double dy = y - cy;
                    double dist = Math.Sqrt( dx * dx + dy * dy );
                    // Bgra32 stores four bytes per pixel in B, G, R, A order, so pixel (x, y)
                    // starts at byte (y * 220 + x) * 4.
                    int idx = ( y * size + x ) * 4;
                    // Pixels outside the disc get alpha 0; the new buffer is zeroed, so their
                    // colour bytes are already 0.
                    if( dist > r ) { buf[idx + 3] = 0; continue; }
                    // Atan2 returns -180..180 degrees with y growing downward; adding 360 and
                    // taking the remainder maps this to 0..360. For example, a pixel straight
                    // above the centre (dx 0, dy -50) gives -90, which becomes 270.
                    double hue = ( Math.Atan2( dy, dx ) * 180.0 / Math.PI + 360.0 ) % 360.0;
                    // Saturation grows linearly from 0 at the centre to 1 at the rim; value stays
                    // fixed at 1, so the wheel shows only full-brightness colours.
                    double sat = dist / r;
                    var rgb = new HsvColor( hue, sat, 1.0 ).ToRgb( 255 );
                    buf[idx + 0] = rgb.B;
                    buf[idx + 1] = rgb.G;
                    buf[idx + 2] = rgb.R;
                    buf[idx + 3] = 255;
                }
            }
            // The stride is one row in bytes: 220 * 4 = 880.
            _wheelBitmap.WritePixels( new Int32Rect( 0, 0, size, size ), buf, size * 4, 0 );
            WheelImage.Source = _wheelBitmap;
            WheelImage.Width = size;
            WheelImage.Height = size;
            WheelHitArea.Width = size;
            WheelHitArea.Height = size;
            WheelOverlay.Width = size;
            WheelOverlay.Height = size;
            _wheelCenter = new Point( cx, cy );
            _wheelRadius = r;
            // Shows the colour that was set before load, since every earlier sync was skipped.
            SyncControlsFromColor( SelectedColor );
        }

        private void SyncControlsFromColor( Color color )
        {
            if( _suppressUpdates || _wheelBitmap == null ) return;
            _suppressUpdates = true;
            try
            {
                var hsv = HsvColor.FromRgb( color );
                // At zero brightness the RGB colour no longer carries hue or saturation, so the
                // last values from a non-black colour are kept.
                if( hsv.V > 0 ) { _lastHue = hsv.H; _lastSat = hsv.S; }
                BrightnessSlider.Value = hsv.V;
                AlphaSlider.Value = color.A;
                UpdateAlphaGradient( color );
                UpdateWheelMarker( hsv.H, hsv.S );
            }
            finally { _suppressUpdates = false; }
        }

        private void UpdateAlphaGradient( Color color )
        {
            // The strip runs from the current RGB at alpha 0 to the same RGB fully opaque,
            // previewing every alpha for this colour.
            Color opaque = Color.FromArgb( 255, color.R, color.G, color.B );
            AlphaGradient.GradientStops.Clear();
            AlphaGradient.GradientStops.Add( new GradientStop( Color.FromArgb( 0, opaque.R, opaque.G, opaque.B ), 0 ) );
            AlphaGradient.GradientStops.Add( new GradientStop( opaque, 1 ) );
        }

        private void UpdateWheelMarker( double hue, double saturation )
        {
            if( _wheelRadius <= 0 ) return;
            // This is the inverse of UpdateFromWheelPoint. Hue 90 at saturation 0.5 on radius 108
            // puts the marker centre at (110, 164); the marker is then offset by half its size so
            // it sits centred there.
            double angleRad = hue * Math.PI / 180.0;
            double radius = saturation * _wheelRadius;
            double x = _wheelCenter.X + Math.Cos( angleRad ) * radius;
            double y = _wheelCenter.Y + Math.Sin( angleRad ) * radius;
            Canvas.SetLeft( WheelMarker, x - WheelMarker.Width / 2.0 );
            Canvas.SetTop( WheelMarker, y - WheelMarker.Height / 2.0 );
        }

        private void ApplyHueSat( double hue, double saturation )
        {
            if( _suppressUpdates ) return;
            _lastHue = hue;
            _lastSat = saturation;
            // Only hue and saturation are replaced; brightness comes from the brightness slider
            // and alpha from the alpha slider.
            var hsv = HsvColor.FromRgb( SelectedColor );
            hsv = hsv.WithHueSat( hue, saturation );
            hsv = hsv.WithValue( BrightnessSlider.Value );
            Color rgb = hsv.ToRgb( (byte)AlphaSlider.Value );
            SetSelectedColor( rgb );
        }

        private void SetSelectedColor( Color color )
        {
            // Suppression covers the property write and the gradient and marker updates, so the
            // change callback's sync and the slider handlers do not run again. The event is raised
            // only after the flag is cleared.
            _suppressUpdates = true;
            try
            {
                SelectedColor = color;
                UpdateAlphaGradient( color );
                var hsv = HsvColor.FromRgb( color );
                UpdateWheelMarker( hsv.H, hsv.S );
            }
            finally { _suppressUpdates = false; }
            SelectedColorChanged?.Invoke( this, EventArgs.Empty );
        }

        private void WheelHitArea_MouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _draggingWheel = true;
            // Capturing the mouse keeps MouseMove and the button-up arriving even after the
            // pointer leaves the hit area.
            WheelHitArea.CaptureMouse();
            UpdateFromWheelPoint( e.GetPosition( WheelHitArea ) );
        }

        private void WheelHitArea_MouseMove( object sender, System.Windows.Input.MouseEventArgs e )
        {
            if( !_draggingWheel ) return;
            UpdateFromWheelPoint( e.GetPosition( WheelHitArea ) );
        }

        private void WheelHitArea_MouseLeftButtonUp( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _draggingWheel = false;
            WheelHitArea.ReleaseMouseCapture();
        }

        private void UpdateFromWheelPoint( Point point )
        {
            if( _wheelRadius <= 0 ) return;
            double dx = point.X - _wheelCenter.X;
            double dy = point.Y - _wheelCenter.Y;
            // Distance is clamped to the radius, so dragging outside the disc pins saturation at
            // 1. For example, a point 150 px from the centre counts as 108, which gives saturation
            // 1.
            double dist = Math.Min( Math.Sqrt( dx * dx + dy * dy ), _wheelRadius );
            double hue = ( Math.Atan2( dy, dx ) * 180.0 / Math.PI + 360.0 ) % 360.0;
            double sat = dist / _wheelRadius;
            // The marker is first placed at the pointer's exact hue and saturation;
            // SetSelectedColor then repositions it from the resulting RGB colour.
            UpdateWheelMarker( hue, sat );
            ApplyHueSat( hue, sat );
        }

        private void BrightnessSlider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            if( _suppressUpdates ) return;
            var hsv = HsvColor.FromRgb( SelectedColor );
            // A black colour has lost its hue and saturation, so the remembered ones are restored
            // before the new brightness is applied; otherwise the colour would be rebuilt from
            // black's own hue and saturation.
            if( hsv.V <= 0 ) hsv = hsv.WithHueSat( _lastHue, _lastSat );
            else { _lastHue = hsv.H; _lastSat = hsv.S; }
            var rgb = hsv.WithValue( e.NewValue ).ToRgb( (byte)AlphaSlider.Value );
            SetSelectedColor( rgb );
        }

        private void AlphaSlider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            if( _suppressUpdates ) return;
            Color current = SelectedColor;
            // Only the alpha byte changes, with the slider value rounded to the nearest whole
            // number; RGB is kept as stored.
            SetSelectedColor( Color.FromArgb( (byte)Math.Round( e.NewValue ), current.R, current.G, current.B ) );
        }
    }
}
