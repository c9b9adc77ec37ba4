/*
 * A dialog that gathers an add-sheet request and hands it to SpreadDesignerAddSheet. On
 * construction it fills the source workbook combo with the batch's other workbooks. Choosing a
 * workbook loads the visible sheet names from that workbook's cache file. Each change rebuilds the
 * request through BuildRequest, so the Add button is enabled exactly when HasWork holds. Clicking
 * Add applies the request and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 來源活頁簿下拉清單的選項
/// </summary>
internal sealed class TemplateChoice(string name)
{
    /// <summary>
    /// Each combo item wraps one workbook name; ReloadSheets and BuildRequest read this Name back
    /// from the selected item.
    /// </summary>
    public string Name { get; } = name;
}

/// <summary>
/// 「新增工作表」對話視窗（空白/2 個模板/從其他已開活頁簿複製）
/// </summary>
internal partial class SpreadDesignerAddSheetDialog : Window
{
    private readonly SpreadDesignerContext _context;

    private SpreadDesignerAddSheetDialog(SpreadDesignerContext context)
    {
        _context = context;
        InitializeComponent();
        LoadTemplates();
        // This runs after LoadTemplates, so the button state reflects the lists as they were first
        // loaded.
        UpdateAddEnabled();
    }

    /// <summary>
    /// 顯示對話視窗
    /// </summary>
    internal static bool Show(SpreadDesignerContext context)
    {
        SpreadDesignerAddSheetDialog dialog = new(context)
        {
            Owner = context.OwnerWindow
        };
        Utilities.DialogWindowPlacement.Register(dialog, nameof(SpreadDesignerAddSheetDialog));
        // Only the true DialogResult set by AddButton_Click yields true. Closing the window any
        // other way returns false.
        return dialog.ShowDialog() == true;
    }

    /// <summary>
    /// 載入其他已開活頁簿清單
    /// </summary>
    private void LoadTemplates()
    {
        IReadOnlyList<string> names = SpreadDesignerAddSheet.ListOtherWorkbookNames(_context);

        TemplateCombo.ItemsSource = names.Select(name => new TemplateChoice(name)).ToList();

        // With no other workbooks in the batch, the combo and the sheet list are both disabled and
        // the hint is shown. BuildRequest then reports no source workbook.
        bool hasTemplates = names.Count > 0;
        TemplateCombo.IsEnabled = hasTemplates;
        SheetList.IsEnabled = hasTemplates;
        NoTemplateHint.Visibility = hasTemplates ? Visibility.Collapsed : Visibility.Visible;

        if (hasTemplates)
        {
            TemplateCombo.SelectedIndex = 0;
        }
        else
        {
            // Clearing the items leaves no stale sheet names selectable while the list is
            // disabled.
            SheetList.ItemsSource = null;
        }
    }

    /// <summary>
    /// 來源活頁簿選取變更時重新載入其工作表清單
    /// </summary>
    private void TemplateCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ReloadSheets();
        UpdateAddEnabled();
    }

    /// <summary>
    /// 載入選取活頁簿快取中的工作表清單（複製項目）
    /// </summary>
    private void ReloadSheets()
    {
        // A name beginning with '(' is treated like no selection, so no cache lookup is made for
        // it.
        if (TemplateCombo.SelectedItem is not TemplateChoice { Name.Length: > 0 } choice
            || choice.Name.StartsWith('(')
            || !TemplateCombo.IsEnabled)
        {
            SheetList.ItemsSource = null;
            return;
        }

        SheetList.ItemsSource = SpreadDesignerAddSheet.ListTemplateSheetNames(
            _context.BatchFilePath,
            choice.Name);
    }

    /// <summary>
    /// 勾選項目或來源工作表選取變更時更新「新增」按鈕啟用狀態
    /// </summary>
    private void SelectionChanged(object sender, EventArgs e)
    {
        UpdateAddEnabled();
    }

    /// <summary>
    /// 依是否有勾選內容啟用「新增」按鈕
    /// </summary>
    private void UpdateAddEnabled()
    {
        // The button uses the same request that a click would build, so its enabled state matches
        // what Apply would do.
        AddButton.IsEnabled = SpreadDesignerAddSheet.HasWork(BuildRequest());
    }

    /// <summary>
    /// 建立新增工作表的要求
    /// </summary>
    private SpreadDesignerAddSheetRequest BuildRequest()
    {
        // A disabled combo yields a null name, which HasTemplateCopy treats as no copy even when
        // sheets are selected.
        string? choice = TemplateCombo.IsEnabled
            ? (TemplateCombo.SelectedItem as TemplateChoice)?.Name
            : null;

        // Only non-blank string items are kept; any other selected item types are dropped by
        // OfType.
        List<string> selectedSheets = [.. SheetList.SelectedItems.OfType<string>()
            .Where(name => !string.IsNullOrWhiteSpace(name))];

        return new SpreadDesignerAddSheetRequest(
            BlankCheck.IsChecked == true,
            ReviewSampleCheck.IsChecked == true,
            ReviewSampleKeyCheck.IsChecked == true,
            choice,
            selectedSheets);
    }

    /// <summary>
    /// 新增指定的工作表
    /// </summary>
    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        SpreadDesignerAddSheetRequest request = BuildRequest();
        // Checking again keeps an empty request from closing the dialog with a true result.
        if (!SpreadDesignerAddSheet.HasWork(request))
        {
            return;
        }

        SpreadDesignerAddSheet.Apply(_context, request);
        // Setting DialogResult closes the modal dialog and makes Show return true.
        DialogResult = true;
    }
}
