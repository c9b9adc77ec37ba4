/*
 * Connects a workbook to the control, exposes custom formula functions, wraps many dependency
 * properties, maps visual elements or points to worksheet cells, and builds and loads the control.
 * Several enum and bool setters clear the local value when given their default instead of storing
 * it. OnWorkbookPropertyChanged then copies each change into a private field or into the workbook,
 * and redraws when the property's metadata says AffectsRender. Selection and active-cell brushes
 * are cached as CellData in _selectionCellData and _activeCellData; the change handler resets
 * these caches. Every public GetCell overload ends in the internal GetCell, which tries
 * visual-tree presenters first and position hit-testing second.
 */
#pragma warning disable CS0067 // 事件从未使用
#pragma warning disable CS0108 // 成员遮蔽继承成员；缺少关键字 new
#pragma warning disable CS0109 // 成员在包含类型中没有任何被遮蔽的成员
#pragma warning disable CS0114 // 成员隐藏继承的成员；缺少关键字 override
#pragma warning disable CS0169 // 字段从未使用
#pragma warning disable CS0649 // 永远不会对字段赋值
#pragma warning disable CS1570 // XML 注释在此位置无效
#nullable disable


using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

using GrapeCity.Wpf.SpreadSheet.Controls;
using System.Linq;
using System.Windows.Shapes;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls.Layout;
using GrapeCity.Wpf.SpreadSheet.Resources;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.Tables;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.Comments;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.CondFormats;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.Exceptions;
using GrapeCity.Wpf.SpreadSheet.Views;
using System.Runtime.CompilerServices;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.Shapes;
using GrapeCity.Wpf.SpreadSheet.Utility;
using System.Windows.Threading;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.PrintAdapter;

using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.Dialogs;

using ClipboardPasteType = GrapeCity.Wpf.SpreadSheet.UI.Commands.ClipboardPasteType;
using ProtoTypes = GrapeCity.Wpf.SpreadSheet.CellType.PrototypeTypes;
using GrapeCity.Wpf.SpreadSheet.PasswordChar;
using GrapeCity.Wpf.SpreadSheet.FormulaAutoComplete;
using GrapeCity.Wpf.SpreadSheet.Dialogs.Internal;
using System.IO;
using Path = System.Windows.Shapes.Path;
using System.Windows.Input.Manipulations;
using GrapeCity.Common;
using GrapeCity.Spreadsheet.UI;
using System.Diagnostics.CodeAnalysis;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.FormulaCommands;
using GrapeCity.Wpf.SpreadSheet.UI.Commands.SparkName;
using GrapeCity.Wpf.SpreadSheet.UI.WpfCommands;
using GrapeCity.CalcEngine;
using CellReference = GrapeCity.Spreadsheet.CellReference;
using Reference = GrapeCity.Spreadsheet.Reference;

namespace GrapeCity.Wpf.SpreadSheet;

#region docs
/// <summary>
/// Represents a control that supports the editing of multiple sheets like Excel, as well as read/write features in formats like Excel, CSV, and SJS.
/// </summary>
#endregion
public partial class BelnoRex : Control, GenericAdorner<ResizingLine>.IAdornerLayout,
  IBackgroundHoverManager
{
    #region 内部字段

    /// <summary>
    /// Switching workbooks moves the single _functionResolver from the old workbook's FormulaEngine
    /// to the new one, so custom functions follow the current workbook. Assigning null when a
    /// workbook is attached invalidates the view and detaches the resolver. Assigning null when no
    /// workbook is attached does nothing.
    /// </summary>
    internal WpfWorkbook WorkbookInternal
    {
        get { return _workbook; }
        set
        {
            // 切换Workbook

            if (value != null)
            {
                // The new workbook gets this control as its Spread before the resolver is moved
                // and the theme is refreshed.
                value.Spread = this;

                // The null-conditional call covers the first assignment, when no workbook exists
                // yet. Reassigning the same workbook removes the resolver and then adds it back,
                // so it stays registered once.
                _workbook?.FormulaEngine.RemoveResolver(_functionResolver);
                _workbook = value;
                _workbook.FormulaEngine.AddResolver(_functionResolver);

                // This runs only after _workbook points to the new value, so the theme update sees
                // the new workbook.
                UpdateThemeSettings();
            }
            else
            {
                if (_workbook != null)
                {
                    // Invalidate runs while _workbook still refers to the outgoing workbook,
                    // before it is detached and cleared.
                    this.Invalidate(false, false);
                    _workbook.FormulaEngine.RemoveResolver(_functionResolver);
                    _workbook = null;
                }
            }
        }
    }
    #endregion

    #region 自定义函数
    /// <summary>
    /// These five methods forward to _functionResolver. The resolver is created once in the
    /// constructor and re-registered on each workbook switch, so added functions remain available
    /// after WorkbookInternal changes.
    /// </summary>
    public void AddCustomFunction(Function function)
    {
        this._functionResolver.AddFunction(function);
    }
    public void RemoveCustomFunction(string name)
    {
        this._functionResolver.RemoveFunction(name);
    }
    public void ClearCustomFunctions()
    {
        this._functionResolver.ClearFunctions();
    }
    public Function GetCustomFunction(string name)
    {
        return this._functionResolver.GetFunction(name);
    }
    public IEnumerator<Function> GetCustomFunctionEnumerator()
    {
        return this._functionResolver.GetFunctionEnumerator();
    }
    #endregion

    #region Spread

    /// <summary>
    /// WorkbookInternal is dereferenced without a null check, so callers need a workbook attached.
    /// </summary>
    internal Worksheet ActiveSheet => WorkbookInternal.ActiveSheet;

    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public SharedObjects SharedObjects
    {
        get
        {
            return _sharedObjects;
        }
        set
        {
            _sharedObjects = value;

            // Every assignment reruns UpdateThemeSettings. The constructor assigns through this
            // setter before InitializeWorkbook runs.
            UpdateThemeSettings();
        }
    }

    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public ViewMode ViewMode
    {
        get { return _viewMode; }
        set
        {
            _viewMode = value;
            // Print mode turns hit testing off. Moving to another mode does not set
            // IsHitTestVisible back.
            if (value == ViewMode.Print)
            {
                IsHitTestVisible = false;
            }
        }
    }

    /// <summary>
    /// The value is stored inverted in the workbook's CompatibleFeatures.CellOverflow. Setting true
    /// stores false, and reading returns true when CellOverflow is false or no workbook exists.
    /// With no workbook, the setter does nothing.
    /// </summary>
    public bool AllowCellOverflow
    {
        get
        {
            return (_workbook == null) || !_workbook.CompatibleFeatures.CellOverflow;
        }
        set
        {
            if (_workbook != null)
            {
                _workbook.CompatibleFeatures.CellOverflow = !value;
                if (ActiveSheet != null)
                {
                    // The whole active sheet, from (0,0) to (RowCount-1, ColumnCount-1), is
                    // invalidated under the CellOverflow category so overflow drawing is
                    // recomputed.
                    Invalidate(ActiveSheet, 0, 0, ActiveSheet.RowCount - 1, ActiveSheet.ColumnCount - 1,
                      true, GrapeCity.Spreadsheet.UI.ActionCategory.CellOverflow);
                }
            }
        }
    }

    /// <summary>
    /// tabstrip编辑功能
    /// </summary>
    public bool TabStripEditable { get; set; }

    /// <summary>
    /// A plain field wrapper; the DefaultValue attribute is metadata only and does not set
    /// showScrollTip.
    /// </summary>
    [DefaultValue(ShowScrollTip.None)]
    internal ShowScrollTip ShowScrollTip
    {
        get
        {
            return showScrollTip;
        }
        set
        {
            showScrollTip = value;
        }
    }

    [Bindable(true)]
    [Category("Appearance")]
    public Brush SelectionBackground
    {
        get { return (Brush)GetValue(SelectionBackground_Property); }
        set { SetValue(SelectionBackground_Property, value); }
    }

    [Bindable(true)]
    [Category("Appearance")]
    public SelectionStyle SelectionStyle
    {
        get { return (SelectionStyle)GetValue(SelectionStyle_Property); }
        set { SetValue(SelectionStyle_Property, value); }
    }

    /// <summary>
    /// Returns a CellData only for the Color and Both styles; other styles return null. The
    /// CellData overrides the background with ActiveCellBackground or SelectionBackground and is
    /// built lazily, then cached. A null brush is cached as the CellData.Empty sentinel so the
    /// lookup is not repeated. For example, with ActiveCellBackground null, the first call stores
    /// Empty and returns null, and later calls return null from the cache.
    /// OnWorkbookPropertyChanged clears the caches when the style or either brush changes.
    /// </summary>
    internal CellData GetSelectionData(bool activeCell)
    {
        switch (_selectionStyle)
        {
            case SelectionStyle.Color:
            case SelectionStyle.Both:
                CellData data;
                if (activeCell)
                {
                    data = _activeCellData;
                    if (data == null)
                    {
                        Brush brush = this.ActiveCellBackground;
                        if (brush == null)
                        {
                            data = CellData.Empty;
                        }
                        else
                        {
                            data = new CellData();
                            data.OverrideBackground = brush;
                        }
                        _activeCellData = data;
                    }
                }
                else
                {
                    data = _selectionCellData;
                    if (data == null)
                    {
                        Brush brush = this.SelectionBackground;
                        if (brush == null)
                        {
                            data = CellData.Empty;
                        }
                        else
                        {
                            data = new CellData();
                            data.OverrideBackground = brush;
                        }
                        _selectionCellData = data;
                    }
                }
                // The Empty sentinel is turned back into null, so callers never receive
                // CellData.Empty.
                return object.ReferenceEquals(data, CellData.Empty) ? null : data;
            default:
                return null;
        }
    }

    /// <summary>
    /// Assigning Default clears the local value rather than storing it. The change handler maps a
    /// null new value to Default for _mergedCellSelectionPolicy.
    /// </summary>
    [Bindable(true)]
    [Category("Behavior")]
    public MergedCellSelectionPolicy MergedCellSelectionPolicy
    {
        get { return (MergedCellSelectionPolicy)GetValue(MergedCellSelectionPolicy_Property); }
        set
        {
            if (value == MergedCellSelectionPolicy.Default)
            {
                this.ClearValue(MergedCellSelectionPolicy_Property);
            }
            else
            {
                SetValue(MergedCellSelectionPolicy_Property, value);
            }
        }
    }

    [Bindable(true)]
    [Category("Behavior")]
    public DragDropMode DragDropMode
    {
        // Same pattern as above: Range is the cleared state, and the change handler maps null to
        // Range for _dragDropMode.
        get { return (DragDropMode)GetValue(DragDropMode_Property); }
        set
        {
            if (value == DragDropMode.Range)
            {
                this.ClearValue(DragDropMode_Property);
            }
            else
            {
                SetValue(DragDropMode_Property, value);
            }
        }
    }

    [Bindable(true)]
    [Category("Behavior")]
    public AutoFitMode AutoFitMode
    {
        // Assigning All clears the local value, and the change handler maps null to All for
        // _autoFitMode.
        get { return (AutoFitMode)GetValue(AutoFitMode_Property); }
        set
        {
            if (value == AutoFitMode.All)
            {
                this.ClearValue(AutoFitMode_Property);
            }
            else
            {
                SetValue(AutoFitMode_Property, value);
            }
        }
    }

    [Bindable(true)]
    [Category("Behavior")]
    public bool AllowDragFill
    {
        // This reverses the enum pattern: true is stored as a local value and false clears it. The
        // change handler treats anything that is not a true bool as false.
        get { return (bool)GetValue(AllowDragFill_Property); }
        set
        {
            if (value)
            {
                SetValue(AllowDragFill_Property, true);
            }
            else
            {
                this.ClearValue(AllowDragFill_Property);
            }
        }
    }

    [Bindable(true)]
    [Category("Behavior")]
    public bool AllowUserZoom
    {
        // True is stored locally and false clears it. The change handler maps null to false for
        // _allowUserZoom.
        get { return (bool)GetValue(AllowUserZoom_Property); }
        set
        {
            if (value)
            {
                SetValue(AllowUserZoom_Property, true);
            }
            else
            {
                this.ClearValue(AllowUserZoom_Property);
            }
        }
    }

    [Bindable(true)]
    [Category("Appearance")]
    public Brush ActiveCellBackground
    {
        get { return (Brush)GetValue(ActiveCellBackground_Property); }
        set { SetValue(ActiveCellBackground_Property, value); }
    }

    [Bindable(true)]
    [Category("Appearance")]
    public Brush HoverCellBackground
    {
        get { return (Brush)GetValue(HoverCellBackground_Property); }
        set { SetValue(HoverCellBackground_Property, value); }
    }

    [Bindable(true)]
    [Category("Appearance")]
    public DataTemplate DataValidationTemplate
    {
        get { return (DataTemplate)GetValue(DataValidationTemplate_Property); }
        set { SetValue(DataValidationTemplate_Property, value); }
    }

    [Bindable(true)]
    [Category("Appearance")]
    public DataValidationStyle DataValidationStyle
    {
        get { return (DataValidationStyle)GetValue(DataValidationStyle_Property); }
        set { SetValue(DataValidationStyle_Property, value); }
    }

    [Category("Scroll")]
    public HorizontalScrollMode HorizontalScrollMode
    {
        // Assigning Default clears the local value instead of storing it.
        get { return (HorizontalScrollMode)GetValue(HorizontalScrollMode_Property); }
        set
        {
            if (value == HorizontalScrollMode.Default)
            {
                this.ClearValue(HorizontalScrollMode_Property);
            }
            else
            {
                SetValue(HorizontalScrollMode_Property, value);
            }
        }
    }

    [Category("Scroll")]
    public VerticalScrollMode VerticalScrollMode
    {
        // Assigning Default clears the local value instead of storing it.
        get { return (VerticalScrollMode)GetValue(VerticalScrollMode_Property); }
        set
        {
            if (value == VerticalScrollMode.Default)
            {
                this.ClearValue(VerticalScrollMode_Property);
            }
            else
            {
                SetValue(VerticalScrollMode_Property, value);
            }
        }
    }

    [Category("Scroll")]
    public int VerticalScrollBarSmallChange
    {
        // A value equal to SCROLLBAR_OFFSET_SMALL_CHANGE clears the local value; any other value
        // is stored.
        get { return (int)GetValue(VerticalScrollBarSmallChange_Property); }
        set
        {
            if (value == SCROLLBAR_OFFSET_SMALL_CHANGE)
            {
                this.ClearValue(VerticalScrollBarSmallChange_Property);
            }
            else
            {
                SetValue(VerticalScrollBarSmallChange_Property, value);
            }
        }
    }

    [Category("Scroll")]
    public int HorizontalScrollBarSmallChange
    {
        // A value equal to SCROLLBAR_OFFSET_SMALL_CHANGE clears the local value; any other value
        // is stored.
        get { return (int)GetValue(HorizontalScrollBarSmallChange_Property); }
        set
        {
            if (value == SCROLLBAR_OFFSET_SMALL_CHANGE)
            {
                this.ClearValue(HorizontalScrollBarSmallChange_Property);
            }
            else
            {
                SetValue(HorizontalScrollBarSmallChange_Property, value);
            }
        }
    }

    private static void OnDataValidationTemplateChanged(DependencyObject spread, DependencyPropertyChangedEventArgs e)
    {
        ((BelnoRex)spread).RefreshDataValidationLayer(false);
    }

    /// <summary>
    /// Shared change handler that dispatches on e.Property. The three Show* properties are
    /// forwarded to the workbook, and a null new value counts as true. If no workbook is attached,
    /// the change is not forwarded here. Enum and bool properties are mirrored into private fields
    /// that the rest of the control reads. After dispatch, any property whose metadata has
    /// AffectsRender triggers a full invalidate.
    /// </summary>
    static void OnWorkbookPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var spread = (BelnoRex)d;
        var property = e.Property;

        if (property == ShowHorizontalScroll_Property)
        {
            if (spread._workbook != null)
            {
                spread._workbook.ShowHorizontalScroll = e.NewValue == null || (bool)e.NewValue;
            }
        }
        else if (property == ShowVerticalScroll_Property)
        {
            if (spread._workbook != null)
            {
                spread._workbook.ShowVerticalScroll = e.NewValue == null || (bool)e.NewValue;
            }
        }
        else if (property == ShowSheetTabs_Property)
        {
            if (spread._workbook != null)
            {
                spread._workbook.ShowSheetTabs = e.NewValue == null || (bool)e.NewValue;
            }
        }
        else if (property == MergedCellSelectionPolicy_Property)
        {
            spread._mergedCellSelectionPolicy = e.NewValue == null
                ? MergedCellSelectionPolicy.Default
                : (MergedCellSelectionPolicy)e.NewValue;
        }
        else if (property == DragDropMode_Property)
        {
            spread._dragDropMode = e.NewValue == null
                ? DragDropMode.Range
                : (DragDropMode)e.NewValue;
        }
        else if (property == AutoFitMode_Property)
        {
            spread._autoFitMode = e.NewValue == null
                ? AutoFitMode.All
                : (AutoFitMode)e.NewValue;
        }
        else if (property == SelectionStyle_Property)
        {
            spread._selectionStyle = e.NewValue == null
                ? SelectionStyle.Renderer
                : (SelectionStyle)e.NewValue;
            // A style change discards both cached CellData objects so the next GetSelectionData
            // call rebuilds them.
            spread._selectionCellData = null;
            spread._activeCellData = null;
        }
        else if (property == SelectionBackground_Property)
        {
            // Only the selection cache depends on SelectionBackground, so only that cache is
            // reset.
            spread._selectionCellData = null;
        }
        else if (property == ActiveCellBackground_Property)
        {
            spread._activeCellData = null;
        }
        else if (property == AllowUserZoom_Property)
        {
            spread._allowUserZoom = e.NewValue != null && (bool)e.NewValue;
        }
        else if (property == FocusCellMode_Property)
        {
            // These two casts have no null handling, unlike the enum cases above.
            spread._focusCellMode = (FocusCellMode)e.NewValue;
        }
        else if (property == FocusCellColor_Property)
        {
            spread._focusCellColor = (GrapeCity.Core.SchemeColor)e.NewValue;
        }
        else if (property == AllowDragFill_Property)
        {
            // The pattern match makes a null or non-bool value false.
            spread._allowDragFill  = e.NewValue is bool bv && bv;
        }

        // Only metadata of type FrameworkPropertyMetadata with AffectsRender set causes a redraw.
        // Other properties just update their mirrors.
        if (e.Property.GetMetadata(spread) is FrameworkPropertyMetadata md && md.AffectsRender)
        {
            spread.Invalidate(false, false);
        }
    }
    #endregion

    #region Panes & Panels
    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [Browsable(false)]
    public Dialogs.FormatCellsTabs FormatCellsRecentTab { get; internal set; }

    /// <summary>
    /// Created in the constructor with this control as both visual and logical parent. It holds the
    /// PaneContainer, and the visual and logical child overrides read from it.
    /// </summary>
    private UIElementCollection Children { get; set; }
    #endregion

    #region Visual Children
    /// <summary>
    /// Children is assigned in the constructor, so these overrides depend on construction having
    /// completed.
    /// </summary>
    protected override int VisualChildrenCount
    {
        get { return Children.Count; }
    }

    protected override IEnumerator LogicalChildren
    {
        get
        {
            return this.Children.GetEnumerator();
        }
    }

    /// <summary>
    /// Created lazily on first read. Setting null makes the next read create a fresh SpreadSkin.
    /// </summary>
    internal SpreadSkin SpreadSkin
    {
        get
        {
            if (_spreadSkin == null)
            {
                _spreadSkin = new SpreadSkin();
            }
            return _spreadSkin;
        }
        set
        {
            _spreadSkin = value;
        }
    }

    protected override Visual GetVisualChild(int index)
    {
        return Children[index];
    }
    #endregion

    #region Methods
    /// <summary>
    /// 根据UI元素获取行列信息数据(for Design only)
    /// </summary>
    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public CellLocation GetCell(Visual element, out int paneRow, out int paneColumn)
    {
        // A NaN position means the internal GetCell can resolve the cell only from presenters in
        // the visual tree. The sheet type then selects the area: a normal worksheet maps to
        // Worksheet, and a SubWorksheet maps to RowHeader or ColumnHeader by its SubType.
        WorksheetReference value = this.GetCell(element,
          new Point(double.NaN, double.NaN),
          Views.Spreadsheet.ViewportType.Cell, true,
          out paneRow, out paneColumn);
        // When nothing is found, the default WorksheetReference has a null Worksheet, so the
        // result is CellLocation.Empty.
        var sheet = (GrapeCity.Spreadsheet.Worksheet)value.Worksheet;
        if (sheet != null)
        {
            var range = value.Range;
            switch (sheet.Type)
            {
                case WorksheetType.Worksheet:
                    return new CellLocation(SpreadsheetAreas.Worksheet, range.Row, range.Column);
                case WorksheetType.SubWorksheet:
                    return new CellLocation(
                      (((GrapeCity.Spreadsheet.Worksheet)(SubWorksheet)sheet).SubType ==
                        WorksheetSubType.RowHeader)
                          ? SpreadsheetAreas.RowHeader
                          : SpreadsheetAreas.ColumnHeader,
                      range.Row, range.Column);
            }
        }
        return CellLocation.Empty;
    }

    /// <summary>
    /// 根据UI元素坐标（Cell区域）获取行列信息数据(for Design only)
    /// </summary>
    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public CellReference GetCell(Visual element, Point position, out int paneRow, out int paneColumn)
    {
        // Only the top-left row and column of the resolved range are kept, and CellReference.Empty
        // is returned when no worksheet was found.
        var value = GetCell(element, position,
          Views.Spreadsheet.ViewportType.Cell, true,
          out paneRow, out paneColumn);
        return value.Worksheet != null
          ? new CellReference(value.Range.Row, value.Range.Column)
          : CellReference.Empty;
    }

    /// <summary>
    /// 根据鼠标事件数据，获取行列信息数据(for Design only)
    /// </summary>
    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public WorksheetReference GetCell(Visual element, System.Windows.Input.MouseEventArgs e,
      bool includeAutoMergedCells, out int paneRow, out int paneColumn)
    {
        // The mouse position is taken relative to the nearest Viewport ancestor. Without one, the
        // position is NaN and only the presenter path can succeed.
        var viewport = TreeHelper.FindVisualParrent<Viewport>(element);
        Point position = viewport != null ? e.GetPosition(viewport) : new Point(double.NaN, double.NaN);
        return GetCell(element, position, Views.Spreadsheet.ViewportType.Cell, includeAutoMergedCells,
          out paneRow, out paneColumn);
    }

    /// <summary>
    /// 根据UI元素坐标信息获取行列信息数据(for Design only)
    /// </summary>
    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public WorksheetReference GetCell(Visual element, Point position, bool includeAutoMergedCells,
      out int paneRow, out int paneColumn)
    {
        return GetCell(element, position, Views.Spreadsheet.ViewportType.Cell, includeAutoMergedCells,
          out paneRow, out paneColumn);
    }

    /// <summary>
    /// Resolves an element or point to a worksheet range in three steps. First, if the element sits
    /// in an indexed presenter inside a RowControlPresenter, the presenter indices are mapped
    /// through the layout models. Second, if there is no row presenter, it climbs to a
    /// MergedCellsContentLayer and returns that merged range. Third, if the position has a real X,
    /// it hit-tests the viewport and snaps the result to any merged cell. Otherwise both pane
    /// outputs are -1 and the reference is default.
    /// </summary>
    internal WorksheetReference GetCell(Visual element, Point position,
      ViewportType viewportType, bool includeAutoMergedCells,
      out int paneRow, out int paneColumn)
    {
        var ip = TreeHelper.FindVisualParrent<IIndexedControlPresenter>(element);
        if ((ip != null) && (!(ip is RowControlPresenter)))
        {
            RowControlPresenter rp = TreeHelper.FindVisualParrent<RowControlPresenter>((Visual)ip);
            if (rp != null)
            {
                Viewport viewport = rp.Viewport;
                if (viewport != null)
                {
                    // The caller's viewportType is replaced by the owning viewport's type, so
                    // index mapping uses that viewport's layout models.
                    viewportType = viewport.ViewportType;

                    var layout = LayoutData;
                    int column = layout.GetColumnLayoutModel(viewportType).GetModelIndex(ip.Index);
                    int row = layout.GetRowLayoutModel(viewportType).GetModelIndex(rp.Index);

                    paneRow = viewport.PaneRow;
                    paneColumn = viewport.PaneColumn;
                    // A model row index of int.MaxValue - 1 is reported to callers as row -1.
                    if (row == int.MaxValue - 1)
                    {
                        row = -1;
                    }
                    return new WorksheetReference(viewport.Worksheet, new Reference(row, column, row, column));
                }
            }
            else
            {
                DependencyObject target;

                // Climbs through nested IndexedControlPresenter parents; ip ends at the outermost
                // one, and target at its first parent that is not one.
                while ((target = VisualTreeHelper.GetParent((DependencyObject)ip))
                        is GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.IndexedControlPresenter parent)
                {
                    ip = parent;
                }
                if (target is MergedCellsContentLayer ml)
                {
                    Viewport viewport = ml.Viewport;
                    paneRow = viewport.PaneRow;
                    paneColumn = viewport.PaneColumn;

                    var mc = viewport.GetModelMergedCell(ip.Index, includeAutoMergedCells);
                    // An empty merged cell falls through to the position-based path below, which
                    // assigns the pane outputs again.
                    if (!mc.IsEmpty())
                    {
                        return new WorksheetReference(viewport.Worksheet, mc);
                    }

                }
            }
        }
        if (!double.IsNaN(position.X))
        {
            var viewport = TreeHelper.FindVisualParrent<Viewport>(element);
            if (viewport != null)
            {
                var layout = LayoutData;
                var vm = layout.GetColumnLayoutModel(viewportType);
                // FindIndex searches from the viewport's first column. A negative result is kept
                // as is and not mapped to a model index.
                int column = vm.FindIndex(viewport.Column, position.X, false);
                if (column >= 0)
                {
                    column = vm.GetModelIndex(column);
                }
                var hm = layout.GetRowLayoutModel(viewportType);
                int row = hm.FindIndex(viewport.Row, position.Y, false);
                if (row >= 0)
                {
                    // When the viewport shows a new row and the hit equals the row count, the row
                    // is reported as -1 instead of being mapped.
                    if (viewport.ShowNewRow && row == hm.Count)
                    {
                        row = -1;
                    }
                    else
                    {
                        row = hm.GetModelIndex(row);
                    }
                }

                Worksheet worksheet = viewport.Worksheet;
                // A hit inside a merged cell is snapped to the merged cell's top-left row and
                // column.
                if (worksheet.LayoutManager.FindMergedCell(row, column, out Reference mc))
                {
                    row = mc.Row;
                    column = mc.Column;

                    WorksheetView sheetView = worksheet.View;
                    // With frozen panes, the pane is chosen by comparing the snapped row and
                    // column to the split. Example: with SplitRow 3 and a merged cell starting at
                    // row 1, paneRow becomes 1 and row becomes 3 if the row axis visibility
                    // reports rows 0 to 2 as filled; otherwise paneRow is 0 and row stays 1.
                    // Columns follow the same rule with SplitColumn.
                    if (sheetView.FreezePanes)
                    {
                        int spliteRow = sheetView.SplitRow;
                        if (spliteRow > 0)
                        {
                            if (row < spliteRow)
                            {
                                if (worksheet.LayoutManager.GetRowAxisVisibility().IsFilled(0, spliteRow - 1))
                                {
                                    paneRow = 1;
                                    row = spliteRow;
                                }
                                else
                                {
                                    paneRow = 0;
                                }
                            }
                            else
                            {
                                paneRow = 1;
                            }
                        }
                        else
                        {
                            paneRow = 0;
                        }

                        int splitColumn = sheetView.SplitColumn;
                        if (splitColumn > 0)
                        {
                            if (column < splitColumn)
                            {
                                if (worksheet.LayoutManager.GetColumnAxisVisibility().IsFilled(0, splitColumn - 1))
                                {
                                    paneColumn = 1;
                                    column = splitColumn;
                                }
                                else
                                {
                                    paneColumn = 0;
                                }
                            }
                            else
                            {
                                paneColumn = 1;
                            }
                        }
                        else
                        {
                            paneColumn = 0;
                        }
                    }
                    else
                    {
                        // Without frozen panes, the pane indices come straight from the viewport
                        // that was hit.
                        paneRow = viewport.PaneRow;
                        paneColumn = viewport.PaneColumn;
                    }
                }
                else
                {
                    paneRow = viewport.PaneRow;
                    paneColumn = viewport.PaneColumn;
                }

                return new WorksheetReference(worksheet, new Reference(row, column, row, column));
            }
        }
        // Neither path matched, so both pane outputs are -1 and the returned reference has a null
        // Worksheet.
        paneRow = paneColumn = -1;
        return default;
    }

    [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void GetCellLocation(Point position, out int row, out int column)
    {
        // The active pane is cast to SpreadsheetPane, and its viewport converts the point.
        SpreadsheetPane pane = this.GetActivePane() as SpreadsheetPane;
        pane.Viewport.GetCellLocation(position, out row, out column);
    }
    #endregion

    #region 构造与加载
    /// <summary>
    /// The order matters. The command manager and input bindings come first. Children is created
    /// holding the PaneContainer, and SharedObjects is assigned through its setter, which also
    /// updates the theme. _functionResolver is created before InitializeWorkbook, because any
    /// workbook assigned through WorkbookInternal passes this resolver to AddResolver. Defaults,
    /// scroll command bindings, the formula selection feature and the Loaded and Unloaded handlers
    /// follow, and InitDefaultProperties runs last.
    /// </summary>
    public BelnoRex()
    {
        SpreadLicenseProvider.ValidateLicense(this, typeof(BelnoRex));
        ClipToBounds = true;
        UseLayoutRounding = true;
        _spreadCommandManager = new UI.Commands.SpreadCommandManager(this);
        _spreadCommandManager.InitializeNormalInputBinding();
        var children = new UIElementCollection(this, this);
        Children = children;
        children.Add(_paneContainer = new PaneContainer(this));
        this.SharedObjects = new SharedObjects(this, true);
        _dpiX = double.NaN;
        _functionResolver = new FunctionResolver();
        InitializeWorkbook();
        ViewEngine = SpreadsheetViewEngine.Instance;
        VerticalScrollable = true;
        HorizontalScrollable = true;
        // The private mirrors start at the same values their setters treat as the cleared default,
        // Range and All.
        _dragDropMode = DragDropMode.Range;
        _autoFitMode = AutoFitMode.All;
        // Scroll and thumb-drag-finished commands routed to this control are handled by these two
        // handlers.
        CommandBindings.Add(new CommandBinding(SpreadsheetCommands.Scroll, HandleScrollExecuted));
        CommandBindings.Add(new CommandBinding(SpreadsheetCommands.ThumbDraggingFinished, HandleThumbDraggingFinished));
        _formulaSelectionFeature = new FormulaSelectionFeature(this);
        FocusVisualStyle = null;
        AddHandler(LoadedEvent, new RoutedEventHandler(OnLoaded));
        AddHandler(UnloadedEvent, new RoutedEventHandler(OnUnLoaded));
        TableResizingRange = GrapeCity.Spreadsheet.Reference.Empty;
        InitDefaultProperties();
    }

    /// <summary>
    /// Created on first use with a 100 ms interval. Tick is subscribed only when the timer is
    /// created, so it is attached once.
    /// </summary>
    private DispatcherTimer TooltipTimer
    {
        get
        {
            if (_tooltipTimer == null)
            {
                _tooltipTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };
                _tooltipTimer.Tick += TooltipTimer_Tick;
            }
            return _tooltipTimer;
        }
    }

    /// <summary>
    /// Closes any open tooltip when the control unloads.
    /// </summary>
    private void OnUnLoaded(object sender, RoutedEventArgs e)
    {
        RemoveHandler(LoadedEvent, new RoutedEventHandler(OnUnLoaded));
        var tooltip = _tooltip;
        if (tooltip != null)
        {
            tooltip.IsOpen = false;
        }
    }

    /// <summary>
    /// Removes this handler first; delegate equality by target and method makes the removal match.
    /// It then loads names, makes sure a visible sheet exists, resets XAML objects outside the
    /// designer, and watches the host window's deactivation.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        RemoveHandler(LoadedEvent, new RoutedEventHandler(OnLoaded));
        if (_names != null)
        {
            _names.Load();
        }

        if (_sheets != null)
        {
            var sheets = WorkbookInternal.Sheets;
            int count = sheets.Count;
            bool hasVisibleSheet = false;
            for (int i = 0; i < count; i++)
            {
                if (sheets[i].Visible == SheetVisibility.Visible)
                {
                    hasVisibleSheet = true;
                    break;
                }
            }
            // If every sheet is hidden, sheet 0 is made visible. For example, three hidden sheets
            // leave sheet 0 visible. With no sheets, nothing changes.
            if (!hasVisibleSheet && count > 0)
            {
                sheets[0].Visible = SheetVisibility.Visible;
            }
        }

        // ResetXamlObjects is skipped in the designer.
        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            ResetXamlObjects();
        }

        Window window = Window.GetWindow(this);
        if (window != null)
        {
            // The window is found at load time; if the control is not in a Window, deactivation is
            // not tracked.
            window.Deactivated += Window_Deactivated;
        }
    }

    /// <summary>
    /// Stops interactions that depend on the window keeping focus, and only after controls exist. A
    /// running shapes action in the active pane is cancelled. A cell-range drag is ended by hiding
    /// the dragging border in every pane viewport and the dragging tooltip. ProcessingAction is
    /// then set to None, the pane's processing consumer is cancelled, and DraggingBorderInfo is
    /// cleared.
    /// </summary>
    private void Window_Deactivated(object sender, EventArgs e)
    {
        if (ControlsCreated)
        {
            Worksheet sheet = ActiveSheet;
            // The active pane row and column come from the sheet's layout manager and index
            // _panes, which is assumed to hold a SpreadsheetPane there.
            sheet.LayoutManager.GetActivePane(out int activePaneRow, out int activePaneColumn);
            var pane = _panes[activePaneRow, activePaneColumn] as SpreadsheetPane;
            ShapesLayer shapesLayer = pane.Viewport.ShapesLayer;
            if (shapesLayer != null && shapesLayer.IsProcessing)
            {
                shapesLayer.CancelAction();
            }

            if (this.ProcessingAction == ProcessingAction.DragCellRange)
            {
                for (int row = 0; row < RowViewportCount; row++)
                {
                    for (int column = 0; column < ColumnViewportCount; column++)
                    {
                        ((SelectionLayer)((SpreadsheetPane)_panes[row, column]).Viewport.SelectionLayer).HideDraggingBorder();
                        HideDraggingTooltip();
                    }
                }
                this.ProcessingAction = ProcessingAction.None;
                pane.CancelProcessingConsumer();
                DraggingBorderInfo = null;
            }
        }
    }
    #endregion
}
