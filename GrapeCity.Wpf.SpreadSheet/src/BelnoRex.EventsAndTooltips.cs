/*
 * Extends the spreadsheet control with its public events, view invalidation, per-pane layer
 * refreshes, printing entry points, tooltips, context menus, background hover highlighting and
 * drag-fill button state. Invalidate either defers its work while PostponeUpdateView is set, or
 * drops the cached layout and child controls so WPF measures and renders again, keeping an
 * in-progress editor alive when asked. ShowTooltip and TooltipTimer_Tick share _tooltip,
 * _tooltipType and the timer's Tag: chart-element tooltips are parked in Tag and shown by the
 * tick, while other tooltips are positioned on the dispatcher. OnContextMenu raises its own
 * ContextMenuEventArgs while _manualHandlingContextMenu is set, because OnContextMenuOpening
 * otherwise marks WPF's automatic menu requests as handled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.Common;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Api.SparkLines;
using GrapeCity.Spreadsheet.API;
using GrapeCity.Spreadsheet.API.FormatRules;
using GrapeCity.Spreadsheet.Chart;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Data.Json;
using GrapeCity.Spreadsheet.Providers.Calculation;
using GrapeCity.Wpf.SpreadSheet.ContentNegotiations;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Resources;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using DataValidation = GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.DataValidation;
using GrapeCity.Wpf.SpSpreadJsonConverter;
using GrapeCity.Wpf.SpSpreadJsonConverter.Workbooks;
using GrapeCity.Wpf.SpSpreadJsonConverter.Worksheets;
using GrapeCity.Wpf.SpreadSheet.Printing;
using GrapeCity.Wpf.SpreadSheet.ExpressionContext;
using GrapeCity.Wpf.SpreadSheet.ShapeView;
using CalcFormulaEngine = GrapeCity.CalcEngine.FormulaEngine;
using GrapeCity.Spreadsheet.Providers.SpreadsheetComponent;

namespace GrapeCity.Wpf.SpreadSheet
{
    public partial class BelnoRex : System.Windows.Controls.Control, Controls.GenericAdorner<ResizingLine>.IAdornerLayout, IBackgroundHoverManager
    {
        #region Public Event : Other

        /// <summary>
        /// raise an event when slicer or timeline is created and initialized.
        /// </summary>
        public event DataItemCreatedEventHandler DataItemCreated
        {
            // Handlers go into the element's routed-event handler store under DataItemCreatedEvent
            // rather than a delegate field, so the event has to be raised with RaiseEvent on that
            // routed event.
            add { this.AddHandler(DataItemCreatedEvent, value); }
            remove { this.RemoveHandler(DataItemCreatedEvent, value); }
        }

        /// <summary>
        /// raise an event right before right click menu
        /// </summary>
        public event BeforeRightClickEventHandler BeforeRightClick
        {
            // Stored as a routed-event handler, like DataItemCreated, so it is raised through
            // RaiseEvent with BeforeRightClickEvent.
            add { this.AddHandler(BeforeRightClickEvent, value); }
            remove { this.RemoveHandler(BeforeRightClickEvent, value); }
        }

        /// <summary>
        /// enter new cell
        /// </summary>
        public event EventHandler<EnterCellEventArgs> EnterCell
        {
            // EnterCell and LeaveCell are also routed events; add and remove go through the
            // UIElement handler store, not a field on this class.
            add { this.AddHandler(EnterCellEvent, value); }
            remove { this.RemoveHandler(EnterCellEvent, value); }
        }


        /// <summary>
        /// leave cell
        /// </summary>
        public event EventHandler<LeaveCellEventArgs> LeaveCell
        {
            add { this.AddHandler(LeaveCellEvent, value); }
            remove { this.RemoveHandler(LeaveCellEvent, value); }
        }

        #region Public Event: Editing, change column width/row height, drag filling

        /// <summary>
        /// Backing event for EditStarting; handlers receive CancelEventArgs, so a subscriber can
        /// set Cancel and the raising code in this class can read it back afterwards.
        /// </summary>
        private event EventHandler<CancelEventArgs> _editStarting;
        public event EventHandler<CancelEventArgs> EditStarting
        {
            add
            {
                this._editStarting += value;
            }
            remove
            {
                this._editStarting -= value;
            }
        }

        /// <summary>
        /// This and the following fields are plain delegate fields rather than events; the public
        /// events only combine and remove handlers on them, and code inside the class invokes the
        /// field directly.
        /// </summary>
        private EventHandler<EventArgs> _endEdit;
        public event EventHandler<EventArgs> EditEnd
        {
            add
            {
                this._endEdit += value;
            }
            remove
            {
                this._endEdit -= value;
            }
        }

        /// <summary>
        /// Backing delegate for ColumnWidthChanged; it stays null until a handler is added, so
        /// invocations must be null-conditional.
        /// </summary>
        private EventHandler<AxisSizeChangedEventArgs> _columnWidthChanged;

        public event EventHandler<AxisSizeChangedEventArgs> ColumnWidthChanged
        {
            add { _columnWidthChanged += value; }
            remove { _columnWidthChanged -= value; }
        }

        /// <summary>
        /// Backing delegate for RowHeightChanged, with the same null-until-subscribed rule as the
        /// column-width delegate.
        /// </summary>
        private EventHandler<AxisSizeChangedEventArgs> _rowHeightChanged;

        public event EventHandler<AxisSizeChangedEventArgs> RowHeightChanged
        {
            add { _rowHeightChanged += value; }
            remove { _rowHeightChanged -= value; }
        }


        /// <summary>
        /// Backing delegate for DragFillStarting; handlers share one DragFillEventArgs instance
        /// with the raising code.
        /// </summary>
        private EventHandler<DragFillEventArgs> _dragFillStarting;
        public event EventHandler<DragFillEventArgs> DragFillStarting
        {
            add { _dragFillStarting += value; }
            remove { _dragFillStarting -= value; }
        }

        private event EventHandler<DragFillEventArgs> _dragFillStarted;
        private event EventHandler<EventArgs> _dragFillCompleted;
        public event EventHandler<DragFillEventArgs> DragFillStarted
        {
            add { _dragFillStarted += value; }
            remove { _dragFillStarted -= value; }
        }
        #endregion
        #endregion

        #region Internal method: Invalidate

        /// <summary>
        /// Requests a full redraw: unless painting or postponed, it clears editing state or rescues
        /// the editor, drops the cached layout and child controls, and invalidates measure and
        /// visual. keepEditingControl preserves an editor hosted on a sheet other than the active
        /// one; showActiveSheet scrolls the tab strip to the active sheet.
        /// </summary>
        internal void Invalidate(bool keepEditingControl = false, bool showActiveSheet = false)
        {
            if (_painting)
            {
                // ignore the invalidate message in painting thread
                return;
            }

            // While updates are postponed only the flags are recorded; the latest call wins, so
            // Invalidate(showActiveSheet: true) followed by Invalidate() leaves
            // _postponeShowActiveSheet false.
            if (PostponeUpdateView)
            {
                RequiredUpdateView = true;
                _postponeShowActiveSheet = showActiveSheet;
                return;
            }
            // Reset before the redraw so a later end of postponement does not repeat this work.
            RequiredUpdateView = false;
            RequireUpdateLayout = false;
            _postponeShowActiveSheet = false;

            bool attached = false, isFocused = false;
            // Without keepEditingControl the editing state is dropped, unless a modeless window is
            // open, in which case it is left as it is.
            if (!keepEditingControl)
            {
                if (ModelessWindow == null)
                {
                    ClearEditingVariables();
                }
            }
            else if (WorkingWorksheet != WorkbookInternal.ActiveSheet
                && EditingControl != null && EditingControl.Parent != null)
            {
                // Focus is read before detaching, because removing the editor from the visual tree
                // can move focus away from it.
                isFocused = EditingControl.IsFocused;
                var parent = EditingControl.Parent;
                if (parent != this)
                {
                    // The editor belongs to a pane's editing layer; it is detached there so
                    // ClearControls below does not discard it, and attached marks that it must be
                    // re-added.
                    var pane = (SpreadsheetPane)GetPane(EditingPaneRow, EditingPaneColumn);
                    var viewport = pane.Viewport;
                    if (parent == viewport.EditingLayer)
                    {
                        viewport.EditingLayer.DetachEditingControl(EditingControl);
                        attached = true;
                    }
                }
            }

            // Dropping the cached layout makes the next measure pass rebuild it from the current
            // workbook state.
            _spreadLayout = null;

            if(showActiveSheet)
            {
                // When the active sheet must be shown, FirstSheet is recomputed from the active
                // tab's index so the tab strip scrolls that tab into view.
                InvalidateNewDataRowSelection();

                if (_tabStrip != null)
                {
                    var index = _tabStrip.GetSheetTabIndex(this.ActiveSheet);
                    this.WorkbookInternal.FirstSheet = _tabStrip.CalucateFirstSheet(index);
                }
            }

            ClearControls();

            this.InvalidateMeasure();
            this.InvalidateVisual();

            // Only meaningful when a tab strip exists; without one there is no tab to bring into
            // view.
            _pendingShowActiveSheet = showActiveSheet && _tabStrip != null;
            // The rescued editor is hosted directly in this control's Children and regains focus
            // only if it had it before.
            if (attached)
            {
                Children.Add(EditingControl);
                if (isFocused)
                    EditingControl.Focus();
            }
        }

        /// <summary>
        /// Clears the formula range highlight in every viewport; the null-conditional skips
        /// viewports that have no FormulaSelectionLayer.
        /// </summary>
        internal void ClearFormulaSelectionLayer()
        {
            if (ControlsCreated)
            {
                for (var i = 0; i < RowViewportCount; i++)
                {
                    for (var j = 0; j < ColumnViewportCount; j++)
                    {
                        var pane = GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        viewport.GetLayer<FormulaSelectionLayer>()?.ClearFormulaSelectionControl();
                    }
                }
            }
        }

        /// <summary>
        /// Removes preview shapes from the shapes layer of every row and column viewport.
        /// </summary>
        internal void ClearPreviewShapes()
        {
            if (ControlsCreated)
            {
                for (var i = 0; i < RowViewportCount; i++)
                {
                    for (var j = 0; j < ColumnViewportCount; j++)
                    {
                        var pane = GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        viewport.ShapesLayer.ClearPreviewShapes();
                    }
                }
            }
        }

        /// <summary>
        /// Iterates the _panes array by its own dimensions rather than the viewport counts; the
        /// array is read once into a local so a replacement during the loop does not mix two
        /// arrays. tooltipOnly is passed through to the view engine unchanged.
        /// </summary>
        internal void RefreshDataValidationLayer(bool tooltipOnly = false)
        {
            if (ControlsCreated)
            {
                var panes = _panes;
                if (panes != null)
                {
                    var view = ViewEngine;
                    int columns = panes.GetLength(1);
                    for (int i = 0, pc = panes.GetLength(0); i < pc; i++)
                    {
                        for (int j = 0; j < columns; j++)
                        {
                            view.RefreshDataValidationLayer(panes[i, j], tooltipOnly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// includeMeasure true invalidates measure, which leads to a new arrange as well; false
        /// only calls the layer's own InvalidateArrange(true), which is cheaper when sizes have not
        /// changed.
        /// </summary>
        internal void InvalidateFormulaSelectionLayer(bool includeMeasure = true)
        {
            if (ControlsCreated)
            {
                for (var i = 0; i < RowViewportCount; i++)
                {
                    for (var j = 0; j < ColumnViewportCount; j++)
                    {
                        var pane = GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        if (includeMeasure)
                        {
                            (viewport.GetLayer<FormulaSelectionLayer>() as UIElement)?.InvalidateMeasure();
                        }
                        else
                        {
                            viewport.GetLayer<FormulaSelectionLayer>()?.InvalidateArrange(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped while painting so the table resize handles are not invalidated in the middle of
        /// a render pass.
        /// </summary>
        internal void InvalidateTableResizer()
        {
            if (!_painting && ControlsCreated)
            {
                for (var i = 0; i < RowViewportCount; i++)
                {
                    for (var j = 0; j < ColumnViewportCount; j++)
                    {
                        var pane = GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        (viewport.TableLayer as UIElement)?.InvalidateMeasure();
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the formula bar's text from the current cell; does nothing when no formula bar
        /// is attached.
        /// </summary>
        internal void InvalidateFormulaBar()
        {
            this.FormulaBar?.UpdateCellText();
        }

        /// <summary>
        /// Discards the tab strip's child controls and repaints it; ignored while painting or when
        /// there is no tab strip.
        /// </summary>
        internal void InvalidateTabtrip()
        {
            if (!_painting && _tabStrip != null)
            {
                this._tabStrip.ClearControl();
                this._tabStrip.InvalidateVisual();
            }
        }

        /// <summary>
        /// Returns true when there is no active sheet; otherwise the answer comes from the active
        /// pane reported by the sheet's layout manager.
        /// </summary>
        internal bool IsPreventCancellingAction()
        {
            var worksheet = this.WorkbookInternal.ActiveSheet;
            if (worksheet == null)
            {
                return true;
            }

            worksheet.LayoutManager.GetActivePane(out var row, out var column);
            var pane = GetPane(row, column);
            return pane.IsPreventCancellingAction();
        }
        #endregion

        /// <summary>
        /// A negative sheetIndex passes a null worksheet, so the Printer decides which sheets to
        /// print; any other index is cast to Worksheet from the workbook's Sheets.
        /// </summary>
        public void Print(int sheetIndex = -1, PrintSettings printSettings = null, bool showDialog = false)
        {
            var printer = new Printer(this);
            printer.Print(sheetIndex < 0 ? null : (Worksheet)this.WorkbookInternal.Sheets[sheetIndex], printSettings, showDialog);
        }

        /// <summary>
        /// Same sheet selection as Print, but returns a paginator source instead of sending output
        /// to a printer.
        /// </summary>
        public IDocumentPaginatorSource PrintToDocument(int sheetIndex = -1, PrintSettings printSettings = null)
        {
            var printer = new Printer(this);
            return printer.PrintToDocument(sheetIndex < 0 ? null : (Worksheet)this.WorkbookInternal.Sheets[sheetIndex], printSettings);
        }

        #region Internal Method : Show tooltip
        /// <summary>
        /// Shows, updates or closes the single shared tooltip. An empty message closes it only when
        /// the type matches the current one, so one source cannot close another source's tooltip.
        /// NaN coordinates are replaced with the mouse position relative to this control.
        /// </summary>
        internal void ShowTooltip(string title, string message, TooltipType type, double x = double.NaN, double y = double.NaN)
        {
            if (ViewMode == ViewMode.Print)
                return;

            // A pending chart-element tooltip is cancelled first, and its Tag is cleared so a
            // stale tick cannot show old text.
            if (_tooltipTimer != null)
            {
                _tooltipTimer.Stop();
                _tooltipTimer.Tag = null;
            }

            var tooltip = this._tooltip;
            if (string.IsNullOrEmpty(message))
            {
                // Example: the current tooltip is of type ChartElement and this call passes an
                // empty message with type Others; the types differ, so the tooltip stays open.
                if (type == this._tooltipType && tooltip != null)
                {
                    tooltip.IsOpen = false;
                    _tooltip = null;
                }
            }
            else
            {
                System.Windows.Controls.StackPanel content;
                TextBlock texBlockTitle, textBlockContent;
                if (tooltip == null)
                {
                    // The content is a StackPanel whose child 0 is the bold title and child 1 the
                    // message; the reuse branch and TooltipTimer_Tick index into exactly this
                    // order.
                    tooltip = new EnhancedToolTip();
                    tooltip.PlacementTarget = this;
                    tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;

                    this._tooltip = tooltip;

                    content = new System.Windows.Controls.StackPanel();
                    texBlockTitle = new TextBlock();
                    texBlockTitle.FontWeight = FontWeights.Bold;
                    content.Children.Add(texBlockTitle);
                    textBlockContent = new TextBlock();
                    content.Children.Add(textBlockContent);
                    tooltip.Content = content;

                    var skin = _spreadSkin;
                    tooltip.Background = skin.ToolTipBackground;
                    tooltip.Foreground = skin.ToolTipForeground;
                }
                else
                {
                    content = (System.Windows.Controls.StackPanel)tooltip.Content;
                    texBlockTitle = (TextBlock)content.Children[0];
                    textBlockContent = (TextBlock)content.Children[1];
                }

                textBlockContent.Text = message;
                if (string.IsNullOrEmpty(title))
                {
                    texBlockTitle.Visibility = Visibility.Collapsed;
                }
                else
                {
                    texBlockTitle.Visibility = Visibility.Visible;
                    texBlockTitle.Text = title;
                }

                // Each missing coordinate falls back to the mouse position separately, so passing
                // only x still takes y from the mouse.
                if (double.IsNaN(x))
                {
                    var p = Mouse.GetPosition(this);
                    x = p.X;
                    if (double.IsNaN(y))
                        y = p.Y;
                }
                else if (double.IsNaN(y))
                {
                    var p = Mouse.GetPosition(this);
                    y = p.Y;
                }

                // Chart-element tooltips are not opened here: after pending dispatcher work the
                // arguments are stored in the timer's Tag and the timer starts, and the tick
                // applies them later. _tooltipType is therefore set by the tick, not by this call.
                if (type == TooltipType.ChartElement)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.TooltipTimer.Tag = new TooltipEventArgs()
                        {
                            ToolTip = tooltip,
                            Type = type,
                            Text = message,
                            HorizontalOffset = x,
                            VerticalOffset = y
                        };
                        this.TooltipTimer.Start();
                    }), DispatcherPriority.Normal);
                    return;
                }
                else
                {
                    tooltip.HorizontalOffset = x;
                    tooltip.VerticalOffset = y;
                    // Positioning runs on the dispatcher and applies only if no later call has
                    // replaced _tooltip. Offsets below zero become 0; an offset beyond the
                    // control's size becomes size minus the tooltip's desired size, e.g.
                    // ActualHeight 400, y 420, desired height 30 gives 370.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (tooltip == this._tooltip)
                        {
                            if (tooltip.VerticalOffset < 0)
                            {
                                tooltip.VerticalOffset = 0;
                            }
                            else if (tooltip.VerticalOffset > this.ActualHeight)
                            {
                                tooltip.VerticalOffset = this.ActualHeight - tooltip.DesiredSize.Height;
                            }

                            if (tooltip.HorizontalOffset < 0)
                            {
                                tooltip.HorizontalOffset = 0;
                            }
                            else if (tooltip.HorizontalOffset > this.ActualWidth)
                            {
                                tooltip.HorizontalOffset = this.ActualWidth - tooltip.DesiredSize.Width;
                            }
                            tooltip.IsOpen = true;
                        }
                    }), DispatcherPriority.Normal);
                }

                _tooltipType = type;
            }
        }

        /// <summary>
        /// Fires once per start because it stops the timer first. It applies the parked arguments
        /// only if the tooltip they refer to is still current, updates the message text but not the
        /// title, records the type and clamps the offsets like ShowTooltip.
        /// </summary>
        private void TooltipTimer_Tick(object sender, EventArgs e)
        {
            this.TooltipTimer.Stop();
            var args = (TooltipEventArgs)TooltipTimer.Tag;
            if (_tooltip == args.ToolTip)
            {
                _tooltip.HorizontalOffset = args.HorizontalOffset;
                _tooltip.VerticalOffset = args.VerticalOffset;
                var content = (System.Windows.Controls.StackPanel)_tooltip.Content;
                var textBolckContent = (TextBlock)content.Children[1];
                textBolckContent.Text = args.Text;
                _tooltipType = args.Type;

                if (_tooltip.VerticalOffset < 0)
                {
                    _tooltip.VerticalOffset = 0;
                }
                else if (_tooltip.VerticalOffset > this.ActualHeight)
                {
                    _tooltip.VerticalOffset = this.ActualHeight - _tooltip.DesiredSize.Height;
                }

                if (_tooltip.HorizontalOffset < 0)
                {
                    _tooltip.HorizontalOffset = 0;
                }
                else if (_tooltip.HorizontalOffset > this.ActualWidth)
                {
                    _tooltip.HorizontalOffset = this.ActualWidth - _tooltip.DesiredSize.Width;
                }
                _tooltip.IsOpen = true;
            }
        }
        #endregion

        #region Internal Method: OnContextMenu
        /// <summary>
        /// Opens a context menu at a position relative to this control. With no menu given and a
        /// ContextMenu set, a pivot table at the active cell gets a generated pivot menu instead;
        /// the last argument is true when the pivot cell is outside the data body area.
        /// </summary>
        internal void OnContextMenu(Point position, ContextMenu contextMenu = null)
        {
            if (contextMenu == null)
            {
                if (this.ContextMenu != null)
                {
                    var range = this.ActiveSheet.ActiveCell;
                    var pivotTable = range.PivotTable;
                    if (pivotTable != null)
                    {
                        contextMenu = PivotTable.PivotTableContextMenu.GeneratePivotTableContextMenu(this, pivotTable, range.PivotItem, range.PivotCell.PivotCellType != GrapeCity.Spreadsheet.API.PivotTables.PivotCellType.DataBodyArea);
                    }
                    else
                    {
                        contextMenu = this.ContextMenu;
                    }
                }
            }

            if (contextMenu != null)
            {
                var type = typeof(ContextMenuEventArgs);
                // ContextMenuEventArgs has no public constructor, so an instance is created
                // through reflection; the arguments are the source, an opening flag (true here,
                // false in ContextMenu_Closed) and the coordinates.
                var args = (ContextMenuEventArgs)type.Assembly.CreateInstance(type.FullName, false, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[]
                {
                    this,
                    true,
                    position.X,
                    position.Y
                }, null, null);
                if (args != null)
                {
                    // The flag is set only around RaiseEvent so OnContextMenuOpening lets this
                    // opening event through instead of marking it handled.
                    _manualHandlingContextMenu = true;
                    this.RaiseEvent(args);
                    _manualHandlingContextMenu = false;
                }

                FocusManager.SetFocusedElement(contextMenu, contextMenu);
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                contextMenu.VerticalOffset = position.Y;
                contextMenu.HorizontalOffset = position.X;
                // Paired with the unsubscribe in ContextMenu_Closed, so a reused menu does not
                // collect one extra handler each time it opens.
                contextMenu.Closed += ContextMenu_Closed;
                // Closes the shared tooltip when its type is Others and stops any pending chart
                // tooltip, so neither stays visible under the menu.
                ShowTooltip(null, null, TooltipType.Others);
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Detaches itself from the closed menu, raises the matching closing ContextMenuEventArgs
        /// built through reflection, then sends a synthetic mouse move.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var args = (ContextMenu)sender;
            args.Closed -= ContextMenu_Closed;

            var type = typeof(ContextMenuEventArgs);
            var closeArgs = (ContextMenuEventArgs)type.Assembly.CreateInstance(type.FullName, false, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[]
                {
                    this,
                    false
                }, null, null);
            if (closeArgs != null)
            {
                this.RaiseEvent(closeArgs);
            }

            SimulateMouseMoveForTopElement();
        }

        /// <summary>
        /// Hit-tests the current mouse position and raises MouseMove on the element found there
        /// with a zero timestamp, so that element can react as if the pointer had moved; nothing is
        /// raised when no element is hit.
        /// </summary>
        private void SimulateMouseMoveForTopElement()
        {
            var pos = Mouse.GetPosition(this);
            var element = this.InputHitTest(pos);
            if (element != null)
            {
                var arg = new MouseEventArgs(Mouse.PrimaryDevice, 0)
                {
                    RoutedEvent = UIElement.MouseMoveEvent,
                    Source = element,
                    Handled = false
                };
                element.RaiseEvent(arg);
            }
        }

        /// <summary>
        /// Marks every automatic context-menu request as handled, so WPF opens no menu on its own,
        /// except for scroll bars and the events raised by OnContextMenu.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (!_manualHandlingContextMenu && !(e.Source is SpreadScrollBar))
            {
                e.Handled = true;
            }
        }
        #endregion
        #region Internal Method: Tooltip for dragging

        /// <summary>
        /// Builds the reference text for a dragged range and shows it; no tooltip is shown when
        /// range.Row equals int.MaxValue - 1.
        /// </summary>
        internal void ShowDraggingTooltip(Reference range, ExpandDirection direction)
        {
            var worksheet = this.ActiveSheet;
            if (range.Row != int.MaxValue - 1)
            {
                CalcEngine.RangeReference reference;
                // A range spanning all columns becomes a rows-only reference with column -1; e.g.
                // rows 2 to 4 across every column gives RangeReference(2, -1, Relative, 4, -1,
                // Relative). A range spanning all rows becomes a columns-only reference with row
                // -1.
                if (range.Column == 0 && range.Column2 == worksheet.ColumnCount - 1 && range.RowCount > 0)
                {
                    reference = new CalcEngine.RangeReference(range.Row, -1, CalcEngine.CellRelation.Relative, range.Row2, -1, CalcEngine.CellRelation.Relative);
                }
                else if (range.Row == 0 && range.Row2 == worksheet.RowCount - 1)
                {
                    reference = new CalcEngine.RangeReference(-1, range.Column, CalcEngine.CellRelation.Absolute, -1, range.Column2, CalcEngine.CellRelation.Absolute);
                }
                else
                {
                    reference = new CalcEngine.RangeReference(range.Row, range.Column, CalcEngine.CellRelation.Full, range.Row2, range.Column2, CalcEngine.CellRelation.Full);
                }

                var isA1Reference = this.WorkbookInternal.WorkbookSet.CalculationEngine.ReferenceStyle == ReferenceStyle.A1;
                string text;
                // In R1C1 style the reference is shifted by the negated active cell, so it is
                // written relative to that cell; with active cell (5, 3) the shift is (-5, -3),
                // and a negative row or column index shifts by 0 instead.
                if (!isA1Reference)
                {
                    var view = worksheet.View;
                    view.GetActiveCell(out var row, out var column);
                    reference = reference.ToContextWithoutReorder(row >= 0 ? -row : 0, column >= 0 ? -column : 0);
                }
                text = isA1Reference ? CalcFormulaEngine.UnparseA1Reference(reference) : CalcFormulaEngine.UnparseR1C1Reference(reference);
                ShowDraggingTooltip(text, direction, Rect.Empty, false);
            }
        }

        /// <summary>
        /// Places the dragging tooltip beside anchorRect, or beside a 1x1 rectangle at the mouse
        /// when anchorRect is empty. The expansion direction sets one axis with a 16-pixel gap;
        /// unless skipUpdateOppositeDirection is set, the other axis follows the mouse.
        /// </summary>
        internal void ShowDraggingTooltip(string text, ExpandDirection direction, Rect anchorRect, bool skipUpdateOppositeDirection)
        {
            var tooltip = this._draggingTooltip;
            if (tooltip == null)
            {
                // Created once and reused; StaysOpen false lets it close when the user clicks
                // elsewhere.
                tooltip = new EnhancedToolTip();
                tooltip.HasDropShadow = true;
                tooltip.StaysOpen = false;
                this._draggingTooltip = tooltip;
            }

            tooltip.Content = text;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            var point = Mouse.GetPosition(this);
            if (anchorRect.IsEmpty)
            {
                anchorRect = new Rect(point, new Size(1, 1));
            }

            switch (direction)
            {
                case ExpandDirection.Up:
                    // Up and Left subtract the tooltip's actual size so it ends 16 pixels before
                    // the anchor: anchor top 100 and height 20 give VerticalOffset 64. Any
                    // direction other than Up, Left or Right is handled like Down.
                    tooltip.VerticalOffset = anchorRect.Top - 16 - tooltip.ActualHeight;
                    break;

                case ExpandDirection.Left:
                    tooltip.HorizontalOffset = anchorRect.Left - 16 - tooltip.ActualWidth;
                    break;

                case ExpandDirection.Right:
                    tooltip.HorizontalOffset = anchorRect.Right + 16;
                    break;

                default:
                    tooltip.VerticalOffset = anchorRect.Bottom + 16;
                    break;
            }

            if (!skipUpdateOppositeDirection)
            {
                // For vertical drags the horizontal offset is chosen by where the mouse is: left
                // of the anchor puts the tooltip on its left, right of it on its right, and inside
                // it at the mouse X; horizontal drags do the same with Y.
                if (direction == ExpandDirection.Down || direction == ExpandDirection.Up)
                {
                    if (point.X < anchorRect.Left)
                    {
                        tooltip.HorizontalOffset = anchorRect.Left - 16 - tooltip.ActualWidth;
                    }
                    else if (point.X > anchorRect.Right)
                    {
                        tooltip.HorizontalOffset = anchorRect.Right + 16;
                    }
                    else
                    {
                        tooltip.HorizontalOffset = point.X;
                    }
                }
                else
                {
                    if (point.Y < anchorRect.Top)
                    {
                        tooltip.VerticalOffset = anchorRect.Top - 16 - tooltip.ActualHeight;
                    }
                    else if (point.Y > anchorRect.Bottom)
                    {
                        tooltip.VerticalOffset = anchorRect.Bottom + 16;
                    }
                    else
                    {
                        tooltip.VerticalOffset = point.Y;
                    }
                }
            }

            // PlacementTarget is set again on each open because HideDraggingTooltip clears it.
            if (!tooltip.IsOpen)
            {
                tooltip.PlacementTarget = this;
                tooltip.IsOpen = true;
            }
        }

        /// <summary>
        /// Closes the dragging tooltip and releases its placement target, keeping the instance for
        /// the next drag.
        /// </summary>
        internal void HideDraggingTooltip()
        {
            if (_draggingTooltip != null)
            {
                _draggingTooltip.IsOpen = false;
                _draggingTooltip.PlacementTarget = null;
            }
        }

        internal bool IsDragToolTipVisible
        {
            get { return _draggingTooltip != null && _draggingTooltip.IsOpen; }
        }

        #endregion

        /// <summary>
        /// An explicitly set Cursor wins; otherwise the spreadsheet's ExcelSelection cursor is
        /// used.
        /// </summary>
        internal Cursor GetDefaultCursor()
        {
            return this.Cursor ?? SpreadCursors.GetCursor(SpreadCursorType.ExcelSelection);
        }

        /// <summary>
        /// The interface entry point always takes the transparent-highlight path
        /// (ignoreTransparentHighlight false).
        /// </summary>
        void IBackgroundHoverManager.Highlight(IBackgroundHoverSupport backgroundHover)
        {
            Highlight(backgroundHover);
        }
        /// <summary>
        /// Switches the hover target; nothing happens when the target is unchanged or there is no
        /// active sheet. The previous target and any transparent cell highlight are cleared first.
        /// A new target suspends hover painting in every pane and may highlight the cell background
        /// under the mouse; null resumes hover painting.
        /// </summary>
        internal void Highlight(IBackgroundHoverSupport backgroundHover, bool ignoreTransparentHighlight = false)
        {
            if (ActiveSheet != null)
            {
                var layout = ActiveSheet.LayoutManager;
                if (_backgroundHoverSupport != backgroundHover)
                {
                    if (_backgroundHoverSupport != null)
                    {
                        _backgroundHoverSupport.Clear();
                        if (_transparentHighlight != null)
                        {
                            _transparentHighlight.ClearInternal();
                        }
                    }

                    _backgroundHoverSupport = backgroundHover;
                    if (backgroundHover != null)
                    {
                        for (int i = 0, vc = layout.GetVerticalPaneCount(); i < vc; i++)
                        {
                            for (int j = 0, hc = layout.GetHorizontalPaneCount(); j < hc; j++)
                            {
                                var pane = ((SpreadsheetPane)GetPane(i, j)).Viewport;
                                var hoverLayer = pane.HoverCellLayer;
                                if (hoverLayer != null)
                                {
                                    hoverLayer.SuspendPaintHover = true;
                                    hoverLayer.ClearHoverCell();
                                }
                                var renderSize = pane.RenderSize;
                                var point = Mouse.GetPosition(pane);
                                // Only a pane whose Row is not -2, containing the mouse past its
                                // offsets and not auto-scrolling, looks for a cell background to
                                // highlight.
                                if (!ignoreTransparentHighlight && pane.Row != -2
                                    && point.X >= pane.PaneOffsetX && point.X <= renderSize.Width
                                    && point.Y >= pane.PaneOffsetY && point.Y <= renderSize.Height
                                    && !pane.Spread.AutoScrollManager.IsAutoScrolling)
                                {
                                    pane.GetCellLocation(point, out var row, out var column);

                                    // When the target is a Visual, the cell under it is mapped to
                                    // a view reference. A merged cell highlights its background
                                    // and stops; a cell equal to the pane cell at the mouse falls
                                    // through; any other result clears the transparent highlight
                                    // and stops.
                                    var renderTarget = backgroundHover as Visual;
                                    if (renderTarget != null)
                                    {
                                        var cellID = GetCell(renderTarget, point, out var cellX, out var cellY);
                                        var viewReference = Reference.Empty;
                                        if (LayoutData.ConvertModelReferenceToViewReference(new Reference(cellID.Row, cellID.Column, cellID.Row, cellID.Column), out viewReference))
                                        {
                                            if (pane.TryGetMergedCell(viewReference.Row, viewReference.Column, true, ref viewReference))
                                            {
                                                _transparentHighlight = pane.MergedCellsContentLayer.FindCellBackgroundHoverSupport(viewReference.Row, viewReference.Column);
                                                if (_transparentHighlight == null)
                                                {
                                                    // Each break leaves only the inner column loop, so
                                                    // the remaining pane rows are still visited and
                                                    // their hover layers still suspended.
                                                    break;
                                                }

                                                _transparentHighlight.HighlightInternal();
                                                break;
                                            }
                                            else if (cellID.Row == row && cellID.Column == column)
                                            {
                                                /* leave out*/
                                            }
                                            else
                                            {
                                                _transparentHighlight = null;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            _transparentHighlight = null;
                                            break;
                                        }
                                    }

                                    var mergedCell = Reference.Empty;
                                    CellBackground highlight;
                                    // A merged cell is looked up in the merged-cells layer by its
                                    // anchor cell; other cells come from the normal cells layer at
                                    // the mouse's row and column.
                                    if (pane.TryGetMergedCell(row, column, true, ref mergedCell))
                                    {
                                        highlight = pane.MergedCellsContentLayer.FindCellBackgroundHoverSupport(mergedCell.Row, mergedCell.Column);
                                    }
                                    else
                                    {
                                        highlight = pane.CellsContentLayer.FindCellBackgroundHoverSupport(row, column);
                                    }

                                    if (highlight != null)
                                    {
                                        _transparentHighlight = highlight;
                                        _transparentHighlight.HighlightInternal();
                                        break;
                                    }
                                }
                            }
                        }

                        // The new target draws its own highlight after the per-pane work, whether
                        // or not a cell background was found.
                        backgroundHover.Highlight();
                    }
                    else
                    {
                        for (int i = 0, vc = layout.GetVerticalPaneCount(); i < vc; i++)
                        {
                            for (int j = 0, hc = layout.GetHorizontalPaneCount(); j < hc; j++)
                            {
                                var pane = ((SpreadsheetPane)GetPane(i, j)).Viewport;
                                var hoverLayer = pane.HoverCellLayer;
                                if (hoverLayer != null)
                                {
                                    hoverLayer.SuspendPaintHover = false;
                                    // Hover painting resumes, and the hover cell is redrawn at the
                                    // current mouse position in each pane.
                                    hoverLayer.UpdateHoverCell(Mouse.GetPosition(pane), true);
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Drag fill

        /// <summary>
        /// Fills the shared DragFillingData object with the sheet, ranges, fill type and pane
        /// indices, publishes it as DragFillData and redraws that viewport's contextual layer so
        /// the fill options button appears.
        /// </summary>
        internal void ShowDragFillButton(Worksheet worksheet, Reference sourceRange, Reference targetRange, AutoFillType autoFillType, Viewport viewport)
        {
            var optionData = this.DragFillingData;
            optionData.Worksheet = worksheet;
            optionData.SourceRange = sourceRange;
            optionData.TargetRange = targetRange;
            optionData.FillType = autoFillType;
            optionData.PaneRow = viewport.PaneRow;
            optionData.PaneColumn = viewport.PaneColumn;

            DragFillData = optionData;
            viewport.ContextualLayer.Refresh();
        }

        /// <summary>
        /// DragFillData is cleared before the redraw so the contextual layer no longer finds the
        /// button data. The stored pane is redrawn only when controls exist and the stored
        /// worksheet is still the active sheet, since the pane row and column were recorded for
        /// that sheet's layout.
        /// </summary>
        internal void HideDragFillButton()
        {
            var optionData = this.DragFillData;
            if (optionData != null)
            {
                this.DragFillData = null;
                if (this.ControlsCreated && optionData.Worksheet == this.ActiveSheet)
                {
                    var viewport = ((SpreadsheetPane)GetPane(optionData.PaneRow, optionData.PaneColumn)).Viewport;
                    viewport.ContextualLayer.Refresh();
                }
            }
        }
        #endregion
    }
}
