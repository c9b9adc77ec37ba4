/*
 * Provides a colour picker control whose single Color dependency property is kept in sync with
 * template parts: alpha, red, green and blue sliders, a hue slider, and a saturation/value marker
 * moved on a canvas by a nested helper. OnApplyTemplate looks up the parts, paints their gradient
 * backgrounds, sets their positions from Color and only then attaches ValueChanged handlers.
 * Slider or marker input rebuilds Color, and Color changes push back to the other parts. The
 * shared _HandlingSliderValueChanged flag stops these two directions from feeding each other in a
 * loop. Every part is optional; a missing part is skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class ColorControl : Control
    {
        #region Events

        /// <summary>
        /// Bubbling routed event raised after each change of Color, but only once the control is
        /// loaded.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }
        public static readonly RoutedEvent ColorChangedEvent =
            EventManager.RegisterRoutedEvent(
            "ColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorControl));

        #endregion

        #region Properties

        [Browsable(true)]
        [Category("ColorControl")]
        [Description("The selected color")]
        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);
            }
            set
            {
                // SetCurrentValue changes the value without replacing a binding or other value
                // source on ColorProperty, so a two-way binding stays in place when the sliders
                // edit the colour.
                SetCurrentValue(ColorProperty, value);
            }
        }
        /// <summary>
        /// Defaults to red; the change callback routes every change, whether from code, a binding
        /// or the sliders, through HandleColorChanged.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorControl),
            new PropertyMetadata(Colors.Red,
                (s, e) =>
                {
                    (s as ColorControl).HandleColorChanged((Color)e.OldValue, (Color)e.NewValue);
                }));

        protected virtual void OnColorChanged(Color oldColor, Color newColor)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor, ColorChangedEvent));
        }
        #endregion

        #region Constructors

        static ColorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorControl), new FrameworkPropertyMetadata(typeof(ColorControl)));
        }
        #endregion

        #region Public and Internal Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Any missing part comes back as null here, and each method below checks its field
            // before use.
            _ASlider = GetTemplateChild("AlphaSlider") as Slider;
            _RSlider = GetTemplateChild("RedSlider") as Slider;
            _GSlider = GetTemplateChild("GreenSlider") as Slider;
            _BSlider = GetTemplateChild("BlueSlider") as Slider;
            _HueSlider = GetTemplateChild("HueSlider") as Slider;
            FrameworkElement fe = GetTemplateChild("SVValueMarker") as FrameworkElement;
            if (fe != null)
            {
                _SVGradientHelper = new TwoDSVGradientHelper(fe);
            }
            // Backgrounds and slider values are set before the handlers are attached, so this
            // first sync does not fire HandleArgbSliderValueChanged or HandleHueSliderValueChanged
            // and write Color back.
            UpdateSliderBackgrounds();
            SetHueSliderBackground();
            SetHueSliderValueFromColor();
            SetArgbSliderValuesFromColor();
            AddSliderValueChangedHandlers();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the colour from the hue slider plus the marker's saturation and value (both 1
        /// when there is no marker), keeping the current alpha. Called by the hue slider handler
        /// and by the marker helper on mouse input.
        /// </summary>
        private void UpdateColorFromHsvSlider()
        {
            HsvColor hsv = new HsvColor
            {
                H = _HueSlider.Value,
                V = (_SVGradientHelper != null ? _SVGradientHelper.V : 1d),
                S = (_SVGradientHelper != null ? _SVGradientHelper.S : 1d)
            };
            // With the flag set, HandleColorChanged leaves the sliders alone, and the ARGB updates
            // below return early in their own handler instead of rebuilding Color again.
            _HandlingSliderValueChanged = true;
            Color rgb = hsv.ToRgb();
            rgb.A = Color.A;
            Color = rgb;
            SetArgbSliderValuesFromColor();
            _HandlingSliderValueChanged = false;
        }
        private void UpdateColorFromArgbSliders()
        {
            // The cast truncates the slider value, so 127.8 becomes 127; a missing slider counts
            // as 255.
            byte a = (byte)(_ASlider != null ? _ASlider.Value : 255);
            byte r = (byte)(_RSlider != null ? _RSlider.Value : 255);
            byte g = (byte)(_GSlider != null ? _GSlider.Value : 255);
            byte b = (byte)(_BSlider != null ? _BSlider.Value : 255);
            _HandlingSliderValueChanged = true;
            Color = Color.FromArgb(a, r, g, b);
            // Only the hue side is refreshed here; the ARGB sliders already hold the values just
            // read.
            SetHueSliderValueFromColor();
            _HandlingSliderValueChanged = false;
        }
        private void HandleColorChanged(Color oldColor, Color newColor)
        {
            // Before load, changes neither move the sliders nor raise ColorChanged;
            // OnApplyTemplate syncs the sliders from whatever Color is then.
            if (!this.IsLoaded)
                return;

            // When a slider caused the change, the caller already synced the other parts, so only
            // backgrounds and the event remain.
            if (!_HandlingSliderValueChanged)
            {
                SetArgbSliderValuesFromColor();
                SetHueSliderValueFromColor();
            }
            UpdateSliderBackgrounds();
            OnColorChanged(oldColor, newColor);
        }
        private void HandleArgbSliderValueChanged(object sender, RoutedEventArgs e)
        {
            if (_HandlingSliderValueChanged)
                return;
            UpdateColorFromArgbSliders();
        }

        private void HandleHueSliderValueChanged(object sender, RoutedEventArgs e)
        {
            if (_HandlingSliderValueChanged)
                return;
            UpdateColorFromHsvSlider();
        }
        private void SetHueSliderValueFromColor()
        {
            if (_HueSlider == null)
                return;
            HsvColor hsv = HsvColor.FromRgb(Color);
            // Also moves the saturation/value marker, which overwrites the helper's S and V with
            // values taken from the colour.
            _HueSlider.Value = hsv.H;
            if (_SVGradientHelper == null)
                return;
            _SVGradientHelper.UpdatePosition(hsv);
        }
        private void SetArgbSliderValuesFromColor()
        {
            Color c = Color;
            if (_ASlider != null) _ASlider.Value = c.A;
            if (_RSlider != null) _RSlider.Value = c.R;
            if (_GSlider != null) _GSlider.Value = c.G;
            if (_BSlider != null) _BSlider.Value = c.B;
        }

        private void AddSliderValueChangedHandlers()
        {
            if (_ASlider != null) _ASlider.ValueChanged += HandleArgbSliderValueChanged;
            if (_RSlider != null) _RSlider.ValueChanged += HandleArgbSliderValueChanged;
            if (_GSlider != null) _GSlider.ValueChanged += HandleArgbSliderValueChanged;
            if (_BSlider != null) _BSlider.ValueChanged += HandleArgbSliderValueChanged;
            if (_HueSlider != null) _HueSlider.ValueChanged += HandleHueSliderValueChanged;
        }
        /// <summary>
        /// Each channel slider shows a gradient from that channel at 0 to 255 with the other
        /// channels held at the current colour; for example, with colour (10, 200, 30) the red
        /// slider runs from (0, 200, 30) to (255, 200, 30). The alpha slider runs from transparent
        /// to opaque current colour.
        /// </summary>
        private void UpdateSliderBackgrounds()
        {
            Color c = Color;
            UpdateBackground(_RSlider, Color.FromRgb(0, c.G, c.B), Color.FromRgb(255, c.G, c.B));
            UpdateBackground(_GSlider, Color.FromRgb(c.R, 0, c.B), Color.FromRgb(c.R, 255, c.B));
            UpdateBackground(_BSlider, Color.FromRgb(c.R, c.G, 0), Color.FromRgb(c.R, c.G, 255));
            UpdateBackground(_ASlider, Color.FromArgb(0, c.R, c.G, c.B), Color.FromArgb(255, c.R, c.G, c.B));
        }
        private void UpdateBackground(Slider slider, Color c0, Color c1)
        {
            if (slider == null)
                return;
            LinearGradientBrush lgb = this.Background as LinearGradientBrush;
            if (lgb == null || lgb.GradientStops.Count != 2)
            {
                lgb = new LinearGradientBrush();
                // Vertical sliders run bottom to top unless reversed, so the first stop sits at
                // the slider's minimum end.
                if (slider.Orientation == Orientation.Vertical)
                {
                    if (slider.IsDirectionReversed)
                    {
                        lgb.StartPoint = new Point(0.5, 0);
                        lgb.EndPoint = new Point(0.5, 1);
                    }
                    else
                    {
                        lgb.StartPoint = new Point(0.5, 1);
                        lgb.EndPoint = new Point(0.5, 0);
                    }
                }
                else
                {
                    lgb.StartPoint = new Point(0, 0.5);
                    lgb.EndPoint = new Point(1, 0.5);
                }
                lgb.GradientStops.Add(new GradientStop { Offset = 0 });
                lgb.GradientStops.Add(new GradientStop { Offset = 1 });
                slider.Background = lgb;
            }
            lgb.GradientStops[0].Color = c0;
            lgb.GradientStops[1].Color = c1;
        }
        /// <summary>
        /// Paints the hue slider top to bottom with a fixed hue spectrum at full saturation and
        /// value; it does not depend on Color, so it is set only when the template is applied.
        /// </summary>
        private void SetHueSliderBackground()
        {
            if (_HueSlider == null)
                return;
            LinearGradientBrush lgb = _HueSlider.Background as LinearGradientBrush;
            if (lgb == null || lgb.GradientStops.Count != 30)
            {
                double InverseNumberOfStops = 1d / 31.0;
                lgb = new LinearGradientBrush
                {
                    StartPoint = new Point(0.5, 0),
                    EndPoint = new Point(0.5, 1)
                };
                for (int i = 0; i < 30; ++i)
                {

                    lgb.GradientStops.Add(new GradientStop { Offset = (i * InverseNumberOfStops) });
                }
                lgb.GradientStops.Add(new GradientStop { Offset = 1 });
                _HueSlider.Background = lgb;
            }
            // Each stop steps 12 degrees of hue, so stop 5 gets hue 60; the last stop repeats hue
            // 0 so the spectrum ends on red again.
            double percent = 360d / 30d;
            for (int i = 0; i < 30; ++i)
            {
                lgb.GradientStops[i].Color = HsvColor.ToRgb(i * percent, 1.0, 1.0);
            }
            lgb.GradientStops[30].Color = HsvColor.ToRgb(0, 1.0, 1.0);
        }
        #endregion

        #region Private Properties

        bool _HandlingSliderValueChanged = false;
        Slider _ASlider;
        Slider _RSlider;
        Slider _GSlider;
        Slider _BSlider;
        Slider _HueSlider;
        TwoDSVGradientHelper _SVGradientHelper;
        #endregion

        #region Private Class TwoDGradientHelper
        /// <summary>
        /// Maps the marker's position on its parent Canvas to saturation (left to right) and value
        /// (top to bottom). It requires the marker to sit directly in a Canvas, and mouse capture
        /// keeps dragging active outside the canvas.
        /// </summary>
        private class TwoDSVGradientHelper
        {
            public TwoDSVGradientHelper(FrameworkElement marker)
            {
                _PositionMarker = marker;
                _ColorControl = marker.TemplatedParent as ColorControl;
                _Canvas = (marker.Parent as Canvas);
                _Canvas.MouseLeftButtonDown += (s, e) => { _Canvas.CaptureMouse(); SetPosition(e.GetPosition(_Canvas)); };
                _Canvas.MouseMove += (s, e) => { if (e.LeftButton == MouseButtonState.Pressed) SetPosition(e.GetPosition(_Canvas)); };
                _Canvas.MouseLeftButtonUp += (s, e) => { _Canvas.ReleaseMouseCapture(); };
                // A resize re-places the marker from the current colour so it keeps the same
                // relative position.
                _Canvas.SizeChanged += delegate { UpdatePosition(HsvColor.FromRgb(_ColorControl.Color)); };
            }
            public double S { get; private set; }
            public double V { get; private set; }
            /// <summary>
            /// Places the marker centre at S across and 1 minus V down; for example, V 0.25 on a
            /// 200 pixel high canvas gives top 150, then half the marker height is subtracted to
            /// centre it.
            /// </summary>
            public void UpdatePosition(HsvColor hsv)
            {
                S = hsv.S;
                V = hsv.V;
                double top = (1 - V) * _Canvas.ActualHeight;
                double left = S * _Canvas.ActualWidth;
                double horizOffset = _PositionMarker.ActualWidth / 2;
                double vertOffset = _PositionMarker.ActualHeight / 2;
                Canvas.SetLeft(_PositionMarker, left - horizOffset);
                Canvas.SetTop(_PositionMarker, top - vertOffset);
            }
            /// <summary>
            /// Clamps the mouse point to the canvas, so X of -10 gives left 0 and S 0, then derives
            /// S and V from the clamped point and asks the control to rebuild Color.
            /// </summary>
            private void SetPosition(Point position)
            {
                double w = _Canvas.ActualWidth;
                double h = _Canvas.ActualHeight;
                double horizOffset = _PositionMarker.ActualWidth / 2;
                double vertOffset = _PositionMarker.ActualHeight / 2;
                double left = Math.Min(w, Math.Max(0, position.X));
                double top = Math.Min(h, Math.Max(0, position.Y));
                Canvas.SetLeft(_PositionMarker, left - horizOffset);
                Canvas.SetTop(_PositionMarker, top - vertOffset);
                V = 1 - (top / h);
                S = left / w;
                _ColorControl.UpdateColorFromHsvSlider();
            }
            private ColorControl _ColorControl;
            private Canvas _Canvas;
            private FrameworkElement _PositionMarker;
        }
        #endregion
    }
}
