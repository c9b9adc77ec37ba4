/*
 * Saves and restores per-report view state, meaning the last active worksheet name and an optional
 * root workbook name, as an indented camelCase JSON file whose name comes from the view user name
 * under the active workspace root. TryLoad is the single reader, and both save paths call it first
 * so that writing one field keeps the other. File and parse failures are logged and turned into
 * false or a silent return instead of being thrown. TryApplyActiveSheet feeds the loaded sheet
 * name into TryActivateSheet, which matches names without regard to case.
 */
namespace Valrebex.WPF.Views.Report.View;

using System;
using System.IO;
using System.Linq;
using System.Text.Json;

using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;

using GrapeCity.Spreadsheet;

/// <summary>
/// Persists per-report view state (active worksheet tab) next to layouts in the workspace
/// active directory.
/// </summary>
internal static class ReportViewStateStore {
    /// <summary>
    /// These options are shared by reading and writing; comments and trailing commas are accepted
    /// on read, so a hand-edited file still parses.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new() {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    internal sealed class ReportViewStateDocument {
        /// <summary>Last-selected spreadsheet worksheet name.</summary>
        public string? ActiveSheetName { get; set; }

        /// <summary>
        /// Last-selected root workbook when the report hosts multiple root-level .gc files.
        /// Null for single-workbook reports.
        /// </summary>
        public string? ActiveWorkbookName { get; set; }
    }

    /// <summary>
    /// For example, viewUserName "Sales" maps to "Sales-ReportSpreadView.json" in the workspace
    /// root, and ClearAll matches on this same suffix.
    /// </summary>
    public static string GetJsonPath(string viewUserName) {
        return Path.Combine(WorkspaceLayoutPaths.ActiveWorkspaceRoot, $"{viewUserName}-ReportSpreadView.json");
    }

    public static bool TryLoad(string viewUserName, out ReportViewStateDocument? document) {
        // document stays null on every false return, so callers may test either the result or the
        // document.
        document = null;
        if (string.IsNullOrWhiteSpace(viewUserName)) {
            return false;
        }

        string path = GetJsonPath(viewUserName);
        if (!File.Exists(path)) {
            return false;
        }

        try {
            string json = File.ReadAllText(path);
            document = JsonSerializer.Deserialize<ReportViewStateDocument>(json, _jsonOptions);
            // A file holding the JSON literal null deserializes to null and counts as a failed
            // load.
            return document != null;
        }
        catch (Exception ex) {
            // Read errors and malformed JSON end up here alike, and the caller only sees false.
            Logging.Exception(ex);
            return false;
        }
    }

    public static void SaveActiveSheetName(string viewUserName, string? activeSheetName, string? activeWorkbookName = null) {
        if (string.IsNullOrWhiteSpace(viewUserName)) {
            return;
        }

        try {
            Directory.CreateDirectory(WorkspaceLayoutPaths.ActiveWorkspaceRoot);
            // The return value is ignored; on a missing or unreadable file existing stays null, so
            // the workbook name falls back to null.
            TryLoad(viewUserName, out ReportViewStateDocument? existing);
            // The file is rewritten whole each time, not merged. For example, with stored workbook
            // "B", a call with sheet " Main " and no workbook writes ActiveSheetName "Main" and
            // ActiveWorkbookName "B". A blank sheet name clears the stored sheet.
            var document = new ReportViewStateDocument {
                ActiveSheetName = string.IsNullOrWhiteSpace(activeSheetName) ? null : activeSheetName.Trim(),
                ActiveWorkbookName = !string.IsNullOrWhiteSpace(activeWorkbookName)
                    ? activeWorkbookName.Trim()
                    : existing?.ActiveWorkbookName
            };

            string json = JsonSerializer.Serialize(document, _jsonOptions);
            File.WriteAllText(GetJsonPath(viewUserName), json);
        }
        catch (Exception ex) {
            Logging.Exception(ex);
        }
    }

    /// <summary>
    /// Removes persisted view state for a single report (e.g. when its definition is deleted).
    /// </summary>
    public static void Delete(string viewUserName) {
        if (string.IsNullOrWhiteSpace(viewUserName)) {
            return;
        }

        TryDeleteFile(GetJsonPath(viewUserName));
    }

    /// <summary>
    /// Deletes all <c>*-ReportSpreadView.json</c> files in the workspace active directory.
    /// </summary>
    public static void ClearAll() {
        string directory = WorkspaceLayoutPaths.ActiveWorkspaceRoot;
        if (!Directory.Exists(directory)) {
            return;
        }

        // This must match the suffix built in GetJsonPath.
        const string suffix = "-ReportSpreadView.json";
        try {
            // A failure while enumerating ends the loop and is logged here, but a failure on one
            // file is logged inside TryDeleteFile and the loop goes on.
            foreach (string path in Directory.EnumerateFiles(directory)) {
                if (Path.GetFileName(path).EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) {
                    TryDeleteFile(path);
                }
            }
        }
        catch (Exception ex) {
            Logging.Exception(ex);
        }
    }

    private static void TryDeleteFile(string path) {
        try {
            if (File.Exists(path)) {
                File.Delete(path);
            }
        }
        catch (Exception ex) {
            Logging.Exception(ex);
        }
    }

    public static string? TryGetActiveWorkbookName(string viewUserName) {
        // A blank name or missing file gives null, as does a stored workbook name that is only
        // whitespace.
        if (!TryLoad(viewUserName, out ReportViewStateDocument? document) || document == null) {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(document.ActiveWorkbookName)) {
            return document.ActiveWorkbookName.Trim();
        }

        return null;
    }

    public static void SaveActiveWorkbookName(string viewUserName, string? activeWorkbookName) {
        if (string.IsNullOrWhiteSpace(viewUserName)) {
            return;
        }

        // The stored sheet name is read so it survives the rewrite. Passing a blank workbook name
        // here does not clear the stored one, because SaveActiveSheetName then falls back to the
        // existing value.
        TryLoad(viewUserName, out ReportViewStateDocument? existing);
        SaveActiveSheetName(viewUserName, existing?.ActiveSheetName, activeWorkbookName);
    }

    /// <summary>
    /// Applies the stored active worksheet tab to a Spread workbook, if any.
    /// </summary>
    public static bool TryApplyActiveSheet(IWorkbook workbook, string viewUserName) {
        if (workbook == null || !TryLoad(viewUserName, out ReportViewStateDocument? document) || document == null) {
            return false;
        }

        return TryActivateSheet(workbook, document.ActiveSheetName);
    }

    /// <summary>
    /// Selects a worksheet by name if it exists; no-op when missing.
    /// </summary>
    public static bool TryActivateSheet(IWorkbook workbook, string? activeSheetName) {
        if (workbook == null || string.IsNullOrWhiteSpace(activeSheetName)) {
            return false;
        }

        string sheetName = activeSheetName.Trim();
        try {
            // The case-insensitive search finds the sheet's real name, so "main" selects a sheet
            // named "Main".
            IWorksheet? worksheet = workbook.Worksheets
                .FirstOrDefault(ws => string.Equals(ws.Name, sheetName, StringComparison.OrdinalIgnoreCase));
            if (worksheet == null) {
                return false;
            }

            // The sheet is fetched again through the indexer with its exact name to get the
            // concrete Worksheet that offers Select.
            Worksheet? worksheets = workbook.Worksheets[worksheet.Name];
            if (worksheets == null) {
                return false;
            }

            worksheets.Select(true);
            return true;
        }
        catch (Exception ex) {
            // Restore failures are logged only at debug level and reported as false instead of
            // being thrown.
            Logging.Debug($"Report active sheet restore skipped for '{activeSheetName}': {ex.Message}");
            return false;
        }
    }
}
