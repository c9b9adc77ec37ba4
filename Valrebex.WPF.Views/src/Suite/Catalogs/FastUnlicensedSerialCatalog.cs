/*
 * Builds rows and columns for a grid of unlicensed instrument serials, summarizing which samples
 * reference each serial. CreateRows pairs each serial with the non-deleted samples whose
 * InstrumentSerialNumber matches it, ignoring case. It then condenses their instrument names and
 * sample names into comma-separated text. The column getters only read these precomputed row
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Metadata;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for unlicensed instrument serials; serial rows are derived from samples.</summary>
internal static class FastUnlicensedSerialCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // Only SampleCount declares a value type, int.
        return new List<FastColumnDefinition>
        {
            Col(nameof(UnlicensedSerialRow.SerialNumber), "Serial", 130, r => Row(r).SerialNumber),
            Col(nameof(UnlicensedSerialRow.Instrument), "Instr", 140, r => Row(r).Instrument),
            Col(nameof(UnlicensedSerialRow.SampleCount), "Samples", 70, r => Row(r).SampleCount, typeof(int)),
            Col(nameof(UnlicensedSerialRow.Samples), "Sample names", 220, r => Row(r).Samples),
        };
    }

    /// <summary>
    /// Lazy: samples are filtered when enumeration starts. A null samples list gives every serial a
    /// row with a zero count and null texts. A null serials sequence throws when enumerated.
    /// Serials come out sorted case-insensitively, and duplicate serials produce duplicate rows.
    /// </summary>
    public static IEnumerable<UnlicensedSerialRow> CreateRows(IEnumerable<string> serials, IReadOnlyList<Sample> samples)
    {
        var sampleList = samples?.Where(s => !s.IsDeleted).ToList() ?? new List<Sample>();
        foreach (var serial in serials.OrderBy(s => s, System.StringComparer.OrdinalIgnoreCase))
        {
            // The whole sample list is scanned once for each serial, so the work grows as serials
            // times samples.
            var matches = sampleList
                .Where(s => string.Equals(s.InstrumentSerialNumber, serial, System.StringComparison.OrdinalIgnoreCase))
                .ToList();

            yield return new UnlicensedSerialRow
            {
                SerialNumber = serial,
                Instrument = DistinctJoin(matches.Select(s => s.InstrumentName)),
                SampleCount = matches.Count,
                Samples = DistinctJoin(matches.Select(s => s.Name)),
            };
        }
    }

    /// <summary>
    /// Blank values are dropped, the rest are trimmed, and case-insensitive duplicates keep the
    /// first one seen. For example, " A ", "a", null, "B" gives "A, B". If nothing remains, the
    /// result is null, not an empty string.
    /// </summary>
    private static string DistinctJoin(IEnumerable<string> values)
    {
        string[] distinct = values
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v.Trim())
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .ToArray();
        return distinct.Length == 0 ? null : string.Join(", ", distinct);
    }

    private static UnlicensedSerialRow Row(object row)
    {
        return (UnlicensedSerialRow)row;
    }

    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter, System.Type valueType = null)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(UnlicensedSerialRow), property),
            Header = header,
            Width = width,
            Getter = getter,
            ValueType = valueType,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}

internal sealed class UnlicensedSerialRow
{
    /// <summary>
    /// SerialNumber defaults to an empty string, while the other text properties default to null.
    /// </summary>
    public string SerialNumber { get; init; } = string.Empty;
    public string Instrument { get; init; }
    public int SampleCount { get; init; }
    public string Samples { get; init; }
}
