/*
 * Shows a provider's dataset as a grid of chart cells and keeps it sized so a chosen number of
 * rows and chart columns fills the viewport. The constructor registers cell viewers and editors,
 * builds three toolbars and hooks live refresh, so the first Rebuild happens when the view loads.
 * Rebuild asks the provider for a dataset and can swap its axes. It binds one MatrixRow per grid
 * row, with a name column first and then one chart column per key, and then calls TileViewport.
 * TileViewport clamps the viewport counts and gives the chart columns either equal relative widths
 * or a fixed width taken from ChartLeftoverLogical. ShowcaseOptions is the mutable settings object
 * shared by the toolbars, the provider call and the layout code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fast;
using Fast.Grid;
using Fast.Model;
using Fast.Wpf;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    /// <summary>
    /// Grid view showing a matrix of chart cells (sample signals or calibration curves) with
    /// one axis for samples and the other for analytes, plus toolbars for layout, viewport
    /// size, selection and labels.
    /// </summary>
    public sealed class ShowcaseMatrixView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Queried again on every Rebuild with the current _options, so toolbar changes take effect
        /// on the next rebuild.
        /// </summary>
        private readonly IShowcaseDataProvider _provider;
        /// <summary>
        /// Mutated from outside by the toolbar controls, and TileViewport writes the clamped
        /// viewport counts back into it.
        /// </summary>
        private readonly ShowcaseOptions _options;
        private readonly GridControl _grid;
        private readonly ToolBarStrip _scopeBar;
        private readonly ToolBarStrip _selectionBar;
        private readonly ToolBarStrip _labelBar;
        /// <summary>
        /// Created before BuildToolbars runs, because the scope toolbar hosts this label as one of
        /// its controls.
        /// </summary>
        private readonly Label _status;

        /// <summary>
        /// One grid row; CellsByColumn[i] backs chart column i + 1, since grid column 0 is the name
        /// column.
        /// </summary>
        private sealed class MatrixRow
        {
            public required string RowKey { get; init; }
            public required ShowcaseDatasetItem[] CellsByColumn { get; init; }
        }

        public ShowcaseMatrixView(ShowcaseKind kind)
            : this(new ShowcaseDataProvider(), ShowcaseOptions.ForMatrix(kind))
        { }

        /// <summary>
        /// Kept as fields so the edit triggers below can reach each factory's LastCreated editor
        /// after construction.
        /// </summary>
        private readonly SampleTicCellEditorFactory _ticEditorFactory = new();
        private readonly AnalyteChromCellEditorFactory _analyteEditorFactory = new();
        private readonly IstdChromCellEditorFactory _istdEditorFactory = new();
        private readonly QualifierChromCellEditorFactory _qualifierEditorFactory = new();
        private readonly CalibrationCurveCellEditorFactory _curveEditorFactory = new();

        public ShowcaseMatrixView(IShowcaseDataProvider provider, ShowcaseOptions options)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            FastAppServices.Initialize();
            _grid = FastAppServices.Attach(new GridControl());
            _grid.Registry.RegisterViewer(new SampleTicCellViewer());
            _grid.Registry.RegisterViewer(new AnalyteChromCellViewer());
            _grid.Registry.RegisterViewer(new IstdChromCellViewer());
            _grid.Registry.RegisterViewer(new QualifierChromCellViewer());
            _grid.Registry.RegisterViewer(new CalibrationCurveCellViewer());
            _grid.Registry.RegisterEditor(_ticEditorFactory);
            _grid.Registry.RegisterEditor(_analyteEditorFactory);
            _grid.Registry.RegisterEditor(_istdEditorFactory);
            _grid.Registry.RegisterEditor(_qualifierEditorFactory);
            _grid.Registry.RegisterEditor(_curveEditorFactory);
            // Each lambda reads LastCreated when the trigger fires, not now, so it sees whichever
            // editor its factory created most recently.
            FastChartCellEditTriggers.Attach(_grid,
                () => _ticEditorFactory.LastCreated,
                () => _analyteEditorFactory.LastCreated,
                () => _istdEditorFactory.LastCreated,
                () => _qualifierEditorFactory.LastCreated,
                () => _curveEditorFactory.LastCreated);
            FastChromChartContextMenu.Attach(_grid);
            // Initial configuration only; TileViewport applies the row height mode and
            // MaxVisibleRows again on every run, so later VisibleRows changes are picked up there.
            _grid.Options(cfg => cfg
                .RowHeightMode(RowHeightMode.MaxRowsInViewport)
                .MaxVisibleRows(_options.VisibleRows)
                .FixedColumns(1));
            // Any viewport change re-tiles the columns; TileViewport's guard and size check keep
            // repeated calls cheap.
            _grid.ViewportChanged += TileViewport;

            _scopeBar = FastAppServices.Attach(new ToolBarStrip());
            _selectionBar = FastAppServices.Attach(new ToolBarStrip());
            _labelBar = FastAppServices.Attach(new ToolBarStrip());
            _status = FastAppServices.Attach(new Label
            {
                IsMuted = true,
                Text = "Load a batch to populate the matrix."
            });
            // The toolbars and _status must already exist here, because BuildToolbars adds buttons
            // to the bars and places _status into the scope bar.
            BuildToolbars();

            var toolbars = new System.Windows.Controls.StackPanel();
            toolbars.Children.Add(_scopeBar);
            toolbars.Children.Add(_selectionBar);
            toolbars.Children.Add(_labelBar);

            var root = new System.Windows.Controls.DockPanel { LastChildFill = true };
            System.Windows.Controls.DockPanel.SetDock(toolbars, System.Windows.Controls.Dock.Top);
            root.Children.Add(toolbars);
            root.Children.Add(_grid);

            Content = root;
            // Live refresh runs the first Rebuild on Loaded, so the grid stays empty until the
            // view is shown.
            ShowcaseLiveRefresh.Attach(this, Rebuild);
        }

        public void Rebuild()
        {
            var dataset = _provider.Build(_options);
            if (dataset.IsEmpty)
            {
                // Binding empty row and column lists clears the cells left over from the previous
                // build, instead of leaving them visible beside the message.
                FastGridBinder.BindRows(
                    _grid,
                    new List<MatrixRow>(),
                    new List<FastColumnDefinition>());
                _status.Text = "No data for the current sample / analyte selection.";
                TileViewport();
                return;
            }

            // Transposing swaps which dataset axis becomes grid rows, and the name column header
            // uses the title of that axis.
            bool transpose = _options.Transpose;
            var grRows = transpose ? dataset.ColumnKeys : dataset.RowKeys;
            var grCols = transpose ? dataset.RowKeys : dataset.ColumnKeys;
            var catalog = BuildCatalog(grCols, transpose ? dataset.ColumnAxisTitle : dataset.RowAxisTitle);

            var rows = new List<MatrixRow>(grRows.Count);
            for (int r = 0; r < grRows.Count; r++)
            {
                var cells = new ShowcaseDatasetItem[grCols.Count];
                for (int c = 0; c < grCols.Count; c++)
                    cells[c] = transpose ? dataset.Cells[c, r] : dataset.Cells[r, c];

                rows.Add(new MatrixRow
                {
                    RowKey = grRows[r],
                    CellsByColumn = cells,
                });
            }
            // Binding comes before tiling because TileViewport reads the column count from the
            // bound model.
            FastGridBinder.BindRows(_grid, rows, catalog);
            TileViewport();
            // For example, with the default options and a 5 × 8 dataset this reads "Signals ·
            // sample selected · analyte all: 5 × 8, viewport 3×4".
            _status.Text = $"{_options.DisplayTitle}: {grRows.Count} × {grCols.Count}, viewport {_options.VisibleRows}×{_options.VisibleCols}"
                + (transpose ? " (transposed)" : string.Empty);
        }

        /// <summary>
        /// Column keys are positional ("Col0", "Col1", ...), so after a rebuild the same key can
        /// carry a different header if the dataset's key order changed.
        /// </summary>
        private static List<FastColumnDefinition> BuildCatalog(IReadOnlyList<string> columnKeys, string rowAxisTitle)
        {
            var catalog = new List<FastColumnDefinition>(columnKeys.Count + 1)
            {
                new()
                {
                    // The name column falls back to the header "Name" when the axis title is blank
                    // or whitespace.
                    Key = new FastFieldKey("Matrix", "RowName"),
                    Header = string.IsNullOrWhiteSpace(rowAxisTitle) ? "Name" : rowAxisTitle,
                    Width = 160,
                    Getter = r => (r as MatrixRow)?.RowKey,
                    ValueType = typeof(string),
                    IsEssential = true,
                    IsReadOnly = true,
                }
            };

            for (int c = 0; c < columnKeys.Count; c++)
            {
                // A copy is needed because the for-loop variable c is a single variable shared by
                // all iterations; capturing it directly would make every getter read the final
                // value of c.
                var index = c;
                catalog.Add(new FastColumnDefinition
                {
                    Key = new FastFieldKey("Matrix", $"Col{index}"),
                    Header = columnKeys[index],
                    Width = 220,
                    Tooltip = columnKeys[index],
                    Getter = r =>
                    {
                        var cells = (r as MatrixRow)?.CellsByColumn;
                        // Returns null for a row that is not a MatrixRow, for an index past the
                        // row's cells, or for a missing cell.
                        return (cells != null && index < cells.Length) ? cells[index]?.CellValue : null;
                    },
                    IsEssential = true,
                    IsReadOnly = false,
                });
            }

            return catalog;
        }

        private void BuildToolbars()
        {
            // Rebuilds from the provider with the current selection, the same path that live
            // refresh takes.
            _scopeBar.AddIcon("\uE72C", "ToolBar.Refresh", "Rebuild from current selection", Rebuild);
            _scopeBar.AddSeparator();
            ShowcaseToolbar.AddLayout(_scopeBar, _options, Rebuild, includeTranspose: true);
            _scopeBar.AddSeparator();
            // Changing the viewport counts only re-tiles and refreshes the existing grid; it does
            // not query the provider again.
            ShowcaseToolbar.AddViewportCounts(_scopeBar, _options, RelayoutCounts);
            _scopeBar.AddSeparator();
            _scopeBar.AddControl(_status);
            ShowcaseToolbar.AddSelectionRadios(_selectionBar, _options, Rebuild);
            ShowcaseToolbar.AddLabelChecks(_labelBar, _options, Rebuild);
        }

        private void RelayoutCounts()
        {
            TileViewport();
            _grid.Refresh();
        }

        /// <summary>
        /// Set only while column widths are being changed; a nested call to TileViewport during
        /// that window returns at once.
        /// </summary>
        private bool _tilingViewport;
        /// <summary>
        /// Grid size at the last tile or invalidate, so a call with correct widths and an unchanged
        /// size returns without redrawing.
        /// </summary>
        private System.Windows.Size _lastTileSize;

        /// <summary>
        /// Sizes the grid so the requested number of rows and chart columns fills the viewport.
        /// When all chart columns fit, they share the width equally; otherwise each one gets an
        /// equal share of the leftover width and the grid scrolls horizontally.
        /// </summary>
        private void TileViewport()
        {
            if (_tilingViewport)
                return;

            // Both counts are clamped to 1..32 and written back, so for example a VisibleCols of 0
            // becomes 1 and 50 becomes 32 in the options too.
            int vr = Math.Clamp(_options.VisibleRows, 1, 32);
            int vc = Math.Clamp(_options.VisibleCols, 1, 32);
            _options.VisibleRows = vr;
            _options.VisibleCols = vc;

            var cfg = _grid.Model.Config;
            cfg.RowHeightMode = RowHeightMode.MaxRowsInViewport;
            cfg.MaxVisibleRows = vr;
            // The first column is frozen only when there is a column to freeze.
            cfg.FixedColumns = _grid.Model.ColumnCount > 0 ? 1 : 0;

            // chromCols excludes the name column. With no chart columns, or a grid narrower than
            // 32 pixels (for example, before layout), the method only invalidates.
            int chromCols = Math.Max(0, _grid.Model.ColumnCount - 1);
            if (chromCols <= 0 || _grid.ActualWidth < 32)
            {
                _grid.Engine.Invalidate();
                return;
            }

            int totalCols = _grid.Model.ColumnCount;
            // k is how many columns share the leftover width. For example, 10 chart columns with
            // vc 4 give k = 4, and a leftover of 880 gives 220 each, so the other six need
            // horizontal scrolling; the width never drops below 48.
            int k = Math.Max(1, Math.Min(chromCols, vc));
            bool enoughColumns = chromCols <= vc;

            double overflowWidth = enoughColumns ? 0d : Math.Max(48, ChartLeftoverLogical() / k);

            // Skip the column update when the column widths already match the layout.
            bool needsTileUpdate = false;
            // Decides whether any column needs changing: the fitting layout needs every chart
            // column relative, and the overflow layout needs every one fixed within 0.75 of
            // overflowWidth.
            for (int i = 1; i < totalCols; i++)
            {
                var col = _grid.Model.GetColumn(i);
                if (col == null)
                    continue;
                if (enoughColumns)
                {
                    if (col.RelativeWidth is > 0) continue;
                    needsTileUpdate = true;
                    break;
                }
                if (col.RelativeWidth is not > 0 && Math.Abs((col.Width ?? 0) - overflowWidth) <= 0.75)
                    continue;
                needsTileUpdate = true;
                break;
            }

            // Widths already match, so the grid is only redrawn when its size changed since the
            // last tile.
            if (!needsTileUpdate)
            {
                var metrics = new System.Windows.Size(_grid.ActualWidth, _grid.ActualHeight);
                if (metrics == _lastTileSize)
                    return;
                _lastTileSize = metrics;
                _grid.Engine.Invalidate();
                return;
            }

            _lastTileSize = new System.Windows.Size(_grid.ActualWidth, _grid.ActualHeight);
            _tilingViewport = true;
            // The width changes are batched between BeginUpdate and EndUpdate; the finally block
            // ensures EndUpdate, the redraw and the guard reset happen even if a column update
            // throws.
            _grid.Model.BeginUpdate();
            try
            {
                if (enoughColumns)
                {
                    // Every chart column gets the same relative weight of 1.0, so they split the
                    // width evenly.
                    for (int i = 1; i < totalCols; i++)
                        _grid.Column(i, b => b.RelativeWidth(1.0, 48));
                }
                else
                {
                    for (int i = 1; i < totalCols; i++)
                        _grid.Column(i, b => b.Width(overflowWidth));
                }
            }
            finally
            {
                _grid.Model.EndUpdate();
                _grid.Engine.Invalidate();
                _tilingViewport = false;
            }
        }

        /// <summary>
        /// Logical width left for the chart columns after subtracting a visible vertical
        /// scrollbar, the row header and the name column.
        /// </summary>
        private double ChartLeftoverLogical()
        {
            // A floor of 0.01 on the zoom prevents a division by zero or a negative zoom in the
            // logical-width conversion.
            double zoom = Math.Max(0.01, _grid.Zoom);
            double viewport = _grid.ActualWidth;
            // The width of a visible vertical scrollbar is subtracted while still in physical
            // units, before the division by zoom.
            foreach (System.Windows.UIElement child in _grid.Children)
                if (child is System.Windows.Controls.Primitives.ScrollBar sb &&
                    sb.Orientation == System.Windows.Controls.Orientation.Vertical &&
                    child.Visibility == System.Windows.Visibility.Visible)
                {
                    viewport -= sb.ActualWidth;
                }
            double logicalViewport = viewport / zoom;
            double rowHead = _grid.Engine.RowHeaderTotalWidth;
            // Uses the engine's current name-column width, at least 4, or 160 (the catalog's name
            // width) when no columns are bound.
            double nameW = _grid.Model.ColumnCount > 0
                ? Math.Max(4, _grid.Engine.GetColWidth(0))
                : 160;
            // For example, a width of 1000, a 17 wide scrollbar, zoom 1, a row header of 40 and a
            // name column of 160 give 783; the result is never below 48.
            return Math.Max(48, logicalViewport - rowHead - nameW);
        }
    }

    /// <summary>
    /// Mutable settings bag read by Rebuild, the provider and TileViewport, and written by the
    /// toolbar controls; TileViewport keeps VisibleRows and VisibleCols in 1..32.
    /// </summary>
    public sealed class ShowcaseOptions
    {
        public ShowcaseKind Kind { get; set; }
        public bool WrapRows { get; set; }
        public bool Transpose { get; set; }
        public bool LabelsInTitle { get; set; }
        public bool LabelsInHeaders { get; set; }

        /// <summary>
        /// By default every bracket and analyte is shown, but only the selected samples.
        /// </summary>
        public ShowcaseSelection Bracket { get; set; } = ShowcaseSelection.All;
        public ShowcaseSelection Sample { get; set; } = ShowcaseSelection.Selected;
        public ShowcaseSelection Analyte { get; set; } = ShowcaseSelection.All;

        public int VisibleRows { get; set; } = 3;
        public int VisibleCols { get; set; } = 4;

        public bool SampleFile { get; set; }
        public bool SampleType { get; set; }
        public bool SampleSmpKey { get; set; }
        public bool SampleAcqKey { get; set; }
        public bool AnalyteSumGroup { get; set; }
        public bool AnalyteSmpKey { get; set; }
        public bool AnalyteAcqKey { get; set; }
        public bool AnalyteCode { get; set; }

        public bool SampleName { get; set; } = true;
        public bool AnalyteName { get; set; } = true;

        public bool IsCalibration => Kind == ShowcaseKind.Calibration;
        /// <summary>
        /// ForFlow and ForMatrix differ only in where labels go: in the chart title for flow, in
        /// the grid headers for matrix.
        /// </summary>
        public static ShowcaseOptions ForFlow(ShowcaseKind kind)
            => new()
            {
                Kind = kind,
                LabelsInTitle = true,
                LabelsInHeaders = false,
                SampleName = true,
                AnalyteName = true,
                Bracket = ShowcaseSelection.All,
                Sample = ShowcaseSelection.Selected,
                Analyte = ShowcaseSelection.All,
            };

        public static ShowcaseOptions ForMatrix(ShowcaseKind kind)
            => new()
            {
                Kind = kind,
                LabelsInTitle = false,
                LabelsInHeaders = true,
                SampleName = true,
                AnalyteName = true,
                Bracket = ShowcaseSelection.All,
                Sample = ShowcaseSelection.Selected,
                Analyte = ShowcaseSelection.All,
            };

        /// <summary>
        /// Calibration titles name the bracket selection, while signal titles name the sample
        /// selection; for example, "Cal curves · bracket all · analyte selected".
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                var kindText = IsCalibration ? "Cal curves" : "Signals";
                return IsCalibration
                    ? $"{kindText} · bracket {Label(Bracket)} · analyte {Label(Analyte)}"
                    : $"{kindText} · sample {Label(Sample)} · analyte {Label(Analyte)}";
            }
        }

        /// <summary>
        /// Any value other than Current or Selected, including All, is labelled "all".
        /// </summary>
        private static string Label(ShowcaseSelection selection)
            => selection switch
            {
                ShowcaseSelection.Current => "current",
                ShowcaseSelection.Selected => "selected",
                _ => "all",
            };
    }
}
