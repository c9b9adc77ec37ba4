/*
 * Modal dialog that lists the method workbooks of the current batch and renames or deletes them
 * through `MethodWorkbookCatalog`. While it is open it records which workbook the owner view
 * should show once it closes. `Show` blocks on `ShowDialog`, then either hands that name to the
 * owner view or just refreshes its selector. After each rename or delete the list is reloaded and
 * the selection and button states are recomputed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valrebex.WPF.Views.Report.Designer;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views.Report.Designer
{
    /// <summary>Rename and delete method workbooks. Delete is disabled for the last workbook, so the batch always keeps at least one.</summary>
    internal partial class SpreadDesignerWorkbookManagerDialog : Window
    {
        readonly ReportSpreadView _ownerView;
        /// <summary>
        /// Set only when a rename or delete hits the workbook the owner shows, or the one already
        /// chosen here; it stays null otherwise.
        /// </summary>
        string? _preferredWorkbookName;

        private SpreadDesignerWorkbookManagerDialog(ReportSpreadView ownerView)
        {
            _ownerView = ownerView;
            InitializeComponent();
            ReloadList();
        }

        internal static void Show(SpreadDesignerContext context)
        {
            var dlg = new SpreadDesignerWorkbookManagerDialog(context.OwnerView) { Owner = context.OwnerWindow };
            dlg.ShowDialog();
            // A non-null name means the owner's workbook was renamed or deleted, so the owner is
            // told which name to switch to.
            if (dlg._preferredWorkbookName is not null)
            {
                context.OwnerView.NotifyWorkbooksChanged(dlg._preferredWorkbookName);
            }
            else
            {
                context.OwnerView.RefreshWorkbookSelectorItems(true);
            }
        }

        /// <summary>
        /// Null when no batch is loaded; rename and delete then return before touching the catalog.
        /// </summary>
        string? BatchFilePath => ApplicationContext.Batch?.BatchInfo?.FilePath;

        void ReloadList()
        {
            var names = MethodWorkbookCatalog.ListWorkbookNames(BatchFilePath).ToList();
            WorkbookList.ItemsSource = names;
            // The match ignores case. If the owner's name is gone, for example after renaming it,
            // the first workbook is selected. An empty list leaves nothing selected, and both
            // buttons are disabled.
            var current = names.FirstOrDefault(name => string.Equals(name, _ownerView.CurrentWorkbookName, StringComparison.OrdinalIgnoreCase))
                          ?? names.FirstOrDefault();
            if (current is not null)
            {
                WorkbookList.SelectedItem = current;
            }
            UpdateButtons();
        }

        string? SelectedWorkbookName => WorkbookList.SelectedItem as string;

        void UpdateButtons()
        {
            bool hasSelection = !string.IsNullOrWhiteSpace(SelectedWorkbookName);
            // The count is read from the catalog, not from the bound list. With one workbook left,
            // Delete stays disabled.
            int count = MethodWorkbookCatalog.ListWorkbookNames(BatchFilePath).Count;
            RenameButton.IsEnabled = hasSelection;
            DeleteButton.IsEnabled = hasSelection && count > 1;
        }

        void WorkbookList_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateButtons();

        void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            var current = SelectedWorkbookName;
            var batchFilePath = BatchFilePath;
            if (string.IsNullOrWhiteSpace(current) || string.IsNullOrWhiteSpace(batchFilePath))
            {
                return;
            }

            if (!SpreadDesignerPromptDialog.TryPrompt(this, "Rename workbook", "Enter the new workbook name:", current, out var newName)
                || string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            if (!MethodWorkbookCatalog.TryRename(batchFilePath, current, newName, out var error))
            {
                MessageBox.Show(error, "Rename workbook", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The pending name is compared first, so repeated renames keep following the same
            // workbook. For example, if the owner shows "A", renaming A→B stores "B", and renaming
            // B→C then matches "B" and stores "C".
            if (string.Equals(_preferredWorkbookName ?? _ownerView.CurrentWorkbookName, current, StringComparison.OrdinalIgnoreCase))
            {
                // The normalized form is stored so that it matches the names the catalog lists.
                _preferredWorkbookName = MethodWorkbookCatalog.NormalizeWorkbookName(newName);
            }

            ReloadList();
        }

        void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var current = SelectedWorkbookName;
            var batchFilePath = BatchFilePath;
            if (string.IsNullOrWhiteSpace(current) || string.IsNullOrWhiteSpace(batchFilePath))
            {
                return;
            }

            if (MessageBox.Show($"Delete workbook '{current}'?", "Delete workbook", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            if (!MethodWorkbookCatalog.TryDelete(batchFilePath, current, out var error))
            {
                MessageBox.Show(error, "Delete workbook", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.Equals(_preferredWorkbookName ?? _ownerView.CurrentWorkbookName, current, StringComparison.OrdinalIgnoreCase))
            {
                // Falls back to the first remaining workbook. If none is left this is null, and
                // `Show` only refreshes the owner's selector.
                _preferredWorkbookName = MethodWorkbookCatalog.ListWorkbookNames(batchFilePath).FirstOrDefault();
            }

            ReloadList();
        }

        void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
