/*
 * Drives auto-scrolling on a timer that ticks every 100 ms while the user drags past a viewport
 * edge. Start stores the viewport, the ConsumerInfo and a callback, then starts the timer. On each
 * tick, TimerTick finds the scrollable pane and reads the mouse position relative to it. It
 * decides per axis whether more columns or rows lie beyond that edge, writes signed step counts
 * into the shared ConsumerInfo and invokes the callback. When neither axis can move, it calls
 * Stop, which only halts the timer and keeps the stored state.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet;

#nullable disable
internal sealed class AutoScrollManager
{
  /// <summary>
  /// Timer period in milliseconds.
  /// </summary>
  private const int AUTO_SCROLL_INTERVAL = 100;
  private BelnoRex _spread;
  private DispatcherTimer _timer;
  private ConsumerInfo _consummerInfo;
  private Viewport _viewport;
  private Action<ConsumerInfo> _onAutoScrolled;
  /// <summary>
  /// Set for the whole of a tick so that a second tick, or an immediate trigger, returns at once
  /// instead of running over the same ConsumerInfo.
  /// </summary>
  private bool _isProcessing;

  public AutoScrollManager(BelnoRex spread)
  {
    this._spread = spread;
    this._timer = new DispatcherTimer();
    this._timer.Interval = new TimeSpan(0, 0, 0, 0, AUTO_SCROLL_INTERVAL);
    this._timer.Tick += new EventHandler(this.TimerTick);
  }

  public bool IsAutoScrolling => this._timer.IsEnabled;

  /// <summary>
  /// Does nothing while the timer already runs, so the first caller's viewport, info and callback
  /// stay in use until Stop. With triggerImmediately, one tick runs synchronously right after the
  /// timer starts.
  /// </summary>
  public void Start(Viewport viewport, ConsumerInfo info, Action<ConsumerInfo> onAutoScrolled, bool triggerImmediately = false)
  {
    DispatcherTimer timer = this._timer;
    if (timer.IsEnabled)
      return;
    this._viewport = viewport;
    this._consummerInfo = info;
    this._onAutoScrolled = onAutoScrolled;
    timer.Start();
    if (!triggerImmediately)
      return;
    this.TimerTick((object) null, (EventArgs) null);
  }

  private int CalculateAutoScrollingCount(double distance)
  {
    // One step per 5 pixels past the edge, rounded up and capped at 40, with the sign kept: 23
    // gives 5, and -250 gives -40.
    int autoScrollingCount = (int) Math.Min(40.0, Math.Ceiling(Math.Abs(distance) / 5.0));
    return distance >= 0.0 ? autoScrollingCount : -autoScrollingCount;
  }

  private void TimerTick(object sender, EventArgs e)
  {
    if (this._isProcessing)
      return;
    this._isProcessing = true;
    ConsumerInfo consummerInfo = this._consummerInfo;
    // A handled info skips all geometry checks and is forwarded as is, as long as either axis
    // allows auto-scrolling.
    if (consummerInfo.IsHandled)
    {
      if (consummerInfo.IsAllowAutoHorizontalScroll || consummerInfo.IsAllowAutoVerticalScroll)
        this._onAutoScrolled?.Invoke(consummerInfo);
      this._isProcessing = false;
      return;
    }
    Viewport viewport = this._viewport;
    Worksheet worksheet = viewport.Worksheet;
    // With frozen panes, the second pane on each axis is used when that axis has more than one
    // pane, otherwise the first.
    if (worksheet.View.FreezePanes)
    {
      int paneRow = worksheet.LayoutManager.GetVerticalPaneCount() > 1 ? 1 : 0;
      int paneColumn = worksheet.LayoutManager.GetHorizontalPaneCount() > 1 ? 1 : 0;
      viewport = ((SpreadsheetPane) viewport.Spread.GetPane(paneRow, paneColumn)).Viewport;
    }
    Point position = Mouse.GetPosition((IInputElement) viewport);
    int paneOffsetX = viewport.PaneOffsetX;
    int paneOffsetY = viewport.PaneOffsetY;
    // Mouse coordinates shifted into pane space. A negative value means the pointer is left of or
    // above the pane.
    double offsetX = position.X - (double) paneOffsetX;
    double offsetY = position.Y - (double) paneOffsetY;
    Size renderSize = ((UIElement) viewport).RenderSize;
    bool canScrollHorizontally = consummerInfo.IsAllowAutoHorizontalScroll;
    bool freezePanes = worksheet.View.FreezePanes;
    Size viewportSize = ((UIElement) viewport).RenderSize;
    if (canScrollHorizontally)
    {
      LayoutModel columnLayoutModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
      if (offsetX < 0.0)
      {
        // Scrolling back is allowed when hidden columns precede the first visible one and this
        // pane may scroll, or when the pane itself is offset.
        canScrollHorizontally = (viewport.Column > 0 && (viewport.PaneColumn == 0 || worksheet.View.Split && worksheet.View.SplitColumn > 0 || viewport.Column > columnLayoutModel.GetViewIndex(worksheet.View.SplitColumn))) || paneOffsetX > 0;
      }
      else if (offsetX >= renderSize.Width - (double) paneOffsetX)
      {
        double width = viewportSize.Width;
        bool columnsOverflow = false;
        if (freezePanes && viewport.PaneColumn == 1 || !freezePanes)
        {
          if (columnLayoutModel.GetSize(viewport.Column, viewport.Column2) > width)
            columnsOverflow = true;
        }
        // At the last column, scrolling continues only while the visible columns overflow the
        // width and the last column still does not fit.
        if (viewport.Column2 == columnLayoutModel.Count - 1)
          canScrollHorizontally = columnsOverflow && columnLayoutModel.GetSize(viewport.Column2) > width - columnLayoutModel.GetSize(viewport.Column, viewport.Column2);
        else
          canScrollHorizontally = viewport.Column2 < columnLayoutModel.Count - 1;
      }
      else
        canScrollHorizontally = false;
    }
    bool alloHorizonScroll = canScrollHorizontally;
    bool vertScroll = consummerInfo.IsAllowAutoVerticalScroll;
    if (vertScroll)
    {
      LayoutModel rowLayoutModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
      if (offsetY < 0.0)
      {
        // Same rule as the horizontal check, applied to rows.
        vertScroll = (viewport.Row > 0 && (viewport.PaneRow == 0 || worksheet.View.Split && worksheet.View.SplitRow > 0 || viewport.Row > rowLayoutModel.GetViewIndex(worksheet.View.SplitRow))) || paneOffsetY > 0;
      }
      else if (offsetY >= renderSize.Height - (double) paneOffsetY)
      {
        double height = viewportSize.Height;
        bool rowsOverflow = false;
        // When a new row is shown, rowsOverflow stays false, so the last-row case cannot keep
        // scrolling.
        if (!viewport.ShowNewRow)
        {
          if (freezePanes && viewport.PaneRow == 1 || !freezePanes)
          {
            if (rowLayoutModel.GetSize(viewport.Row, viewport.Row2) > height)
              rowsOverflow = true;
          }
        }
        if (viewport.Row2 == rowLayoutModel.Count - 1)
          vertScroll = rowsOverflow && rowLayoutModel.GetSize(viewport.Row2) > height - rowLayoutModel.GetSize(viewport.Row, viewport.Row2);
        else
          vertScroll = viewport.Row2 < rowLayoutModel.Count - 1;
      }
      else
        vertScroll = false;
    }
    // If neither axis can move, the timer stops. A later Start is needed to resume.
    bool shouldScroll = alloHorizonScroll | vertScroll;
    if (shouldScroll)
    {
      // Distance past the far edge: width 500, offset 20, mouse X 540 gives offsetX 520, edge 480,
      // distance 40, so 8 columns.
      consummerInfo.IncreaseColumns = alloHorizonScroll ? this.CalculateAutoScrollingCount(offsetX < 0.0 ? offsetX : offsetX - ((double) renderSize.Width - (double) viewport.PaneOffsetX)) : 0;
      consummerInfo.IncreaseRows = vertScroll ? this.CalculateAutoScrollingCount(offsetY < 0.0 ? offsetY : offsetY - ((double) renderSize.Height - (double) viewport.PaneOffsetY)) : 0;
      // Zero steps on both axes, which happens when the pointer is exactly on the edge, skips the
      // callback.
      if (consummerInfo.IncreaseColumns != 0 || consummerInfo.IncreaseRows != 0)
        this._onAutoScrolled?.Invoke(consummerInfo);
    }
    else
      this.Stop();
    this._isProcessing = false;
  }

  /// <summary>
  /// Leaves the stored viewport, info and callback in place; the next Start replaces them.
  /// </summary>
  public void Stop()
  {
    DispatcherTimer timer = this._timer;
    if (timer != null && timer.IsEnabled)
      timer.Stop();
  }
}
