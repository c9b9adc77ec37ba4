/*
 * Forwards spreadsheet UI notifications to the designer's main window. Where they override base
 * behaviour, the handlers call the base first and then update ribbon state, the name box, named
 * styles, the field list window or the window's dirty flag. Cell editing, sheet-name editing and
 * modeless dialogs turn the ribbon bar off when they start and back on when they end. Data changes
 * and invalidations pass through OnActionExecuted, which marks the window dirty and queues a
 * ribbon and field-list refresh at ContextIdle priority.
 */
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Spreadsheet.UI;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using System;
using ReportDesign.Views;
using System.Windows.Threading;

namespace ReportDesign.Wrappers
{
  internal sealed class DesignerUIManager : WpfUIManager
  {
    MainWindow _designerWindow;
    private bool _preventUpdateRibbon; // nothing in the designer sets it: the guard stays open

    public DesignerUIManager(MainWindow designerWindow)
    {
      _designerWindow = designerWindow;
    }
    
    #region Override Methods

    /// <summary>
    /// Refreshes the ribbon at once, unlike data changes, which queue their refresh through
    /// OnActionExecuted.
    /// </summary>
    protected internal override void OnSelectionChanged(IWorksheet worksheet)
    {
      base.OnSelectionChanged(worksheet);
      _designerWindow.UpdateRibbonItems(!_designerWindow.MainSpread.IsEditing);
      _designerWindow.UpdateNameBox();
      _designerWindow.UpdateVisibleFieldListWindow();
    }

    public override void OnEditModeOn()
    {
      _designerWindow.ChangeRibbonBarState(false);
    }

    public override void OnEditModeOff()
    {
      _designerWindow.ChangeRibbonBarState(true);
    }

    /// <summary>
    /// Disables the backstage menu as well as the ribbon bar; OnModelessClose restores both and
    /// re-syncs the ribbon items with the spread.
    /// </summary>
    public override void OnModelessShow()
    {
      _designerWindow.ribbonView.mainMenuBackstage.IsEnabled = false;
      _designerWindow.ChangeRibbonBarState(false);
    }

    public override void OnModelessClose()
    {
      _designerWindow.ribbonView.mainMenuBackstage.IsEnabled = true;
      _designerWindow.ChangeRibbonBarState(true);
      _designerWindow.ribbonView.UpdateRibbonItems(true, _designerWindow.MainSpread);
    }

    public override void OnEditSheetNameOn()
    {
      _designerWindow.ChangeRibbonBarState(false);
    }

    public override void OnEditSheetNameOff()
    {
      _designerWindow.ChangeRibbonBarState(true);
    }

    /// <summary>
    /// After the base runs, the window is marked dirty without any condition and its ribbon bar and
    /// table-style list are rebuilt.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();
      _designerWindow.UpdateRibbonBar();
      _designerWindow.IsDirtied = true;
      _designerWindow.UpdateTableStylesCollection();
    }

    // Override OnWorkbookChanged method to flag Excel dirty if a potential
    // change has occurred.
    protected internal override void OnWorkbookChanged()
    {
      _designerWindow.IsDirtied = true;
    }

    protected override void OnDataChanged(IWorksheet worksheet, int row, int column, int row2, int column2, ActionCategory invalidateCategory = default(ActionCategory))
    {
      base.OnDataChanged(worksheet, row, column, row2, column2, invalidateCategory);
      OnActionExecuted(invalidateCategory);
    }

    protected override void Invalidate(IWorksheet changedWorksheet, int row, int column, int row2, int column2, ActionCategory category = default(ActionCategory), object context = null)
    {
      // Category is a flags value, and each block below tests its own bit, so one call can refresh
      // both the named styles and the name box.
      base.Invalidate(changedWorksheet, row, column, row2, column2, category, context);

      OnActionExecuted(category);

      // NamedStyle 
      if ((category & ActionCategory.StylesName) == ActionCategory.StylesName)
      {
        _designerWindow.UpdateNamedStyles();
      }

      // NameBox, Formula
      if ((category & ActionCategory.SelectionChanged) == ActionCategory.SelectionChanged)
      {
        _designerWindow.UpdateNameBox();
      }
    }

    private void OnActionExecuted(ActionCategory category)
    {
      // Filter is matched exactly, so a category that combines Filter with another bit still marks
      // the window dirty and refreshes.
      if (this._preventUpdateRibbon || category == ActionCategory.Filter)
      {
        return;
      }

      _designerWindow.IsDirtied = true;

      // The queued refresh runs after higher-priority dispatcher work such as rendering; each
      // action queues its own refresh, so a burst of changes produces several.
      _designerWindow.Dispatcher.BeginInvoke(new Action(delegate
      {
        _designerWindow.UpdateRibbonItems(!_designerWindow.MainSpread.IsEditing);
        _designerWindow.UpdateVisibleFieldListWindow();
      }), DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// Showing or hiding columns or rows marks the window dirty and refreshes the ribbon at once,
    /// passing true regardless of edit state.
    /// </summary>
    protected override void OnColumnVisibilityChanged(IWorksheet worksheet, int column, int column2)
    {
      base.OnColumnVisibilityChanged(worksheet, column, column2);
      _designerWindow.IsDirtied = true;
      _designerWindow.UpdateRibbonItems(true);
    }

    protected override void OnRowVisibilityChanged(IWorksheet worksheet, int row, int row2, bool fireEvent)
    {
      base.OnRowVisibilityChanged(worksheet, row, row2, fireEvent);
      _designerWindow.IsDirtied = true;
      _designerWindow.UpdateRibbonItems(true);
    }

    /// <summary>
    /// Activating another sheet refreshes the name box and ribbon but does not mark the window
    /// dirty.
    /// </summary>
    public override void SheetActivateChanged()
    {

      _designerWindow.UpdateNameBox();
      _designerWindow.UpdateRibbonItems(true);
    }

    protected internal override void OnUIlessChanged()
    {
      _designerWindow.IsDirtied = true;
    }
    #endregion

    /// <summary>
    /// The only method in this class that can set IsDirtied to false; every other handler here only
    /// sets it to true.
    /// </summary>
    internal void SetDirty(bool isDirty)
    {
      _designerWindow.IsDirtied = isDirty;
    }
  }
}
