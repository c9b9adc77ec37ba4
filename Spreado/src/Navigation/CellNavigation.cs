/*
 * Records, per grid cell, which sample path and optional compound name a formula result points to,
 * and answers lookups against those records for navigation and highlighting. A calculation is
 * bracketed by BeginCalculation and EndCalculation on one thread, and while the thread-static
 * scope is set, Register stores a target under the worksheet name and the cell's row and column.
 * Records live in one of two stores, View or Designer, each keyed weakly by workbook, and
 * BindSpread maps a BelnoRex control to a store. Clear, ClearSheet and PruneClosedSheets drop
 * records, while TryGet, EnumerateTargets and the matching methods read them back.
 */
using System.Runtime.CompilerServices;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Data;
using Spreado.Functions.Abstractions;

namespace Spreado.Navigation;

public static class CellNavigation
{
    /// <summary>
    /// Thread-static, so setting a scope on one thread does not make Register record cells
    /// evaluated on another thread; while this is null, Register discards every call.
    /// </summary>
    [ThreadStatic]
    private static CellNavigationScope? _calculationScope;

    /// <summary>
    /// Value stored per cell. Register never stores one where both the normalized path and the
    /// compound are blank.
    /// </summary>
    public readonly record struct CellTarget(string SampleRelativePath, string? CompoundName);

    /// <summary>
    /// Holds the records of one scope. ConditionalWeakTable holds workbooks weakly, so a workbook's
    /// records disappear together with the workbook and need no explicit removal.
    /// </summary>
    private sealed class ScopeNavigationState
    {
        private readonly ConditionalWeakTable<IWorkbook, WorkbookNavigationState> _workbooks = [];

        /// <summary>
        /// Creates an empty per-workbook state on first use, so Register can write without a prior
        /// setup call.
        /// </summary>
        public WorkbookNavigationState GetOrCreate(IWorkbook workbook)
        {
            return _workbooks.GetOrCreateValue(workbook);
        }

        public bool TryGetWorkbook(IWorkbook workbook, out WorkbookNavigationState workbookState)
        {
            return _workbooks.TryGetValue(workbook, out workbookState!);
        }

        /// <summary>
        /// Empties the target map but keeps the workbook entry; a workbook with no records is
        /// ignored.
        /// </summary>
        public void ClearWorkbook(IWorkbook workbook)
        {
            if (!_workbooks.TryGetValue(workbook, out var workbookState))
                return;

            workbookState.Targets.Clear();
        }

        public void ClearSheet(IWorkbook workbook, string sheetName)
        {
            if (!_workbooks.TryGetValue(workbook, out var workbookState))
                return;

            // Sheet names compare case-insensitively. The matching keys are copied to a list first
            // because the dictionary cannot be modified while it is being enumerated.
            foreach (var key in workbookState.Targets.Keys.Where(key => string.Equals(key.SheetName, sheetName, StringComparison.OrdinalIgnoreCase)).ToList())
                workbookState.Targets.Remove(key);
        }

        /// <summary>
        /// Drops records for sheet names that are no longer among the workbook's worksheets, for
        /// example after a sheet is deleted or renamed, since only current names count as live.
        /// </summary>
        public void PruneClosedSheets(IWorkbook workbook)
        {
            if (!_workbooks.TryGetValue(workbook, out var workbookState))
                return;

            var liveSheets = GetLiveSheetNames(workbook);
            // Distinct folds names that differ only by case, so ClearSheet runs once per sheet.
            // ToList materializes the names before ClearSheet mutates the same dictionary.
            foreach (var sheet in workbookState.Targets.Keys
                .Select(key => key.SheetName)
                .Where(sheet => !liveSheets.Contains(sheet))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList())
            {
                ClearSheet(workbook, sheet);
            }
        }
    }

    /// <summary>
    /// Mutable holder, so BindSpread can rebind a control to another scope without replacing its
    /// weak-table entry.
    /// </summary>
    private sealed class ScopeBinding
    {
        public CellNavigationScope Scope;
    }

    private sealed class WorkbookNavigationState
    {
        /// <summary>
        /// Keyed by (sheet name, row, column); registering the same cell again overwrites the
        /// earlier target.
        /// </summary>
        public Dictionary<(string SheetName, int Row, int Column), CellTarget> Targets { get; } = [];
    }
    private static readonly ScopeNavigationState ViewState = new();
    private static readonly ScopeNavigationState DesignerState = new();
    /// <summary>
    /// Weakly maps each BelnoRex control to the scope it was bound to.
    /// </summary>
    private static readonly ConditionalWeakTable<BelnoRex, ScopeBinding> SpreadScopes = [];

    public static void BindSpread(BelnoRex spread, CellNavigationScope scope)
    {
        var binding = SpreadScopes.GetOrCreateValue(spread);
        binding.Scope = scope;
    }

    /// <summary>
    /// A control that was never bound falls back to the View scope.
    /// </summary>
    public static CellNavigationScope ResolveScope(BelnoRex spread)
    {
        return SpreadScopes.TryGetValue(spread, out var binding)
            ? binding.Scope
            : CellNavigationScope.View;
    }

    /// <summary>
    /// Must be paired with EndCalculation on the same thread. A second BeginCalculation replaces
    /// the scope, because nesting is not tracked.
    /// </summary>
    public static void BeginCalculation(BelnoRex spread)
    {
        _calculationScope = ResolveScope(spread);
    }

    public static void BeginCalculation(CellNavigationScope scope)
    {
        _calculationScope = scope;
    }

    public static void EndCalculation()
    {
        _calculationScope = null;
    }

    public static void Clear(BelnoRex spread, IWorkbook workbook)
    {
        Clear(ResolveScope(spread), workbook);
    }

    public static void Clear(CellNavigationScope scope, IWorkbook workbook)
    {
        if (workbook == null)
            return;

        GetState(scope).ClearWorkbook(workbook);
    }

    public static void ClearSheet(BelnoRex spread, IWorkbook workbook, string sheetName)
    {
        ClearSheet(ResolveScope(spread), workbook, sheetName);
    }

    public static void ClearSheet(CellNavigationScope scope, IWorkbook workbook, string sheetName)
    {
        GetState(scope).ClearSheet(workbook, sheetName);
    }

    public static void PruneClosedSheets(BelnoRex spread, IWorkbook workbook)
    {
        PruneClosedSheets(ResolveScope(spread), workbook);
    }

    public static void PruneClosedSheets(CellNavigationScope scope, IWorkbook workbook)
    {
        if (workbook == null)
            return;

        GetState(scope).PruneClosedSheets(workbook);
    }

    /// <summary>
    /// Runs during formula evaluation and returns silently when no scope is active on this thread
    /// or when the reference source is not a Worksheet that belongs to a workbook. The offsets
    /// shift the record away from the evaluating cell: ContextRow 4 with rowOffset 1, and
    /// ContextColumn 2 with colOffset 0, store the key (sheet, 5, 2).
    /// </summary>
    public static void Register(GrapeCity.CalcEngine.IEvaluationContext ctx, int rowOffset, int colOffset, string sampleRelativePath, string? compoundName)
    {
        if (_calculationScope is not { } scope || ctx.ReferenceSource is not Worksheet ws || ws.Workbook is not { } wb)
            return;

        var normalizedSamplePath = SelectionContext.ResolveSamplePath(sampleRelativePath);
        var normalizedCompoundName = SelectionContext.ResolveCompoundName(compoundName);
        // Skips only when both normalized values are blank, so a target with just a path or just a
        // compound is still kept.
        if (string.IsNullOrWhiteSpace(normalizedSamplePath) && string.IsNullOrWhiteSpace(normalizedCompoundName))
            return;

        var key = (ws.Name, ctx.ContextRow + rowOffset, ctx.ContextColumn + colOffset);
        var state = GetState(scope).GetOrCreate(wb);
        state.Targets[key] = new CellTarget(normalizedSamplePath, normalizedCompoundName);
    }

    public static bool TryGet(BelnoRex spread, IWorkbook workbook, string? worksheetName, int row, int column, out CellTarget target)
    {
        return TryGet(ResolveScope(spread), workbook, worksheetName, row, column, out target);
    }

    /// <summary>
    /// Exact key lookup with the default tuple comparison. An unknown workbook or a missing cell
    /// yields a default target and false.
    /// </summary>
    public static bool TryGet(CellNavigationScope scope, IWorkbook workbook, string? worksheetName, int row, int column, out CellTarget target)
    {
        if (GetState(scope).TryGetWorkbook(workbook, out var workbookState) &&
            workbookState.Targets.TryGetValue((worksheetName!, row, column), out target))
            return true;

        target = default;
        return false;
    }

    public static bool TryGetRowSamplePath(BelnoRex spread, IWorkbook workbook, string? worksheetName, int row, out string? samplePath)
    {
        return TryGetRowSamplePath(ResolveScope(spread), workbook, worksheetName, row, out samplePath);
    }

    /// <summary>
    /// Scans every record of the workbook and returns the path of the first entry in the
    /// dictionary's enumeration order that lies on the given row of the named sheet
    /// (case-insensitive) and has a non-blank path. Columns are ignored.
    /// </summary>
    public static bool TryGetRowSamplePath(CellNavigationScope scope, IWorkbook workbook, string? worksheetName, int row, out string? samplePath)
    {
        samplePath = null;

        foreach (var entry in EnumerateTargets(scope, workbook))
        {
            var (sheetName, entryRow, _) = entry.Key;
            var target = entry.Value;
            if (!string.Equals(sheetName, worksheetName, StringComparison.OrdinalIgnoreCase) || entryRow != row || string.IsNullOrWhiteSpace(target.SampleRelativePath))
                continue;

            samplePath = target.SampleRelativePath;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads a VisualizationData cell value, where parameter 2 is the sample path and the optional
    /// parameter 3 is the compound name. Fewer than three parameters, or a path that is blank even
    /// after the row fallback, give false.
    /// </summary>
    public static bool TryGetTargetFromVisualizationData(object? cellValue, string? rowSamplePath, out CellTarget target)
    {
        target = default;

        if (cellValue is not GrapeCity.CalcEngine.VisualizationData visualizationData || visualizationData.Parameters.Count < 3)
            return false;

        var rawSamplePath = visualizationData.GetString(2);
        var samplePath = ResolveNavigationSamplePath(rawSamplePath, rowSamplePath);
        var compoundName = visualizationData.Parameters.Count > 3
            ? SelectionContext.ResolveCompoundName(visualizationData.GetString(3))
            : null;

        if (string.IsNullOrWhiteSpace(samplePath))
            return false;

        target = new CellTarget(samplePath, compoundName);
        return true;
    }

    /// <summary>
    /// A blank raw path, or one that normalizes to blank, falls back to the row's path. For
    /// example, a raw "" with the row path "a/b" returns "a/b".
    /// </summary>
    internal static string? ResolveNavigationSamplePath(string? rawPath, string? rowSamplePath)
    {
        if (string.IsNullOrWhiteSpace(rawPath))
            return rowSamplePath;

        var normalized = SelectionContext.ResolveSamplePath(rawPath);
        return string.IsNullOrWhiteSpace(normalized) ? rowSamplePath : normalized;
    }

    public static IEnumerable<KeyValuePair<(string SheetName, int Row, int Column), CellTarget>> EnumerateTargets(
        BelnoRex spread,
        IWorkbook workbook)
    {
        return EnumerateTargets(ResolveScope(spread), workbook);
    }

    /// <summary>
    /// Lazy iterator over the live dictionary. If Register, Clear or Prune runs on the same scope
    /// and workbook during enumeration, the dictionary throws on the next step.
    /// </summary>
    public static IEnumerable<KeyValuePair<(string SheetName, int Row, int Column), CellTarget>> EnumerateTargets(
        CellNavigationScope scope,
        IWorkbook workbook)
    {
        if (!GetState(scope).TryGetWorkbook(workbook, out var workbookState))
            yield break;

        foreach (var target in workbookState.Targets)
            yield return target;
    }

    /// <summary>
    /// Both sample paths must match through PathHelper.PathsEqual, and the query path must be
    /// non-blank. A target without a compound matches any query compound, including none. A target
    /// with a compound requires an equal query compound, compared case-insensitively.
    /// </summary>
    public static bool MatchesCurrentContext(CellTarget target, string? samplePath, string? compoundName)
    {
        if (string.IsNullOrWhiteSpace(samplePath) || !Infrastructure.PathHelper.PathsEqual(target.SampleRelativePath, samplePath))
            return false;

        if (string.IsNullOrWhiteSpace(target.CompoundName))
            return true;

        return !string.IsNullOrWhiteSpace(compoundName) && string.Equals(target.CompoundName, compoundName, StringComparison.OrdinalIgnoreCase);
    }

    public static bool TryGetMatchingRangeOnActiveSheet(
        BelnoRex spread,
        IWorkbook workbook,
        string? samplePath,
        string? compoundName,
        out Reference modelRange)
    {
        return TryGetMatchingRangeOnActiveSheet(ResolveScope(spread), workbook, samplePath, compoundName, out modelRange);
    }

    public static bool TryGetMatchingRangeOnActiveSheet(
        CellNavigationScope scope,
        IWorkbook workbook,
        string? samplePath,
        string? compoundName,
        out Reference modelRange)
    {
        modelRange = default;

        var activeSheetName = workbook.ActiveSheet?.Name;
        if (string.IsNullOrWhiteSpace(activeSheetName))
            return false;

        // The bounds start inverted so that the first match sets all four.
        var firstRow = int.MaxValue;
        var firstColumn = int.MaxValue;
        var lastRow = int.MinValue;
        var lastColumn = int.MinValue;
        var hasMatch = false;

        foreach (var entry in EnumerateTargets(scope, workbook))
        {
            var (sheetName, row, column) = entry.Key;
            if (!string.Equals(sheetName, activeSheetName, StringComparison.OrdinalIgnoreCase))
                continue;

            if (!MatchesCurrentCalculationContext(entry.Value, samplePath, compoundName))
                continue;

            hasMatch = true;
            firstRow = Math.Min(firstRow, row);
            firstColumn = Math.Min(firstColumn, column);
            lastRow = Math.Max(lastRow, row);
            lastColumn = Math.Max(lastColumn, column);
        }

        if (!hasMatch)
            return false;

        // The result is the bounding rectangle of all matches, so unmatched cells between them are
        // included: matches at (2,1) and (5,3) give rows 2–5 and columns 1–3.
        modelRange = new Reference(firstRow, firstColumn, lastRow, lastColumn);
        return true;
    }

    /// <summary>
    /// Stricter than MatchesCurrentContext because, when a compound is requested, a target without
    /// a compound no longer matches. For example, a path-only target matches the query (path, "X")
    /// there but not here.
    /// </summary>
    public static bool MatchesCurrentCalculationContext(CellTarget target, string? samplePath, string? compoundName)
    {
        if (!MatchesCurrentContext(target, samplePath, compoundName))
            return false;

        return string.IsNullOrWhiteSpace(compoundName) || !string.IsNullOrWhiteSpace(target.CompoundName);
    }

    /// <summary>
    /// Any scope other than Designer, including View, uses the View store.
    /// </summary>
    private static ScopeNavigationState GetState(CellNavigationScope scope)
    {
        return scope == CellNavigationScope.Designer ? DesignerState : ViewState;
    }

    private static HashSet<string> GetLiveSheetNames(IWorkbook workbook)
    {
        var liveSheets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var worksheet in workbook.Worksheets)
            liveSheets.Add(worksheet.Name);

        return liveSheets;
    }
}
