using Valrebex.Core.DataTypes;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.GridViewModels.Views.Run;

namespace Spreado.Design;

/// <summary>
/// The grid views whose columns make up the designer's Names list, keyed by the source name that
/// the Q.* functions and <see cref="ReferenceNameValueResolver"/> use, and the description of each
/// Source.Property pair.
/// </summary>
public static class ReferenceNameDescriptions
{
    /// <summary>
    /// Source name and view type, in list order. Only sources that the value resolver can read are
    /// listed; a model type that appears twice keeps its first view.
    /// </summary>
    public static IReadOnlyList<(string Source, Type ViewType)> ViewTypes { get; } =
    [
        ("Batch", typeof(BatchFileView)),
        ("Sample", typeof(SampleView)),
        ("Compound", typeof(CompoundView)),
        ("Analyte", typeof(AnalyteView)),
        ("AnalyteName", typeof(MethodAnalyteNameView)),
        ("Result", typeof(ResultView)),
        ("IstdResult", typeof(IstdResultView)),
        ("Peak", typeof(PeakView)),
        ("Signal", typeof(SignalView)),
        ("Channel", typeof(ChannelView)),
        ("Qualified", typeof(QualifiedView)),
        ("Qualifier", typeof(QualifierView)),
        ("Level", typeof(ResponseView)),
        ("CalBracket", typeof(CalBracketView)),
        ("Method", typeof(MethodView)),
        ("SmpKey", typeof(SmpKeyView)),
    ];

    /// <summary>
    /// Compares (Source, Property) pairs ignoring case in both parts: the comparer of the curated
    /// descriptions.
    /// </summary>
    public static IEqualityComparer<(string Source, string Property)> PropertyKey => ValrebexNameDescriptions.PropertyKeyComparer.Instance;

    public static IEnumerable<(string Source, Type ViewType)> EnumerateSpreadoViews() => ViewTypes;

    /// <summary>
    /// The curated summary wins, then the column's own tooltip, then the grid tooltip of the field;
    /// a pair with none of these gets an empty description.
    /// </summary>
    public static string Resolve(string source, string property, string? tooltip)
    {
        var summary = ValrebexNameDescriptions.GetSummary(source, property);
        if (!string.IsNullOrWhiteSpace(summary))
            return summary;

        if (!string.IsNullOrWhiteSpace(tooltip))
            return tooltip.Trim();

        return GridMetadata.GetTooltip(source, property) ?? string.Empty;
    }

    /// <summary>
    /// Columns of the listed views that show a model property under another name, keyed by model
    /// type and column name (ignoring case). Columns of the same name as their model property, and
    /// columns that compute their value, are not listed.
    /// </summary>
    private static readonly Dictionary<(Type ModelType, string Column), string> ModelPropertyByColumn =
        new(new ModelColumnComparer())
        {
            [(typeof(Compound), "CorrectedExpectedRetentionTime")] = nameof(Compound.Time),
            [(typeof(Analyte), "Type")] = nameof(Analyte.AnalyteType),
            [(typeof(Analyte), "TimeRef")] = nameof(Analyte.IsTimeReference),
            [(typeof(Analyte), "CorrWindow")] = nameof(Analyte.CorrelationWindow),
            [(typeof(Analyte), "UseHeight")] = nameof(Analyte.QuantitateByHeight),
            [(typeof(CalBracket), "R")] = nameof(CalBracket.CurveR),
            [(typeof(CalBracket), "R2")] = nameof(CalBracket.CurveR2),
            [(typeof(CalBracket), "MaxRelResidual")] = nameof(CalBracket.MaxRelativeResidual),
            [(typeof(CalBracket), "MaxRelResidualDose")] = nameof(CalBracket.MaxRelativeResidualDose),
            [(typeof(Method), "AreaThresholdDose")] = nameof(Method.AreaThresholdDoseName),
        };

    /// <summary>
    /// Maps a Names-list column of a model type to the model property it shows; false when the name
    /// is no such column.
    /// </summary>
    public static bool TryGetModelProperty(Type modelType, string column, out string modelProperty) =>
        ModelPropertyByColumn.TryGetValue((modelType, column), out modelProperty!);

    private sealed class ModelColumnComparer : IEqualityComparer<(Type ModelType, string Column)>
    {
        public bool Equals((Type ModelType, string Column) x, (Type ModelType, string Column) y) =>
            x.ModelType == y.ModelType && string.Equals(x.Column, y.Column, StringComparison.OrdinalIgnoreCase);

        public int GetHashCode((Type ModelType, string Column) obj) =>
            HashCode.Combine(obj.ModelType, StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Column ?? string.Empty));
    }
}
