/*
 * Defines the columns for a grid of Log entries, each with a tooltip and a getter that casts the
 * row to Log. The Severity column is the only one with a colour. SeverityColor gets that colour
 * from a single shared LogView: it loads the entry into the view and then asks the view for the
 * "Severity" colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for the log-list grid.</summary>
internal static class FastLogCatalog
{
    /// <summary>
    /// One static instance is shared by every call, and SetItem replaces its item each time. The
    /// colour must therefore be read right after SetItem, as SeverityColor does.
    /// </summary>
    private static readonly LogView ColorSource = new();

    public static List<FastColumnDefinition> Create()
    {
        // Time is formatted to text here with millisecond precision. Source shows the caller file
        // name without folder or extension. Elapsed treats a missing value as zero and truncates
        // to whole milliseconds, so 12.9 ms shows as 12.
        return new List<FastColumnDefinition>
        {
            Col("Time", "Time", "Log time point", 150, r => ((Log)r).Time.ToString("yyyy-MM-dd HH:mm:ss.fff")),
            Col("Severity", "Severity", "Severity", 80, r => ((Log)r).Severity, SeverityColor),
            Col("Source", "Source", "Source file", 120, r => Path.GetFileNameWithoutExtension(((Log)r).CallerFile)),
            Col("Line", "Line", "Source file line", 56, r => ((Log)r).CallerLine),
            Col("Method", "Method", "Source method", 140, r => ((Log)r).CallerMember),
            Col("Elapsed", "Elapsed", "Elapsed time [ms]", 70, r => (int)((Log)r).Elapsed.GetValueOrDefault().TotalMilliseconds),
            Col("Message", "Message", "Message", 360, r => ((Log)r).Message),
        };
    }

    /// <summary>
    /// ValueType is set to Severity only when a colour getter is passed, so only the Severity
    /// column gets a typed value and the others leave it null.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, string tooltip, double width, Func<object, object> getter, Func<object, System.Drawing.Color?> colorGetter = null)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(Log), property),
            Title = header,
            Header = header,
            Tooltip = tooltip,
            Width = width,
            Getter = getter,
            ColorGetter = colorGetter,
            ValueType = colorGetter == null ? null : typeof(Severity),
            IsEssential = true,
            IsReadOnly = true,
        };
    }

    private static System.Drawing.Color? SeverityColor(object row)
    {
        if (row is not Log log)
        {
            return null;
        }

        ColorSource.SetItem(log);
        System.Drawing.Color color = ColorSource.GetColor("Severity");
        // A fully transparent colour or pure white is treated as no colour and returned as null.
        // The comparison uses ToArgb, so any colour with the same ARGB value as White matches.
        return color.A == 0 || color.ToArgb() == System.Drawing.Color.White.ToArgb() ? null : color;
    }
}
