/*
 * Turns a dotted, case-insensitive path such as "PREV.ISTD.Peak.Area" into a value read from the
 * loaded batch model, starting from a batch, method, sample, compound or calibration response.
 * Each public entry point returns null for a null root or blank path, trims the path, then tries a
 * frozen table of whole known paths and short fast readers for one to three segments. Anything
 * else goes to Resolve, which walks every segment but the last through sample relations, compound
 * relations and semantic hops before reading the last segment as a property. Property reads no
 * table covers use shared per-type reflection caches, a name alias lookup and a view property
 * reader; the batch snapshot is read once per walk, with BatchAccess lookups used whenever it is
 * null or returns nothing.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Reflection;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Spreado.Data;

/// <summary>
/// Resolves a dotted property path against the loaded batch model.
/// Supports context navigation (ISTD, Q1–Qn, PREV, semantic hops) and caches path segments and properties per type.
/// </summary>
internal static class FieldResolver
{
    /// <summary>
    /// Resolve checks this only while navigating, and its loop covers every segment but the last,
    /// so a 25-segment path still resolves; a 26-segment path reaches index 24 and returns null.
    /// </summary>
    private const int MaxPathSegments = 24;

    /// <summary>
    /// Every table, segment comparison and property lookup in this class ignores case ordinally, so
    /// "peak.area" and "Peak.Area" hit the same entries.
    /// </summary>
    private static readonly StringComparer NameComparer = StringComparer.OrdinalIgnoreCase;

    /// <summary>
    /// Keyed case-insensitively, so a path differing only in case reuses the segment array split
    /// from whichever spelling was cached first; later comparisons ignore case anyway.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string[]> PathSegmentsCache = new(NameComparer);
    /// <summary>
    /// One TypePropertyCache per runtime type, built the first time any object of that type is read
    /// by name.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, TypePropertyCache> PropertyCache = new();

    /// <summary>
    /// Segments that count as handled by semantic navigation even when NavigateSemantic yields
    /// null, so the walk carries a null current (and ends with a null result) instead of falling
    /// through to a reflection read of a property with that name.
    /// </summary>
    private static readonly SearchValues<string> SemanticNullSegments = SearchValues.Create(
        ["SIGNAL", "PEAK", "SELECTEDCANDIDATE", "CANDIDATE", "QUALIFIED"],
        StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Segments that move the walk to another sample; TryNavigateSampleRelation tests membership
    /// here before parsing the segment into a SampleRelation.
    /// </summary>
    private static readonly SearchValues<string> SampleRelationSegments = SearchValues.Create(
        ["BLANK", "QC", "CALIBRATION", "PREV"],
        StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Segment names handled by TryNavigateCompoundRelation; they only apply when a compound is in
    /// context or the segment is Sample, and Peak here takes precedence over the semantic PEAK hop.
    /// </summary>
    private static readonly FrozenDictionary<string, CompoundRelation> CompoundRelations =
        new Dictionary<string, CompoundRelation>(NameComparer)
        {
            ["SAMPLE"] = CompoundRelation.Sample,
            ["ISTD"] = CompoundRelation.Istd,
            ["QUANT"] = CompoundRelation.Quant,
            ["METHOD"] = CompoundRelation.Method,
            ["CALBRACKET"] = CompoundRelation.CalBracket,
            ["ANALYTENAME"] = CompoundRelation.AnalyteName,
            ["LEVEL"] = CompoundRelation.Level,
            ["PEAK"] = CompoundRelation.Peak
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// Built once when the class is first used; each table maps a name, including short aliases, to
    /// a delegate that is tried before any reflection read.
    /// </summary>
    private static readonly FrozenDictionary<string, Func<Batch, object?>> KnownBatchPaths = BuildKnownBatchPaths();
    private static readonly FrozenDictionary<string, Func<Method, object?>> KnownMethodProperties = BuildKnownMethodProperties();
    private static readonly FrozenDictionary<string, Func<Sample, object?>> KnownSampleProperties = BuildKnownSampleProperties();
    private static readonly FrozenDictionary<string, Func<Result, object?>> KnownResultProperties = BuildKnownResultProperties();
    private static readonly FrozenDictionary<string, Func<Peak, object?>> KnownPeakProperties = BuildKnownPeakProperties();
    private static readonly FrozenDictionary<string, Func<Response, object?>> KnownLevelProperties = BuildKnownLevelProperties();
    private static readonly FrozenDictionary<string, Func<Compound, object?>> KnownCompoundPaths = BuildKnownCompoundPaths();

    /// <summary>
    /// Only whole names are matched here: the path is never split, so a dotted string is passed to
    /// the reflection read as one property name and usually yields null.
    /// </summary>
    public static object? GetBatchValue(Batch? batch, string? propertyPath)
    {
        if (batch == null || string.IsNullOrWhiteSpace(propertyPath))
        {
            return null;
        }

        // Trimming lets " Name " match table keys and keeps the path caches from holding padded
        // variants.
        propertyPath = propertyPath.Trim();

        if (KnownBatchPaths.TryGetValue(propertyPath, out var known))
        {
            return known(batch);
        }

        return GetCachedPropertyValue(batch, propertyPath);
    }

    /// <summary>
    /// Like GetBatchValue, a method path is one name: the known table first, then one reflection
    /// read, with no dotted navigation.
    /// </summary>
    public static object? GetMethodValue(Method? method, string? propertyPath)
    {
        if (method == null || string.IsNullOrWhiteSpace(propertyPath))
        {
            return null;
        }

        propertyPath = propertyPath.Trim();

        if (KnownMethodProperties.TryGetValue(propertyPath, out var known))
        {
            return known(method);
        }

        return GetCachedPropertyValue(method, propertyPath);
    }

    /// <summary>
    /// Single-segment paths go straight to the sample readers; longer paths are walked by Resolve
    /// with the sample as both root and sample context and no compound, so compound relations such
    /// as ISTD or Qn fail unless a hop first lands on a compound.
    /// </summary>
    public static object? GetSampleValue(Sample? sample, string? propertyPath)
    {
        if (sample == null || string.IsNullOrWhiteSpace(propertyPath))
        {
            return null;
        }

        propertyPath = propertyPath.Trim();

        if (TryGetSampleValueFast(sample, propertyPath, out var sampleValue))
        {
            return sampleValue;
        }

        return Resolve(sample, propertyPath, sample, null);
    }

    /// <summary>
    /// The order is: whole-path table (which holds dotted keys like "Peak.ManInt.Area" and Q1–Q9
    /// paths), then one- to three-segment fast readers, then Resolve with the compound's own sample
    /// as context.
    /// </summary>
    public static object? GetCompoundValue(Compound? compound, string? propertyPath)
    {
        if (compound == null || string.IsNullOrWhiteSpace(propertyPath))
        {
            return null;
        }

        propertyPath = propertyPath.Trim();

        if (KnownCompoundPaths.TryGetValue(propertyPath, out var known))
        {
            return known(compound);
        }

        // The fast readers return true with a null value when the head was recognized but its
        // target is missing, which stops the path here instead of sending it to Resolve.
        if (TryGetCompoundValueFast(compound, propertyPath, out var value))
        {
            return value;
        }

        return Resolve(compound, propertyPath, compound.Sample, compound);
    }

    /// <summary>
    /// The response is the root and must be present; the compound is optional and only supplies
    /// sample and compound context if Resolve is needed.
    /// </summary>
    public static object? GetLevelValue(Compound? compound, Response? response, string? propertyPath)
    {
        if (response == null || string.IsNullOrWhiteSpace(propertyPath))
        {
            return null;
        }

        propertyPath = propertyPath.Trim();

        if (TryGetLevelValueFast(response, propertyPath, out var levelValue))
        {
            return levelValue;
        }

        return Resolve(response, propertyPath, compound?.Sample, compound);
    }

    /// <summary>
    /// Walks a split path from root, keeping a current object plus the sample and compound in
    /// context; every failed hop yields null rather than throwing. Example from a compound,
    /// "PREV.ISTD.Peak.Area": PREV moves to the previous sample and the same analyte there, ISTD
    /// moves to that compound's internal standard, Peak takes its selected peak, and Area is read
    /// from the peak table.
    /// </summary>
    private static object? Resolve(
        object root,
        string propertyPath,
        Sample? sampleContext,
        Compound? compoundContext)
    {
        if (root == null)
        {
            return null;
        }

        // An all-dot path such as "." or ". ." splits to no segments and resolves to null.
        var segments = GetPathSegments(propertyPath);
        if (segments.Length == 0)
        {
            return null;
        }

        object current = root;
        // Context comes from the caller first, then from the root itself: a compound root provides
        // both compound and, through its Sample, the sample.
        var compound = compoundContext ?? (root as Compound);
        var sample = sampleContext ?? compound?.Sample ?? (root as Sample);
        // The original compound is kept fixed so sample relations can look up the same analyte on
        // a related sample even after later hops change compound.
        var anchorCompound = compound;
        // Read once so every segment of this path sees the same snapshot; it may be null, in which
        // case each lookup goes to BatchAccess directly.
        var snapshot = BatchAccess.CurrentSnapshot;

        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (i >= MaxPathSegments)
            {
                return null;
            }

            if (!TryNavigateSegment(segments[i], ref current, ref sample, ref compound, anchorCompound, snapshot))
            {
                return null;
            }
        }

        // The last segment is never navigated, so "ISTD.Peak" returns the peak object itself,
        // while "ISTD.Peak.Area" reads its area.
        return ReadFinalProperty(current, segments[^1]);
    }

    /// <summary>
    /// Only one-segment paths qualify; false sends the path on to Resolve.
    /// </summary>
    private static bool TryGetSampleValueFast(Sample sample, string propertyPath, out object? value)
    {
        value = null;
        var segments = GetPathSegments(propertyPath);
        if (segments.Length != 1)
        {
            return false;
        }

        return TryReadSampleProperty(sample, segments[0], out value);
    }

    /// <summary>
    /// Four or more segments return false and fall to Resolve; a false from a reader means the head
    /// or property was not recognized, a true with null means it was recognized but had nothing to
    /// read.
    /// </summary>
    private static bool TryGetCompoundValueFast(Compound compound, string propertyPath, out object? value)
    {
        value = null;
        var segments = GetPathSegments(propertyPath);

        return segments.Length switch
        {
            1 => TryReadCompoundProperty(compound, segments[0], out value),
            2 => TryReadCompoundTwoPartProperty(compound, segments[0], segments[1], out value),
            3 => TryReadCompoundThreePartProperty(compound, segments[0], segments[1], segments[2], out value),
            _ => false
        };
    }

    /// <summary>
    /// "Result.X" is read by reflection on the response itself and always reports success, so such
    /// paths never reach Resolve even when X does not exist.
    /// </summary>
    private static bool TryGetLevelValueFast(Response response, string propertyPath, out object? value)
    {
        value = null;
        var segments = GetPathSegments(propertyPath);

        if (segments.Length == 1)
        {
            return TryReadResponseProperty(response, segments[0], out value);
        }

        if (segments.Length == 2 && SegmentEquals(segments[0], "Result"))
        {
            value = GetCachedPropertyValue(response, segments[1]);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles "head.tail" paths relative to a compound. Recognized heads whose target is missing
    /// (no selected peak, no response, no ISTD, no qualifier slot) return true with null so Resolve
    /// is skipped; unrecognized heads return false.
    /// </summary>
    private static bool TryReadCompoundTwoPartProperty(Compound compound, string head, string tail, out object? value)
    {
        value = null;

        if (SegmentEquals(head, "Result"))
        {
            // With no selected result TryReadResultProperty returns false, so the path falls
            // through to Resolve instead of stopping here.
            return TryReadResultProperty(compound.SelectedCandidate?.SelectedResult, tail, out value);
        }

        if (SegmentEquals(head, nameof(Compound.Sample)))
        {
            return TryReadSampleProperty(compound.Sample, tail, out value);
        }

        if (SegmentEquals(head, nameof(Compound.Analyte)))
        {
            return TryReadAnalyteProperty(compound.Analyte, tail, out value);
        }

        if (SegmentEquals(head, "Peak"))
        {
            var peak = GetSelectedPeak(compound);
            if (peak == null)
            {
                return true;
            }

            return TryReadPeakProperty(peak, tail, out value);
        }

        if (SegmentEquals(head, "Level"))
        {
            // Unlike Resolve's Level hop, this asks BatchAccess directly without consulting the
            // snapshot.
            var response = BatchAccess.FindResponseForSample(compound);
            if (response == null)
            {
                return true;
            }

            return TryReadResponseProperty(response, tail, out value);
        }

        if (SegmentEquals(head, "ISTD"))
        {
            // "ISTD.Peak" returns the internal standard's selected peak object; other tails go
            // through TryReadCompoundProperty, so "ISTD.Concentration" reads the ISTD's selected
            // result.
            var istd = BatchAccess.FindIstdCompound(compound);
            if (istd == null)
            {
                return true;
            }

            if (SegmentEquals(tail, "Peak"))
            {
                value = GetSelectedPeak(istd);
                return true;
            }

            return TryReadCompoundProperty(istd, tail, out value);
        }

        // Qualifier heads are one-based: "Q2.Percent" reads slot index 1.
        if (TryParseQualifierIndex(head, out var qualifierIndex))
        {
            if (!BatchAccess.TryGetQualifierSlot(compound, qualifierIndex, out var slot))
            {
                return true;
            }

            if (SegmentEquals(tail, nameof(Peak)))
            {
                value = GetQualifiedPeak(slot);
                return true;
            }

            // An unknown tail on a found slot returns false, letting Resolve try the path.
            return GetCachedPropertyValue(slot, tail, out value);
        }

        if (SegmentEquals(head, nameof(Result.Signal)))
        {
            value = compound.SelectedCandidate?.SelectedResult?.Signal;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles "head.middle.tail" paths: Peak with an integration, ISTD delegating the remaining
    /// two segments, and Qn with Peak, Qualified or Qualifier in the middle.
    /// </summary>
    private static bool TryReadCompoundThreePartProperty(
        Compound compound, string head, string middle, string tail, out object? value)
    {
        value = null;

        if (SegmentEquals(head, "Peak"))
        {
            var peak = GetSelectedPeak(compound);
            if (peak == null)
            {
                return true;
            }

            // Example: "Peak.AutoInt.Area" reads Area from the selected peak's automatic
            // integration.
            return TryReadPeakIntegrationProperty(peak, middle, tail, out value);
        }

        if (SegmentEquals(head, "ISTD"))
        {
            var istd = BatchAccess.FindIstdCompound(compound);
            if (istd == null)
            {
                return true;
            }

            // "ISTD.Q1.Peak" is therefore read as "Q1.Peak" on the internal standard compound.
            return TryReadCompoundTwoPartProperty(istd, middle, tail, out value);
        }

        // Any head other than Peak, ISTD or Qn returns false so the path goes to Resolve.
        if (!TryParseQualifierIndex(head, out var qualifierIndex))
        {
            return false;
        }

        if (!BatchAccess.TryGetQualifierSlot(compound, qualifierIndex, out var slot))
        {
            return true;
        }

        if (SegmentEquals(middle, "Peak"))
        {
            var peak = GetQualifiedPeak(slot);
            if (peak == null)
            {
                return true;
            }

            return TryReadPeakProperty(peak, tail, out value);
        }

        // "Qn.Qualified.X" reads X from the slot itself, whereas "Qn.Qualifier.X" reads X from the
        // slot's Qualifier object.
        if (SegmentEquals(middle, nameof(Qualified)))
        {
            return GetCachedPropertyValue(slot, tail, out value);
        }

        if (SegmentEquals(middle, nameof(Qualified.Qualifier)))
        {
            var qualifier = slot.Qualifier;
            if (qualifier == null)
            {
                return true;
            }

            return GetCachedPropertyValue(qualifier, tail, out value);
        }

        return false;
    }

    /// <summary>
    /// Accepts the short segment names AutoInt and ManInt (via NormalizePropertySegment) as well as
    /// the full names.
    /// </summary>
    private static bool TryReadPeakIntegrationProperty(
        Peak peak, string integrationSegment, string propertyName, out object? value)
    {
        value = null;
        var normalized = NormalizePropertySegment(integrationSegment);

        var integration = normalized switch
        {
            "AutoIntegration" => peak.AutoIntegration,
            "ManualIntegration" => peak.ManualIntegration,
            _ => null
        };

        // Distinguishes a peak that lacks that integration (true, null value) from a middle
        // segment that names no integration at all (false, so Resolve tries).
        if (integration == null)
        {
            if (!IsIntegrationSegment(normalized))
            {
                return false;
            }

            return true;
        }

        // ActRt on an integration maps to its Time, matching the ActRt alias the peak table
        // applies to the current integration.
        if (SegmentEquals(propertyName, "ActRt"))
        {
            value = integration.Time;
            return true;
        }

        return GetCachedPropertyValue(integration, propertyName, out value);
    }

    private static bool IsIntegrationSegment(string normalized) =>
        string.Equals(normalized, "AutoIntegration", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(normalized, "ManualIntegration", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Concentration, FinalConcentration and Response are taken from the selected candidate's
    /// selected result rather than from same-named compound members; every other name is a
    /// reflection read on the compound.
    /// </summary>
    private static bool TryReadCompoundProperty(Compound compound, string propertyName, out object? value)
    {
        value = null;

        if (SegmentEquals(propertyName, nameof(Result.Concentration)))
        {
            value = compound.SelectedCandidate?.SelectedResult?.Concentration;
            return true;
        }

        if (SegmentEquals(propertyName, nameof(Result.FinalConcentration)))
        {
            value = compound.SelectedCandidate?.SelectedResult?.FinalConcentration;
            return true;
        }

        if (SegmentEquals(propertyName, nameof(Result.Response)))
        {
            value = compound.SelectedCandidate?.SelectedResult?.Response;
            return true;
        }

        return GetCachedPropertyValue(compound, propertyName, out value);
    }

    /// <summary>
    /// A null result reports failure so the caller can try another route: the two-part reader falls
    /// to Resolve and ReadFinalProperty moves on to its next type check.
    /// </summary>
    private static bool TryReadResultProperty(Result? result, string propertyName, out object? value)
    {
        value = null;
        if (result == null)
        {
            return false;
        }

        if (KnownResultProperties.TryGetValue(propertyName, out var known))
        {
            value = known(result);
            return true;
        }

        return GetCachedPropertyValue(result, propertyName, out value);
    }

    /// <summary>
    /// The known table covers short aliases such as "Dil" and "Serial" as well as member names;
    /// anything else is a reflection read.
    /// </summary>
    private static bool TryReadSampleProperty(Sample sample, string propertyName, out object? value)
    {
        if (KnownSampleProperties.TryGetValue(propertyName, out var known))
        {
            value = known(sample);
            return true;
        }

        return GetCachedPropertyValue(sample, propertyName, out value);
    }

    private static bool TryReadPeakProperty(Peak peak, string propertyName, out object? value)
    {
        if (KnownPeakProperties.TryGetValue(propertyName, out var known))
        {
            value = known(peak);
            return true;
        }

        return GetCachedPropertyValue(peak, propertyName, out value);
    }

    /// <summary>
    /// Analytes have no alias table, so only property names and ReferenceNameDescriptions aliases
    /// resolve.
    /// </summary>
    private static bool TryReadAnalyteProperty(Analyte description, string propertyName, out object? value) =>
        GetCachedPropertyValue(description, propertyName, out value);

    /// <summary>
    /// Short names like "Resp" and "CalType" come from the level table before reflection.
    /// </summary>
    private static bool TryReadResponseProperty(Response response, string propertyName, out object? value)
    {
        if (KnownLevelProperties.TryGetValue(propertyName, out var known))
        {
            value = known(response);
            return true;
        }

        return GetCachedPropertyValue(response, propertyName, out value);
    }

    /// <summary>
    /// Moves one segment along the path, trying in turn sample relations, compound relations, then
    /// semantic hops or a property read; the first that succeeds wins, and context is updated to
    /// match the object reached.
    /// </summary>
    private static bool TryNavigateSegment(
        string segment,
        ref object current,
        ref Sample? sample,
        ref Compound? compound,
        Compound? anchorCompound,
        BatchAccess.BatchSnapshot? snapshot)
    {
        // Falls back to the current compound or object so relation lookups still have an analyte
        // to match when Resolve was started without one.
        anchorCompound ??= compound ?? (current as Compound);

        if (sample != null && TryNavigateSampleRelation(segment, ref sample, ref compound, anchorCompound, snapshot))
        {
            // After a sample hop current becomes the same analyte's compound on the related
            // sample, or the sample itself if none was found; if no related sample exists, current
            // becomes null and the path resolves to null.
            current = (object?)compound ?? sample;
            return true;
        }

        // Compound relations run only when a compound is in context or the segment is Sample; with
        // no compound, Sample still resolves from the tracked sample. anchorCompound is no fallback
        // here, so after a sample hop that found no compound ISTD, Level or Qn read nothing.
        if (SegmentEquals(segment, nameof(Compound.Sample)) || compound != null)
        {
            var context = compound;
            if (TryNavigateCompoundRelation(segment, ref current, ref context, ref sample, snapshot))
            {
                compound = context;
                return true;
            }
        }

        // Reached when no relation applies; a false here ends the walk with null.
        if (!TryNavigateSemanticOrProperty(segment, ref current, ref sample, ref compound))
        {
            return false;
        }

        // Keeping sample and compound in step with the object reached lets later segments such as
        // ISTD or PREV apply to it.
        if (current is Compound c)
        {
            compound = c;
        }

        if (current is Sample s)
        {
            sample = s;
        }

        return true;
    }

    /// <summary>
    /// Semantic hops are tried before reflection so that names like Peak or Candidate follow the
    /// selected candidate rather than any same-named property.
    /// </summary>
    private static bool TryNavigateSemanticOrProperty(
        string segment,
        ref object current,
        ref Sample? sample,
        ref Compound? compound)
    {
        if (current == null)
        {
            return false;
        }

        var semantic = NavigateSemantic(current, segment);
        // A null from NavigateSemantic counts as a successful hop only for segments it owns;
        // otherwise the segment is read as a property.
        if (semantic != null || SemanticNavigationReturnedNull(current, segment))
        {
            // current may become null here; the next hop or ReadFinalProperty then turns that into
            // a null result.
            current = semantic!;
            return true;
        }

        // Normalizing first lets "AutoInt" read the AutoIntegration property by reflection.
        if (!TryReadPropertySegment(current, NormalizePropertySegment(segment), out var value))
        {
            return false;
        }

        current = value!;
        return true;
    }

    /// <summary>
    /// Maps semantic names to model hops: Signal from a Result, the selected candidate or Sample
    /// from a Compound, the selected peak from a compound, qualifier slot or result, and QUALIFIED
    /// only as a pass-through on a slot.
    /// </summary>
    private static object? NavigateSemantic(object current, string segment)
    {
        if (SegmentEquals(segment, nameof(Result.Signal)))
        {
            return NavigateSignal(current);
        }

        if (SegmentEquals(segment, "SELECTEDCANDIDATE") || SegmentEquals(segment, "CANDIDATE"))
        {
            return current is Compound c ? c.SelectedCandidate : null;
        }

        if (SegmentEquals(segment, nameof(Compound.Sample)))
        {
            return current is Compound c ? c.Sample : null;
        }

        if (SegmentEquals(segment, "PEAK"))
        {
            return GetSelectedPeak(current);
        }

        if (SegmentEquals(segment, "QUALIFIED") && current is Qualified slot)
        {
            return slot;
        }

        return null;
    }

    /// <summary>
    /// Sample counts as owned only on a Compound; on any other object it falls through to a
    /// reflection read of a Sample property.
    /// </summary>
    private static bool SemanticNavigationReturnedNull(object current, string segment)
    {
        if (SemanticNullSegments.Contains(segment))
        {
            return true;
        }

        return SegmentEquals(segment, nameof(Compound.Sample)) && current is Compound;
    }

    private static object? NavigateSignal(object? current) =>
        current is Result result ? result.Signal : null;

    private static bool TryReadPropertySegment(object current, string segment, out object? value) =>
        GetCachedPropertyValue(current, segment, out value);

    /// <summary>
    /// Moves the tracked sample to a related sample for BLANK, QC, CALIBRATION or PREV, passing the
    /// segment text to the snapshot lookup and then to BatchAccess if that gives nothing, and
    /// re-finds the anchor compound's analyte on the new sample. Returns true even when no related
    /// sample is found, leaving sample null.
    /// </summary>
    private static bool TryNavigateSampleRelation(
        string segment,
        ref Sample? sample,
        ref Compound? compound,
        Compound? compoundContext,
        BatchAccess.BatchSnapshot? snapshot)
    {
        if (sample == null || !SampleRelationSegments.Contains(segment))
        {
            return false;
        }

        var relation = ParseSampleRelation(segment);
        switch (relation)
        {
            case SampleRelation.Prev:
                sample = snapshot?.GetPreviousSample(sample, segment) ?? BatchAccess.GetPreviousSample(sample, segment);
                compound = ResolveCompoundOnSample(snapshot, sample, compoundContext);
                return true;
            case SampleRelation.Blank:
            case SampleRelation.Qc:
            case SampleRelation.Calibration:
                sample = snapshot?.GetPreviousSample(sample, segment) ?? BatchAccess.GetPreviousSample(sample, segment);
                compound = ResolveCompoundOnSample(snapshot, sample, compoundContext);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Finds the compound on the related sample that has the same analyte name as the compound
    /// context, keyed by the sample's relative file path.
    /// </summary>
    private static Compound? ResolveCompoundOnSample(
        BatchAccess.BatchSnapshot? snapshot,
        Sample sample,
        Compound? compoundContext)
    {
        // Without a related sample there is no compound to read; without a compound context or a
        // file path to key the lookup on, the caller's compound is kept unchanged.
        if (compoundContext == null || sample == null || string.IsNullOrWhiteSpace(sample.RelativeFilePath))
        {
            return sample == null ? null : compoundContext;
        }

        // Snapshot lookup first, then BatchAccess when the snapshot is absent or finds nothing; a
        // null result makes TryNavigateSegment use the sample as the current object.
        return snapshot?.TryFindCompound(sample.RelativeFilePath, compoundContext.Analyte.Name)
               ?? BatchAccess.FindCompound(sample.RelativeFilePath, compoundContext.Analyte.Name);
    }

    /// <summary>
    /// Applies a named relation to the compound in context; item receives the object reached,
    /// compound changes only on an ISTD hop, and sample is updated for Sample and Method hops. A
    /// false return lets TryNavigateSegment try semantic and property reads instead.
    /// </summary>
    private static bool TryNavigateCompoundRelation(
        string segment,
        ref object item,
        ref Compound? compound,
        ref Sample? sample,
        BatchAccess.BatchSnapshot? snapshot)
    {
        if (CompoundRelations.TryGetValue(segment, out var relation))
        {
            switch (relation)
            {
                case CompoundRelation.Sample:
                    // The tracked sample wins over the compound's own, so after a PREV hop
                    // "Sample" refers to the previous sample.
                    item = sample ?? compound?.Sample;
                    if (item is Sample navigated)
                    {
                        sample = navigated;
                    }

                    return item != null;
                case CompoundRelation.Istd:
                    if (compound == null)
                    {
                        return false;
                    }

                    // If no internal standard is found the hop fails and the whole path resolves
                    // to null.
                    compound = snapshot?.IstdCompoundByCompound.GetValueOrDefault(compound)
                               ?? BatchAccess.FindIstdCompound(compound);
                    item = compound!;
                    return compound != null;
                case CompoundRelation.Quant:
                    if (compound == null)
                    {
                        return false;
                    }

                    // The selected result's quant is preferred; otherwise the analyte's first
                    // quant not marked deleted, or nothing when the analyte is missing.
                    item = compound.SelectedCandidate?.SelectedResult?.Quant
                           ?? compound.Analyte?.QuantList.FirstOrDefault(q => !q.IsDeleted);
                    return item != null;
                case CompoundRelation.Method:
                    if (compound == null)
                    {
                        return false;
                    }

                    // The method comes from the tracked sample first; when there was none, the
                    // compound's sample becomes the tracked sample so later relations see it.
                    item = sample?.Method ?? compound.Sample?.Method;
                    if (item != null && sample == null)
                    {
                        sample = compound.Sample;
                    }

                    return item != null;
                case CompoundRelation.CalBracket:
                    if (compound == null)
                    {
                        return false;
                    }

                    item = BatchAccess.GetCalBracket(compound);
                    return item != null;
                case CompoundRelation.AnalyteName:
                    if (compound == null)
                    {
                        return false;
                    }

                    item = compound.Analyte?.AnalyteName;
                    return item != null;
                case CompoundRelation.Level:
                    if (compound == null)
                    {
                        return false;
                    }

                    // Always reports success, so a missing response leaves current null and the
                    // path resolves to null rather than trying a property named Level.
                    item = snapshot?.ResponseForSampleByCompound.GetValueOrDefault(compound)
                           ?? BatchAccess.FindResponseForSample(compound);
                    return true;
                // A qualifier slot gives its own signal's peak, a compound its selected peak, and
                // any other object goes through the object overload, which yields null for
                // anything but a Result.
                case CompoundRelation.Peak:
                    item = item switch
                    {
                        Qualified slot => GetQualifiedPeak(slot),
                        Compound c => GetSelectedPeak(c),
                        not null => GetSelectedPeak(item),
                        null => null
                    };

                    return true;
            }
        }

        // Qualifier segments need a compound; without one the segment is left to semantic and
        // property reads.
        if (compound == null)
        {
            return false;
        }

        // Example: "Q1" selects slot index 0 of the compound; a missing slot fails the hop.
        if (TryParseQualifierIndex(segment, out var qualifierIndex))
        {
            if (!BatchAccess.TryGetQualifierSlot(compound, qualifierIndex, out var slot))
            {
                return false;
            }

            item = slot;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the last segment from whatever object the walk ended on, using the typed readers and
    /// their alias tables where the type matches and a plain reflection read otherwise; a null item
    /// gives null.
    /// </summary>
    private static object? ReadFinalProperty(object item, string propertyName)
    {
        if (item == null)
        {
            return null;
        }

        // A final PEAK is answered as a hop, so "ISTD.Peak" returns the peak object rather than a
        // property named Peak.
        if (SegmentEquals(propertyName, "PEAK"))
        {
            return GetSelectedPeak(item);
        }

        if (item is Compound compound && TryReadCompoundProperty(compound, propertyName, out var compoundValue))
        {
            return compoundValue;
        }

        if (item is Sample sample && TryReadSampleProperty(sample, propertyName, out var sampleValue))
        {
            return sampleValue;
        }

        if (item is Result result && TryReadResultProperty(result, propertyName, out var resultValue))
        {
            return resultValue;
        }

        if (item is Peak peak && TryReadPeakProperty(peak, propertyName, out var peakValue))
        {
            return peakValue;
        }

        if (item is Response response && TryReadResponseProperty(response, propertyName, out var responseValue))
        {
            return responseValue;
        }

        // Reached for other types or when a typed reader found nothing, which makes a missing name
        // resolve to null.
        return GetCachedPropertyValue(item, propertyName);
    }

    /// <summary>
    /// A Result yields its compound's selected peak, which comes from that compound's selected
    /// result and signal rather than from this result's own signal.
    /// </summary>
    private static Peak? GetSelectedPeak(object? item) => item switch
    {
        Compound compound => GetSelectedPeak(compound),
        Qualified qualification => GetQualifiedPeak(qualification),
        Result result => GetSelectedPeak(result.Compound),
        _ => null
    };

    /// <summary>
    /// Finds a qualifier slot's peak by indexing a candidate with the slot's signal; the candidate
    /// is the selected one of the result's compound, or the result's own candidate when that is
    /// missing. Null when the slot has no signal or no candidate can be found.
    /// </summary>
    private static Peak? GetQualifiedPeak(Qualified qualification)
    {
        var signal = qualification.Signal;
        if (signal == null)
        {
            return null;
        }

        var candidate = qualification.Result?.Compound?.SelectedCandidate ?? qualification.Result?.Candidate;
        if (candidate == null)
        {
            return null;
        }

        return candidate[signal];
    }

    /// <summary>
    /// The selected peak is the selected candidate indexed by its selected result's signal; null
    /// when any of candidate, selected result or signal is missing.
    /// </summary>
    private static Peak? GetSelectedPeak(Compound compound)
    {
        var candidate = compound.SelectedCandidate;
        var selectedResult = candidate?.SelectedResult;
        if (selectedResult?.Signal == null)
        {
            return null;
        }

        return candidate![selectedResult.Signal];
    }

    /// <summary>
    /// Splits on dots, trimming each part and dropping parts that are empty or blank: " Peak . Area
    /// " gives ["Peak", "Area"] and "Q1..Peak" gives ["Q1", "Peak"].
    /// </summary>
    private static string[] GetPathSegments(string propertyPath) =>
        PathSegmentsCache.GetOrAdd(
            propertyPath,
            static path => path.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>
    /// Direct property read on an arbitrary object.
    /// </summary>
    internal static object? ReadValue(object? current, string? propertyName) =>
        GetCachedPropertyValue(current, propertyName);

    /// <summary>
    /// Collapses the not-found case to null, so callers cannot tell a missing property from one
    /// whose value is null.
    /// </summary>
    private static object? GetCachedPropertyValue(object? current, string? propertyName)
    {
        return GetCachedPropertyValue(current, propertyName, out var value) ? value : null;
    }

    /// <summary>
    /// Lookup order: public instance property by case-insensitive name, then a model name from
    /// ReferenceNameDescriptions, then Design.ViewPropertyReader. Exceptions from a property getter
    /// reach the caller wrapped by PropertyInfo.GetValue.
    /// </summary>
    private static bool GetCachedPropertyValue(object? current, string? propertyName, out object? value)
    {
        value = null;
        if (current == null || propertyName == null)
        {
            return false;
        }

        // GetOrAdd may build a cache more than once under contention, but only one is kept for the
        // type.
        var cache = PropertyCache.GetOrAdd(current.GetType(), static type => new TypePropertyCache(type));
        if (cache.TryGetProperty(propertyName, out var property))
        {
            value = property.GetValue(current);
            return true;
        }

        if (Design.ViewPropertyReader.TryRead(current, propertyName, out value))
        {
            return true;
        }

        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool SegmentEquals(string segment, string literal) =>
        string.Equals(segment, literal, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Parses "Q&lt;number&gt;" into a zero-based slot index: "Q3" gives 2 and "q10" gives 9, while
    /// "Q" alone and "QC" fail.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool TryParseQualifierIndex(string segment, out int qualifierIndex)
    {
        qualifierIndex = 0;
        if (segment.Length < 2 || segment[0] is not ('Q' or 'q'))
        {
            return false;
        }

        if (!int.TryParse(segment.AsSpan(1), out var humanIndex))
        {
            return false;
        }

        qualifierIndex = humanIndex - 1;
        return true;
    }

    /// <summary>
    /// Only the two integration aliases are rewritten; any other segment is returned unchanged, in
    /// its original case.
    /// </summary>
    private static string NormalizePropertySegment(string segment) =>
        segment.ToUpperInvariant() switch
        {
            "AUTOINT" => "AutoIntegration",
            "MANINT" => "ManualIntegration",
            _ => segment
        };

    /// <summary>
    /// A segment that is not one of the four relation names gives None, which the caller's switch
    /// treats as no hop.
    /// </summary>
    private static SampleRelation ParseSampleRelation(string segment)
    {
        if (segment.Length == 0)
        {
            return SampleRelation.None;
        }

        if (SegmentEquals(segment, "BLANK"))
        {
            return SampleRelation.Blank;
        }

        if (SegmentEquals(segment, "QC"))
        {
            return SampleRelation.Qc;
        }

        if (SegmentEquals(segment, "CALIBRATION"))
        {
            return SampleRelation.Calibration;
        }

        if (SegmentEquals(segment, "PREV"))
        {
            return SampleRelation.Prev;
        }

        return SampleRelation.None;
    }

    /// <summary>
    /// Batch paths are single names; most read the batch info and its values, and each returns null
    /// when BatchInfo is missing.
    /// </summary>
    private static FrozenDictionary<string, Func<Batch, object?>> BuildKnownBatchPaths() =>
        new Dictionary<string, Func<Batch, object?>>(NameComparer)
        {
            ["Name"] = batch => batch.BatchInfo?.Name,
            ["DataPath"] = batch => batch.BatchInfo?.DataPath,
            ["FilePath"] = batch => batch.BatchInfo?.FilePath,
            ["SampleCount"] = batch => batch.BatchInfo?.Values.SampleCount,
            ["Method"] = batch =>
            {
                // The method path stored in the batch values is preferred; otherwise the path of
                // the method found by BatchMethod.GetMethod is used, and either is formatted with
                // ForDisplay.
                var full = batch.BatchInfo?.Values.Method
                    ?? BatchMethod.GetMethod(batch)?.PathAndName;
                return Valrebex.Core.MethodMatching.MassHunterMethodPath.ForDisplay(full);
            },
            ["Comment"] = batch => batch.BatchInfo?.Values.Comment,
            ["LastUser"] = batch => batch.BatchInfo?.Values.SaveUser,
            ["LastSaved"] = batch => batch.BatchInfo?.Values.SaveTime,
            ["ProductVersion"] = batch => batch.BatchInfo?.Values.ProductVersion,
            ["BatchAreaSum"] = batch => batch.BatchInfo?.Values.AreaSum
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// Name gives the display name and Path the directory part of the display path;
    /// AreaThresholdDose reports "Lowest" when the lookup flags the dose name as the lowest dose,
    /// and a non-finite QValueConfirmationThreshold reads as null.
    /// </summary>
    private static FrozenDictionary<string, Func<Method, object?>> BuildKnownMethodProperties() =>
        new Dictionary<string, Func<Method, object?>>(NameComparer)
        {
            ["Name"] = method => Valrebex.Core.MethodMatching.MassHunterMethodPath.DisplayName(method.PathAndName),
            [nameof(Method.PathAndName)] = method => Valrebex.Core.MethodMatching.MassHunterMethodPath.ForDisplay(method.PathAndName),
            ["Path"] = method =>
                Path.GetDirectoryName(Valrebex.Core.MethodMatching.MassHunterMethodPath.ForDisplay(method.PathAndName)),
            [nameof(Method.MethodProvider)] = method => method.MethodProvider,
            [nameof(Method.CalibrationMode)] = method => method.CalibrationMode,
            [nameof(Method.BorrowFromAdjacentBracket)] = method => method.BorrowFromAdjacentBracket,
            [nameof(Method.AreaThresholdPercent)] = method => method.AreaThresholdPercent,
            ["AreaThresholdDose"] = method =>
                Valrebex.Core.MethodMatching.MethodAreaThresholdLookup.IsLowestDose(method.AreaThresholdDoseName)
                    ? "Lowest"
                    : method.AreaThresholdDoseName,
            [nameof(Method.AreaThresholdDoseName)] = method => method.AreaThresholdDoseName,
            [nameof(Method.QValueConfirmationThreshold)] = method =>
                double.IsFinite(method.QValueConfirmationThreshold) ? method.QValueConfirmationThreshold : null
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// Each sample member is reachable by a short alias and by its own name; an acquisition time
    /// equal to the type's default value reads as null.
    /// </summary>
    private static FrozenDictionary<string, Func<Sample, object?>> BuildKnownSampleProperties() =>
        new Dictionary<string, Func<Sample, object?>>(NameComparer)
        {
            ["Acquired"] = sample =>
                sample.AcqDateTime == default ? null : sample.AcqDateTime,
            [nameof(Sample.AcqDateTime)] = sample =>
                sample.AcqDateTime == default ? null : sample.AcqDateTime,
            ["SampleName"] = sample => sample.Name,
            [nameof(Sample.Name)] = sample => sample.Name,
            ["Type"] = sample => sample.SampleType,
            [nameof(Sample.SampleType)] = sample => sample.SampleType,
            ["RelativePath"] = sample => sample.RelativeFilePath,
            [nameof(Sample.RelativeFilePath)] = sample => sample.RelativeFilePath,
            ["SmpKey"] = sample => sample.EffectiveSmpKey,
            [nameof(Sample.EffectiveSmpKey)] = sample => sample.EffectiveSmpKey,
            ["Position"] = sample => sample.SamplePosition,
            [nameof(Sample.SamplePosition)] = sample => sample.SamplePosition,
            ["Instrument"] = sample => sample.InstrumentName,
            [nameof(Sample.InstrumentName)] = sample => sample.InstrumentName,
            ["Serial"] = sample => sample.InstrumentSerialNumber,
            [nameof(Sample.InstrumentSerialNumber)] = sample => sample.InstrumentSerialNumber,
            ["SerialLicensed"] = sample => sample.InstrumentSerialNumberLicensed,
            [nameof(Sample.InstrumentSerialNumberLicensed)] = sample => sample.InstrumentSerialNumberLicensed,
            ["Operator"] = sample => sample.OperatorName,
            [nameof(Sample.OperatorName)] = sample => sample.OperatorName,
            ["Info"] = sample => sample.Information,
            [nameof(Sample.Information)] = sample => sample.Information,
            [nameof(Sample.Overlay)] = sample => sample.Overlay,
            ["Dil"] = sample => sample.Dilution,
            [nameof(Sample.Dilution)] = sample => sample.Dilution,
            ["SampleRejected"] = sample => sample.IsRejected,
            [nameof(Sample.IsRejected)] = sample => sample.IsRejected,
            ["SampleApproved"] = sample => sample.IsApproved,
            [nameof(Sample.IsApproved)] = sample => sample.IsApproved,
            ["SampleReinject"] = sample => sample.IsReinject,
            [nameof(Sample.IsReinject)] = sample => sample.IsReinject,
            ["SampleRejectReason"] = sample => sample.RejectReason,
            [nameof(Sample.RejectReason)] = sample => sample.RejectReason,
            ["SampleReinjectReason"] = sample => sample.ReinjectReason,
            [nameof(Sample.ReinjectReason)] = sample => sample.ReinjectReason,
            ["SampleReinjectDilution"] = sample => sample.ReinjectDilution,
            [nameof(Sample.ReinjectDilution)] = sample => sample.ReinjectDilution,
            [nameof(Sample.Comment)] = sample => sample.Comment,
            [nameof(Sample.Matrix)] = sample => sample.Matrix,
            [nameof(Sample.SampleAmount)] = sample => sample.SampleAmount,
            [nameof(Sample.Groups)] = sample => sample.Groups,
            [nameof(Sample.DoseName)] = sample => sample.DoseName,
            [nameof(Sample.MethodSampleTypeName)] = sample => sample.MethodSampleTypeName
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// Besides member names, short aliases are accepted: "QC" is the sum of passed and failed
    /// qualifier counts, so 3 passed and 1 failed gives 4, while "QP" and "QF" give each count
    /// alone.
    /// </summary>
    private static FrozenDictionary<string, Func<Result, object?>> BuildKnownResultProperties() =>
        new Dictionary<string, Func<Result, object?>>(NameComparer)
        {
            [nameof(Result.Concentration)] = result => result.Concentration,
            [nameof(Result.FinalConcentration)] = result => result.FinalConcentration,
            [nameof(Result.Response)] = result => result.Response,
            [nameof(Result.Accuracy)] = result => result.Accuracy,
            ["Dose"] = result => result.DosedConcentration,
            [nameof(Result.DosedConcentration)] = result => result.DosedConcentration,
            ["RelDev"] = result => result.RelativeDeviation,
            [nameof(Result.RelativeDeviation)] = result => result.RelativeDeviation,
            ["ConcPos"] = result => result.ConcentrationPositive,
            [nameof(Result.ConcentrationPositive)] = result => result.ConcentrationPositive,
            [nameof(Result.QualifierMatch)] = result => result.QualifierMatch,
            ["QC"] = result => result.PassedQualified + result.FailedQualified,
            ["QP"] = result => result.PassedQualified,
            [nameof(Result.PassedQualified)] = result => result.PassedQualified,
            ["QF"] = result => result.FailedQualified,
            [nameof(Result.FailedQualified)] = result => result.FailedQualified,
            ["KeySelected"] = result => result.IsSelectedForSmpKey,
            [nameof(Result.IsSelectedForSmpKey)] = result => result.IsSelectedForSmpKey,
            ["KeyRejected"] = result => result.IsRejectedForSmpKey,
            [nameof(Result.IsRejectedForSmpKey)] = result => result.IsRejectedForSmpKey,
            ["ResultSelected"] = result => result.IsSelected,
            [nameof(Result.IsSelected)] = result => result.IsSelected,
            ["ResultRejected"] = result => result.IsRejected,
            [nameof(Result.IsRejected)] = result => result.IsRejected,
            ["ResultApproved"] = result => result.IsApproved,
            [nameof(Result.IsApproved)] = result => result.IsApproved,
            ["ResultReinject"] = result => result.IsReinject,
            [nameof(Result.IsReinject)] = result => result.IsReinject,
            ["ResultRejectReason"] = result => result.RejectReason,
            [nameof(Result.RejectReason)] = result => result.RejectReason,
            ["ResultReinjectDilution"] = result => result.ReinjectDilution,
            [nameof(Result.ReinjectDilution)] = result => result.ReinjectDilution,
            [nameof(Result.Comment)] = result => result.Comment,
            [nameof(Result.PassesIdentityCheck)] = result => result.PassesIdentityCheck,
            ["KeySource"] = result =>
            {
                // KeySource is null when the result cannot be auto-selected for the sample key,
                // "M" when manually selected for it, "A" when auto-selected, and null otherwise.
                if (result.IsIneligibleForSmpKeyAuto)
                {
                    return null;
                }

                return result.IsManualSelectedForSmpKey ? "M" :
                    result.AutoSelectedForSmpKey ? "A" : null;
            },
            ["ResultSource"] = result =>
            {
                // ResultSource is null for a rejected result, "M" for a manual selection, "A" for
                // any other selected result, and null when not selected.
                if (result.IsRejected)
                {
                    return null;
                }

                return result.IsManualSelected ? "M" :
                    result.IsSelected ? "A" : null;
            }
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// ActRt reads the current integration's time, unlike Time; PeakSelected and PeakRejected read
    /// as false when the peak has no candidate, and PeakSource follows the same null, "M", "A"
    /// pattern as ResultSource.
    /// </summary>
    private static FrozenDictionary<string, Func<Peak, object?>> BuildKnownPeakProperties() =>
        new Dictionary<string, Func<Peak, object?>>(NameComparer)
        {
            ["ActRt"] = peak => peak.CurrentIntegration?.Time,
            [nameof(Peak.Time)] = peak => peak.Time,
            [nameof(Peak.Area)] = peak => peak.Area,
            [nameof(Peak.Height)] = peak => peak.Height,
            [nameof(Peak.Response)] = peak => peak.Response,
            [nameof(Peak.MaxSignal)] = peak => peak.MaxSignal,
            [nameof(Peak.FwAt50)] = peak => peak.FwAt50,
            [nameof(Peak.FwAt5)] = peak => peak.FwAt5,
            [nameof(Peak.Symmetry)] = peak => peak.Symmetry,
            [nameof(Peak.BegX)] = peak => peak.BegX,
            [nameof(Peak.EndX)] = peak => peak.EndX,
            ["PeakSelected"] = peak => peak.Candidate?.IsSelected ?? false,
            ["PeakRejected"] = peak => peak.Candidate?.IsRejected ?? false,
            ["PeakSource"] = peak => peak.Candidate is { } c
                ? (c.IsRejected ? null
                   : c.IsManualSelected ? "M"
                   : c.IsAutoSelected ? "A"
                   : null)
                : null
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// Level reads map friendly names onto response members, for example "ResidualPercent" to
    /// RelativeResidual and "ActualConcentration" to BackCalculatedConcentration.
    /// </summary>
    private static FrozenDictionary<string, Func<Response, object?>> BuildKnownLevelProperties() =>
        new Dictionary<string, Func<Response, object?>>(NameComparer)
        {
            [nameof(Response.Concentration)] = response => response.Concentration,
            ["Resp"] = response => response.ResponseValue,
            [nameof(Response.ResponseValue)] = response => response.ResponseValue,
            ["ActualConcentration"] = response => response.BackCalculatedConcentration,
            [nameof(Response.BackCalculatedConcentration)] = response => response.BackCalculatedConcentration,
            ["ResidualPercent"] = response => response.RelativeResidual,
            [nameof(Response.RelativeResidual)] = response => response.RelativeResidual,
            ["File"] = response => response.RelativeFilePath,
            [nameof(Response.RelativeFilePath)] = response => response.RelativeFilePath,
            ["DoseName"] = response => response.SampleDoseName,
            [nameof(Response.SampleDoseName)] = response => response.SampleDoseName,
            ["Instrument"] = response => response.InstrumentName,
            [nameof(Response.InstrumentName)] = response => response.InstrumentName,
            ["Acquired"] = response => response.AcqDateTime,
            [nameof(Response.AcqDateTime)] = response => response.AcqDateTime,
            ["CalType"] = response => response.CalibrationType,
            [nameof(Response.CalibrationType)] = response => response.CalibrationType,
            [nameof(Response.Use)] = response => response.Use,
            [nameof(Response.Dilution)] = response => response.Dilution
        }.ToFrozenDictionary(NameComparer);

    /// <summary>
    /// Whole dotted paths are matched before any splitting, so common compound reads skip both the
    /// fast readers and Resolve; an IstdConcentration that is not finite reads as null.
    /// </summary>
    private static FrozenDictionary<string, Func<Compound, object?>> BuildKnownCompoundPaths()
    {
        var paths = new Dictionary<string, Func<Compound, object?>>(NameComparer)
        {
            [nameof(Result.Concentration)] = c => c.SelectedCandidate?.SelectedResult?.Concentration,
            [nameof(Result.FinalConcentration)] = c => c.SelectedCandidate?.SelectedResult?.FinalConcentration,
            [nameof(Result.Response)] = c => c.SelectedCandidate?.SelectedResult?.Response,
            ["Result.Concentration"] = c => c.SelectedCandidate?.SelectedResult?.Concentration,
            ["Result.FinalConcentration"] = c => c.SelectedCandidate?.SelectedResult?.FinalConcentration,
            ["Result.Response"] = c => c.SelectedCandidate?.SelectedResult?.Response,
            ["Result.Accuracy"] = c => c.SelectedCandidate?.SelectedResult?.Accuracy,
            ["Result.QualifierMatch"] = c => c.SelectedCandidate?.SelectedResult?.QualifierMatch,
            ["Analyte.Name"] = c => c.Analyte?.Name,
            [nameof(Compound.Approved)] = c => c.Approved,
            [nameof(Compound.IstdConcentration)] = c =>
                double.IsFinite(c.IstdConcentration) ? c.IstdConcentration : null,
            ["Sample.SampleName"] = c => c.Sample?.Name,
            ["Sample.Name"] = c => c.Sample?.Name,
            ["Sample.Type"] = c => c.Sample?.SampleType,
            ["Sample.RelativePath"] = c => c.Sample?.RelativeFilePath,
            ["Sample.Acquired"] = c => c.Sample?.AcqDateTime is { } t && t != default ? t : null,
            ["Peak.ActRt"] = c => GetSelectedPeak(c)?.CurrentIntegration?.Time,
            ["Peak.Area"] = c => GetSelectedPeak(c)?.Area,
            ["Peak.Height"] = c => GetSelectedPeak(c)?.Height,
            ["Peak.Response"] = c => GetSelectedPeak(c)?.Response,
            ["Peak.Time"] = c => GetSelectedPeak(c)?.Time,
            ["Peak.AutoInt.Area"] = c => GetSelectedPeak(c)?.AutoIntegration?.Area,
            ["Peak.AutoInt.Time"] = c => GetSelectedPeak(c)?.AutoIntegration?.Time,
            ["Peak.ManInt.Area"] = c => GetSelectedPeak(c)?.ManualIntegration?.Area,
            ["Peak.ManInt.Time"] = c => GetSelectedPeak(c)?.ManualIntegration?.Time,
            ["Level.Concentration"] = c => BatchAccess.FindResponseForSample(c)?.Concentration,
            ["Level.Resp"] = c => BatchAccess.FindResponseForSample(c)?.ResponseValue
        };

        // Generates qualifier paths for Q1 to Q9 only; Q10 and above are handled by the fast
        // readers or Resolve. ActualPercent and Qualified.Percent read the same slot Percent as
        // Percent.
        for (var humanIndex = 1; humanIndex <= 9; humanIndex++)
        {
            // The for-loop variable is shared by all iterations, so each closure captures this
            // per-iteration copy; without it every lambda would see the final loop value of 10 and
            // read slot 9.
            var qualifierIndex = humanIndex - 1;
            paths[$"Q{humanIndex}.Percent"] = c => GetQualifier(c, qualifierIndex)?.Percent;
            paths[$"Q{humanIndex}.ActualPercent"] = c => GetQualifier(c, qualifierIndex)?.Percent;
            paths[$"Q{humanIndex}.PercentDeviation"] = c => GetQualifier(c, qualifierIndex)?.PercentDeviation;
            paths[$"Q{humanIndex}.CoelutionScore"] = c => GetQualifier(c, qualifierIndex)?.CoelutionScore;
            paths[$"Q{humanIndex}.ReviewPercent"] = c => GetQualifier(c, qualifierIndex)?.ReviewPercent;
            paths[$"Q{humanIndex}.Peak.Area"] = c => PeakOfQualifier(c, qualifierIndex)?.Area;
            paths[$"Q{humanIndex}.Peak.ActRt"] =
                c => PeakOfQualifier(c, qualifierIndex)?.CurrentIntegration?.Time;
            paths[$"Q{humanIndex}.Peak.AutoInt.Area"] = c =>
                PeakOfQualifier(c, qualifierIndex)?.AutoIntegration?.Area;
            paths[$"Q{humanIndex}.Qualified.Percent"] = c => GetQualifier(c, qualifierIndex)?.Percent;
            paths[$"Q{humanIndex}.Qualifier.Percent"] = c =>
                GetQualifier(c, qualifierIndex)?.Qualifier?.Percent;
        }

        return paths.ToFrozenDictionary(NameComparer);
    }

    /// <summary>
    /// Slot indexes are zero-based here; callers pass the human number minus one.
    /// </summary>
    private static Qualified? GetQualifier(Compound compound, int qualifierIndex) =>
        BatchAccess.TryGetQualifierSlot(compound, qualifierIndex, out var slot) ? slot : null;

    /// <summary>
    /// Null when the slot is missing; otherwise the slot's peak as found by GetQualifiedPeak.
    /// </summary>
    private static Peak? PeakOfQualifier(Compound compound, int qualifierIndex)
    {
        var slot = GetQualifier(compound, qualifierIndex);
        return slot == null ? null : GetQualifiedPeak(slot);
    }

    /// <summary>
    /// Maps a type's public instance property names, ignoring case, to their PropertyInfo, with a
    /// second chance through model name aliases.
    /// </summary>
    private sealed class TypePropertyCache
    {
        private readonly Type _type;
        private readonly FrozenDictionary<string, PropertyInfo> _properties;

        internal TypePropertyCache(Type type)
        {
            _type = type;
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var lookup = new Dictionary<string, PropertyInfo>(properties.Length, NameComparer);

            foreach (var property in properties)
            {
                // TryAdd keeps the first of any names that collide when case is ignored, so
                // building the map never throws on duplicates.
                lookup.TryAdd(property.Name, property);
            }

            _properties = lookup.ToFrozenDictionary(NameComparer);
        }

        internal bool TryGetProperty(string propertyName, out PropertyInfo property)
        {
            if (_properties.TryGetValue(propertyName, out property!))
            {
                return true;
            }

            // A name not found directly may be an alias that ReferenceNameDescriptions maps to a
            // model property of this type, which is then looked up.
            if (Design.ReferenceNameDescriptions.TryGetModelProperty(_type, propertyName, out var modelName)
                && _properties.TryGetValue(modelName, out property!))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Kinds of sample hop; None covers any segment that is not a relation name.
    /// </summary>
    private enum SampleRelation
    {
        None,
        Blank,
        Qc,
        Calibration,
        Prev
    }

    /// <summary>
    /// Kinds of compound hop, one per key in CompoundRelations.
    /// </summary>
    private enum CompoundRelation
    {
        Sample,
        Istd,
        Quant,
        Method,
        CalBracket,
        AnalyteName,
        Level,
        Peak
    }
}
