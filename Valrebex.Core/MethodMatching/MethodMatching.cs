using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Core.MethodMatching;

/// <summary>Which analytes a sample is quantitated for, by acquisition key and name.</summary>
public static class AnalyteMatching
{
    /// <summary>The sample's acquisition key, or the method's default key when it names none.</summary>
    public static string GetEffectiveAcqKey(Sample? sample)
    {
        string key = sample?.AcqKey?.Trim() ?? string.Empty;
        return key.Length > 0 || sample?.Method is not { } method ? key : BatchMethod.GetPreferredSampleAcqKeyName(method)?.Trim() ?? string.Empty;
    }

    /// <summary>The analyte's acquisition key, or the method's default key when it has none.</summary>
    public static string GetEffectiveAcqKey(Analyte? analyte)
    {
        if (analyte?.AcqKeyRef is { IsDeleted: false } key)
            return key.Name.Trim();
        return analyte?.Method is { } method ? BatchMethod.GetPreferredSampleAcqKeyName(method)?.Trim() ?? string.Empty : string.Empty;
    }

    /// <summary>The live analytes of the sample's method that share its acquisition key.</summary>
    public static List<Analyte> GetForSample(Sample sample)
    {
        if (sample.Method is not { } method)
            return [];
        string key = GetEffectiveAcqKey(sample);
        return method.AnalyteList
            .Where(a => !a.IsDeleted && string.Equals(GetEffectiveAcqKey(a), key, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>The name as names are matched: trimmed, inner white space collapsed to single spaces.</summary>
    public static string NormalizeAnalyteName(string? name) =>
        string.Join(' ', (name ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}

/// <summary>Colours as the method stores them: a colour name or "#RRGGBB" / "#AARRGGBB".</summary>
public static class MethodDisplayColor
{
    public static Color? ToDrawingColor(string? display)
    {
        string text = display?.Trim() ?? string.Empty;
        if (text.Length == 0)
            return null;
        if (text[0] == '#')
        {
            string hex = text[1..];
            if (hex.Length is 6 or 8 && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return Color.FromArgb(hex.Length == 6 ? unchecked((int)(0xFF000000 | value)) : unchecked((int)value));
            return null;
        }

        Color named = Color.FromName(text);
        return named.IsKnownColor ? named : null;
    }
}

internal static class ColorText
{
    internal static bool SameColor(string? a, string? b) =>
        MethodDisplayColor.ToDrawingColor(a) is { } x && MethodDisplayColor.ToDrawingColor(b) is { } y && x.ToArgb() == y.ToArgb();
}

public static class AnalyteTypeColors
{
    public static string DefaultFor(AnalyteType type) => type switch
    {
        AnalyteType.InternalStandard => "Khaki",
        AnalyteType.Surrogate => "Plum",
        AnalyteType.CI => "Silver",
        _ => "LightSkyBlue"
    };

    /// <summary>The colour text as stored, trimmed; empty when it names no colour.</summary>
    public static string Normalize(string? color) =>
        MethodDisplayColor.ToDrawingColor(color) is null ? string.Empty : color!.Trim();
}

public static class SampleTypeColors
{
    public static string DefaultFor(SampleType type) => type switch
    {
        SampleType.Blank => "LightGray",
        SampleType.Calibration => "PaleGreen",
        SampleType.QualityControl => "LightSalmon",
        _ => "LightSkyBlue"
    };

    /// <summary>The sample type's own colour, else the default of what it is analysed as.</summary>
    public static string Effective(string? color, SampleType analysis) =>
        MethodDisplayColor.ToDrawingColor(color) is null ? DefaultFor(analysis) : color!.Trim();
}

/// <summary>Dose names: their natural order and the reserved internal-standard dose.</summary>
public static class DoseNames
{
    /// <summary>Name of an internal standard's spike dose, used at every calibration level.</summary>
    public const string IsDoseName = "IS";

    /// <summary>Orders names with their numbers by value: "Dose2" before "Dose10".</summary>
    public static IComparer<string> NameComparer { get; } = Comparer<string>.Create(CompareNatural);

    public static bool IsIsDoseName(string? name) =>
        string.Equals(name?.Trim(), IsDoseName, StringComparison.OrdinalIgnoreCase)
        || string.Equals(name?.Trim(), "ISTD", StringComparison.OrdinalIgnoreCase);

    /// <summary>Pink shades, once given to internal-standard doses automatically.</summary>
    public static bool IsLegacyReservedColor(string? color) =>
        ColorText.SameColor(color, "Pink") || ColorText.SameColor(color, "LightPink");

    private static int CompareNatural(string? a, string? b)
    {
        a ??= string.Empty;
        b ??= string.Empty;
        int i = 0, j = 0;
        while (i < a.Length && j < b.Length)
        {
            if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
            {
                int si = i, sj = j;
                while (i < a.Length && char.IsDigit(a[i])) i++;
                while (j < b.Length && char.IsDigit(b[j])) j++;
                string na = a[si..i].TrimStart('0'), nb = b[sj..j].TrimStart('0');
                int cmp = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                if (cmp != 0)
                    return cmp;
                continue;
            }

            int c = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
            if (c != 0)
                return c;
            i++;
            j++;
        }

        return (a.Length - i).CompareTo(b.Length - j);
    }
}

/// <summary>Method paths as shown: MassHunter methods are folders ("X.m").</summary>
public static class MassHunterMethodPath
{
    /// <summary>The full path, without trailing separators; empty for none.</summary>
    public static string ForDisplay(string? pathAndName) =>
        string.IsNullOrWhiteSpace(pathAndName) ? string.Empty : pathAndName.Trim().TrimEnd('\\', '/');

    /// <summary>The method's name: its file or folder name without extension.</summary>
    public static string DisplayName(string? pathAndName)
    {
        string path = ForDisplay(pathAndName).Replace('\\', '/');
        return Path.GetFileNameWithoutExtension(path.Contains('/') ? path[(path.LastIndexOf('/') + 1)..] : path);
    }
}

/// <summary>The general area threshold: a percent of the reference calibration response.</summary>
public static class MethodAreaThresholdLookup
{
    /// <summary>Reference dose name that stands for the lowest calibration dose.</summary>
    public const string LowestDoseName = "Lowest";

    public static bool IsLowestDose(string? doseName) =>
        string.IsNullOrWhiteSpace(doseName) || string.Equals(doseName.Trim(), LowestDoseName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The method's area-threshold percent of the smallest used calibration response at the
    /// reference dose, for the quants on the channel; 0 while there is no calibration.
    /// </summary>
    public static double ResolveGeneralThreshold(Channel channel)
    {
        MethodModel? method = channel.Analyte?.Method;
        if (method is null || !(method.AreaThresholdPercent > 0))
            return 0;
        List<Response> responses = (channel.Analyte?.QuantList ?? [])
            .Where(q => !q.IsDeleted && ReferenceEquals(q.Channel, channel))
            .SelectMany(q => q.ResponseList)
            .Where(r => !r.IsDeleted && r.Use && r.IsValidForCurve())
            .ToList();
        if (responses.Count == 0)
            return 0;
        IEnumerable<Response> atDose = IsLowestDose(method.AreaThresholdDoseName)
            ? responses.Where(r => r.Concentration == responses.Min(x => x.Concentration))
            : responses.Where(r => string.Equals(r.DisplayDoseName, method.AreaThresholdDoseName.Trim(), StringComparison.OrdinalIgnoreCase));
        double reference = atDose.Select(r => r.ResponseValue).DefaultIfEmpty(double.NaN).Min();
        return double.IsFinite(reference) ? reference * method.AreaThresholdPercent / 100 : 0;
    }
}

/// <summary>
/// The sample-extraction rules: display names of their targets and sources, and applying them to
/// a sample in rule order (later rules win).
/// </summary>
public static class SampleExtractionMatching
{
    private static readonly (SampleExtractionTarget Target, string Display)[] Targets =
        [(SampleExtractionTarget.SampleType, "Sample type"), (SampleExtractionTarget.AcqKey, "AcqKey"), (SampleExtractionTarget.Dose, "Dose")];

    private static readonly (SampleExtractionSource Source, string Display)[] Sources =
    [
        (SampleExtractionSource.SampleName, "Sample name"), (SampleExtractionSource.FileName, "File name"),
        (SampleExtractionSource.RelativePath, "Rel Path"), (SampleExtractionSource.Comment, "Comment"),
        (SampleExtractionSource.SampleType, "Sample type"), (SampleExtractionSource.DoseName, "Dose name"),
        (SampleExtractionSource.AcqMethod, "Acq method"), (SampleExtractionSource.Information, "Info"),
        (SampleExtractionSource.AcqKey, "AcqKey")
    ];

    public static IReadOnlyList<string> TargetDisplays { get; } = Targets.Select(t => t.Display).ToArray();

    public static IReadOnlyList<string> SourceDisplays { get; } = Sources.Select(s => s.Display).ToArray();

    public static string TargetDisplay(SampleExtractionTarget target) => Targets.First(t => t.Target == target).Display;

    public static string SourceDisplay(SampleExtractionSource source) => Sources.First(s => s.Source == source).Display;

    public static bool TryParseTarget(string? text, out SampleExtractionTarget target)
    {
        target = default;
        foreach ((SampleExtractionTarget t, string display) in Targets)
            if (string.Equals(text?.Trim(), display, StringComparison.OrdinalIgnoreCase) || string.Equals(text?.Trim(), t.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                target = t;
                return true;
            }

        return false;
    }

    public static bool TryParseSource(string? text, out SampleExtractionSource source)
    {
        source = default;
        foreach ((SampleExtractionSource s, string display) in Sources)
            if (string.Equals(text?.Trim(), display, StringComparison.OrdinalIgnoreCase) || string.Equals(text?.Trim(), s.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                source = s;
                return true;
            }

        return false;
    }

    /// <summary>
    /// Applies the method's used rules to the sample. A rule reads its source field; with an
    /// expression, it applies only when the expression matches, and its value is the Value template
    /// with $1, $2 ... replaced by the groups, or the groups joined when Value is empty. Without an
    /// expression the value is Value, or the source when Value is empty.
    /// </summary>
    public static void Apply(Sample sample, MethodModel method)
    {
        foreach (MethodSampleExtraction rule in MethodSampleExtractionDefaults.OrderedRules(method).Where(r => r.Use))
        {
            string source = rule.Source switch
            {
                SampleExtractionSource.SampleName => sample.Name,
                SampleExtractionSource.FileName => Path.GetFileNameWithoutExtension(sample.RelativeFilePath.TrimEnd('\\', '/')),
                SampleExtractionSource.RelativePath => sample.RelativeFilePath,
                SampleExtractionSource.Comment => sample.Comment,
                SampleExtractionSource.SampleType => sample.SampleType,
                SampleExtractionSource.DoseName => sample.DoseName,
                SampleExtractionSource.AcqMethod => sample.AcqMethod,
                SampleExtractionSource.Information => sample.Information,
                _ => sample.AcqKey
            } ?? string.Empty;

            string value;
            if (string.IsNullOrWhiteSpace(rule.RegEx))
            {
                value = string.IsNullOrEmpty(rule.Value) ? source : rule.Value;
            }
            else
            {
                Match match;
                try
                {
                    match = Regex.Match(source, rule.RegEx, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));
                }
                catch (ArgumentException ex)
                {
                    Logging.Warning($"Sample extraction expression '{rule.RegEx}' is not valid: {ex.Message}");
                    continue;
                }

                if (!match.Success)
                    continue;
                value = string.IsNullOrEmpty(rule.Value)
                    ? match.Groups.Count > 1 ? string.Concat(match.Groups.Cast<Group>().Skip(1).Select(g => g.Value)) : match.Value
                    : match.Result(rule.Value);
            }

            value = value.Trim();
            if (value.Length == 0)
                continue;
            switch (rule.Target)
            {
                case SampleExtractionTarget.SampleType:
                    sample.SampleType = value;
                    sample.MethodSampleTypeName = method.SampleTypeList
                        .FirstOrDefault(t => !t.IsDeleted && string.Equals(t.Name, value, StringComparison.OrdinalIgnoreCase))?.Name ?? string.Empty;
                    break;
                case SampleExtractionTarget.Dose:
                    sample.DoseName = value;
                    break;
                case SampleExtractionTarget.AcqKey:
                    sample.AcqKey = value;
                    break;
            }
        }
    }
}
