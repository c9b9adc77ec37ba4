/*
 * Rewrites spreadsheet formulas that call this program's functions so the calc engine parses them
 * again, and registers workbook names that forward to those functions. The public entry points
 * walk every worksheet with a try/catch per sheet, so one failing sheet is logged and the rest
 * still run. Cells are found either by a Find/FindNext loop over text containing the visual prefix
 * or by a cell-by-cell scan. Both paths share GetFormulaText for reading a formula and
 * ForceFormulaAssignment or AssignFormulaDirect for writing it back. Lambda registration takes
 * parameter counts from ArgCounts, which is built once on first use.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Valrebex.Core.Infrastructure;
using Valrebex.GridViewModels;
using System.Collections.Frozen;
using WpfWorksheet = GrapeCity.Spreadsheet.Worksheet;

namespace Spreado.Workbooks;
public static class FormulaRebuild
{
    /// <summary>
    /// Bounds for the scan used when UsedRange is missing or holds a single plain cell; each is
    /// clamped to the sheet's real row and column counts.
    /// </summary>
    private const int FallbackMaxRows = 512;
    private const int FallbackMaxColumns = 64;
    /// <summary>
    /// Searched as a partial match inside formula text, so any formula containing it anywhere is
    /// visited, not just formulas starting with it.
    /// </summary>
    private const string VisualFormulaPrefix = "Q.V";
    private const string NameError = "#NAME?";

    /// <summary>
    /// Without force, only cells whose displayed text is exactly #NAME? are rewritten.
    /// </summary>
    public static void ResetVisualFormulas(BelnoRex spread) => ResetVisualFormulas(spread, force: false);

    public static void ResetVisualFormulas(BelnoRex spread, bool force)
    {
        IWorkbook? workbook = spread.Workbook;
        if (workbook is null) return;
        foreach (IWorksheet worksheet in workbook.Worksheets)
        {
            try { ResetVisualFormulasOnSheet(worksheet, force); }
            catch (Exception ex) { Logging.Exception(ex); }
        }
    }

    public static void RebuildValrebexFormulas(BelnoRex spread)
    {
        IWorkbook? workbook = spread.Workbook;
        if (workbook is null) return;
        foreach (IWorksheet worksheet in workbook.Worksheets)
        {
            try { RebuildValrebexFormulasOnSheet(worksheet); }
            catch (Exception ex) { Logging.Exception(ex); }
        }
    }

    private static void RebuildValrebexFormulasOnSheet(IWorksheet worksheet)
    {
        if (worksheet is WpfWorksheet concrete)
        {
            foreach (FormulaCandidate candidate in EnumerateCandidateCells(worksheet))
                ForceFormulaAssignment(concrete, candidate);
            return;
        }

        foreach (FormulaCandidate candidate in EnumerateCandidateCells(worksheet))
        {
            IRange target = worksheet.Cells[candidate.Row, candidate.Column];
            AssignFormulaDirect(target, candidate.Formula, candidate.UseArrayFormula);
        }
    }

    private static void ResetVisualFormulasOnSheet(IWorksheet worksheet, bool force)
    {
        IRange? usedRange = worksheet.UsedRange;
        if (usedRange is null || IsTrivialEmptyUsedRange(usedRange))
        {
            // With 1000 sheet rows and 100 columns this gives maxRow 511 and maxColumn 63; a sheet
            // with zero rows or columns gives -1 and nothing is searched.
            int maxRow = Math.Min(FallbackMaxRows, worksheet.RowCount) - 1;
            int maxColumn = Math.Min(FallbackMaxColumns, worksheet.ColumnCount) - 1;
            if (maxRow < 0 || maxColumn < 0) return;
            usedRange = worksheet.Cells[0, 0, maxRow, maxColumn];
        }

        IRange? match = usedRange.Find(VisualFormulaPrefix, null, FindLookIn.Formulas, LookAt.Part,
            SearchOrder.ByRows, SearchDirection.Next, false);
        if (match is null) return;

        int firstRow = match.Row;
        int firstColumn = match.Column;
        // FindNext wraps around to the first hit, so the loop stops when it comes back to the
        // first row and column, or when nothing is found.
        do
        {
            TryResetVisualFormulaCell(worksheet, match.Row, match.Column, force);
            match = usedRange.FindNext(match);
        } while (match is not null && !(match.Row == firstRow && match.Column == firstColumn));
    }

    private static void TryResetVisualFormulaCell(IWorksheet worksheet, int row, int col, bool force)
    {
        try
        {
            IRange target = worksheet.Cells[row, col];
            if (target is null) return;
            // Unless forced, the cell is skipped when its displayed text is anything other than
            // the #NAME? marker.
            if (!force && target.Text != NameError) return;

            string? formula = GetFormulaText(target);
            if (formula is null) return;

            // A cell counts as part of an array only when it reports an array and the array
            // formula text is not blank; the formula is then written to the whole array range.
            bool useArray = target.HasArray && !string.IsNullOrWhiteSpace(target.FormulaArray);
            if (worksheet is WpfWorksheet concrete)
            {
                ForceFormulaAssignment(concrete, new FormulaCandidate(row, col, formula, useArray));
            }
            else
            {
                AssignFormulaDirect(target, formula, useArray);
            }
        }
        catch (Exception ex) { Logging.Exception(ex); }
    }

    /// <summary>
    /// Registers a LAMBDA name for every custom function. The name is the function name
    /// without its leading underscore, with formula <c>=LAMBDA(params…,_Name(params…))</c>.
    /// </summary>
    public static void CreateLambdasForCustomFunctions(BelnoRex spread)
    {
        ArgumentNullException.ThrowIfNull(spread);
        IWorkbook? workbook = spread.Workbook;
        if (workbook is null) return;

        // The lambda is built with the maximum argument count, so every optional argument gets a
        // parameter slot.
        foreach ((string functionName, (_, int maxArgs)) in ArgCounts)
            CreateLambdaForCustomFunction(workbook, functionName, maxArgs);
    }

    private static void CreateLambdaForCustomFunction(IWorkbook workbook, string functionName, int paramCount)
    {
        string lambdaFormula = BuildLambdaFormula(functionName, paramCount);
        // Any existing name is deleted first so that running this again replaces the definition
        // instead of adding a duplicate.
        workbook.Names.Get(functionName)?.Delete();
        workbook.Names.Add(functionName, lambdaFormula);
    }

    /// <summary>
    /// Built on first access and then shared, so the function registry is enumerated at most once
    /// per process.
    /// </summary>
    private static readonly Lazy<FrozenDictionary<string, (int, int)>> ArgCountsLazy = new(BuildArgCounts);

    /// <summary>
    /// Function arity derived from the single source of truth
    /// (<c>FunctionRegistry.CreateFunctions()</c>). Keys are bare function names
    /// (with the leading <c>_</c> stripped if present). Visual overrides are omitted.
    /// </summary>
    private static FrozenDictionary<string, (int, int)> ArgCounts => ArgCountsLazy.Value;

    /// <summary>
    /// Names are stored without a leading underscore and compared ignoring case, so "_Foo" and
    /// "Foo" share one key and the later function wins. If enumeration throws, the entries read so
    /// far are still returned.
    /// </summary>
    private static FrozenDictionary<string, (int, int)> BuildArgCounts()
    {
        Dictionary<string, (int, int)> dict = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (Function fn in Spreado.Functions.Registration.FunctionRegistry.CreateFunctions())
            {
                if (fn is VisualFunction) continue;
                string key = fn.Name.StartsWith("_", StringComparison.Ordinal) ? fn.Name[1..] : fn.Name;
                dict[key] = (fn.MinArgs, fn.MaxArgs);
            }
        }
        catch (Exception ex) { Logging.Exception(ex); }
        return dict.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Used for any function with no entry in LambdaParameterNames; this gives at most fifteen
    /// parameter names.
    /// </summary>
    private static readonly string[] DefaultLambdaParameters =
        ["p", "s", "c", "l", "a", "b", "d", "e", "f", "g", "h", "i", "j", "k", "m"];

    /// <summary>
    /// Per-function parameter names, looked up ignoring case. The lambda gets only as many names as
    /// a listed array holds, even when the function accepts more arguments.
    /// </summary>
    private static readonly FrozenDictionary<string, string[]> LambdaParameterNames = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Q.Samples"] = ["o", "af", "ac", "av", "bf", "bc", "bv", "cf", "cc", "cv", "df", "dc", "dv"],
            ["Q.Compounds"] = ["o", "s", "af", "ac", "av", "bf", "bc", "bv", "cf", "cc", "cv", "df", "dc", "dv"],
            ["Q.AllLevels"] = ["o", "af", "ac", "av", "bf", "bc", "bv", "cf", "cc", "cv", "df", "dc", "dv"],
            ["Q.AllCompounds"] = ["p", "o", "af", "ac", "av", "bf", "bc", "bv", "cf", "cc", "cv", "df", "dc", "dv"],
            ["Q.Levels"] = ["p", "s", "c", "af", "ac", "av", "bf", "bc", "bv", "cf", "cc", "cv", "df", "dc", "dv"],
            ["Q.VSearch"] = ["s", "t", "r"],
            ["Q.RepeatCells"] = ["a", "r", "c", "l"],
            ["Q.ByRowAndColumn"] = ["r", "c", "f", "l"],
            ["Q.HideIfError"] = ["v"],
            ["Q.HideIfBlank"] = ["v"],
            ["Q.HideIfFalse"] = ["v"],
            ["Q.ShowIfTrue"] = ["v"],
        }.ToFrozenDictionary(StringComparer.OrdinalIgnoreCase);

    private static ReadOnlySpan<string> GetLambdaParameterNames(string functionName, int paramCount)
    {
        string[] names = LambdaParameterNames.GetValueOrDefault(functionName, DefaultLambdaParameters);

        // When more parameters are requested than there are names, the whole array is returned, so
        // the lambda gets fewer parameters than the function's maximum.
        if (paramCount >= names.Length)
            return names;

        return names.AsSpan(0, Math.Max(paramCount, 0));
    }
    /// <summary>
    /// For a function Foo with MinArgs 1 and MaxArgs 3 and default names, the result is
    /// =LAMBDA(p,[s],[c],_Foo(p,s,c)). A count of zero gives =_Foo() with no LAMBDA wrapper.
    /// </summary>
    private static string BuildLambdaFormula(string functionName, int paramCount)
    {
        string targetName = "_" + functionName;

        if (paramCount == 0)
            return $"={targetName}()";

        ReadOnlySpan<string> paramNames = GetLambdaParameterNames(functionName, paramCount);

        // A name missing from ArgCounts yields the default tuple, so reqCount is 0 and every
        // parameter is bracketed.
        int reqCount = ArgCounts.GetValueOrDefault(functionName).Item1;
        string[] outerParams = new string[paramNames.Length];
        string[] passParams = new string[paramNames.Length];

        for (int i = 0; i < paramNames.Length; i++)
        {
            string value = paramNames[i];
            passParams[i] = value;
            // Required parameters declared plainly.
            // Optional parameters bracketed so they may be omitted (LAMBDA parameter brackets).
            outerParams[i] = i < reqCount ? value : "[" + value + "]";
        }

        return $"=LAMBDA({string.Join(",", outerParams)},{targetName}({string.Join(",", passParams)}))";
    }

    /// <summary>
    /// Matches "Q." anywhere in the formula, ignoring case.
    /// </summary>
    private static bool ContainsValrebexFormula(string? formula) =>
        !string.IsNullOrWhiteSpace(formula) &&
        formula.Contains("Q.", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An iterator: cells are read lazily, and in the concrete-worksheet path each candidate is
    /// written before the next cell is read.
    /// </summary>
    private static IEnumerable<FormulaCandidate> EnumerateCandidateCells(IWorksheet worksheet)
    {
        // Restrict scan to UsedRange.
        IRange? used = worksheet.UsedRange;
        if (used is not null && !IsTrivialEmptyUsedRange(used))
        {
            for (int row = used.Row; row <= used.Row2; row++)
            for (int col = used.Column; col <= used.Column2; col++)
                if (TryGetFormulaCandidateCell(worksheet, row, col, out FormulaCandidate candidate))
                    yield return candidate;
            // A usable UsedRange is the only area scanned; the fallback bounds apply only when it
            // is missing or trivial.
            yield break;
        }

        // Bounded fallback when there is no usable UsedRange, clamped to the
        // worksheet's actual dimensions.
        int maxRow = Math.Min(FallbackMaxRows, worksheet.RowCount) - 1;
        int maxColumn = Math.Min(FallbackMaxColumns, worksheet.ColumnCount) - 1;
        if (maxRow < 0 || maxColumn < 0) yield break;
        for (int row = 0; row <= maxRow; row++)
        for (int col = 0; col <= maxColumn; col++)
            if (TryGetFormulaCandidateCell(worksheet, row, col, out FormulaCandidate candidate))
                yield return candidate;
    }

    private static bool TryGetFormulaCandidateCell(IWorksheet worksheet, int row, int column, out FormulaCandidate candidate)
    {
        // The out value must be set on every path, including the exception path that falls through
        // to return false.
        candidate = default;

        try
        {
            IRange cell = worksheet.Cells[row, column];
            if (cell is null) return false;

            string? formula = GetFormulaText(cell);
            if (!ContainsValrebexFormula(formula)) return false;
            if (!CellNeedsFormulaRebuild(cell)) return false;

            bool useArrayFormula = cell.HasArray && !string.IsNullOrWhiteSpace(cell.FormulaArray);
            candidate = new FormulaCandidate(row, column, formula!, useArrayFormula);
            return true;
        }
        catch (Exception ex) { Logging.Exception(ex); }

        return false;
    }

    /// <summary>
    /// Rebuilds cells that hold the text of a formula without reporting one, such as text found
    /// through the display fallback, and formula cells showing #NAME?.
    /// </summary>
    private static bool CellNeedsFormulaRebuild(IRange cell) =>
        cell.HasFormula != true || IsNameError(cell);

    // A single-cell UsedRange whose cell holds no formula and no #NAME? error
    // counts as "no scannable content", so the bounded fallback is used instead.
    private static bool IsTrivialEmptyUsedRange(IRange used)
    {
        // Row2 and Column2 are inclusive, hence the +1; a single-cell range gives 1 by 1.
        int rows = used.Row2 - used.Row + 1;
        int cols = used.Column2 - used.Column + 1;

        if (rows * cols > 1) return false;

        try
        {
            IRange? anchor = used.Cells[0, 0];
            return anchor?.HasFormula != true && !IsNameError(anchor);
        }
        catch (Exception ex) { Logging.Exception(ex); return true; }
    }

    private static void ForceFormulaAssignment(WpfWorksheet worksheet, FormulaCandidate candidate)
    {
        int row = candidate.Row;
        int column = candidate.Column;
        string formula = candidate.Formula;

        try
        {
            // The array bounds come from the cell's CurrentArray, so a formula held by one cell is
            // written over the whole array range.
            if (candidate.UseArrayFormula)
            {
                // The array formula is written across the whole array range that the cell
                // belongs to.
                IRange array = worksheet.Cells[row, column].CurrentArray;
                worksheet.SetFormulaArray(array.Row, array.Column, array.Row2, array.Column2, formula, update: false);
                return;
            }

            // recalcAlways is set so the rewritten formula is re-evaluated; update is false, so
            // the write does not request a refresh of its own.
            worksheet.SetFormula(row, column, row, column, formula, recalcAlways: true, update: false);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
            // On failure the same formula is written again through the generic IRange path, which
            // logs and swallows its own errors.
            AssignFormulaDirect(worksheet.Cells[row, column], formula, candidate.UseArrayFormula);
        }
    }

    private static void AssignFormulaDirect(IRange cell, string formula, bool useArrayFormula)
    {
        try
        {
            if (useArrayFormula)
            {
                ((cell as ICellsItem)?.CurrentArray ?? cell).FormulaArray = formula;
                return;
            }

            // Formula2 is the same property that GetFormulaText reads first.
            cell.Formula2 = formula;
        }
        catch (Exception ex) { Logging.Exception(ex); }
    }

    // Stored-formula reading: the stored formula when the cell reports one, the
    // stored formula regardless of HasFormula for #NAME? cells, and otherwise a
    // displayed text that starts with '='.
    private static string? GetFormulaText(IRange cell)
    {
        // Returns null when no formula text can be found or when reading fails; callers skip such
        // cells.
        if (cell is null) return null;

        try
        {
            // 1) Trust stored formula string whenever the cell claims a formula.
            string? backing = ReadStoredFormula(cell);
            if (!string.IsNullOrWhiteSpace(backing)) return backing;

            // 2) #NAME? cells: read the stored formula without checking HasFormula.
            if (IsNameError(cell))
            {
                backing = ReadStoredFormulaIgnoringHasFormula(cell);
                if (!string.IsNullOrWhiteSpace(backing)) return backing;
            }

            // 3) Display fallback: a displayed text starting with '=' is taken as the formula.
            string display = cell.Text?.Trim() ?? string.Empty;
            // Text without a leading '=' after trimming is plain content, so null is returned.
            if (string.IsNullOrEmpty(display) || display[0] != '=') return null;
            return display;
        }
        catch (Exception ex) { Logging.Exception(ex); }

        return null;
    }

    // Returns the stored formula source for cells that report one:
    // Formula2 first, then FormulaArray, then Formula.
    private static string? ReadStoredFormula(IRange cell)
    {
        // Comparing with true treats a null HasFormula the same as false.
        if (cell.HasFormula != true) return null;

        return FirstNonEmpty(cell.Formula2, cell.FormulaArray, cell.Formula);
    }

    // Used after #NAME? detection, without requiring HasFormula.
    private static string? ReadStoredFormulaIgnoringHasFormula(IRange cell) =>
        FirstNonEmpty(cell.Formula2, cell.FormulaArray, cell.Formula);

    private static bool IsNameError(IRange? cell)
    {
        if (cell is null) return false;

        try
        {
            // Only the Name error counts; other CalcError values and all non-error values give
            // false.
            return cell.Value is CalcError error && error == CalcError.Name;
        }
        catch (Exception ex) { Logging.Exception(ex); return false; }
    }

    /// <summary>
    /// Whitespace-only strings are skipped like null. For ("", "  ", "=A1") the result is "=A1";
    /// when every value is blank the result is null.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (string? value in values)
        {
            if (!string.IsNullOrWhiteSpace(value)) return value;
        }

        return null;
    }

    /// <summary>
    /// One cell to rewrite: zero-based position, the formula text to assign, and whether it is
    /// written as an array formula.
    /// </summary>
    private readonly record struct FormulaCandidate(
        int Row,
        int Column,
        string Formula,
        bool UseArrayFormula);
}
