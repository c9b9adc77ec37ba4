/*
 * Measures text by laying it out in pooled TextBlocks that copy the caller's font settings. Each
 * call takes a block from a per-thread queue, sets its font and text, measures it and returns its
 * DesiredSize, then puts the block back in a finally block. The queue is created lazily with four
 * blocks and refilled with four more whenever it runs empty. PadSize adds a fixed margin to a
 * measured size.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal static class TextMeasurer
{
    /// <summary>
    /// Thread-static because WPF elements belong to the thread that created them, so each thread
    /// keeps its own pool.
    /// </summary>
    [ThreadStatic]
    static Queue<TextBlock> _cachedTextBloks;
    const int _maxCachedNum = 4;
    /// <summary>
    /// Creates this thread's pool on first use, with four zero-padding TextBlocks.
    /// </summary>
    static Queue<TextBlock> _CachedTextBloks
    {
        get
        {
            if (_cachedTextBloks == null)
            {
                lock (typeof(TextMeasurer))
                {
                    _cachedTextBloks = new Queue<TextBlock>(_maxCachedNum);
                    for (var i = 0; i < _maxCachedNum; i++)
                    {
                        var t = new TextBlock();
                        t.Padding = new Thickness(0);
                        _cachedTextBloks.Enqueue(t);
                    }
                }
            }
            return _cachedTextBloks;
        }
    }

    static object _sync;
    static TextMeasurer()
    {
        _sync = new object();
    }
    /// <summary>
    /// Refills the pool with four new blocks when it is empty, so a nested or repeated call always
    /// gets a block.
    /// </summary>
    static TextBlock GetTextBlock()
    {
        lock (_sync)
        {
            if (_CachedTextBloks.Count == 0)
            {
                for (var i = 0; i < _maxCachedNum; i++)
                {
                    var t = new TextBlock();
                    t.Padding = new Thickness(0);
                    _CachedTextBloks.Enqueue(t);
                }
            }
        }
        return _CachedTextBloks.Dequeue();
    }

    /// <summary>
    /// Null is ignored, which lets the empty-text path skip taking a block.
    /// </summary>
    static void Cache(TextBlock textBlock)
    {
        if (textBlock != null)
        {
            _CachedTextBloks.Enqueue(textBlock);
        }
    }

    public static Size MeasureText(string text, Control control)
    {
        return MeasureText(text, control, null);
    }
    /// <summary>
    /// Fonts come from control, or else from control2. With both null, the pooled block keeps
    /// whatever font it last measured with.
    /// </summary>
    public static Size MeasureText(string text, Control control, Control control2)
    {
        var dummy = GetTextBlock();
        try
        {
            if (control != null)
            {
                dummy.FontFamily = control.FontFamily;
                dummy.FontSize = control.FontSize;
                dummy.FontStretch = control.FontStretch;
                dummy.FontStyle = control.FontStyle;
                dummy.FontWeight = control.FontWeight;
            }
            else if (control2 != null)
            {
                dummy.FontFamily = control2.FontFamily;
                dummy.FontSize = control2.FontSize;
                dummy.FontStretch = control2.FontStretch;
                dummy.FontStyle = control2.FontStyle;
                dummy.FontWeight = control2.FontWeight;
            }

            dummy.Text = text;

            // An unbounded size lets the text take its natural width and height.
            dummy.Measure(new Size(double.MaxValue, double.MaxValue));
            return dummy.DesiredSize;
        }
        finally
        {
            Cache(dummy);
        }
    }

    /// <summary>
    /// Empty or null text returns 0 by 0 without using the pool. Otherwise the text is measured
    /// against the given available size, layout rounding and formatting mode.
    /// </summary>
    public static Size MeasureText(string text,
        FontFamily fontFamily, double fontSize, FontStretch fontStretch, FontStyle fontStyle, FontWeight fontWeight,
        bool textRendering, Size available, bool uselayoutRounding, TextFormattingMode textFormattingMode, double PixelsPerDip)
    {
        TextBlock dummy = null;
        try
        {
            if (!String.IsNullOrEmpty(text))
            {
                dummy = GetTextBlock();
                dummy.FontFamily = fontFamily;
                dummy.FontSize = fontSize;
                dummy.FontStretch = fontStretch;
                dummy.FontStyle = fontStyle;
                dummy.FontWeight = fontWeight;
                dummy.Text = text;
                dummy.UseLayoutRounding = uselayoutRounding;
                TextOptions.SetTextFormattingMode(dummy, textFormattingMode);
                dummy.Measure(available);
                var size = dummy.DesiredSize;
                return size;
            }
            else
            {
                return new Size(0, 0);
            }
        }
        finally
        {
            Cache(dummy);
        }
    }

    /// <summary>
    /// Adds 5 to each dimension; for example, 40 by 16 becomes 45 by 21.
    /// </summary>
    public static Size PadSize(Size size)
    {
        return new Size(size.Width + 5, size.Height + 5);
    }

}
