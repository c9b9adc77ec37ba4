/*
 * Shows the current method's channels in one fast grid and, beside it, the signals found in the
 * current sample's data file in a second grid, so a signal can be copied onto a channel. Batch
 * data changes and sample selection changes do not reload directly: they go through two
 * interlocked flags that queue at most one background dispatcher pass each. The value pass
 * rebuilds or repaints the channel rows and then queues a signal pass. The signal pass reads the
 * grid's current channel to decide which signals to list. Toolbar actions and the double-click
 * handler edit the model, mark the batch data as changed and reload or repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Valrebex.Core.Enums;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Infrastructure;
using Valrebex.GridViewModels;
using Valrebex.Services;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Dialog;

namespace Valrebex.WPF.Views
{
    public partial class ChannelGridView : BaseView
    {
        /// <summary>
        /// Host for the channel grid. Its rows come from _channels, and ReloadRecords feeds it
        /// either a new row set or only a value repaint.
        /// </summary>
        private readonly FastGridHost _host;
        /// <summary>
        /// Host for the signal grid. Its layout is stored under the channel key plus ".Data".
        /// </summary>
        private readonly FastGridHost _dataHost;
        /// <summary>
        /// Channel row list last handed to _host. It is kept so ReloadRecords can tell, by
        /// reference, whether the row set has changed.
        /// </summary>
        private readonly List<Channel> _channels = new();
        /// <summary>
        /// 0 when idle and 1 while a value refresh is queued on the dispatcher. Access goes through
        /// Interlocked.
        /// </summary>
        private int _valuesRefreshScheduled;
        /// <summary>
        /// Same 0/1 guard as _valuesRefreshScheduled, but for the signal grid refresh.
        /// </summary>
        private int _dataSignalsRefreshScheduled;

        public ChannelGridView()
            : this(string.Empty)
        {
        }

        public ChannelGridView(string title)
            : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            // The channel catalog gets ScheduleValuesRefresh as a callback, so any refresh it asks
            // for goes through the same coalescing flag.
            _host = new FastGridHost(
                GridControl,
                nameof(ChannelGridView),
                FastChannelCatalog.Create(ScheduleValuesRefresh),
                () => Window.GetWindow(this),
                title);

            _dataHost = new FastGridHost(
                DataSignalsGrid,
                nameof(ChannelGridView) + ".Data",
                FastDataChannelCatalog.Create(),
                () => Window.GetWindow(this),
                title + ".Data");

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Channels";
            ToolBarHost.Strip.HeaderFallback = "Channels";
            ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add channel to selected/first analyte", AddChannel);
            ToolBarHost.Strip.AddIcon("\uE8C8", "ToolBar.ApplyData", "Apply selected data signal to selected channel (double-click also works)", ApplyDataToChannel);
            ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected channel(s)", DeleteChannels);
            ToolBarHost.Strip.AddIcon("\uE72C", "Dialog.Refresh", "Refresh available signals from current data file", () => ReloadDataSignals(true));

            // Moving the selected channel changes which detector filter applies, so the signal
            // list is queued for rebuilding.
            GridControl.Selection.SelectionChanged += () => ScheduleDataSignalsRefresh();
            DataSignalsGrid.PreviewMouseDown += DataSignalsGrid_PreviewMouseDown;
            // Loaded forces full reloads. Any rows built before the view was shown are replaced
            // from the current batch.
            Loaded += (_, _) =>
            {
                ReloadRecords(true);
                ReloadDataSignals(true);
            };
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the class name. The data grid always uses the same key
            // with ".Data" appended, so the two layouts stay paired.
            var key = string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(ChannelGridView) : settingsPrefix;
            _host.SetViewUserName(key);
            _host.LoadLayout();
            _dataHost.SetViewUserName(key + ".Data");
            _dataHost.LoadLayout();
            // The toolbar is keyed by the main grid's user name, not by the data grid's.
            ToolBarHost.Initialize(_host.ViewUserName, nameof(ChannelGridView));
            ReloadRecords(true);
            ReloadDataSignals(true);
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            var key = string.IsNullOrWhiteSpace(newTitle) ? nameof(ChannelGridView) : newTitle;
            _host.RenameViewUserName(key);
            _dataHost.RenameViewUserName(key + ".Data");
            ToolBarHost.Initialize(_host.ViewUserName, nameof(ChannelGridView));
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
            _dataHost.SaveLayout();
            ToolBarHost.SaveLayout();
        }

        /// <summary>
        /// Handlers stay attached to the batch data and the shared selection coordinator until this
        /// is called with false. Calls must be paired so each += has a matching -=.
        /// </summary>
        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
                SampleSelectionCoordinator.Current.SelectionChanged += OnSampleSelectionChanged;
            }
            else
            {
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
                SampleSelectionCoordinator.Current.SelectionChanged -= OnSampleSelectionChanged;
            }
        }

        private void OnSampleSelectionChanged(object? sender, EventArgs e)
        {
            ScheduleDataSignalsRefresh();
        }

        private void DataChanged(object sender)
        {
            ScheduleValuesRefresh();
        }

        private void ScheduleValuesRefresh()
        {
            // Only the caller that moves the flag from 0 to 1 queues work. Later calls are dropped
            // until the queued pass resets the flag, and that pass reads the state current when it
            // runs, so no change is missed.
            if (Interlocked.CompareExchange(ref _valuesRefreshScheduled, 1, 0) != 0)
            {
                return;
            }

            _ = Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The row set is rebuilt when the channels changed; otherwise only values are
                    // repainted.
                    FastChannelCatalog.RefreshMethodSourceLists(_host.Catalog);
                    ReloadRecords(false);
                    ScheduleDataSignalsRefresh();
                }
                finally
                {
                    // Resetting in finally keeps an exception in the reload from leaving the flag
                    // at 1, which would block every later refresh.
                    Interlocked.Exchange(ref _valuesRefreshScheduled, 0);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ScheduleDataSignalsRefresh()
        {
            if (Interlocked.CompareExchange(ref _dataSignalsRefreshScheduled, 1, 0) != 0)
            {
                return;
            }

            _ = Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    ReloadDataSignals(false);
                }
                finally
                {
                    Interlocked.Exchange(ref _dataSignalsRefreshScheduled, 0);
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// forceFull true always replaces the rows. With false, only the values are repainted when
        /// the freshly built list holds the same channel objects in the same order.
        /// </summary>
        private void ReloadRecords(bool forceFull)
        {
            var method = ApplicationContext.Batch?.Method;
            if (method == null)
            {
                _channels.Clear();
                _host.SetRows(_channels);
                return;
            }

            // Non-deleted analytes are sorted by name, ignoring case. Each analyte's non-deleted
            // channels are sorted by Mass1 and then Mass2, and the results are joined in analyte
            // order.
            var roots = method.AnalyteList
                .Where(a => !a.IsDeleted)
                .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase);
            var list = roots
                .SelectMany(a => a.ChannelList
                    .Where(c => !c.IsDeleted)
                    .OrderBy(c => c.Mass1)
                    .ThenBy(c => c.Mass2))
                .ToList();

            // An empty list never takes the repaint path, so a method with no channels still
            // resets the grid rows.
            if (!forceFull && list.Count == _channels.Count && list.Count > 0 &&
                RowsMatch(_channels, list))
            {
                _host.RefreshValues(true);
                return;
            }

            _channels.Clear();
            _channels.AddRange(list);
            FastChannelCatalog.RefreshMethodSourceLists(_host.Catalog);
            _host.SetRows(_channels);
        }

        /// <summary>
        /// Compares by reference up to a.Count and assumes b is at least that long. ReloadRecords
        /// checks that the counts are equal before calling it.
        /// </summary>
        private static bool RowsMatch(List<Channel> a, List<Channel> b)
        {
            for (var i = 0; i < a.Count; i++)
            {
                if (!ReferenceEquals(a[i], b[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private void ReloadDataSignals(bool force)
        {
            var current = FastGridRowMap.GetCurrentRecord<Channel>(GridControl);
            // Signals are listed when no channel is current or the current detector is None or
            // SIM. Any other detector empties and disables the signal grid.
            var dataColumnsRelevant = current == null ||
                current.Detector is ChannelDetector.None or ChannelDetector.SIM;

            DataSignalsHeader.Text = dataColumnsRelevant
                ? BuildDataHeaderText()
                : "Available signals (hidden for SCAN — no transition list)";
            DataSignalsGrid.IsEnabled = dataColumnsRelevant;

            if (!dataColumnsRelevant)
            {
                _dataHost.SetRows(Array.Empty<DataChannelSignalRow>());
                return;
            }

            var rows = LoadDataSignalsFromCurrentSample();
            if (current != null)
            {
                // A channel sees signals with its own detector. A SIM channel also sees SCAN
                // signals. For example, a SIM channel lists SIM and SCAN rows, while a None
                // channel lists only None rows. With no current channel every row is kept.
                rows = rows
                    .Where(r => r.Detector == current.Detector ||
                                (current.Detector == ChannelDetector.None && r.Detector == ChannelDetector.None) ||
                                (current.Detector == ChannelDetector.SIM && r.Detector is ChannelDetector.SIM or ChannelDetector.SCAN))
                    .ToList();
            }

            _dataHost.SetRows(rows);
        }

        private string BuildDataHeaderText()
        {
            // Uses the same sample lookup as LoadDataSignalsFromCurrentSample, so the header names
            // the file the rows came from.
            var sample = ResolveCurrentSample();
            if (sample == null)
            {
                return "Available signals from current data file (SIM / MSMS) — select a sample in the main window";
            }

            // The header falls back from the relative file path to the sample name, and then to
            // the word "sample".
            var path = sample.RelativeFilePath ?? sample.Name ?? "sample";
            return "Available signals from data file: " + path + "  (double-click to apply to selected channel)";
        }

        /// <summary>
        /// Returns an empty list in these cases: no sample, a provider without
        /// IMrmTransitionCatalog, a blank file path, or any exception while reading the
        /// transitions.
        /// </summary>
        private static List<DataChannelSignalRow> LoadDataSignalsFromCurrentSample()
        {
            var sample = ResolveCurrentSample();
            if (sample == null)
            {
                return new List<DataChannelSignalRow>();
            }

            var providerName = sample.DataProvider ?? string.Empty;
            // The sample's provider name picks a registered data provider. Only providers that
            // expose an MRM transition catalog can supply signals.
            if (ServiceProvider.Current.DataProviderRegistry.Get(providerName) is not IMrmTransitionCatalog catalog)
            {
                return new List<DataChannelSignalRow>();
            }

            var basePath = ApplicationContext.Batch?.BatchInfo?.DataPath;
            var filePath = sample.GetFilePath(basePath);
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return new List<DataChannelSignalRow>();
            }

            try
            {
                // Transitions are converted to rows and ordered by expected retention time, then
                // Mass1, then Mass2.
                return catalog.GetMrmTransitions(filePath)
                    .Select(DataChannelSignalRow.FromTransition)
                    .OrderBy(r => r.ExpectedRt)
                    .ThenBy(r => r.Mass1)
                    .ThenBy(r => r.Mass2)
                    .ToList();
            }
            catch
            {
                return new List<DataChannelSignalRow>();
            }
        }

        /// <summary>
        /// The first sample chosen in the selection coordinator wins. Without one, the earliest
        /// acquired non-deleted sample that has a relative file path is used. The result is null
        /// when there is no batch or no such sample.
        /// </summary>
        private static Sample? ResolveCurrentSample()
        {
            var fromCoordinator = Valrebex.WPF.Views.Utilities.BatchSampleSelection.ResolveFromCoordinator();
            if (fromCoordinator.Count > 0)
            {
                return fromCoordinator.First();
            }

            var batch = ApplicationContext.Batch;
            if (batch == null)
            {
                return null;
            }

            return batch.Samples
                .Where(s => !s.IsDeleted && !string.IsNullOrWhiteSpace(s.RelativeFilePath))
                .OrderBy(s => s.AcqDateTime)
                .FirstOrDefault();
        }

        private void AddChannel()
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
            {
                return;
            }

            // When the batch has no method, one is fetched or created and attached to the batch,
            // and a blank name is replaced with "NewMethod".
            var method = batch.Method;
            if (method == null)
            {
                method = Valrebex.Core.BatchOperations.BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
                if (string.IsNullOrWhiteSpace(method.PathAndName))
                {
                    method.PathAndName = "NewMethod";
                }

                Valrebex.Core.BatchOperations.BatchMethod.SetBatchMethod(batch, method);
            }

            var current = FastGridRowMap.GetCurrentRecord<Channel>(GridControl);
            // The new channel goes to the current channel's analyte. Without a current channel it
            // goes to the first non-deleted analyte in list order, not in the grid's sorted order.
            var target = current?.Analyte ?? method.AnalyteList.FirstOrDefault(a => !a.IsDeleted);
            if (target == null)
            {
                WpfMessageBox.Show(Window.GetWindow(this), "Add an analyte first.", "Channels", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var channel = ServiceProvider.Current.ModelFactory.CreateChannel(target);
            // New channels start with detector None, which keeps the signal grid enabled for them.
            channel.Detector = ChannelDetector.None;
            batch.Data.SetDataChanged(true);
            ReloadRecords(true);
            ReloadDataSignals(true);
        }

        private void DeleteChannels()
        {
            // Channels already marked deleted are skipped. Each Delete call is followed by a
            // forced reload, and ReloadRecords filters out IsDeleted channels.
            var records = FastGridRowMap.EnumerateSelectedRecords<Channel>(GridControl)
                .Where(c => !c.IsDeleted)
                .ToList();
            if (records.Count == 0)
            {
                return;
            }

            foreach (var item in records)
            {
                item.Delete();
            }

            ApplicationContext.Batch?.Data.SetDataChanged(true);
            ReloadRecords(true);
            ReloadDataSignals(true);
        }

        private void ApplyDataToChannel()
        {
            var channel = FastGridRowMap.GetCurrentRecord<Channel>(GridControl);
            var data = FastGridRowMap.GetCurrentRecord<DataChannelSignalRow>(DataSignalsGrid);
            if (channel == null || data == null)
            {
                WpfMessageBox.Show(Window.GetWindow(this),
                    "Select a method channel and a data signal, then Apply (or double-click the data row).",
                    "Channels",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            ApplyDataRowToChannel(channel, data);

            ApplicationContext.Batch?.Data.SetDataChanged(true);
            // Rows are unchanged after an apply, so only the values are repainted. The signal list
            // is queued again because the channel's detector may now filter it differently.
            _host.RefreshValues(true);
            ScheduleDataSignalsRefresh();
        }

        private void DataSignalsGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click applies a signal. Every other click passes through to the
            // grid.
            if (e.ClickCount != 2 || e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            var channel = FastGridRowMap.GetCurrentRecord<Channel>(GridControl);
            var data = FastGridRowMap.GetCurrentRecord<DataChannelSignalRow>(DataSignalsGrid);
            if (channel == null || data == null)
            {
                return;
            }

            ApplyDataRowToChannel(channel, data);
            ApplicationContext.Batch?.Data.SetDataChanged(true);
            _host.RefreshValues(true);
            // Marking the event handled keeps the grid from processing the double-click further.
            e.Handled = true;
        }

        /// <summary>
        /// Copies the detector, masses, collision energy, fragmentor voltage and polarity from the
        /// signal onto the channel. It may also set the analyte's retention time.
        /// </summary>
        private static void ApplyDataRowToChannel(Channel channel, DataChannelSignalRow data)
        {
            channel.Detector = data.Detector;
            // For SIM and SCAN only one mass is kept. Mass1 is used when positive, otherwise
            // Mass2, and Mass2 is cleared. For example, Mass1 0 and Mass2 150.1 give Mass1 150.1
            // and Mass2 0.
            if (data.Detector is ChannelDetector.SIM or ChannelDetector.SCAN)
            {
                channel.Mass1 = data.Mass1 > 0 ? data.Mass1 : data.Mass2;
                channel.Mass2 = 0;
            }
            else
            {
                channel.Mass1 = data.Mass1;
                channel.Mass2 = data.Mass2;
            }

            channel.CollisionEnergy = data.CollisionEnergy;
            channel.FragmentorVoltage = data.FragmentorVoltage;
            // Mixed and Unknown polarities are stored as null instead of being copied.
            channel.IonPolarity = data.IonPolarity is IonPolarity.Mixed or IonPolarity.Unknown
                ? null
                : data.IonPolarity;

            var analyte = channel.Analyte;
            // The analyte time is filled only when the signal has a positive finite retention time
            // and the analyte's time is not positive or not finite. NaN fails the > 0 test, so it
            // counts as unset. For example, a time of 0 with an expected 4.2 becomes 4.2, while an
            // existing 3.1 is kept.
            if (analyte != null &&
                data.ExpectedRt > 0 &&
                double.IsFinite(data.ExpectedRt) &&
                (!(analyte.Time > 0) || !double.IsFinite(analyte.Time)))
            {
                analyte.Time = data.ExpectedRt;
            }
        }
    }
}
