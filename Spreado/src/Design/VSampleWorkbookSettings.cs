/*
 * Stores four sets of plot options (sample, compound, calibration, qualifier) as JSON text in a
 * hidden settings worksheet and keeps the latest of each in static fields behind one lock. Load
 * reads each set through a VLOOKUP on a workbook-level name over columns A:B of that sheet, falls
 * back to scanning the rows, and otherwise uses normalized defaults. It then repairs the sheet
 * without writing values and publishes all four sets. Each save method normalizes its options,
 * upserts only its own key into every non-null workbook, swaps its static field, bumps the
 * revision and invalidates the plot cache.
 */
using System.Diagnostics.CodeAnalysis;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using CellReference = GrapeCity.Spreadsheet.CellReference;
using Spreado.Data;
using Spreado.Plots;
using Spreado.Workbooks;

namespace Spreado.Design;

public static class VSampleWorkbookSettings
{
    /// <summary>
    /// The sheet name and the workbook-level defined name share this text, and the name's range is
    /// given by SettingsRangeRef.
    /// </summary>
    public const string SettingsSheetName = "ValrebexSettings";
    public const string SettingsObjectName = "ValrebexSettings";
    public const string VSampleSettingKey = "Q.VSample";
    public const string VCompoundSettingKey = "Q.VCompound";
    public const string VCalibrationSettingKey = "Q.VCalibration";
    public const string VQualifierSettingKey = "Q.VQualifier";
    /// <summary>
    /// Zero-based columns: A holds setting names, B holds their JSON values, and C is used only in
    /// the first row, for the schema marker.
    /// </summary>
    private const int NameColumn = 0;
    private const int ValueColumn = 1;
    private const int SchemaColumn = 2;
    /// <summary>
    /// Every row scan stops here, so a setting written below row 256 is never found, captured or
    /// reused.
    /// </summary>
    private const int MaxSettingsRows = 256;
    /// <summary>
    /// Because the defined name spans only A:B, column 2 in the VLOOKUP is always the value column.
    /// </summary>
    private const string SettingsRangeRef = "ValrebexSettings!$A:$B";
    /// <summary>
    /// EnsureSettingsSheet treats a settings sheet whose C1 text is not exactly this marker as
    /// outdated and rebuilds it.
    /// </summary>
    private const string SettingsSchemaMarker = "ValrebexSettings.v2";
    /// <summary>
    /// Followed by a GUID in "N" format (32 hex digits, no dashes), so each renamed outdated sheet
    /// gets a name that cannot clash with an earlier one.
    /// </summary>
    private const string SettingsTrashPrefix = "_ValrebexSettingsTrash_";
    /// <summary>
    /// Guards the four option fields and the revision counter. Workbook writes happen outside this
    /// lock.
    /// </summary>
    private static readonly object Gate = new();
    /// <summary>
    /// Incremented once per save call, even when no workbook is passed. Load leaves it unchanged,
    /// so a changed value signals a save.
    /// </summary>
    private static long _revision;

    private static VSamplePlotOptions _current = VSamplePlotOptions.CreateDefault();
    private static VCompoundPlotOptions _compoundCurrent = VCompoundPlotOptions.CreateDefault();
    private static VCalibrationPlotOptions _calibrationCurrent = VCalibrationPlotOptions.CreateDefault();
    private static VQualifierPlotOptions _qualifierCurrent = VQualifierPlotOptions.CreateDefault();

    /// <summary>
    /// The lock also makes the 64-bit read atomic on 32-bit runtimes.
    /// </summary>
    public static long Revision
    {
        get
        {
            lock (Gate)
            {
                return _revision;
            }
        }
    }

    public static VSamplePlotOptions GetCurrent()
    {
        lock (Gate)
        {
            return _current;
        }
    }

    public static VCompoundPlotOptions GetCompoundCurrent()
    {
        lock (Gate)
        {
            return _compoundCurrent;
        }
    }

    public static VCalibrationPlotOptions GetCalibrationCurrent()
    {
        lock (Gate)
        {
            return _calibrationCurrent;
        }
    }

    public static VQualifierPlotOptions GetQualifierCurrent()
    {
        lock (Gate)
        {
            return _qualifierCurrent;
        }
    }

    /// <summary>
    /// Each set is read on its own, so a missing or malformed key resets only that set to defaults.
    /// A null workbook resets all four. The repair call passes no values and only migrates, marks,
    /// hides and names the sheet. The four fields are replaced under one lock, so a reader never
    /// sees a mix of old and new sets. Revision and the plot cache are left unchanged.
    /// </summary>
    public static VSamplePlotOptions Load(IWorkbook? workbook)
    {
        var vSampleOptions = ReadSampleFromWorkbook(workbook);
        var compoundOptions = ReadCompoundFromWorkbook(workbook);
        var calibrationOptions = ReadCalibrationFromWorkbook(workbook);
        var qualifierOptions = ReadQualifierFromWorkbook(workbook);
        vSampleOptions.Normalize();
        compoundOptions.Normalize();
        calibrationOptions.Normalize();
        qualifierOptions.Normalize();

        // Repair runs after the reads, so the reads see the sheet exactly as the workbook stored
        // it, even an outdated one.
        if (workbook is not null)
        {
            RepairWorkbook(workbook, upsertCurrent: false, options: null, upsertCompound: false, compoundOptions: null, upsertCalibration: false, calibrationOptions: null, upsertQualifier: false, qualifierOptions: null);
        }

        lock (Gate)
        {
            _current = vSampleOptions;
            _compoundCurrent = compoundOptions;
            _calibrationCurrent = calibrationOptions;
            _qualifierCurrent = qualifierOptions;
            return vSampleOptions;
        }
    }

    public static void Save(IWorkbook workbook, VSamplePlotOptions options)
    {
        SaveToWorkbooks([workbook], options);
    }

    /// <summary>
    /// Options are normalized before they are serialized, so the stored JSON and the published
    /// value agree. The cache is invalidated only after the lock is released.
    /// </summary>
    public static void SaveCompoundToWorkbooks(IEnumerable<IWorkbook> workbooks, VCompoundPlotOptions options)
    {
        options.Normalize();
        foreach (var workbook in workbooks.Where(static wb => wb is not null))
        {
            RepairWorkbook(workbook, upsertCurrent: false, options: null, upsertCompound: true, compoundOptions: options, upsertCalibration: false, calibrationOptions: null, upsertQualifier: false, qualifierOptions: null);
        }

        lock (Gate)
        {
            _compoundCurrent = options;
            _revision++;
        }

        PlotRefresh.InvalidateCache();
    }

    /// <summary>
    /// Follows the same order as SaveCompoundToWorkbooks: normalize, write the calibration key to
    /// each non-null workbook, publish and bump the revision, then invalidate the cache.
    /// </summary>
    public static void SaveCalibrationToWorkbooks(IEnumerable<IWorkbook> workbooks, VCalibrationPlotOptions options)
    {
        options.Normalize();
        foreach (var workbook in workbooks.Where(static wb => wb is not null))
        {
            RepairWorkbook(workbook, upsertCurrent: false, options: null, upsertCompound: false, compoundOptions: null, upsertCalibration: true, calibrationOptions: options, upsertQualifier: false, qualifierOptions: null);
        }

        lock (Gate)
        {
            _calibrationCurrent = options;
            _revision++;
        }

        PlotRefresh.InvalidateCache();
    }

    /// <summary>
    /// Follows the same order as the other save methods, and touches only the qualifier key.
    /// </summary>
    public static void SaveQualifierToWorkbooks(IEnumerable<IWorkbook> workbooks, VQualifierPlotOptions options)
    {
        options.Normalize();
        foreach (var workbook in workbooks.Where(static wb => wb is not null))
        {
            RepairWorkbook(workbook, upsertCurrent: false, options: null, upsertCompound: false, compoundOptions: null, upsertCalibration: false, calibrationOptions: null, upsertQualifier: true, qualifierOptions: options);
        }

        lock (Gate)
        {
            _qualifierCurrent = options;
            _revision++;
        }

        PlotRefresh.InvalidateCache();
    }

    /// <summary>
    /// Follows the same order as the other save methods, and touches only the sample key.
    /// </summary>
    public static void SaveToWorkbooks(IEnumerable<IWorkbook> workbooks, VSamplePlotOptions options)
    {
        options.Normalize();
        foreach (var workbook in workbooks.Where(static wb => wb is not null))
        {
            RepairWorkbook(workbook, upsertCurrent: true, options: options, upsertCompound: false, compoundOptions: null, upsertCalibration: false, calibrationOptions: null, upsertQualifier: false, qualifierOptions: null);
        }

        lock (Gate)
        {
            _current = options;
            _revision++;
        }

        PlotRefresh.InvalidateCache();
    }

    /// <summary>
    /// A settings sheet under the exact name is required even though the VLOOKUP path reads through
    /// the defined name. Without that sheet, defaults are returned.
    /// </summary>
    private static VSamplePlotOptions ReadSampleFromWorkbook(IWorkbook? workbook)
    {
        if (workbook is null || !TryGetSettingsSheet(workbook, out var sheet) || !TryReadSampleSettingValue(workbook, sheet, out var values))
        {
            var fallback = VSamplePlotOptions.CreateDefault();
            fallback.Normalize();
            return fallback;
        }

        return values;
    }

    private static VCompoundPlotOptions ReadCompoundFromWorkbook(IWorkbook? workbook)
    {
        if (workbook is null || !TryGetSettingsSheet(workbook, out var sheet) || !TryReadCompoundSettingValue(workbook, sheet, out var values))
        {
            var fallback = VCompoundPlotOptions.CreateDefault();
            fallback.Normalize();
            return fallback;
        }

        return values;
    }

    private static VCalibrationPlotOptions ReadCalibrationFromWorkbook(IWorkbook? workbook)
    {
        if (workbook is null || !TryGetSettingsSheet(workbook, out var sheet) || !TryReadCalibrationSettingValue(workbook, sheet, out var values))
        {
            var fallback = VCalibrationPlotOptions.CreateDefault();
            fallback.Normalize();
            return fallback;
        }

        return values;
    }

    private static VQualifierPlotOptions ReadQualifierFromWorkbook(IWorkbook? workbook)
    {
        if (workbook is null || !TryGetSettingsSheet(workbook, out var sheet) || !TryReadQualifierSettingValue(workbook, sheet, out var values))
        {
            var fallback = VQualifierPlotOptions.CreateDefault();
            fallback.Normalize();
            return fallback;
        }

        return values;
    }

    /// <summary>
    /// Each value is written only when its flag is set and its options are non-null. Load passes
    /// all flags false, which leaves only the structural steps.
    /// </summary>
    private static void RepairWorkbook(
        IWorkbook workbook,
        bool upsertCurrent,
        VSamplePlotOptions? options,
        bool upsertCompound,
        VCompoundPlotOptions? compoundOptions,
        bool upsertCalibration,
        VCalibrationPlotOptions? calibrationOptions,
        bool upsertQualifier,
        VQualifierPlotOptions? qualifierOptions)
    {
        // A workbook with no worksheets is left untouched, so no settings sheet or name is created
        // in it.
        if (workbook.Worksheets.Count < 1)
        {
            return;
        }

        // All changes to the workbook go through one WorkbookMutationScope.Run call.
        WorkbookMutationScope.Run(workbook, () =>
        {
            var sheet = EnsureSettingsSheet(workbook);
            if (upsertCurrent && options is not null)
            {
                UpsertSettingValue(sheet, VSampleSettingKey, options.ToJson());
            }

            if (upsertCompound && compoundOptions is not null)
            {
                UpsertSettingValue(sheet, VCompoundSettingKey, compoundOptions.ToJson());
            }

            if (upsertCalibration && calibrationOptions is not null)
            {
                UpsertSettingValue(sheet, VCalibrationSettingKey, calibrationOptions.ToJson());
            }
            
            if (upsertQualifier && qualifierOptions is not null)
            {
                UpsertSettingValue(sheet, VQualifierSettingKey, qualifierOptions.ToJson());
            }

            MarkSettingsSchema(sheet);
            ConfigureSettingsSheet(sheet);
            // The name is checked after the sheet exists under the expected name, so the A:B
            // reference resolves to it.
            EnsureSettingsObjectName(workbook);
            // The sheet is hidden after every repair, including a freshly created one.
            sheet.Visible = SheetVisibility.Hidden;
        });
    }

    /// <summary>
    /// The defined name is created or corrected before the VLOOKUP, because the formula resolves
    /// it. If the formula fails or its text is not valid JSON, column A is scanned instead.
    /// </summary>
    private static bool TryReadSampleSettingValue(
        IWorkbook workbook,
        IWorksheet sheet,
        out VSamplePlotOptions options)
    {
        EnsureSettingsObjectName(workbook);
        if (TryReadSettingViaVLookup(workbook, VSampleSettingKey, out var vLookupText) &&
            TryParseSampleSettingsValue(vLookupText, out options))
        {
            return true;
        }

        // The out value must be assigned here because, when no row is found, the && skips the
        // parse call that would otherwise set it.
        options = VSamplePlotOptions.CreateDefault();
        return TryFindSettingRow(sheet, VSampleSettingKey, out var row) &&
               TryParseSampleSettingsValue(GetCellText(sheet, row, ValueColumn), out options);
    }

    private static bool TryReadCompoundSettingValue(
        IWorkbook workbook,
        IWorksheet sheet,
        out VCompoundPlotOptions options)
    {
        EnsureSettingsObjectName(workbook);
        if (TryReadSettingViaVLookup(workbook, VCompoundSettingKey, out var vLookupText) &&
            TryParseCompoundSettingsValue(vLookupText, out options))
        {
            return true;
        }

        options = VCompoundPlotOptions.CreateDefault();
        return TryFindSettingRow(sheet, VCompoundSettingKey, out var row) &&
               TryParseCompoundSettingsValue(GetCellText(sheet, row, ValueColumn), out options);
    }

    private static bool TryReadCalibrationSettingValue(
        IWorkbook workbook,
        IWorksheet sheet,
        out VCalibrationPlotOptions options)
    {
        EnsureSettingsObjectName(workbook);
        if (TryReadSettingViaVLookup(workbook, VCalibrationSettingKey, out var vLookupText) &&
            TryParseCalibrationSettingsValue(vLookupText, out options))
        {
            return true;
        }

        options = VCalibrationPlotOptions.CreateDefault();
        return TryFindSettingRow(sheet, VCalibrationSettingKey, out var row) &&
               TryParseCalibrationSettingsValue(GetCellText(sheet, row, ValueColumn), out options);
    }

    private static bool TryReadQualifierSettingValue(
        IWorkbook workbook,
        IWorksheet sheet,
        out VQualifierPlotOptions options)
    {
        EnsureSettingsObjectName(workbook);
        if (TryReadSettingViaVLookup(workbook, VQualifierSettingKey, out var vLookupText) &&
            TryParseQualifierSettingsValue(vLookupText, out options))
        {
            return true;
        }

        options = VQualifierPlotOptions.CreateDefault();

        return TryFindSettingRow(sheet, VQualifierSettingKey, out var row) &&
               TryParseQualifierSettingsValue(GetCellText(sheet, row, ValueColumn), out options);
    }

    /// <summary>
    /// Builds, for example, VLOOKUP("Q.VSample",ValrebexSettings,2,FALSE): an exact-match lookup of
    /// the key in column A that returns column B. An error result, such as a missing key, a blank
    /// result or any exception gives false, so the caller falls back to the row scan.
    /// </summary>
    private static bool TryReadSettingViaVLookup(
        IWorkbook workbook,
        string settingKey,
        out string text)
    {
        text = string.Empty;
        // Without a workbook set or a calculation engine there is nothing to evaluate with, so the
        // caller falls back to the row scan.
        var engine = workbook.WorkbookSet?.CalculationEngine;
        if (engine is null)
        {
            return false;
        }

        var sheet = GetEvaluationContextSheet(workbook);
        if (sheet is null)
        {
            return false;
        }

        try
        {
            var expression = $"VLOOKUP(\"{settingKey}\",{SettingsObjectName},2,FALSE)";
            var value = engine.Evaluate(expression, sheet, CellReference.Empty);
            var context = engine.EvaluationContext;
            if (value.GetPrimitiveValue(context).ValueType == PrimitiveValueType.Error)
            {
                return false;
            }

            // The result's text is trimmed, and a null string becomes empty, so a blank cell
            // counts as a failed lookup.
            text = value.GetScalarString(context)?.Trim() ?? string.Empty;
            return !string.IsNullOrWhiteSpace(text);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the first visible sheet. If there is none, it returns the first sheet of any
    /// visibility, because the second loop returns on its first item. Returns null only for a
    /// workbook with no sheets.
    /// </summary>
    private static IWorksheet? GetEvaluationContextSheet(IWorkbook workbook)
    {
        foreach (var worksheet in workbook.Worksheets)
        {
            if (worksheet.Visible == SheetVisibility.Visible)
            {
                return worksheet;
            }
        }

        foreach (var worksheet in workbook.Worksheets)
        {
            return worksheet;
        }

        return null;
    }

    /// <summary>
    /// An existing row, matched case-insensitively, is overwritten in place. Otherwise the first
    /// row with empty A and B is used. The name cell is rewritten too, so its casing becomes the
    /// key constant's.
    /// </summary>
    private static void UpsertSettingValue(IWorksheet sheet, string settingName, string json)
    {
        if (!TryFindSettingRow(sheet, settingName, out var row))
        {
            row = FindFirstEmptyRow(sheet);
        }

        sheet.Cells[row, NameColumn].Value = settingName;
        sheet.Cells[row, ValueColumn].Value = json;
    }

    /// <summary>
    /// Only A and B are checked, so row 0 can hold a setting next to the schema marker in C1. When
    /// all 256 rows are in use, row 0 is returned and the upsert writes into that row.
    /// </summary>
    private static int FindFirstEmptyRow(IWorksheet sheet)
    {
        for (var row = 0; row < MaxSettingsRows; row++)
        {
            if (string.IsNullOrWhiteSpace(GetCellText(sheet, row, NameColumn)) &&
                string.IsNullOrWhiteSpace(GetCellText(sheet, row, ValueColumn)))
            {
                return row;
            }
        }

        return 0;
    }

    /// <summary>
    /// The first match wins, so when a key appears twice the later row is ignored by both reads and
    /// upserts. A miss returns -1.
    /// </summary>
    private static bool TryFindSettingRow(IWorksheet sheet, string settingName, out int row)
    {
        for (row = 0; row < MaxSettingsRows; row++)
        {
            if (string.Equals(GetCellText(sheet, row, NameColumn), settingName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        row = -1;
        return false;
    }

    /// <summary>
    /// Uses the cell's displayed Text rather than its Value, trimmed, and gives an empty string for
    /// null, so blank and whitespace-only cells compare equal.
    /// </summary>
    private static string GetCellText(IWorksheet sheet, int row, int column)
    {
        return sheet.Cells[row, column].Text?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Adds the name if it is absent. If it exists, its reference text is trimmed and compared
    /// case-insensitively with SettingsRangeRef, and the name is pointed back at that range on any
    /// difference.
    /// </summary>
    private static void EnsureSettingsObjectName(IWorkbook workbook)
    {
        var existing = workbook.Names[SettingsObjectName];
        if (existing is null)
        {
            _ = workbook.Names.Add(SettingsObjectName, SettingsRangeRef);
        }
        else if (!string.Equals(existing.GetRefersTo(-1, 1)?.Trim() ?? string.Empty, SettingsRangeRef, StringComparison.OrdinalIgnoreCase))
        {
            existing.SetRefersTo(-1, -1, SettingsRangeRef);
        }
    }

    /// <summary>
    /// A sheet with a valid marker is reused as is. Otherwise its named rows are captured, the
    /// sheet is moved aside, and a new sheet is added last under the settings name. The captured
    /// rows are then written from row 0 down, and the marker is written to C1.
    /// </summary>
    private static IWorksheet EnsureSettingsSheet(IWorkbook workbook)
    {
        if (TryGetSettingsSheet(workbook, out var existing) && HasValidSettingsSchema(existing))
        {
            ConfigureSettingsSheet(existing);
            return existing;
        }

        var preservedRows = existing is not null
            ? CaptureSettingsRows(existing)
            : [];

        if (existing is not null)
        {
            // The outdated sheet is kept under a unique trash name and made visible, so its
            // content stays in the workbook. Only its captured rows move to the new sheet.
            existing.Name = SettingsTrashPrefix + Guid.NewGuid().ToString("N");
            existing.Visible = SheetVisibility.Visible;
        }

        var sheet = workbook.Worksheets[SettingsSheetName]
            ?? workbook.Worksheets.Add(SettingsSheetName, workbook.Worksheets.Count);

        RestoreSettingsRows(sheet, preservedRows);
        ConfigureSettingsSheet(sheet);
        MarkSettingsSchema(sheet);
        return sheet;
    }

    private static void ConfigureSettingsSheet(IWorksheet sheet)
    {
        sheet.RowHeader.Visible = false;
        sheet.ColumnHeader.Visible = false;
        sheet.ColumnFooter.Visible = false;
    }

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so any other casing or text in C1 forces a
    /// rebuild.
    /// </summary>
    private static bool HasValidSettingsSchema(IWorksheet sheet)
    {
        return string.Equals(
            GetCellText(sheet, row: 0, SchemaColumn),
            SettingsSchemaMarker,
            StringComparison.Ordinal);
    }

    private static void MarkSettingsSchema(IWorksheet sheet)
    {
        sheet.Cells[0, SchemaColumn].Value = SettingsSchemaMarker;
    }

    /// <summary>
    /// Leading blank rows are skipped, and the first blank row after any captured row ends the
    /// scan. Rows with a value but no name are dropped. Example: rows 2 (Q.VSample), 3 (value
    /// only), 4 (Q.VCompound), 5 (blank) and 6 (Q.VQualifier) yield just Q.VSample and Q.VCompound.
    /// </summary>
    private static List<(string Name, string Value)> CaptureSettingsRows(IWorksheet sheet)
    {
        var rows = new List<(string Name, string Value)>();
        for (var row = 0; row < MaxSettingsRows; row++)
        {
            var name = GetCellText(sheet, row, NameColumn);
            var value = GetCellText(sheet, row, ValueColumn);
            if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(value))
            {
                if (rows.Count > 0)
                {
                    break;
                }

                continue;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            rows.Add((name, value));
        }

        return rows;
    }

    /// <summary>
    /// Writes the rows compacted from row 0 down, in capture order. Only A and B are written; the
    /// marker in C1 is written afterwards by the caller.
    /// </summary>
    private static void RestoreSettingsRows(IWorksheet sheet, IReadOnlyList<(string Name, string Value)> rows)
    {
        for (var row = 0; row < rows.Count; row++)
        {
            sheet.Cells[row, NameColumn].Value = rows[row].Name;
            sheet.Cells[row, ValueColumn].Value = rows[row].Value;
        }
    }

    /// <summary>
    /// The sheet name must match exactly. NotNullWhen lets callers use the sheet without a null
    /// check after a true result.
    /// </summary>
    private static bool TryGetSettingsSheet(IWorkbook workbook, [NotNullWhen(true)] out IWorksheet? sheet)
    {
        var candidate = workbook.Worksheets[SettingsSheetName];
        if (candidate is not null)
        {
            sheet = candidate;
            return true;
        }

        sheet = null;
        return false;
    }

    /// <summary>
    /// Blank text and text not starting with '{' are rejected before JSON parsing, so a plain word
    /// or an error string fails without calling TryParseJson.
    /// </summary>
    private static bool TryParseSampleSettingsValue(string? text, out VSamplePlotOptions options)
    {
        options = VSamplePlotOptions.CreateDefault();
        var trimmed = text?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed) || !trimmed.StartsWith('{'))
        {
            return false;
        }

        return VSamplePlotOptions.TryParseJson(trimmed, out options);
    }

    /// <summary>
    /// Uses the same checks as the sample parser before handing the trimmed text to the compound
    /// JSON parser.
    /// </summary>
    private static bool TryParseCompoundSettingsValue(string? text, out VCompoundPlotOptions options)
    {
        options = VCompoundPlotOptions.CreateDefault();
        var trimmed = text?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed) || !trimmed.StartsWith('{'))
        {
            return false;
        }

        return VCompoundPlotOptions.TryParseJson(trimmed, out options);
    }

    /// <summary>
    /// Uses the same checks as the sample parser before handing the trimmed text to the calibration
    /// JSON parser.
    /// </summary>
    private static bool TryParseCalibrationSettingsValue(string? text, out VCalibrationPlotOptions options)
    {
        options = VCalibrationPlotOptions.CreateDefault();
        var trimmed = text?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed) || !trimmed.StartsWith('{'))
        {
            return false;
        }

        return VCalibrationPlotOptions.TryParseJson(trimmed, out options);
    }

    /// <summary>
    /// Uses the same checks as the sample parser before handing the trimmed text to the qualifier
    /// JSON parser.
    /// </summary>
    private static bool TryParseQualifierSettingsValue(string? text, out VQualifierPlotOptions options)
    {
        options = VQualifierPlotOptions.CreateDefault();
        var trimmed = text?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed) || !trimmed.StartsWith('{'))
        {
            return false;
        }

        return VQualifierPlotOptions.TryParseJson(trimmed, out options);
    }
}
