/*
 * Searches the current batch for a trimmed, case-insensitive substring in sample relative paths
 * and analyte names, then fills a grid with one deduplicated row per hit. A search runs on Enter
 * in the toolbar search box, from the toolbar icon and when the view loads; an empty query clears
 * the grid. A left double-click on a hit moves an open Results grid to that sample and analyte.
 * Layout is kept through a FastGridHost, and no batch events are subscribed, so results are only
 * refreshed by running the search again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fast.Grid;
using Fast.Wpf;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.GridViewModels.Grids;

namespace Valrebex.WPF.Views
{
    /// <summary>
    /// Find text: search sample paths and compound names on the Fast.Wpf.Grid
    /// surface. Case-insensitive substring match on sample path or analyte name.
    /// Double-click a hit to navigate the loaded Results grid to that sample and compound.
    /// </summary>
    public partial class FindTextGridView : BaseView
    {
        private readonly FastGridHost _host;
        /// <summary>
        /// Built in code rather than XAML and added to the toolbar strip in the constructor.
        /// </summary>
        private readonly Fast.Wpf.TextBox SearchBox = new()
        {
            MinWidth = 140,
            ToolTip = "Search sample paths and compound names"
        };
        public FindTextGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(ResultsGrid, "FindTextGridView", FastFindTextCatalog.Create(),
                () => Window.GetWindow(this), title);
            SearchBox.KeyDown += SearchBox_KeyDown;

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Find";
            ToolBarHost.Strip.HeaderFallback = "Find";
            ToolBarHost.Strip.AddControl(SearchBox);
            ToolBarHost.Strip.AddIcon("\uE721", "ToolBar.Search", "Search", Search);
            // Preview handlers run during tunnelling, before the grid's own handlers, so the
            // double-click is seen here first.
            ResultsGrid.PreviewMouseDown += ResultsGrid_PreviewMouseDown;
            // The box is empty on first load, so this just clears the rows.
            Loaded += (_, _) => RunSearch();
        }
        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
                ? "FindTextGridView" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "FindTextGridView");
        }
        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle)
                ? "FindTextGridView" : newTitle);
        }
        /// <summary>
        /// Both this and SaveViewSettings save only the grid layout.
        /// </summary>
        public void FlushGridSettings() => _host.SaveLayout();
        public override void SaveViewSettings() => _host.SaveLayout();
        public override void SubscribeEvents(bool add) { }
        public void FocusSearchBox()
        {
            SearchBox.Focus();
            SearchBox.SelectAll();
        }
        private void Search()
        {
            RunSearch();
        }
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }
            Search();
            // Marking Enter handled keeps it from being processed further by the box or its
            // parents.
            e.Handled = true;
        }
        private void RunSearch()
        {
            // A query of only whitespace trims to empty and clears the grid.
            var q = SearchBox.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(q))
            {
                _host.SetRows(Array.Empty<FindTextMatchRow>());
                return;
            }

            var matches = new List<FindTextMatchRow>();
            // Keys are compared ignoring case, so hits differing only in letter case keep just the
            // first row.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var sample in ApplicationContext.Batch.Samples)
            {
                var sampleType = sample.SampleType;
                var path = sample.RelativeFilePath ?? string.Empty;

                // A path hit is recorded with empty compound name and type.
                if (Contains(path, q))
                {
                    TryAddMatch(matches, seen, path, string.Empty, string.Empty, sampleType, "Sample", path);
                }

                foreach (var compound in sample.CompoundList)
                {
                    var analyte = compound.Analyte?.Name ?? string.Empty;
                    // A compound with no analyte reports the enum's default value name.
                    var compoundType = (compound.Analyte?.AnalyteType ?? default).ToString();

                    if (Contains(analyte, q))
                    {
                        TryAddMatch(matches, seen, path, analyte, compoundType, sampleType, "Analyte", analyte);
                    }
                }
            }

            _host.SetRows(matches);
        }

        /// <summary>
        /// Empty text never matches, even though every string contains the empty string.
        /// </summary>
        private static bool Contains(string text, string query)
            => !string.IsNullOrEmpty(text) && text.Contains(query, StringComparison.OrdinalIgnoreCase);

        private static void TryAddMatch(
            List<FindTextMatchRow> matches,
            HashSet<string> seen,
            string samplePath,
            string compoundName,
            string compoundType,
            string sampleType,
            string fieldName,
            string value)
        {
            // The U+001F separator keeps fields apart, so "a"+"bc" and "ab"+"c" give different
            // keys. Two compounds with the same analyte name and type in one sample give the same
            // key, and only the first row is kept.
            var key = $"{samplePath}\u001F{compoundName}\u001F{compoundType}\u001F{sampleType}\u001F{fieldName}\u001F{value}";
            if (!seen.Add(key))
            {
                return;
            }

            matches.Add(new FindTextMatchRow(
                samplePath,
                compoundName,
                compoundType,
                sampleType,
                fieldName,
                value));
        }

        private void ResultsGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click navigates; other clicks go straight to the grid.
            if (e.ClickCount != 2 || e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // The grid's current record is used, and rows without a sample path are ignored.
            if (GetCurrentItem() is not FindTextMatchRow row || string.IsNullOrWhiteSpace(row.SamplePath))
            {
                return;
            }

            // With no loaded Results grid nothing happens and the click is left unhandled.
            var results = ResultsGridView.TryFindLoadedResultsGrid();
            if (results == null)
            {
                return;
            }

            // Sample-path hits carry an empty compound name, so only the sample is given for them.
            results.ApplyPersistedSampleCompound(new SampleCompoundPosition
            {
                SampleRelativeFilePath = row.SamplePath,
                AnalyteName = row.CompoundName ?? string.Empty
            });
            // Handled only after navigating, so the grid does not also process this double-click.
            e.Handled = true;
        }
        private object? GetCurrentItem()
        {
            return FastGridRowMap.GetCurrentRecord(ResultsGrid);
        }
    }
}
