/*
 * Turns a named reference, a source such as "Compound" plus a property name, into a value taken
 * from the loaded batch and the selected sample and compound, either as a raw object or as display
 * text. ReferenceNameValueResolver picks the model object for the source and reads the property
 * through FieldResolver, reflection-style reads or ViewPropertyReader. Format then turns that
 * object into culture-aware text. ViewPropertyReader reads a property from a view class that wraps
 * a model: it loads the model into a cached view instance and reads the property from that view.
 * Views are cached per thread and reused, so each read replaces the item the view held before.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Extensions;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Views;
using Valrebex.GridViewModels.Views.Run;
using Spreado.Data;
namespace Spreado.Design;
public static class ReferenceNameValueResolver {
    /// <summary>
    /// Returns the resolved object unformatted, so callers can keep numbers and dates as typed
    /// values.
    /// </summary>
    public static object? ResolveRaw(NameInfo row, string sampleRelativePath, string? compoundName) {
        return ResolveObject(row.Source, row.Property, sampleRelativePath, compoundName);
    }
    public static string Resolve(NameInfo row, string sampleRelativePath, string? compoundName) {
        return Format(ResolveObject(row.Source, row.Property, sampleRelativePath, compoundName));
    }
    /// <summary>
    /// Uses whatever sample and compound SelectionContext currently holds, so results change with
    /// the user's selection.
    /// </summary>
    public static string Resolve(NameInfo row) {
        return Resolve(row, SelectionContext.CurrentSampleRelativePath, SelectionContext.CurrentCompoundName);
    }
    /// <summary>
    /// Returns null when the property is blank or no batch is loaded. The sample and compound are
    /// looked up before the switch whatever the source, and the source match is case-sensitive. For
    /// example, source "Integration" with property "Area" becomes GetCompoundValue(compound,
    /// "Peak.AutoInt.Area"). "SmpKey", "SmpKeySumGroup" and unknown sources yield null.
    /// </summary>
    static object? ResolveObject(string source, string? property, string sampleRelativePath, string? compoundName) {
        if (string.IsNullOrWhiteSpace(property)) {
            return null;
        }
        var batch = BatchAccess.CurrentBatch;
        if (batch is null) {
            return null;
        }
        var sample = BatchAccess.FindSample(sampleRelativePath);
        var compound = BatchAccess.FindCompound(sampleRelativePath, compoundName);
        // Sources that map to FieldResolver only prefix a path segment. The others walk the
        // candidate, result or signal chain with null-conditional access, so any missing link
        // gives null rather than an exception.
        return source switch {
            "Batch" => ResolveBatch(batch, property),
            "Sample" => sample is null ? null : FieldResolver.GetSampleValue(sample, property),
            "Compound" => compound is null ? null : FieldResolver.GetCompoundValue(compound, property),
            "Analyte" => compound is null ? null : FieldResolver.GetCompoundValue(compound, "Analyte." + property),
            "Peak" => compound is null ? null : FieldResolver.GetCompoundValue(compound, "Peak." + property),
            "Integration" => compound is null ? null : FieldResolver.GetCompoundValue(compound, "Peak.AutoInt." + property),
            "Signal" => ReadProperty(ResolveSelectedSignal(compound), property),
            "Channel" => ReadProperty(ResolveSelectedSignal(compound)?.Channel, property),
            "Candidate" => compound is null ? null : ReadProperty(compound.SelectedCandidate, property),
            "Result" => compound is null ? null : FieldResolver.GetCompoundValue(compound, "Result." + property),
            "Qualified" => compound is null ? null : FieldResolver.GetCompoundValue(compound, "Q1.Qualified." + property),
            "Qualifier" => compound is null ? null : FieldResolver.GetCompoundValue(compound, "Q1.Qualifier." + property),
            "Level" => ResolveFirstLevel(compound, property),
            "CalBracket" => compound is null ? null : ReadProperty(BatchAccess.GetCalBracket(compound), property),
            "Quant" => ReadProperty(compound?.SelectedCandidate?.SelectedResult?.Quant, property),
            "Method" => ReadProperty(sample?.Method ?? compound?.Sample?.Method, property),
            "AnalyteName" => ReadProperty(compound?.Analyte?.AnalyteName, property),
            "IstdResult" => ResolveIstdResult(compound, property),
            "SmpKeySumGroup" => null,
            "SmpKey" => null,
            "Dose" => ResolveDose(batch, sample, property),
            _ => null,
        };
    }
    /// <summary>
    /// FilePath and FileSize come straight from BatchInfo, "Values" deliberately resolves to
    /// nothing, and every other name goes to FieldResolver.
    /// </summary>
    static object? ResolveBatch(Batch batch, string property) {
        return property switch {
            "FilePath" => batch.BatchInfo?.FilePath,
            "FileSize" => batch.BatchInfo?.FileSize,
            "Values" => null,
            _ => FieldResolver.GetBatchValue(batch, property),
        };
    }
    static Signal? ResolveSelectedSignal(Compound? compound) {
        return compound?.SelectedCandidate?.SelectedResult?.Signal;
    }
    /// <summary>
    /// Reads only from the first calibration level returned. An empty level list yields null.
    /// </summary>
    static object? ResolveFirstLevel(Compound? compound, string property) {
        if (compound is null) {
            return null;
        }
        var levels = BatchAccess.GetCalibrationLevels(compound);
        return levels.Count == 0 ? null : FieldResolver.GetLevelValue(compound, levels[0], property);
    }
    /// <summary>
    /// Matches the sample's effective dose name against non-deleted batch doses, ignoring case, and
    /// takes the first match. If nothing matches, ReadProperty receives null and returns null.
    /// </summary>
    static object? ResolveDose(Batch batch, Sample? sample, string property) {
        if (sample is null) {
            return null;
        }
        var doseName = Dose.GetEffectiveSampleDoseName(sample);
        if (string.IsNullOrWhiteSpace(doseName)) {
            return null;
        }
        var dose = batch.Doses.FirstOrDefault(item => !item.IsDeleted && string.Equals(item.Name, doseName, StringComparison.OrdinalIgnoreCase));
        return ReadProperty(dose, property);
    }
    /// <summary>
    /// First tries the internal standard's selected result through IstdResultView. If there is no
    /// result, the view lacks the property, or the read throws, it falls back to the "Result." path
    /// on the internal standard compound.
    /// </summary>
    static object? ResolveIstdResult(Compound? compound, string property) {
        if (compound is null) {
            return null;
        }
        var istdCompound = BatchAccess.FindIstdCompound(compound);
        var result = istdCompound?.SelectedCandidate?.SelectedResult;
        if (result is not null && ViewPropertyReader.TryRead(typeof(IstdResultView), result, property, out var value)) {
            return value;
        }
        return istdCompound is null ? null : FieldResolver.GetCompoundValue(istdCompound, "Result." + property);
    }
    static object? ReadProperty(object? target, string propertyName) {
        return target is null || string.IsNullOrWhiteSpace(propertyName) ? null : FieldResolver.ReadValue(target, propertyName);
    }
    /// <summary>
    /// Null and NaN both become empty text, so callers cannot tell them apart. Other infinities go
    /// through TryFormatNonFinite. Numbers use "G" in the current culture, so 1.5 shows as "1,5"
    /// under German settings. Booleans stay as fixed "True"/"False", byte arrays are hidden, and
    /// whitespace-only fallback text becomes empty.
    /// </summary>
    static string Format(object? value) {
        return value switch {
            null => string.Empty,
            double d when double.IsNaN(d) => string.Empty,
            double d when d.TryFormatNonFinite(out var s) => s,
            double d => d.ToString("G", CultureInfo.CurrentCulture),
            float f when float.IsNaN(f) => string.Empty,
            float f when f.TryFormatNonFinite(out var s) => s,
            float f => f.ToString("G", CultureInfo.CurrentCulture),
            decimal d => d.ToString("G", CultureInfo.CurrentCulture),
            DateTime dt => dt.ToString("g", CultureInfo.CurrentCulture),
            TimeSpan ts => ts.ToString(),
            bool flag => flag ? "True" : "False",
            Enum enumValue => enumValue.ToString(),
            byte[] => string.Empty,
            _ => Convert.ToString(value, CultureInfo.CurrentCulture) is { } text && !string.IsNullOrWhiteSpace(text) ? text : string.Empty,
        };
    }
}
static class ViewPropertyReader {
    /// <summary>
    /// Built once when the class first initialises, keyed by exact model runtime type.
    /// </summary>
    static readonly System.Collections.Frozen.FrozenDictionary<Type, Type> ViewTypeByModelType = BuildViewTypeByModelType();
    /// <summary>
    /// Each thread gets its own cache, so the reused views need no locking. It starts as null on
    /// every thread because a ThreadStatic initializer would run only once, which is why GetView
    /// creates the dictionary lazily.
    /// </summary>
    [ThreadStatic]
    static Dictionary<Type, IItemView>? _viewsByType;
    /// <summary>
    /// Lookup uses the exact runtime type, so a subclass of a mapped model that is not itself a key
    /// returns false.
    /// </summary>
    internal static bool TryRead(object model, string propertyName, out object? value) {
        value = null;
        return ViewTypeByModelType.TryGetValue(model.GetType(), out var viewType) && TryRead(viewType, model, propertyName, out value);
    }
    internal static bool TryRead(Type viewType, object model, string propertyName, out object? value) {
        value = null;
        if (model is null || string.IsNullOrWhiteSpace(propertyName)) {
            return false;
        }
        // Property names match without regard to case, and only public instance properties are
        // considered. Indexers are rejected below because GetValue would need arguments.
        var property = viewType.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
        if (property is null || !property.CanRead || property.GetIndexParameters().Length != 0) {
            return false;
        }
        try {
            // Loading the model into the shared view and reading from it happen together on one
            // thread, so another read cannot swap the item in between. Any exception from SetItem
            // or the getter is reported as false.
            var view = GetView(viewType);
            view.SetItem(model);
            value = property.GetValue(view);
            return true;
        }
        catch {
            value = null;
            return false;
        }
    }
    /// <summary>
    /// Creates each view through its parameterless constructor on first use per thread, then reuses
    /// that instance.
    /// </summary>
    static IItemView GetView(Type viewType) {
        _viewsByType ??= [];
        if (_viewsByType.TryGetValue(viewType, out var view)) {
            return view;
        }
        view = (IItemView)Activator.CreateInstance(viewType)!;
        _viewsByType[viewType] = view;
        return view;
    }
    /// <summary>
    /// Pairs source names from ReferenceNameDescriptions.ViewTypes with model types. Sources absent
    /// from the table below, such as "IstdResult", are skipped.
    /// </summary>
    static System.Collections.Frozen.FrozenDictionary<Type, Type> BuildViewTypeByModelType() {
        var modelTypesBySource = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase) {
            ["Sample"] = typeof(Sample),
            ["Peak"] = typeof(Peak),
            ["Result"] = typeof(Result),
            ["Analyte"] = typeof(Analyte),
            ["AnalyteName"] = typeof(AnalyteName),
            ["Qualified"] = typeof(Qualified),
            ["Qualifier"] = typeof(Qualifier),
            ["Level"] = typeof(Response),
            ["CalibrationSample"] = typeof(CalibrationSample),
            ["Batch"] = typeof(BatchFile),
            ["Candidate"] = typeof(Candidate),
            ["Compound"] = typeof(Compound),
            ["Channel"] = typeof(Channel),
            ["Signal"] = typeof(Signal),
            ["Quant"] = typeof(Quant),
            ["CalBracket"] = typeof(CalBracket),
            ["Integration"] = typeof(Integration),
            ["Method"] = typeof(Valrebex.Core.Models.Method.Method),
            ["Dose"] = typeof(Dose),
            ["DoseName"] = typeof(DoseName),
            ["SampleType"] = typeof(MethodSampleType),
            ["SampleGroup"] = typeof(SampleGroup),
            ["AnalyteGroup"] = typeof(AnalyteGroup),
            ["AnalyteType"] = typeof(MethodAnalyteType),
            ["AcqKeyName"] = typeof(AcqKeyName)
        };
        var viewBySource = new Dictionary<Type, Type>();
        foreach (var (source, viewType) in ReferenceNameDescriptions.ViewTypes) {
            if (modelTypesBySource.TryGetValue(source, out var modelType)) {
                // TryAdd keeps the first view found for a model type, so later sources sharing
                // that model do not replace it.
                viewBySource.TryAdd(modelType, viewType);
            }
        }
        // Default views for these four models apply only when the descriptions supplied none.
        viewBySource.TryAdd(typeof(Sample), typeof(SampleView));
        viewBySource.TryAdd(typeof(Result), typeof(ResultView));
        viewBySource.TryAdd(typeof(Peak), typeof(PeakView));
        viewBySource.TryAdd(typeof(BatchFile), typeof(BatchFileView));
        return viewBySource.ToFrozenDictionary();
    }
}
