/*
 * Builds list items that pair display text with an optional background swatch, and maps catalog
 * rows (acquisition keys, analyte groups, sample groups, sample types, doses) to that swatch.
 * Every mapper passes its result through FromDisplayColor, which turns a display-color string into
 * a FastColor and treats an unparseable, fully transparent or white color as having no swatch.
 */
using System;
using Fast;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs
{
    /// <summary>List item carrying a catalog color swatch (Fast combobox draws the background).</summary>
    internal sealed class ColoredSuggestion : IColoredListItem
    {
        public ColoredSuggestion(string text, FastColor? background)
        {
            DisplayText = text;
            Background = background;
        }

        public string DisplayText { get; }
        public FastColor? Background { get; }

        public override string ToString() => DisplayText;

        /// <summary>
        /// Returns null when ToDrawingColor gives no value, so callers can chain a fallback with
        /// ??.
        /// </summary>
        public static FastColor? FromDisplayColor(string displayColor)
        {
            System.Drawing.Color? drawing = MethodDisplayColor.ToDrawingColor(displayColor);
            if (!drawing.HasValue) return null;
            System.Drawing.Color c = drawing.Value;
            // The colors are compared by ARGB value, so any color equal to opaque white counts as
            // white; a transparent or white color leaves the item with no background.
            if (c.A == 0 || c.ToArgb() == System.Drawing.Color.White.ToArgb()) return null;
            return FastColor.FromArgb(c.A, c.R, c.G, c.B);
        }

        public static FastColor? ForAcqKey(AcqKeyName row) => FromDisplayColor(row.Color);

        public static FastColor? ForAnalyteGroup(AnalyteGroup row) => FromDisplayColor(row.Color);

        public static FastColor? ForSampleGroup(SampleGroup row) => FromDisplayColor(row.Color);

        public static FastColor? ForSampleType(MethodSampleType row) =>
            FromDisplayColor(SampleTypeColors.Effective(row.Color, row.Analysis));

        public static FastColor? ForSampleTypeName(string name)
        {
            // The parse ignores case; a name that matches no SampleType gets the PaleGreen
            // fallback.
            if (Enum.TryParse(name, true, out Core.Enums.SampleType sampleType))
            {
                return FromDisplayColor(SampleTypeColors.DefaultFor(sampleType));
            }

            return FromDisplayColor("PaleGreen");
        }

        public static FastColor? ForDose(DoseName row)
        {
            string normalized = row.Name;
            string color = row.Color;
            // A dose name recognized by IsIsDoseName whose color is blank or a legacy reserved
            // color is always LightPink.
            if (DoseNames.IsIsDoseName(normalized) && (string.IsNullOrWhiteSpace(color) ||
                                                       DoseNames.IsLegacyReservedColor(color)))
            {
                return FromDisplayColor("LightPink");
            }
            // If the row's own color yields no swatch, the fallback is a stable color derived from
            // the dose name.
            return FromDisplayColor(color) ?? FromDisplayColor(CatalogColors.GetStableColor(normalized));
        }
    }
}
