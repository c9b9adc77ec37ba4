/*
 * Classifies a point in a BelnoRex control's own coordinates as a sheet tab, new-sheet tab, row or
 * column header, corner or cell area, and returns it as a SpreadHitInfo with row, column and, for
 * tabs, sheet index and name. TryGet runs three reflection-driven strategies in turn and keeps the
 * first non-null result: hit-test methods found on the control's UIManager or the control itself,
 * GetCell probes for each ViewportType member, and a walk up the WPF visual tree that matches
 * element type names. Header hits from the visual walk take their index from geometry, scanning
 * row or column bounds around a hint index, with synthetic bands for hidden or zero-size rows and
 * columns. The reflected ViewportType and GetCell method are cached in static fields shared by
 * every call.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Spreado.Viewport;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Maps a point in spreadsheet coordinates to a worksheet area (headers, tabs, cells, corner).
/// Tries UIManager hit-test reflection first, then ViewportType + GetCell,
/// then visual-tree name matching.
/// </summary>
internal static class SpreadDesignerHitTest
{
    /// <summary>
    /// Non-public members are included so that internal members of the grid library's types can be
    /// reached by reflection.
    /// </summary>
    private const BindingFlags _instanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Order in which viewport types are probed: tab strip, row header, column header, corner.</summary>
    private static readonly SpreadHitArea[] _viewportHitTestOrder =
    {
        SpreadHitArea.Tab,
        SpreadHitArea.RowHeader,
        SpreadHitArea.ColumnHeader,
        SpreadHitArea.Corner
    };

    /// <summary>
    /// Resolved lazily by EnsureGetCellMethod and shared by all calls and all BelnoRex instances,
    /// so the first control's assembly decides the type.
    /// </summary>
    private static Type? _viewportType;
    /// <summary>
    /// Stays null until a GetCell overload with the exact six-parameter signature is found, and
    /// while null the ViewportType strategy is skipped.
    /// </summary>
    private static System.Reflection.MethodInfo? _getCellWithViewport;

    /// <summary>Hit-test for right-click (and similar) using spreadsheet-local coordinates.</summary>
    internal static SpreadHitInfo? TryGet(BelnoRex spread, Point position)
    {
        // Each strategy returns null when it cannot classify the point, so a null from TryGet
        // means that all three failed.
        var fromUiManager = TryGetFromUiManager(spread, position);
        if (fromUiManager.HasValue)
        {
            return fromUiManager;
        }

        var fromViewportType = TryGetFromViewportType(spread, position);
        if (fromViewportType.HasValue)
        {
            return fromViewportType;
        }

        return TryGetFromVisualTree(spread, position);
    }

    /// <summary>Prefer GrapeCity <c>HitPoint</c> from the event args; fall back to cursor position.</summary>
    internal static SpreadHitInfo? TryGet(BeforeRightClickEventArgs e, BelnoRex spread)
    {
        // HitPoint is read by reflection, so an args type with no Point-valued HitPoint property
        // falls back to the mouse position relative to the spread.
        var point = ReadHitPoint(e) ?? Mouse.GetPosition(spread);
        return TryGet(spread, point);
    }

    /// <summary>
    /// Returns null when the property is missing or its value is not a Point, which lets the caller
    /// use the cursor position instead.
    /// </summary>
    private static Point? ReadHitPoint(BeforeRightClickEventArgs e)
    {
        var prop = e.GetType().GetProperty("HitPoint", _instanceMembers);
        return prop?.GetValue(e) is Point p ? p : null;
    }

    /// <summary>BelnoRex.GetCell(visual, point, ViewportType, ...).</summary>
    private static SpreadHitInfo? TryGetFromViewportType(BelnoRex spread, Point position)
    {
        // Fills the cached type and method on first use, and repeats the lookup on later calls for
        // as long as either one is still missing.
        EnsureGetCellMethod(spread);
        // The enum check matters because each member name is later turned into a value with
        // Enum.Parse.
        if (_getCellWithViewport is null || _viewportType is null || !_viewportType.IsEnum)
        {
            return null;
        }

        // The outer loop fixes the priority order, tab strip first, and the inner loop tries every
        // enum member whose name maps to that area, so the first successful probe wins. Names that
        // map to Viewport or Unknown never match an entry in the order and are never probed.
        foreach (var area in _viewportHitTestOrder)
        {
            foreach (var name in Enum.GetNames(_viewportType))
            {
                if (MapViewportTypeName(name) != area)
                {
                    continue;
                }

                if (!TryHitViewport(spread, position, name))
                {
                    continue;
                }

                // The probe only confirms the area, and the row and column come separately from
                // GetCellLocation, defaulting to 0 when that reports no cell.
                ResolveCellLocation(spread, position, area, out var row, out var column);
                return new SpreadHitInfo(area, row, column, 1, 1);
            }
        }

        return null;
    }


    private static void EnsureGetCellMethod(BelnoRex spread)
    {
        if (_getCellWithViewport is not null && _viewportType is not null)
        {
            return;
        }

        // Searches the control's own assembly under two known full names, then by simple type name
        // across all of its types.
        var assembly = spread.GetType().Assembly;
        _viewportType =
            assembly.GetType("GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewportType")
            ?? assembly.GetType("GrapeCity.Wpf.SpreadSheet.Views.Report.ViewportType")
            ?? assembly.GetTypes().FirstOrDefault(t => t.Name == "ViewportType");

        if (_viewportType is null)
        {
            return;
        }

        // Matches only the overload with these exact parameter types; the two int parameters are
        // by-reference, as the MakeByRefType calls declare.
        _getCellWithViewport = spread.GetType().GetMethod(
            "GetCell",
            _instanceMembers,
            null,
            new[]
            {
                typeof(Visual),
                typeof(Point),
                _viewportType,
                typeof(bool),
                typeof(int).MakeByRefType(),
                typeof(int).MakeByRefType()
            },
            null);
    }

    private static bool TryHitViewport(BelnoRex spread, Point spreadPosition, string viewportTypeName)
    {
        if (_getCellWithViewport is null || _viewportType is null)
        {
            return false;
        }

        // Anchor the test to the visual under the point, and remap the point into it.
        if (spread.InputHitTest(spreadPosition) is not Visual element)
        {
            return false;
        }

        var localPoint = spreadPosition;
        if (element != spread)
        {
            // When no transform can be built between the two visuals, the untransformed spread
            // point is passed on.
            localPoint = spread.TransformToVisual(element)?.Transform(spreadPosition) ?? spreadPosition;
        }

        var viewport = Enum.Parse(_viewportType, viewportTypeName);
        var row = 0;
        var column = 0;
        // The row and column slots receive the by-reference outputs of GetCell, and only the
        // method's return value is inspected here.
        object?[] arguments = { element, localPoint, viewport, false, row, column };

        // A hit counts only when GetCell returns a Visual; null or any other return type is
        // treated as a miss for this viewport type.
        return _getCellWithViewport.Invoke(spread, arguments) is Visual;
    }

    private static bool TryGetCellLocation(BelnoRex spread, Point spreadPosition, out int row, out int column)
    {
        row = -1;
        column = -1;
        // The reported indices are treated as one-based with values below 1 meaning no cell, so a
        // report of row 3, column 2 becomes row 2, column 1 here.
        spread.GetCellLocation(spreadPosition, out var spreadRow, out var spreadColumn);
        if (spreadRow < 1 || spreadColumn < 1)
        {
            return false;
        }

        row = spreadRow - 1;
        column = spreadColumn - 1;
        return true;
    }

    private static void ResolveCellLocation(
        BelnoRex spread,
        Point spreadPosition,
        SpreadHitArea area,
        out int row,
        out int column)
    {
        // Both outputs stay 0 when the point does not map to a cell, so callers always receive a
        // usable non-negative location.
        row = 0;
        column = 0;
        if (!TryGetCellLocation(spread, spreadPosition, out var locatedRow, out var locatedColumn))
        {
            return;
        }

        row = locatedRow;
        column = locatedColumn;
    }

    /// <summary>
    /// Header visuals expose collapsed indices in one space while
    /// <see cref="BelnoRex.GetCellLocation"/> can report another.
    /// Scan visual header bands surrounding the cell-location hint first.
    /// </summary>
    private static void ResolveHeaderIndices(
        BelnoRex spread,
        Point spreadPosition,
        DependencyObject headerNode,
        SpreadHitArea area,
        out int row,
        out int column)
    {
        // A row header hit always reports column 0, and a column header hit reports row 0 with its
        // column clamped to at least 0.
        var hasCellLocation = TryGetCellLocation(spread, spreadPosition, out var locatedRow, out var locatedColumn);
        if (area == SpreadHitArea.RowHeader)
        {
            row = ResolveRowHeaderIndex(spread, spreadPosition, headerNode, hasCellLocation, locatedRow);
            column = 0;
            return;
        }

        column = ResolveColumnHeaderIndex(
            spread, spreadPosition, headerNode, hasCellLocation, locatedColumn);
        if (column < 0)
        {
            column = 0;
        }

        row = 0;
    }

    private static int ResolveRowHeaderIndex(
        BelnoRex spread,
        Point spreadPosition,
        DependencyObject headerNode,
        bool hasCellLocation,
        int locatedRow)
    {
        // Reads Row, then RowIndex, from the header element and then from its DataContext; -1
        // means neither source exposed a non-negative index.
        var visualRow = ReadIndexFromVisual(headerNode, nameof(SpreadHitInfo.Row), "RowIndex");
        // The hint prefers the header's own index, then the cell-location row, and -1 makes the
        // geometry scan cover every row up to its limit.
        var hintRow = visualRow >= 0 ? visualRow : hasCellLocation && locatedRow >= 0 ? locatedRow : -1;

        // Geometry takes precedence because a band that contains the point, or lies within
        // tolerance of it, is the most direct evidence of the row.
        if (TryGetRowFromHeaderGeometry(spread, spreadPosition, hintRow, out var geometryRow))
        {
            return geometryRow;
        }

        var worksheet = spread.Workbook?.ActiveSheet;
        if (worksheet is not null)
        {
            // Prefer the actual row header band over GetCellLocation without geometry —
            // for collapsed/zero-height rows GetCellLocation often returns the preceding row.
            if (visualRow >= 0
                && visualRow < worksheet.RowCount
                && ShouldPreferRowHeaderVisualIndex(worksheet, visualRow, hasCellLocation, locatedRow))
            {
                return visualRow;
            }

            if (hasCellLocation && locatedRow >= 0)
            {
                return locatedRow;
            }
        }

        if (visualRow >= 0)
        {
            return visualRow;
        }

        // Reached only when there is no worksheet and no index from the header visual; yields 0
        // whenever the location is negative.
        return Math.Max(0, locatedRow);
    }

    /// <summary>
    /// Decides whether the header visual's index overrides the GetCellLocation row. Example: visual
    /// row 5 and located row 4, with row 4 hidden and row 5 visible, returns true; if row 5 itself
    /// is collapsed it returns true regardless of the located row.
    /// </summary>
    private static bool ShouldPreferRowHeaderVisualIndex(
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        int visualRow,
        bool hasCellLocation,
        int locatedRow)
    {
        if (IsCollapsedDataRow(worksheet, visualRow))
        {
            return true;
        }

        if (!hasCellLocation || locatedRow < 0)
        {
            return visualRow >= 0;
        }

        // Agreement returns false, but the caller then returns the located row, which equals the
        // visual row in this case.
        if (locatedRow == visualRow)
        {
            return false;
        }

        return IsCollapsedDataRow(worksheet, locatedRow) && !IsCollapsedDataRow(worksheet, visualRow);
    }

    /// <summary>
    /// A row counts as collapsed when hidden or when its height is not strictly positive, which
    /// also covers a NaN height; indices outside the sheet count as not collapsed.
    /// </summary>
    private static bool IsCollapsedDataRow(GrapeCity.Spreadsheet.IWorksheet worksheet, int row)
    {
        if (row < 0 || row >= worksheet.RowCount)
        {
            return false;
        }

        var rowRange = worksheet.Rows[row];
        return rowRange.Hidden || !(rowRange.RowHeight > 0);
    }

    /// <summary>
    /// Finds the row whose header band holds the point's Y, or failing that the nearest band center
    /// within 20 units, scanning a window around the hint first and then the rest of the searched
    /// range.
    /// </summary>
    private static bool TryGetRowFromHeaderGeometry(
        BelnoRex spread,
        Point spreadPosition,
        int hintRow,
        out int row)
    {
        row = -1;
        var worksheet = spread.Workbook?.ActiveSheet;
        // SpreadViewport.TryGet with arguments 0, 0 supplies the viewport whose Visual and
        // GetRangeBounds define the coordinate space for every band below.
        if (worksheet is null || !SpreadViewport.TryGet(spread, 0, 0, out var viewport))
        {
            return false;
        }

        var element = viewport.Visual;
        // Band rectangles are in the viewport visual's coordinates, so the point is moved into the
        // same space before comparing.
        var localPoint = spread.TransformToVisual(element)?.Transform(spreadPosition) ?? spreadPosition;

        var lastRow = worksheet.RowCount - 1;
        if (worksheet.UsedRange is { } usedRange)
        {
            // Caps the scan at 32 rows past the used range. Example: used range ending at row 10
            // limits the search to row 42, or to the last sheet row if that is smaller.
            lastRow = Math.Min(lastRow, usedRange.Row2 + 32);
        }

        const int RowSearchRadius = 64;
        int firstRow;
        int lastRowScan;
        if (hintRow >= 0)
        {
            // Example: a hint of 100 with radius 64 scans rows 36 through 164, clamped to the
            // limit above; a hint of 10 starts at row 0.
            firstRow = Math.Max(0, hintRow - RowSearchRadius);
            lastRowScan = Math.Min(lastRow, hintRow + RowSearchRadius);
        }
        else
        {
            firstRow = 0;
            lastRowScan = lastRow;
        }

        // The best candidate and its distance are passed by reference through every scan, so the
        // nearest band is tracked across the window and both remaining ranges.
        var bestRow = -1;
        var bestDistance = double.MaxValue;
        if (ScanRowHeaderGeometry(
                viewport, worksheet, localPoint, firstRow, lastRowScan, ref bestRow, ref bestDistance, out row))
        {
            return true;
        }

        // With no hint the first scan already covered 0 through the limit, so the remaining ranges
        // are scanned only when a window was used.
        if (hintRow >= 0)
        {
            if (firstRow > 0
                && ScanRowHeaderGeometry(
                    viewport, worksheet, localPoint, 0, firstRow - 1, ref bestRow, ref bestDistance, out row))
            {
                return true;
            }

            if (lastRowScan < lastRow
                && ScanRowHeaderGeometry(
                    viewport, worksheet, localPoint, lastRowScan + 1, lastRow, ref bestRow, ref bestDistance, out row))
            {
                return true;
            }
        }

        const double ClosestRowToleranceDip = 20d;
        // A nearest band farther than 20 units from the point is rejected, letting the caller fall
        // back to index-based resolution.
        if (bestRow < 0 || bestDistance > ClosestRowToleranceDip)
        {
            return false;
        }

        row = bestRow;
        return true;
    }

    /// <summary>
    /// Returns at the first band whose half-open Y range contains the point. Otherwise it records
    /// the band center nearest to the point, updating only on a strictly smaller distance so the
    /// lower row keeps ties.
    /// </summary>
    private static bool ScanRowHeaderGeometry(
        SpreadViewport viewport,
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        Point localPoint,
        int firstRow,
        int lastRow,
        ref int bestRow,
        ref double bestDistance,
        out int exactRow)
    {
        exactRow = -1;
        for (var r = firstRow; r <= lastRow; r++)
        {
            if (!TryGetRowHeaderBandRect(viewport, worksheet, r, out var band))
            {
                continue;
            }

            // Top is inclusive and Bottom exclusive, so a point on the line between two rows
            // belongs to the lower one.
            if (localPoint.Y >= band.Top && localPoint.Y < band.Bottom)
            {
                exactRow = r;
                return true;
            }

            var distance = Math.Abs(localPoint.Y - (band.Top + band.Height / 2d));
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestRow = r;
            }
        }

        return false;
    }

    private static bool TryGetRowHeaderBandRect(
        SpreadViewport viewport,
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        int row,
        out Rect band)
    {
        band = default;
        if (row < 0 || row >= worksheet.RowCount)
        {
            return false;
        }

        try
        {
            // The bounds of the cell in column 0 give the row's vertical extent; a library
            // InvalidOperationException makes the row skipped instead of ending the scan.
            band = viewport.GetRangeBounds(new Reference(row, 0, row, 0), false);
        }
        catch (InvalidOperationException)
        {
            return false;
        }

        // Any row the viewport lays out with positive height is used as reported, collapsed or
        // not.
        if (band.Height > 0)
        {
            return true;
        }

        // Only hidden or zero-height rows get a synthetic band; a visible row reported with no
        // height is skipped.
        if (!IsCollapsedDataRow(worksheet, row))
        {
            return false;
        }

        var height = GetCollapsedRowHeaderBandHeight(worksheet, row);
        if (height <= 0)
        {
            return false;
        }

        // Places the synthetic band at the previous row's bottom edge. Example: row 4 hidden with
        // height 15 and row 3 ending at 80 gives a band from 80 to 95. Rows are scanned upward
        // from the lowest index, so this band is tested before a following row that starts at the
        // same edge, and points there resolve to the collapsed row.
        if (row > 0)
        {
            try
            {
                var previous = viewport.GetRangeBounds(new Reference(row - 1, 0, row - 1, 0), false);
                if (previous.Height > 0)
                {
                    band = new Rect(band.X, previous.Bottom, Math.Max(band.Width, 1), height);
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        // Without a laid-out previous row, the band starts at the position GetRangeBounds reported
        // for the row itself.
        band = new Rect(band.X, band.Y, Math.Max(band.Width, 1), height);
        return band.Height > 0;
    }

    private static double GetCollapsedRowHeaderBandHeight(GrapeCity.Spreadsheet.IWorksheet worksheet, int row)
    {
        var rowRange = worksheet.Rows[row];
        // A hidden row keeps its stored height when positive; otherwise a fixed 20-unit band is
        // used so the row can still be hit.
        return rowRange.RowHeight > 0 ? rowRange.RowHeight : 20;
    }

    private static int ResolveColumnHeaderIndex(
        BelnoRex spread,
        Point spreadPosition,
        DependencyObject headerNode,
        bool hasCellLocation,
        int locatedColumn)
    {
        // Reads Column, ColumnIndex, then Col from the header element and then from its
        // DataContext; -1 means no non-negative index was found.
        var visualColumn = ReadIndexFromVisual(headerNode, nameof(SpreadHitInfo.Column), "ColumnIndex", "Col");
        var hintColumn = visualColumn >= 0 ? visualColumn : hasCellLocation && locatedColumn >= 0 ? locatedColumn : -1;

        // Same order as for rows: geometry first, then the visual index when the worksheet favors
        // it, then GetCellLocation, then the visual index, then 0.
        if (TryGetColumnFromHeaderGeometry(spread, spreadPosition, hintColumn, out var geometryColumn))
        {
            return geometryColumn;
        }

        var worksheet = spread.Workbook?.ActiveSheet;
        if (worksheet is not null)
        {
            // Same rationale as row headers: a visual at a collapsed/zero-width column header
            // must not be overridden by GetCellLocation, which can report the preceding column.
            if (visualColumn >= 0
                && visualColumn < worksheet.ColumnCount
                && ShouldPreferColumnHeaderVisualIndex(worksheet, visualColumn, hasCellLocation, locatedColumn))
            {
                return visualColumn;
            }

            if (hasCellLocation && locatedColumn >= 0)
            {
                return locatedColumn;
            }
        }

        if (visualColumn >= 0)
        {
            return visualColumn;
        }

        return Math.Max(0, locatedColumn);
    }

    /// <summary>
    /// Mirrors ShouldPreferRowHeaderVisualIndex: true when the visual column is collapsed, or when
    /// the located column is collapsed and the visual one is not.
    /// </summary>
    private static bool ShouldPreferColumnHeaderVisualIndex(
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        int visualColumn,
        bool hasCellLocation,
        int locatedColumn)
    {
        if (IsCollapsedDataColumn(worksheet, visualColumn))
        {
            return true;
        }

        if (!hasCellLocation || locatedColumn < 0)
        {
            return visualColumn >= 0;
        }

        if (locatedColumn == visualColumn)
        {
            return false;
        }

        return IsCollapsedDataColumn(worksheet, locatedColumn) && !IsCollapsedDataColumn(worksheet, visualColumn);
    }

    /// <summary>
    /// Hidden columns, and columns whose width is not strictly positive, including NaN, count as
    /// collapsed; out-of-range indices do not.
    /// </summary>
    private static bool IsCollapsedDataColumn(GrapeCity.Spreadsheet.IWorksheet worksheet, int column)
    {
        if (column < 0 || column >= worksheet.ColumnCount)
        {
            return false;
        }

        var columnRange = worksheet.Columns[column];
        return columnRange.Hidden || !(columnRange.ColumnWidth > 0);
    }

    /// <summary>
    /// Column counterpart of TryGetRowFromHeaderGeometry, comparing X positions against column
    /// header bands with the same window, margin and 20-unit tolerance.
    /// </summary>
    private static bool TryGetColumnFromHeaderGeometry(
        BelnoRex spread,
        Point spreadPosition,
        int hintColumn,
        out int column)
    {
        column = -1;
        var worksheet = spread.Workbook?.ActiveSheet;
        if (worksheet is null || !SpreadViewport.TryGet(spread, 0, 0, out var viewport))
        {
            return false;
        }

        var element = viewport.Visual;
        var localPoint = spread.TransformToVisual(element)?.Transform(spreadPosition) ?? spreadPosition;

        // Limit the scan to the used range plus a margin.
        var lastColumn = worksheet.ColumnCount - 1;
        if (worksheet.UsedRange is { } usedRange)
        {
            lastColumn = Math.Min(lastColumn, usedRange.Column2 + 32);
        }

        // Scan a window around the hint first, then the remaining columns.
        const int ColumnSearchRadius = 64;
        int firstColumn;
        int lastColumnScan;
        if (hintColumn >= 0)
        {
            firstColumn = Math.Max(0, hintColumn - ColumnSearchRadius);
            lastColumnScan = Math.Min(lastColumn, hintColumn + ColumnSearchRadius);
        }
        else
        {
            firstColumn = 0;
            lastColumnScan = lastColumn;
        }

        var bestColumn = -1;
        var bestDistance = double.MaxValue;
        if (ScanColumnHeaderGeometry(
                viewport, worksheet, localPoint, firstColumn, lastColumnScan, ref bestColumn, ref bestDistance, out column))
        {
            return true;
        }

        if (hintColumn >= 0)
        {
            if (firstColumn > 0
                && ScanColumnHeaderGeometry(
                    viewport, worksheet, localPoint, 0, firstColumn - 1, ref bestColumn, ref bestDistance, out column))
            {
                return true;
            }

            if (lastColumnScan < lastColumn
                && ScanColumnHeaderGeometry(
                    viewport, worksheet, localPoint, lastColumnScan + 1, lastColumn, ref bestColumn, ref bestDistance, out column))
            {
                return true;
            }
        }

        const double ClosestColumnToleranceDip = 20d;
        if (bestColumn < 0 || bestDistance > ClosestColumnToleranceDip)
        {
            return false;
        }

        column = bestColumn;
        return true;
    }

    /// <summary>
    /// Returns at the first band whose half-open X range contains the point; otherwise tracks the
    /// nearest band center, with the lower column kept on ties.
    /// </summary>
    private static bool ScanColumnHeaderGeometry(
        SpreadViewport viewport,
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        Point localPoint,
        int firstColumn,
        int lastColumn,
        ref int bestColumn,
        ref double bestDistance,
        out int exactColumn)
    {
        exactColumn = -1;
        for (var c = firstColumn; c <= lastColumn; c++)
        {
            if (!TryGetColumnHeaderBandRect(viewport, worksheet, c, out var band))
            {
                continue;
            }

            if (localPoint.X >= band.Left && localPoint.X < band.Right)
            {
                exactColumn = c;
                return true;
            }

            var distance = Math.Abs(localPoint.X - (band.Left + band.Width / 2d));
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestColumn = c;
            }
        }

        return false;
    }

    /// <summary>
    /// Visual bounds for a column header; falls back to neighboring column edges for collapsed columns.
    /// </summary>
    private static bool TryGetColumnHeaderBandRect(
        SpreadViewport viewport,
        GrapeCity.Spreadsheet.IWorksheet worksheet,
        int column,
        out Rect band)
    {
        band = default;
        if (column < 0 || column >= worksheet.ColumnCount)
        {
            return false;
        }

        try
        {
            // Uses the bounds of the column's cell in row 0 for its horizontal extent; an
            // InvalidOperationException skips the column.
            band = viewport.GetRangeBounds(new Reference(0, column, 0, column), false);
        }
        catch (InvalidOperationException)
        {
            return false;
        }

        if (band.Width > 0)
        {
            return true;
        }

        if (!IsCollapsedDataColumn(worksheet, column))
        {
            return false;
        }

        var width = GetCollapsedColumnHeaderBandWidth(worksheet, column);
        if (width <= 0)
        {
            return false;
        }

        if (column > 0)
        {
            try
            {
                var previous = viewport.GetRangeBounds(new Reference(0, column - 1, 0, column - 1), false);
                if (previous.Width > 0)
                {
                    // A collapsed column's band starts at the previous column's right edge, so
                    // points just past that edge resolve to the collapsed column, which is scanned
                    // before the next column.
                    band = new Rect(previous.Right, band.Y, width, Math.Max(band.Height, 1));
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        band = new Rect(band.X, band.Y, width, Math.Max(band.Height, 1));
        return band.Width > 0;
    }

    private static double GetCollapsedColumnHeaderBandWidth(GrapeCity.Spreadsheet.IWorksheet worksheet, int column)
    {
        var columnRange = worksheet.Columns[column];
        // Uses the stored width when positive, otherwise a 20-unit band so a zero-width column
        // stays clickable.
        return columnRange.ColumnWidth > 0 ? columnRange.ColumnWidth : 20;
    }

    /// <summary>
    /// Euclidean distance from the point to the nearest edge of the rectangle, 0 inside it.
    /// Example: point (0, 0) against a rectangle whose top-left is (3, 4) gives dx 3, dy 4,
    /// distance 5.
    /// </summary>
    private static double DistanceToRect(Point point, Rect rect)
    {
        var dx = point.X < rect.Left ? rect.Left - point.X
            : point.X > rect.Right ? point.X - rect.Right
            : 0;
        var dy = point.Y < rect.Top ? rect.Top - point.Y
            : point.Y > rect.Bottom ? point.Y - rect.Bottom
            : 0;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>Reads an index from the visual itself, then from its data context.</summary>
    private static int ReadIndexFromVisual(DependencyObject node, params string[] propertyNames)
    {
        // Property names are tried in the given order, and negative values are skipped as if
        // absent.
        var direct = ReadInt(node, propertyNames);
        if (direct >= 0)
        {
            return direct;
        }

        // DataContext is read through GetValue, so this works for any DependencyObject, not only
        // FrameworkElement.
        var dataContext = node.GetValue(FrameworkElement.DataContextProperty);
        if (dataContext is not null)
        {
            var fromContext = ReadInt(dataContext, propertyNames);
            if (fromContext >= 0)
            {
                return fromContext;
            }
        }

        return -1;
    }

    /// <summary>
    /// Maps a ViewportType member name to an area by substring, testing row header, column header,
    /// tab, corner, then cell names, so the first matching rule decides. Bare "Row" and "Column"
    /// must match exactly, so a name that only contains them falls through to the later rules.
    /// </summary>
    private static SpreadHitArea MapViewportTypeName(string name)
    {
        if (name.Contains("RowHeader", StringComparison.OrdinalIgnoreCase)
            || name.Equals("Row", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.RowHeader;
        }

        if (name.Contains("ColumnHeader", StringComparison.OrdinalIgnoreCase)
            || name.Contains("ColHeader", StringComparison.OrdinalIgnoreCase)
            || name.Equals("Column", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.ColumnHeader;
        }

        if (name.Contains("Tab", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.Tab;
        }

        if (name.Contains("Corner", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.Corner;
        }

        if (name.Contains("Viewport", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Cell", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Data", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.Viewport;
        }

        return SpreadHitArea.Unknown;
    }

    private static SpreadHitInfo? TryGetFromUiManager(BelnoRex spread, Point position)
    {
        // Every step is reflection over the control, so a missing UIManager property or a null
        // value skips straight to the control's own methods.
        var uiManagerProperty = spread.GetType().GetProperty("UIManager", _instanceMembers);
        if (uiManagerProperty?.GetValue(spread) is not { } uiManager)
        {
            return null;
        }

        var uiManagerType = uiManager.GetType();
        // Candidates are every one-Point-parameter method named, or returning a type named, with
        // "HitTest". GetMethods returns them in no guaranteed order, and the first result that
        // parses to a known area wins.
        foreach (var method in uiManagerType.GetMethods(_instanceMembers))
        {
            if (!IsHitTestMethod(method))
            {
                continue;
            }

            var result = method.Invoke(uiManager, new object[] { position });
            if (result is null)
            {
                continue;
            }

            var info = Parse(result);
            if (info.Area != SpreadHitArea.Unknown)
            {
                return info;
            }
        }

        var spreadType = spread.GetType();
        // Second source: one-Point overloads of NewHitTestInformation on the control itself, with
        // results parsed the same way.
        foreach (var method in spreadType.GetMethods(_instanceMembers))
        {
            if (method.Name != "NewHitTestInformation")
            {
                continue;
            }

            var parameters = method.GetParameters();
            if (parameters.Length != 1 || parameters[0].ParameterType != typeof(Point))
            {
                continue;
            }

            var result = method.Invoke(spread, new object[] { position });
            if (result is null)
            {
                continue;
            }

            var info = Parse(result);
            if (info.Area != SpreadHitArea.Unknown)
            {
                return info;
            }
        }

        return null;
    }

    private static bool IsHitTestMethod(System.Reflection.MethodInfo method)
    {
        var parameters = method.GetParameters();
        if (parameters.Length != 1 || parameters[0].ParameterType != typeof(Point))
        {
            return false;
        }

        return method.Name.Contains("HitTest", StringComparison.OrdinalIgnoreCase)
            || method.ReturnType.Name.Contains("HitTest", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Walks from the element under the point up through its visual parents, stopping before the
    /// BelnoRex root; the first ancestor whose type name matches a rule decides the area.
    /// </summary>
    private static SpreadHitInfo? TryGetFromVisualTree(BelnoRex spread, Point position)
    {
        if (spread.InputHitTest(position) is not DependencyObject hit)
        {
            return null;
        }

        DependencyObject? node = hit;
        while (node is not null && node is not BelnoRex)
        {
            var name = node.GetType().Name;
            // The new-sheet check must come first, because such a tab can also carry SheetTab or
            // Tab in its type name.
            if (IsNewSheetTabVisual(name, node))
            {
                return new SpreadHitInfo(SpreadHitArea.NewTab, 0, 0, 1, 1);
            }

            if (name.Contains("SheetTab", StringComparison.OrdinalIgnoreCase))
            {
                return new SpreadHitInfo(
                    SpreadHitArea.Tab,
                    0,
                    0,
                    1,
                    1,
                    ReadTabIndex(node, spread),
                    ReadTabSheetName(node, spread));
            }

            if (name.Contains("ColumnHeader", StringComparison.OrdinalIgnoreCase))
            {
                ResolveHeaderIndices(spread, position, node, SpreadHitArea.ColumnHeader, out var row, out var column);
                return new SpreadHitInfo(SpreadHitArea.ColumnHeader, row, column, 1, 1);
            }

            // Because && binds tighter than ||, any RowHeader name matches, while a
            // HeaderDisplayControl matches only when its name lacks Column.
            if (name.Contains("RowHeader", StringComparison.OrdinalIgnoreCase)
                || name.Contains("HeaderDisplayControl", StringComparison.OrdinalIgnoreCase)
                && !name.Contains("Column", StringComparison.OrdinalIgnoreCase))
            {
                ResolveHeaderIndices(spread, position, node, SpreadHitArea.RowHeader, out var row, out var column);
                return new SpreadHitInfo(SpreadHitArea.RowHeader, row, column, 1, 1);
            }

            node = VisualTreeHelper.GetParent(node);
        }

        return null;
    }

    private static int ReadTabIndex(DependencyObject tabElement, BelnoRex spread)
    {
        // An index-style property on the tab's DataContext wins; otherwise the tab's sheet name is
        // looked up among the workbook's worksheets.
        var dataContext = tabElement.GetValue(FrameworkElement.DataContextProperty);
        if (dataContext is not null)
        {
            // Index-style properties only; the sheet name is resolved below.
            var index = ReadInt(dataContext, "Index", "SheetIndex", "TabIndex");
            if (index >= 0)
            {
                return index;
            }
        }

        var sheetName = ReadTabSheetName(tabElement, spread);
        if (sheetName is null || spread.Workbook is null)
        {
            return -1;
        }

        // Names are compared case-insensitively and the first matching worksheet's position is
        // returned; -1 when none matches.
        for (var i = 0; i < spread.Workbook.Worksheets.Count; i++)
        {
            if (string.Equals(spread.Workbook.Worksheets[i].Name, sheetName, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }

    private static string? ReadTabSheetName(DependencyObject tabElement, BelnoRex spread)
    {
        var dataContext = tabElement.GetValue(FrameworkElement.DataContextProperty);
        // Tries SheetName, Name, then Text on the DataContext, then on the element itself; blank
        // strings count as missing.
        var label = dataContext is not null
            ? ReadString(dataContext, "SheetName", "Name", "Text") ??
              ReadString(tabElement, "SheetName", "Name", "Text")
            : ReadString(tabElement, "SheetName", "Name", "Text");

        if (!string.IsNullOrWhiteSpace(label))
        {
            return label;
        }

        // Falls back to the tab's visible text, returned only when it equals a worksheet name.
        return MatchWorksheetNameFromTabLabel(tabElement, spread);
    }

    private static string? MatchWorksheetNameFromTabLabel(DependencyObject tabElement, BelnoRex spread)
    {
        var displayText = FindDescendantText(tabElement);
        if (string.IsNullOrWhiteSpace(displayText) || spread.Workbook is null)
        {
            return null;
        }

        displayText = displayText.Trim();
        foreach (var worksheet in spread.Workbook.Worksheets)
        {
            // Returns the worksheet's own spelling of the name, not the displayed text, when the
            // two differ only in case.
            if (string.Equals(worksheet.Name, displayText, StringComparison.OrdinalIgnoreCase))
            {
                return worksheet.Name;
            }
        }

        return null;
    }

    /// <summary>
    /// Type names mentioning new, insert or add sheet match directly; other tab or button types
    /// match only when their first displayed text is a plus sign, ASCII or full-width.
    /// </summary>
    private static bool IsNewSheetTabVisual(string typeName, DependencyObject node)
    {
        if (typeName.Contains("NewSheet", StringComparison.OrdinalIgnoreCase)
            || typeName.Contains("InsertSheet", StringComparison.OrdinalIgnoreCase)
            || typeName.Contains("AddSheet", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (!typeName.Contains("Tab", StringComparison.OrdinalIgnoreCase)
            && !typeName.Contains("Button", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var text = FindDescendantText(node)?.Trim();
        return text is "+" or "＋";
    }

    /// <summary>
    /// Depth-first search in visual child order that returns the first non-blank TextBlock text,
    /// checking a node before its children.
    /// </summary>
    private static string? FindDescendantText(DependencyObject? root)
    {
        if (root is TextBlock textBlock)
        {
            var direct = textBlock.Text;
            if (!string.IsNullOrWhiteSpace(direct))
            {
                return direct;
            }
        }

        var children = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < children; i++)
        {
            var nested = FindDescendantText(VisualTreeHelper.GetChild(root, i));
            if (nested is not null)
            {
                return nested;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a SpreadHitInfo from a library hit-test result by property names. Row and column are
    /// clamped to at least 0 and counts to at least 1, while the sheet index may stay -1 and the
    /// sheet name null.
    /// </summary>
    private static SpreadHitInfo Parse(object hitInformation)
    {
        var infoType = hitInformation.GetType();
        var contextMenuType = infoType.GetProperty("ContextMenuType", _instanceMembers)?.GetValue(hitInformation);
        // ContextMenuType is preferred, and HitTestType is read only when ContextMenuType is
        // missing or null.
        var hitTestType = contextMenuType ?? infoType.GetProperty("HitTestType", _instanceMembers)?.GetValue(hitInformation);

        var area = ParseContextMenuType(hitTestType);
        var row = Math.Max(0, ReadInt(hitInformation, nameof(SpreadHitInfo.Row), "RowIndex"));
        var column = Math.Max(0, ReadInt(hitInformation, nameof(SpreadHitInfo.Column), "ColumnIndex"));
        var rowCount = Math.Max(1, ReadInt(hitInformation, "RowCount"));
        var columnCount = Math.Max(1, ReadInt(hitInformation, "ColumnCount"));
        var sheetIndex = ReadInt(hitInformation, "SheetIndex", "TabIndex");
        var sheetName = ReadString(hitInformation, "SheetName", "Name");

        return new SpreadHitInfo(area, row, column, rowCount, columnCount, sheetIndex, sheetName);
    }

    /// <summary>
    /// Enum values are classified by their member name and other values by ToString; null gives
    /// Unknown.
    /// </summary>
    private static SpreadHitArea ParseContextMenuType(object? value)
    {
        if (value is Enum enumValue)
        {
            return ParseContextMenuTypeName(enumValue.ToString());
        }

        return ParseContextMenuTypeName(value?.ToString());
    }

    /// <summary>
    /// Rule order decides overlaps: row and column header names first, then new-sheet names before
    /// SheetTab, so "NewSheetTab" yields NewTab; then tab, corner and cell names.
    /// </summary>
    private static SpreadHitArea ParseContextMenuTypeName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return SpreadHitArea.Unknown;
        }

        if (name.Contains("RowHeader", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.RowHeader;
        }

        if (name.Contains("ColumnHeader", StringComparison.OrdinalIgnoreCase)
            || name.Contains("ColHeader", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.ColumnHeader;
        }

        if (name.Contains("NewSheet", StringComparison.OrdinalIgnoreCase)
            || name.Contains("InsertSheet", StringComparison.OrdinalIgnoreCase)
            || name.Contains("AddSheet", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.NewTab;
        }

        if (name.Contains("SheetTab", StringComparison.OrdinalIgnoreCase)
            || name.Contains("TabStrip", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.Tab;
        }

        if (name.Contains("Corner", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.Corner;
        }

        if (name.Contains("Viewport", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Cell", StringComparison.OrdinalIgnoreCase))
        {
            return SpreadHitArea.Viewport;
        }

        return SpreadHitArea.Unknown;
    }

    /// <summary>
    /// Returns the first non-negative int, short or long among the named properties, in the order
    /// given; negative values and other types are skipped, and -1 means none qualified.
    /// </summary>
    private static int ReadInt(object target, params string[] propertyNames)
    {
        var type = target.GetType();
        foreach (var propertyName in propertyNames)
        {
            var value = type.GetProperty(propertyName, _instanceMembers)?.GetValue(target);
            switch (value)
            {
                case int i when i >= 0:
                    return i;
                case short s when s >= 0:
                    return s;
                case long l when l >= 0:
                    return (int)l;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the first named property holding a non-blank string; values of other types are
    /// ignored.
    /// </summary>
    private static string? ReadString(object target, params string[] propertyNames)
    {
        var type = target.GetType();
        foreach (var propertyName in propertyNames)
        {
            var value = type.GetProperty(propertyName, _instanceMembers)?.GetValue(target) as string;
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return null;
    }
}
