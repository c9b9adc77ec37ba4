/*
 * Lists the quants of every non-deleted analyte in the batch method, ordered by analyte name and
 * then by QntKey, and lets toolbar buttons add and delete quants. DataChanged events queue at most
 * one background reload through an interlocked flag, while Add and Delete mark the batch changed
 * and then reload directly. After each rebind, ApplyPerRowIstdSourceLists fills the drop-down of
 * each row's Istd cell from the labels that QuantView lists for that quant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Fast.Model;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Dialog;
using Valrebex.GridViewModels.Views.Method;

namespace Valrebex.WPF.Views
{
   public partial class QuantGridView : BaseView
   {
      private readonly FastGridHost _host;
      /// <summary>
      /// Holds 1 while a background reload is pending; the compare-exchange lets only one reload be
      /// queued at a time.
      /// </summary>
      private int _reloadScheduled;

      public QuantGridView()
         : this(string.Empty)
      {
      }

      public QuantGridView(string title)
         : base(title)
      {
         FastAppServices.Initialize();
         InitializeComponent();

         _host = new FastGridHost(GridControl, "QuantGridView", FastQuantCatalog.Create(),
            () => Window.GetWindow(this), title)
         { AfterRebind = ApplyPerRowIstdSourceLists };
         FastAppServices.Attach(ToolBarHost.Strip);
         ToolBarHost.Strip.HeaderKey = "ToolBar.Quants";
         ToolBarHost.Strip.HeaderFallback = "Quants";
         ToolBarHost.Strip.AddIcon("\uE710", "ToolBar.Add", "Add quant to selected/first analyte (uses first channel)", Add);
         ToolBarHost.Strip.AddIcon("\uE74D", "ToolBar.Delete", "Delete selected quant(s)", Delete);

         Loaded += (_, _) => ReloadRecords();
      }

      public override void LoadViewSettings(string settingsPrefix)
      {
         _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "QuantGridView" : settingsPrefix);
         _host.LoadLayout();
         ToolBarHost.Initialize(_host.ViewUserName, "QuantGridView");
         ReloadRecords();
      }

      public override void RenameViewSettings(string oldTitle, string newTitle)
      {
         _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "QuantGridView" : newTitle);
         ToolBarHost.Initialize(_host.ViewUserName, "QuantGridView");
      }

      public override void SaveViewSettings()
      {
         _host.SaveLayout(null);
         ToolBarHost.SaveLayout();
      }

      public void ApplyCurvesTaskFields()
         => _host.ResetToEssentials("MethodAuthor");

      public override void SubscribeEvents(bool add)
      {
         if (add)
            ApplicationContext.Batch.Data.DataChanged += DataChanged;
         else
            ApplicationContext.Batch.Data.DataChanged -= DataChanged;
      }

      private void DataChanged(object sender)
      {
         // There is no sender check here, so any change event queues a reload, including events
         // raised by this view.
         ScheduleReloadRecords();
      }

      private void ScheduleReloadRecords()
      {
         // Only the caller that changes the flag from 0 to 1 queues the reload; later callers
         // return until it has run.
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
               // The flag is cleared in finally so an exception in ReloadRecords does not stop all
               // later reloads.
               Interlocked.Exchange(ref _reloadScheduled, 0);
            }
         }, DispatcherPriority.Background);
      }

      private void ReloadRecords()
      {
         Method? method = ApplicationContext.Batch?.Method;
         if (method == null)
         {
            _host.SetRows(Array.Empty<Quant>());
            return;
         }

         // Analytes are sorted case-insensitively by name, and each one contributes its live
         // quants sorted by QntKey, so the quants of one analyte stay together.
         var rows = method.AnalyteList
            .Where(a => !a.IsDeleted)
            .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
            .SelectMany(a => a.QuantList
               .Where(q => !q.IsDeleted)
               .OrderBy(q => q.QntKey, StringComparer.OrdinalIgnoreCase))
            .ToList();

         // The Istd source list is refreshed in place only when the catalog is a mutable list;
         // otherwise the rows are rebound with the existing catalog.
         if (_host.Catalog is IList<FastColumnDefinition> mutable)
            FastQuantCatalog.RefreshIstdSourceList(mutable);

         _host.SetRows(rows);
      }

      private void ApplyPerRowIstdSourceLists()
      {
         IReadOnlyList<FastFieldKey> keys = _host.VisibleKeys;
         int istdCol = -1;
         // Finds the first visible Quant.Istd column; if that column is hidden, no per-row lists
         // are set.
         for (int i = 0; i < keys.Count; i++)
            if (string.Equals(keys[i].PropertyName, "Istd", StringComparison.Ordinal) &&
                string.Equals(keys[i].SourceObjectName, "Quant", StringComparison.Ordinal))
            {
               istdCol = i;
               break;
            }

         if (istdCol < 0)
            return;

         Method? method = ApplicationContext.Batch?.Method;
         var model = GridControl.Model;
         model.BeginUpdate();
         try
         {
            // The row index r is used directly as the grid row of the cell, and rows that are not
            // Quant are skipped.
            for (int r = 0; r < _host.Rows.Count; r++)
            {
               if (_host.Rows[r] is not Quant quant)
                  continue;
               var labels = QuantView.ListExistingIstdLabels(method, quant);
               // An empty label list sets the cell's source list to null instead of an empty list.
               model.GetOrCreateCell(r, istdCol).SourceList = labels.Count > 0 ? labels : null;
            }
         }
         finally
         {
            model.EndUpdate();
         }
      }

      private void Add()
      {
         Batch? batch = ApplicationContext.Batch;
         if (batch == null)
            return;

         // If the batch has no method yet, one is obtained or created, named "NewMethod" when it
         // has no path, and attached to the batch.
         Method? method = batch.Method;
         if (method == null)
         {
            method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
            if (string.IsNullOrWhiteSpace(method.PathAndName))
               method.PathAndName = "NewMethod";
            BatchMethod.SetBatchMethod(batch, method);
         }

         Analyte? targetAnalyte = ResolveTargetAnalyte(method);
         if (targetAnalyte == null)
         {
            WpfMessageBox.Show(Window.GetWindow(this), "Add an analyte first.", "Quants",
               MessageBoxButton.OK, MessageBoxImage.Information);
            return;
         }

         Channel? channel = targetAnalyte.ChannelList.FirstOrDefault(c => !c.IsDeleted);
         if (channel == null)
         {
            WpfMessageBox.Show(Window.GetWindow(this), "Add a signal/channel to the analyte first.", "Quants",
               MessageBoxButton.OK, MessageBoxImage.Information);
            return;
         }

         // The new quant uses the target analyte's first non-deleted channel and a key that is
         // unique among that analyte's live quants.
         var quant = new Quant(batch.Data.GetList<Quant>())
         {
            QntKey = EnsureUniqueQntKey(targetAnalyte, "Q"),
            Analyte = targetAnalyte,
            Channel = channel
         };
         targetAnalyte.QuantList.Add(quant);
         batch.Data.SetDataChanged(true);
         ReloadRecords();
      }

      private void Delete()
      {
         // Only selected quants that are not already deleted are collected; with none selected,
         // nothing is marked changed or reloaded.
         var toDelete = FastGridRowMap.EnumerateSelectedRecords<Quant>(GridControl)
            .Where(q => !q.IsDeleted)
            .ToList();

         if (toDelete.Count == 0)
            return;

         foreach (Quant quant in toDelete)
            quant.Delete();

         ApplicationContext.Batch?.Data.SetDataChanged(true);
         ReloadRecords();
      }

      private Analyte? ResolveTargetAnalyte(Method method)
      {
         // The analyte of the current grid row is used when it is not deleted; otherwise the first
         // non-deleted analyte of the method, or null when there is none.
         var current = FastGridRowMap.GetCurrentRecord<Quant>(GridControl);
         if (current?.Analyte is { IsDeleted: false } analyte)
            return analyte;
         return method.AnalyteList.FirstOrDefault(a => !a.IsDeleted);
      }

      /// <summary>
      /// Returns an empty key when no live quant has an empty or null key; otherwise it tries "Q",
      /// "Q2", "Q3" and so on, ignoring case. For example, the keys {"", "Q"} give "Q2", and the
      /// keys {"Q"} give "".
      /// </summary>
      private static string EnsureUniqueQntKey(Analyte analyte, string baseKey)
      {
         var taken = analyte.QuantList.Where(q => !q.IsDeleted)
            .Select(q => q.QntKey ?? string.Empty)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
         if (!taken.Contains(string.Empty))
            return string.Empty;
         int index = 1;
         string candidate;
         do
         {
            candidate = index == 1 ? baseKey : $"{baseKey}{index}";
            index++;
         }
         while (taken.Contains(candidate));
         return candidate;
      }
   }
}
