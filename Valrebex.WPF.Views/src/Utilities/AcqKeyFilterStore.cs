/*
 * Stores acquisition-key filter check states in one JSON file under the active grid root, as a map
 * from method key to a map of filter id to checked flag. Loading returns an empty case-insensitive
 * dictionary when the key is blank, the file or entry is missing, or an exception is logged.
 * Saving reads the whole file, replaces only this method's entry and rewrites it, so other
 * methods' entries are kept.
 */
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Persisted acquisition-key filter check states, keyed by method path/name.
/// </summary>
internal static class AcqKeyFilterStore
{
  private const string _fileName = "AcqKeyFilters.json";

  private static readonly JsonSerializerOptions _jsonOptions = new()
  {
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
  };

  /// <summary>
  /// Each return path builds a new dictionary, so callers can change the result without touching
  /// the stored document.
  /// </summary>
  public static Dictionary<string, bool> LoadCheckedStates(string methodKey)
  {
    if (string.IsNullOrWhiteSpace(methodKey))
      return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    try
    {
      var path = GetFilePath();
      if (!File.Exists(path))
        return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

      var json = File.ReadAllText(path);
      var document = JsonSerializer.Deserialize<AcqKeyFilterDocument>(json, _jsonOptions);
      if (document?.Methods is null || !document.Methods.TryGetValue(methodKey, out var states) || states is null)
        return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

      // Copied into an OrdinalIgnoreCase dictionary so lookups by filter id ignore case, whatever
      // comparer deserialization gave the inner map.
      return new Dictionary<string, bool>(states, StringComparer.OrdinalIgnoreCase);
    }
    catch (Exception exception)
    {
      Logging.Exception(exception);
      return new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
    }
  }

  public static void SaveCheckedStates(string methodKey, IReadOnlyDictionary<string, bool> checkedStates)
  {
    if (string.IsNullOrWhiteSpace(methodKey))
      return;

    try
    {
      // File.WriteAllText does not create missing folders, so the directories must exist before
      // the write.
      WorkspaceLayoutPaths.EnsureDirectoriesExist();

      var path = GetFilePath();
      AcqKeyFilterDocument document;
      if (File.Exists(path))
      {
        var existingJson = File.ReadAllText(path);
        document = JsonSerializer.Deserialize<AcqKeyFilterDocument>(existingJson, _jsonOptions) ?? new AcqKeyFilterDocument();
      }
      else
      {
        document = new AcqKeyFilterDocument();
      }

      // Replaces the method's whole entry, so ids absent from checkedStates are dropped from the
      // file.
      document.Methods[methodKey] = checkedStates.ToDictionary(
        pair => pair.Key,
        pair => pair.Value,
        StringComparer.OrdinalIgnoreCase);

      var output = JsonSerializer.Serialize(document, _jsonOptions);
      File.WriteAllText(path, output);
    }
    catch (Exception exception)
    {
      Logging.Exception(exception);
    }
  }

  private static string GetFilePath()
    => Path.Combine(WorkspaceLayoutPaths.ActiveGridRoot, _fileName);

  private sealed class AcqKeyFilterDocument
  {
    public string SchemaVersion { get; set; } = "1";
    /// <summary>
    /// Outer keys are method keys; inner keys are filter ids mapped to their checked state.
    /// </summary>
    public Dictionary<string, Dictionary<string, bool>> Methods { get; set; } = new(StringComparer.OrdinalIgnoreCase);
  }
}
