/*
 * Keeps one rendered bitmap per item and renders missing or outdated ones on background threads,
 * then commits them to the cache on the WPF dispatcher. GetOrScheduleCellBitmap returns an exact
 * or near-size cached bitmap, or null after recording the wanted render in Desired. Prefetch only
 * records the wanted render. One worker per item, tracked by InFlight, runs renders through the
 * configured RenderFunc under a shared semaphore and posts the pixels to the dispatcher. The
 * dispatcher builds a WriteableBitmap only if the item's generation in LatestGeneration has not
 * moved since the render was queued. Cancelling, invalidating and theme or language changes bump
 * generations so late results are dropped. Configure must run first: until a RenderFunc is set,
 * requests return null or do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Fast.Flow;

internal static class FlowBitmapScheduler
{
  /// <summary>
  /// Bumped on each theme or language change and stored in every CacheKey, so bitmaps drawn before
  /// the change no longer match exactly or as near-matches.
  /// </summary>
  private static int _providerStamp;
  /// <summary>
  /// Only the first providers passed are hooked; later calls with other providers are ignored.
  /// </summary>
  private static bool _providerHooked;
  private static RenderFunc? _render;
  private static ContentStampFunc? _contentStamp;
  private static DispatcherTimer? _batchTimer;
  private static bool _hasPendingUpdate;
  /// <summary>
  /// When a commit finds this many cached items, the 128 least recently used entries are evicted
  /// before the new bitmap is added.
  /// </summary>
  private const int MaxCacheEntries = 4096;

  /// <summary>
  /// Holds a single bitmap per item together with the key it was drawn for; a commit replaces the
  /// item's previous bitmap whatever its size.
  /// </summary>
  private static readonly ConcurrentDictionary<object, (WriteableBitmap Bmp, CacheKey Key)> Cache = new();
  /// <summary>
  /// Set when a bitmap is returned, scheduled or committed; eviction removes the oldest entries
  /// first.
  /// </summary>
  private static readonly ConcurrentDictionary<object, DateTime> LastUsed = new();
  /// <summary>
  /// Latest wanted render per item; the item's worker reads it, and it is removed once rendered or
  /// when it fails.
  /// </summary>
  private static readonly ConcurrentDictionary<object, PendingRender> Desired = new();
  /// <summary>
  /// Per-item counter; a render result or a queued commit is applied only while its generation
  /// still equals the value here.
  /// </summary>
  private static readonly ConcurrentDictionary<object, int> LatestGeneration = new();
  /// <summary>
  /// Marks items whose worker loop is running, so each item has at most one worker; the byte value
  /// is unused.
  /// </summary>
  private static readonly ConcurrentDictionary<object, byte> InFlight = new();
  /// <summary>
  /// Caps concurrent RenderFunc calls across all items at half the processor count, but at least 2;
  /// 16 processors allow 8 renders at once.
  /// </summary>
  private static readonly SemaphoreSlim RenderLimiter = new(Math.Max(2, Environment.ProcessorCount / 2));

  /// <summary>
  /// Returns the pixels and their size, or null (or null Pixels) when nothing should be committed.
  /// The buffer is copied into a Pbgra32 bitmap of the returned size, so its length must fit PixelW
  /// × PixelH × 4 bytes.
  /// </summary>
  public delegate (byte[] Pixels, int PixelW, int PixelH)? RenderFunc(
    object item,
    FlowCellOptions options,
    double width,
    double height,
    double padX,
    double padY,
    double rasterScale);

  /// <summary>
  /// The returned object is compared with Equals against the one stored in a cached key; any
  /// difference marks the item's content as changed.
  /// </summary>
  public delegate object? ContentStampFunc(object item);

  /// <summary>
  /// Raised on the dispatcher at most once per 50 ms batch of commits.
  /// </summary>
  public static event Action? BitmapsUpdated;

  public static void Configure(
    IThemeProvider themes,
    ILanguageProvider languages,
    RenderFunc render,
    ContentStampFunc contentStamp)
  {
    _render = render;
    _contentStamp = contentStamp;
    EnsureProviderHooks(themes, languages);
  }

  public static void EnsureProviderHooks(IThemeProvider themes, ILanguageProvider languages)
  {
    if (_providerHooked)
    {
      return;
    }

    _providerHooked = true;
    themes.ThemeChanged += OnProviderChanged;
    languages.LanguageChanged += OnProviderChanged;
  }

  /// <summary>
  /// Raising every generation makes workers discard renders already under way and makes queued
  /// commits return before touching the cache.
  /// </summary>
  private static void OnProviderChanged()
  {
    _providerStamp++;
    foreach (var key in LatestGeneration.Keys)
    {
      LatestGeneration.AddOrUpdate(key, 1, (_, gen) => gen + 1);
    }

    InvalidateCache();
  }

  /// <summary>
  /// Workers still running then find Desired empty and stop. The generation bump makes their queued
  /// commits return without writing.
  /// </summary>
  public static void InvalidateCache()
  {
    Cache.Clear();
    LastUsed.Clear();
    Desired.Clear();
    InFlight.Clear();
    foreach (var key in LatestGeneration.Keys)
    {
      LatestGeneration.AddOrUpdate(key, 1, (_, gen) => gen + 1);
    }
  }

  /// <summary>
  /// A worker mid-render discards its result and any queued commit is skipped; a bitmap already in
  /// the cache stays usable.
  /// </summary>
  public static void CancelPending(object item)
  {
    Desired.TryRemove(item, out _);
    LatestGeneration.AddOrUpdate(item, 1, (_, gen) => gen + 1);
  }

  public static void CancelPendingExcept(IEnumerable<object> retain)
  {
    // A HashSet passed in is used as is, with its own comparer; other sequences are copied into a
    // default-comparer set.
    var keep = retain as HashSet<object> ?? retain.ToHashSet();
    foreach (var key in Desired.Keys)
    {
      if (!keep.Contains(key))
      {
        CancelPending(key);
      }
    }
  }

  /// <summary>
  /// Drops the cached bitmap as well, so the next request returns null until a fresh render
  /// commits.
  /// </summary>
  public static void InvalidateItem(object item)
  {
    Cache.TryRemove(item, out _);
    LastUsed.TryRemove(item, out _);
    CancelPending(item);
  }

  /// <summary>
  /// The first call starts a 50 ms timer, and calls before its tick do nothing. The tick clears the
  /// flag, stops the timer and raises BitmapsUpdated once.
  /// </summary>
  internal static void RequestRepaint()
  {
    if (_hasPendingUpdate)
    {
      return;
    }

    _hasPendingUpdate = true;
    if (_batchTimer is null)
    {
      _batchTimer = new DispatcherTimer(DispatcherPriority.Render)
      {
        Interval = TimeSpan.FromMilliseconds(50),
      };

      _batchTimer.Tick += (_, _) =>
      {
        _hasPendingUpdate = false;
        _batchTimer.Stop();
        BitmapsUpdated?.Invoke();
      };
    }

    _batchTimer.Start();
  }

  /// <summary>
  /// Snaps pixel sizes to a grid of 4, or 8 when either side is under 64, with a floor of 4. At
  /// 220×110, scale 1.5, this gives 330×165, and Math.Round(82.5)=82 and Math.Round(41.25)=41 yield
  /// 328×164. At 30×20, scale 1, this gives grid 8 and 32×16.
  /// </summary>
  private static (int PixelW, int PixelH) QuantizeSize(double width, double height, double rasterScale)
  {
    var rawW = width * rasterScale;
    var rawH = height * rasterScale;
    var grid = rawW < 64 || rawH < 64 ? 8 : 4;
    var pw = Math.Max(4, (int)Math.Round(rawW / grid) * grid);
    var ph = Math.Max(4, (int)Math.Round(rawH / grid) * grid);
    return (pw, ph);
  }

  /// <summary>
  /// Matches only when every field of the key, pixel size included, is equal.
  /// </summary>
  private static WriteableBitmap? TryGetExactCachedBitmap(object item, CacheKey key)
  {
    if (Cache.TryGetValue(item, out var entry) && entry.Key == key)
    {
      return entry.Bmp;
    }

    return null;
  }

  /// <summary>
  /// Returns a bitmap to draw now, or null while a render is scheduled; the caller learns of the
  /// commit through BitmapsUpdated.
  /// </summary>
  public static WriteableBitmap? GetOrScheduleCellBitmap(
    object item,
    FlowCellOptions o,
    double width,
    double height,
    double padX,
    double padY,
    double rasterScale)
  {
    if (_render is null)
    {
      return null;
    }

    var (pixelW, pixelH) = QuantizeSize(width, height, rasterScale);
    if (pixelW < 4 || pixelH < 4)
    {
      return null;
    }

    // Rounding lets tiny layout-driven differences in padding, scale and zoom produce the same
    // key.
    var padXQ = Math.Round(padX, 2);
    var padYQ = Math.Round(padY, 2);
    var rasterQ = Math.Round(rasterScale, 3);
    var smallCell = height < 40;
    var contentStamp = _contentStamp?.Invoke(item);
    // A non-positive zoom is treated as 1.
    var zoomQ = Math.Round(o.UiZoom > 0 ? o.UiZoom : 1, 3);
    var key = new CacheKey(
      pixelW,
      pixelH,
      padXQ,
      padYQ,
      rasterQ,
      zoomQ,
      _providerStamp,
      o.ShowAxes,
      o.ShowAxisTitles,
      o.ShowPeakFills,
      o.ShowIntegration,
      o.ShowPeakLabels,
      o.AvoidPeakLabelOverlap,
      o.ShowExpectedRtLine,
      o.ShowRtRecognitionWindow,
      smallCell,
      o.FlowLayout,
      o.TitleOnOneLine,
      contentStamp);

    var exact = TryGetExactCachedBitmap(item, key);
    if (exact is not null)
    {
      LastUsed[item] = DateTime.UtcNow;
      return exact;
    }

    // Near-match reuse needs the same padding and ContentStamp. A near-match return schedules no
    // render.
    if (Cache.TryGetValue(item, out var entry))
    {
      // Same test as smallCell above: heights under 40 count as small.
      var smallMatch = height < 40;
      var zoomMatch = Math.Abs(entry.Key.UiZoom - zoomQ) < 0.000001;
      var rasterMatch = Math.Abs(entry.Key.RasterScale - rasterQ) < 1e-6 && zoomMatch;
      // Compares everything in the key except the pixel size.
      var allFlagsMatch =
        entry.Key.ProviderStamp == _providerStamp &&
        rasterMatch &&
        entry.Key.PadX == padXQ &&
        entry.Key.PadY == padYQ &&
        Equals(entry.Key.ContentStamp, contentStamp) &&
        SameDisplayOptions(entry.Key, o);

      if (entry.Key.SmallCell == smallMatch && allFlagsMatch)
      {
        // A small cell whose other fields match reuses its bitmap at any size.
        if (smallMatch)
        {
          LastUsed[item] = DateTime.UtcNow;
          return entry.Bmp;
        }

        // A normal cell is near when each side differs by at most 8 pixels or by under 15 %. A
        // cached 328 against a requested 400 differs by 72, ratio 0.82, so it is not near.
        var wDeltaSmall = Math.Abs(entry.Key.PixelW - pixelW);
        var hDeltaSmall = Math.Abs(entry.Key.PixelH - pixelH);
        var nearSmall = wDeltaSmall <= 8 &&
                        hDeltaSmall <= 8;
        if (!nearSmall && pixelW > 0 && entry.Key.PixelW > 0)
        {
          var ratio = (double)entry.Key.PixelW / pixelW;
          var ratioH = (double)entry.Key.PixelH / pixelH;
          nearSmall = Math.Abs(ratio - 1.0) < 0.15 && Math.Abs(ratioH - 1.0) < 0.15;
        }

        if (nearSmall)
        {
          LastUsed[item] = DateTime.UtcNow;
          return entry.Bmp;
        }
      }

      var wDelta = Math.Abs(entry.Key.PixelW - pixelW);
      var hDelta = Math.Abs(entry.Key.PixelH - pixelH);

      var near = wDelta <= 8 && hDelta <= 8;
      if (!near && pixelW > 0 && entry.Key.PixelW > 0)
      {
        var ratio = (double)entry.Key.PixelW / pixelW;
        var ratioH = (double)entry.Key.PixelH / pixelH;
        near = Math.Abs(ratio - 1.0) < 0.12 && Math.Abs(ratioH - 1.0) < 0.12;
      }

      if (near && entry.Key.SmallCell == smallMatch && allFlagsMatch)
      {
        LastUsed[item] = DateTime.UtcNow;
        return entry.Bmp;
      }

      // Matching options but too different a size: no bitmap is returned and a render at the new
      // size is queued, while LastUsed keeps the old entry from being evicted early.
      if (allFlagsMatch)
      {
        LastUsed[item] = DateTime.UtcNow;
        ScheduleBackgroundRender(item, o, width, height, padX, padY, rasterScale, key);
        return null;
      }
    }

    // Reached with no cached bitmap or with differing options, provider, padding or content.
    ScheduleBackgroundRender(item, o, width, height, padX, padY, rasterScale, key);
    return null;
  }

  /// <summary>
  /// Queues a render without returning anything; the defaults describe a 220×110 cell at scale 1.
  /// </summary>
  public static void Prefetch(
    object item,
    FlowCellOptions o,
    double width = 220,
    double height = 110,
    double padX = 5,
    double padY = 2,
    double rasterScale = 1)
  {
    var (pixelW, pixelH) = QuantizeSize(width, height, rasterScale);
    if (pixelW < 4 || pixelH < 4)
    {
      return;
    }

    var padXQ = Math.Round(padX, 2);
    var padYQ = Math.Round(padY, 2);
    var rasterQ = Math.Round(rasterScale, 3);
    var smallCell = height < 40;
    var contentStamp = _contentStamp?.Invoke(item);
    var zoomQ = Math.Round(o.UiZoom > 0 ? o.UiZoom : 1, 3);
    var key = new CacheKey(
      pixelW,
      pixelH,
      padXQ,
      padYQ,
      rasterQ,
      zoomQ,
      _providerStamp,
      o.ShowAxes,
      o.ShowAxisTitles,
      o.ShowPeakFills,
      o.ShowIntegration,
      o.ShowPeakLabels,
      o.AvoidPeakLabelOverlap,
      o.ShowExpectedRtLine,
      o.ShowRtRecognitionWindow,
      smallCell,
      o.FlowLayout,
      o.TitleOnOneLine,
      contentStamp);

    ScheduleBackgroundRender(item, o, width, height, padX, padY, rasterScale, key);
  }

  private static void ScheduleBackgroundRender(
    object item,
    FlowCellOptions o,
    double width,
    double height,
    double padX,
    double padY,
    double rasterScale,
    CacheKey? precomputedKey = null)
  {
    if (_render is null)
    {
      return;
    }

    var (pixelW, pixelH) = QuantizeSize(width, height, rasterScale);
    if (pixelW < 4 || pixelH < 4)
    {
      return;
    }

    // A small cell with a bitmap for the current provider, raster scale, zoom, padding, content and
    // display options is never re-rendered, whatever its size.
    if (height < 40 && Cache.TryGetValue(item, out var existing) &&
        existing.Key.SmallCell &&
        existing.Key.ProviderStamp == _providerStamp &&
        existing.Key.PadX == Math.Round(padX, 2) && existing.Key.PadY == Math.Round(padY, 2) &&
        Equals(existing.Key.ContentStamp, _contentStamp?.Invoke(item)) &&
        Math.Abs(existing.Key.RasterScale - Math.Round(rasterScale, 3)) < 1e-6 &&
        Math.Abs(existing.Key.UiZoom - Math.Round(o.UiZoom > 0 ? o.UiZoom : 1, 3)) < 0.000001 &&
        SameDisplayOptions(existing.Key, o))
    {
      return;
    }

    // The key is rebuilt the same way as in GetOrScheduleCellBitmap when the caller passes none.
    var desiredKey = precomputedKey.GetValueOrDefault();
    if (!precomputedKey.HasValue)
    {
      var padXQ = Math.Round(padX, 2);
      var padYQ = Math.Round(padY, 2);
      var rasterQ = Math.Round(rasterScale, 3);
      var smallCell = height < 40;
      var contentStamp = _contentStamp?.Invoke(item);
      var zoomQ = Math.Round(o.UiZoom > 0 ? o.UiZoom : 1, 3);
      desiredKey = new CacheKey(
        pixelW,
        pixelH,
        padXQ,
        padYQ,
        rasterQ,
        zoomQ,
        _providerStamp,
        o.ShowAxes,
        o.ShowAxisTitles,
        o.ShowPeakFills,
        o.ShowIntegration,
        o.ShowPeakLabels,
        o.AvoidPeakLabelOverlap,
        o.ShowExpectedRtLine,
        o.ShowRtRecognitionWindow,
        smallCell,
        o.FlowLayout,
        o.TitleOnOneLine,
        contentStamp);
    }

    if (Cache.TryGetValue(item, out existing) && existing.Key == desiredKey)
    {
      return;
    }

    // An identical pending request keeps its generation, so a render of it already under way is
    // not discarded.
    if (Desired.TryGetValue(item, out var desiredExisting) && desiredExisting.Key == desiredKey)
    {
      return;
    }

    // If another thread stored a newer generation at the same moment, that request is kept instead
    // of this one.
    var gen = LatestGeneration.AddOrUpdate(item, 1, (_, g) => g + 1);
    var pending = new PendingRender(desiredKey, width, height, padX, padY, rasterScale, o, gen);
    Desired.AddOrUpdate(
      item,
      pending,
      (_, current) => current.Generation > gen ? current : pending);
    LastUsed[item] = DateTime.UtcNow;

    // A running worker picks up the new request on its next loop pass, so only an idle item starts
    // one.
    if (!InFlight.TryAdd(item, 0))
    {
      return;
    }

    StartRowWorker(item);
  }

  /// <summary>
  /// Renders Desired entries for one item until none remain, in generation order of whichever
  /// request is current at each pass.
  /// </summary>
  private static void StartRowWorker(object item)
  {
    _ = Task.Run(async () =>
    {
      try
      {
        while (Desired.TryGetValue(item, out var pending))
        {
          var gen = pending.Generation;
          // Desired is read again after waiting, because the request may have been replaced or
          // cancelled while queued on the semaphore; the continue still releases it in finally.
          await RenderLimiter.WaitAsync().ConfigureAwait(false);
          byte[]? pixels = null;
          var pixelW = 0;
          var pixelH = 0;
          var key = default(CacheKey);
          try
          {
            if (!Desired.TryGetValue(item, out pending) || pending.Generation != gen)
            {
              continue;
            }

            key = pending.Key;
            pixelW = key.PixelW;
            pixelH = key.PixelH;
            var rendered = _render?.Invoke(
              item,
              pending.Options,
              pending.Width,
              pending.Height,
              pending.PadX,
              pending.PadY,
              pending.RasterScale);
            // The size RenderFunc reports replaces the key's size for the bitmap.
            if (rendered.HasValue && rendered.Value.Pixels is { } rp)
            {
              pixels = rp;
              pixelW = rendered.Value.PixelW;
              pixelH = rendered.Value.PixelH;
            }
          }
          catch
          {
            // Exceptions from RenderFunc count as no result.
            pixels = null;
          }
          finally
          {
            RenderLimiter.Release();
          }

          // A newer request makes the loop render that one. A failed render of the current request
          // is removed so it is not retried in a loop.
          if (pixels is null || !Desired.TryGetValue(item, out var stillPending) || stillPending.Generation != gen)
          {
            if (!Desired.TryGetValue(item, out var newerTry) || newerTry.Generation != gen)
            {
              continue;
            }

            Desired.TryRemove(item, out _);
            continue;
          }

          Desired.TryRemove(item, out _);

          // Copies taken for the dispatcher callback, which runs after the loop has moved on.
          var commitKey = key;
          var commitPw = pixelW;
          var commitPh = pixelH;
          var commitGen = gen;
          // With no Application, nothing is committed.
          Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
          {
            try
            {
              // A cancel or invalidation between the render and this callback changes the
              // generation, so the result is dropped.
              if (!LatestGeneration.TryGetValue(item, out var currentGen) || currentGen != commitGen)
              {
                return;
              }

              // A theme/language change while the render ran would otherwise
              // commit a stale-provider bitmap that nothing invalidates later.
              if (commitKey.ProviderStamp != _providerStamp)
              {
                return;
              }

              // At 96 DPI the bitmap's size in device-independent units equals its pixel size.
              var bmp = new WriteableBitmap(commitPw, commitPh, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
              bmp.Lock();
              Marshal.Copy(pixels, 0, bmp.BackBuffer, pixels.Length);
              bmp.AddDirtyRect(new Int32Rect(0, 0, commitPw, commitPh));
              bmp.Unlock();

              // LastUsed also holds items that were only scheduled, so an eviction pass can free
              // fewer than 128 bitmaps.
              if (Cache.Count >= MaxCacheEntries)
              {
                foreach (var staleKey in LastUsed
                           .OrderBy(kv => kv.Value)
                           .Take(128)
                           .Select(kv => kv.Key)
                           .ToList())
                {
                  Cache.TryRemove(staleKey, out _);
                  LastUsed.TryRemove(staleKey, out _);
                }
              }

              Cache[item] = (bmp, commitKey);
              LastUsed[item] = DateTime.UtcNow;
              // Posts a batched BitmapsUpdated so views redraw with the new bitmap.
              RequestRepaint();
            }
            catch
            {
              // ignore cell commit failures
            }
          });

          // A newer request for the item arrived meanwhile; render it in the same worker.
          if (Desired.ContainsKey(item))
          {
            continue;
          }

          break;
        }
      }
      finally
      {
        // Clearing InFlight and then checking Desired again catches a request added after the
        // loop's last check, which saw the flag still set and started no worker; TryAdd keeps two
        // workers from starting.
        InFlight.TryRemove(item, out _);
        if (Desired.ContainsKey(item) && InFlight.TryAdd(item, 0))
        {
          StartRowWorker(item);
        }
      }
    });
  }

  /// <summary>Whether a cached bitmap was drawn with the cell's current display options.</summary>
  private static bool SameDisplayOptions(CacheKey key, FlowCellOptions o) =>
    key.Axes == o.ShowAxes &&
    key.AxisTitles == o.ShowAxisTitles &&
    key.Fills == o.ShowPeakFills &&
    key.Integration == o.ShowIntegration &&
    key.Labels == o.ShowPeakLabels &&
    key.AvoidLabelOverlap == o.AvoidPeakLabelOverlap &&
    key.ExpectedRt == o.ShowExpectedRtLine &&
    key.RtWindow == o.ShowRtRecognitionWindow &&
    key.FlowLayout == o.FlowLayout &&
    key.TitleOneLine == o.TitleOnOneLine;

  /// <summary>
  /// Keeps the unrounded sizes RenderFunc is called with, and the key and generation used to decide
  /// whether to commit.
  /// </summary>
  private readonly record struct PendingRender(
    CacheKey Key,
    double Width,
    double Height,
    double PadX,
    double PadY,
    double RasterScale,
    FlowCellOptions Options,
    int Generation);

  /// <summary>
  /// Record equality compares every field, with doubles already rounded and ContentStamp compared
  /// with Equals.
  /// </summary>
  private readonly record struct CacheKey(
    int PixelW,
    int PixelH,
    double PadX,
    double PadY,
    double RasterScale,
    double UiZoom,
    int ProviderStamp,
    bool Axes,
    bool AxisTitles,
    bool Fills,
    bool Integration,
    bool Labels,
    bool AvoidLabelOverlap,
    bool ExpectedRt,
    bool RtWindow,
    bool SmallCell,
    bool FlowLayout,
    bool TitleOneLine,
    object? ContentStamp);
}
