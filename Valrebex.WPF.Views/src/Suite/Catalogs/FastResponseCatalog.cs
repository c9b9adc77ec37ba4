/*
 * Builds the eight read-only columns of the method response grid. Each getter wraps the row, a
 * method Response, in a fresh ResponseView and reads one property from it. The column helper sets
 * the key, the title from GridMetadata, and an optional named format.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views.Run;

namespace Valrebex.WPF.Views.Suite.Catalogs
{
    /// <summary>
    /// <c>Fast.Grid</c> catalog for the method ResponseList grid.
    /// </summary>
    internal static class FastResponseCatalog
    {
        public static List<FastColumnDefinition> Create()
        {
            List<FastColumnDefinition> c = new(8);
            // SetCount makes the list's length 8 with empty slots, so the span below can be filled
            // by index. The span stays valid only while the list is not resized.
            CollectionsMarshal.SetCount(c, 8);
            Span<FastColumnDefinition> s = CollectionsMarshal.AsSpan(c);
            s[0] = Col(nameof(ResponseView.File), "File", 140, r => View(r).File);
            s[1] = Col(nameof(ResponseView.Acquired), "Acquired", 140, r => View(r).Acquired, "DateTime");
            s[2] = Col(nameof(ResponseView.DoseName), "Dose", 100, r => View(r).DoseName);
            s[3] = Col(nameof(ResponseView.Concentration), "Conc", 100, r => View(r).Concentration, "Concentration");
            s[4] = Col(nameof(ResponseView.Resp), "Rsp", 90, r => View(r).Resp, "Response");
            s[5] = Col(nameof(ResponseView.Use), "Use", 56, r => View(r).Use);
            s[6] = Col(nameof(ResponseView.AccuracyPercent), "Acc %", 90, r => View(r).AccuracyPercent, "Accuracy");
            s[7] = Col(nameof(ResponseView.ResidualPercent), "Resid %", 90, r => View(r).ResidualPercent, "MaxRelativeResidual");
            return c;
        }

        /// <summary>
        /// Builds a new view on every cell read. The cast throws if the row is not a Response.
        /// </summary>
        static ResponseView View(object row)
        {
            ResponseView view = new();
            view.SetItem((Valrebex.Core.Models.Method.Response)row, null);
            return view;
        }

        /// <summary>
        /// The format name, such as "Response" or "Accuracy", is passed through as FormatString.
        /// The title is looked up from the header text.
        /// </summary>
        static FastColumnDefinition Col(
            string property,
            string header,
            double width,
            Func<object, object?> getter,
            string? format = null)
            => new()
            {
                Key = new FastFieldKey("Response", property),
                Title = GridMetadata.TitleFor(header),
                Header = header,
                Width = width,
                FormatString = format,
                Getter = getter,
                IsEssential = true,
                IsReadOnly = true,
            };
    }
}
