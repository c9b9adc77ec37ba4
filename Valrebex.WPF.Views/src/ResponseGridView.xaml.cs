/*
 * Lists every response from every quant in the current batch in one grid. The rows are sorted by
 * relative file path, ignoring case, and then by acquisition time. The list is rebuilt in full
 * when the view loads and on each batch data change while events are subscribed. The layout is
 * saved and loaded through the host under the view name, which falls back to the class name when
 * blank.
 */
using System;
using System.Linq;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    public partial class ResponseGridView : BaseView
    {
        private readonly FastGridHost _host;

        public ResponseGridView() : this(string.Empty)
        {
        }

        public ResponseGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();

            _host = new FastGridHost(
                GridControl,
                viewClassName: nameof(ResponseGridView),
                catalog: FastResponseCatalog.Create(),
                resolveOwner: () => System.Windows.Window.GetWindow(this),
                initialUserName: title);

            // Rows load when the view opens, not only on a later data change.
            Loaded += (_, _) => ReloadRecords();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? nameof(ResponseGridView) : settingsPrefix);
            _host.LoadLayout();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            // Only the host's name is updated here. The layout is not reloaded.
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? nameof(ResponseGridView) : newTitle);
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            if (add)
            {
                ApplicationContext.Batch.Data.DataChanged += DataChanged;
            }
            else
            {
                ApplicationContext.Batch.Data.DataChanged -= DataChanged;
            }
        }

        /// <summary>
        /// Any data change rebuilds the whole row list. There is no partial update.
        /// </summary>
        private void DataChanged(object? sender)
        {
            ReloadRecords();
        }

        private void ReloadRecords()
        {
            // A null path sorts as empty, so those responses come first. For example, "b.d" sorts
            // after "A.d", and two responses with the same path are ordered by acquisition time.
            var responses = ApplicationContext.Batch.Quants
                .SelectMany(q => q.ResponseList)
                .OrderBy(r => r.RelativeFilePath ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ThenBy(r => r.AcqDateTime);
            _host.SetRows(responses);
        }
    }
}
