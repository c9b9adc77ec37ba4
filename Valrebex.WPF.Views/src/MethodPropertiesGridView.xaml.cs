/*
 * Shows the batch's current method as a property sheet in a grid. ReloadSheet finds or creates the
 * method, remembers it in _boundMethod, fills in missing parameter values and binds the sheet
 * through a MethodPropertiesAdapter. A data change rebinds only when the method resolved at that
 * moment is a different object; otherwise the grid just refreshes.
 */
using System.Windows;
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views
{
    public partial class MethodPropertiesGridView : BaseView
    {
        /// <summary>
        /// The method the sheet was last bound to, or null; compared by reference in DataChanged.
        /// </summary>
        Method? _boundMethod;

        public MethodPropertiesGridView() : this(string.Empty)
        {
        }

        public MethodPropertiesGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            FastAppServices.Attach(GridControl);
            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.MethodProperties";
            ToolBarHost.Strip.HeaderFallback = "Method properties";
            Loaded += (_, _) => ReloadSheet();
        }

        /// <summary>
        /// A blank prefix falls back to "MethodPropertiesGridView" as the toolbar settings key.
        /// </summary>
        public override void LoadViewSettings(string settingsPrefix)
        {
            ToolBarHost.Initialize(
                string.IsNullOrWhiteSpace(settingsPrefix) ? "MethodPropertiesGridView" : settingsPrefix,
                "MethodPropertiesGridView");
            ReloadSheet();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            ToolBarHost.Initialize(
                string.IsNullOrWhiteSpace(newTitle) ? "MethodPropertiesGridView" : newTitle,
                "MethodPropertiesGridView");
        }

        public override void SaveViewSettings()
        {
            ToolBarHost.SaveLayout();
        }

        /// <summary>
        /// Reads ApplicationContext.Batch.Data directly, so a batch must be open when this is
        /// called.
        /// </summary>
        public override void SubscribeEvents(bool add)
        {
            if (add)
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            else
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
        }

        void DataChanged(object sender)
        {
            // Uses ResolveMethod, which never creates a method, so a data change alone does not
            // add one to the batch.
            if (!ReferenceEquals(ResolveMethod(), _boundMethod))
                ReloadSheet();
            else
                GridControl.Refresh();
        }

        void ReloadSheet()
        {
            Method? method = ResolveOrCreateMethod();
            _boundMethod = method;
            // Parameter values are ensured before binding, so the sheet sees complete data; a null
            // method binds nothing.
            if (method != null)
                MethodParameterValues.Ensure(method, method.Data);
            MethodPropertiesSheet.Bind(GridControl, method == null ? null : new MethodPropertiesAdapter(method));
        }

        static Method? ResolveMethod()
        {
            var batch = ApplicationContext.Batch;
            // Prefers batch.Method and falls back to BatchMethod.GetMethod; returns null when no
            // batch is open.
            return batch == null ? null : batch.Method ?? BatchMethod.GetMethod(batch);
        }

        /// <summary>
        /// Ensures the open batch has a current <see cref="Method"/> and returns it, creating one
        /// when the batch has none yet.
        /// </summary>
        static Method? ResolveOrCreateMethod()
        {
            var batch = ApplicationContext.Batch;
            if (batch == null)
                return null;

            var method = batch.Method ?? BatchMethod.GetMethod(batch);
            if (method != null)
                return method;

            // A newly created method with a blank name gets "NewMethod" and is set on the batch,
            // so later lookups find the same instance.
            method = BatchMethod.GetOrCreateMethod(batch, ServiceProvider.Current.ModelFactory);
            if (string.IsNullOrWhiteSpace(method.PathAndName))
                method.PathAndName = "NewMethod";
            BatchMethod.SetBatchMethod(batch, method);
            return method;
        }
    }
}
