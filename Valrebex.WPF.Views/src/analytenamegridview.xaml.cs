/*
 * Shows a grid of analyte names against acquisition keys, where each checkbox marks whether an
 * analyte should exist for that name and key. Checkbox edits stay pending until Commit creates or
 * deletes the matching Analyte objects in the batch's method. ReloadRecords rebuilds the rows and
 * catalog from the method, or only refreshes checkbox values when the same name and key objects
 * appear in the same order. Batch DataChanged events queue at most one background reload, and skip
 * it during a commit, while edits are pending or while a cell is being edited. The
 * _hasPendingEdits flag is set through the callback handed to the catalog, and it makes Add and
 * Delete patch rows without discarding unsaved checkbox states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Fast.Wpf;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class AnalyteNameGridView: BaseView
{
   private readonly FastGridHost _host;
   private readonly List<AnalyteNameAcqRow> _rows = new();
   /// <summary>
   /// Keys in column order; CanRefreshInPlace compares new keys by reference and by position
   /// against this list.
   /// </summary>
   private List<AcqKeyName> _acqKeys = new();
   /// <summary>
   /// Cleared by every rebuild and by Commit; while true, external changes don't reload and
   /// Add/Delete only patch _rows.
   /// </summary>
   private bool _hasPendingEdits;
   /// <summary>
   /// Blocks re-entrant commits and makes DataChanged ignore changes raised while a commit runs.
   /// </summary>
   private bool _commitInProgress;
   /// <summary>
   /// Holds 0 or 1 and is swapped with Interlocked, so at most one background reload is queued at a
   /// time.
   /// </summary>
   private int _reloadScheduled;

   public AnalyteNameGridView() : this(string.Empty) { }

   public AnalyteNameGridView(string title): base(title)
   {
      FastAppServices.Initialize();
      InitializeComponent();
      // The first catalog has no keys and no pending-edit callback; ReloadRecords replaces it once
      // the method's keys are known. The reload callback goes through BeginInvoke, so it runs
      // after the current dispatcher work finishes.
      _host = new FastGridHost(GridControl, nameof(AnalyteNameGridView),
         FastAnalyteNameCatalog.Create(null, () => Window.GetWindow(this), () =>
         {
            Dispatcher.BeginInvoke(new Action(ReloadRecords));
         }), () => Window.GetWindow(this), title);
      FastAppServices.Attach(ToolBarHost.Strip);
      ToolBarHost.Strip.HeaderKey = "ToolBar.AnalyteNames";
      ToolBarHost.Strip.HeaderFallback = "Analyte names";
      ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add analyte name (e.g. Analyte1)", Add);
      ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected analyte name(s)", Delete);
      ToolBarHost.Strip.AddIcon("\uE73E", "ToolBar.Accept", "Commit AcqKey checkboxes: add or delete analytes", Commit);

      Loaded += (_, _) => ReloadRecords();
   }

   public override void LoadViewSettings(string settingsPrefix)
   {
      // A blank prefix falls back to the type name.
      _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(AnalyteNameGridView) : settingsPrefix);
      _host.LoadLayout();
      ToolBarHost.Initialize(_host.ViewUserName, nameof(AnalyteNameGridView));
      ReloadRecords();
   }

   public override void RenameViewSettings(string oldTitle, string newTitle)
   {
      _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(AnalyteNameGridView) : newTitle);
      ToolBarHost.Initialize(_host.ViewUserName, nameof(AnalyteNameGridView));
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

   private void DataChanged(object sender)
   {
      // Reloading now would overwrite unsaved checkbox states or the cell being edited, so the
      // change is ignored here.
      if (sender == this || _commitInProgress || _hasPendingEdits)
         return;

      if (GridControl.IsEditing)
         return;

      ScheduleReloadRecords();
   }

   private void ScheduleReloadRecords()
   {
      // Only the caller that swaps 0 to 1 queues work, so a burst of change events collapses into
      // one reload.
      if (Interlocked.CompareExchange(ref _reloadScheduled, 1, 0) != 0)
         return;

      Dispatcher.BeginInvoke(new Action(() =>
      {
         try
         {
            // If an edit began after scheduling, the reload is dropped, not retried; finally still
            // resets the flag so the next change can schedule again.
            if (GridControl.IsEditing)
               return;
            ReloadRecords();
         }
         finally
         {
            Interlocked.Exchange(ref _reloadScheduled, 0);
         }
      }), System.Windows.Threading.DispatcherPriority.Background);
   }

   private void ReloadRecords()
   {
      Method method = ApplicationContext.Batch?.Method;
      if (method == null)
      {
         _rows.Clear();
         _acqKeys = new List<AcqKeyName>();
         _host.ReplaceCatalog(FastAnalyteNameCatalog.Create(null, () => Window.GetWindow(this), () =>
         {
            Dispatcher.BeginInvoke(new Action(ReloadRecords));
         }, () => _hasPendingEdits = true));
         _host.SetRows(_rows);
         _hasPendingEdits = false;
         return;
      }

      // Default key first, then the rest by case-insensitive name; e.g. default "Z" with "b" and
      // "A" gives Z, A, b.
      List<AcqKeyName> acqKeys = method.AcqKeyList
         .Where(a => !a.IsDeleted)
         .OrderBy(a => a.Default ? 0 : 1)
         .ThenBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
         .ToList();
      List<AnalyteName> names = method.AnalyteNameList
         .Where(cn => !cn.IsDeleted)
         .OrderBy(cn => cn.Name, StringComparer.OrdinalIgnoreCase)
         .ToList();

      // Same objects in the same order mean rows and columns still line up, so only checkbox
      // values and source lists are refreshed, without committing an open editor.
      if (CanRefreshInPlace(acqKeys, names))
      {
         foreach (AnalyteNameAcqRow row in _rows)
         {
            foreach (AcqKeyName acq in _acqKeys)
               row.DesiredByAcqKey[acq] = HasAnalyte(method, row.AnalyteName, acq);
         }

         FastAnalyteNameCatalog.RefreshMethodSourceLists(_host.Catalog);
         _host.RefreshValues(commitEditor: false);
         return;
      }

      // The Ensure calls run only on a full rebuild, not on an in-place refresh.
      BatchMethod.EnsureAnalyteNameMasters(method);
      BatchMethod.EnsureDefaultAcqKeyName(method);
      BatchMethod.EnsureAnalyteSumGroupMasters(method);
      BatchMethod.EnsureAnalyteGroupMasters(method);
      _acqKeys = acqKeys;
      _rows.Clear();

      foreach (AnalyteName name in names)
      {
         AnalyteNameAcqRow row = new AnalyteNameAcqRow { AnalyteName = name };
         foreach (AcqKeyName acq in _acqKeys)
            row.DesiredByAcqKey[acq] = HasAnalyte(method, name, acq);
         _rows.Add(row);
      }

      // A new catalog is built from the current keys so its columns match the rebuilt rows.
      _host.ReplaceCatalog(FastAnalyteNameCatalog.Create(_acqKeys, () => Window.GetWindow(this), () =>
      {
         Dispatcher.BeginInvoke(new Action(ReloadRecords));
      }, () => _hasPendingEdits = true));
      _host.SetRows(_rows);
      _hasPendingEdits = false;
   }

   /// <summary>
   /// Any added, removed or reordered key or name, including a rename that changes sort position,
   /// forces a full rebuild.
   /// </summary>
   private bool CanRefreshInPlace(List<AcqKeyName> acqKeys, List<AnalyteName> names)
   {
      if (acqKeys.Count != _acqKeys.Count || names.Count != _rows.Count)
         return false;

      for (int i = 0; i < acqKeys.Count; i++)
      {
         if (!ReferenceEquals(acqKeys[i], _acqKeys[i]))
            return false;
      }

      for (int i = 0; i < names.Count; i++)
      {
         if (!ReferenceEquals(names[i], _rows[i].AnalyteName))
            return false;
      }

      return true;
   }

   private void Add()
   {
      Batch batch = ApplicationContext.Batch;
      if (batch == null)
         return;
      Method method = batch.Method;
      if (method == null)
      {
         // When the batch has no method, one is obtained, named "NewMethod" if it has no path, and
         // attached to the batch.
         method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
         if (string.IsNullOrWhiteSpace(method.PathAndName))
            method.PathAndName = "NewMethod";
         BatchMethod.SetBatchMethod(batch, method);
      }

      BatchMethod.EnsureDefaultAcqKeyName(method);
      ItemList<AnalyteName> analyteNames = batch.Data.GetList<AnalyteName>();
      string name;
      // Picks the first "AnalyteN" not used by a live name, ignoring case; e.g. with Analyte1 and
      // ANALYTE2 present, i runs 1, 2, 3 and gives Analyte3.
      int i = 1;
      do
      {
         name = $"Analyte{i++}";
      } while (method.AnalyteNameList.Any(cn => !cn.IsDeleted && string.Equals(cn.Name, name, StringComparison.OrdinalIgnoreCase)));

      AnalyteName created = new AnalyteName(analyteNames) { Name = name };
      method.AnalyteNameList.Add(created);
      batch.Data.SetDataChanged(true);

      // With pending edits, an unchecked row is appended instead of reloading so unsaved
      // checkboxes survive; with no keys it reloads anyway.
      if (_hasPendingEdits && _acqKeys.Count > 0)
      {
         var row = new AnalyteNameAcqRow { AnalyteName = created };
         foreach (AcqKeyName acq in _acqKeys)
            row.DesiredByAcqKey[acq] = false;
         _rows.Add(row);
         _host.SetRows(_rows);
         return;
      }

      ReloadRecords();
   }

   private void Delete()
   {
      // Rows whose name is already deleted are skipped.
      List<AnalyteNameAcqRow> selected = FastGridRowMap
         .EnumerateSelectedRecords<AnalyteNameAcqRow>(GridControl)
         .Where(r => !r.AnalyteName.IsDeleted)
         .ToList();
      if (selected.Count == 0)
         return;

      Method method = ApplicationContext.Batch?.Method;
      foreach (AnalyteNameAcqRow row in selected)
      {
         if (method != null)
         {
            // ToList snapshots the matches before any is deleted; analytes using the name go
            // first, then the name itself.
            foreach (Analyte analyte in method.AnalyteList
                       .Where(a => !a.IsDeleted && ReferenceEquals(a.AnalyteName, row.AnalyteName))
                       .ToList())
               analyte.Delete();
         }

         row.AnalyteName.Delete();
         _rows.Remove(row);
      }

      ApplicationContext.Batch?.Data.SetDataChanged(true);
      // Pending edits keep the patched rows; otherwise the grid is rebuilt from the method.
      if (_hasPendingEdits)
         _host.SetRows(_rows);
      else
         ReloadRecords();
   }

   private void Commit()
   {
      if (_commitInProgress)
         return;

      Batch batch = ApplicationContext.Batch;
      Method method = batch?.Method;
      if (batch == null || method == null)
      {
         WpfMessageBox.Show(Window.GetWindow(this), "No method is loaded.", "Analyte names", MessageBoxButton.OK,
            MessageBoxImage.Information);
         return;
      }

      _commitInProgress = true;
      try
      {
         // Each live name and live key is reconciled: a wanted pair with no analyte gets one, an
         // unwanted pair with one loses it. A missing dictionary entry counts as unchecked.
         foreach (AnalyteNameAcqRow row in _rows)
         {
            if (row.AnalyteName.IsDeleted)
               continue;

            foreach (AcqKeyName acq in _acqKeys)
            {
               if (acq.IsDeleted)
                  continue;

               bool wanted = row.DesiredByAcqKey.TryGetValue(acq, out bool v) && v;
               Analyte existing = FindAnalyte(method, row.AnalyteName, acq);
               if (wanted)
               {
                  if (existing == null)
                     CreateAnalyte(batch, method, row.AnalyteName, acq);
               }
               else if (existing != null)
               {
                  existing.Delete();
               }
            }
         }

         // DataChanged ignores this change because _commitInProgress is still true, so the
         // explicit reload below rebuilds the rows.
         _hasPendingEdits = false;
         batch.Data.SetDataChanged(this);
         ReloadRecords();
      }
      finally
      {
         // Reset in finally so a throwing create or delete doesn't lock out later commits.
         _commitInProgress = false;
      }
   }

   private static bool HasAnalyte(Method method, AnalyteName name, AcqKeyName acq)
   {
      return FindAnalyte(method, name, acq) != null;
   }

   /// <summary>
   /// Returns the first live analyte whose name matches by reference and whose key matches by
   /// SameAcqKey.
   /// </summary>
   private static Analyte FindAnalyte(Method method, AnalyteName name, AcqKeyName acq)
   {
      return method.AnalyteList
         .Where(a => !a.IsDeleted)
         .FirstOrDefault(a => ReferenceEquals(a.AnalyteName, name) && SameAcqKey(a.AcqKeyRef, acq));
   }

   /// <summary>
   /// Keys match when they are the same object, when a null left key meets a blank-named right key,
   /// or when names agree after trimming, ignoring case; e.g. " qual " matches "QUAL".
   /// </summary>
   private static bool SameAcqKey(AcqKeyName left, AcqKeyName right)
   {
      if (ReferenceEquals(left, right))
         return true;

      if (left == null)
         return string.IsNullOrWhiteSpace(right.Name);

      return string.Equals(
         (left.Name ?? string.Empty).Trim(),
         (right.Name ?? string.Empty).Trim(),
         StringComparison.OrdinalIgnoreCase);
   }

   private static void CreateAnalyte(Batch batch, Method method, AnalyteName name, AcqKeyName acq)
   {
      // The new analyte is created against the batch's Analyte list, linked to the method, name
      // and key, then appended to the method.
      var analyte = new Analyte(batch.Data.GetList<Analyte>())
      {
         Method = method,
         AnalyteName = name,
         AcqKeyRef = acq
      };
      method.AnalyteList.Add(analyte);
   }
}
