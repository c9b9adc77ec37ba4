/*
 * Shows each non-deleted quant of the current batch's method as one grid row, ordered by analyte
 * name and then by quant key, with response band columns grouped under stacked headers.
 * ReloadRecords rebuilds the rows, the bracket indexes and the dose keys, then swaps in a catalog
 * built from them before handing the rows to the host. The host calls ApplyBandHeaders after each
 * rebind, and it reads `_bracketIndexes` and the visible keys to lay out the headers. A column
 * counts as a band column only when its property name parses as a band and its source object is
 * "QuantResponseBand". Grid edits raise a batch data change with this view as sender, and
 * DataChanged ignores those. Any other change queues a single reload at background priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using Fast.Model;
using Fast.Wpf;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    public partial class QuantResponseGridView : BaseView
    {
        /// <summary>
        /// The host holds the catalog, the visible column keys and the rows. ApplyBandHeaders is
        /// wired in as its AfterRebind callback.
        /// </summary>
        readonly FastGridHost _host;
        readonly List<QuantResponseRow> _rows = new List<QuantResponseRow>();
        /// <summary>
        /// Bracket indexes from the last reload. The list starts as a single bracket 0, so headers
        /// use two rows until a method with more than one bracket loads; more than one entry
        /// switches the layout to three header rows.
        /// </summary>
        List<int> _bracketIndexes = new List<int> { 0 };
        List<string> _doseKeys = new List<string>();
        /// <summary>
        /// Set to 1 while a reload is queued on the dispatcher and 0 otherwise. It is an int so
        /// that Interlocked can test and set it in one step.
        /// </summary>
        int _reloadScheduled;
        /// <summary>
        /// True only while NotifyEdited raises its notification, so that a change this view caused
        /// does not make it reload itself.
        /// </summary>
        bool _suppressDataChanged;

        public QuantResponseGridView() : this(string.Empty) { }

        public QuantResponseGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            // The first catalog has no brackets or doses. ReloadRecords replaces it once a method
            // is present.
            _host = new FastGridHost(
                GridControl,
                nameof(QuantResponseGridView),
                FastQuantResponseCatalog.Create(null, null, NotifyEdited),
                () => Window.GetWindow(this),
                title)
            {
                AfterRebind = ApplyBandHeaders
            };
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Responses";
            ToolBarHost.Strip.HeaderFallback = "Responses";
            Loaded += (_, _) => ReloadRecords();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the type name as the layout user name.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? nameof(QuantResponseGridView)
                : settingsPrefix);
            // The saved layout is loaded under that name first, then the toolbar is initialized
            // under the same name, and only then are the rows reloaded.
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, nameof(QuantResponseGridView));
            ReloadRecords();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? nameof(QuantResponseGridView)
                : newTitle);
            // The toolbar is re-initialized under the new name so that its layout follows the
            // renamed view.
            ToolBarHost.Initialize(_host.ViewUserName, nameof(QuantResponseGridView));
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
            ToolBarHost.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            if (add)
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }

        void DataChanged(object sender)
        {
            // A change raised by this view, marked either by the flag or by the sender, is skipped
            // because the grid already shows it.
            if (_suppressDataChanged || ReferenceEquals(sender, this))
                return;
            ScheduleReloadRecords();
        }

        void ScheduleReloadRecords()
        {
            // CompareExchange moves the flag from 0 to 1 and returns the old value. A non-zero
            // result means a reload is already queued, so a burst of change events leads to only
            // one reload.
            if (System.Threading.Interlocked.CompareExchange(ref _reloadScheduled, 1, 0) != 0)
                return;
            // At background priority the dispatcher runs pending input and rendering first, so the
            // reload runs after the current burst of events.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    ReloadRecords();
                }
                finally
                {
                    // The flag is cleared in finally so that an exception in ReloadRecords does
                    // not block later reloads from being scheduled.
                    System.Threading.Interlocked.Exchange(ref _reloadScheduled, 0);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        void ReloadRecords()
        {
            // With no method, the view returns to its empty state: no rows, one bracket, no doses
            // and a catalog without band columns.
            var method = ApplicationContext.Batch?.Method;
            if (method == null)
            {
                _rows.Clear();
                _bracketIndexes = new List<int> { 0 };
                _doseKeys = new List<string>();
                _host.ReplaceCatalog(FastQuantResponseCatalog.Create(null, null, NotifyEdited));
                _host.SetRows(_rows);
                return;
            }

            // The same list instance is cleared and refilled, then handed to the host again.
            _rows.Clear();
            foreach (var analyte in method.AnalyteList
                         .Where(a => !a.IsDeleted)
                         .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase))
            {
                foreach (var quant in analyte.QuantList
                             .Where(q => !q.IsDeleted)
                             .OrderBy(q => q.QntKey, StringComparer.OrdinalIgnoreCase))
                    _rows.Add(new QuantResponseRow { Quant = quant });
            }

            var quants = _rows.Select(r => r.Quant).ToList();
            // Brackets and doses are collected from exactly the quants shown. The catalog is
            // replaced before the rows are set.
            _bracketIndexes = FastQuantResponseCatalog.CollectBracketIndexes(quants).ToList();
            _doseKeys = FastQuantResponseCatalog.CollectDoseKeys(method, quants).ToList();

            _host.ReplaceCatalog(FastQuantResponseCatalog.Create(_bracketIndexes, _doseKeys, NotifyEdited));
            _host.SetRows(_rows);
        }

        void ApplyBandHeaders()
        {
            var model = GridControl.Model;
            var keys = _host.VisibleKeys;
            // Maps each field key to its catalog entry to find titles for non-band columns.
            // ToDictionary throws if the catalog holds the same key twice.
            var catalogByKey = _host.Catalog.ToDictionary(c => c.Key);
            var multiBracket = _bracketIndexes.Count > 1;

            // The try/finally makes sure EndUpdate runs even on the early return for an empty key
            // list.
            model.BeginUpdate();
            try
            {
                model.ColumnHeaderCells.Clear();
                // With no visible columns there is a single, empty header row.
                if (keys.Count == 0)
                {
                    model.ColumnHeaderRows = 1;
                    return;
                }

                // Single bracket: row 0 holds the dose and row 1 holds Use/Resp. Multiple
                // brackets: row 0 holds the bracket label, row 1 the dose and row 2 Use/Resp.
                model.ColumnHeaderRows = multiBracket ? 3 : 2;

                var col = 0;
                while (col < keys.Count)
                {
                    var key = keys[col];
                    if (FastQuantResponseCatalog.TryParseBand(key.PropertyName, out var bracket, out var dose, out var isUse)
                        && string.Equals(key.SourceObjectName, "QuantResponseBand", StringComparison.Ordinal))
                    {
                        // Example with one bracket and visible keys (bracket 0, dose D1, Resp),
                        // (0, D1, Use), (0, D2, Resp). Column 0 gets "D1" spanning 2 columns,
                        // column 1 writes no dose cell, and column 2 gets "D2" spanning 1. Each
                        // column still gets its own Resp or Use cell in row 1.
                        var doseSpan = CountDoseSpan(keys, col, bracket, dose);
                        var bracketSpan = CountBracketSpan(keys, col, bracket);

                        if (multiBracket)
                        {
                            if (IsFirstOfBracket(keys, col, bracket))
                                Header(0, col, BracketLabel(bracket), 1, bracketSpan);
                            if (IsFirstOfDose(keys, col, bracket, dose))
                                Header(1, col, dose, 1, doseSpan);
                            Header(2, col, isUse ? "Use" : "Resp", 1, 1);
                        }
                        else
                        {
                            if (IsFirstOfDose(keys, col, bracket, dose))
                                Header(0, col, dose, 1, doseSpan);
                            Header(1, col, isUse ? "Use" : "Resp", 1, 1);
                        }

                        // Band columns advance one at a time. Spans are recomputed at every column
                        // but are used only at the first column of a run.
                        col++;
                        continue;
                    }

                    // Non-band columns use the catalog header when it is non-empty, otherwise the
                    // property name, and the cell spans every header row.
                    var title = catalogByKey.TryGetValue(key, out var def) && !string.IsNullOrEmpty(def.Header)
                        ? def.Header!
                        : key.PropertyName;
                    Header(0, col, title, multiBracket ? 3 : 2, 1);
                    col++;
                }
            }
            finally
            {
                model.EndUpdate();
            }

            GridControl.Refresh();
        }

        /// <summary>
        /// Shows the zero-based index as one-based: index 0 becomes "B1".
        /// </summary>
        static string BracketLabel(int index) => $"B{index + 1}";

        /// <summary>
        /// A column starts a bracket group when it is column 0, when the previous column is not a
        /// band column, or when the previous band column has a different bracket.
        /// </summary>
        static bool IsFirstOfBracket(IReadOnlyList<FastFieldKey> keys, int col, int bracket)
        {
            if (col == 0)
                return true;
            if (!FastQuantResponseCatalog.TryParseBand(keys[col - 1].PropertyName, out var prevBracket, out _, out _))
                return true;
            return prevBracket != bracket
                   || !string.Equals(keys[col - 1].SourceObjectName, "QuantResponseBand", StringComparison.Ordinal);
        }

        /// <summary>
        /// Like IsFirstOfBracket, but a change of dose between neighbouring columns also starts a
        /// new group. The dose comparison is ordinal and case-sensitive.
        /// </summary>
        static bool IsFirstOfDose(IReadOnlyList<FastFieldKey> keys, int col, int bracket, string dose)
        {
            if (col == 0)
                return true;
            if (!FastQuantResponseCatalog.TryParseBand(keys[col - 1].PropertyName, out var prevBracket, out var prevDose, out _))
                return true;
            return prevBracket != bracket
                   || !string.Equals(prevDose, dose, StringComparison.Ordinal)
                   || !string.Equals(keys[col - 1].SourceObjectName, "QuantResponseBand", StringComparison.Ordinal);
        }

        /// <summary>
        /// Counts consecutive band columns from start that have the same bracket. The count stops
        /// at the first column that does not parse, has another bracket, or comes from another
        /// source. The result is at least 1, so a header span is never zero.
        /// </summary>
        static int CountBracketSpan(IReadOnlyList<FastFieldKey> keys, int start, int bracket)
        {
            var span = 0;
            for (var i = start; i < keys.Count; i++)
            {
                if (!FastQuantResponseCatalog.TryParseBand(keys[i].PropertyName, out var b, out _, out _) || b != bracket)
                    break;
                if (!string.Equals(keys[i].SourceObjectName, "QuantResponseBand", StringComparison.Ordinal))
                    break;
                span++;
            }
            return Math.Max(span, 1);
        }

        /// <summary>
        /// Same run count as CountBracketSpan, except the dose must also match exactly.
        /// </summary>
        static int CountDoseSpan(IReadOnlyList<FastFieldKey> keys, int start, int bracket, string dose)
        {
            var span = 0;
            for (var i = start; i < keys.Count; i++)
            {
                if (!FastQuantResponseCatalog.TryParseBand(keys[i].PropertyName, out var b, out var d, out _)
                    || b != bracket || !string.Equals(d, dose, StringComparison.Ordinal))
                    break;
                if (!string.Equals(keys[i].SourceObjectName, "QuantResponseBand", StringComparison.Ordinal))
                    break;
                span++;
            }
            return Math.Max(span, 1);
        }

        void Header(int headerRow, int col, string text, int rowSpan, int colSpan)
        {
            GridControl.HeaderCell(headerRow, col, h => h.Text(text).Span(rowSpan, colSpan));
        }

        void NotifyEdited()
        {
            // The flag covers a notification that calls back at once. Passing this view as sender
            // also lets DataChanged skip a notification that arrives after the flag is cleared.
            _suppressDataChanged = true;
            try { ApplicationContext.Batch?.Data.SetDataChangedCoalesced(this); }
            finally { _suppressDataChanged = false; }
        }
    }
}
