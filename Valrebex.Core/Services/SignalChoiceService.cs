using System.Collections.Concurrent;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Services;

/// <summary>Where a channel choice comes from. ExistingChannel is another name for Method.</summary>
public enum SignalChoiceSource
{
    Method = 0,
    ExistingChannel = Method,
    Data = 1,
    Manual = 2
}

/// <summary>
/// A channel an analyte can be quantitated or qualified on: one of the method's channels, one
/// found in the data files, or one the user adds.
/// </summary>
public sealed class SignalChoiceRow
{
    public Analyte? Analyte { get; init; }

    public string AnalyteName => Analyte?.Name ?? string.Empty;

    public string AcqKey => Analyte?.AcqKey ?? string.Empty;

    public SignalChoiceSource Source { get; init; }

    public string SourceLabel => Source switch
    {
        SignalChoiceSource.Method => "Method",
        SignalChoiceSource.Data => "Data",
        _ => "Manual"
    };

    /// <summary>The method channel of a method row.</summary>
    public Channel? Channel { get; init; }

    /// <summary>The quant the row quantitates (or qualifies for) in the method.</summary>
    public Quant? Quant { get; set; }

    public string QntKey => Quant?.QntKey ?? string.Empty;

    /// <summary>Data file or data method the row was found in.</summary>
    public string DataSource { get; init; } = string.Empty;

    public bool Use { get; set; } = true;

    public bool IsQuantifier { get; set; }

    public bool IsQualifier { get; set; }

    public bool IsMarkedForDeletion { get; set; }

    public double Mass1 { get; set; }

    public double Mass2 { get; set; }

    public double? CollisionEnergy { get; set; }

    public double? FragmentorVoltage { get; set; }

    public IonPolarity? IonPolarity { get; set; }

    /// <summary>Expected retention time: the analyte's time, or the data's.</summary>
    public double? Rt { get; set; }

    /// <summary>Apex time of the signal in the selected samples.</summary>
    public double? DataRt { get; set; }

    /// <summary>Points of the signal in the selected samples.</summary>
    public int? PointCount { get; set; }

    public string SigName => SigNameLabels.FormatMasses(Mass1, Mass2, m => m.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>Sort group: quantifiers, qualifiers, unused method channels, data rows, user rows.</summary>
    public int SortSection => IsQuantifier ? 0 : IsQualifier ? 1 : Source switch
    {
        SignalChoiceSource.Method => 2,
        SignalChoiceSource.Data => 3,
        _ => 4
    };

    internal bool SameMasses(double mass1, double mass2, double? collisionEnergy) =>
        Math.Abs(Mass1 - mass1) < 1e-6 && Math.Abs(Mass2 - mass2) < 1e-6 && Nullable.Equals(CollisionEnergy, collisionEnergy);
}

/// <summary>
/// The channel choice of analytes: the method's channels and those the data files hold, and
/// applying the choice to the method.
/// </summary>
public static class SignalChoiceService
{
    private static readonly ConcurrentDictionary<string, ICompound[]> DataMethodCache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Forgets the acquisition methods read from data files.</summary>
    public static void ClearDataMethodCache() => DataMethodCache.Clear();

    /// <summary>
    /// Rows for the analytes in scope (null: all): the method's channels (quantifier, qualifier,
    /// unused), and, with <paramref name="includeData"/>, the channels the selected samples'
    /// data files and acquisition methods hold for them that the method lacks. With
    /// <paramref name="pendingDataOnly"/> only analytes with such data channels are listed.
    /// </summary>
    public static IReadOnlyList<SignalChoiceRow> BuildRows(MethodModel? method, HashSet<string>? analyteScope, HashSet<Sample> samples,
        Services.AddInRegistry<IDataProvider> dataProviders, Services.AddInRegistry<IMethodImporter> methodImporters,
        bool pendingDataAnalytes, bool pendingDataOnly, bool includeData)
    {
        var rows = new List<SignalChoiceRow>();
        if (method is null)
            return rows;
        foreach (Analyte analyte in method.AnalyteList.Where(a => !a.IsDeleted && (analyteScope is null || analyteScope.Contains(a.Name))))
        {
            List<SignalChoiceRow> own = MethodRows(analyte);
            List<SignalChoiceRow> data = includeData || pendingDataAnalytes || pendingDataOnly
                ? DataRows(analyte, samples, dataProviders, methodImporters).Where(d => !own.Any(o => o.SameMasses(d.Mass1, d.Mass2, d.CollisionEnergy))).ToList()
                : [];
            if (pendingDataOnly && data.Count == 0)
                continue;
            rows.AddRange(own);
            rows.AddRange(data);
        }

        return rows.OrderBy(r => r.AnalyteName, StringComparer.OrdinalIgnoreCase).ThenBy(r => r.SortSection).ToList();
    }

    /// <summary>A user row for the analyte: its quantifier when it has none, else a qualifier.</summary>
    public static SignalChoiceRow CreateBlankDataRow(Analyte analyte)
    {
        bool hasQuantifier = SiblingQuantResolver.ResolvePrimaryQuant(analyte)?.Channel is not null;
        return new SignalChoiceRow
        {
            Analyte = analyte,
            Source = SignalChoiceSource.Manual,
            IsQuantifier = !hasQuantifier,
            IsQualifier = hasQuantifier,
            Rt = double.IsFinite(analyte.Time) ? analyte.Time : null
        };
    }

    /// <summary>After the analyte's quantifier row was removed, its first remaining qualifier row becomes the quantifier.</summary>
    public static void PromoteQualifierAfterQuantifierRemoved(IEnumerable<SignalChoiceRow> rows, string analyteName)
    {
        List<SignalChoiceRow> live = rows.Where(r => !r.IsMarkedForDeletion && string.Equals(r.AnalyteName, analyteName, StringComparison.OrdinalIgnoreCase)).ToList();
        if (live.Any(r => r.IsQuantifier))
            return;
        if (live.FirstOrDefault(r => r.IsQualifier && r.Use) is { } promoted)
        {
            promoted.IsQualifier = false;
            promoted.IsQuantifier = true;
        }
    }

    /// <summary>The apex time and point count of each row's signal in the first selected sample that has it.</summary>
    public static void RefreshComputedValues(List<SignalChoiceRow> rows, HashSet<Sample> samples, Services.AddInRegistry<IDataProvider> dataProviders)
    {
        foreach (SignalChoiceRow row in rows)
        {
            row.DataRt = null;
            row.PointCount = null;
            foreach (Sample sample in samples.Where(s => !s.IsDeleted).OrderBy(s => s.AcqDateTime))
            {
                if (row.Analyte is null || !(row.Mass1 > 0 || row.Mass2 > 0) || dataProviders.Get(sample.DataProvider) is not ISignalReader reader)
                    continue;
                SignalPoints points;
                try
                {
                    bool transition = row.Mass1 > 0 && row.Mass2 > 0;
                    double rt = SignalExtractionWindows.HasMethodRetentionTime(row.Analyte.Time) ? row.Analyte.Time : 0;
                    points = reader.GetSignalPoints(sample.GetFilePath(sample.Data?.Batch?.BatchInfo.DataPath), rt,
                        row.Analyte.BeginOffset, row.Analyte.EndOffset,
                        transition ? row.Mass1 : 0, -Channel.DefaultMassWindow, Channel.DefaultMassWindow,
                        transition ? row.Mass2 : Math.Max(row.Mass1, row.Mass2), -Channel.DefaultMassWindow, Channel.DefaultMassWindow,
                        row.IonPolarity, row.FragmentorVoltage, row.CollisionEnergy);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                {
                    Logging.Warning($"Signal {row.SigName} of {sample.RelativeFilePath} could not be read: {ex.Message}");
                    continue;
                }

                if (points.PointCount == 0)
                    continue;
                row.PointCount = points.PointCount;
                int apex = Array.IndexOf(points.Ys, points.Ys.Take(points.PointCount).Max());
                row.DataRt = points.Xs[apex];
                break;
            }
        }
    }

    /// <summary>
    /// Applies the choice to the method: removed rows drop their quants or qualifiers, used rows
    /// become the analyte's quantifier channel or qualifiers of its primary quant. Returns an
    /// error, or null, when an analyte would be left without a quantifier.
    /// </summary>
    public static string? ApplyToMethod(List<SignalChoiceRow> rows, MethodModel method, ModelFactory factory)
    {
        foreach (IGrouping<Analyte, SignalChoiceRow> group in rows.Where(r => r.Analyte is not null).GroupBy(r => r.Analyte!))
            if (!group.Any(r => !r.IsMarkedForDeletion && r.Use && r.IsQuantifier))
                return $"Analyte {group.Key.Name} needs a quantifier channel.";

        foreach (SignalChoiceRow row in rows.Where(r => r.IsMarkedForDeletion && r.Source == SignalChoiceSource.Method && r.Channel is not null))
        {
            Analyte analyte = row.Analyte!;
            foreach (Quant quant in analyte.QuantList.Where(q => !q.IsDeleted))
            {
                foreach (Qualifier qualifier in quant.QualifierList.Where(q => !q.IsDeleted && ReferenceEquals(q.Channel, row.Channel)))
                    qualifier.Delete();
                if (ReferenceEquals(quant.Channel, row.Channel))
                    quant.Channel = null;
            }

            row.Channel!.Delete();
        }

        foreach (IGrouping<Analyte, SignalChoiceRow> group in rows.Where(r => r.Analyte is not null && !r.IsMarkedForDeletion).GroupBy(r => r.Analyte!))
        {
            Analyte analyte = group.Key;
            SignalChoiceRow quantifier = group.First(r => r.Use && r.IsQuantifier);
            Quant primary = SiblingQuantResolver.ResolvePrimaryQuant(analyte) ?? factory.CreateQuant(analyte);
            if (string.IsNullOrWhiteSpace(primary.QntKey))
                primary.QntKey = "T";
            primary.Channel = ChannelOf(quantifier, analyte, factory);
            foreach (Qualifier qualifier in primary.QualifierList.Where(q => !q.IsDeleted && ReferenceEquals(q.Channel, primary.Channel)))
                qualifier.Delete();
            foreach (SignalChoiceRow row in group.Where(r => r.Use && r.IsQualifier))
            {
                Channel channel = ChannelOf(row, analyte, factory);
                if (!primary.QualifierList.Any(q => !q.IsDeleted && ReferenceEquals(q.Channel, channel)))
                    factory.CreateQualifier(primary).Channel = channel;
            }

            foreach (Qualifier qualifier in primary.QualifierList.Where(q => !q.IsDeleted))
                if (group.FirstOrDefault(r => ReferenceEquals(r.Channel, qualifier.Channel)) is { } row && (!row.Use || !row.IsQualifier))
                    qualifier.Delete();
        }

        method.Data?.SetDataChanged(method);
        return null;
    }

    private static Channel ChannelOf(SignalChoiceRow row, Analyte analyte, ModelFactory factory)
    {
        if (row.Channel is { IsDeleted: false } existing)
            return existing;
        Channel? equivalent = analyte.ChannelList.FirstOrDefault(c => !c.IsDeleted && row.SameMasses(c.Mass1, c.Mass2, c.CollisionEnergy));
        if (equivalent is not null)
            return equivalent;
        Channel channel = factory.CreateChannel(analyte);
        bool transition = row.Mass1 > 0 && row.Mass2 > 0;
        channel.Detector = transition ? ChannelDetector.Primary : ChannelDetector.SIM;
        channel.Mass1 = transition ? row.Mass1 : Math.Max(row.Mass1, row.Mass2);
        channel.Mass2 = transition ? row.Mass2 : 0;
        channel.CollisionEnergy = row.CollisionEnergy;
        channel.FragmentorVoltage = row.FragmentorVoltage;
        channel.IonPolarity = row.IonPolarity;
        return channel;
    }

    private static List<SignalChoiceRow> MethodRows(Analyte analyte)
    {
        Quant? primary = SiblingQuantResolver.ResolvePrimaryQuant(analyte);
        return analyte.ChannelList.Where(c => !c.IsDeleted).Select(channel =>
        {
            Quant? quantifierOf = analyte.QuantList.FirstOrDefault(q => !q.IsDeleted && ReferenceEquals(q.Channel, channel));
            Quant? qualifierOf = analyte.QuantList.FirstOrDefault(q => !q.IsDeleted && q.QualifierList.Any(x => !x.IsDeleted && ReferenceEquals(x.Channel, channel)));
            return new SignalChoiceRow
            {
                Analyte = analyte,
                Source = SignalChoiceSource.Method,
                Channel = channel,
                Quant = quantifierOf ?? qualifierOf,
                IsQuantifier = quantifierOf is not null && ReferenceEquals(quantifierOf, primary),
                IsQualifier = quantifierOf is null && qualifierOf is not null,
                Use = quantifierOf is not null || qualifierOf is not null,
                Mass1 = channel.Mass1,
                Mass2 = channel.Mass2,
                CollisionEnergy = channel.CollisionEnergy,
                FragmentorVoltage = channel.FragmentorVoltage,
                IonPolarity = channel.IonPolarity,
                Rt = double.IsFinite(analyte.Time) ? analyte.Time : null
            };
        }).ToList();
    }

    /// <summary>
    /// The analyte's channels in the samples' data: the compounds of the acquisition methods the
    /// data folders hold (by analyte name), and the transitions or ions the data files list whose
    /// expected time lies in the analyte's extraction window.
    /// </summary>
    private static IEnumerable<SignalChoiceRow> DataRows(Analyte analyte, HashSet<Sample> samples,
        Services.AddInRegistry<IDataProvider> dataProviders, Services.AddInRegistry<IMethodImporter> methodImporters)
    {
        var rows = new List<SignalChoiceRow>();
        void Add(double mass1, double mass2, double? ce, double? fv, IonPolarity? polarity, double? rt, string source)
        {
            if (!rows.Any(r => r.SameMasses(mass1, mass2, ce)))
                rows.Add(new SignalChoiceRow
                {
                    Analyte = analyte, Source = SignalChoiceSource.Data, DataSource = source, Use = false,
                    Mass1 = mass1, Mass2 = mass2, CollisionEnergy = ce, FragmentorVoltage = fv, IonPolarity = polarity, Rt = rt
                });
        }

        foreach (Sample sample in samples.Where(s => !s.IsDeleted))
        {
            string path = sample.GetFilePath(sample.Data?.Batch?.BatchInfo.DataPath);
            foreach (ICompound compound in DataMethodCompounds(path, methodImporters)
                         .Where(c => string.Equals(c.Name?.Trim(), analyte.Name, StringComparison.OrdinalIgnoreCase)))
                foreach (ISignal signal in compound.Signals)
                    Add(signal.Mass1, signal.Mass2, signal.CollisionEnergy, signal.FragmentorVoltage, signal.IonPolarity, compound.Time, Path.GetFileName(path));

            if (dataProviders.Get(sample.DataProvider) is IMrmTransitionCatalog catalog && double.IsFinite(analyte.Time))
            {
                IReadOnlyList<MrmTransitionIdentity> transitions;
                try
                {
                    transitions = catalog.GetMrmTransitions(path);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
                {
                    continue;
                }

                foreach (MrmTransitionIdentity t in transitions.Where(t => t.ExpectedRt >= analyte.Time + analyte.BeginOffset && t.ExpectedRt <= analyte.Time + analyte.EndOffset))
                    Add(t.Mass1, t.Mass2, t.CollisionEnergy, t.FragmentorVoltage, t.IonPolarity, t.ExpectedRt, Path.GetFileName(path));
            }
        }

        return rows;
    }

    private static ICompound[] DataMethodCompounds(string dataPath, Services.AddInRegistry<IMethodImporter> methodImporters) =>
        DataMethodCache.GetOrAdd(dataPath, path =>
        {
            var compounds = new List<ICompound>();
            foreach (IMethodImporter importer in methodImporters.All)
            {
                try
                {
                    foreach (MethodFile file in importer.FindMethods(path))
                    {
                        importer.LoadMethod(file.PathAndName);
                        compounds.AddRange(importer.GetCompounds());
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or System.Xml.XmlException)
                {
                    Logging.Warning($"The acquisition method of {path} could not be read: {ex.Message}");
                }
            }

            return compounds.ToArray();
        });
}

/// <summary>A row of the method channel layout: a channel choice with how the method uses it.</summary>
public sealed class MethodChannelLayoutRow
{
    public SignalChoiceRow Inner { get; set; } = new();

    public SignalChoiceSource Source => Inner.Source;
    public string SourceLabel => Inner.SourceLabel;
    public bool Use => Inner.Use;
    public bool IsQuantifier => Inner.IsQuantifier;
    public bool IsQualifier => Inner.IsQualifier;
    public string AnalyteName => Inner.AnalyteName;
    public string SigName => Inner.SigName;
    public string Quant => Inner.QntKey;

    /// <summary>How the method uses the channel: "T quantifier", "T qualifier" or "unused".</summary>
    public string MethodUsage => Inner.IsQuantifier ? $"{Inner.QntKey} quantifier".Trim()
        : Inner.IsQualifier ? $"{Inner.QntKey} qualifier".Trim()
        : Inner.Source == SignalChoiceSource.Method ? "unused" : string.Empty;

    public string DataSource => Inner.DataSource;
    public double? Rt => Inner.Rt;
    public double? DataRt => Inner.DataRt;
    public double Mass1 => Inner.Mass1;
    public double Mass2 => Inner.Mass2;
    public int? PointCount => Inner.PointCount;

    public bool IsMarkedForDeletion
    {
        get => Inner.IsMarkedForDeletion;
        set => Inner.IsMarkedForDeletion = value;
    }
}

/// <summary>The method channel layout: the channel choice of one analyte, or of all.</summary>
public static class MethodChannelLayoutService
{
    public static IEnumerable<MethodChannelLayoutRow> BuildRows(MethodModel? method, string? analyteName, bool allCompounds, HashSet<Sample> samples,
        Services.AddInRegistry<IDataProvider> dataProviders, Services.AddInRegistry<IMethodImporter> methodImporters, bool pendingDataOnly, bool includeData) =>
        SignalChoiceService.BuildRows(method,
                allCompounds || analyteName is null ? null : new HashSet<string>([analyteName], StringComparer.OrdinalIgnoreCase),
                samples, dataProviders, methodImporters, pendingDataOnly, pendingDataOnly, includeData || pendingDataOnly)
            .Select(row => new MethodChannelLayoutRow { Inner = row }).ToList();

    public static void RefreshComputedValues(List<MethodChannelLayoutRow> rows, HashSet<Sample> samples,
        Services.AddInRegistry<IDataProvider> dataProviders, MethodModel? method, Services.AddInRegistry<IMethodImporter> methodImporters) =>
        SignalChoiceService.RefreshComputedValues(rows.Select(r => r.Inner).ToList(), samples, dataProviders);
}
