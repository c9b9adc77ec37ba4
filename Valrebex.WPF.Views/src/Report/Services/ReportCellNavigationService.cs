/*
 * Turns a click in a method report into a sample and compound selection elsewhere in the
 * application. A cell is resolved through a chain of lookups, from the spreadsheet's navigation
 * data down to matching the cell text against batch samples and compounds; a plot click is
 * resolved by walking up the element tree to a plot with a navigation target. Every path ends in
 * Navigate, which skips repeats within 250 ms, applies the position through the loaded results
 * grid or the selection coordinators, and records navigation history when the selection changed.
 * Static fields hold a re-entry flag and the last target, shared by all spreads.
 */
using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;
using Spreado.Visual;
using Spreado.Navigation;
using Spreado.Plots;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Valrebex.WPF.Views.Report.Services;

/// <summary>
/// Navigates to a sample and compound referenced by a report cell while the method report is open.
/// </summary>
internal static class ReportCellNavigationService
{
    /// <summary>
    /// Fixed identity passed as sender to the selection coordinators for changes made here.
    /// </summary>
    private static readonly object _navigationSender = new();
    /// <summary>
    /// Set while a cell-driven navigation runs, so a nested call through the public cell overload
    /// returns at once.
    /// </summary>
    private static bool _isNavigatingFromCell;
    /// <summary>
    /// Last applied target and its TickCount64 time in milliseconds, used by Navigate to drop a
    /// repeated request for the same target within 250 ms.
    /// </summary>
    private static string? _lastNavigatedSamplePath;
    private static string? _lastNavigatedCompoundName;
    private static long _lastNavigatedTick;

    /// <summary>
    /// Navigates from the worksheet's active cell (single-click input).
    /// </summary>
    public static void NavigateFromActiveCell(BelnoRex spread)
    {
        var worksheet = spread.Workbook?.ActiveSheet;
        // Holds the active cell, not a row index; its Row and Column are passed on.
        var row = worksheet?.ActiveCell;
        if (worksheet is null || row is null)
            return;

        NavigateFromCell(spread, worksheet, row.Row, row.Column);
    }

    /// <summary>
    /// Explicit navigation from a cell position.
    /// Takes the owning sheet explicitly so it works for cells on any worksheet in the workbook.
    /// </summary>
    public static void NavigateFromCell(IWorksheet worksheet, int row, int column, BelnoRex spread)
        => NavigateFromCell(spread, worksheet, row, column);

    /// <summary>
    /// Finds the worksheet by name ignoring case and navigates with the caller's text and value;
    /// the first match wins and no match does nothing. This overload does not set the re-entry
    /// flag.
    /// </summary>
    public static void NavigateFromCell(
        BelnoRex spread,
        IWorkbook workbook,
        string worksheetName,
        int row,
        int column,
        string cellText,
        object? cellValue = null)
    {
        if (ApplicationContext.Batch is null || workbook is null)
            return;

        foreach (var sheet in workbook.Worksheets)
        {
            if (!string.Equals(sheet.Name, worksheetName, StringComparison.OrdinalIgnoreCase))
                continue;

            NavigateFromCell(spread, sheet, row, column, cellText, cellValue);
            return;
        }
    }

    public static void NavigateFromCell(BelnoRex spread, IWorksheet worksheet, int row, int column)
    {
        if (_isNavigatingFromCell)
            return;

        if (!TryReadCell(worksheet, row, column, out var cellText, out var cellValue))
            return;

        _isNavigatingFromCell = true;
        try
        {
            NavigateFromCell(spread, worksheet, row, column, cellText, cellValue);
        }
        finally
        {
            // The finally block clears the flag even if navigation throws, so later clicks are not
            // blocked.
            _isNavigatingFromCell = false;
        }
    }

    public static bool TryNavigatePlotFromClick(BelnoRex spread, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject source)
            return false;

        return TryNavigateFromPlotElement(source);
    }

    /// <summary>
    /// Tries targets in order: navigation data for the cell, visualization data in the raw value,
    /// visualization data stored for the cell, the text as a sample path, then the text as a
    /// compound name in the row's sample, the current sample and finally the whole batch. The first
    /// hit navigates and returns; exceptions are logged, not rethrown.
    /// </summary>
    private static void NavigateFromCell(
        BelnoRex spread,
        IWorksheet worksheet,
        int row,
        int column,
        string? cellText,
        object? cellValue)
    {
        try
        {
            if (ApplicationContext.Batch is null)
                return;

            var workbook = worksheet.Workbook;
            if (workbook is null)
                return;

            // The returned bool is not checked; rowSamplePath is passed on as is to later steps.
            CellNavigation.TryGetRowSamplePath(spread, workbook, worksheet.Name, row, out var rowSamplePath);

            if (CellNavigation.TryGet(spread, workbook, worksheet.Name, row, column, out var target))
            {
                // A cell target may name a different sample than its row; PreferRowSample decides
                // which one wins.
                Navigate(PreferRowSample(target.SampleRelativePath, rowSamplePath), target.CompoundName);
                return;
            }

            // The raw value is read only when the caller did not supply one.
            cellValue ??= VisualCellValues.GetRawValue(worksheet, row, column);

            if (CellNavigation.TryGetTargetFromVisualizationData(cellValue, rowSamplePath, out target))
            {
                Navigate(target.SampleRelativePath, target.CompoundName);
                return;
            }

            if (VisualCellValues.TryGetVisualizationData(worksheet, row, column, out var visualizationData)
                && CellNavigation.TryGetTargetFromVisualizationData(visualizationData!, rowSamplePath, out target))
            {
                Navigate(target.SampleRelativePath, target.CompoundName);
                return;
            }

            var trimmedText = cellText?.Trim();
            if (string.IsNullOrWhiteSpace(trimmedText))
                return;

            if (TryFindSample(trimmedText) is not null)
            {
                // Text equal to a live sample path selects that sample with no compound.
                Navigate(trimmedText, null);
                return;
            }

            var compound = TryFindCompound(rowSamplePath, trimmedText);
            if (compound is not null)
            {
                Navigate(compound.Sample.RelativeFilePath, trimmedText);
                return;
            }

            // Falls back to the sample currently selected when the row gives no sample or lacks
            // that compound.
            var fallbackCompound = TryFindCompound(SampleSelectionCoordinator.Current.CurrentRelativePath, trimmedText);
            if (fallbackCompound is not null)
            {
                Navigate(fallbackCompound.Sample.RelativeFilePath, trimmedText);
                return;
            }

            // Takes the first non-deleted compound with that name in batch order, which may be in
            // any sample.
            var batchCompound = TryFindCompoundAcrossBatch(trimmedText);
            if (batchCompound is not null)
                Navigate(batchCompound.Sample.RelativeFilePath, trimmedText);
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
        }
    }

    private static bool TryReadCell(IWorksheet worksheet, int row, int column, out string? cellText, out object? cellValue)
    {
        cellText = null;
        cellValue = null;
        // Negative positions count as unreadable rather than being passed to the worksheet.
        if (row < 0 || column < 0)
            return false;

        try
        {
            cellText = worksheet.Cells[row, column]?.Text;
            cellValue = VisualCellValues.GetRawValue(worksheet, row, column);
            return true;
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
            return false;
        }
    }

    private static bool TryNavigateFromPlotElement(DependencyObject source)
    {
        for (var element = source; element is not null; element = GetParentObject(element))
        {
            // The first ancestor that is a LazyPlotControl with a non-null NavigationTarget
            // decides; the click then counts as handled even if Navigate does nothing.
            if (element is LazyPlotControl { NavigationTarget: { } target })
            {
                Navigate(target.SampleRelativePath, target.CompoundName);
                return true;
            }
        }

        return false;
    }

    private static DependencyObject? GetParentObject(DependencyObject current)
    {
        // Visual tree parents for Visual and Visual3D; a FlowDocument uses its Parent when set,
        // and other elements use the logical tree.
        if (current is Visual || current is Visual3D)
            return VisualTreeHelper.GetParent(current);
        if (current is FlowDocument flowDocument)
            return flowDocument.Parent ?? LogicalTreeHelper.GetParent(current);

        return LogicalTreeHelper.GetParent(current);
    }

    private static Sample? TryFindSample(string relativePath)
    {
        if (ApplicationContext.Batch is null || string.IsNullOrWhiteSpace(relativePath))
            return null;

        return ApplicationContext.Batch.Samples.FirstOrDefault(s =>
            !s.IsDeleted && PathsEqual(s.RelativeFilePath, relativePath));
    }

    /// <summary>
    /// Keeps the cell's sample unless it merely equals the current selection while the row names
    /// another. Example: current "A", cell "A", row "B" gives "B"; cell "C", row "B" gives "C". A
    /// blank value on either side yields the other.
    /// </summary>
    private static string? PreferRowSample(string? cellSamplePath, string? rowSamplePath)
    {
        if (string.IsNullOrWhiteSpace(rowSamplePath))
            return cellSamplePath;
        if (string.IsNullOrWhiteSpace(cellSamplePath))
            return rowSamplePath;

        var currentSample = SampleSelectionCoordinator.Current.CurrentRelativePath;
        if (PathsEqual(cellSamplePath, currentSample) && !PathsEqual(cellSamplePath, rowSamplePath))
            return rowSamplePath;

        return cellSamplePath;
    }

    private static Compound? TryFindCompound(string? samplePath, string compoundName)
    {
        if (ApplicationContext.Batch is null || string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(compoundName))
            return null;

        return ApplicationContext.Batch.Compounds.FirstOrDefault(c =>
            !c.IsDeleted &&
            PathsEqual(c.Sample.RelativeFilePath, samplePath) &&
            string.Equals(c.Analyte?.Name, compoundName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Last resort when raw names include multiple rows per compound (deviations, labels).
    /// </summary>
    private static Compound? TryFindCompoundAcrossBatch(string compoundName)
    {
        if (ApplicationContext.Batch is null || string.IsNullOrWhiteSpace(compoundName))
            return null;

        return ApplicationContext.Batch.Compounds.FirstOrDefault(c =>
            !c.IsDeleted &&
            string.Equals(c.Analyte?.Name, compoundName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Compares trimmed paths with '/' turned into '\' and case ignored, so "Run/S1.d" equals "
    /// run\S1.d". Blank input on either side never matches, even when both are blank.
    /// </summary>
    private static bool PathsEqual(string? left, string? right)
    {
        if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
            return false;

        return string.Equals(
            left.Trim().Replace('/', '\\'),
            right.Trim().Replace('/', '\\'),
            StringComparison.OrdinalIgnoreCase);
    }

    private static void Navigate(string? sampleRelativePath, string? compoundName)
    {
        if (string.IsNullOrWhiteSpace(sampleRelativePath))
            return;

        var samplePath = sampleRelativePath.Trim();
        // A null compound becomes empty so sample-only requests can match the last target.
        var compound = compoundName?.Trim() ?? string.Empty;
        var tick = Environment.TickCount64;

        // The same sample and compound within 250 ms is dropped. Example: a request at tick 10,000
        // after one at 9,800 returns here; at 10,300 it proceeds.
        if (PathsEqual(_lastNavigatedSamplePath, samplePath)
            && string.Equals(_lastNavigatedCompoundName, compound, StringComparison.OrdinalIgnoreCase)
            && tick - _lastNavigatedTick < 250)
        {
            return;
        }

        var resultsGrid = ResultsGridView.TryFindLoadedResultsGrid();
        var previousSamplePath = SampleSelectionCoordinator.Current.CurrentRelativePath;
        var previousCompoundName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName;

        var position = new SampleCompoundPosition
        {
            SampleRelativeFilePath = samplePath,
            AnalyteName = compound
        };

        try
        {
            // A loaded results grid applies the position itself; otherwise selection is set
            // directly through the coordinators.
            if (resultsGrid is not null)
                resultsGrid.ApplyPersistedSampleCompound(position);
            else
                ApplySampleCompoundViaCoordinators(position);

            // The last target is stored only after applying succeeded, so a failed attempt is not
            // debounced.
            _lastNavigatedSamplePath = samplePath;
            _lastNavigatedCompoundName = compound;
            _lastNavigatedTick = tick;

            // While BatchUiNavigationService reports recording suppressed, no history entry is
            // made here.
            if (BatchUiNavigationService.IsNavigationRecordSuppressed)
                return;

            var currentSamplePath = SampleSelectionCoordinator.Current.CurrentRelativePath;
            var currentCompoundName = AnalyteQuantSelectionCoordinator.Current.CurrentCompoundName?.CompoundName;
            // History is recorded only when the sample or compound selection actually changed,
            // compared before and after applying.
            if (PathsEqual(previousSamplePath, currentSamplePath)
                && string.Equals(previousCompoundName, currentCompoundName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            BatchUiNavigationService.RecordCurrentNavigationStateIfChanged();
        }
        catch (Exception ex)
        {
            Logging.Exception(ex);
        }
    }

    private static void ApplySampleCompoundViaCoordinators(SampleCompoundPosition position)
    {
        // Does nothing for an unknown or deleted sample.
        if (ApplicationContext.Batch is null)
            return;

        var sample = ApplicationContext.Batch.Samples.FirstOrDefault(s =>
            !s.IsDeleted && PathsEqual(s.RelativeFilePath, position.SampleRelativeFilePath));

        if (sample is null)
            return;

        // Suppression covers both selection changes so they are not recorded one by one; the
        // finally block ends it on every exit, including the early returns.
        BatchUiNavigationService.EnterSuppressNavigationRecord();
        try
        {
            // Sample selection is replaced only when the path differs, leaving an already selected
            // sample untouched.
            if (!PathsEqual(SampleSelectionCoordinator.Current.CurrentRelativePath, sample.RelativeFilePath))
                SampleSelectionCoordinator.Current.SetSelection(_navigationSender, new HashSet<Sample> { sample }, sample);

            if (string.IsNullOrWhiteSpace(position.AnalyteName))
                return;

            // The compound must belong to the chosen sample and match the analyte name ignoring
            // case; no match leaves only the sample selected.
            var compound = ApplicationContext.Batch.Compounds.FirstOrDefault(c =>
                !c.IsDeleted
                && PathsEqual(c.Sample.RelativeFilePath, sample.RelativeFilePath)
                && string.Equals(c.Analyte?.Name, position.AnalyteName, StringComparison.OrdinalIgnoreCase));

            if (compound is null)
                return;

            AnalyteQuantSelectionCoordinator.Current.SetSelection(_navigationSender,
                new HashSet<Compound> { compound },
                compound,
                null);
        }
        finally
        {
            BatchUiNavigationService.ExitSuppressNavigationRecord();
        }
    }
}
