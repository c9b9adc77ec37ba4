/*
 * Shows one grid row per non-deleted analyte of the batch method, with Use/Conc columns built from
 * the method's non-deleted dose names, and keeps the grid in step with batch data changes. Reloads
 * run when the view loads, when settings load, and on DataChanged events, which are collapsed into
 * a single queued background call. After each rebind the host calls ApplyDoseBandHeaders, which
 * builds a two-row header that groups paired Use/Conc columns under one dose label. Grid edits
 * call NotifyEdited, which raises a coalesced change with this view as sender so the view's own
 * handler ignores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Fast.Model;
using Fast.Wpf;


namespace Valrebex.WPF.Views
{
   public partial class QuantDoseGridView : BaseView
   {
      private readonly FastGridHost _host;
      private readonly List<AnalyteDoseRow> _rows = new List<AnalyteDoseRow>();
      private List<DoseName> _doseNames = new List<DoseName>();
      /// <summary>
      /// Holds 1 while a background reload is queued and 0 otherwise; it is changed only through
      /// Interlocked, so a burst of DataChanged events queues at most one reload.
      /// </summary>
      private int _reloadScheduled;
      /// <summary>
      /// True only while NotifyEdited runs, so a DataChanged raised synchronously by this view's
      /// own edit does not cause a reload.
      /// </summary>
      private bool _suppressDataChanged;

      public QuantDoseGridView()
         : this(string.Empty)
      {
      }

      public QuantDoseGridView(string title)
         : base(title)
      {
         FastAppServices.Initialize();
         InitializeComponent();

         // The catalog starts with no dose names, and ReloadRecords replaces it once the method is
         // known; AfterRebind reapplies the custom headers each time the host rebinds.
         _host = new FastGridHost(GridControl, "QuantDoseGridView",
            FastQuantDoseCatalog.Create(null, NotifyEdited),
            () => Window.GetWindow(this), title)
         { AfterRebind = ApplyDoseBandHeaders };
         FastAppServices.Attach(ToolBarHost.Strip);
         ToolBarHost.Strip.HeaderKey = "ToolBar.AnalyteDoses";
         ToolBarHost.Strip.HeaderFallback = "Analyte doses";

         Loaded += (_, _) => ReloadRecords();
      }

      public override void LoadViewSettings(string settingsPrefix)
      {
         _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix)
            ? "QuantDoseGridView"
            : settingsPrefix);
         _host.LoadLayout();
         ToolBarHost.Initialize(_host.ViewUserName, "QuantDoseGridView");
         ReloadRecords();
      }

      public override void RenameViewSettings(string oldTitle, string newTitle)
      {
         _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "QuantDoseGridView" : newTitle);
         ToolBarHost.Initialize(_host.ViewUserName, "QuantDoseGridView");
      }

      public override void SaveViewSettings()
      {
         _host.SaveLayout(null);
         ToolBarHost.SaveLayout();
      }

      public override void SubscribeEvents(bool add)
      {
         if (add)
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
         else
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
      }

      private void DataChanged(object sender)
      {
         // Changes that come from this view are skipped, whether they are flagged during
         // NotifyEdited or sent with this view as sender.
         if (_suppressDataChanged || ReferenceEquals(sender, this))
            return;
         ScheduleReloadRecords();
      }

      private void ScheduleReloadRecords()
      {
         // Only the caller that flips the flag from 0 to 1 queues a reload; every other caller
         // returns because one is already pending.
         if (Interlocked.CompareExchange(ref _reloadScheduled, 1, 0) != 0)
            return;
         Dispatcher.BeginInvoke(() =>
         {
            try
            {
               ReloadRecords();
            }
            finally
            {
               // The flag is reset in finally, so a reload that throws does not block every later
               // reload.
               Interlocked.Exchange(ref _reloadScheduled, 0);
            }
         }, DispatcherPriority.Background);
      }

      private void ReloadRecords()
      {
         Method method = ApplicationContext.Batch?.Method;

         // With no method, the rows are cleared and the catalog is reset to one with no dose
         // columns before rebinding.
         if (method == null)
         {
            _rows.Clear();
            _doseNames = new List<DoseName>();
            _host.ReplaceCatalog(FastQuantDoseCatalog.Create(null, NotifyEdited));
            _host.SetRows(_rows);

            return;
         }

         BatchMethod.EnsureDoseNameMasters(method);
         _doseNames = method.DoseList
            .Where(d => !d.IsDeleted)
            .OrderBy(d => d.Name, DoseNames.NameComparer)
            .ToList();

         _rows.Clear();
         foreach (Analyte analyte in method.AnalyteList
                      .Where(a => !a.IsDeleted)
                      .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase))
            _rows.Add(new AnalyteDoseRow { Analyte = analyte });

         // The catalog is rebuilt from the sorted dose list, so dose column order follows
         // DoseNames.NameComparer before the rows are rebound.
         _host.ReplaceCatalog(FastQuantDoseCatalog.Create(_doseNames, NotifyEdited));
         _host.SetRows(_rows);
      }

      private void ApplyDoseBandHeaders()
      {
         GridModel model = GridControl.Model;
         IReadOnlyList<FastFieldKey> keys = _host.VisibleKeys;
         var byKey = _host.Catalog.ToDictionary(c => c.Key);

         model.BeginUpdate();
         try
         {
            // Header cells are cleared first so that spans from the previous column layout do not
            // remain.
            model.ColumnHeaderCells.Clear();
            if (keys.Count == 0)
            {
               model.ColumnHeaderRows = 1;
               return;
            }

            model.ColumnHeaderRows = 2;

            int col = 0;
            while (col < keys.Count)
            {
               FastFieldKey key = keys[col];
               if (TryParseDoseBand(key, out string doseKey, out bool isUse))
               {
                  string doseLabel = ResolveDoseLabel(doseKey);
                  // A Use column directly followed by the Conc column of the same dose is merged;
                  // for example, Use_A and Conc_A at columns 3 and 4 get one dose label spanning
                  // both columns on header row 0, with "Use" and "Conc" beneath.
                  if (isUse && col + 1 < keys.Count
                               && TryParseDoseBand(keys[col + 1], out string doseKeyB, out bool isUseB)
                               && string.Equals(doseKey, doseKeyB, StringComparison.Ordinal)
                               && !isUseB)
                  {
                     Header(0, col, doseLabel, 1, 2);
                     Header(1, col, "Use", 1, 1);
                     Header(1, col + 1, "Conc", 1, 1);
                     col += 2;
                  }
                  else
                  {
                     // A band column without a partner (a Conc column first, or a Use column whose
                     // neighbour is another dose) gets its own dose label above its Use or Conc
                     // caption.
                     Header(0, col, doseLabel, 1, 1);
                     Header(1, col, isUse ? "Use" : "Conc", 1, 1);
                     col++;
                  }
               }
               else
               {
                  // Columns outside the band span both header rows and use the catalog header, or
                  // the property name when the header is missing or empty.
                  string label = byKey.TryGetValue(key, out FastColumnDefinition? definition)
                     && !string.IsNullOrEmpty(definition.Header)
                     ? definition.Header
                     : key.PropertyName;
                  Header(0, col, label, 2, 1);
                  col++;
               }
            }
         }
         finally
         {
            model.EndUpdate();
         }

         GridControl.Refresh();
      }

      /// <summary>
      /// Maps a dose key back to a display name by comparing it with FastQuantDoseCatalog.DoseKey
      /// of each current dose. If no dose matches, it falls back to the key itself, and it uses
      /// "(dose)" when the matched name or the key is blank.
      /// </summary>
      private string ResolveDoseLabel(string doseKey)
      {
         foreach (DoseName dose in _doseNames)
         {
            if (string.Equals(FastQuantDoseCatalog.DoseKey(dose), doseKey, StringComparison.Ordinal))
               return string.IsNullOrWhiteSpace(dose.Name) ? "(dose)" : dose.Name;
         }

         return string.IsNullOrWhiteSpace(doseKey) ? "(dose)" : doseKey;
      }

      /// <summary>
      /// Recognises only QuantDoseBand columns whose property is "Use_&lt;key&gt;" or
      /// "Conc_&lt;key&gt;" and returns the suffix; for example, "Conc_X" gives doseKey "X" with
      /// isUse false. Any other key returns false with an empty key.
      /// </summary>
      private static bool TryParseDoseBand(FastFieldKey key, out string doseKey, out bool isUse)
      {
         doseKey = "";
         isUse = false;
         if (!string.Equals(key.SourceObjectName, "QuantDoseBand", StringComparison.Ordinal))
            return false;

         if (key.PropertyName.StartsWith("Use_", StringComparison.Ordinal))
         {
            doseKey = key.PropertyName.Substring("Use_".Length);
            isUse = true;
            return true;
         }

         if (key.PropertyName.StartsWith("Conc_", StringComparison.Ordinal))
         {
            doseKey = key.PropertyName.Substring("Conc_".Length);
            return true;
         }

         return false;
      }

      private void Header(int headerRow, int col, string text, int rowSpan, int colSpan)
         => GridControl.HeaderCell(headerRow, col, h => h.Text(text).Span(rowSpan, colSpan));

      private void NotifyEdited()
      {
         _suppressDataChanged = true;
         try
         {
            Batch? batch = ApplicationContext.Batch;
            if (batch == null)
               return;
            // Passing this view as sender lets DataChanged recognise the event and skip a reload
            // of this grid.
            batch.Data.SetDataChangedCoalesced(this);
         }
         finally
         {
            _suppressDataChanged = false;
         }
      }
   }
}
