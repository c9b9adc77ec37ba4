/*
 * Renders an IChart with SkiaSharp straight into the back buffer of a WriteableBitmap shown by an
 * Image child. Repaint requests from the chart and from size, theme and scale changes are queued
 * on the dispatcher and collapsed into one Render call, which sizes the bitmap to device pixels
 * and scales the canvas so the chart draws in its own units. Mouse input reaches the chart through
 * ToChart, from this control's own mouse overrides or from the Inject methods, so both paths share
 * one RenderScale mapping.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fast.Chart.Core;
using Fast.Config;
using Fast.Wpf;
using SkiaSharp;

namespace Fast.Chart;

/// <summary>
/// WPF host of an <see cref="IChart"/>: the chart draws with SkiaSharp into a bitmap at the
/// screen's pixel density, repaints when it asks to, and gets the mouse (directly, or injected by a
/// grid cell that owns the input).
/// </summary>
public sealed class ChartControl : ChromeControl, IFastAttachable<ChartControl>
{
    /// <summary>
    /// Changing the chart goes through OnChartChanged, which moves the NeedsRepaint subscription
    /// from the old chart to the new one.
    /// </summary>
    public static readonly DependencyProperty ChartProperty = DependencyProperty.Register(
        nameof(Chart), typeof(IChart), typeof(ChartControl),
        new PropertyMetadata(null, (d, e) => ((ChartControl)d).OnChartChanged((IChart?)e.OldValue, (IChart?)e.NewValue)));

    private readonly Image _image = new() { Stretch = Stretch.Fill };
    private WriteableBitmap? _bitmap;
    private double _renderScale = 1.0;
    private bool _repaintQueued;

    public ChartControl()
    {
        Focusable = true;
        Background = Brushes.Transparent;
        ClipToBounds = true;
        // The bitmap is made at device-pixel size, so nearest-neighbour scaling keeps the fill
        // from blurring it.
        RenderOptions.SetBitmapScalingMode(_image, BitmapScalingMode.NearestNeighbor);
        Content = _image;
        SizeChanged += (_, _) => Repaint();
        ApplyChrome();
    }

    public IChart? Chart
    {
        get => (IChart?)GetValue(ChartProperty);
        set => SetValue(ChartProperty, value);
    }

    /// <summary>Scale of the chart's drawing units to this control's size (a grid cell's zoom); 1 draws 1:1.</summary>
    public double RenderScale
    {
        get => _renderScale;
        set
        {
            // Zero, negative or NaN values fall back to 1, and a change under 0.0001 is ignored so
            // near-equal zoom steps do not repaint.
            var scale = value > 0 ? value : 1.0;
            if (Math.Abs(scale - _renderScale) < 0.0001)
                return;
            _renderScale = scale;
            Repaint();
        }
    }

    /// <summary>When set, wheel events go here first; a true result means they were used and the chart does not zoom.</summary>
    public Func<MouseWheelEventArgs, bool>? DelegateZoomWheel { get; set; }

    /// <summary>Raised on a right click (position in this control) when something handles the menu; the chart then gets no right click.</summary>
    public event Action<Point>? ContextMenuRequested;

    public new ChartControl Attach(FastServices services)
    {
        base.Attach(services);
        if (Chart is { } chart)
            chart.Localization.Provider = services.Languages;
        return this;
    }

    /// <summary>The chart as it is drawn now, or null before it has a size.</summary>
    public BitmapSource? CaptureBitmap()
    {
        // Renders at once instead of waiting for a queued repaint, so the capture reflects the
        // current size and state.
        Render();
        if (_bitmap is null)
            return null;
        // The copy is frozen so later renders into the live bitmap do not change it and it can be
        // handed to other threads.
        var copy = _bitmap.Clone();
        copy.Freeze();
        return copy;
    }

    public void InjectPointerDown(Point position, ChartPointerButton button, bool ctrl) =>
        Chart?.OnPointerDown(ToChart(position), button, ctrl);

    public void InjectPointerMove(Point position, bool ctrl = false) => Chart?.OnPointerMove(ToChart(position), ctrl);

    public void InjectPointerUp(Point position, ChartPointerButton button) => Chart?.OnPointerUp(ToChart(position), button);

    public void InjectPointerDoubleClick(Point position, ChartPointerButton button) =>
        Chart?.OnPointerDoubleClick(ToChart(position), button);

    protected override void OnApplyChrome()
    {
        // The palette holds this control's theme (attached or bound for all controls).
        Chart?.Theme.AttachAndBuild(Palette.Theme);
        Repaint();
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        if (Chart is null || e.ChangedButton is not (MouseButton.Left or MouseButton.Right))
            return;
        Focus();
        // When a menu handler exists the right press never reaches the chart, and OnMouseUp raises
        // the menu instead.
        if (e.ChangedButton == MouseButton.Right && ContextMenuRequested is not null)
            return;
        var button = e.ChangedButton == MouseButton.Right ? ChartPointerButton.Right : ChartPointerButton.Left;
        // The second click of a double click goes to the chart as a double click, not as a new
        // press.
        if (e.ClickCount == 2)
            InjectPointerDoubleClick(e.GetPosition(this), button);
        else
            InjectPointerDown(e.GetPosition(this), button, Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
        // Capture keeps move and up events coming while the pointer drags outside the control, and
        // OnMouseUp releases it.
        CaptureMouse();
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        InjectPointerMove(e.GetPosition(this), Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
        // The cursor hint is read after the move so it matches what lies under the pointer now;
        // other hints fall back to the inherited cursor.
        Cursor = Chart?.CursorHint switch
        {
            ChartCursor.Cross => Cursors.Cross,
            ChartCursor.SizeWE => Cursors.SizeWE,
            ChartCursor.SizeNS => Cursors.SizeNS,
            ChartCursor.Hand => Cursors.Hand,
            ChartCursor.DownArrow => Cursors.ScrollS,
            _ => null
        };
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        if (e.ChangedButton is not (MouseButton.Left or MouseButton.Right))
            return;
        if (e.ChangedButton == MouseButton.Right && ContextMenuRequested is { } menu)
        {
            e.Handled = true;
            menu(e.GetPosition(this));
            return;
        }

        InjectPointerUp(e.GetPosition(this), e.ChangedButton == MouseButton.Right ? ChartPointerButton.Right : ChartPointerButton.Left);
        if (IsMouseCaptured)
            ReleaseMouseCapture();
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (DelegateZoomWheel?.Invoke(e) == true)
        {
            e.Handled = true;
            return;
        }

        if (Chart is null)
            return;
        Chart.OnMouseWheel(ToChart(e.GetPosition(this)), e.Delta,
            Keyboard.Modifiers.HasFlag(ModifierKeys.Control), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
        e.Handled = true;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        Chart?.OnMouseLeave();
    }

    private void OnChartChanged(IChart? oldChart, IChart? newChart)
    {
        // Without unsubscribing, the old chart would keep this control's Repaint handler and go on
        // triggering renders of the new chart.
        if (oldChart is not null)
            oldChart.NeedsRepaint -= Repaint;
        if (newChart is not null)
        {
            newChart.NeedsRepaint += Repaint;
            newChart.Theme.AttachAndBuild(Palette.Theme);
        }

        Repaint();
    }

    /// <summary>
    /// Divides by RenderScale only, since WPF positions are already device-independent. With
    /// RenderScale 2 a point at (100, 50) becomes (50, 25).
    /// </summary>
    private SKPoint ToChart(Point position) => new((float)(position.X / _renderScale), (float)(position.Y / _renderScale));

    /// <summary>Coalesces repaint requests into one render per frame.</summary>
    private void Repaint()
    {
        // Any number of requests before the dispatcher runs give one Render; the flag is cleared
        // before rendering so a request made during Draw queues another.
        if (_repaintQueued)
            return;
        _repaintQueued = true;
        Dispatcher.BeginInvoke(new Action(() =>
        {
            _repaintQueued = false;
            Render();
        }), System.Windows.Threading.DispatcherPriority.Render);
    }

    private void Render()
    {
        // An explicit Width larger than the laid-out size wins, so a control not yet arranged can
        // still render at its set size.
        var width = double.IsNaN(Width) ? ActualWidth : Math.Max(ActualWidth, Width);
        var height = double.IsNaN(Height) ? ActualHeight : Math.Max(ActualHeight, Height);
        if (Chart is not { } chart || width < 1 || height < 1)
            return;
        // Without a presentation source, as before the control is shown, density 1 is assumed.
        // Example: 100.5 units wide at density 1.25 gives Ceiling(125.625) = 126 pixels.
        var dpi = PresentationSource.FromVisual(this) is { } source ? source.CompositionTarget.TransformToDevice.M11 : 1.0;
        var pixelW = Math.Max(1, (int)Math.Ceiling(width * dpi));
        var pixelH = Math.Max(1, (int)Math.Ceiling(height * dpi));
        if (_bitmap is null || _bitmap.PixelWidth != pixelW || _bitmap.PixelHeight != pixelH)
        {
            _bitmap = new WriteableBitmap(pixelW, pixelH, 96 * dpi, 96 * dpi, PixelFormats.Pbgra32, null);
            _image.Source = _bitmap;
        }

        // Writing the back buffer needs the lock; Unlock in finally releases it even when Draw
        // throws, and the dirty rect makes WPF show the change.
        _bitmap.Lock();
        try
        {
            var info = new SKImageInfo(pixelW, pixelH, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride);
            var canvas = surface.Canvas;
            canvas.Clear(SKColors.Transparent);
            // The chart works in its own units: device pixels over pixel density and render scale.
            var scale = (float)(dpi * _renderScale);
            canvas.Scale(scale);
            chart.Draw(canvas, new SKRect(0, 0, pixelW / scale, pixelH / scale));
            canvas.Flush();
            _bitmap.AddDirtyRect(new Int32Rect(0, 0, pixelW, pixelH));
        }
        finally
        {
            _bitmap.Unlock();
        }
    }
}
