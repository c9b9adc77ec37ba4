/*
 * Lists the open workspace windows for one scope in a grid and lets the user activate one of them.
 * The constructor connects a FastGridHost to the grid and builds a two-button toolbar. Rows come
 * from WorkspaceWindowNavigatorSupport.CollectOpenWindows when the panel loads, when Refresh is
 * pressed, and whenever WorkspaceWindowsChanged fires while subscribed. A double-click and the
 * Activate button both read the grid's current row and pass it to TryActivate. Layout persistence
 * goes through the host, keyed by the settings prefix or by the class name as a fallback.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Valrebex.Core;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views
{
    public partial class NavigatorWindowsPanel : BaseView
    {

        /// <summary>
        /// Takes the rows and loads or saves the grid layout; every settings method and RefreshList
        /// delegate to it.
        /// </summary>
        private readonly FastGridHost _host;
        /// <summary>
        /// Set once at construction and passed to every CollectOpenWindows call, so a panel
        /// instance never changes scope.
        /// </summary>
        private readonly WorkspaceNavigatorScope _scope;

        /// <summary>Lists workspace windows of the given scope; by default only MainWindow docks.</summary>
        public NavigatorWindowsPanel(string title, WorkspaceNavigatorScope scope = WorkspaceNavigatorScope.MainWindow)
            : base(title)
        {
            _scope = scope;
            FastAppServices.Initialize();

            InitializeComponent();

            // The owner window is supplied as a lambda because Window.GetWindow returns null until
            // the control sits inside a window, which is not yet true during construction.
            _host = new FastGridHost(
                WindowsGridControl,
                "NavigatorWindowsPanel",
                FastNavigatorWindowsCatalog.Create(),
                () => Window.GetWindow(this),
                title);

            FastAppServices.Attach(ToolBarHost.Strip);
            ToolBarHost.Strip.HeaderKey = "ToolBar.Windows";
            ToolBarHost.Strip.HeaderFallback = "Windows";
            ToolBarHost.Strip.AddIcon("\uE111", "ToolBar.Activate", "Activate the selected workspace window", ActivateSelected);
            ToolBarHost.Strip.AddIcon("\uE72C", "Dialog.Refresh", "Refresh", RefreshList);

            // PreviewMouseDown tunnels, so this handler sees the double-click before the grid's
            // own handlers, and setting Handled stops it from going further.
            WindowsGridControl.PreviewMouseDown += Grid_PreviewMouseDown;

            // The first fill waits for Loaded, so the list shows the windows that are open when
            // the panel is actually displayed.
            Loaded += (_, _) => RefreshList();
        }

        public override void LoadViewSettings(string settingsPrefix)
        {
            // A blank prefix falls back to the class name, so the layout key is never empty; the
            // name must be set before LoadLayout reads it.
            _host.SetViewUserName(string.IsNullOrWhiteSpace(settingsPrefix) ? "NavigatorWindowsPanel" : settingsPrefix);
            _host.LoadLayout();
            ToolBarHost.Initialize(_host.ViewUserName, "NavigatorWindowsPanel");
        }

        public override void RenameViewSettings(string oldTitle, string newTitle)
        {
            // Only the new name is used; a blank name falls back the same way as in
            // LoadViewSettings.
            _host.RenameViewUserName(string.IsNullOrWhiteSpace(newTitle) ? "NavigatorWindowsPanel" : newTitle);
        }

        public override void SaveViewSettings()
        {
            _host.SaveLayout();
        }

        /// <summary>
        /// Does the same save as SaveViewSettings for callers outside the BaseView settings calls.
        /// </summary>
        public void FlushGridSettings()
        {
            _host.SaveLayout();
        }

        public override void SubscribeEvents(bool add)
        {
            // The event is static, so an add must later be matched by a remove; otherwise the
            // static event keeps a reference to this panel.
            if (add)
                WorkspaceWindowNavigatorSupport.WorkspaceWindowsChanged += OnWorkspaceWindowsChanged;
            else
                WorkspaceWindowNavigatorSupport.WorkspaceWindowsChanged -= OnWorkspaceWindowsChanged;
        }

        public void RefreshList()
        {
            // ToList takes the enumeration once, so the host receives a fixed snapshot.
            var windows = WorkspaceWindowNavigatorSupport.CollectOpenWindows(_scope).ToList();
            _host.SetRows(windows);
        }

        private void OnWorkspaceWindowsChanged(object sender, System.EventArgs e)
        {
            // Changes that arrive while the panel is not loaded are skipped; the Loaded handler
            // refreshes the list when the panel is shown again.
            if (!IsLoaded)
                return;
            RefreshList();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button second click continues; single clicks and other buttons fall
            // through to normal grid selection.
            if (e.ClickCount != 2 || e.ChangedButton != MouseButton.Left)
                return;
            // Uses the grid's current record rather than hit-testing the row that was clicked.
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            WorkspaceWindowNavigatorSupport.TryActivate(current);
            // Handled is set only after a record was found, so with no current row the click
            // reaches the grid as usual.
            e.Handled = true;
        }

        private void ActivateSelected()
        {
            if (!TryGetCurrentRecord(out var current) || current == null)
                return;
            WorkspaceWindowNavigatorSupport.TryActivate(current);
        }

        private bool TryGetCurrentRecord(out NavigatorWindowRow record)
        {
            record = FastGridRowMap.GetCurrentRecord<NavigatorWindowRow>(WindowsGridControl);
            return record != null;
        }
    }
}
