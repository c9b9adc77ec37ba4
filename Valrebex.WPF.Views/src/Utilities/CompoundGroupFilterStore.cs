/*
 * Stores checked states (string to bool) per method key in one JSON file under
 * WorkspaceLayoutPaths.ActiveGridRoot. Loading reads the whole file, picks the entry for one
 * method, and returns a case-insensitive copy. Saving reads the existing document, replaces only
 * that method's entry so other methods' entries survive, and rewrites the file. Any exception in
 * either path is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views.Utilities;

internal static class CompoundGroupFilterStore
{
    private const string _fileName = "CompoundGroupFilters.json";
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static Dictionary<string, bool> LoadCheckedStates(string methodKey)
    {
        // A blank key returns an empty result without touching the disk.
        if (string.IsNullOrWhiteSpace(methodKey))
        {
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }

        try
        {
            var filePath = GetFilePath();
            if (!File.Exists(filePath))
            {
                return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            }

            var json = File.ReadAllText(filePath);
            // System.Text.Json assigns a new dictionary through the Methods setter, so the
            // ignore-case comparer from the initializer is not kept. As a result, method keys are
            // matched case-sensitively here.
            var document = JsonSerializer.Deserialize<CompoundGroupFilterDocument>(json, _jsonOptions);
            if (document?.Methods == null
                || !document.Methods.TryGetValue(methodKey, out var stored)
                || stored == null)
            {
                return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            }

            // Copies the stored entry with a case-insensitive comparer, so "Group A" is found by
            // "group a". Stored keys that differ only in case make this constructor throw, which
            // is caught below.
            return new Dictionary<string, bool>(stored, StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
            // Missing access, malformed JSON and duplicate-key failures all end here and read as
            // "no saved state".
            Logging.Exception(ex);
            return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }
    }

    public static void SaveCheckedStates(string methodKey, IReadOnlyDictionary<string, bool> checkedStates)
    {
        if (string.IsNullOrWhiteSpace(methodKey))
        {
            return;
        }

        try
        {
            WorkspaceLayoutPaths.EnsureDirectoriesExist();

            var filePath = GetFilePath();
            CompoundGroupFilterDocument document;
            if (File.Exists(filePath))
            {
                var json = File.ReadAllText(filePath);
                // A file containing the JSON literal null deserializes to null and is replaced by
                // an empty document.
                document = JsonSerializer.Deserialize<CompoundGroupFilterDocument>(json, _jsonOptions)
                           ?? new CompoundGroupFilterDocument();
            }
            else
            {
                document = new CompoundGroupFilterDocument();
            }

            // Copies the caller's states, so later changes to that dictionary are not saved. Keys
            // that differ only in case make ToDictionary throw, and the file is left unchanged.
            document.Methods[methodKey] = checkedStates.ToDictionary(
                pair => pair.Key,
                pair => pair.Value,
                StringComparer.OrdinalIgnoreCase);

            var updatedJson = JsonSerializer.Serialize(document, _jsonOptions);
            File.WriteAllText(filePath, updatedJson);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
        }
    }

    /// <summary>
    /// The path is recomputed on each call, so it follows whatever ActiveGridRoot is at that
    /// moment.
    /// </summary>
    private static string GetFilePath() => Path.Combine(
        WorkspaceLayoutPaths.ActiveGridRoot,
        _fileName);

    private sealed class CompoundGroupFilterDocument
    {
        public string SchemaVersion { get; set; } = "1";

        public Dictionary<string, Dictionary<string, bool>> Methods { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);
    }
}
