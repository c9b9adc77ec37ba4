/*
 * Lists every qualifier from all quants of the current batch in a grid managed by FastGridHost,
 * sorted by channel name without regard to case. The row list is rebuilt on every batch data
 * change. Grid layout is stored under the settings prefix, or "QualifierGridView" when the prefix
 * is blank.
 */
using System.Linq;
using System.Windows;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views
{
    public partial class QualifierGridView : BaseView
    {
        readonly FastGridHost _host;

        public QualifierGridView() : this(string.Empty)
        {
        }

        public QualifierGridView(string title) : base(title)
        {
            FastAppServices.Initialize();
            InitializeComponent();
            _host = new FastGridHost(GridControl, "QualifierGridView", FastQualifierCatalog.Create(),
                () => Window.GetWindow(this), title);
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "QualifierGridView" : settingsPrefix);
            _host.LoadLayout();
            // ReloadRecords reads the batch without a null check, so loading only fills rows when
            // a batch is open.
            if (ApplicationContext.Batch != null)
                ReloadRecords();
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "QualifierGridView" : newTitle);
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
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
            // Flattens each quant's QualifierList into one sequence. A qualifier with no Channel
            // gets a null key, which the ordinal comparer sorts ahead of every name.
            var qualifiers = ApplicationContext.Batch.Quants
                .SelectMany(q => q.QualifierList)
                .OrderBy(q => q.Channel?.Name, System.StringComparer.OrdinalIgnoreCase);
            // The query is deferred, so the batch is read when the rows are enumerated.
            _host.SetRows(qualifiers);
        }
    }
}
