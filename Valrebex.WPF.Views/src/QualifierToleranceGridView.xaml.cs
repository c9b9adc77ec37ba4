/*
 * Edits the qualifier expected-percent tolerance bands of the batch's method in a grid. The
 * toolbar has Add, Delete and one button per entry in MethodQualifierTolerancePresets.All.
 * ReloadRecords shows an empty grid when there is no batch or no method; otherwise it ensures the
 * default bands and lists them by specificity. Add and ApplyPreset create and attach a method
 * named "NewMethod" when the batch has none. Every edit marks the batch data as changed and then
 * reloads the rows.
 */
using System.Linq;
using System.Windows;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    public partial class QualifierToleranceGridView : BaseView
    {
        readonly FastGridHost _host;

        public QualifierToleranceGridView() : this(string.Empty)
        {
        }

        public QualifierToleranceGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(GridControl, "QualifierToleranceGridView", FastQualifierToleranceCatalog.Create(),
                () => Window.GetWindow(this), title);
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.QualifierTolerances";
            ToolBarHost.Strip.HeaderFallback = "Qualifier tolerances";

            ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add",
                "Add a qualifier expected-percent band", Add);
            ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete",
                "Delete selected band(s)", Delete);
            ToolBarHost.Strip.AddSeparator();
            ToolBarHost.Strip.AddLabel("ToolBar.QualifierTolerancePresets", "Presets");
            // One button per preset, added in the order the presets are enumerated.
            foreach (MethodQualifierTolerancePreset preset in MethodQualifierTolerancePresets.All)
                AddPresetButton(preset);

            Loaded += (_, _) => ReloadRecords();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "QualifierToleranceGridView" : settingsPrefix);
            _host.LoadLayout();
            // The toolbar uses the host's view user name, so both settings share one key.
            ToolBarHost.Initialize(_host.ViewUserName, "QualifierToleranceGridView");
            ReloadRecords();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "QualifierToleranceGridView" : newTitle);
            // After a rename the toolbar is set up again under the new name, so its settings
            // follow the grid's.
            ToolBarHost.Initialize(_host.ViewUserName, "QualifierToleranceGridView");
        }

        public override void SaveViewSettings()
        {
            // Both the grid layout and the toolbar layout are saved.
            _host.SaveLayout();
            ToolBarHost.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            // Reads ApplicationContext.Batch.Data directly, so a batch must be open when this is
            // called.
            if (add)
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }

        void DataChanged(object sender)
        {
            ReloadRecords();
        }

        void ReloadRecords()
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
            {
                _host.SetRows(System.Array.Empty<MethodQualifierTolerance>());
                return;
            }
            // Uses BatchMethod.GetMethod and never creates a method; the grid stays empty until
            // Add or a preset creates one.
            var method = BatchMethod.GetMethod(batch);
            if (method == null)
            {
                _host.SetRows(System.Array.Empty<MethodQualifierTolerance>());
                return;
            }

            // Runs on every reload, so default bands exist before they are listed, including for a
            // method just created by Add or ApplyPreset.
            MethodQualifierToleranceDefaults.EnsureDefaults(method, batch.Data);
            _host.SetRows(MethodQualifierToleranceLookup.EnumerateBySpecificity(method).ToList());
        }

        void AddPresetButton(MethodQualifierTolerancePreset preset)
        {
            var button = new Fast.Wpf.Button
            {
                Content = preset.Name,
                AllowUiZoom = false,
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(2, 0, 2, 0),
                ToolTipText = $"Replace the table with the {preset.Name} bands",
            };
            FastAppServices.Attach(button);
            // The lambda captures this call's preset parameter, so each button applies its own
            // preset.
            button.Click += (_, _) => ApplyPreset(preset);
            ToolBarHost.Strip.AddControl(button);
        }

        void ApplyPreset(MethodQualifierTolerancePreset preset)
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
                return;
            // Only batch.Method is checked here; when it is null a method is created, named
            // "NewMethod" if blank, and set on the batch.
            var method = batch.Method;
            if (method == null)
            {
                method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
                if (string.IsNullOrWhiteSpace(method.PathAndName))
                    method.PathAndName = "NewMethod";
                BatchMethod.SetBatchMethod(batch, method);
            }

            MethodQualifierToleranceDefaults.ApplyPreset(method, batch.Data, preset);
            // Marks the data changed after the preset is applied, then reloads the grid directly.
            batch.Data.SetDataChanged(true);
            ReloadRecords();
        }

        void Add()
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
                return;

            var method = batch.Method;
            if (method == null)
            {
                method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
                if (string.IsNullOrWhiteSpace(method.PathAndName))
                    method.PathAndName = "NewMethod";
                BatchMethod.SetBatchMethod(batch, method);
            }
            else
            {
                // An existing method gets its defaults before the new band is added. A newly
                // created one gets them later, in ReloadRecords.
                MethodQualifierToleranceDefaults.EnsureDefaults(method, batch.Data);
            }

            // The new band is built against the batch's tolerance list, starts at a tolerance of
            // 20.0 and is added to the method's own list.
            var entry = new MethodQualifierTolerance(batch.Data.GetList<MethodQualifierTolerance>())
            {
                Method = method,
                Tolerance = 20.0,
            };
            method.QualifierToleranceList.Add(entry);
            batch.Data.SetDataChanged(true);
            ReloadRecords();
        }

        void Delete()
        {
            // Bands already marked deleted are skipped; with nothing left, the method returns
            // without marking any change.
            var selected = FastGridRowMap.EnumerateSelectedRecords<MethodQualifierTolerance>(GridControl)
                                          .Where(t => !t.IsDeleted)
                                          .ToList();
            if (selected.Count == 0)
                return;

            foreach (MethodQualifierTolerance entry in selected)
                entry.Delete();

            // The null-conditional means no change is flagged when no batch is open.
            ApplicationContext.Batch?.Data.SetDataChanged(true);
            ReloadRecords();
        }
    }
}
