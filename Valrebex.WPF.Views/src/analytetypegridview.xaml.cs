/*
 * Lists the batch method's analyte types in a grid, ordered Standard, Target, CI, then all others.
 * With no batch or no method the grid is emptied. Every batch data change triggers a full reload,
 * and each reload first calls EnsureDefaults on the method.
 */
using System;
using System.Linq;
using System.Windows;
using Fast.Wpf;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views;

public partial class AnalyteTypeGridView: BaseView
{
   private readonly FastGridHost _host;

   public AnalyteTypeGridView() : this(string.Empty) { }

   public AnalyteTypeGridView(string title) : base(title)
   {
      FastAppServices.Initialize();
      InitializeComponent();
      _host = new FastGridHost(GridControl, nameof(AnalyteTypeGridView),
         FastAnalyteTypeCatalog.Create(), () => Window.GetWindow(this), title);
      // Rows load when the view opens, not only on a later data change.
      Loaded += (_, _) => ReloadRecords();
   }

   public override void LoadViewSettings(string settingsPrefix)
   {
      // A blank prefix falls back to the type name.
      _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(AnalyteTypeGridView) : settingsPrefix);
      _host.LoadLayout();
   }

   public override void RenameViewSettings(string oldTitle, string newTitle)
   {
      _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(AnalyteTypeGridView) : newTitle);
   }

   public override void SaveViewSettings()
   {
      _host.SaveLayout();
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
      // Reloads on every change, whatever the sender.
      ReloadRecords();
   }

   private void ReloadRecords()
   {
      Batch batch = ApplicationContext.Batch;
      if (batch == null)
      {
         _host.SetRows(Array.Empty<MethodAnalyteType>());
         return;
      }

      Method method = BatchMethod.GetMethod(batch);
      if (method == null)
      {
         _host.SetRows(Array.Empty<MethodAnalyteType>());
         return;
      }

      // Runs on every reload, before the type list is read.
      MethodAnalyteTypeDefaults.EnsureDefaults(method, batch.Data);
      // OrderBy is stable, so types sharing a rank, such as two types that both rank 3, keep their
      // list order.
      _host.SetRows(method.AnalyteTypeList
         .Where(t => !t.IsDeleted)
         .OrderBy(t => t.AnalyteType switch
         {
            AnalyteType.Standard => 0,
            AnalyteType.Target => 1,
            AnalyteType.CI => 2,
            _ => 3
         }));
   }
}
