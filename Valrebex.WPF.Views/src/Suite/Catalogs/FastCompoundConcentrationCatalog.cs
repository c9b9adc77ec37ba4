/*
 * Builds the grid columns for editing internal-standard and surrogate concentrations, with one row
 * per sample or, when transposed, one row per analyte. Create picks the layout. Each layout starts
 * with two read-only identity columns, then adds one editable concentration column for every item
 * on the other axis. Concentration cells read through IstdLevels.ResolveNominal and show only
 * positive values. Edits are first coerced to double, then written as a compound override through
 * IstdLevels.SetCompoundOverride with the current ModelFactory, and onEdited runs after each
 * accepted write.
 */
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.Services;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Host-owned columns for the FAST compound-by-concentration band.
/// </summary>
internal static class FastCompoundConcentrationCatalog
{
    /// <summary>
    /// Source part of every concentration column key, which keeps that band's keys apart from the
    /// identity columns under IdentitySource.
    /// </summary>
    public const string ConcBandSource = "CompoundConcBand";
    public const string IdentitySource = "CompoundConc";

    public static List<FastColumnDefinition> Create(
        IReadOnlyList<Sample>? samples = null,
        IReadOnlyList<Analyte>? analytes = null,
        bool transposed = false,
        Action? onEdited = null)
    {
        // Null lists become empty so the builders can loop; with no samples and no analytes only
        // the two identity columns are returned.
        samples ??= [];
        analytes ??= [];
        return transposed
            ? CreateAnalyteRows(samples, analytes, onEdited)
            : CreateSampleRows(samples, analytes, onEdited);
    }

    /// <summary>
    /// Keys come from MasterIndex rather than the name, so items with the same name still get
    /// distinct column keys; MasterIndex 7 gives "a7", and the column key "Conc_a7".
    /// </summary>
    public static string AnalyteKey(Analyte analyte) => $"a{analyte.MasterIndex}";

    public static string SampleKey(Sample sample) => $"s{sample.MasterIndex}";

    public static string AnalyteHeader(Analyte analyte, IReadOnlyList<Analyte> analytes)
    {
        var baseName = string.IsNullOrWhiteSpace(analyte.Name)
                           ? "(analyte)"
                           : analyte.Name.Trim();

        // The count compares the untrimmed names case-insensitively and includes this analyte, so
        // a value above 1 means another analyte shares the name. For example, "Benzene" and
        // "benzene" with AcqKey "K1" give "Benzene (K1)". If AcqKey is blank, both keep the same
        // header.
        var duplicates = analytes.Count(a =>
            string.Equals(a.Name, analyte.Name, StringComparison.OrdinalIgnoreCase));

        return duplicates > 1 && !string.IsNullOrWhiteSpace(analyte.AcqKey)
                   ? baseName + " (" + analyte.AcqKey + ")"
                   : baseName;
    }

    public static string SampleHeader(Sample sample, IReadOnlyList<Sample> samples)
    {
        var baseName = string.IsNullOrWhiteSpace(sample.Name)
                           ? "(sample)"
                           : sample.Name.Trim();

        var duplicates = samples.Count(s =>
            string.Equals(s.Name, sample.Name, StringComparison.OrdinalIgnoreCase));

        // A unique name needs nothing more; otherwise the relative path tells samples apart, and
        // without a path the MasterIndex does, so two "Blank" samples with no path and index 3
        // show "Blank #3".
        if (duplicates <= 1)
        {
            return baseName;
        }

        var path = sample.RelativeFilePath;
        return !string.IsNullOrWhiteSpace(path)
                   ? baseName + " (" + path + ")"
                   : $"{baseName} #{sample.MasterIndex}";
    }

    /// <summary>
    /// A row object of another type maps to a fresh empty row instead of throwing a cast exception.
    /// </summary>
    private static CompoundConcentrationRow Row(object row) =>
        row as CompoundConcentrationRow ?? new CompoundConcentrationRow();

    private static double? Get(Sample sample, Analyte analyte)
    {
        // Values that IstdLevels.IsPositive rejects, or no resolved value at all, show as a blank
        // cell.
        var concentration = IstdLevels.ResolveNominal(sample, analyte);
        return concentration is { } v && IstdLevels.IsPositive(v)
                   ? v
                   : null;
    }

    private static void Set(Sample sample, Analyte analyte, double concentration) =>
        IstdLevels.SetCompoundOverride(sample, analyte, concentration, ServiceProvider.Current.ModelFactory);

    private static List<FastColumnDefinition> CreateSampleRows(IReadOnlyList<Sample> samples,
                                                               IReadOnlyList<Analyte> analytes,
                                                               Action? onEdited)
    {
        List<FastColumnDefinition> list =
        [
            Identity(
                "SampleName",
                "Sample",
                160,
                r =>
                {
                    return Row(r).Sample?.Name;
                }),
            Identity(
                "Type",
                "Type",
                88,
                r =>
                {
                    return Row(r).Sample?.SampleType;
                },
                r => SampleTypeCellColor(Row(r).Sample))
        ];

        foreach (var analyte in analytes)
        {
            var captured = analyte;

            list.Add(
                ConcColumn(
                    AnalyteKey(captured),
                    AnalyteHeader(captured, analytes),
                    captured.AnalyteType,
                    row =>
                    {
                        var sample = Row(row).Sample;
                        // A row without a sample reads as blank, and the setter below skips it, so
                        // no override is written.
                        return sample is null ? null : Get(sample, captured);
                    },
                    (row, conc) =>
                    {
                        var sample = Row(row).Sample;
                        if (sample is not null)
                        {
                            Set(sample, captured, conc);
                        }
                    },
                    onEdited));
        }

        return list;
    }

    private static List<FastColumnDefinition> CreateAnalyteRows(IReadOnlyList<Sample> samples,
                                                                IReadOnlyList<Analyte> analytes,
                                                                Action? onEdited)
    {
        List<FastColumnDefinition> list =
        [
            Identity(
                "AnalyteName",
                "Analyte",
                160,
                    r =>
                    {
                        return Row(r).Analyte?.Name;
                    }),
            Identity(
                "Type",
                "Type",
                88,
                r => Row(r).Analyte?.AnalyteType.ToString())
        ];

        foreach (var sample in samples)
        {
            var captured = sample;

            // Sample columns pass no analyte type, so their tooltip uses the combined ISTD /
            // surrogate wording.
            list.Add(
                ConcColumn(
                    SampleKey(captured),
                    SampleHeader(captured, samples),
                    null,
                    row =>
                    {
                        var analyte = Row(row).Analyte;
                        return analyte is null ? null : Get(captured, analyte);
                    },
                    (row, conc) =>
                    {
                        var analyte = Row(row).Analyte;
                        if (analyte is not null)
                        {
                            Set(captured, analyte, conc);
                        }
                    },
                    onEdited));
        }

        return list;
    }

    private static FastColumnDefinition ConcColumn(string instanceKey,
                                                   string header,
                                                   AnalyteType? type,
                                                   Func<object, double?> getter,
                                                   Action<object, double> setter,
                                                   Action? onEdited)
    {
        // Only the tooltip depends on the analyte type; every other setting is the same for all
        // concentration columns.
        var kind = type switch
        {
            AnalyteType.InternalStandard => "ISTD concentration",
            AnalyteType.Surrogate => "Surrogate concentration",
            _ => "ISTD / surrogate concentration"
        };

        return new FastColumnDefinition
        {
            Key = new FastFieldKey(ConcBandSource, "Conc_" + instanceKey),
            Header = header,
            Tooltip = kind + " for '" + header + "'",
            Width = 88,
            ValueType = typeof(double),
            FormatString = "Concentration",
            IsReadOnly = false,
            IsEssential = true,
            EditableIndicator = true,
            ContentAlignment = HAlign.Right,
            Getter = row => getter(row),
            Setter = (row, value) =>
            {
                // A value that cannot be coerced leaves the model untouched and does not raise
                // onEdited.
                if (!TryCoerceDouble(value, out var parsed))
                {
                    return;
                }

                setter(row, parsed);
                // onEdited runs only after the setter has run, so callers can refresh from the
                // stored value.
                onEdited?.Invoke();
            }
        };
    }

    private static FastColumnDefinition Identity(string property,
                                                 string header,
                                                 double width,
                                                 Func<object, object?> getter,
                                                 Func<object, System.Drawing.Color?>? colorGetter = null)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(IdentitySource, property),
            Header = header,
            Width = width,
            Getter = getter,
            ColorGetter = colorGetter,
            IsEssential = true,
            IsReadOnly = true
        };
    }

    /// <summary>
    /// Optional cell background from the Sample Type color table.
    /// </summary>
    private static System.Drawing.Color? SampleTypeCellColor(Sample? sample)
    {
        if (sample is null)
        {
            return null;
        }

        // A SampleView is built for each call just to read the Type color from the Sample Type
        // color table.
        var view = new SampleView();
        view.SetItem(sample);
        var color = view.GetColor("Type");
        // A transparent or pure white color counts as no color, so the grid keeps its default
        // background.
        return color.A == 0 || color.ToArgb() == System.Drawing.Color.White.ToArgb()
                   ? null
                   : color;
    }

    /// <summary>
    /// Case order matters. Null and empty text come first, then the numeric types, then whitespace,
    /// then parsing with the current culture's rules. Blank input succeeds with NaN. An int 2 gives
    /// 2.0. "abc", and types such as decimal or long, return false.
    /// </summary>
    private static bool TryCoerceDouble(object? value, out double result)
    {
        switch (value)
        {
            case null:
            case string s when s.Length == 0:
                result = double.NaN;
                return true;

            case double d:
                result = d;
                return true;

            case float f:
                result = f;
                return true;

            case int i:
                result = i;
                return true;

            // Whitespace-only text must come before the parse case so it clears the value rather
            // than being rejected.
            case string s when string.IsNullOrWhiteSpace(s):
                result = double.NaN;
                return true;

            case string s when double.TryParse(s, out var parsed):
                result = parsed;
                return true;

            default:
                result = double.NaN;
                return false;
        }
    }
}
