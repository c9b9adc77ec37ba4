/*
 * Assigns lasting colors to dose, bracket and sample type keys. It keeps one map per kind in the
 * loaded batch's info values and a matching map in the application settings. Each resolve call
 * first fetches or creates the settings map. With no batch loaded, it reads and writes only that
 * map and saves settings. With a batch, the batch map is either seeded as a copy of the settings
 * map or has its entries copied into the settings map where a key is missing. New assignments go
 * into both maps, followed by a settings save and a delayed batch write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;
using InfoValues = Valrebex.Core.Models.BatchFile.InfoValues;

namespace Valrebex.WPF.Views.Utilities;

internal static class BatchPersistentColorMap
{
    /// <summary>
    /// The static lambdas pick the dose maps on the batch values and on the settings, so one
    /// ResolveColor body serves every palette-based kind.
    /// </summary>
    public static string ResolveDoseColor(string key, IReadOnlyList<string> palette)
    {
        return ResolveColor(
            key,
            palette,
            static values => values.DoseColorMap,
            static (values, map) => values.DoseColorMap = map,
            static settings => settings.GlobalDoseColorMap,
            static (settings, map) => settings.GlobalDoseColorMap = map);
    }

    /// <summary>
    /// Bracket maps are keyed by the index as text, so bracket 3 is stored under "3".
    /// </summary>
    public static string ResolveBracketColor(int bracketIndex, IReadOnlyList<string> palette)
    {
        return ResolveColor(
            bracketIndex.ToString(),
            palette,
            static values => values.BracketColorMap,
            static (values, map) => values.BracketColorMap = map,
            static settings => settings.GlobalBracketColorMap,
            static (settings, map) => settings.GlobalBracketColorMap = map);
    }

    /// <summary>
    /// Resolves a stable color for a sample type key, unified across all analytes in the batch.
    /// </summary>
    /// <param name="key">Normalized sample type marker key.</param>
    /// <param name="preferredColor">
    /// Color to use when the key is not yet mapped.
    /// </param>
    public static string ResolveSampleTypeColor(string key, string preferredColor)
    {
        // A blank key or color returns an empty string and touches neither map.
        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(preferredColor))
        {
            return string.Empty;
        }

        Dictionary<string, string> globalMap = EnsureGlobalMap(
            static settings => settings.GlobalSampleTypeColorMap,
            static (settings, map) => settings.GlobalSampleTypeColorMap = map);

        InfoValues batchValues = ApplicationContext.Batch?.BatchInfo?.Values;
        if (batchValues is null)
        {
            // With no batch, only the settings map is consulted, and an existing non-blank color
            // there wins over preferredColor.
            if (globalMap.TryGetValue(key, out string fallbackColor)
                && !string.IsNullOrWhiteSpace(fallbackColor))
            {
                return fallbackColor;
            }

            // TryAdd keeps an existing entry, so a key stored with a blank color keeps it and
            // nothing is saved, although preferredColor is still returned.
            if (globalMap.TryAdd(key, preferredColor))
            {
                PersistGlobalColorMaps();
            }

            return preferredColor;
        }

        // The first call for a batch starts its map as a case-insensitive copy of the settings
        // map, so earlier choices carry over.
        batchValues.SampleTypeColorMap ??= new Dictionary<string, string>(
            globalMap,
            System.StringComparer.OrdinalIgnoreCase);

        if (PromoteBatchMapToGlobal(batchValues.SampleTypeColorMap, globalMap))
        {
            PersistGlobalColorMaps();
        }

        if (batchValues.SampleTypeColorMap.TryGetValue(key, out string batchColor)
            && !string.IsNullOrWhiteSpace(batchColor))
        {
            return batchColor;
        }

        // The indexer also replaces a blank entry in the batch map, while the settings map below
        // only gains keys it lacks.
        batchValues.SampleTypeColorMap[key] = preferredColor;

        if (globalMap.TryAdd(key, preferredColor))
        {
            PersistGlobalColorMaps();
        }

        BatchUiNavigationService.SchedulePersistBatchInfoValues();
        return preferredColor;
    }

    private static string ResolveColor(
        string key,
        IReadOnlyList<string> palette,
        Func<InfoValues, Dictionary<string, string>> mapGetter,
        Action<InfoValues, Dictionary<string, string>> mapSetter,
        Func<Settings, Dictionary<string, string>> globalMapGetter,
        Action<Settings, Dictionary<string, string>> globalMapSetter)
    {
        // The empty-palette check also keeps the modulo below from dividing by zero.
        if (string.IsNullOrWhiteSpace(key) || palette.Count == 0) return string.Empty;

        Dictionary<string, string> globalMap = EnsureGlobalMap(globalMapGetter, globalMapSetter);
        InfoValues batchValues = ApplicationContext.Batch?.BatchInfo?.Values;

        if (batchValues is null)
        {
            if (globalMap.TryGetValue(key, out string fallback) && !string.IsNullOrWhiteSpace(fallback))
                return fallback;

            // Picks the first palette color no stored key uses, compared case-insensitively. If
            // every color is taken, it wraps by entry count: with palette [A, B, C] and three keys
            // already mapped, palette[3 % 3] gives A.
            HashSet<string> usedGlobal = new(globalMap.Values, StringComparer.OrdinalIgnoreCase);
            string chosenGlobal = palette.FirstOrDefault(c => !usedGlobal.Contains(c))
                ?? palette[Math.Abs(globalMap.Count) % palette.Count];
            globalMap[key] = chosenGlobal;
            PersistGlobalColorMaps();
            return chosenGlobal;
        }

        // A missing batch map is seeded from the settings map and stored through mapSetter so
        // later calls reuse it. Promotion is skipped then, since the copy adds nothing new.
        Dictionary<string, string> map = mapGetter(batchValues);
        if (map is null)
        {
            map = new Dictionary<string, string>(globalMap, StringComparer.OrdinalIgnoreCase);
            mapSetter(batchValues, map);
        }
        else if (PromoteBatchMapToGlobal(map, globalMap))
        {
            PersistGlobalColorMaps();
        }

        if (map.TryGetValue(key, out string color) && !string.IsNullOrWhiteSpace(color))
            return color;

        // Used colors are counted from the batch map alone, so a color held in the settings map by
        // a key absent from this batch can be picked again.
        HashSet<string> used = new(map.Values, StringComparer.OrdinalIgnoreCase);
        string chosen = palette.FirstOrDefault(c => !used.Contains(c))
            ?? palette[Math.Abs(map.Count) % palette.Count];
        map[key] = chosen;

        // The settings map keeps the first color a key ever got, so a later batch-only choice does
        // not replace it there.
        if (globalMap.TryAdd(key, chosen))
            PersistGlobalColorMaps();

        BatchUiNavigationService.SchedulePersistBatchInfoValues();
        return chosen;
    }

    private static Dictionary<string, string> EnsureGlobalMap(
        Func<Settings, Dictionary<string, string>> getter,
        Action<Settings, Dictionary<string, string>> setter)
    {
        // A newly created settings map is only stored here; it reaches disk when a later step
        // calls PersistGlobalColorMaps.
        Settings settings = AppSettings.Settings;
        Dictionary<string, string> map = getter(settings);
        if (map is not null) return map;

        map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        setter(settings, map);
        return map;
    }

    /// <summary>
    /// Copies batch entries with non-blank key and value into the settings map where the key is
    /// absent. It returns true if at least one was added, so callers save only on change.
    /// </summary>
    private static bool PromoteBatchMapToGlobal(
        Dictionary<string, string> batchMap,
        Dictionary<string, string> globalMap)
    {
        bool changed = false;
        foreach (KeyValuePair<string, string> kv in batchMap)
        {
            string k = kv.Key, v = kv.Value;
            if (!string.IsNullOrWhiteSpace(k) && !string.IsNullOrWhiteSpace(v)
                && globalMap.TryAdd(k, v))
                changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Flags the settings as changed before saving them.
    /// </summary>
    private static void PersistGlobalColorMaps()
    {
        AppSettings.Settings.SetSettingsChanged();
        AppSettings.Save();
    }
}
