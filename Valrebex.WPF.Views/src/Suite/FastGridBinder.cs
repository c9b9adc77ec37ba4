/*
 * Fills a grid control from a list of row objects and a catalog of column definitions, and
 * converts between the live grid and a saved layout document. ApplyLayout turns a saved layout, or
 * the view's essential fields when none is saved, into an ordered list of visible field keys and
 * applies the appearance. Those keys can be passed to BindRows, which rebuilds every column and
 * cell; RefreshCellValues later rewrites values in place without changing the column structure.
 * Edits in the grid reach the row objects through one handler per grid model, and each bind or
 * refresh replaces the rows and columns that handler targets. CaptureLayout, CaptureSort and
 * ApplyPersistedSort work in the other direction, recording widths, headers, per-field options and
 * sort by column key so they survive a rebuild.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fast;
using Fast.Grid;
using Fast.Model;
using Valrebex.Core.Configuration;
using Valrebex.GridViewModels.Metadata;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Populates a <see cref="GridControl"/> from row objects.
/// Columns bind by property name or getter; an optional <see cref="FastLayoutDocument"/> supplies order, width, format, and headers.
/// </summary>
public static class FastGridBinder
{
    /// <summary>
    /// One bridge per grid model. It is held weakly, so it goes away with the model, and the edit
    /// handler is subscribed only once however often the grid is rebound.
    /// </summary>
    private static readonly ConditionalWeakTable<GridModel, WriteBackBridge> WriteBackBridges = new();
    /// <summary>
    /// Caches property lookups per row type and name. A failed lookup is cached as null as well, so
    /// a missing property is not searched for again.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type RowType, string PropertyName), PropertyInfo?> Properties = new();

    /// <summary>
    /// The edit handler captures this object rather than the lists themselves, so a later bind can
    /// swap Rows and Visible without subscribing again.
    /// </summary>
    private sealed class WriteBackBridge
    {
        public Action<int, int, object?>? Handler;
        public IList? Rows;
        public IReadOnlyList<FastColumnDefinition>? Visible;
    }

    /// <summary>
    /// Rebuilds columns and cells from scratch. The order is: snapshot the sort by key, point
    /// write-back at the new rows, reset the column structure, configure and fill each column, then
    /// map the old sort onto the new column positions.
    /// </summary>
    public static void BindRows<T>(
        GridControl grid,
        IList<T> rows,
        IReadOnlyList<FastColumnDefinition> catalog,
        IReadOnlyList<FastFieldKey>? visibleKeys = null,
        IReadOnlyDictionary<FastFieldKey, FastLayoutColumn>? layoutColumns = null,
        string? viewUserName = null,
        string? viewClassName = null)
    {
        FastAppServices.Attach(grid);

        var visible = ResolveVisible(catalog, visibleKeys);
        // Column keys in their order before the rebuild, used to map the current
        // sort descriptors onto the rebuilt columns.
        var catalogOrder = grid.Model.Columns.Select(c => c.Key).ToList();
        // Snapshot taken before ResetColumnStructure, because the descriptors hold indices into
        // the old columns and only catalogOrder can translate them.
        var sortDescriptors = grid.Model.SortDescriptors.ToList();

        AttachWriteBack(grid.Model, rows, visible);

        // EndUpdate sits in the finally block, so the model leaves update mode even if a column
        // builder or a getter throws.
        grid.Model.BeginUpdate();
        try
        {
            // The entry name "Items" must match the source name passed to builder.Bind below.
            grid.Model.SetDataEntry("Items", rows);
            grid.Model.ResetColumnStructure(rows.Count, visible.Count);

            // The runtime type of the first row is used for every row. With no rows, or a null
            // first row, it is null: no column is property-bound, and value types come only from
            // ValueType, path detection or the getter.
            var rowType = rows.Count > 0 ? rows[0]?.GetType() : null;

            for (int c = 0; c < visible.Count; c++)
            {
                var col = visible[c];
                var key = col.Key;
                var getter = col.Getter;
                var format = AppSettings.ResolveFormatSpecifier(col.FormatString);
                var header = col.Header;
                var width = col.Width;
                var readOnly = col.IsReadOnly;
                var sourceList = col.SourceList;

                // A column is bound to the property only when it is editable, has no getter, and
                // the first row's type has a writable property of that name. All other columns
                // have their values copied into cells below.
                var useBind = !readOnly && col.Getter == null &&
                    GetRowProperty(rowType, key.PropertyName) is { CanWrite: true };

                FastLayoutColumn? layout = null;
                // The exact key is tried first, then its canonical form, so a layout entry saved
                // under the canonical key also applies to columns whose exact key has no entry.
                if (layoutColumns != null && !layoutColumns.TryGetValue(key, out layout))
                    layoutColumns.TryGetValue(RepeatingFieldExpansion.ToCanonical(key), out layout);

                // Layout width overrides the catalog width only when positive. A positive fill
                // switches the column to relative sizing in the builder below.
                var fill = layout?.Fill ?? 0;
                if (layout != null && layout.Width > 0)
                    width = layout.Width;

                var useCustomHeader = false;
                if (layout != null && layout.UseCustomHeader)
                {
                    // A custom header with a null text becomes an empty header, not the catalog
                    // header.
                    header = layout.Header ?? "";
                    useCustomHeader = true;
                }

                if (layout?.FormatString != null)
                    format = AppSettings.ResolveFormatSpecifier(layout.FormatString);

                // Resolved outside the builder lambda so the editable indicator and the alignment
                // default can both use it.
                var valueType = ResolveValueType(col, rows, getter, key, rowType);
                var editableIndicator = ResolveEditableIndicator(col, valueType);

                GridModelFluent.Column<GridControl>(grid, c, builder =>
                {
                    var key2 = builder.Key(key.Identity);
                    var cap = col.Caption;
                    // Title falls back to a title derived from the header when the column has
                    // none. ShortTitle is always the effective header, custom or not.
                    cap = cap with { Title = col.Title ?? GridMetadata.TitleFor(header), ShortTitle = header };
                    key2.Caption(cap);
                    var sharedKey = RepeatingFieldExpansion.SharedSizeGroupKey(key);
                    if (sharedKey != null)
                        builder.SharedSizeGroup(sharedKey);
                    if (fill > 0)
                    {
                        // The minimum width for a fill column is a quarter of its fixed width,
                        // clamped to 40–80. For example, width 120 gives 30 and is clamped to 40,
                        // width 240 gives 60, width 400 gives 100 and is clamped to 80, and no
                        // width uses 48.
                        var carryFloor = Math.Clamp(width > 0 ? width * 0.25 : 48, 40, 80);
                        builder.RelativeWidth(fill, carryFloor);
                    }
                    else
                        builder.Width(width);
                    if (valueType != null)
                        builder.Type(valueType);
                    if (sourceList != null)
                        builder.SourceList(sourceList);
                    // Bound cells read their values through the model's "Items" entry, so the loop
                    // further down sets no values for them.
                    if (useBind)
                        builder.Bind("Items", key.PropertyName);
                    builder.ReadOnly(readOnly);
                    builder.EditableIndicator(editableIndicator);
                    if (format is { Length: > 0 })
                        builder.Format(format);
                    switch (col.ContentAlignment)
                    {
                        case HAlign.Center:
                            builder.AlignCenter();
                            break;
                        case HAlign.Right:
                            builder.AlignRight();
                            break;
                        case HAlign.Left:
                            builder.AlignLeft();
                            break;
                        default:
                            // Without an explicit alignment, formatted columns of unknown type line up right.
                            if (format is { Length: > 0 } && valueType == null)
                                builder.AlignRight();
                            break;
                    }
                    if (col.HeaderRotation is double rotation)
                        builder.HeaderRotation(rotation);

                    // Skipped when the user overrode the header, so a caption key does not
                    // replace the custom text.
                    if (!useCustomHeader && col.CaptionKey != "")
                    {
                        // An empty CaptionKey turns the caption key off. A null or whitespace key
                        // is derived from the catalog Header; any other value is used as given.
                        var capKey = string.IsNullOrWhiteSpace(col.CaptionKey)
                            ? Caption.GridKey(col.Header)
                            : col.CaptionKey;
                        if (!string.IsNullOrWhiteSpace(capKey))
                            builder.CaptionKey(capKey);
                    }
                });

                // Bound columns only need per-row colour and read-only state, because their values
                // come through the binding.
                if (useBind)
                {
                    for (int r = 0; r < rows.Count; r++)
                    {
                        var cell = grid.Model.GetOrCreateCell(r, c);
                        ApplyCellColor(cell, col, rows[r]);
                        ApplyCellReadOnly(cell, col, rows[r]);
                    }
                }
                else
                {
                    // Looked up once per column from the first row's type and then used for every
                    // row.
                    var prop = getter == null ? GetRowProperty(rowType, key.PropertyName) : null;
                    for (int r = 0; r < rows.Count; r++)
                    {
                        var item = rows[r];
                        // Null rows produce a null value unless the column has a getter, which
                        // receives the row as is.
                        object? value = getter != null
                            ? getter(item!)
                            : item != null
                                ? prop?.GetValue(item)
                                : null;

                        // Stamping runs before PathCell.Box, so chart and HTML cells receive the
                        // view names before any boxing of path values.
                        value = StampViewIdentity(value, viewUserName, viewClassName);
                        value = PathCell.Box(value, key.PropertyName, key.SourceObjectName);

                        var cell = grid.Model.GetOrCreateCell(r, c);
                        cell.Value = value;
                        // HasValue follows the value, so a null from a getter or property leaves
                        // the cell marked empty.
                        cell.HasValue = value != null;
                        ApplyCellColor(cell, col, item);
                        ApplyCellReadOnly(cell, col, item);
                    }
                }
            }

            // Worked example: old columns [A, B, C] sorted on index 2 (C), new columns [C, A]. C
            // is found at index 0, so the sort becomes index 0. A sort on B is dropped. If every
            // descriptor is dropped, SetSort receives an empty list.
            if (sortDescriptors.Count > 0)
            {
                var mapped = new List<SortDescriptor>();
                foreach (var sort in sortDescriptors)
                {
                    if (sort.ColumnIndex < 0 || sort.ColumnIndex >= catalogOrder.Count)
                        continue;
                    var key = catalogOrder[sort.ColumnIndex];
                    if (string.IsNullOrEmpty(key))
                        continue;
                    var idx = grid.Model.FindColumnIndex(key);
                    if (idx >= 0)
                        mapped.Add(new SortDescriptor(idx, sort.Ascending));
                }
                grid.Model.SetSort(mapped);
            }
        }
        finally
        {
            grid.Model.EndUpdate();
        }
    }

    /// <summary>
    /// Rewrites cell values in place for a grid already built by BindRows with the same column
    /// order. Only getter columns get new values. Property-bound columns rely on the binding, and
    /// other columns keep their values, while colour and per-row read-only state are reapplied to
    /// every cell.
    /// </summary>
    public static void RefreshCellValues<T>(
        GridControl grid,
        IList<T> rows,
        IReadOnlyList<FastColumnDefinition> catalog,
        IReadOnlyList<FastFieldKey>? visibleKeys = null,
        string? viewUserName = null,
        string? viewClassName = null)
    {
        var visible = ResolveVisible(catalog, visibleKeys);
        // Write-back and the data entry are repointed before the update, so edits and bindings
        // already target the new list.
        AttachWriteBack(grid.Model, rows, visible);
        grid.Model.SetDataEntry("Items", rows);

        grid.Model.BeginUpdate();
        try
        {
            // Only the overlap is touched. For example, 10 rows against a model with 8 rows
            // refreshes 8, and the extra rows are not added; changing row or column counts needs
            // BindRows.
            var rowCount = Math.Min(rows.Count, grid.Model.RowCount);
            var colCount = Math.Min(visible.Count, grid.Model.ColumnCount);

            for (int c = 0; c < colCount; c++)
            {
                var col = visible[c];
                var getter = col.Getter;
                // Decided from the catalog ValueType only, not from the type BindRows resolved.
                // For the skipped kinds the existing cell object stays in place.
                var skipChart = SkipChartValueRefresh(col.ValueType);

                for (int r = 0; r < rowCount; r++)
                {
                    var item = rows[r];
                    var cell = grid.Model.GetOrCreateCell(r, c);

                    if (getter != null && !skipChart)
                    {
                        var value = item == null ? null : getter(item);
                        value = StampViewIdentity(value, viewUserName, viewClassName);
                        value = PathCell.Box(value, col.Key.PropertyName, col.Key.SourceObjectName);
                        cell.Value = value;
                        cell.HasValue = value != null;
                    }

                    ApplyCellColor(cell, col, item);
                    ApplyCellReadOnly(cell, col, item);
                }
            }
        }
        finally
        {
            grid.Model.EndUpdate();
        }

        grid.Refresh();
    }

    /// <summary>
    /// True for the analyte, internal-standard, qualifier and sample TIC chart kinds. Calibration
    /// is not among them, so its values are still refreshed.
    /// </summary>
    internal static bool SkipChartValueRefresh(Type? valueType) =>
        FastChartFieldKinds.Of(valueType) is FastChartFieldKind.AnalyteT
            or FastChartFieldKind.IstdI
            or FastChartFieldKind.QualifierQn
            or FastChartFieldKind.SampleTic;

    /// <summary>
    /// When the column is read-only, has no per-row rule, or the row is null, the cell is left as
    /// it was and not reset.
    /// </summary>
    private static void ApplyCellReadOnly(CellDef cell, FastColumnDefinition col, object? item)
    {
        if (col.IsReadOnly || col.IsReadOnlyForRow == null || item == null)
            return;
        cell.IsReadOnly = col.IsReadOnlyForRow(item);
    }

    /// <summary>
    /// With no colour getter the style is left untouched.
    /// </summary>
    private static void ApplyCellColor(CellDef cell, FastColumnDefinition col, object? item)
    {
        if (col.ColorGetter == null) return;
        var color = item == null ? null : col.ColorGetter(item);
        // A null, fully transparent or exactly opaque white colour removes only the swatch and
        // keeps the rest of the cell style. A near-white colour such as ARGB FFFFFFFE still gets a
        // swatch.
        if (color == null || color.Value.A == 0 || color.Value.ToArgb() == Color.White.ToArgb())
        {
            if (cell.Style != null)
                cell.Style = cell.Style with { Swatch = null };
            return;
        }

        var c = color.Value;
        var swatch = FastColor.FromArgb(c.A, c.R, c.G, c.B);
        // The swatch is merged into the existing style instead of replacing it, so other style
        // properties survive.
        cell.Style = CellStyle.Merge(new CellStyle { Swatch = swatch }, cell.Style);
    }

    /// <summary>
    /// Routes a grid edit to the Setter of the visible column at the edited index, for the row at
    /// the edited index, after unboxing path values. Edits outside the current bounds, on columns
    /// without a setter, or on null rows are ignored.
    /// </summary>
    private static void AttachWriteBack<T>(
        GridModel model,
        IList<T> rows,
        IReadOnlyList<FastColumnDefinition> visible)
    {
        var bridge = WriteBackBridges.GetOrCreateValue(model);
        if (bridge.Handler == null)
        {
            bridge.Handler = (row, col, value) =>
            {
                if (bridge.Rows == null || bridge.Visible == null) return;
                if (row < 0 || row >= bridge.Rows.Count || col < 0 || col >= bridge.Visible.Count)
                    return;

                var setter = bridge.Visible[col].Setter;
                if (setter == null) return;

                var item = bridge.Rows[row];
                if (item == null) return;

                setter(item, PathCell.Unbox(value));
            };
            model.CellValueEdited += bridge.Handler;
        }

        // Rebind can supply a new list; keep the column map current.
        bridge.Rows = rows as IList ?? rows.Cast<object?>().ToList();
        bridge.Visible = visible;
    }

    /// <summary>
    /// Returns null for a null type or an empty name. Otherwise uses Type.GetProperty by name and
    /// caches the result, a null result included.
    /// </summary>
    private static PropertyInfo? GetRowProperty(Type? rowType, string propertyName)
    {
        if (rowType == null || string.IsNullOrEmpty(propertyName)) return null;
        return Properties.GetOrAdd(
            (rowType, propertyName),
            static key => key.RowType.GetProperty(key.PropertyName));
    }

    /// <summary>
    /// Order of precedence: the column's declared ValueType, then FileName for path fields, then
    /// the runtime type of the first non-null boxed getter result, then the property type with
    /// Nullable unwrapped (int? gives int), else null.
    /// </summary>
    private static Type? ResolveValueType<T>(
        FastColumnDefinition col,
        IList<T> rows,
        Func<object, object?>? getter,
        FastFieldKey key,
        Type? rowType)
    {
        if (col.ValueType != null)
            return col.ValueType;

        if (PathCell.IsPathProperty(key.PropertyName, key.SourceObjectName))
            return typeof(FileName);

        if (getter != null && rows.Count > 0)
        {
            // At most 32 rows are sampled. If all sampled values are null, the property type is
            // used, and a getter column without a matching property gets null.
            var sample = Math.Min(rows.Count, 32);
            for (int i = 0; i < sample; i++)
            {
                var boxed = PathCell.Box(getter(rows[i]!), key.PropertyName, key.SourceObjectName);
                if (boxed != null)
                    return boxed.GetType();
            }
        }

        var prop = GetRowProperty(rowType, key.PropertyName);
        if (prop != null)
            return Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

        return null;
    }

    /// <summary>
    /// Stamps the view user and class names on chart and HTML summary cell values.
    /// </summary>
    private static object? StampViewIdentity(object? value, string? viewUserName, string? viewClassName)
    {
        // Without a view class name only HTML summaries are composed; chart cells pass through
        // unchanged.
        if (string.IsNullOrWhiteSpace(viewClassName))
            return value is HtmlSummaryCell html ? FastHtmlSegmentComposer.Compose(html) : value;

        // Each known cell is rebuilt as a new instance carrying the view names, and the object the
        // getter returned is not assigned to. The HTML case is composed after stamping; any other
        // value passes through.
        return value switch
        {
            QualifierChromCell qualifier => new QualifierChromCell(qualifier.Result, qualifier.QualifierSlot)
            {
                ViewUserName = viewUserName,
                ViewClassName = viewClassName
            },
            AnalyteChromCell analyte => new AnalyteChromCell(analyte.Result)
            {
                ViewUserName = viewUserName,
                ViewClassName = viewClassName
            },
            IstdChromCell istd => new IstdChromCell(istd.Result)
            {
                ViewUserName = viewUserName,
                ViewClassName = viewClassName
            },
            CalibrationCurveCell calibration => new CalibrationCurveCell(calibration.Result)
            {
                ViewUserName = viewUserName,
                ViewClassName = viewClassName
            },
            SampleTicCell tic => new SampleTicCell(tic.Sample)
            {
                ViewUserName = viewUserName,
                ViewClassName = viewClassName
            },
            HtmlSummaryCell html => FastHtmlSegmentComposer.Compose(new HtmlSummaryCell(html.Record, html.SourceObjectName, html.PropertyName)
            {
                ViewUserName = viewUserName,
                ViewClassName = viewClassName
            }),
            _ => value
        };
    }

    /// <summary>
    /// An explicit column setting wins. Otherwise chart kinds show the indicator, SampleTic
    /// explicitly hides it, and every other type passes null to the builder.
    /// </summary>
    private static bool? ResolveEditableIndicator(FastColumnDefinition col, Type? valueType)
    {
        if (col.EditableIndicator.HasValue)
            return col.EditableIndicator.Value;

        return FastChartFieldKinds.Of(valueType) switch
        {
            FastChartFieldKind.AnalyteT => true,
            FastChartFieldKind.IstdI => true,
            FastChartFieldKind.QualifierQn => true,
            FastChartFieldKind.Calibration => true,
            FastChartFieldKind.SampleTic => false,
            _ => null
        };
    }

    /// <summary>
    /// Maps field keys to catalog columns in the keys' order. Each key is expanded to its repeating
    /// instances, duplicates after expansion are dropped, and keys missing from the catalog are
    /// skipped. For example, keys [A, A, Z] with Z not in the catalog give [A].
    /// </summary>
    private static List<FastColumnDefinition> ResolveVisible(
        IReadOnlyList<FastColumnDefinition> catalog,
        IReadOnlyList<FastFieldKey>? visibleKeys)
    {
        if (visibleKeys == null || visibleKeys.Count == 0)
            return catalog.ToList();

        // ToDictionary throws on duplicate keys, so catalog keys must be unique.
        var byKey = catalog.ToDictionary(c => c.Key);
        var list = new List<FastColumnDefinition>();
        var seen = new HashSet<FastFieldKey>();

        foreach (var key in visibleKeys)
        {
            var expanded = RepeatingFieldExpansion.ExpandLayoutKey(key, catalog);
            foreach (var resolved in expanded)
            {
                if (!seen.Add(resolved))
                    continue;
                if (byKey.TryGetValue(resolved, out var col))
                    list.Add(col);
            }
        }

        // When no requested key resolves, the whole catalog is shown rather than an empty grid.
        return list.Count > 0 ? list : catalog.ToList();
    }

    /// <summary>
    /// Applies the layout's appearance to the grid and returns the visible keys through the out
    /// parameter. It uses the layout's visible columns when there are any, and otherwise the view's
    /// essentials.
    /// </summary>
    public static void ApplyLayout(
        GridControl grid,
        IReadOnlyList<FastColumnDefinition> catalog,
        FastLayoutDocument? layout,
        string viewClassName,
        out IReadOnlyList<FastFieldKey> visibleKeys)
    {
        // With no layout or no saved columns, the essentials are expanded using group mode
        // "BySource" unless the appearance names one. An empty result falls back to every catalog
        // key in catalog order.
        if (layout == null || layout.Columns.Count == 0)
        {
            var repeatingMode = layout?.Appearance?.RepeatingColumnGroupMode
                ?? "BySource";
            var maxInstances = RepeatingFieldExpansion.NormalizeMaxRepeatingColumns(
                layout?.Appearance?.MaxRepeatingColumns);
            visibleKeys = ExpandEssentialKeys(FastEssentials.ForView(viewClassName), catalog, repeatingMode, maxInstances);
            if (visibleKeys.Count == 0)
                visibleKeys = catalog.Select(c => c.Key).ToList();
            layout?.Normalize();
            (layout?.Appearance ?? new FastGridAppearance()).ApplyTo(grid);
            return;
        }

        // Normalized before MaxRepeatingColumns and the columns are read.
        layout.Normalize();
        var effectiveMax = RepeatingFieldExpansion.NormalizeMaxRepeatingColumns(layout.Appearance.MaxRepeatingColumns);

        layout.Appearance.ApplyTo(grid);

        // Visible layout entries in saved order, expanded to their repeating instances;
        // falls back to the view's essentials when nothing remains.
        {
            var orderedKeys = new List<FastFieldKey>();
            var seen = new HashSet<FastFieldKey>();

            // Only visible entries, by saved Order. Each is expanded with the same instance limit
            // used afterwards, and a key produced twice keeps its first position.
            foreach (var column in layout.Columns
                .Where(c => c.Visible)
                .OrderBy(c => c.Order))
            {
                foreach (var resolved in RepeatingFieldExpansion.ExpandLayoutKey(
                             new FastFieldKey(column.SourceObjectName, column.PropertyName),
                             catalog,
                             maxRepeatingColumns: effectiveMax))
                {
                    if (!seen.Add(resolved))
                        continue;
                    orderedKeys.Add(resolved);
                }
            }

            // The instance limit is applied to the whole ordered list before the group mode
            // reorders it.
            visibleKeys = RepeatingFieldExpansion.ApplyGroupMode(
                RepeatingFieldExpansion.LimitRepeatingInstances(orderedKeys, effectiveMax),
                layout.Appearance.RepeatingColumnGroupMode);

            if (visibleKeys.Count == 0)
                visibleKeys = ExpandEssentialKeys(
                    FastEssentials.ForView(viewClassName),
                    catalog,
                    layout.Appearance.RepeatingColumnGroupMode,
                    effectiveMax);
        }
    }

    /// <summary>
    /// Expands each essential key, keeps the first occurrence of each resolved key, then limits
    /// repeating instances and applies the group mode. A null group mode is passed through to
    /// ApplyGroupMode unchanged.
    /// </summary>
    public static List<FastFieldKey> ExpandEssentialKeys(
        IReadOnlyList<FastFieldKey> essentials,
        IReadOnlyList<FastColumnDefinition> catalog,
        string? repeatingColumnGroupMode = null,
        int? maxRepeatingColumns = null)
    {
        var maxInstances = RepeatingFieldExpansion.NormalizeMaxRepeatingColumns(maxRepeatingColumns);
        var list = new List<FastFieldKey>();
        var seen = new HashSet<FastFieldKey>();

        foreach (var key in essentials)
        {
            foreach (var resolved in RepeatingFieldExpansion.ExpandLayoutKey(key, catalog, maxRepeatingColumns: maxInstances))
            {
                if (seen.Add(resolved))
                    list.Add(resolved);
            }
        }

        return RepeatingFieldExpansion.ApplyGroupMode(
            RepeatingFieldExpansion.LimitRepeatingInstances(list, maxInstances),
            repeatingColumnGroupMode);
    }

    /// <summary>
    /// Turns index-based sort descriptors into key-based entries for saving. Descriptors outside
    /// the column range, or on columns without a key, are dropped.
    /// </summary>
    public static List<FastLayoutSort> CaptureSort(GridModel model)
    {
        var sorts = new List<FastLayoutSort>();
        foreach (var sort in model.SortDescriptors)
        {
            if (sort.ColumnIndex < 0 || sort.ColumnIndex >= model.ColumnCount)
                continue;
            var key = model.GetColumn(sort.ColumnIndex)?.Key;
            if (!string.IsNullOrEmpty(key))
                sorts.Add(new FastLayoutSort { ColumnKey = key!, Ascending = sort.Ascending });
        }

        return sorts;
    }

    /// <summary>
    /// Reverses CaptureSort against the current columns. A null or empty list leaves the grid's
    /// sort untouched, but a list whose keys are all unknown calls SetSort with no descriptors and
    /// clears it.
    /// </summary>
    public static void ApplyPersistedSort(GridModel model, IReadOnlyList<FastLayoutSort>? sort)
    {
        if (sort == null || sort.Count == 0)
            return;

        var descriptors = new List<SortDescriptor>();
        foreach (var s in sort)
        {
            if (string.IsNullOrEmpty(s.ColumnKey))
                continue;
            var colIndex = model.FindColumnIndex(s.ColumnKey);
            if (colIndex >= 0)
                descriptors.Add(new SortDescriptor(colIndex, s.Ascending));
        }

        model.SetSort(descriptors);
    }

    /// <summary>Indexes the layout's columns by field key; a later entry for the same key wins.</summary>
    public static Dictionary<FastFieldKey, FastLayoutColumn> IndexLayoutColumns(FastLayoutDocument? layout)
    {
        var byKey = new Dictionary<FastFieldKey, FastLayoutColumn>();
        if (layout == null)
            return byKey;

        foreach (var column in layout.Columns)
        {
            // Keys are built from source and property only, so visible and hidden entries are
            // indexed alike.
            var key = new FastFieldKey(column.SourceObjectName, column.PropertyName);
            byKey[key] = column;
        }

        return byKey;
    }

    /// <summary>
    /// Builds a new layout document from the live grid and catalog. Settings the grid cannot supply
    /// (navigation, editor UI, per-field options, hidden columns) are taken from the layout
    /// currently stored for this user and view.
    /// </summary>
    public static FastLayoutDocument CaptureLayout(
        string viewUserName,
        string viewClassName,
        IReadOnlyList<FastColumnDefinition> catalog,
        IReadOnlyList<FastFieldKey> visibleKeys,
        string? presetName = null,
        FastGridAppearance? appearance = null,
        GridControl? grid = null)
    {
        // Keep per-view settings (navigation, editor UI, sort, per-column chart/html/super-cell)
        // from any existing layout; only the grid-display fields are overwritten by the live
        // values below.
        FastLayoutDocument? existing = null;
        if (FastLayoutStore.TryLoad(viewUserName, viewClassName, out var loaded))
            existing = loaded;

        // Appearance precedence: an explicit argument (cloned), then one read from the grid, then
        // a clone of the stored one, then defaults.
        var displayAppearance = appearance?.Clone()
            ?? (grid != null ? FastGridAppearance.FromGrid(grid) : null)
            ?? (existing?.Appearance?.Clone() ?? new FastGridAppearance());

        // When the appearance was read from the grid or stored, a stored non-empty group mode and
        // positive maximum override it. Both values are then normalized in every case.
        if (appearance == null && existing?.Appearance is { } saved)
        {
            if (saved.RepeatingColumnGroupMode is { Length: > 0 } repeatingMode)
                displayAppearance.RepeatingColumnGroupMode = RepeatingColumnGroupModes.Normalize(repeatingMode);
            if (saved.MaxRepeatingColumns > 0)
                displayAppearance.MaxRepeatingColumns = saved.MaxRepeatingColumns;
        }

        displayAppearance.RepeatingColumnGroupMode = RepeatingColumnGroupModes.Normalize(
            displayAppearance.RepeatingColumnGroupMode);
        displayAppearance.MaxRepeatingColumns = RepeatingFieldExpansion.NormalizeMaxRepeatingColumns(
            displayAppearance.MaxRepeatingColumns);

        var navigation = existing?.Navigation.Clone()
            ?? FastGridNavigation.FromBuiltIn(viewClassName, viewUserName);
        // Sort comes from the grid when one is given, else from a copy of the stored sort, else it
        // is empty.
        var doc = new FastLayoutDocument
        {
            SchemaVersion = 5,
            ViewUserName = viewUserName,
            ViewClassName = viewClassName,
            PresetName = presetName ?? existing?.PresetName,
            Appearance = displayAppearance,
            Navigation = navigation,
            ShowAlternateRowColors = displayAppearance.ShowAlternateRowColors,
            FixedColumnCount = displayAppearance.FixedColumns,
            EditorUi = existing?.EditorUi ?? new FastEditorUiState(),
            Sort = grid != null ? CaptureSort(grid.Model) : existing?.Sort?.ToList() ?? new List<FastLayoutSort>()
        };

        // Per-column chart/html/super-cell options from the existing layout, carried over so
        // they survive the round trip.
        var existingColumns = IndexLayoutColumns(existing);
        var existingCharts = new Dictionary<FastFieldKey, FastFieldChartOptions>();
        var existingHtml = new Dictionary<FastFieldKey, FastFieldHtmlOptions>();
        var existingSuperCells = new Dictionary<FastFieldKey, FastFieldSuperCellOptions>();
        foreach (var (key, col) in existingColumns)
        {
            if (col.Chart is { } chart)
                existingCharts[key] = chart;
            if (col.Html is { } html)
                existingHtml[key] = html;
            if (col.SuperCell is { } superCell)
                existingSuperCells[key] = superCell;
        }

        // Live widths by column key: the column's explicit width, else the engine's measured
        // width; fill is the rounded relative width.
        var liveWidths = new Dictionary<string, (double Width, int Fill)>(StringComparer.Ordinal);
        // Width is the column's explicit width, else the engine's measured width, and columns of
        // zero width are skipped. Fill rounds the relative width: 1.6 gives 2, and 2.5 gives 2
        // because Math.Round rounds half to even.
        if (grid != null)
        {
            for (int c = 0; c < grid.Model.ColumnCount; c++)
            {
                var liveCol = grid.Model.GetColumn(c);
                var key = liveCol?.Key;
                if (string.IsNullOrEmpty(key)) continue;

                var width = liveCol!.Width is > 0d ? liveCol.Width.Value : grid.Engine.GetColWidth(c);
                if (width <= 0) continue;

                var fill = liveCol.RelativeWidth is > 0d ? (int)Math.Round(liveCol.RelativeWidth.Value) : 0;
                liveWidths[key!] = (width, fill);
            }
        }

        // Visible columns are saved in the order of visibleKeys; those keys are tracked so the
        // hidden-append pass below does not persist them twice.
        var nextOrder = 0;
        var visibleSet = visibleKeys.ToHashSet();
        foreach (var key in visibleKeys)
        {
            // Keys not in the catalog are not saved, even when visible.
            var catalogCol = catalog.FirstOrDefault(c => c.Key.Equals(key));
            if (catalogCol == null) continue;

            // Each lookup tries the exact key, then the canonical key. When neither matches,
            // charts, HTML summaries and super-cell keys get default options.
            existingColumns.TryGetValue(key, out var existingCol);
            if (existingCol == null)
                existingColumns.TryGetValue(RepeatingFieldExpansion.ToCanonical(key), out existingCol);
            existingCharts.TryGetValue(key, out var chartOptions);
            if (chartOptions == null)
                existingCharts.TryGetValue(RepeatingFieldExpansion.ToCanonical(key), out chartOptions);
            if (chartOptions == null && FastChartFieldKinds.IsChart(catalogCol))
                chartOptions = FastFieldChartOptions.DefaultsFor(catalogCol.ValueType);
            existingHtml.TryGetValue(key, out var htmlOptions);
            if (htmlOptions == null)
                existingHtml.TryGetValue(RepeatingFieldExpansion.ToCanonical(key), out htmlOptions);
            if (htmlOptions == null && FastHtmlFieldKinds.IsHtmlSummary(catalogCol))
                htmlOptions = FastFieldHtmlOptions.DefaultsFor(key.SourceObjectName, key.PropertyName);
            existingSuperCells.TryGetValue(key, out var superCellOptions);
            if (superCellOptions == null)
                existingSuperCells.TryGetValue(RepeatingFieldExpansion.ToCanonical(key), out superCellOptions);
            if (superCellOptions == null && RepeatingFieldExpansion.IsKeyReviewSuperCellKey(key))
                superCellOptions = FastFieldSuperCellOptions.Defaults();

            var resolvedHeader = ResolveUseCustomHeader(existingCol, catalogCol.Header);
            var (customHeaderFlag, headerCaption) = AltTitleState.NormalizeForPersist(
                resolvedHeader,
                existingCol?.Header,
                catalogCol.Header);
            var useCustomHeader = customHeaderFlag;
            var header = headerCaption;
            // Width precedence: live width, else a positive stored width, else catalog width. Fill
            // comes from the grid only when a live width exists; otherwise the stored fill is
            // used. For example, no live entry and stored width 90 with fill 1 saves 90 and 1.
            var live = liveWidths.TryGetValue(key.Identity, out var lw) ? lw : (Width: 0.0, Fill: 0);
            var layoutWidth = live.Width > 0
                ? live.Width
                : existingCol is { Width: > 0 }
                    ? existingCol.Width
                    : catalogCol.Width;
            var layoutFill = live.Width > 0 ? live.Fill : existingCol?.Fill ?? 0;

            // Options are cloned so the new document shares no option objects with the stored one.
            doc.Columns.Add(new FastLayoutColumn
            {
                SourceObjectName = key.SourceObjectName,
                PropertyName = key.PropertyName,
                Visible = true,
                Order = nextOrder++,
                Width = layoutWidth,
                Fill = layoutFill,
                FormatString = existingCol?.FormatString ?? catalogCol.FormatString,
                UseCustomHeader = useCustomHeader,
                Header = header,
                Chart = chartOptions?.Clone(),
                Html = htmlOptions?.Clone(),
                SuperCell = superCellOptions?.Clone()
            });
        }

        // Persist previously hidden columns that are still in the catalog so their widths,
        // headers, and per-field options survive.
        if (existing != null)
        {
            // Stored hidden entries are appended after the visible ones, in their old order.
            // Entries that are now visible, or gone from the catalog, are skipped, and their
            // width, fill and format come from the stored entry, not the catalog.
            foreach (var hidden in existing.Columns
                .Where(c => !c.Visible)
                .OrderBy(c => c.Order))
            {
                var key = new FastFieldKey(hidden.SourceObjectName, hidden.PropertyName);
                if (visibleSet.Contains(key)) continue;

                var catalogCol = catalog.FirstOrDefault(d => d.Key.Equals(key));
                if (catalogCol == null) continue;

                var resolvedHeader = ResolveUseCustomHeader(hidden, catalogCol.Header);
                var (customHeaderFlag, headerCaption) = AltTitleState.NormalizeForPersist(
                    resolvedHeader,
                    hidden.Header,
                    catalogCol.Header);
                var useCustomHeader = customHeaderFlag;
                var header = headerCaption;
                doc.Columns.Add(new FastLayoutColumn
                {
                    SourceObjectName = hidden.SourceObjectName,
                    PropertyName = hidden.PropertyName,
                    Visible = false,
                    Order = nextOrder++,
                    Width = hidden.Width,
                    Fill = hidden.Fill,
                    FormatString = hidden.FormatString,
                    UseCustomHeader = useCustomHeader,
                    Header = header,
                    Chart = hidden.Chart?.Clone(),
                    Html = hidden.Html?.Clone(),
                    SuperCell = hidden.SuperCell?.Clone()
                });
            }
        }

        // Run last so they see visible and hidden entries. Visible entries come first, so their
        // options are preferred as the shared template.
        ShareQualifierCharts(doc);
        ShareSuperCellOptions(doc);
        return doc;
    }

    /// <summary>
    /// With no stored column the header is never custom.
    /// </summary>
    private static bool ResolveUseCustomHeader(FastLayoutColumn? col, string? catalogHeader)
        => col != null && AltTitleState.ResolveUseCustom(
            col.UseCustomHeader,
            col.Header,
            catalogHeader);

    /// <summary>
    /// The first qualifier-signal column in document order that has chart options supplies a
    /// template. Every qualifier-signal column then gets its own clone of it, including columns
    /// that had none; if no column has options, nothing changes.
    /// </summary>
    private static void ShareQualifierCharts(FastLayoutDocument doc)
    {
        FastFieldChartOptions? shared = null;
        foreach (var col in doc.Columns)
        {
            if (col.Chart is { } chart && IsQualifierSignal(col.PropertyName))
            {
                shared = chart;
                break;
            }
        }

        if (shared == null)
            return;

        foreach (var col in doc.Columns)
        {
            if (IsQualifierSignal(col.PropertyName))
                col.Chart = shared.Clone();
        }
    }

    /// <summary>
    /// Same scheme as the qualifier charts, keyed on super-cell keys: the first entry with options
    /// is cloned to every such key.
    /// </summary>
    private static void ShareSuperCellOptions(FastLayoutDocument doc)
    {
        FastFieldSuperCellOptions? shared = null;
        foreach (var col in doc.Columns)
        {
            var key = new FastFieldKey(col.SourceObjectName, col.PropertyName);
            if (col.SuperCell is { } options && RepeatingFieldExpansion.IsKeyReviewSuperCellKey(key))
            {
                shared = options;
                break;
            }
        }

        if (shared == null)
            return;

        foreach (var col in doc.Columns)
        {
            var key = new FastFieldKey(col.SourceObjectName, col.PropertyName);
            if (RepeatingFieldExpansion.IsKeyReviewSuperCellKey(key))
                col.SuperCell = shared.Clone();
        }
    }

    private static bool IsQualifierSignal(string propertyName) =>
        RepeatingFieldExpansion.IsQualifierSignalProperty(propertyName);
}
