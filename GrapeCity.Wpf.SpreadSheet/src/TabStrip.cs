/*
 * Shows the visible sheets of the owner's workbook as a scrolling row of tabs, with parts for
 * scrolling, adding a sheet and picking a sheet from a list. OnApplyTemplate resolves the template
 * parts, and MeasureOverride builds the tabs lazily. The first visible tab is kept in the
 * workbook's FirstSheet, and MeasureOverride writes it into the panel's horizontal offset. Routed
 * commands bound in the constructor drive scrolling and activation. Each path that switches sheets
 * first ends a tab rename and a cell edit, unless a formula reference is being picked. A rename
 * runs from StartTabEditing to StopTabEditing, which validates the new name and applies it through
 * the workbook set's command manager.
 */
namespace GrapeCity.Wpf.SpreadSheet;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;

/// <summary>
/// Raises PropertyChanged for CanScrollLeft and CanScrollRight so that template bindings can
/// re-read them after scrolling or rendering.
/// </summary>
internal class TabStrip : Control, INotifyPropertyChanged
{
#region Fields

    /// <summary>
    /// Template part names that OnApplyTemplate looks up with GetTemplateChild. A template that
    /// does not use these names leaves the matching fields null.
    /// </summary>
    private const string TABSTRIP_SheetTabs = "TABSTRIP_SheetTabs";
    private const string TABSTRIP_ScrollViewer = "TABSTRIP_ScrollViewer";
    private const string TABSTRIP_NewSheetButton = "TABSTRIP_NewSheetButton";
    private const string TABSTRIP_ShowMoreLeft = "TABSTRIP_ShowMoreLeft";
    private const string TABSTRIP_ShowMoreRight = "TABSTRIP_ShowMoreRight";
    private const string TABSTRIP_ScrollLeft = "TABSTRIP_ScrollLeft";
    private const string TABSTRIP_ScrollRight = "TABSTRIP_ScrollRight";

    /// <summary>
    /// Holds one SheetTab per visible sheet. The code reads its HorizontalOffset, ExtentWidth and
    /// ViewportWidth as counts of tabs, not pixels.
    /// </summary>
    private StackPanel _sheetTabs;
    private ScrollViewer _scrollViewer;
    private UIElement newSheetButton;
    private UIElement showMoreLeft;
    private UIElement showMoreRight;
    private UIElement scrollLeft;
    private UIElement scrollRight;

    #endregion

    /// <summary>
    /// The tab being renamed. StartTabEditing sets it together with IsEditing, and StopTabEditing
    /// clears both.
    /// </summary>
    private SheetTab _editingTab;

    #region Properties

    private BelnoRex Spread { get; }

    public bool HasInsertTab { get; internal set; }

    public EventHandler ActiveTabChanging { get; internal set; }
    public EventHandler ActiveTabChanged { get; internal set; }

    public EventHandler NewTabNeeded { get; internal set; }

    public bool IsEditing { get; internal set; }

    /// <summary>
    /// Starts renaming the active sheet's tab and returns false if a rename already in progress
    /// refuses to end. The tab is scrolled into view before anything else. The Loaded handler is
    /// attached before PrepareForEditing so that the editor's Loaded event is caught. TextChanged
    /// is attached after that call, so any change raised during it does not reach
    /// TabEditor_TextChanged.
    /// </summary>
    internal bool StartTabEditing()
    {
        int startTabIndex = GetSheetTabIndex(Spread.ActiveSheet);
        ScrollToSheetTab(startTabIndex);
        var startTab = _sheetTabs.Children[startTabIndex] as SheetTab;

        // A rename already in progress is committed first, without moving focus to the spread. If
        // that commit is rejected, the new rename does not start.
        if (IsEditing && Spread.StopSheetTabEditing(false, false) == false)
            return false;

        var editor = startTab.GetEditingElement();
        editor.Loaded += new RoutedEventHandler(PrepareTabForEditing);
        editor.LostFocus += new RoutedEventHandler(TabEditor_LostFocus);
        editor.KeyDown += new System.Windows.Input.KeyEventHandler(TabEditor_KeyDown);
        startTab.PrepareForEditing();
        editor.TextChanged += new TextChangedEventHandler(TabEditor_TextChanged);
        // Caps the editor at the viewport width minus the tab's horizontal content margins, so the
        // tab cannot outgrow the visible strip. For example, a 400-wide viewport with margins of 8
        // and 8 gives a MaxWidth of 384.
        editor.MaxWidth = _scrollViewer.ActualWidth - startTab.contentMargin.Left - startTab.contentMargin.Right;
        startTab.InvalidateMeasure();
        startTab.InvalidateArrange();
        // Records in the owner that a tab is being edited; StopTabEditing sets this back to None.
        Spread.ProcessingAction = ProcessingAction.EditingTabStrip;
        IsEditing = true;
        _editingTab = startTab;

        Worksheet workSheet = Spread.ActiveSheet;
        ((WpfUIManager)(object)workSheet.WorkbookSet.UIManager)?.OnEditSheetNameOn();
        return true;
    }

    /// <summary>
    /// Ends the rename and returns false only when the new name is rejected; in that case editing
    /// stays active and the editor gets focus again. It returns true when no rename is active, when
    /// cancel is set, or when the name is unchanged.
    /// </summary>
    internal bool StopTabEditing(bool cancel, bool focusToSpread)
    {
        if (_editingTab != null && this.IsEditing)
        {
            var editor = _editingTab.GetEditingElement();
            if (editor != null)
            {
                string newName = editor.Text;
                // An ordinal match with the current name counts as no change, so validation and
                // the command are skipped.
                if (cancel == false && string.Equals(newName, _editingTab._worksheet.Name, StringComparison.Ordinal) == false)
                {
                    Window spreadWindow = Window.GetWindow(this.Spread);
                    if (this.Spread.WorkbookInternal.IsValidSheetName(newName) == false)
                    {
                        MessageBox.Show(
                            spreadWindow,
                            ResourceManagers.Strings.GetString("InvalidSheetName"),
                            Constants.DefaultDialogTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        // Focus and selection are posted to the dispatcher, so they run after the
                        // message box has closed and the user can retype the whole name.
                        editor.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                editor.Focus();
                                editor.SelectAll();
                            }));
                        return false;
                    }

                    // A sheet found under the new name blocks the rename only when it is a
                    // different sheet from the one being edited.
                    ISheet existSheet = Spread.WorkbookInternal.Sheets[newName];
                    if (existSheet != null && existSheet != _editingTab._worksheet)
                    {
                        MessageBox.Show(
                            spreadWindow,
                            ResourceManagers.Strings.GetString("DuplicatedSheetName"),
                            Constants.DefaultDialogTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        editor.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                editor.Focus();
                                editor.SelectAll();
                            }));
                        return false;
                    }
                    // The rename goes through the workbook set's command manager. A command that
                    // fails is reported with the same message as an invalid name.
                    SheetActionsCommand cmd = new SheetActionsCommand(_editingTab._worksheet, newName);
                    CommandResult result = _editingTab._worksheet.WorkbookSet.CommandManager.Execute(cmd);
                    if (!result.Success)
                    {
                        MessageBox.Show(
                            spreadWindow,
                            ResourceManagers.Strings.GetString("InvalidSheetName"),
                            Constants.DefaultDialogTitle,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        editor.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                editor.Focus();
                                editor.SelectAll();
                            }));
                        return false;
                    }

                    // Re-syncs FirstSheet from the panel's offset after the rename, since the
                    // tab's width may have changed.
                    this.FirstSheet = (int)_sheetTabs.HorizontalOffset;
                }
                // The handlers are detached whether the rename was committed, cancelled or left
                // unchanged. This stops the editor from routing keys, focus loss and text changes
                // here after editing ends.
                editor.Loaded -= PrepareTabForEditing;
                editor.LostFocus -= TabEditor_LostFocus;
                editor.KeyDown -= TabEditor_KeyDown;
                editor.TextChanged -= TabEditor_TextChanged;
            }

            // The tab returns to display mode and is remeasured, so its width follows the final
            // name.
            _editingTab.PrepareForDisplay();
            _editingTab.InvalidateMeasure();
            _editingTab.InvalidateArrange();
            _editingTab = null;
            if (focusToSpread)
            {
                if (Spread != null)
                {
                    // Focus is posted to the dispatcher, so it runs after the current input event
                    // has finished.
                    Spread.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Spread.Focus();
                        }));
                }
            }
            this.IsEditing = false;
            Worksheet workSheet = Spread.ActiveSheet;
            ((WpfUIManager)(object)workSheet.WorkbookSet.UIManager)?.OnEditSheetNameOff();

            Spread.ProcessingAction = ProcessingAction.None;
            // FirstSheet is synced from the scroll viewer's offset after the editor has gone.
            this.FirstSheet = (int)_scrollViewer.HorizontalOffset;
        }
        return true;
    }

    /// <summary>
    /// Remeasures the tab on each keystroke, so the tab's width tracks the typed text.
    /// </summary>
    private void TabEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_editingTab != null)
        {
            _editingTab.InvalidateMeasure();
            _editingTab.InvalidateArrange();
        }
    }

    /// <summary>
    /// Enter and Tab commit the rename and Escape cancels it; each then moves focus to the spread.
    /// Marking the key handled keeps the TextBox and later handlers from acting on it.
    /// </summary>
    private void TabEditor_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Enter || e.Key == Key.Tab)
        {
            this.Spread.StopSheetTabEditing(false, true);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            this.Spread.StopSheetTabEditing(true, true);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Losing focus commits the rename without moving focus. If the name is rejected, the event is
    /// marked handled.
    /// </summary>
    private void TabEditor_LostFocus(object sender, RoutedEventArgs e)
    {
        if (Spread.StopSheetTabEditing(false, false) == false)
            e.Handled = true;
    }

    /// <summary>
    /// Runs once the editor is loaded. Focus and select-all are posted, so they happen after
    /// loading completes and the whole name is selected.
    /// </summary>
    private void PrepareTabForEditing(object sender, RoutedEventArgs e)
    {
        TextBox editor = sender as TextBox;
        if (editor != null)
        {
            editor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    editor.Focus();
                    editor.SelectAll();
                }));
        }
    }

    /// <summary>
    /// Called from OnRender and when the tab extent changes. It pulls FirstSheet from the panel's
    /// offset, then notifies both scroll properties so that bound buttons re-read them.
    /// </summary>
    internal void UpdateCanScrollInformation()
    {
        if (this.FirstSheet != (int)_sheetTabs.HorizontalOffset)
        {
            this.FirstSheet = (int)_sheetTabs.HorizontalOffset;
        }

        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CanScrollRight)));
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CanScrollLeft)));
    }

    /// <summary>
    /// Exposed as a tab index, but stored in the workbook as a sheet index, because hidden sheets
    /// have no tab. With sheets A, hidden B and C, setting 1 picks tab C and stores 2; the getter
    /// maps 2 back to 1. The getter returns -1 when there is no workbook or when the stored sheet
    /// has no tab.
    /// </summary>
    public int FirstSheet
    {
        get
        {
            Workbook workbook = Spread.WorkbookInternal;
            if (workbook != null)
                return GetSheetTabIndex(workbook.Sheets[workbook.FirstSheet]);
            return -1;
        }
        set
        {
            // Negative or out-of-range values are ignored. So FirstSheet-- at 0 and FirstSheet++
            // past the last tab change nothing.
            if ((value >= 0) && (_sheetTabs != null) &&
                (_sheetTabs.Children.Count > value)) 
            {
                Workbook workbook = Spread.WorkbookInternal;

                IWorksheet sheet = 
                    ((SheetTab) _sheetTabs.Children[value])._worksheet;

                workbook.FirstSheet = sheet.Index;
                // Remeasure is needed because MeasureOverride is where FirstSheet is written into
                // the panel's offset.
                InvalidateMeasure();
                InvalidateVisual();
            }            
        }
    }

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// True when the tabs from FirstSheet to the end are more than the viewport can show. With 10
    /// tabs, FirstSheet 4 and a viewport of 5, 6 &gt; 5 gives true; at FirstSheet 5, 5 &gt; 5 gives
    /// false. While the last tab is being renamed, this is always false.
    /// </summary>
    public bool CanScrollRight
    {
        get
        {
            if(IsEditing && _editingTab.SheetTabIndex == _sheetTabs.ExtentWidth -1)
            {
                return false;
            }
            return (_sheetTabs.ExtentWidth - FirstSheet) > (_sheetTabs.ViewportWidth);
        }
    }

    /// <summary>
    /// True whenever the first visible tab is not tab 0. It is false for -1 as well.
    /// </summary>
    public bool CanScrollLeft
    {
        get
        {
            return FirstSheet > 0;
        }
    }

    #region  

    /// <summary>
    /// DefaultStyleKey makes the control take its template from the style keyed by the TabStrip
    /// type. Only the two scroll commands have CanExecute handlers, so the other commands are
    /// always enabled.
    /// </summary>
    public TabStrip(BelnoRex owner)
    {
        this.Spread = owner;

        base.DefaultStyleKey = typeof(TabStrip);

        // command bindings
        this.CommandBindings.Add(new CommandBinding(
            TabStripCommands.ScrollLeft,
            new ExecutedRoutedEventHandler(HandleScrollLeftExecuted),
            new CanExecuteRoutedEventHandler(this.CanScrollLeftExecute)));

        this.CommandBindings.Add(new CommandBinding(
            TabStripCommands.ScrollRight,
            new ExecutedRoutedEventHandler(HandleScrollRightExecuted),
            new CanExecuteRoutedEventHandler(this.CanScrollRightExecute)));

        this.CommandBindings.Add(new CommandBinding(
            TabStripCommands.NewSheet,
            new ExecutedRoutedEventHandler(HandleNewSheetExecuted)));

        this.CommandBindings.Add(new CommandBinding(
            TabStripCommands.ActiveSheet,
            new ExecutedRoutedEventHandler(HandleActiveSheetExecuted)));

        this.CommandBindings.Add(new CommandBinding(
            TabStripCommands.ActiveMoreLeftSheet,
            new ExecutedRoutedEventHandler(HandleActiveMoreLeftSheetExecuted)));

        this.CommandBindings.Add(new CommandBinding(
            TabStripCommands.ActiveMoreRightSheet,
            new ExecutedRoutedEventHandler(HandleActiveMoreRightSheetExecuted)));
    }

    #endregion

    #region  

    /// <summary>
    /// Tabs are created when the panel exists but is empty, so after ClearControl the next measure
    /// rebuilds them. FirstSheet is then written into the panel's offset. The tooltip text of both
    /// scroll buttons is refreshed from resources on each measure pass.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        if (_sheetTabs != null && _sheetTabs.Children.Count == 0)
            this.CreateControls();

        if(_sheetTabs != null)
            _sheetTabs.SetHorizontalOffset(this.FirstSheet);
            
        RepeatButton leftRepeatButton = MyHelper.FindChild<RepeatButton>(this, TABSTRIP_ScrollLeft);
        if (leftRepeatButton != null)
        {
            ToolTip leftRepeatButtonToolTip = leftRepeatButton.ToolTip as ToolTip;
            StackPanel leftContent = leftRepeatButtonToolTip.Content as StackPanel;
            TextBlock tooltip1_title = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollLeft_Tooltip1_Title");
            if (tooltip1_title != null)
            {
                tooltip1_title.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_CtrlLeft");
            }
            TextBlock tooltip1_text = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollLeft_Tooltip1_Text");
            if (tooltip1_text != null)
            {
                tooltip1_text.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_ScrollFirst");
            }
            TextBlock tooltip2_title = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollLeft_Tooltip2_Title");
            if (tooltip2_title != null)
            {
                tooltip2_title.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_RightClick");
            }
            TextBlock tooltip2_text = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollLeft_Tooltip2_Text");
            if (tooltip2_text != null)
            {
                tooltip2_text.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_SeeAllSheets");
            }
        }
        RepeatButton rightRepeatButton = MyHelper.FindChild<RepeatButton>(this, TABSTRIP_ScrollRight);
        if (rightRepeatButton != null)
        {
            ToolTip leftRepeatButtonToolTip = rightRepeatButton.ToolTip as ToolTip;
            StackPanel leftContent = leftRepeatButtonToolTip.Content as StackPanel;
            TextBlock tooltip1_title = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollRight_Tooltip1_Title");
            if (tooltip1_title != null)
            {
                tooltip1_title.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_CtrlLeft");
            }
            TextBlock tooltip1_text = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollRight_Tooltip1_Text");
            if (tooltip1_text != null)
            {
                tooltip1_text.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollRight_Tooltip_ScrollLast");
            }
            TextBlock tooltip2_title = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollRight_Tooltip2_Title");
            if (tooltip2_title != null)
            {
                tooltip2_title.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_RightClick");
            }
            TextBlock tooltip2_text = MyHelper.FindChild<TextBlock>(leftContent, "TABSTRIP_ScrollRight_Tooltip2_Text");
            if (tooltip2_text != null)
            {
                tooltip2_text.Text = ResourceManagers.TabStrip.GetString("TABSTRIP_ScrollLeft_Tooltip_SeeAllSheets");
            }
        }

        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Returns a part's bounds in the owner spread's coordinates. A non-negative index selects a
    /// sheet tab. Negative indexes select the named parts: -1 new sheet, -2 and -3 show more left
    /// and right, -4 and -5 scroll left and right.
    /// </summary>
    internal Rect GetBound(int index)
    {
        UIElement element = null;
        if (index >= 0)
        {
            element = _sheetTabs.Children[index];
        }
        else
        {
            StackPanel buttonContainer = _scrollViewer.Content as StackPanel;
            if (index == -1)
            {
                element = newSheetButton;
            }
            else if (index == -2)
            {
                element = showMoreLeft;
            }
            else if (index == -3)
            {
                element = showMoreRight;
            }
            else if (index == -4)
            {
                element = scrollLeft;
            }
            else if (index == -5)
            {
                element = scrollRight;
            }
        }
        // The origin is translated into the spread's coordinates, and the size comes from the
        // part's last render.
        Point point = element.TranslatePoint(new Point(0, 0), this.Spread);
        return new Rect(point, element.RenderSize);
    }

    /// <summary>
    /// Each render refreshes the scroll state, so the scroll commands reflect the latest layout.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        this.UpdateCanScrollInformation();
    }

    #endregion

    #region  tab  

    /// <summary>
    /// Both scroll commands stay disabled until the template has supplied the scroll viewer.
    /// </summary>
    private void CanScrollLeftExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = _scrollViewer != null ? this.CanScrollLeft : false;
    }

    private void CanScrollRightExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = _scrollViewer != null ? this.CanScrollRight : false;
    }

    #endregion

    #region  

    /// <summary>
    /// With Ctrl held, the strip jumps to the first tab. Otherwise it moves one tab left, and at
    /// tab 0 the setter ignores -1.
    /// </summary>
    private void HandleScrollLeftExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            this.FirstSheet = 0;
            return;
        }
        this.FirstSheet--;
    }

    /// <summary>
    /// With Ctrl held, the code takes the panel extent as the tab count and scrolls the last tab
    /// into view. Otherwise it moves one tab right.
    /// </summary>
    private void HandleScrollRightExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            this.ScrollToSheetTab((int)_sheetTabs.ExtentWidth - 1);
            return;
        }
        this.FirstSheet++;
    }

    /// <summary>
    /// A sheet is added only when the cell edit is not cancelled and any rename is accepted. The
    /// &amp;&amp; operator ensures the rename is only ended after the cell edit has stopped. The
    /// new sheet is activated, the spread is redrawn, and the UI manager is told about the sheet
    /// change.
    /// </summary>
    private void HandleNewSheetExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        if (this.StopEditing() && this.StopTabEditing(false, false))
        {
            IWorksheet newSheet = ((IWorksheets)(object)this.Spread.WorkbookInternal.Sheets).Add();
            newSheet.Activate();
            this.Spread.Invalidate(false, false);
            this.Spread.IsNewRowSelected = false;
            newSheet.Workbook.WorkbookSet.UIManager.SheetActivateChanged();
        }
    }

    /// <summary>
    /// Handles a tab click; the clicked Button carries its sheet in DataContext. When a formula
    /// reference is being picked, the cell edit stays open. The picked reference then moves to the
    /// new sheet, but only if the connector allows a change of source. Clicking the active sheet
    /// only raises SheetActivateChanged. The active sheet's tab is always scrolled into view
    /// afterwards.
    /// </summary>
    private void HandleActiveSheetExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        Button tab = e.OriginalSource as Button;
        if (tab != null)
        {
            var spread = this.Spread;

            bool isSelecting = spread.IsFormulaSelecting;
            if (isSelecting == false)
            {
                if (spread.IsEditing)
                {
                    // If the cell edit does not stop with OK, the click is ignored and the sheet
                    // stays as it is.
                    if (spread.StopCellEditing(false) != StopEditingResult.OK)
                        return;
                    spread.InvalidateSelections4DragDrop();
                }
            }

            var workSheet = tab.DataContext as IWorksheet;
            if (workSheet != this.Spread.Workbook.ActiveSheet)
            {
                if (isSelecting)
                {
                    if (Spread.FormulaSelectionFeauture.FormulaEditorConnector.CanChangeReferenceSource)
                    {
                        this.Spread.FormulaSelectionFeauture.ChangePickedRangeReference(workSheet);
                        workSheet.Activate();
                    }
                }
                else
                {
                    workSheet.Activate();
                }
            }
            else
            {
                workSheet.Workbook.WorkbookSet.UIManager.SheetActivateChanged();
            }

            this.ScrollToSheetTab(this.GetSheetTabIndex(this.Spread.WorkbookInternal.ActiveSheet));
        }
    }

    /// <summary>
    /// A negative index, such as -1 for a sheet without a tab, leaves the strip where it is.
    /// </summary>
    internal void ScrollToSheetTab(int targetSheetIndex)
    {
        if (targetSheetIndex >= 0)
        {
            this.FirstSheet = this.CalucateFirstSheet(targetSheetIndex);
        }
    }

    /// <summary>
    /// Returns the first tab index that makes the target visible. A target left of the offset
    /// becomes the first tab, and a target already in view keeps FirstSheet. A target past the
    /// viewport's right end makes the code walk forward from FirstSheet, removing tab widths until
    /// the target's right edge fits. The walk never goes past the target itself.
    /// </summary>
    internal int CalucateFirstSheet(int targetSheetIndex) 
    {
        var scrollViewer = _sheetTabs;

        if (scrollViewer == null || targetSheetIndex < scrollViewer.HorizontalOffset)
        {
            return targetSheetIndex;
        }
        else if (targetSheetIndex >= scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth)
        {
            var childs = scrollViewer.Children;
            var firstVisibleChild = childs[FirstSheet];
            var firstPoint = firstVisibleChild.TranslatePoint(new Point(), scrollViewer);
            var target = childs[targetSheetIndex];
            var targetPoint = target.TranslatePoint(new Point(), scrollViewer);

            double min = firstPoint.X;
            double vWidth = scrollViewer.ActualWidth;
            double max = min + vWidth;
            // This is how far the target's right edge overruns the visible width. With a width of
            // 300, the first tab at x 0 and a target at x 400 that is 100 wide, the overrun is
            // 200. With tabs 80 wide, the loop takes 200 to 120, 40 and -40, and returns 3.
            double min2 = targetPoint.X + target.RenderSize.Width - max;

            int i = FirstSheet;
            // A do-while is used, so the first tab always moves at least one place once this
            // branch is taken.
            do
            {
                min2 -= childs[i].RenderSize.Width;
                i++;
            } while (min2 > 0 && i < targetSheetIndex);

            return i;
        }
        else
        {
            return FirstSheet;
        }
    }

    /// <summary>
    /// Searches the tabs by sheet reference. It returns -1 for a hidden sheet or when the tabs have
    /// not been built yet.
    /// </summary>
    internal int GetSheetTabIndex(ISheet sheet)
    {
        UIElementCollection collection = _sheetTabs.Children;
        for (int i = 0, count = collection.Count; i < count; i++)
        {
            SheetTab sheetTab = (SheetTab)collection[i];
            if (sheetTab._worksheet == sheet)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Only a Cancel result counts as failure, so OK and any other result let the caller go on.
    /// </summary>
    private bool StopEditing()
    {
        return !(this.Spread.StopCellEditing(false) == StopEditingResult.Cancel);
    }

    #endregion

    #region   tab 

    /// <summary>
    /// Ends a rename with focus sent to the spread, and ends a cell edit unless a formula reference
    /// is being picked. It then moves the strip one tab left and activates the tab that is now
    /// first. At FirstSheet 0 the move is ignored, so tab 0 is activated.
    /// </summary>
    private void HandleActiveMoreLeftSheetExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        e.Handled = true;

        TabStrip tabStrip = null;
        if (this.Spread.TabStrip != null && this.Spread.TabStrip.IsEditing)
        {
            tabStrip = this.Spread.TabStrip;
            if (!tabStrip.StopTabEditing(false, true))
                return;
        }

        bool isSelecting = this.Spread.IsFormulaSelecting;
        if (isSelecting == false && this.StopEditing() == false)
            return;

        this.FirstSheet--;

        var tab = _sheetTabs.Children[this.FirstSheet] as Button;
        if (tab != null)
        {
            var workSheet = tab.DataContext as IWorksheet;
            if (workSheet != this.Spread.ActiveSheet)
            {
                if (isSelecting)
                {
                    Spread.FormulaSelectionFeauture.ChangePickedRangeReference(workSheet);
                }
                workSheet.Activate();
            }
        }
    }

    /// <summary>
    /// The target is computed before any state changes: the first tab past the viewport, capped at
    /// the last tab. With FirstSheet 2, a viewport of 4 and an extent of 10, it is min(9, 6) = 6.
    /// The strip then moves one tab right and the target sheet is activated.
    /// </summary>
    private void HandleActiveMoreRightSheetExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        e.Handled = true;

        TabStrip tabStrip = null;
        int index = Math.Min((int)(this._scrollViewer.ExtentWidth - 1), this.FirstSheet + (int)this._scrollViewer.ViewportWidth);
        var tab = _sheetTabs.Children[index] as Button;

        if (this.Spread.TabStrip != null && this.Spread.TabStrip.IsEditing)
        {
            tabStrip = this.Spread.TabStrip;
            if (!tabStrip.StopTabEditing(false, true))
                return;
        }

        bool isSelecting = Spread.IsFormulaSelecting;
        if (isSelecting == false && this.StopEditing() == false)
            return;
        this.FirstSheet++;

        if (tab != null)
        {
            var workSheet = tab.DataContext as IWorksheet;
            if (workSheet != Spread.ActiveSheet)
            {
                if (isSelecting)
                {
                    Spread.FormulaSelectionFeauture.ChangePickedRangeReference(workSheet);
                }
                workSheet.Activate();
            }
        }
    }

    #endregion

    # region  

    /// <summary>
    /// Resolves the template parts. Adding sheets is turned off when the workbook structure is
    /// protected or the spread is view-only. From then on, scroll-extent changes refresh the scroll
    /// state.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _sheetTabs = base.GetTemplateChild(TABSTRIP_SheetTabs) as StackPanel;

        _scrollViewer = base.GetTemplateChild(TABSTRIP_ScrollViewer) as ScrollViewer;
        newSheetButton = base.GetTemplateChild(TABSTRIP_NewSheetButton) as UIElement;
        showMoreLeft = base.GetTemplateChild(TABSTRIP_ShowMoreLeft) as UIElement;
        showMoreRight = base.GetTemplateChild(TABSTRIP_ShowMoreRight) as UIElement;
        scrollLeft = base.GetTemplateChild(TABSTRIP_ScrollLeft) as UIElement;
        scrollRight = base.GetTemplateChild(TABSTRIP_ScrollRight) as UIElement;

        if (this.Spread.Workbook.ProtectStructure == true ||
            this.Spread.ViewMode == ViewMode.ViewOnly)
        {
            newSheetButton.IsEnabled = false;
        }
            
        _scrollViewer.ScrollChanged += new ScrollChangedEventHandler(this._scrollViewer_ScrollChanged);
    }

    private void _scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Only extent changes trigger a refresh, such as tabs being added, removed or resized.
        // Plain offset changes do not.
        if (e.ExtentWidthChange != 0d)
        {
            this.UpdateCanScrollInformation();
        }
    }

    #endregion

    #region  tab 

    /// <summary>
    /// On a right click over a scroll repeat button, ends any rename and opens a sheet picker near
    /// the pointer. The button is found in three ways: as the first child of a clicked StackPanel,
    /// through the source's visual parents, or by a hit test at the pointer. An early return skips
    /// the refocus at the end of the method.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        var spread = this.Spread;

        if (e.Handled == false && e.RightButton == MouseButtonState.Pressed)
        {
            RepeatButton button = null;

            if (e.OriginalSource is StackPanel)
            {
                if (VisualTreeHelper.GetChild((StackPanel)e.OriginalSource, 0) is RepeatButton repeatButton)
                    button = repeatButton;
            }
            else
            {
                if (e.OriginalSource is Visual visual)
                    button = TreeHelper.FindVisualParrent<RepeatButton>(visual);
                if (button == null)
                {
                    var hitVisual = VisualTreeHelper.HitTest(this, e.GetPosition(this)).VisualHit as Visual;
                    if (hitVisual is not null)
                        button = TreeHelper.FindVisualParrent<RepeatButton>(hitVisual);
                }
            }

            if (button is null)
                return;

            if (StopTabEditing(false, false) == false)
                return;

            e.Handled = true;

            var dialog = new DesignerDialog(true);
            Window win = Window.GetWindow(this);
            dialog.Owner = win;
            dialog.DialogControl = new SheetSelector(spread);

            var rect = SystemParameters.WorkArea;
            Point location = e.GetPosition(win);
            location = win.PointToScreen(location);
            // The dialog is offset left and up from the pointer in screen coordinates, then
            // clamped to the work area. With the pointer at (100, 500) and a work area of 0, 0,
            // 1920, 1040, Left = min(1626, max(10, -42)) = 10 and Top = min(666, max(10, 318)) =
            // 318.
            double leftOffset = location.X - 142;
            double topOffset = location.Y - 182;
            leftOffset = Math.Max(10, leftOffset);
            dialog.Left = Math.Min(
                rect.Width + rect.Left - 294, leftOffset);
            topOffset = Math.Max(10, topOffset);
            dialog.Top = Math.Min(
                rect.Top + rect.Height - 374, topOffset);

            if (((IDialog)dialog).ShowDialog(double.NaN, double.NaN))
            {
                IWorksheet selectedSheet = (IWorksheet)dialog.DialogControl.Value;

                // Choosing the active sheet only brings its tab into view.
                if (((Object)selectedSheet).Equals((Object)spread.Workbook.ActiveSheet))
                {
                    spread.ShowActiveSheetTab();
                }
                else
                {
                    // A cell edit that cannot take a range reference is stopped first. If editing
                    // is still on after that, nothing changes.
                    if (spread.IsEditing && spread.FormulaSelectionFeauture.InputableRange == false)
                    {
                        BuiltInCommands.StopEditing.Execute(null, spread);
                        if (spread.IsEditing)
                            return;
                    }
                    if (spread.IsModelessSelecting == false 
                        || spread.FormulaSelectionFeauture.FormulaEditorConnector.CanChangeReferenceSource)
                    {
                        bool isSelecting = Spread.IsFormulaSelecting;
                        if (selectedSheet != this.Spread.ActiveSheet)
                        {
                            if (isSelecting)
                            {
                                Spread.FormulaSelectionFeauture.ChangePickedRangeReference(selectedSheet);
                            }
                            selectedSheet.Activate();
                        }
                        
                        // The chosen tab is scrolled into view. The pending parameter's row and
                        // column are reset to -1, and the chosen formula ranges are cleared.
                        FirstSheet = CalucateFirstSheet(GetSheetTabIndex(selectedSheet));

                        var info = spread.FormulaSelectionFeauture.FormulaEditorConnector._appendingParamInfo;
                        info.RowMain = -1;
                        info.ColumnMain = -1;
                        spread.FormulaChoosingRanges.Clear();
                    }
                }
            }
        }
        spread = this.Spread;
        // Focus is restored at ContextIdle priority, to the editing control while editing and to
        // the spread otherwise. The formula bar is left alone when it holds keyboard focus.
        spread?.Dispatcher.Invoke(new Action(() =>
        {
            var fbar = spread.FormulaBar;
            if(fbar is null || fbar.IsKeyboardFocusWithin == false)
            {
                if (spread.IsEditing)
                {
                    spread.EditingControl.Focus();
                }
                else
                    spread.Focus();
            }
        }), System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// The setter tolerates a missing button; the getter reads the button directly.
    /// </summary>
    internal bool NewSheetEnabled
    {
        get
        {
            return newSheetButton.IsEnabled;
        }
        set
        {
            if (newSheetButton != null)
            {
                newSheetButton.IsEnabled = value;
            }
        }
    }

    /// <summary>
    /// Turns the tab area and both show-more parts on or off together. The new-sheet button is left
    /// to NewSheetEnabled.
    /// </summary>
    internal void SetSheetTabsEnable(bool status)
    {
        _scrollViewer.IsEnabled = status;
        _sheetTabs.IsEnabled = status;
        showMoreLeft.IsEnabled = status;
        showMoreRight.IsEnabled = status;
    }

    #endregion

    #region   

    /// <summary>
    /// Tab indexes count visible sheets only, so with hidden sheets a tab index differs from its
    /// sheet index. FirstSheet maps between the two.
    /// </summary>
    private void CreateControls()
    {
        int index = 0;
        for (int i = 0; i < Spread.WorkbookInternal.Sheets.Count; i++)
        {
            Worksheet worksheet = Spread.WorkbookInternal.Sheets[i] as Worksheet;

            // only visible sheets get a tab
            if (worksheet.Visible != SheetVisibility.Visible)
                continue;

            var sheetTab = new SheetTab(this.Spread, worksheet, index++);
            _sheetTabs.Children.Add(sheetTab);
        }
    }

    /// <summary>
    /// Removing the tabs makes the next MeasureOverride rebuild them from the workbook.
    /// </summary>
    internal void ClearControl()
    {
        _sheetTabs.Children.Clear();
    }

    #endregion
}
