/*
 * Converts grid column keys for repeating column families between per-slot instance keys and one
 * canonical template key per family. The families are Qn.Qualifier and Qn.Qualified sources,
 * Result qualifier signal columns, three band sources and the KeyReview super-cell.
 * ResolveQualifierSlotCount and CapQualifierSlots set how many qualifier slots to emit, from the
 * loaded method and the layout. Expand and ExpandLayoutKey turn a canonical key into instance
 * keys, preferring keys already in the catalog, and LimitRepeatingInstances then trims each
 * family. ApplyGroupMode and SharedSizeGroupKey group and align columns, and they rely on
 * TryGetRepeatingFamily and InstanceRankKey agreeing on family and instance. The class is static
 * and holds no mutable state.
 */
using System.Text.RegularExpressions;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Expands layout templates (Qualifier, Qualified) into one column per qualifier slot
/// (at least one slot).
/// Slot naming: Qn.Qualifier and Qn.Qualified for slot n (1-based).
/// </summary>
internal static partial class RepeatingFieldExpansion
{
    /// <summary>
    /// Qualifier and Qualified are the only base names that TryParseQnSource accepts after a Qn.
    /// prefix, so other Qn.X sources are not treated as qualifier instances there.
    /// </summary>
    public const string QualifierSource = "Qualifier";
    public const string QualifiedSource = "Qualified";
    public const string QuantDoseBandSource = "QuantDoseBand";
    /// <summary>
    /// "Use" is shared with QuantResponseBand, and "Conc" with CompoundConcBand. Every check
    /// compares the source name as well, so equal property values never collide.
    /// </summary>
    public const string QuantDoseUseProperty = "Use";
    public const string QuantDoseConcProperty = "Conc";
    public const string CompoundConcBandSource = "CompoundConcBand";
    public const string CompoundConcProperty = "Conc";
    public const string QuantResponseBandSource = "QuantResponseBand";
    public const string QuantResponseUseProperty = "Use";
    public const string QuantResponseRespProperty = "Resp";
    public const string KeyReviewSource = "KeyReview";
    public const string KeyReviewSuperCellProperty = "SuperCell";
    /// <summary>
    /// Single canonical key for every KeyReview super-cell column; its Identity also serves as that
    /// family's id in TryGetRepeatingFamily.
    /// </summary>
    public static FastFieldKey KeyReviewSuperCellCanonical { get; } = new("KeyReview", KeyReviewSuperCellProperty);
    public const string QualifierSignalProperty = "QualifierSignal";
    /// <summary>
    /// Fallback limit; NormalizeMaxRepeatingColumns maps null, zero and negative limits to this
    /// value.
    /// </summary>
    public const int DefaultMaxRepeatingColumns = 1000;
    public const int MinQualifierSlots = 1;

    /// <summary>
    /// Matches names such as Q3Signal, capturing "3", which TryParseQualifierSignalSlot turns into
    /// zero-based slot 2; the bare QualifierSignal name does not match.
    /// </summary>
    [GeneratedRegex(@"^Q(\d+)Signal$", RegexOptions.CultureInvariant)]
    private static partial Regex QualifierSignalRegex();

    /// <summary>
    /// Captures everything after the slot prefix, so "Q2.Qualified" yields "Qualified";
    /// TryParseQnSource then rejects any other base name.
    /// </summary>
    [GeneratedRegex(@"^Q\d+\.(.+)$", RegexOptions.CultureInvariant)]
    private static partial Regex QnSourceRegex();

    /// <summary>
    /// Reads only the slot number from the prefix, so "Q12.Qualifier" gives 12 without checking the
    /// rest of the source.
    /// </summary>
    [GeneratedRegex(@"^Q(\d+)\.", RegexOptions.CultureInvariant)]
    private static partial Regex QnSlotRegex();

    /// <summary>
    /// Matches D{n}.Q.{rest}, so "D0.Q.abc" captures 0 and "abc"; the rest may be empty.
    /// </summary>
    [GeneratedRegex(@"^D(\d+)\.Q\.(.*)$", RegexOptions.CultureInvariant)]
    private static partial Regex KeyReviewSuperCellColumnRegex();

    /// <summary>
    /// Resolves how many Qn signal columns to emit (max qualifiers across analytes/quants,
    /// default <see cref="MinQualifierSlots"/> when no method is loaded).
    /// </summary>
    public static int ResolveQualifierSlotCount(IBatch? batch = null, int? maxRepeatingColumns = null)
    {
        // With no batch passed in, the application's current batch is used.
        batch ??= ApplicationContext.Batch;
        var method = batch is null ? null : BatchMethod.GetMethod(batch);
        if (method is null)
            return MinQualifierSlots;

        // Deleted analytes, quants and qualifiers are skipped. If none remain, maxCount stays 0
        // and the clamp below raises it to MinQualifierSlots, so at least one slot is returned.
        var maxCount = 0;
        foreach (var analyte in method.AnalyteList.Where(a => !a.IsDeleted))
        {
            foreach (var quant in analyte.QuantList.Where(q => !q.IsDeleted))
            {
                var count = quant.QualifierList.Count(q => !q.IsDeleted);
                if (count > maxCount)
                    maxCount = count;
            }
        }

        // Example: the largest quant has 4 live qualifiers and the limit is null, so Clamp(4, 1,
        // 1000) gives 4; with a limit of 3 it gives 3. Normalization keeps the upper bound at 1 or
        // more, so Clamp's min never exceeds its max.
        return Math.Clamp(maxCount, MinQualifierSlots, NormalizeMaxRepeatingColumns(maxRepeatingColumns));
    }

    /// <summary>
    /// Qualifier signal column count for layout expansion and field catalog matching.
    /// Masked slots (index &gt;= layout MaxQualifiers) are omitted from expansion.
    /// </summary>
    public static int ResolveDisplayQualifierSlotCount(FastLayoutDocument? layout = null, IBatch? batch = null)
    {
        // The layout's limit feeds both the method slot count and the cap, so both steps use the
        // same ceiling.
        var maxRepeating = NormalizeMaxRepeatingColumns(layout?.Appearance?.MaxRepeatingColumns);
        var methodSlots = ResolveQualifierSlotCount(batch, maxRepeating);
        return CapQualifierSlots(methodSlots, layout, maxRepeating);
    }

    public static int CapQualifierSlots(int slots, FastLayoutDocument? layout, int maxRepeating)
    {
        // MaxQualifiers comes from the layout's qualifier signal chart column (see
        // ReadMaxQualifiers), not from the method.
        var maxQualifiers = FastFieldChartOptions.NormalizeMaxQualifiers(ReadMaxQualifiers(layout));
        var normalizedMax = NormalizeMaxRepeatingColumns(maxRepeating);
        // Example: method slots 5, layout MaxQualifiers 3 and limit 1000 give Min(5, 3) = 3,
        // clamped to 3. A slots value of 0 is still raised to 1.
        return Math.Clamp(Math.Min(slots, maxQualifiers), MinQualifierSlots, normalizedMax);
    }

    public static int ReadMaxQualifiers(FastLayoutDocument? layout)
    {
        // With no layout or no column list, the chart default applies.
        if (layout?.Columns is null)
            return FastFieldChartOptions.DefaultMaxQualifiers;

        foreach (var column in layout.Columns)
        {
            // Only the first column that has a chart and a qualifier signal property
            // (QualifierSignal or Q{n}Signal) is read; later such columns are ignored.
            if (column.Chart is null || !IsQualifierSignalProperty(column.PropertyName))
                continue;

            return FastFieldChartOptions.NormalizeMaxQualifiers(column.Chart.MaxQualifiers);
        }

        return FastFieldChartOptions.DefaultMaxQualifiers;
    }

    /// <summary>
    /// Any value of 1 or more passes unchanged, so 5 stays 5; null, 0 and -2 all become 1000.
    /// </summary>
    public static int NormalizeMaxRepeatingColumns(int? value)
        => value is null or < 1 ? DefaultMaxRepeatingColumns : value.Value;

    /// <summary>Maps any Qn.* key to canonical form (PascalCase Qn for UI groups and layout save).</summary>
    public static FastFieldKey ToCanonical(FastFieldKey key)
    {
        // Result.Q2Signal becomes Result.QualifierSignal. The Result check runs before the Qn
        // source parse, and the canonical form maps to itself.
        if (IsQualifierSignalProperty(key.PropertyName)
            && string.Equals(key.SourceObjectName, "Result", StringComparison.Ordinal))
            return new FastFieldKey("Result", QualifierSignalProperty);

        // Q3.Qualifier with property Area becomes Qualifier with Area; the property is kept as is.
        if (TryParseQnSource(key.SourceObjectName, out var baseSource))
            return new FastFieldKey(baseSource, key.PropertyName);

        // Use_x maps to Use and Conc_x maps to Conc. Other properties of this source fall through
        // unchanged, including bare Use and Conc, which are already canonical.
        if (string.Equals(key.SourceObjectName, QuantDoseBandSource, StringComparison.Ordinal))
        {
            if (key.PropertyName.StartsWith("Use_", StringComparison.Ordinal))
                return new FastFieldKey(QuantDoseBandSource, QuantDoseUseProperty);
            if (key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal))
                return new FastFieldKey(QuantDoseBandSource, QuantDoseConcProperty);
        }

        // Both the prefixed Conc_x and the bare Conc map to the single Conc template.
        if (string.Equals(key.SourceObjectName, CompoundConcBandSource, StringComparison.Ordinal))
        {
            if (key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal)
                || string.Equals(key.PropertyName, CompoundConcProperty, StringComparison.Ordinal))
                return new FastFieldKey(CompoundConcBandSource, CompoundConcProperty);
        }

        // Use_x and bare Use map to Use; Resp_x and bare Resp map to Resp.
        if (string.Equals(key.SourceObjectName, QuantResponseBandSource, StringComparison.Ordinal))
        {
            if (key.PropertyName.StartsWith("Use_", StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantResponseUseProperty, StringComparison.Ordinal))
                return new FastFieldKey(QuantResponseBandSource, QuantResponseUseProperty);
            if (key.PropertyName.StartsWith($"{QuantResponseRespProperty}_", StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantResponseRespProperty, StringComparison.Ordinal))
                return new FastFieldKey(QuantResponseBandSource, QuantResponseRespProperty);
        }

        // Every D{n}.Q.* super-cell column, and the canonical key itself, collapses to
        // KeyReview.SuperCell.
        if (IsKeyReviewSuperCellKey(key))
            return KeyReviewSuperCellCanonical;

        // Non-repeating keys come back unchanged. Every canonical form also maps to itself, so
        // applying ToCanonical twice gives the same result as applying it once.
        return key;
    }

    /// <summary>True when key is expanded/aggregate schema key (Qn.Q or KeyReview.SuperCell), not Qn_slot instance data.</summary>
    public static bool IsCanonicalTemplate(FastFieldKey key)
    {
        // Recognizes the templates ToCanonical produces. A bare Qualifier or Qualified source
        // counts as a template with any property name.
        if (string.Equals(key.SourceObjectName, "Result", StringComparison.Ordinal)
            && string.Equals(key.PropertyName, QualifierSignalProperty, StringComparison.Ordinal))
            return true;
        if (string.Equals(key.SourceObjectName, QualifierSource, StringComparison.Ordinal)
            || string.Equals(key.SourceObjectName, QualifiedSource, StringComparison.Ordinal))
            return true;
        if (string.Equals(key.SourceObjectName, QuantDoseBandSource, StringComparison.Ordinal)
            && (string.Equals(key.PropertyName, QuantDoseUseProperty, StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantDoseConcProperty, StringComparison.Ordinal)))
            return true;
        if (string.Equals(key.SourceObjectName, CompoundConcBandSource, StringComparison.Ordinal)
            && string.Equals(key.PropertyName, CompoundConcProperty, StringComparison.Ordinal))
            return true;
        if (string.Equals(key.SourceObjectName, QuantResponseBandSource, StringComparison.Ordinal)
            && (string.Equals(key.PropertyName, QuantResponseUseProperty, StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantResponseRespProperty, StringComparison.Ordinal)))
            return true;
        if (IsKeyReviewSuperCellCanonical(key))
            return true;
        return false;
    }

    /// <summary>Returns instance keys that canonicalize to the given canonical key.</summary>
    public static List<FastFieldKey> Expand(
        FastFieldKey canonical,
        IReadOnlyList<FastColumnDefinition> catalog,
        int? qualifierSlotCount = null,
        int? maxRepeatingColumns = null)
    {
        // Catalog keys whose canonical form equals the target are collected in catalog order
        // without duplicates. For Qualifier/Area, a catalog holding Q1.Qualifier/Area and
        // Q2.Qualifier/Area returns both. A catalog entry equal to the canonical key also matches,
        // because canonical keys map to themselves.
        var directMatches = catalog
            .Select(c => c.Key)
            .Where(k => ToCanonical(k).Equals(canonical))
            .Distinct()
            .ToList();

        if (directMatches.Count > 0)
            return directMatches;

        // Keys are synthesized only when the catalog yielded nothing.
        var maxRepeating = NormalizeMaxRepeatingColumns(maxRepeatingColumns);
        // An explicit qualifierSlotCount is used as given, without clamping. Otherwise the count
        // comes from the current batch, capped with no layout, so the default MaxQualifiers
        // applies.
        var slots = qualifierSlotCount ?? CapQualifierSlots(ResolveQualifierSlotCount(maxRepeatingColumns: maxRepeating), null, maxRepeating);
        // An explicit slot count of zero or less yields no columns.
        if (slots <= 0)
            return [];

        if (string.Equals(canonical.SourceObjectName, "Result", StringComparison.Ordinal)
            && string.Equals(canonical.PropertyName, QualifierSignalProperty, StringComparison.Ordinal))
        {
            // With 3 slots this yields Result.Q1Signal, Result.Q2Signal and Result.Q3Signal.
            return Enumerable.Range(1, slots)
                .Select(n => new FastFieldKey("Result", $"Q{n}Signal"))
                .ToList();
        }

        if (string.Equals(canonical.SourceObjectName, QualifierSource, StringComparison.Ordinal)
            || string.Equals(canonical.SourceObjectName, QualifiedSource, StringComparison.Ordinal))
        {
            // Qualified/Area with 2 slots yields Q1.Qualified/Area and Q2.Qualified/Area, keeping
            // the property.
            return Enumerable.Range(1, slots)
                .Select(n => new FastFieldKey($"Q{n}.{canonical.SourceObjectName}", canonical.PropertyName))
                .ToList();
        }

        // Super-cell columns are never synthesized; they come only from the catalog matches above.
        if (IsKeyReviewSuperCellCanonical(canonical))
            return [];

        // A non-template key returns as itself. Band templates such as QuantDoseBand/Use with no
        // catalog match fall through to an empty list.
        if (!IsCanonicalTemplate(canonical))
            return [canonical];

        return [];
    }

    public static List<FastFieldKey> ExpandLayoutKey(
        FastFieldKey key,
        IReadOnlyList<FastColumnDefinition> catalog,
        int? qualifierSlotCount = null,
        int? maxRepeatingColumns = null)
    {
        List<FastFieldKey> expanded;
        // Templates are expanded. A concrete key survives only if the catalog holds exactly that
        // key; otherwise the layout key is dropped.
        if (IsCanonicalTemplate(key))
        {
            expanded = Expand(key, catalog, qualifierSlotCount, maxRepeatingColumns);
        }
        else if (catalog.Any(c => c.Key.Equals(key)))
        {
            expanded = [key];
        }
        else
        {
            return [];
        }

        // Each family is trimmed to the repeating-column limit after expansion.
        return LimitRepeatingInstances(expanded, maxRepeatingColumns);
    }

    /// <summary>Keeps only the first N ranked instances per repeating family (rank from existing keys, no new slot names).</summary>
    public static List<FastFieldKey> LimitRepeatingInstances(IReadOnlyList<FastFieldKey> keys, int? maxRepeatingColumns)
    {
        var maxInstances = NormalizeMaxRepeatingColumns(maxRepeatingColumns);
        if (keys.Count == 0)
            return [];

        // Collects the distinct instance ranks of each family in first-seen order.
        // Q2.Qualifier/Area and Q2.Qualifier/Height share rank "Q2" and count as one instance.
        var instancesByFamily = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var key in keys)
        {
            if (!TryGetRepeatingFamily(key, out var familyId))
                continue;

            var rank = InstanceRankKey(key);
            if (!instancesByFamily.TryGetValue(familyId, out var ranks))
            {
                ranks = [];
                instancesByFamily[familyId] = ranks;
            }

            if (!ranks.Contains(rank, StringComparer.Ordinal))
                ranks.Add(rank);
        }

        // When no family exceeds the limit, a copy of the input is returned unchanged.
        if (instancesByFamily.Count == 0 || instancesByFamily.Values.All(list => list.Count <= maxInstances))
            return [.. keys];

        // The first maxInstances ranks by order of appearance are kept, not the lowest slot
        // numbers: with Q3, Q1, Q2 in that order and a limit of 2, Q3 and Q1 survive.
        var allowed = instancesByFamily.ToDictionary(
            kvp => kvp.Key,
            kvp => kvp.Value.Take(maxInstances).ToHashSet(StringComparer.Ordinal),
            StringComparer.Ordinal);

        return keys
            .Where(k =>
            {
                // Keys outside any family are always kept. The allowed lookup always finds the
                // family, since it was built from these same keys.
                if (!TryGetRepeatingFamily(k, out var familyId))
                    return true;

                return allowed[familyId].Contains(InstanceRankKey(k));
            })
            .ToList();
    }

    public static FastColumnDefinition AsCanonicalDefinition(FastColumnDefinition def)
    {
        var canonicalKey = ToCanonical(def.Key);
        var header = CanonicalHeader(canonicalKey, def.Header);
        // Returns the same instance when neither key nor header changes; otherwise it builds a
        // copy with the canonical key and header and copies the other listed members.
        if (canonicalKey.Equals(def.Key) && string.Equals(header, def.Header, StringComparison.Ordinal))
            return def;

        return new FastColumnDefinition
        {
            Key = canonicalKey,
            Title = def.Title,
            Header = header,
            ShortTitle = def.ShortTitle,
            CaptionKey = def.CaptionKey,
            Width = def.Width,
            FormatString = def.FormatString,
            Tooltip = def.Tooltip,
            IsReadOnly = def.IsReadOnly,
            EditableIndicator = def.EditableIndicator,
            IsEssential = def.IsEssential,
            ValueType = def.ValueType,
            ContentAlignment = def.ContentAlignment,
            SourceList = def.SourceList,
            Getter = def.Getter,
            Setter = def.Setter,
            ColorGetter = def.ColorGetter,
            IsReadOnlyForRow = def.IsReadOnlyForRow,
            HeaderRotation = def.HeaderRotation,
        };
    }

    /// <summary>
    /// A Qn-prefixed Qualifier or Qualified source returns its base name, any other source returns
    /// unchanged, and null returns "".
    /// </summary>
    public static string CanonicalSourceName(string? sourceObjectName)
            => TryParseQnSource(sourceObjectName, out var baseSource) ? baseSource : sourceObjectName ?? "";

    /// <summary>Reorders repeating instance columns: ByProperty = all instances per property; Slot = all properties per instance.</summary>
    public static List<FastFieldKey> ApplyGroupMode(IReadOnlyList<FastFieldKey> keys, string? groupMode)
    {
        if (keys.Count <= 1)
            return keys.ToList();

        // RepeatingColumnGroupModes.IsByProperty decides the grouping mode from the groupMode
        // string.
        var byProperty = RepeatingColumnGroupModes.IsByProperty(groupMode);
        var familyMembers = new Dictionary<string, List<FastFieldKey>>(StringComparer.Ordinal);
        // Records each family key's family for the second pass. A duplicated input key is added to
        // its family list once per occurrence.
        var familyByKey = new Dictionary<FastFieldKey, string>();

        foreach (var key in keys)
        {
            if (!TryGetRepeatingFamily(key, out var familyId))
                continue;

            if (!familyMembers.TryGetValue(familyId, out var list))
            {
                list = [];
                familyMembers[familyId] = list;
            }

            list.Add(key);
            familyByKey[key] = familyId;
        }

        if (familyMembers.Count == 0)
            return keys.ToList();

        var reordered = new List<FastFieldKey>(keys.Count);
        var emittedFamilies = new HashSet<string>(StringComparer.Ordinal);

        // Each family is emitted as one block at the position of its first member, and other keys
        // keep their relative order. [A, Q1.Qualifier/X, B, Q2.Qualifier/X] becomes [A,
        // Q1.Qualifier/X, Q2.Qualifier/X, B].
        foreach (var key in keys)
        {
            if (!familyByKey.TryGetValue(key, out var familyId))
            {
                reordered.Add(key);
                continue;
            }

            // Later members of a family already emitted are skipped, since the whole block was
            // added at the first member.
            if (!emittedFamilies.Add(familyId))
                continue;

            var members = familyMembers[familyId];
            reordered.AddRange(OrderFamily(members, byProperty));
        }

        return reordered;
    }

    /// <summary>Base source name for Qn.* sources (e.g. Qn.Qualifier → Qualifier).</summary>
    public static bool TryGetRepeatingFamily(FastFieldKey key, out string familyId)
    {
        familyId = "";
        // Family ids are "Result.QualifierSignal" for signal columns, "Qualifier" or "Qualified"
        // for Qn sources (two separate families), band source names, and the super-cell identity.
        // A bare Qualifier source without a Qn. prefix is not a family member.
        if (IsQualifierSignalProperty(key.PropertyName)
            && string.Equals(key.SourceObjectName, "Result", StringComparison.Ordinal))
        {
            familyId = $"Result.{QualifierSignalProperty}";
            return true;
        }

        if (TryParseQnSource(key.SourceObjectName, out var qualifierBase))
        {
            familyId = qualifierBase;
            return true;
        }

        if (string.Equals(key.SourceObjectName, QuantDoseBandSource, StringComparison.Ordinal)
            && (key.PropertyName.StartsWith("Use_", StringComparison.Ordinal)
                || key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantDoseUseProperty, StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantDoseConcProperty, StringComparison.Ordinal)))
        {
            familyId = QuantDoseBandSource;
            return true;
        }

        if (string.Equals(key.SourceObjectName, CompoundConcBandSource, StringComparison.Ordinal)
            && (key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal)
                || string.Equals(key.PropertyName, CompoundConcProperty, StringComparison.Ordinal)))
        {
            familyId = CompoundConcBandSource;
            return true;
        }

        if (string.Equals(key.SourceObjectName, QuantResponseBandSource, StringComparison.Ordinal)
            && (key.PropertyName.StartsWith("Use_", StringComparison.Ordinal)
                || key.PropertyName.StartsWith("Resp_", StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantResponseUseProperty, StringComparison.Ordinal)
                || string.Equals(key.PropertyName, QuantResponseRespProperty, StringComparison.Ordinal)))
        {
            familyId = QuantResponseBandSource;
            return true;
        }

        if (IsKeyReviewSuperCellKey(key))
        {
            familyId = KeyReviewSuperCellCanonical.Identity;
            return true;
        }

        return false;
    }

    /// <summary>Stable size-group key for repeating slot columns (aligned width in grid section).</summary>
    public static string? SharedSizeGroupKey(FastFieldKey key)
    {
        // Q2.Qualifier/Area gives "Qualifier.Area", the same for every slot, so all slot columns
        // of one property share a width group. Non-family keys return null.
        if (!TryGetRepeatingFamily(key, out var familyId))
            return null;

        var canonical = ToCanonical(key);
        return $"{familyId}.{canonical.PropertyName}";
    }

    private static List<FastFieldKey> OrderFamily(List<FastFieldKey> members, bool byProperty)
    {
        if (members.Count <= 1)
            return members;

        // Ranks follow first appearance within the members, not parsed slot numbers.
        var propertyRank = new Dictionary<string, int>(StringComparer.Ordinal);
        var instanceRank = new Dictionary<string, int>(StringComparer.Ordinal);
        var nextProperty = 0;
        var nextInstance = 0;

        foreach (var key in members)
        {
            var propertyKey = CanonicalPropertyRankKey(key);
            if (propertyRank.TryAdd(propertyKey, nextProperty))
                nextProperty++;

            var instanceKey = InstanceRankKey(key);
            if (instanceRank.TryAdd(instanceKey, nextInstance))
                nextInstance++;
        }

        // With members Q1/A, Q1/B, Q2/A, Q2/B, ByProperty yields Q1/A, Q2/A, Q1/B, Q2/B, while
        // slot mode keeps Q1/A, Q1/B, Q2/A, Q2/B. OrderBy is stable, so ties keep input order.
        IOrderedEnumerable<FastFieldKey> ordered = byProperty
            ? members
                .OrderBy(k => propertyRank[CanonicalPropertyRankKey(k)])
                .ThenBy(k => instanceRank[InstanceRankKey(k)])
            : members
                .OrderBy(k => instanceRank[InstanceRankKey(k)])
                .ThenBy(k => propertyRank[CanonicalPropertyRankKey(k)]);

        return ordered.ToList();
    }

    private static string CanonicalPropertyRankKey(FastFieldKey key)
    {
        // Uses the canonical property name, so Use_1 and Use_2 share the "Use" property rank.
        return ToCanonical(key).PropertyName;
    }

    private static string InstanceRankKey(FastFieldKey key)
    {
        if (IsQualifierSignalProperty(key.PropertyName)
            && string.Equals(key.SourceObjectName, "Result", StringComparison.Ordinal))
        {
            // The signal slot is zero-based, so +1 makes Q2Signal rank "Q2", the same as a Q2.
            // source. The bare QualifierSignal ranks as "Q".
            if (TryParseQualifierSignalSlot(key.PropertyName, out var signalSlot))
                return $"Q{signalSlot + 1}";
            return "Q";
        }

        if (TryParseQnSlot(key.SourceObjectName, out var slot))
            return $"Q{slot}";

        if (string.Equals(key.SourceObjectName, QuantDoseBandSource, StringComparison.Ordinal))
        {
            if (key.PropertyName.StartsWith("Use_", StringComparison.Ordinal))
                return key.PropertyName["Use_".Length..];
            if (key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal))
                return key.PropertyName["Conc_".Length..];
        }

        if (string.Equals(key.SourceObjectName, CompoundConcBandSource, StringComparison.Ordinal)
            && key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal))
        {
            return key.PropertyName["Conc_".Length..];
        }

        if (string.Equals(key.SourceObjectName, QuantResponseBandSource, StringComparison.Ordinal)
            && FastQuantResponseCatalog.TryParseBand(key.PropertyName, out var compare, out var idx, out _))
        {
            // Joins the parsed compare and index values with a tab, so Use and Resp columns that
            // parse to the same pair form one instance.
            return $"{compare}\t{idx}";
        }

        // Any other key, including super-cell columns, ranks as its own instance.
        return key.Identity;
    }

    private static bool TryParseQualifierSignalSlot(string propertyName, out int slot)
    {
        slot = -1;
        var match = QualifierSignalRegex().Match(propertyName);
        // Q0Signal is rejected, and so is a number too large for int, because int.TryParse fails
        // on it.
        if (!match.Success || !int.TryParse(match.Groups[1].Value, out var oneBased) || oneBased < 1)
            return false;

        slot = oneBased - 1;
        return true;
    }

    private static bool TryParseQnSlot(string? source, out int oneBasedSlot)
    {
        oneBasedSlot = 0;
        if (string.IsNullOrEmpty(source))
            return false;

        var match = QnSlotRegex().Match(source);
        // Slot 0, as in Q0.Qualifier, is rejected.
        if (!match.Success || !int.TryParse(match.Groups[1].Value, out oneBasedSlot) || oneBasedSlot < 1)
            return false;

        return true;
    }

    public static string CanonicalHeader(FastFieldKey canonical, string instanceHeader)
    {
        // Any key whose property is QualifierSignal gets the header "Qn", whatever its source.
        if (string.Equals(canonical.PropertyName, QualifierSignalProperty, StringComparison.Ordinal))
            return "Qn";
        if (string.Equals(canonical.SourceObjectName, QuantDoseBandSource, StringComparison.Ordinal)
            && string.Equals(canonical.PropertyName, QuantDoseUseProperty, StringComparison.Ordinal))
            return QuantDoseUseProperty;
        if (string.Equals(canonical.SourceObjectName, QuantDoseBandSource, StringComparison.Ordinal)
            && string.Equals(canonical.PropertyName, QuantDoseConcProperty, StringComparison.Ordinal))
            return QuantDoseConcProperty;
        if (string.Equals(canonical.SourceObjectName, CompoundConcBandSource, StringComparison.Ordinal)
            && string.Equals(canonical.PropertyName, CompoundConcProperty, StringComparison.Ordinal))
            return CompoundConcProperty;
        if (string.Equals(canonical.SourceObjectName, QuantResponseBandSource, StringComparison.Ordinal)
            && string.Equals(canonical.PropertyName, QuantResponseUseProperty, StringComparison.Ordinal))
            return QuantResponseUseProperty;
        if (string.Equals(canonical.SourceObjectName, QuantResponseBandSource, StringComparison.Ordinal)
            && string.Equals(canonical.PropertyName, QuantResponseRespProperty, StringComparison.Ordinal))
            return QuantResponseRespProperty;
        if (IsKeyReviewSuperCellCanonical(canonical))
            return KeyReviewSuperCellProperty;
        // Non-template keys keep the instance header, or the property name when that header is
        // null.
        return instanceHeader ?? canonical.PropertyName;
    }

    /// <summary>True when key is the KeyReview super-cell aggregate before per-slot expansion.</summary>
    public static bool IsKeyReviewSuperCellCanonical(FastFieldKey key) =>
        string.Equals(key.SourceObjectName, KeyReviewSource, StringComparison.Ordinal)
        && string.Equals(key.PropertyName, KeyReviewSuperCellProperty, StringComparison.Ordinal);

    /// <summary>True when key is canonical, D.Q.qnt, or layout-expanded D{n}.Q.{qnt} (data-bound).</summary>
    public static bool IsKeyReviewSuperCellKey(FastFieldKey key)
    {
        if (IsKeyReviewSuperCellCanonical(key))
            return true;
        // A null property name is matched as "", which the super-cell pattern cannot match.
        return string.Equals(key.SourceObjectName, KeyReviewSource, StringComparison.Ordinal)
               && KeyReviewSuperCellColumnRegex().IsMatch(key.PropertyName ?? "");
    }

    /// <summary>Parses KeyReview D{n}.Q.{qnt} property name (qnt key may be empty for D{n}.Q.).</summary>
    public static bool TryParseKeyReviewSuperCellColumn(FastFieldKey key, out int bandIndex, out string qntKey)
    {
        bandIndex = -1;
        qntKey = string.Empty;
        if (!string.Equals(key.SourceObjectName, KeyReviewSource, StringComparison.Ordinal))
            return false;

        var match = KeyReviewSuperCellColumnRegex().Match(key.PropertyName ?? "");
        // On any failure, qntKey stays empty.
        if (!match.Success || !int.TryParse(match.Groups[1].Value, out bandIndex) || bandIndex < 0)
            return false;

        qntKey = match.Groups[2].Value;
        return true;
    }

    public static bool IsQualifierSignalProperty(string? propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
            return false;
        if (string.Equals(propertyName, QualifierSignalProperty, StringComparison.Ordinal))
            return true;
        // The regex accepts Q0Signal here, although TryParseQualifierSignalSlot rejects that name.
        return QualifierSignalRegex().IsMatch(propertyName);
    }

    public static bool TryParseQnSource(string? source, out string baseSource)
    {
        baseSource = "";
        if (string.IsNullOrEmpty(source))
            return false;

        var match = QnSourceRegex().Match(source);
        if (!match.Success)
            return false;

        baseSource = match.Groups[1].Value;
        // "Q1.Other" matches the pattern but returns false, with baseSource still holding "Other".
        return baseSource is QualifierSource or QualifiedSource;
    }

    public static bool IsQualifierOrQualifiedSource(string? source)
        => string.Equals(source, QualifierSource, StringComparison.Ordinal)
           || string.Equals(source, QualifiedSource, StringComparison.Ordinal)
           || TryParseQnSource(source, out _);

    /// <summary>Maps Qualifier/Qualified (templates or Qn.* instances) to explicit Qn slot key.</summary>
    public static FastFieldKey ToQualifierSlotKey(FastFieldKey key, int slotZeroBased)
    {
        if (!IsQualifierOrQualifiedSource(key.SourceObjectName))
            return key;

        // A negative index is treated as 0. Slot 2 gives Q3.Qualifier, and an existing prefix is
        // replaced: Q5.Qualified with slot 0 becomes Q1.Qualified.
        var slot = Math.Max(0, slotZeroBased) + 1;
        var baseSource = TryParseQnSource(key.SourceObjectName, out var inner)
            ? inner
            : key.SourceObjectName;
        return new FastFieldKey($"Q{slot}.{baseSource}", key.PropertyName);
    }

    /// <summary>Returns 0-based qualifier slot index if the key source is Qn.Qualifier or Qn.Qualified.</summary>
    public static bool TryGetQualifierSlotIndex(FastFieldKey key, out int slotZeroBased)
    {
        slotZeroBased = -1;
        // Signal columns are checked first, so Result.Q2Signal gives 1. Bare
        // Result.QualifierSignal fails here and then fails the source parse, returning false with
        // -1.
        if (IsQualifierSignalProperty(key.PropertyName)
            && string.Equals(key.SourceObjectName, "Result", StringComparison.Ordinal)
            && TryParseQualifierSignalSlot(key.PropertyName, out slotZeroBased))
            return true;
        // The slot parse reads only the Qn. prefix, so any Qn.X source yields a slot, not just
        // Qualifier or Qualified.
        if (TryParseQnSlot(key.SourceObjectName, out var oneBased))
        {
            slotZeroBased = oneBased - 1;
            return true;
        }

        return false;
    }
}
