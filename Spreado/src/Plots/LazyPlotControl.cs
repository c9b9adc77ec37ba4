/*
 * Hosts a plot image inside a white, clipped border and builds it only once the control is
 * visible. Loading, becoming visible or an explicit invalidation leads to ScheduleRender, which
 * shows a cached image for the current key or queues RenderOnUiThread on the dispatcher.
 * RenderOnUiThread asks the supplied renderPng delegate for PNG bytes sized from the laid-out
 * size, stores them through PlotCache and shows the result. The flags _renderScheduled and
 * _renderCompleted, together with the integration revision recorded at display time, decide when
 * work is skipped. A new revision from getIntegrationRevision therefore causes a re-render. Empty
 * output or an exception swaps the image for a text message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.CalcEngine;
using Spreado.Functions.Abstractions;
using Spreado.Functions.Visual;
using Spreado.Navigation;

namespace Spreado.Plots;

/// <summary>
/// Deferred host for Valrebex workbook plots. The shape exists immediately, but
/// the plot image is generated only when the control first becomes visible.
/// Completed raster images are cached by plot settings, so repeated
/// recalculation reuses the previous bitmap instead of rebuilding it.
/// </summary>
public sealed class LazyPlotControl : Border
{
    private readonly Image _image;
    /// <summary>
    /// Forms the cache key together with the plot settings below and the current integration
    /// revision.
    /// </summary>
    private readonly long _cacheGeneration;
    private readonly PlotKind _kind;
    private readonly string? _samplePath;
    private readonly string? _compoundName;
    private readonly int _overlay;
    private readonly bool _hideAxis;
    private readonly ValrebexPlotScope _scope;
    private readonly Func<int, int, byte[]> _renderPng;
    private readonly Func<long> _getIntegrationRevision;
    private readonly string _emptyMessage;
    /// <summary>
    /// Stops a second dispatcher callback from being queued while one is pending. RenderOnUiThread
    /// clears it first.
    /// </summary>
    private bool _renderScheduled;
    /// <summary>
    /// Set both when a bitmap is shown and when a message is shown. Together with the revision it
    /// short-circuits further rendering.
    /// </summary>
    private bool _renderCompleted;
    /// <summary>
    /// Starts at -1 and is meaningful only while _renderCompleted is true. ApplyBitmap sets it, but
    /// ShowMessage does not.
    /// </summary>
    private long _renderedIntegrationRevision = -1;

    internal LazyPlotControl(
        long cacheGeneration,
        PlotKind kind,
        string? samplePath,
        string? compoundName,
        int overlay,
        bool hideAxis,
        Func<int, int, byte[]> renderPng,
        Func<long> getIntegrationRevision,
        VisualizationData data,
        string emptyMessage)
    {
        _cacheGeneration = cacheGeneration;
        _kind = kind;
        _samplePath = samplePath;
        _compoundName = compoundName;
        _overlay = overlay;
        _hideAxis = hideAxis;
        _scope = new ValrebexPlotScope(kind, samplePath, compoundName, overlay);
        _renderPng = renderPng;
        _getIntegrationRevision = getIntegrationRevision;
        _emptyMessage = emptyMessage;
        // Resolved once from the visualization parameters. It is null when no sample path can be
        // resolved.
        NavigationTarget = ValrebexPlotNavigation.TryCreateTarget(data);
        Background = Brushes.White;
        ClipToBounds = true;
        IsHitTestVisible = false;
        _image = new Image
        {
            Stretch = Stretch.Uniform,
            IsHitTestVisible = false
        };
        Child = _image;
        IsVisibleChanged += OnIsVisibleChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public CellNavigation.CellTarget? NavigationTarget { get; }

    /// <summary>
    /// Revalidates this control against the latest integration revision.
    /// The image is kept while the revision is unchanged; otherwise the
    /// control is reset and re-rendered when visible.
    /// </summary>
    public bool TryInvalidatePlot()
    {
        long revision = _getIntegrationRevision();
        // Keeps the current content only when a render completed and the revision still matches
        // the one recorded at display time.
        if (_renderCompleted && revision == _renderedIntegrationRevision)
        {
            return false;
        }

        _renderCompleted = false;
        _renderScheduled = false;
        // After ShowMessage the child is a TextBlock. The image is restored and its stale source
        // cleared before re-rendering.
        if (!ReferenceEquals(Child, _image))
        {
            Child = _image;
            _image.Source = null;
        }

        // An invisible control is only reset here. Its render waits for OnIsVisibleChanged or
        // OnLoaded.
        if (IsVisible)
        {
            ScheduleRender();
        }

        return true;
    }

    public void InvalidatePlot() => TryInvalidatePlot();

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        PlotRegistry.Register(this, _scope);
        if (IsVisible)
        {
            ScheduleRender();
        }
    }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        PlotRegistry.Unregister(this);
    }

    private void OnIsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            ScheduleRender();
        }
    }

    private ValrebexPlotCacheKey CurrentCacheKey() =>
        new(_cacheGeneration, _kind, _samplePath, _compoundName, _overlay, _hideAxis,
            _getIntegrationRevision());

    private void ScheduleRender()
    {
        long revision = _getIntegrationRevision();
        if (_renderCompleted && revision == _renderedIntegrationRevision)
        {
            return;
        }

        if (_renderScheduled || !IsVisible)
        {
            return;
        }

        // A cache hit is applied at once, with no dispatcher round trip.
        ImageSource? cached = PlotCache.TryGet(CurrentCacheKey());
        if (cached != null)
        {
            ApplyBitmap(cached);
            return;
        }

        _renderScheduled = true;

        // Loaded priority lets layout run first, so ActualWidth and ActualHeight reflect the
        // arranged size when rendering starts.
        _ = Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(RenderOnUiThread));
    }

    private void RenderOnUiThread()
    {
        _renderScheduled = false;
        // Visibility may have changed, or content may have completed, between queuing and running.
        if (_renderCompleted || !IsVisible)
        {
            return;
        }

        try
        {
            ValrebexPlotCacheKey key = CurrentCacheKey();
            // Checked again because another control with the same key may have filled the cache
            // while this call was queued.
            ImageSource? cached = PlotCache.TryGet(key);
            if (cached != null)
            {
                ApplyBitmap(cached);
                return;
            }

            // Minimum pixel height: 200 for a Sample plot whose layout shows a title, otherwise
            // 120.
            int headerHeight = _kind == PlotKind.Sample
                                && Design.VSampleWorkbookSettings.GetCurrent().Layout.ShowTitle
                ? 200
                : 120;
            // Renders at 1.5 times the layout size. For example, an ActualWidth of 300 gives 450
            // px, while 100 gives 150 and is raised to 200.
            int pixelWidth = Math.Max(200, (int)(ActualWidth * 1.5));
            int pixelHeight = Math.Max(headerHeight, (int)(ActualHeight * 1.5));
            byte[] png = _renderPng(pixelWidth, pixelHeight);

            if (png == null || png.Length == 0)
            {
                ShowMessage(_emptyMessage);
                return;
            }

            // The factory returns the already rendered bytes. The image source returned for the
            // key is what gets displayed.
            ImageSource bitmap = PlotCache.GetOrAdd(key, () => png);
            ApplyBitmap(bitmap);
        }
        catch
        {
            // Any exception from rendering or caching ends in the empty message and marks the
            // control completed.
            ShowMessage(_emptyMessage);
        }
    }

    private void ApplyBitmap(ImageSource bitmap)
    {
        _image.Source = bitmap;
        // The revision is read again at display time rather than taken from the key.
        _renderedIntegrationRevision = _getIntegrationRevision();
        _renderCompleted = true;
    }

    private void ShowMessage(string message)
    {
        Child = new TextBlock
        {
            Text = message,
            Margin = new Thickness(6),
            Foreground = Brushes.DimGray,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false
        };
        _renderCompleted = true;
    }
}

/// <summary>Reads the Valrebex <c>Q.Plot</c> navigation payload once per plot.</summary>
internal static class ValrebexPlotNavigation
{
    internal static CellNavigation.CellTarget? TryCreateTarget(VisualizationData data)
    {
        // Parameter 2 holds the sample path and the optional parameter 3 holds the compound name.
        // Fewer than three parameters means no target.
        if (data.Parameters.Count < 3)
        {
            return null;
        }

        string? samplePath = CellNavigation.ResolveNavigationSamplePath(data.GetString(2), null);
        string? compoundName = data.Parameters.Count > 3
            ? Data.SelectionContext.ResolveCompoundName(data.GetString(3))
            : null;
        return string.IsNullOrWhiteSpace(samplePath)
            ? null
            : new CellNavigation.CellTarget(samplePath, compoundName);
    }
}
