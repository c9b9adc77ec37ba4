/*
 * Holds the constants, WPF dependency properties, routed events and instance state of the BelnoRex
 * spreadsheet control, and registers the properties and events once in the static constructor.
 * Typed values for an extra row below the sheet's data are buffered in a RowData through
 * GetNewRowCellData and SetNewRowCellData. They are committed by AddNewRowToDataSource when
 * IsNewRowSelected turns false. The file also starts and stops the clipboard copy marquee,
 * coordinating with other workbooks in the same workbook set. It repaints selections and drag-drop
 * indicators by walking the active sheet's grid of panes through GetPane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Common;
using GrapeCity.Core;

namespace GrapeCity.Wpf.SpreadSheet
{
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    [DisplayName("Spreadsheet")]
    public partial class BelnoRex : Control,
        Controls.GenericAdorner<Controls.ResizingLine>.IAdornerLayout, CellType.IBackgroundHoverManager
    {
        // Fields
        internal const int SCROLLBAR_OFFSET_SMALL_CHANGE = 16;
        internal const int TRIGGER_ACTION_MOUSE_DELTA = 3;
        internal const int SPLITTER_SIZE = 3;
        internal const int SPLIT_HANDLER_SIZE = 6;
        internal const int FROZENLINE_SIZE = 1;
        internal const int GRIDLINE_SIZE = 1;
        private const int MIN_WIDTH = 300;
        private const int MIN_HEIGHT = 200;

        internal const double TABSTRIPSPLITBOX_WIDTH = 6d;
        internal const double HorizontalScrollBarDefaultHeight = 18d;
        internal const double VerticalScrollBarDefaultWidth = 18d;
        internal const double HORIZONTALSPLITBOX_WIDTH = 6d;
        internal const double VERTICALSPLITBOX_HEIGHT = 6d;
        internal const double HORIZONTALSPLITBAR_WIDTH = 6d;
        internal const double VERTICALSPLITBAR_HEIGHT = 6d;
        private static readonly System.Windows.Size DefaultSize = new System.Windows.Size(500.0, 500.0);

        private const int SCROLLBAR_MARGIN = 3;
        private const int DEFAULT_ZOOM_PERCENT = 100;
        /// <summary>
        /// The hex literal is larger than int.MaxValue, so unchecked reinterprets its bits as a
        /// negative int. The value is passed to SchemeColor.CreateArgbColor as the default of
        /// FocusCellColor_Property.
        /// </summary>
        private const int FOCUS_COLOR_INIT_VALUE = unchecked((int)0x80C7EED8);

        /// <summary>
        /// Equals the default value registered for DragDropMode_Property in the static constructor.
        /// </summary>
        internal const DragDropMode DRAG_DROP_MODE = DragDropMode.Range;
        /// <summary>
        /// Every identifier below is assigned only in the static constructor. Separate instance
        /// fields such as _selectionStyle and _dragDropMode are what internal methods like
        /// IsCustomizedSelectionBackground read directly.
        /// </summary>
        internal static readonly System.Windows.DependencyProperty SelectionStyle_Property;

        private static readonly System.Windows.DependencyProperty SelectionBackground_Property;

        private static readonly System.Windows.DependencyProperty ActiveCellBackground_Property;

        private static readonly System.Windows.DependencyProperty HoverCellBackground_Property;

        private static readonly System.Windows.DependencyProperty DataValidationTemplate_Property;

        private static readonly System.Windows.DependencyProperty DataValidationStyle_Property;

        private static readonly System.Windows.DependencyProperty ShowHorizontalScroll_Property;

        private static readonly System.Windows.DependencyProperty ShowVerticalScroll_Property;

        private static readonly System.Windows.DependencyProperty ShowSheetTabs_Property;

        /// <summary>
        /// This property is registered under the name "MergeCellSelectionPolicy", so XAML bindings
        /// and styles must use that spelling rather than the field's.
        /// </summary>
        internal static readonly System.Windows.DependencyProperty MergedCellSelectionPolicy_Property;

        internal static readonly System.Windows.DependencyProperty DragDropMode_Property;

        internal static readonly System.Windows.DependencyProperty AutoFitMode_Property;

        internal static readonly System.Windows.DependencyProperty AllowUserZoom_Property;

        internal static readonly System.Windows.DependencyProperty AllowDragFill_Property;

        internal static readonly System.Windows.DependencyProperty HorizontalScrollMode_Property;

        internal static readonly System.Windows.DependencyProperty VerticalScrollMode_Property;

        /// <summary>
        /// Both small-change properties default to SCROLLBAR_OFFSET_SMALL_CHANGE, which is 16.
        /// </summary>
        internal static readonly System.Windows.DependencyProperty HorizontalScrollBarSmallChange_Property;

        internal static readonly System.Windows.DependencyProperty VerticalScrollBarSmallChange_Property;

        internal static readonly System.Windows.DependencyProperty FocusCellMode_Property;
        internal static readonly System.Windows.DependencyProperty FocusCellColor_Property;

        internal UI.Commands.SpreadCommandManager _spreadCommandManager;

        internal GrapeCity.CalcEngine.FunctionResolver _functionResolver;
        private Controls.SpreadScrollBar[] _horizontalScrollBars;

        internal Controls.SpreadScrollBar[] _verticalScrollBars;

        private Controls.Layout.PaneContainer _paneContainer;

        /// <summary>
        /// Indexed as [paneRow, paneColumn]. GetPane returns null for every index until this array
        /// is assigned.
        /// </summary>
        private Controls.Pane[,] _panes;

        private Controls.SplitBar[] _horizontalSplitViewers;

        private Controls.SplitBar[] _verticalSplitViewers;
        private System.Windows.Shapes.Line[] _bottomGridTopLines;
        private bool _pendingShowActiveSheet;
        internal UI.ClipboardMonitor _clipboardMonitor;
        private System.Windows.Size _measuredSize;
        private bool _suspendLayout;
        private bool _painting;

        private bool _postponeUpdateView;
        private bool _manualHandlingContextMenu;
        internal MergedCellSelectionPolicy _mergedCellSelectionPolicy;
        internal DragDropMode _dragDropMode;
        internal AutoFitMode _autoFitMode;
        private bool _allowUserZoom;
        private bool _allowDragFill;
        private ViewMode _viewMode;
        internal double _maxLayoutColumnWidth;

        // Data Source
        private SharedObjects _sharedObjects;
        /// <summary>
        /// Backing field of IsNewRowSelected. While it is true, IsDisplaySelection reports false.
        /// </summary>
        private bool _isNewRowSelected;

        internal int _newRowAnchorColumn;

        internal GrapeCity.Spreadsheet.Reference _newRowSelection;

        // ReSharper disable once InconsistentNaming
        private RowData _newRowData;

        // Formula Bar
        internal SelectionStyle _selectionStyle;
        private CellData _selectionCellData;
        private CellData _activeCellData;
        private GrapeCity.Spreadsheet.Worksheet _formulaBarWorksheet;
        private int _formulaBarRow;
        private int _formulaBarColumn;

        // Cell Editing
        private System.Windows.FrameworkElement _editingControl;
        internal bool isEditingError;
        internal string editErrorException;

        // ToolTip
        private System.Windows.Controls.ToolTip _tooltip;
        private TooltipType _tooltipType;
        private System.Windows.Controls.ToolTip _draggingTooltip;

        private UI.WpfWorkbook _workbook;
        private System.Uri _documentUri;
        private int _remainingMouseWheelDelta;
        /// <summary>
        /// Created on first access through FormulaChoosingRanges, so it stays null until something
        /// asks for it.
        /// </summary>
        private List<GrapeCity.Spreadsheet.Reference> _formulaSelectionChoosingRange;
        private CellType.IBackgroundHoverSupport _backgroundHoverSupport;
        private CellType.CellBackground _transparentHighlight;
        private System.Windows.Threading.DispatcherTimer _tooltipTimer;

        // Adapter
        internal Views.LayoutData _spreadLayout;
        private System.Windows.Shapes.Line _bottomGridTopLine;
        private System.Windows.Controls.StackPanel _bottomGridPanel;
        private System.Windows.Controls.Grid _bottomGrid;
        private TabStrip _tabStrip;
        private System.Windows.Controls.GridSplitter _tabStripGridSplitter;
        /// <summary>
        /// Created on first access through the AutoScrollManager property.
        /// </summary>
        private AutoScrollManager _autoScrollManager;

        private ProcessingAction _processingAction;
        private bool _postponeShowActiveSheet;

        internal bool? _formulaBarEnabled;
        private Views.Spreadsheet.FormulaSelectionFeature _formulaSelectionFeature;
        private ShowScrollTip showScrollTip;
        private SpreadSkin _spreadSkin;

        internal Views.Spreadsheet.DraggingBorderInfo DraggingBorderInfo
        {
            get; set;
        }

        // Events
        public static readonly System.Windows.RoutedEvent DataItemCreatedEvent;

        public static readonly System.Windows.RoutedEvent BeforeRightClickEvent;

        public static readonly System.Windows.RoutedEvent EnterCellEvent;

        public static readonly System.Windows.RoutedEvent LeaveCellEvent;

        private SheetInfoCollection _sheets;
        private CellStyleInfoCollection _styles;
        private NameInfoCollection _names;
        private double _dpiX;
        private FocusCellMode _focusCellMode;
        private SchemeColor _focusCellColor;

        /// <summary>
        /// Runs once, before the first use of the type. LoadRelatedAssemblies is called first, so
        /// the optional cell-type assembly can attach its extension hook before any instance
        /// exists.
        /// </summary>
        static BelnoRex()
        {
            LoadRelatedAssemblies();

            // AffectsRender makes WPF re-render the control when the value changes.
            // SubPropertiesDoNotAffectRender stops changes inside a freezable value, such as a
            // brush's colour, from doing so. OnWorkbookPropertyChanged then handles the new value.
            SelectionStyle_Property = System.Windows.DependencyProperty.Register("SelectionStyle", typeof(SelectionStyle), typeof(BelnoRex),
                new System.Windows.FrameworkPropertyMetadata(SelectionStyle.Renderer,
                    System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                    | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            SelectionBackground_Property =
                 System.Windows.DependencyProperty.Register("SelectionBackground", typeof(System.Windows.Media.Brush), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(null,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            ActiveCellBackground_Property =
                 System.Windows.DependencyProperty.Register("ActiveCellBackground", typeof(System.Windows.Media.Brush), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(null,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            // Unlike the selection and active-cell brushes, this one has no change callback, so
            // setting it only triggers a re-render.
            HoverCellBackground_Property =
                 System.Windows.DependencyProperty.Register("HoverCellBackground", typeof(System.Windows.Media.Brush), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(null,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            // Uses its own callback, OnDataValidationTemplateChanged, instead of the shared
            // OnWorkbookPropertyChanged.
            DataValidationTemplate_Property =
                DependencyProperty.Register("DataValidationTemplate",
                    typeof(System.Windows.DataTemplate), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata((System.Windows.DataTemplate)null,
                        FrameworkPropertyMetadataOptions.AffectsRender, OnDataValidationTemplateChanged));

            // Registered with no change callback, so a new style takes effect only through
            // rendering.
            DataValidationStyle_Property =
                 System.Windows.DependencyProperty.Register("DataValidationStyle", typeof(DataValidationStyle), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(DataValidationStyle.RedEllipse,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

            // The nullable default of null lets the control tell an unset value apart from an
            // explicit true or false. The same holds for the vertical-scroll and sheet-tab
            // properties.
            ShowHorizontalScroll_Property = System.Windows.DependencyProperty.Register("ShowHorizontalScroll", typeof(bool?), typeof(BelnoRex),
                new System.Windows.FrameworkPropertyMetadata((bool?)null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                    | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            ShowVerticalScroll_Property = System.Windows.DependencyProperty.Register("ShowVerticalScroll", typeof(bool?), typeof(BelnoRex),
                new System.Windows.FrameworkPropertyMetadata((bool?)null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                    | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            ShowSheetTabs_Property = System.Windows.DependencyProperty.Register("ShowSheetTabs", typeof(bool?), typeof(BelnoRex),
                new System.Windows.FrameworkPropertyMetadata((bool?)null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                    | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            MergedCellSelectionPolicy_Property =
                System.Windows.DependencyProperty.Register("MergeCellSelectionPolicy", typeof(MergedCellSelectionPolicy), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(MergedCellSelectionPolicy.Default,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            DragDropMode_Property =
                System.Windows.DependencyProperty.Register("DragDropMode", typeof(DragDropMode), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(DragDropMode.Range,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            AutoFitMode_Property =
                System.Windows.DependencyProperty.Register("AutoFitMode", typeof(AutoFitMode), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(AutoFitMode.All,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            // Registered with FrameworkPropertyMetadataOptions.None, so a change does not
            // invalidate rendering by itself. Only OnWorkbookPropertyChanged reacts to it.
            AllowUserZoom_Property =
                System.Windows.DependencyProperty.Register("AllowUserZoom", typeof(bool), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(false,
                        System.Windows.FrameworkPropertyMetadataOptions.None,
                        OnWorkbookPropertyChanged));

            FocusCellMode_Property =
                System.Windows.DependencyProperty.Register("FocusCellMode", typeof(FocusCellMode), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(FocusCellMode.None,
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));
            // Registered through nameof, so the property name always matches the CLR
            // FocusCellColor member.
            FocusCellColor_Property =
                System.Windows.DependencyProperty.Register(nameof(FocusCellColor), typeof(SchemeColor), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(SchemeColor.CreateArgbColor(FOCUS_COLOR_INIT_VALUE),
                        System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                        | System.Windows.FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender, OnWorkbookPropertyChanged));

            AllowDragFill_Property =
                DependencyProperty.Register("AllowDragFill",
                    typeof(bool), typeof(BelnoRex),
                    new System.Windows.FrameworkPropertyMetadata(false,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnWorkbookPropertyChanged));

            // The scroll-mode and small-change properties use plain PropertyMetadata. They have no
            // render flags and no change callback, so new values are seen only when other code
            // reads them.
            HorizontalScrollMode_Property =
                DependencyProperty.Register(
                    nameof(HorizontalScrollMode), typeof(HorizontalScrollMode), typeof(BelnoRex),
                    new PropertyMetadata(HorizontalScrollMode.Column));

            VerticalScrollMode_Property =
                DependencyProperty.Register(
                    nameof(VerticalScrollMode), typeof(VerticalScrollMode), typeof(BelnoRex),
                    new PropertyMetadata(VerticalScrollMode.Row));

            // Defaults to SCROLLBAR_OFFSET_SMALL_CHANGE, which is 16.
            HorizontalScrollBarSmallChange_Property =
                DependencyProperty.Register(nameof(HorizontalScrollBarSmallChange), typeof(int), typeof(BelnoRex),
                new PropertyMetadata(SCROLLBAR_OFFSET_SMALL_CHANGE));

            VerticalScrollBarSmallChange_Property =
                DependencyProperty.Register(
                    nameof(VerticalScrollBarSmallChange), typeof(int), typeof(BelnoRex),
                    new PropertyMetadata(SCROLLBAR_OFFSET_SMALL_CHANGE));

            DataItemCreatedEvent = EventManager.RegisterRoutedEvent("DataItemCreated", System.Windows.RoutingStrategy.Bubble,
                typeof(DataItemCreatedEventHandler), typeof(BelnoRex));

            BeforeRightClickEvent = EventManager.RegisterRoutedEvent("BeforeRightClick", System.Windows.RoutingStrategy.Bubble,
               typeof(BeforeRightClickEventHandler), typeof(BelnoRex));

            // EnterCell and LeaveCell use the generic EventHandler<T> delegate. DataItemCreated
            // and BeforeRightClick use dedicated delegate types.
            EnterCellEvent = EventManager.RegisterRoutedEvent("EnterCell", System.Windows.RoutingStrategy.Bubble,
               typeof(EventHandler<EnterCellEventArgs>), typeof(BelnoRex));
            LeaveCellEvent = EventManager.RegisterRoutedEvent("LeaveCell", System.Windows.RoutingStrategy.Bubble,
               typeof(EventHandler<LeaveCellEventArgs>), typeof(BelnoRex));

            // Tells WPF to look up the default theme style keyed by the BelnoRex type rather than
            // the one inherited from Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BelnoRex), new FrameworkPropertyMetadata(typeof(BelnoRex)));

            // The culture is read once, during type initialization, so changing CurrentCulture
            // later does not re-run this adjustment.
            if (System.Globalization.CultureInfo.CurrentCulture.LCID == 1041 /*ja-JP*/)
            {
                // MessageFontSize is given in device-independent units of 1/96 inch. Multiplying
                // by 72/96 converts it to points; for example, 12 becomes 9.
                Theme.SetDefaultFontSize(SystemFonts.MessageFontSize * 72 / 96);
            }
        }

        /// <summary>
        /// Asks ViewEngine on every access, passing null as the second argument. Whether the layout
        /// is created or reused is decided inside GetOrCreateLayoutData.
        /// </summary>
        internal Views.LayoutData LayoutData
        {
            get
            {
                return ViewEngine.GetOrCreateLayoutData(this, null);
            }
        }

        /// <summary>
        /// Loads the cell-type assembly by name, so there is no compile-time reference to it. It
        /// then invokes that assembly's static non-public AttachExtensionResolve with no arguments.
        /// </summary>
        private static void LoadRelatedAssemblies()
        {
            System.Reflection.Assembly asm = null;
            // Any load failure is swallowed and leaves asm null, so the control still initializes
            // when the assembly is absent.
            try
            {
                asm = System.Reflection.Assembly.Load("GrapeCity.Wpf.SpreadSheet.CellType");
            }
            catch
            {
            }

            // A missing type or method is skipped silently. An exception thrown by the invoked
            // method itself is not caught here and would surface from the static constructor as a
            // TypeInitializationException.
            if (asm != null)
            {
                var type = asm.GetType("GrapeCity.Wpf.SpreadSheet.CellType.BuiltinCellTypeBase");
                if (type != null)
                {
                    var method = type.GetMethod("AttachExtensionResolve",
                        System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                    if (method != null)
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// 拡張を取得するメソッドのイベント。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static event Core.ResolveExtensionEventHandler ExtensionResolve;

        /// <summary>
        /// Returns null when no handler is subscribed. With several subscribers, the multicast
        /// invocation returns only the last handler's result.
        /// </summary>
        internal static object ResolveExtension(BelnoRex spread, Guid guid)
        {
            return ExtensionResolve?.Invoke(spread, new Core.ResolveExtensionEventArgs(guid));
        }


        internal GcFormulaBar FormulaBar { get; set; }

        [System.Reflection.Obfuscation(Exclude = true)]
        internal Views.IViewEngine ViewEngine { get; } = new Views.Spreadsheet.ViewEngine();

        internal TabStrip TabStrip
        {
            get { return _tabStrip; }
        }

        /// <summary>
        /// Never returns null, because the list is allocated on first access.
        /// </summary>
        internal List<GrapeCity.Spreadsheet.Reference> FormulaChoosingRanges
        {
            get
            {
                if (_formulaSelectionChoosingRange == null)
                {
                    _formulaSelectionChoosingRange = new List<GrapeCity.Spreadsheet.Reference>();
                }
                return _formulaSelectionChoosingRange;
            }
        }

        internal bool IsNewRowSelected
        {
            get { return _isNewRowSelected; }
            // Does nothing unless the value actually changes. Switching to false tries to commit
            // the buffered new row.
            set
            {
                if (_isNewRowSelected != value)
                {
                    if (value)
                    {
                        _isNewRowSelected = true;
                    }
                    else
                    {
                        _isNewRowSelected = false;
                        // The buffer is dropped here only when the commit succeeds. A false result
                        // keeps the typed values, although an exception inside
                        // AddNewRowToDataSource clears _newRowData itself.
                        if (_newRowData != null && AddNewRowToDataSource(_newRowData))
                        {
                            _newRowData = null;
                        }
                    }
                }
            }
        }

        internal DragFillOptionData DragFillData { get; set; }

        internal DragFillOptionData DragFillingData { get; set; }

        /// <summary>
        /// The selection is drawn only when the new-row area is not selected and the active sheet
        /// has no selected drawing objects.
        /// </summary>
        internal bool IsDisplaySelection
        {
            get
            {
                var displaySelection = true;
                displaySelection = !ActiveSheet.Drawing.ContainsSelectedDrawingObjects;
                return (!_isNewRowSelected && displaySelection);
            }
        }

        // ReSharper disable once InconsistentNaming
        private bool AddNewRowToDataSource(RowData rowData)
        {
            // Returns false without touching the sheet when the buffer has no columns, or when no
            // cell has a value or a non-empty formula.
            var colCount = rowData.DataLength;
            if (colCount == 0)
            {
                return false;
            }

            var cnt = false;
            for (var col = 0; col < colCount; col++)
            {
                var cellData = rowData[col];
                if (cellData != null && cellData != CellData.Empty && (cellData.Value != null || !string.IsNullOrEmpty(cellData.Formula)))
                {
                    cnt = true;
                    break;
                }
            }
            if (!cnt)
            {
                return false;
            }

            // The command manager is cleared before the row is added.
            var worksheet = ActiveSheet;
            // addnewrow 時点では history 不要なので undostate を更新しない
            worksheet.WorkbookSet.CommandManager.Clear();

            var dataManager = worksheet.DataManager;
            // The new row is appended at index RowCount, just past the last existing row.
            int newRow = worksheet.RowCount;
            try
            {
                // One unbound row is inserted. If this reports failure, nothing else happens and
                // the method returns false.
                var rst = dataManager.AddUnboundRows(newRow, 1, false);
                if (rst.Success)
                {
                    // Unhides the inserted row, so it is visible even if rows at that position
                    // were hidden.
                    worksheet.LayoutManager.SetRowHidden(newRow, false);
                    // Each non-empty buffered cell is copied into the new row. A plain value goes
                    // through SetValue, and a formula goes through SetFormula with the workbook's
                    // AutoFormatting setting.
                    for (int col = 0, endCol = worksheet.ColumnCount; col < endCol; col++)
                    {
                        var cellData = rowData[col];
                        if (cellData != null && cellData != CellData.Empty)
                        {
                            string f = cellData.Formula;
                            if (string.IsNullOrEmpty(f))
                            {
                                worksheet.SetValue(newRow, col, cellData.Value, false, true, true);
                            }
                            else
                            {
                                // SetFormula is given the formula without its leading equals sign,
                                // so "=A1+1" is stored as "A1+1".
                                if (f[0] == '=')
                                {
                                    f = f.Substring(1);
                                }
                                worksheet.SetFormula(newRow, col, newRow, col, f, _workbook.Features.AutoFormatting, false);
                            }
                        }
                    }
                    // Pushes the filled row to the data source. IsRowBound then tells whether the
                    // data source actually accepted it.
                    dataManager.AddRowToDataSource(newRow, true);

                    // If the row is bound, dependents are notified for columns 0 through
                    // ColumnCount-1 and the commit reports success. Otherwise the appended row is
                    // removed by decrementing RowCount.
                    if (dataManager.IsRowBound(newRow))
                    {
                        worksheet.NotifyDataChanged(newRow, 0, newRow, worksheet.ColumnCount - 1);
                        return true;
                    }
                    else
                    {
                        worksheet.RowCount--;
                    }
                }
            }
            catch
            {
                // On any exception the buffered values are discarded and RowCount is decremented,
                // removing the appended row.
                _newRowData = null;
                worksheet.RowCount--;
            }
            return false;
        }

        /// <summary>
        /// Works on the control's own _newRowData and the worksheet from LayoutData. Passing the
        /// field by ref lets the overload allocate the buffer directly into it.
        /// </summary>
        internal CellData GetNewRowCellData(int column, bool create = false)
        {
            var worksheet = LayoutData.Worksheet;
            return GetNewRowCellData(column, create, ref _newRowData, worksheet);
        }

        /// <summary>
        /// Returns a stored cell that is neither null nor CellData.Empty. Otherwise, when create is
        /// true, it allocates the buffer if needed, builds a cell from the worksheet's model,
        /// stores it and returns it. When create is false it returns null.
        /// </summary>
        internal CellData GetNewRowCellData(int column, bool create, ref RowData rowData, GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            if (rowData != null)
            {
                var cellData = rowData[column];
                if (cellData != null && cellData != CellData.Empty)
                {
                    return cellData;
                }
            }
            if (create)
            {
                if (rowData == null)
                {
                    // The buffer is sized to the worksheet's current ColumnCount when it is first
                    // created.
                    rowData = new RowData(worksheet.ColumnCount);
                }
                // A slot holding CellData.Empty is treated as absent, so with create set it is
                // overwritten by a newly built cell.
                var cellData = Views.LayoutData.CreateCellDataFromModelIndexes(worksheet, column, create);
                rowData[column] = cellData;
                return cellData;
            }
            return null;
        }

        /// <summary>
        /// The do-while covers column through column2 inclusive and always runs at least once, even
        /// when column2 is less than column. For example, 2 and 4 write the same edit value into
        /// columns 2, 3 and 4.
        /// </summary>
        internal void SetNewRowCellData(int column, int column2, CellType.EditingData editValue)
        {
            do
            {
                // A value or a non-empty formula is stored, creating the cell if needed.
                if (editValue.Value != null || !string.IsNullOrEmpty(editValue.Formula))
                {
                    CellData cellData = GetNewRowCellData(column, true);
                    cellData.Value = editValue.Value;
                    cellData.Formula = editValue.Formula;
                }
                else if (GetNewRowCellData(column, false) != null)
                {
                    // An empty edit clears an existing slot so the column no longer counts as
                    // filled when the row is committed.
                    _newRowData[column] = null;
                }
            } while (++column <= column2);
        }

        /// <summary>
        /// The height comes from LayoutData.NewRowHeight.
        /// </summary>
        internal double GetNewRowHeight(GrapeCity.Spreadsheet.Worksheet worksheet)
        {
            return LayoutData.NewRowHeight;
        }

        /// <summary>
        /// Works only with exactly one selection and returns false otherwise. Only one workbook in
        /// the set shows a copy source, because any other WpfWorkbook that is copying is stopped on
        /// its own spread first.
        /// </summary>
        internal bool StartClipboardCopyingWorksheet(GrapeCity.Spreadsheet.Worksheet worksheet, GrapeCity.Spreadsheet.Reference copyingRef, bool cutting)
        {
            if (worksheet.View.SelectionCount == 1)
            {
                var copyingWorkbook = worksheet.Workbook;
                var workbookSet = worksheet.WorkbookSet;
                if (workbookSet.CopyingWorkbook != null && workbookSet.CopyingWorkbook != copyingWorkbook)
                {
                    if (workbookSet.CopyingWorkbook is UI.WpfWorkbook wb)
                    {
                        wb.Spread.StopClipboardCopyingWorksheet();
                    }
                }

                // The clipboard UI is started for a single worksheet reference covering
                // copyingRef, with the cut flag passed through.
                workbookSet.StartClipboardUI(new GrapeCity.Spreadsheet.WorksheetReference[] { new GrapeCity.Spreadsheet.WorksheetReference(worksheet, copyingRef) }, cutting);

                // Selections are repainted only when the copied sheet is the one on screen.
                if (worksheet == ActiveSheet)
                {
                    InvalidateSelections();
                }
                // start clipboard monitoring here
                StartMonitoringClipboard();
                return true;
            }
            return false;
        }

        internal void StopClipboardCopyingWorksheet(bool clearClipboard = true)
        {
            // Returns early when nothing is being copied.
            if (WorkbookInternal.CopyingRanges == null)
            {
                return;
            }

            // Only the first copying range is inspected to find the source worksheet.
            var copyingWorksheet = (GrapeCity.Spreadsheet.Worksheet)WorkbookInternal.CopyingRanges[0].Worksheet;
            // When that worksheet is null and another WpfWorkbook in the set holds the copy, the
            // stop is delegated to that workbook's spread and this call returns.
            if (copyingWorksheet == null)
            {
                if (WorkbookInternal.WorkbookSet.CopyingWorkbook is UI.WpfWorkbook wb)
                {
                    wb.Spread.StopClipboardCopyingWorksheet();
                    return;
                }
            }

            // stop clipboard monitoring here
            StopMonitoringClipboard();

            var currentWorksheet = ActiveSheet;
            var invalidating = copyingWorksheet == currentWorksheet;

            if (copyingWorksheet != null)
            {
                // Stops the copy marquee for the whole workbook set. The system clipboard is
                // emptied only when clearClipboard is true.
                currentWorksheet.WorkbookSet.StopClipboardUI();
                if (clearClipboard)
                {
                    GrapeCity.Spreadsheet.UI.Clipboard.Clear();
                }
            }
            // invalidating was computed before the clipboard UI was stopped, so the check still
            // reflects the sheet that was being copied.
            if (invalidating)
            {
                InvalidateSelections();
            }
        }

        /// <summary>
        /// True only when the style uses colour (Color or Both) and at least one of the two
        /// GetSelectionData lookups returns data.
        /// </summary>
        internal bool IsCustomizedSelectionBackground()
        {
            var style = _selectionStyle;
            return ((style == SelectionStyle.Color || style == SelectionStyle.Both)
                && (GetSelectionData(false) != null || GetSelectionData(true) != null));
        }

        /// <summary>
        /// Does nothing before the controls exist, or when DragDropMode lacks the Column or Row
        /// flag that matches the requested orientation.
        /// </summary>
        internal void InvalidateDragDropIndicator(bool isColumn)
        {
            if (ControlsCreated)
            {
                if (isColumn)
                {
                    if ((this.DragDropMode & DragDropMode.Column) == 0)
                    {
                        return;
                    }
                }
                else
                {
                    if ((this.DragDropMode & DragDropMode.Row) == 0)
                    {
                        return;
                    }
                }
                var worksheet = ActiveSheet;
                var layout = worksheet.LayoutManager;
                int vcnt = layout.GetVerticalPaneCount();
                int hcnt = layout.GetHorizontalPaneCount();
                // Refreshes the header drag-drop layer in every pane of the active sheet's
                // vertical-by-horizontal pane grid. Panes without the needed header are skipped by
                // the null-conditional call.
                for (int vp = 0; vp < vcnt; vp++)
                {
                    for (int hp = 0; hp < hcnt; hp++)
                    {
                        if (isColumn)
                        {
                            ((Views.Spreadsheet.SpreadsheetPane)GetPane(vp, hp))._columnHeader?.DragDropRowColumnLayer.Refresh();
                        }
                        else
                        {
                            ((Views.Spreadsheet.SpreadsheetPane)GetPane(vp, hp))._rowHeader?.DragDropRowColumnLayer.Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repaints only when column or row drag-drop is enabled and the single selection covers
        /// whole columns or whole rows.
        /// </summary>
        internal void InvalidateSelections4DragDrop()
        {
            var drag = _dragDropMode & (DragDropMode.Column | DragDropMode.Row);
            if (drag != 0)
            {
                var sheet = ActiveSheet;
                if (sheet.View.SelectionCount == 1)
                {
                    var selection = sheet.View.GetSelection(0);
                    // A selection counts as whole columns when it starts at row 0 and spans
                    // RowCount rows; on a 100-row sheet that means Row 0 and RowCount 100. Whole
                    // rows are checked the same way against columns.
                    if ((((drag & DragDropMode.Column) != 0) && selection.Row == 0 && selection.RowCount == sheet.RowCount)
                        || ((drag & DragDropMode.Row) != 0) && selection.Column == 0 && selection.ColumnCount == sheet.ColumnCount)
                    {
                        InvalidateSelections();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing before the controls exist. The customized-background flag is computed once
        /// and passed to every pane.
        /// </summary>
        internal void InvalidateSelections(bool forSelectionCellOnly = false)
        {
            if (ControlsCreated)
            {
                var customized = IsCustomizedSelectionBackground();

                var worksheet = ActiveSheet;
                var layout = worksheet.LayoutManager;
                int vcnt = layout.GetVerticalPaneCount();
                int hcnt = layout.GetHorizontalPaneCount();
                for (int vp = 0; vp < vcnt; vp++)
                {
                    for (int hp = 0; hp < hcnt; hp++)
                    {
                        ((Views.Spreadsheet.SpreadsheetPane)GetPane(vp, hp)).InvalidateSelection(customized, forSelectionCellOnly);
                    }
                }
            }
        }

        /// <summary>
        /// Created on first access with this control as owner, and reused after that.
        /// </summary>
        internal AutoScrollManager AutoScrollManager
        {
            get { return _autoScrollManager ?? (_autoScrollManager = new AutoScrollManager(this)); }
        }

        /// <summary>
        /// Returns null before the pane array is created. Indexes outside its bounds throw
        /// IndexOutOfRangeException, and callers in this file cast the result to SpreadsheetPane.
        /// </summary>
        internal Controls.Pane GetPane(int paneRow, int paneColumn)
        {
            if (_panes == null)
            {
                return null;
            }

            return _panes[paneRow, paneColumn];
        }
    }
}
