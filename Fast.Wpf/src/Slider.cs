/*
 * Implements a slider drawn as three Canvas children: a track, a fill and a round thumb.
 * LayoutParts places them from where Value sits between Minimum and Maximum. Mouse presses and
 * drags go through SetFromPoint, which turns a pointer position into a value; keys go through
 * Step, Home and End. Every value these input paths write passes through Snap, which clamps it
 * and, when snapping is on, rounds it to a tick. Changes to Value, Minimum, Maximum or Orientation
 * trigger a relayout. Value changes also raise ValueChanged. Wherever Maximum is not above
 * Minimum, the code treats the range as Minimum to Minimum + 1, which keeps every division
 * non-zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Fast.Config;

namespace Fast.Wpf
{
    /// <summary>
    /// Value picker: mouse dragging with the keyboard
    /// arrows for single steps, <b>Page Up/Page Down</b> for big steps,
    /// <b>Home/End</b> to the extremes (standard <see cref="System.Windows.Controls.Slider"/>
    /// behaviour). Follows the palette:
    /// bright track (<c>HeaderBackground</c>) and fill + thumb in <c>SelectionColor</c>.
    /// </summary>
    public sealed class Slider : ChromeControl
    {
        /// <summary>
        /// Minimum, Maximum and Orientation only relayout when they change. The current Value is
        /// not re-clamped, so LayoutParts clamps the ratio just for drawing.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(Slider), new PropertyMetadata(0d, OnLayoutChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(Slider), new PropertyMetadata(100d, OnLayoutChanged));

        /// <summary>
        /// Two-way by default, so a bound source receives drag and key results. OnValueChanged
        /// relayouts and then raises ValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(Slider),
            new FrameworkPropertyMetadata(0d,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(Slider),
            new PropertyMetadata(Orientation.Horizontal, OnLayoutChanged));

        /// <summary>
        /// Snapping is read only inside Snap and Step, so changing this flag does not move the
        /// current value.
        /// </summary>
        public static readonly DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register(
            nameof(IsSnapToTickEnabled), typeof(bool), typeof(Slider), new PropertyMetadata(false));

        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            nameof(TickFrequency), typeof(double), typeof(Slider), new PropertyMetadata(0d));

        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(
            nameof(SmallChange), typeof(double), typeof(Slider), new PropertyMetadata(1d));

        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(
            nameof(LargeChange), typeof(double), typeof(Slider), new PropertyMetadata(10d));

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public bool IsSnapToTickEnabled
        {
            get => (bool)GetValue(IsSnapToTickEnabledProperty);
            set => SetValue(IsSnapToTickEnabledProperty, value);
        }

        /// <summary>Tick frequency (when <see cref="Ticks"/> is empty).</summary>
        public double TickFrequency
        {
            get => (double)GetValue(TickFrequencyProperty);
            set => SetValue(TickFrequencyProperty, value);
        }

        /// <summary>Step by the keyboard arrows.</summary>
        public double SmallChange
        {
            get => (double)GetValue(SmallChangeProperty);
            set => SetValue(SmallChangeProperty, value);
        }

        /// <summary>Step by Page Up/Page Down.</summary>
        public double LargeChange
        {
            get => (double)GetValue(LargeChangeProperty);
            set => SetValue(LargeChangeProperty, value);
        }

        /// <summary>Explicit tick values (take precedence over <see cref="TickFrequency"/>).</summary>
        public DoubleCollection? Ticks
        {
            get => _ticks;
            // Ticks is a plain field, not a dependency property. Setting it triggers no layout or
            // re-snap; the new list takes effect at the next Snap or Step.
            set => _ticks = value;
        }

        /// <summary>Fires when <see cref="Value"/> changes.</summary>
        public event RoutedPropertyChangedEventHandler<double>? ValueChanged;

        private readonly Border _track;
        private readonly Border _fill;
        private readonly Ellipse _thumb;
        private readonly Canvas _root;
        private DoubleCollection? _ticks;
        /// <summary>
        /// True only between a left press and its release or a loss of capture. While true,
        /// OnMouseMove keeps updating Value.
        /// </summary>
        private bool _dragging;

        /// <summary>
        /// The thumb diameter also sets the inset at both track ends, so the thumb centre can reach
        /// either end without being clipped.
        /// </summary>
        public const double ThumbSize = 14;
        private const double TrackThickness = 4;

        public Slider()
        {
            _track = new Border
            {
                CornerRadius = new CornerRadius(TrackThickness / 2),
                BorderThickness = new Thickness(1),
                IsHitTestVisible = false,
                SnapsToDevicePixels = true
            };
            _fill = new Border
            {
                CornerRadius = new CornerRadius(TrackThickness / 2),
                IsHitTestVisible = false,
                SnapsToDevicePixels = true
            };
            _thumb = new Ellipse
            {
                Width = ThumbSize,
                Height = ThumbSize,
                StrokeThickness = 1,
                IsHitTestVisible = false,
                SnapsToDevicePixels = true
            };
            _root = new Canvas();

            Focusable = true;
            // Leaves 2 pixels around the thumb on each side in both orientations.
            MinHeight = ThumbSize + 4;
            MinWidth = ThumbSize + 4;
            Cursor = Cursors.Hand;
            Background = Brushes.Transparent; // hit-test on the whole internal area

            _root.Background = Brushes.Transparent;
            _root.Children.Add(_track);
            _root.Children.Add(_fill);
            _root.Children.Add(_thumb);
            Content = _root;

            // Layout depends on ActualWidth and ActualHeight, so each resize repositions all three
            // parts.
            SizeChanged += (_, _) => LayoutParts();

            ApplyChrome();
            ApplyDisabledLook();
        }

        /// <summary>Attaches the service to theme the component. Returns the control for chaining.</summary>
        public Slider Attach(FastServices services)
        {
            base.Attach(services);
            return this;
        }

        /// <summary>Palette colors: bright track + filled/thumb in SelectionColor.</summary>
        protected override void OnApplyChrome()
        {
            var track = Palette.Brush("HeaderBackground");
            var accent = Palette.Brush("SelectionColor");
            var border = Palette.Brush("BorderColor");
            // The stroke contrasts with the selection color, which keeps the thumb outline visible
            // against its own fill and the fill bar.
            var thumbStroke = ChromeSystemColors.ContrastOf(Palette, "SelectionColor");

            _track.Background = track;
            _track.BorderBrush = border;
            _fill.Background = accent;
            _thumb.Fill = accent;
            _thumb.Stroke = thumbStroke;
            // Relayout here as well, because this may run once the control already has a size.
            LayoutParts();
        }

        /// <summary>Gray and non-interactive when its state is off.</summary>
        protected override void ApplyDisabledLook() => DimWhenDisabled(0.45, null);

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Disabled sliders leave the press to the base class and start no drag.
            if (!IsEnabled) { base.OnPreviewMouseLeftButtonDown(e); return; }
            // Focus comes first, so arrow keys work right after a click.
            Focus();
            // Capture keeps mouse moves and the button-up arriving here even when the pointer
            // leaves the control during a drag.
            CaptureMouse();
            _dragging = true;
            SetFromPoint(e.GetPosition(this));
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Also checks the button state, so a drag ends cleanly if the release happened without
            // this control seeing it.
            if (_dragging && e.LeftButton == MouseButtonState.Pressed)
            {
                SetFromPoint(e.GetPosition(this));
                e.Handled = true;
                return;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                _dragging = false;
                // The check guards against releasing a capture that has already been lost.
                if (IsMouseCaptured) ReleaseMouseCapture();
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // Capture can be taken away without a button-up, for example by another element
            // capturing. Clearing the flag stops later moves from dragging.
            _dragging = false;
            base.OnLostMouseCapture(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!IsEnabled) { base.OnKeyDown(e); return; }

            // Inverted axis in Vertical (per the Slider convention: up/right = more).
            var decrease = e.Key is Key.Left or Key.Down or Key.PageDown;
            var increase = e.Key is Key.Right or Key.Up or Key.PageUp;

            // Home and End go through Snap, so with explicit ticks they land on the tick nearest
            // each end rather than on the exact bound.
            if (e.Key == Key.Home)
            {
                Value = Snap(Minimum);
                e.Handled = true;
            }
            else if (e.Key == Key.End)
            {
                Value = Snap(Maximum);
                e.Handled = true;
            }
            else if (decrease)
            {
                // PageDown and PageUp take LargeChange and the arrows take SmallChange, unless
                // Step finds a neighbouring tick first.
                Value = Step(false, large: e.Key is Key.PageDown);
                e.Handled = true;
            }
            else if (increase)
            {
                Value = Step(true, large: e.Key is Key.PageUp);
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>Sets <see cref="Value"/> from a coordinate on the control (quantized).</summary>
        private void SetFromPoint(Point pos)
        {
            var min = Minimum;
            var max = Maximum;
            if (max <= min) max = min + 1;
            // Subtracting the thumb size matches LayoutParts, where the track starts at
            // ThumbSize/2 and is ThumbSize shorter than the control.
            var usable = ActualWidth - ThumbSize;
            // Example: width 114 gives usable 100; a click at X 57 gives ratio (57 − 7) / 100 =
            // 0.5, which is 50 on a 0–100 range. Vertical is flipped, so the top gives the
            // maximum. Math.Max(1, …) avoids dividing by zero or by a negative on tiny sizes.
            var ratio = Orientation == Orientation.Horizontal
                ? (pos.X - ThumbSize / 2) / Math.Max(1, usable)
                : 1 - (pos.Y - ThumbSize / 2) / Math.Max(1, ActualHeight - ThumbSize);
            Value = Snap(min + Math.Clamp(ratio, 0, 1) * (max - min));
        }

        private double Step(bool forward, bool large)
        {
            // With snapping, the next/previous step is the nearest explicit tick;
            // otherwise it's a fixed change (SmallChange/LargeChange).
            if (IsSnapToTickEnabled && TryNearestTick(Value, forward, out var tick))
                return tick;

            // This fixed step runs when snapping is off, when there are no explicit ticks, or when
            // TryNearestTick finds nothing beyond the current value.
            var change = large ? LargeChange : SmallChange;
            // A zero or negative change would stall or reverse the keys, so it falls back to 1.
            if (change <= 0) change = 1;
            // Example: ticks {0, 25, 50}, range 0–100, Value 50, moving forward. No higher tick
            // exists, so 50 + 1 = 51, which Snap pulls back to the nearest tick, 50. The value
            // therefore stays on the last tick.
            return Snap(Value + (forward ? change : -change));
        }

        /// <summary>Quantizes to ticks: by <see cref="Ticks"/> or by <see cref="TickFrequency"/>.</summary>
        private double Snap(double value)
        {
            var min = Minimum;
            var max = Maximum;
            if (max <= min) max = min + 1;
            // Clamping comes before snapping, so the search below starts from a value inside the
            // range.
            value = Math.Clamp(value, min, max);
            if (!IsSnapToTickEnabled) return value;

            // A non-empty Ticks list wins over TickFrequency. A linear scan keeps the first of any
            // equally close ticks, because only a strictly smaller distance replaces it.
            if (_ticks is { Count: > 0 })
            {
                // Closest value among the ticks.
                var best = _ticks[0];
                var err = Math.Abs(value - best);
                for (int i = 1; i < _ticks.Count; i++)
                {
                    var d = Math.Abs(value - _ticks[i]);
                    if (d < err) { best = _ticks[i]; err = d; }
                }
                // Ticks outside the range are clamped back, so a far tick can resolve to Minimum
                // or Maximum.
                return Math.Clamp(best, min, max);
            }

            var freq = TickFrequency;
            if (freq > 0)
            {
                // Steps count from Minimum, not from zero. Example: min 0, freq 5, value 12.6
                // gives round(2.52) = 3, so 15. Math.Round rounds midpoints to even, so 12.5 gives
                // 10.
                var steps = Math.Round((value - min) / freq);
                return Math.Clamp(min + steps * freq, min, max);
            }
            return value;
        }

        /// <summary>Next tick in the direction (chain of ticks, not just <see cref="SmallChange"/>).</summary>
        private bool TryNearestTick(double current, bool forward, out double tick)
        {
            tick = current;
            if (_ticks is not { Count: > 0 }) return false;
            // Starting at the infinity opposite the direction lets the first qualifying tick win,
            // and each closer one then replaces it.
            double best = forward ? double.PositiveInfinity : double.NegativeInfinity;
            bool found = false;
            foreach (var t in _ticks)
            {
                // The 1e-9 margin skips a tick equal to the current value, so a value sitting on a
                // tick moves to the next one. Example: ticks {0, 25, 50}, current 25, forward
                // gives 50; backward gives 0.
                if (forward && t > current + 1e-9 && t < best) { best = t; found = true; }
                else if (!forward && t < current - 1e-9 && t > best) { best = t; found = true; }
            }
            if (!found) return false; // current is at the edge: fall back to the fixed step
            tick = Math.Clamp(best, Minimum, Maximum);
            return true;
        }

        /// <summary>Computes the child layout in the <see cref="Canvas"/> from the dimension and <see cref="Value"/>.</summary>
        private void LayoutParts()
        {
            var w = ActualWidth;
            var h = ActualHeight;
            if (w <= 0 || h <= 0) return; // not laid out yet; the first SizeChanged finishes it
            var min = Minimum;
            var max = Maximum;
            if (max <= min) max = min + 1;
            // Clamping only affects drawing; a Value outside the range is shown pinned at the
            // nearer end.
            var ratio = Math.Clamp((Value - min) / (max - min), 0, 1);

            if (Orientation == Orientation.Horizontal)
            {
                // The track is inset by half the thumb on each side, so the thumb's centre travels
                // exactly along the track.
                double trackW = Math.Max(0, w - ThumbSize);
                double y = (h - TrackThickness) / 2;
                double x0 = ThumbSize / 2;

                Canvas.SetLeft(_track, x0);
                Canvas.SetTop(_track, y);
                _track.Width = trackW;
                _track.Height = TrackThickness;

                Canvas.SetLeft(_fill, x0);
                Canvas.SetTop(_fill, y);
                _fill.Width = trackW * ratio;
                _fill.Height = TrackThickness;

                // A left edge of trackW × ratio puts the thumb centre at ThumbSize/2 + trackW ×
                // ratio, which is the fill's right end.
                Canvas.SetLeft(_thumb, trackW * ratio);
                Canvas.SetTop(_thumb, (h - ThumbSize) / 2);
            }
            else
            {
                // Vertical: maximum at the top (standard convention).
                double trackH = Math.Max(0, h - ThumbSize);
                double x = (w - TrackThickness) / 2;
                double y0 = ThumbSize / 2;

                Canvas.SetLeft(_track, x);
                Canvas.SetTop(_track, y0);
                _track.Width = TrackThickness;
                _track.Height = trackH;

                // The fill grows from the bottom up to the current value.
                Canvas.SetLeft(_fill, x);
                // The fill's top moves down as the ratio shrinks, so its bottom stays fixed at the
                // track's bottom end.
                Canvas.SetTop(_fill, y0 + trackH * (1 - ratio));
                _fill.Width = TrackThickness;
                _fill.Height = trackH * ratio;

                Canvas.SetLeft(_thumb, (w - ThumbSize) / 2);
                // At ratio 1 the thumb sits at the top (Top 0). At ratio 0 its centre lies on the
                // track's bottom end.
                Canvas.SetTop(_thumb, trackH * (1 - ratio));
            }
        }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Slider s) s.LayoutParts();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Slider s) return;
            s.LayoutParts();
            // The event carries the old and new values of this change. It is raised after layout,
            // so handlers see the parts already moved.
            s.ValueChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<double>(
                (double)e.OldValue, (double)e.NewValue));
        }
    }
}
