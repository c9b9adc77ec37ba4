using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace Spreado.Plots;

/// <summary>
/// LRU cache of rendered PNG plots. Render once, replay many; Invalidate clears everything.
/// </summary>
internal static class PlotCache
{
    /// <summary>Bitmap render size.</summary>
    internal const int RenderWidth = 1200;
    internal const int RenderHeight = 400;
    private const int MaxEntries = 4096;

    private static readonly object Gate = new();
    private static readonly Dictionary<ValrebexPlotCacheKey, BitmapSource> Entries = new();
    private static readonly LinkedList<ValrebexPlotCacheKey> Lru = new();
    private static long _generation;

    internal static long Generation => _generation;

    internal static void Invalidate()
    {
        lock (Gate)
        {
            // Incremented inside the lock, so a reader that compares Generation before and after
            // can tell that a clear happened in between.
            _generation++;
            Entries.Clear();
            Lru.Clear();
        }
    }

    internal static BitmapSource? TryGet(ValrebexPlotCacheKey key)
    {
        lock (Gate)
        {
            if (!Entries.TryGetValue(key, out var hit))
                return null;
            // Moving the key to the back marks it most recently used. LinkedList.Remove by value
            // scans the list, so a hit costs time proportional to the entry count.
            Lru.Remove(key);
            Lru.AddLast(key);
            return hit;
        }
    }

    /// <summary>Returns the cached bitmap, or renders (outside the lock) and caches it.</summary>
    internal static BitmapSource GetOrAdd(ValrebexPlotCacheKey key, Func<byte[]> renderPng)
    {
        if (TryGet(key) is { } hit)
            return hit;

        var bitmap = CreateFrozenBitmap(renderPng());

        lock (Gate)
        {
            // Another caller may have cached the same key while this one rendered; returning its
            // bitmap keeps one instance per key and discards this render.
            if (Entries.TryGetValue(key, out hit)) // raced with another renderer
                return hit;
            // A clear happened since the key's generation was stamped, so the render may reflect
            // old data; it is returned to this caller but not cached.
            if (key.Generation != _generation)
                return bitmap;
            // Evicts from the front, the least recently used end, until there is room for one
            // more.
            while (Entries.Count >= MaxEntries && Lru.First is { } oldest)
            {
                Lru.RemoveFirst();
                Entries.Remove(oldest.Value);
            }
            Entries[key] = bitmap;
            Lru.AddLast(key);
            return bitmap;
        }
    }

    private static BitmapSource CreateFrozenBitmap(byte[] pngBytes)
    {
        using var stream = new MemoryStream(pngBytes, writable: false);
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad decodes the whole image during EndInit, so disposing the stream when this method
        // returns leaves the bitmap intact.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = stream;
        bitmap.EndInit();
        // Freezing makes the bitmap immutable and usable from any thread, which matters because it
        // is rendered on the caller's thread but served to every later caller.
        bitmap.Freeze();
        return bitmap;
    }
}
