/*
 * Modal prompt that proposes the current workbook name plus " Copy" and hands back whatever name
 * the user confirms with OK.
 */
using System.Windows;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>Prompts for a new workbook name when saving the active tab as a copy.</summary>
internal partial class SpreadDesignerSaveAsDialog : Window
{
    /// <summary>
    /// Preselecting the text means that typing replaces the suggestion outright.
    /// </summary>
    private SpreadDesignerSaveAsDialog(string suggestedName)
    {
        InitializeComponent();
        WorkbookNameBox.Text = suggestedName;
        WorkbookNameBox.SelectAll();
        WorkbookNameBox.Focus();
    }

    internal string WorkbookName => WorkbookNameBox.Text;

    /// <summary>
    /// For a workbook named "Batch1" the box starts as "Batch1 Copy". The method returns false with
    /// a null name on cancel, and otherwise returns the text exactly as typed, which may be empty.
    /// </summary>
    internal static bool TryPrompt(SpreadDesignerContext context,
        out string? workbookName)
    {
        workbookName = null;
        var dialog = new SpreadDesignerSaveAsDialog(context.OwnerView.CurrentWorkbookName + " Copy")
        {
            Owner = context.OwnerWindow
        };
        // A false or null result from ShowDialog both count as cancelled.
        if (dialog.ShowDialog() != true)
        {
            return false;
        }

        workbookName = dialog.WorkbookName;
        return true;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
