/*
 * Builds the six editable columns for method sample-extraction rules: Use, Target, Source, RegEx,
 * Value and SortOrder. Their setters ignore input they cannot parse, leaving the rule unchanged
 * rather than throwing. The grid-side helpers work from the list of visible column keys.
 * ApplyPerRowValueSourceLists finds the Value column's position and, for each extraction row, sets
 * that cell's dropdown to the names that ValueSuggestions gives for the row's Target.
 * IsTargetColumn reports whether a visible column index is the Target column. That index is the
 * point at which a Target change would make a row's Value suggestions stale.
 */
namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Per-MethodSampleExtraction field catalog for the methods grid.
///
/// Target and Source are fixed dropdowns; Value is a free-text output template.
/// Value offers method names as a freetext dropdown for Target=SampleType,
/// Target=AcqKey and Target=Dose.
/// </summary>
internal static class FastSampleExtractionCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The capacity matches the six columns listed.
        List<FastColumnDefinition> cols = new(6)
        {
            new FastColumnDefinition
            {
                // The Use setter goes through CoerceBool, so text such as "true" works as well as
                // a boxed bool.
                Key            = new FastFieldKey("MethodSampleExtraction", "Use"),
                Header         = "Use",
                Width          = 44,
                Tooltip        = "When off, this row is kept but not applied",
                IsEssential    = true,
                IsReadOnly     = false,
                EditableIndicator = true,
                ValueType      = typeof(bool),
                ContentAlignment = Fast.HAlign.Center,
                Getter         = r => ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).Use,
                Setter         = (r, v) => ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).Use = CoerceBool(v)
            },
            EnumCol(
                property:    "Target",
                header:      "Target",
                width:       110,
                description: "Add Samples column to fill",
                sourceList:  Valrebex.Core.MethodMatching.SampleExtractionMatching.TargetDisplays,
                getter:      r => Valrebex.Core.MethodMatching.SampleExtractionMatching.TargetDisplay(((Valrebex.Core.Models.Method.MethodSampleExtraction)r).Target),
                setter:      (r, v) =>
                {
                    // Null or unrecognised text fails TryParseTarget and leaves the existing
                    // Target untouched.
                    if (Valrebex.Core.MethodMatching.SampleExtractionMatching.TryParseTarget(v?.ToString(), out var t))
                        ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).Target = t;
                }),
            EnumCol(
                property:    "Source",
                header:      "Source",
                width:       140,
                description: "Sample-file field or method AcqKey the RegEx is applied to. RelativePath matches Sample.RelativePath (Rel Path). FileName is the name without extension.",
                sourceList:  Valrebex.Core.MethodMatching.SampleExtractionMatching.SourceDisplays,
                getter:      r => Valrebex.Core.MethodMatching.SampleExtractionMatching.SourceDisplay(((Valrebex.Core.Models.Method.MethodSampleExtraction)r).Source),
                setter:      (r, v) =>
                {
                    // Source follows the same rule: a failed parse leaves the existing Source
                    // unchanged.
                    if (Valrebex.Core.MethodMatching.SampleExtractionMatching.TryParseSource(v?.ToString(), out var s))
                        ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).Source = s;
                }),
            TextCol(
                property:    "RegEx",
                header:      "RegEx",
                width:       200,
                description: "Regular expression applied to the source. Parentheses create capturing groups ($1, $2, …). Empty copies the source (or Value as a constant)."),
            TextCol(
                property:    "Value",
                header:      "Value",
                width:       180,
                description: "Output template: $1, $2, … are replaced by capturing groups. Empty concatenates the matching groups. SampleType, AcqKey, and Dose offer method names as a freetext dropdown."),
            new FastColumnDefinition
            {
                Key       = new FastFieldKey("MethodSampleExtraction", "SortOrder"),
                Header    = "Order",
                Width     = 56,
                Tooltip   = "Rule order. Lower numbers run first.",
                IsEssential = true,
                IsReadOnly = false,
                EditableIndicator = true,
                ValueType = typeof(int),
                Getter    = r => ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).SortOrder,
                Setter    = (r, v) =>
                {
                    // A boxed int is stored as is. Any other non-null value is parsed from its
                    // string form, so "12" becomes 12. Null or text like "abc" leaves SortOrder as
                    // it was.
                    if (v is int i)
                        ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).SortOrder = i;
                    else if (v is not null && int.TryParse(v.ToString(), out int parsed))
                        ((Valrebex.Core.Models.Method.MethodSampleExtraction)r).SortOrder = parsed;
                }
            }
        };
        return cols;
    }

    /// <summary>
    /// The display strings are copied into a new List&lt;object&gt; when the column is built. Later
    /// changes to the source collection therefore do not reach this column.
    /// </summary>
    private static FastColumnDefinition EnumCol(
        string property, string header, double width, string description,
        IReadOnlyList<string> sourceList,
        Func<object, object?> getter, Action<object, object?> setter) => new()
        {
            Key               = new FastFieldKey("MethodSampleExtraction", property),
            Header            = header,
            Width             = width,
            Tooltip           = description,
            IsEssential       = true,
            IsReadOnly        = false,
            EditableIndicator = true,
            ValueType         = typeof(string),
            SourceList        = sourceList.Cast<object>().ToList(),
            Getter            = getter,
            Setter            = setter
        };

    /// <summary>
    /// RegEx and Value are plain string columns built only from key, header, width and description.
    /// </summary>
    private static FastColumnDefinition TextCol(string property, string header, double width, string description) => new()
    {
        Key               = new FastFieldKey("MethodSampleExtraction", property),
        Header            = header,
        Width             = width,
        Tooltip           = description,
        IsEssential       = true,
        IsReadOnly        = false,
        EditableIndicator = true,
        ValueType         = typeof(string)
    };

    /// <summary>
    /// A bool passes through. Other values are parsed from their string form, so "True" or "false"
    /// in any case is accepted, and null or any other text gives false.
    /// </summary>
    private static bool CoerceBool(object? value) => value switch
    {
        bool b   => b,
        _        => bool.TryParse(value?.ToString(), out var p) && p
    };

    /// <summary>
    /// Apply row-specific Value freetext-dropdown lists. Target=AcqKey uses method acq key names,
    /// Target=Dose method dose names and Target=SampleType method sample type names.
    /// </summary>
    public static void ApplyPerRowValueSourceLists(
        Fast.Grid.GridControl grid,
        IReadOnlyList<object> rows,
        IReadOnlyList<FastFieldKey> visibleKeys)
    {
        // The Value column's index among the visible keys is used directly as the grid column
        // index.
        int valueCol = FindValueColumn(visibleKeys);
        // Nothing happens when the Value column is hidden or no grid is given.
        if (valueCol < 0 || grid is null) return;

        Fast.Model.GridModel model = grid.Model;
        // EndUpdate sits in finally so the model's update bracket is always closed, even if a row
        // throws.
        model.BeginUpdate();
        try
        {
            // Taking the smaller count keeps the loop inside both the row list and the model's
            // rows. It assumes rows[i] is shown in model row i.
            int n = Math.Min(rows.Count, model.RowCount);
            for (int i = 0; i < n; i++)
            {
                // Rows that are not extraction rules are skipped, and their cells keep whatever
                // list they had.
                if (rows[i] is not Valrebex.Core.Models.Method.MethodSampleExtraction ex) continue;
                var list = ValueSuggestions(ex.Target);
                // Targets without suggestions assign null, replacing any list set for that cell
                // earlier.
                model.GetOrCreateCell(i, valueCol).SourceList = list;
            }
        }
        finally
        {
            model.EndUpdate();
        }
    }

    /// <summary>Freetext dropdown options for Value based on Target.</summary>
    public static IReadOnlyList<object>? ValueSuggestions(Valrebex.Core.Enums.SampleExtractionTarget target)
    {
        // Only SampleType, AcqKey and Dose have suggestion sources. Every other target gets an
        // empty array.
        IReadOnlyList<object> names = target switch
        {
            Valrebex.Core.Enums.SampleExtractionTarget.SampleType => MethodDropdownSourceLists.SampleTypeNames(),
            Valrebex.Core.Enums.SampleExtractionTarget.AcqKey     => MethodDropdownSourceLists.AcqKeyNames(),
            Valrebex.Core.Enums.SampleExtractionTarget.Dose        => MethodDropdownSourceLists.DoseNames(),
            _ => Array.Empty<object>()
        };
        // An empty list becomes null so that no empty dropdown is shown.
        return names.Count > 0 ? names : null;
    }

    /// <summary>
    /// A column counts only when both the property name and the source object name match exactly,
    /// by ordinal comparison.
    /// </summary>
    private static int FindValueColumn(IReadOnlyList<FastFieldKey> visibleKeys)
    {
        for (int i = 0; i < visibleKeys.Count; i++)
        {
            FastFieldKey key = visibleKeys[i];
            if (string.Equals(key.PropertyName, "Value", StringComparison.Ordinal) &&
                string.Equals(key.SourceObjectName, "MethodSampleExtraction", StringComparison.Ordinal))
                return i;
        }
        // A result of -1 means the Value column is not visible.
        return -1;
    }

    public static bool IsTargetColumn(IReadOnlyList<FastFieldKey> visibleKeys, int col)
    {
        // An index outside the visible range gives false instead of throwing.
        if (col < 0 || col >= visibleKeys.Count) return false;
        FastFieldKey key = visibleKeys[col];
        return string.Equals(key.PropertyName, "Target", StringComparison.Ordinal) &&
               string.Equals(key.SourceObjectName, "MethodSampleExtraction", StringComparison.Ordinal);
    }
}
