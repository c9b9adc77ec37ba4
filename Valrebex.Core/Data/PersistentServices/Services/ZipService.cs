using System.IO.Compression;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Data.PersistentServices.Services;

/// <summary>Values of a method package (.qtm), kept in its MethodInfo.json.</summary>
public sealed class MethodPackageInfo
{
    public string MethodName { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public string MethodProvider { get; set; } = string.Empty;
    public string CalibrationMode { get; set; } = string.Empty;
    public DateTime? LastSaved { get; set; }
    public string LastUser { get; set; } = string.Empty;
    public string ProductVersion { get; set; } = string.Empty;
    public int CompoundCount { get; set; }
    public int AcqKeyCount { get; set; }
    public int QntKeyCount { get; set; }
    public int DoseCount { get; set; }
    public DateTime? Calibrated { get; set; }
    public string CalibratedBy { get; set; } = string.Empty;
    public string CalibrateProductVersion { get; set; } = string.Empty;
}

/// <summary>
/// Batch files (.qtb) and method packages (.qtm) are zip archives of JSON entries. A batch holds
/// BatchInfo.json (its info values and data folder) and Batch.json (every item list of the batch,
/// items referring to each other by id); a method package holds MethodInfo.json and Method.json
/// (the method's own item lists).
/// </summary>
public static class ZipService
{
    public const string BatchExtension = ".qtb";
    public const string MethodExtension = ".qtm";
    private const string BatchInfoEntry = "BatchInfo.json";
    private const string BatchEntry = "Batch.json";
    private const string MethodInfoEntry = "MethodInfo.json";
    private const string MethodEntry = "Method.json";

    /// <summary>The item kinds a method package holds, in the order they are written.</summary>
    private static readonly Type[] MethodTypes =
    [
        typeof(MethodModel), typeof(AcqKeyName), typeof(AnalyteName), typeof(AnalyteGroup), typeof(AnalyteSumGroup), typeof(DoseName),
        typeof(SampleGroup), typeof(MethodSampleType), typeof(MethodAnalyteType), typeof(MethodSampleImport), typeof(MethodSampleExtraction),
        typeof(MethodQualifierTolerance), typeof(Analyte), typeof(Channel), typeof(Quant), typeof(Qualifier), typeof(Dose)
    ];

    /// <summary>The item kinds of a batch, in the order they are written; kinds not listed follow.</summary>
    private static readonly Type[] BatchTypes =
    [
        .. MethodTypes, typeof(Sample), typeof(Compound), typeof(Signal), typeof(Integration), typeof(Peak), typeof(Candidate),
        typeof(Result), typeof(Qualified), typeof(Response), typeof(Bracket), typeof(BracketEntry), typeof(CalibrationSample), typeof(SmpKeySumGroup)
    ];

    private static readonly Dictionary<string, Type> ItemTypes = typeof(Item).Assembly.GetTypes()
        .Where(t => typeof(Item).IsAssignableFrom(t) && !t.IsAbstract)
        .ToDictionary(t => t.Name, StringComparer.Ordinal);

    private static readonly JsonSerializerOptions InfoOptions = new()
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>Writes the batch, and its data folder and info values, to the batch file.</summary>
    public static void SaveBatch(Batch batch, string filePath)
    {
        filePath = Path.GetFullPath(filePath);
        BatchFile info = batch.BatchInfo;
        info.FilePath = filePath;
        BatchFile.InfoValues values = info.Values;
        values.Method = batch.GetMethod()?.PathAndName ?? string.Empty;
        values.SampleCount = batch.Samples.Count(s => !s.IsDeleted);
        values.AreaSum = batch.Samples.Where(s => !s.IsDeleted)
            .SelectMany(s => s.CompoundList).Where(c => !c.IsDeleted)
            .Select(c => c.SelectedCandidate?.SelectedResult)
            .Select(r => r?.Candidate?[r.Signal]?.Area ?? double.NaN).Where(double.IsFinite).Sum();
        values.SaveTime = DateTime.Now;
        values.SaveUser = Environment.UserName;
        values.ProductVersion = ProductVersion;

        string temporary = filePath + ".tmp";
        using (var zip = ZipFile.Open(temporary, ZipArchiveMode.Create))
        {
            WriteEntry(zip, BatchInfoEntry, stream => JsonSerializer.Serialize(stream, new StoredBatchInfo(info), InfoOptions));
            WriteEntry(zip, BatchEntry, stream => WriteLists(stream, Ordered(batch.Data.Lists, BatchTypes), ModelOptions(false)));
        }

        File.Move(temporary, filePath, overwrite: true);
        info.FileSize = new FileInfo(filePath).Length;
        batch.Data.IsChanged = false;
        Logging.Info($"Saved batch {filePath}");
    }

    /// <summary>Reads a batch file; the curves are fitted again from the stored responses.</summary>
    public static Batch OpenBatch(string filePath)
    {
        filePath = Path.GetFullPath(filePath);
        var batch = new Batch();
        using (ZipArchive zip = ZipFile.OpenRead(filePath))
        {
            StoredBatchInfo stored = ReadEntry(zip, BatchInfoEntry, stream => JsonSerializer.Deserialize<StoredBatchInfo>(stream, InfoOptions))
                                     ?? throw new InvalidDataException($"{filePath} holds no batch info.");
            batch.BatchInfo.DataPath = stored.DataPath;
            batch.BatchInfo.Values = stored.Values ?? new BatchFile.InfoValues();
            ReadEntry(zip, BatchEntry, stream => ReadLists(stream, batch.Data, ModelOptions(false)));
        }

        batch.BatchInfo.FilePath = filePath;
        batch.BatchInfo.FileSize = new FileInfo(filePath).Length;
        if (batch.GetMethod() is { } method)
            BatchMethod.SetBatchMethod(batch, method);
        batch.BatchInfo.Values.Method = batch.GetMethod()?.PathAndName ?? batch.BatchInfo.Values.Method;
        new Valrebex.Services.CalculationService(new Valrebex.Services.ModelFactory(), new Valrebex.Services.BracketPointReplacementService())
            .Calibrate(batch.Samples.Where(s => !s.IsDeleted).ToList());
        batch.Data.IsChanged = false;
        return batch;
    }

    /// <summary>Writes the batch info values into the batch file, the rest of it left as it is.</summary>
    public static bool WriteBatchInfoValuesToZip(BatchFile batchInfo)
    {
        if (string.IsNullOrWhiteSpace(batchInfo.FilePath) || !File.Exists(batchInfo.FilePath))
            return false;
        using (ZipArchive zip = ZipFile.Open(batchInfo.FilePath, ZipArchiveMode.Update))
        {
            zip.GetEntry(BatchInfoEntry)?.Delete();
            WriteEntry(zip, BatchInfoEntry, stream => JsonSerializer.Serialize(stream, new StoredBatchInfo(batchInfo), InfoOptions));
        }

        batchInfo.FileSize = new FileInfo(batchInfo.FilePath).Length;
        return true;
    }

    /// <summary>Writes the batch's method to a method package.</summary>
    public static void SaveMethod(Batch batch, string filePath)
    {
        MethodModel method = batch.GetMethod() ?? throw new InvalidOperationException("The batch has no method.");
        filePath = Path.GetFullPath(filePath);
        method.PathAndName = filePath;
        List<Analyte> analytes = method.AnalyteList.Where(a => !a.IsDeleted).ToList();
        var info = new MethodPackageInfo
        {
            MethodName = method.Name,
            Comment = method.Comment,
            MethodProvider = method.MethodProvider,
            CalibrationMode = method.CalibrationMode.ToString(),
            LastSaved = DateTime.Now,
            LastUser = Environment.UserName,
            ProductVersion = ProductVersion,
            CompoundCount = analytes.Count,
            AcqKeyCount = method.AcqKeyList.Count(a => !a.IsDeleted),
            QntKeyCount = analytes.Sum(a => a.QuantList.Count(q => !q.IsDeleted)),
            DoseCount = method.DoseList.Count(d => !d.IsDeleted)
        };
        CalibrationSample? lastCalibration = batch.Data.GetList<CalibrationSample>().Where(c => !c.IsDeleted).MaxBy(c => c.CalibrationTime);
        if (lastCalibration is not null)
        {
            info.Calibrated = lastCalibration.CalibrationTime;
            info.CalibratedBy = lastCalibration.CalibrationUser;
            info.CalibrateProductVersion = lastCalibration.ValrebexVersion;
        }

        using (var zip = ZipFile.Open(filePath + ".tmp", ZipArchiveMode.Create))
        {
            WriteEntry(zip, MethodInfoEntry, stream => JsonSerializer.Serialize(stream, info, InfoOptions));
            WriteEntry(zip, MethodEntry, stream => WriteLists(stream, Ordered(batch.Data.Lists.Where(l => MethodTypes.Contains(l.ItemType)), MethodTypes), ModelOptions(true)));
        }

        File.Move(filePath + ".tmp", filePath, overwrite: true);
    }

    /// <summary>Reads a method package into a batch that has no method yet, and makes it the batch's method.</summary>
    public static MethodModel OpenMethod(Batch batch, string filePath)
    {
        if (batch.GetMethod() is not null)
            throw new InvalidOperationException("The batch has a method already.");
        using (ZipArchive zip = ZipFile.OpenRead(filePath))
            ReadEntry(zip, MethodEntry, stream => ReadLists(stream, batch.Data, ModelOptions(true)));
        MethodModel method = batch.GetMethod() ?? throw new InvalidDataException($"{filePath} holds no method.");
        method.PathAndName = Path.GetFullPath(filePath);
        BatchMethod.SetBatchMethod(batch, method);
        BatchMethod.ApplySampleExtraction(batch, method);
        return method;
    }

    /// <summary>The info of a method package; null when the file is none.</summary>
    public static MethodPackageInfo? ReadMethodInfo(string filePath)
    {
        try
        {
            using ZipArchive zip = ZipFile.OpenRead(filePath);
            return ReadEntry(zip, MethodInfoEntry, stream => JsonSerializer.Deserialize<MethodPackageInfo>(stream, InfoOptions));
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string ProductVersion =>
        typeof(ZipService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? typeof(ZipService).Assembly.GetName().Version?.ToString() ?? string.Empty;

    private static IEnumerable<IItemList> Ordered(IEnumerable<IItemList> lists, Type[] order) =>
        lists.OrderBy(l => Array.IndexOf(order, l.ItemType) is var i and >= 0 ? i : int.MaxValue).ThenBy(l => l.ItemType.Name, StringComparer.Ordinal);

    private static void WriteLists(Stream stream, IEnumerable<IItemList> lists, JsonSerializerOptions options)
    {
        using var writer = new Utf8JsonWriter(stream);
        writer.WriteStartObject();
        foreach (IItemList list in lists)
        {
            writer.WritePropertyName(list.ItemType.Name);
            JsonSerializer.Serialize(writer, list, list.GetType(), options);
        }

        writer.WriteEndObject();
    }

    private static bool ReadLists(Stream stream, BatchData data, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.Parse(stream, new JsonDocumentOptions { MaxDepth = options.MaxDepth });
        foreach (JsonProperty property in document.RootElement.EnumerateObject())
        {
            if (!ItemTypes.TryGetValue(property.Name, out Type? itemType))
                throw new InvalidDataException($"Unknown item kind '{property.Name}'.");
            var list = (IItemList)property.Value.Deserialize(typeof(ItemList<>).MakeGenericType(itemType), options)!;
            data.Attach(list);
        }

        return true;
    }

    /// <summary>Options of one write or read: ids shared across the lists, only settable properties, signals as their points.</summary>
    private static JsonSerializerOptions ModelOptions(bool methodOnly) => new()
    {
        ReferenceHandler = new SharedReferenceHandler(),
        MaxDepth = 512,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        Converters = { new JsonStringEnumConverter(), new SignalPointsConverter() },
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers =
            {
                info =>
                {
                    if (info.Kind != JsonTypeInfoKind.Object)
                        return;
                    foreach (JsonPropertyInfo property in info.Properties.Where(p => p.Set is null
                                 || (methodOnly && info.Type == typeof(Quant) && p.Name is nameof(Quant.ResponseList) or nameof(Quant.BracketList))).ToList())
                        info.Properties.Remove(property);
                }
            }
        }
    };

    private static void WriteEntry(ZipArchive zip, string name, Action<Stream> write)
    {
        using Stream stream = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
        write(stream);
    }

    private static T ReadEntry<T>(ZipArchive zip, string name, Func<Stream, T> read)
    {
        ZipArchiveEntry entry = zip.GetEntry(name) ?? throw new InvalidDataException($"The archive holds no {name}.");
        using Stream stream = entry.Open();
        return read(stream);
    }

    private sealed class StoredBatchInfo
    {
        public StoredBatchInfo()
        {
        }

        public StoredBatchInfo(BatchFile info)
        {
            DataPath = info.DataPath;
            Values = info.Values;
        }

        public string DataPath { get; set; } = string.Empty;

        public BatchFile.InfoValues? Values { get; set; }
    }

    /// <summary>One id space for all the lists of a file, so items refer to each other across lists.</summary>
    private sealed class SharedReferenceHandler : ReferenceHandler
    {
        private readonly Resolver _resolver = new();

        public override ReferenceResolver CreateResolver() => _resolver;

        private sealed class Resolver : ReferenceResolver
        {
            private readonly Dictionary<string, object> _byId = new(StringComparer.Ordinal);
            private readonly Dictionary<object, string> _ids = new(ReferenceEqualityComparer.Instance);

            public override void AddReference(string referenceId, object value)
            {
                if (!_byId.TryAdd(referenceId, value))
                    throw new JsonException($"Id {referenceId} occurs twice.");
            }

            public override string GetReference(object value, out bool alreadyExists)
            {
                alreadyExists = _ids.TryGetValue(value, out string? id);
                if (!alreadyExists)
                    _ids[value] = id = (_ids.Count + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                return id!;
            }

            public override object ResolveReference(string referenceId) =>
                _byId.TryGetValue(referenceId, out object? value) ? value : throw new JsonException($"Id {referenceId} is not defined.");
        }
    }

    /// <summary>A chromatogram as its times and responses.</summary>
    private sealed class SignalPointsConverter : JsonConverter<SignalPoints>
    {
        public override SignalPoints Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            double[] xs = [], ys = [];
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                string name = reader.GetString()!;
                reader.Read();
                double[] values = JsonSerializer.Deserialize<double[]>(ref reader, options)!;
                if (name == "Xs")
                    xs = values;
                else
                    ys = values;
            }

            return new SignalPoints(xs, ys);
        }

        public override void Write(Utf8JsonWriter writer, SignalPoints value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Xs");
            JsonSerializer.Serialize(writer, value.Xs, options);
            writer.WritePropertyName("Ys");
            JsonSerializer.Serialize(writer, value.Ys, options);
            writer.WriteEndObject();
        }
    }
}
