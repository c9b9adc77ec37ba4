/*
 * Hosts, inside one spreadsheet viewport, the WPF elements that show worksheet drawing objects:
 * visual shapes, their selection adorners, drag previews and an in-place text editor. It also acts
 * as the IDrawingContext through which each shape builds its own WpfVisualShape. Children are
 * built lazily in MeasureOverride from the drawing objects that overlap the viewport, and Clear
 * throws them away whenever the layer is refreshed or scrolled outside a gesture. Mouse handlers
 * record a gesture on mouse down, turn movement past a small threshold into previews and render
 * transforms, and on mouse up or a menu choice execute a ShapeActionsCommand through the
 * workbook's command manager. A sheet can be split into several panes, so most state changes loop
 * over the ShapesLayer of every pane; all panes then show the same preview and reset together. Key
 * handlers map Delete, Esc, Tab, Ctrl+D and the arrow keys to shape commands, and open the text
 * editor when a typed key reaches an editable shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Drawing;
using GrapeCity.Native;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.FormControls;
using GrapeCity.Spreadsheet.Imaging.Filters;
using GrapeCity.Windows.Media.TextFormatting;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes;
using Shape = GrapeCity.Spreadsheet.Drawing.Shape;
using WpfPoint = System.Windows.Point;
using WpfRect = System.Windows.Rect;
using WpfRectangle = System.Windows.Shapes.Rectangle;
using WpfShape = System.Windows.Shapes.Shape;
using WpfSize = System.Windows.Size;
using WpfSolidColorBrush = System.Windows.Media.SolidColorBrush;
using WpfTransform = System.Windows.Media.Transform;
using DrawingRect = GrapeCity.Drawing.Rectangle;
using DrawingPoint = GrapeCity.Drawing.Point;
using LineCap = GrapeCity.Drawing.LineCap;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Each pane's Viewport owns one instance, reached as viewport.ShapesLayer. Sibling instances
    /// share no object for gesture state; values such as _processingShape, _overcamePrecision or
    /// the moving translation are copied into each of them inside the pane loops.
    /// </summary>
    internal sealed class ShapesLayer : UILayer, IDrawingContext
    {
        /// <summary>
        /// Upper bound for FormattedText.MaxTextWidth and for the width returned by the private
        /// MeasureText. A negative width without wrapping is replaced by this value, so WPF is not
        /// handed an unbounded width.
        /// </summary>
        internal const double WPF_MAX_TEXT_WIDTH = 3579139.40666667d;

        /// <summary>
        /// Width in pixels of the band along each viewport edge where a drag triggers
        /// auto-scrolling. With a 300-pixel-wide viewport, X between 0 and 10 (both exclusive)
        /// scrolls left and X between 290 and 300 scrolls right.
        /// </summary>
        private const int AUTO_SCROLLING_SIZE = 10;

        /// <summary>
        /// Tags of the move context menu items that MenuItem_Click compares against. The Cancel
        /// item carries no tag, so choosing it only clears previews and rebuilds the panes.
        /// </summary>
        private const string MOVE_MENU_ITEM = "MOVE";
        private const string MOVE_COPY_MENU_ITEM = "MOVE_COPY";

        /// <summary>
        /// Mouse position at the start of a drag, already divided by zoom and shifted by the scroll
        /// offset. ProcessMovingShape compares the current point with it to decide whether the drag
        /// has passed MIN_SIZE_PROCESS, and OnAutoScrolled shifts it by each scrolled row or
        /// column.
        /// </summary>
        internal double _lastMouseX;
        internal double _lastMouseY;
        /// <summary>
        /// Distance from the processing shape's top-left to the press point, so the new shape
        /// position is the mouse point minus this offset. For example, a press at X 130 on a shape
        /// at X 100 stores 30; when the mouse later reaches 180, the shape is placed at X 150.
        /// </summary>
        private double _lastOffsetX;
        private double _lastOffsetY;
        /// <summary>
        /// Becomes true once a drag has moved farther than the click threshold; until then the
        /// press is still treated as a click. IsProcessing needs this flag as well as a non-None
        /// action.
        /// </summary>
        internal bool _overcamePrecision;
        /// <summary>
        /// Current drag translation used to place moving shapes; it is multiplied by the zoom when
        /// arranging and is handed to the move command when the drag is committed.
        /// </summary>
        private double _movingTranslateX;
        private double _movingTranslateY;
        /// <summary>
        /// Resize deltas as written by ProcessResizing: the drag distance divided by the shape
        /// size, then multiplied by the zoom. GetResizingRect may correct them for a locked aspect
        /// ratio and writes the corrected values back.
        /// </summary>
        private double _resizeWidthRatio;
        private double _resizeHeightRatio;
        /// <summary>
        /// Flip flags written by ShouldFlip when a resize drag carries an edge past the opposite
        /// edge; ProcessResizing and CancelAction reset them.
        /// </summary>
        private bool _flipV;
        private bool _flipH;
        /// <summary>
        /// Handle being dragged in a resize. It is passed by reference to GetResizeRectangle, which
        /// may change it.
        /// </summary>
        private ResizeAnchor _resizeAnchor;
        /// <summary>
        /// Set on mouse down when the selection change should happen on mouse up instead.
        /// ProcessingMouseUp applies the selection and clears the flag only when no drag took
        /// place.
        /// </summary>
        private bool _selectShapeWhenMouseUp;
        /// <summary>
        /// Kind of gesture in progress. BeginMouseProcessing, EndMouseProcessing and the move and
        /// resize code write it into every pane, so each pane reports the same value.
        /// </summary>
        private ProcessingMouseAction _processingMouseAction;
        internal double _rotatingAngle;
        /// <summary>
        /// Shape that the current move, resize or rotation acts on, or whose text is being edited.
        /// StopShapeEditing reads its Root, so it must be set whenever the editor is open.
        /// </summary>
        private Shape _processingShape;
        /// <summary>
        /// Command whose undo state was saved at the start of a gesture. RestoreData undoes it to
        /// return the shapes to their pre-gesture geometry, which happens before rotation and
        /// connector commands and on cancel.
        /// </summary>
        private Command _backupCommand;
        /// <summary>
        /// Element that captured the mouse for the current gesture. CompleteMovingShape and
        /// CancelAction release the capture and set this back to null.
        /// </summary>
        private UIElement _capturedMouse;
        /// <summary>
        /// Cached default context menu. It is set to null whenever the selection changes, so
        /// DefaultContextMenu builds a new one for the new selection.
        /// </summary>
        private ContextMenu _contextMenu;
        /// <summary>
        /// Move, copy and cancel menu shown after a right-button drag. GetMoveContextMenu builds it
        /// once and then reuses it.
        /// </summary>
        private ContextMenu _moveShapeContextmenu;
        /// <summary>
        /// Auto-scroll state, created on the first mouse down by PrepareAutoScrollConsummerInfo and
        /// kept afterwards. AutoScrollIfNeed dereferences it directly, so it relies on an earlier
        /// press on this layer.
        /// </summary>
        private ConsumerInfo _consummerInfo;
        /// <summary>
        /// In-place editor for shape text. StartShapeEditing adds it as a child and
        /// StopShapeEditing removes it.
        /// </summary>
        private TextBoxInternal _editingTextBox;
        /// <summary>
        /// Set only by the workbook constructor. When it is not null, Spread and Workbook come from
        /// it instead of from the viewport.
        /// </summary>
        private WpfWorkbook _workbook;
        /// <summary>
        /// Top-level visual shapes created for this viewport, in creation order. Shapes inside
        /// groups are reached through FindChild and are not stored here.
        /// </summary>
        internal List<WpfVisualShape> _shapes;
        /// <summary>
        /// ShapeAdorner elements currently in Children for selected shapes. Adding and removing an
        /// adorner always touches both this list and Children, keeping the two in step.
        /// </summary>
        internal List<ShapeAdorner> _shapeSelections;
        /// <summary>
        /// Chart element under the pointer when a tooltip was last considered. It stops the same
        /// tooltip from being shown again and tells HideChartToolTip whether anything needs hiding.
        /// </summary>
        private GrapeCity.Spreadsheet.Drawing.HitTestResult _lastHitTestResult;
        /// <summary>
        /// True once MeasureOverride has built the children. Clear resets it so the next measure
        /// pass builds them again.
        /// </summary>
        private bool _createdChildControls;
        /// <summary>
        /// Set on every pane when the right button goes down. A right-button drag then creates
        /// previews the same way a Ctrl drag does, and the release ends in the move menu instead of
        /// a move.
        /// </summary>
        private bool _processingRightMouse;
        /// <summary>
        /// True when a chart's BeforeRightClick handler cancelled the click; ProcessingMouseUp then
        /// skips the context menu and does not clear the operation.
        /// </summary>
        private bool _chartBeforeRightClickHandled;

        #region Constructors

        /// <summary>
        /// Zoom comes from the sheet's zoom percent, so 150 gives 1.5; with no viewport it falls
        /// back to 1. Anti-aliasing, retained mode and caching are switched on for the interactive
        /// layer.
        /// </summary>
        internal ShapesLayer(Viewport viewport)
            : base(viewport)
        {
            AntiAlias = true;
            ZoomScale = viewport == null ? 1 : viewport.Worksheet.View.ZoomScale / 100f;
            _shapes = new List<WpfVisualShape>();
            _shapeSelections = new List<ShapeAdorner>();
            Name = "shapeLayer";
            RetainedGraphicsMode = true;
            Cacheable = true;
        }

        /// <summary>
        /// Builds a layer with no viewport that draws for a workbook at a given zoom.
        /// _shapeSelections stays null here, and the code that walks selections checks for that.
        /// </summary>
        internal ShapesLayer(WpfWorkbook workbook, double zoomScale)
            : base(null)
        {
            _workbook = workbook;
            ZoomScale = zoomScale;
            _shapes = new List<WpfVisualShape>();
            RetainedGraphicsMode = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A layer built from a workbook has no viewport to ask, so it takes the spread from that
        /// workbook.
        /// </summary>
        internal override BelnoRex Spread
        {
            get
            {
                if (_workbook == null)
                    return base.Spread;

                return _workbook.Spread;
            }
        }
        public bool Color { get; internal set; } = true;

        public Font DefaultFont
        {
            get;
            set;
        }

        public bool RetainedGraphicsMode { get; }

        public bool IsShapeTextEditing { get; private set; }

        public bool AntiAlias { get; set; }

        /// <summary>
        /// In print view, GetShapes keeps only the drawing objects the worksheet reports as
        /// printable.
        /// </summary>
        public bool IsPrinting => Viewport.Spread.ViewMode == ViewMode.Print;

        public double ZoomScale { get; private set; }

        public GrapeCity.Drawing.Brush GroupBrush { get; set; }

        /// <summary>
        /// A press that has not yet moved past the threshold is not processing, so adorners can
        /// still be rebuilt and keys are still handled normally.
        /// </summary>
        public bool IsProcessing => _processingMouseAction != ProcessingMouseAction.None && _overcamePrecision;

        public bool Cacheable
        {
            get;
            set;
        }

        public bool IsCompatible(IVisualShape visualShape, bool includedChildren)
        {
            return true;
        }

        #endregion

        #region Clear & HideAdorners & Refresh

        /// <summary>
        /// Clearing a cell range leaves shapes alone; the layer is rebuilt through Refresh and
        /// Scroll instead.
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2)
        {
            // do nothing
        }

        /// <summary>
        /// Order matters here. Previews are cleared and the model is deselected first; CancelAction
        /// then restores any gesture in progress; adorners are removed on all panes; finally an
        /// open text editor is committed rather than discarded.
        /// </summary>
        internal void DeselectAll()
        {
            Spread.ClearPreviewShapes();

            Viewport.Worksheet.Drawing.Deselect(null, false, false);
            CancelAction();

            HideAdorners(true);
            if (IsShapeTextEditing)
                StopShapeEditing(false);
        }

        /// <summary>
        /// Runs on every pane and returns early while the spread has not created its panes yet.
        /// With clearElement set, the adorners are removed from the visual tree and the list;
        /// otherwise they are only hidden and can be shown again.
        /// </summary>
        internal void HideAdorners(bool clearElement = false)
        {
            var spread = Viewport.Spread;

            if (!spread.ControlsCreated)
                return;

            int rowViewportCount = spread.RowViewportCount;
            int columnViewportCount = spread.ColumnViewportCount;

            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    viewport.ShapesLayer.HideAdornersPrivate(clearElement);
                }
            }
        }

        /// <summary>
        /// Works on this pane only. Removal happens element by element before the list is cleared,
        /// so adorner elements are never left behind in Children.
        /// </summary>
        private void HideAdornersPrivate(bool clearElement)
        {
            if (_shapeSelections != null)
            {
                int count = _shapeSelections.Count;
                for (int i = 0; i < count; i++)
                {
                    if (clearElement)
                        Children.Remove(_shapeSelections[i]);
                    else
                        _shapeSelections[i].Hide();
                }
                if (clearElement)
                    _shapeSelections.Clear();
            }
        }

        /// <summary>
        /// Nothing happens until the children have been built. During a gesture the layer only
        /// re-measures, so previews and captured elements survive; otherwise every child is dropped
        /// and the next measure pass rebuilds them from the model.
        /// </summary>
        internal override void Refresh()
        {
            if (_createdChildControls)
            {
                if (_processingMouseAction != ProcessingMouseAction.None)
                {
                    InvalidateMeasure();
                    return;
                }
                Clear();
            }
        }

        /// <summary>
        /// Removes every child, including adorners, previews and the text editor, and resets the
        /// built flag. The following InvalidateMeasure makes MeasureOverride call CreateShapes
        /// again.
        /// </summary>
        private void Clear()
        {
            Children.Clear();
            _createdChildControls = false;
            if (_shapes != null)
                _shapes.Clear();
            if (_shapeSelections != null)
                _shapeSelections.Clear();
            InvalidateMeasure();
        }

        #endregion

        #region CreateShapes & DrawNewShape

        /// <summary>
        /// Queries the drawing objects that overlap this viewport and draws each one. Adorners for
        /// selected shapes are added after all visual shapes, so they come later in Children.
        /// MeasureOverride passes false, so all overlapping objects are drawn, not only selected
        /// ones.
        /// </summary>
        private void CreateShapes(bool processingOnly = false)
        {
            if (!Worksheet.Drawing.IsAvailable())
                return;
            var worksheetDrawing = Worksheet.Drawing;

            var shapes = GetShapes(worksheetDrawing, Viewport, processingOnly);
            if (shapes != null)
            {
                int count = shapes.Length;
                for (int i = 0; i < count; i++)
                {
                    // Drawing objects that are not Shape are skipped.
                    Shape shape = shapes[i] as Shape;
                    if (shape != null)
                        DrawNewShape(shape);
                }

                // Load selected ShapeAdorners after completing creating ShapeChildren
                if (_shapes != null)
                {
                    for (int i = 0; i < _shapes.Count; i++)
                    {
                        var visualShape = _shapes[i];
                        // Only top-level visual shapes are checked here; a selected child of a
                        // group gets no adorner from this loop.
                        if (visualShape.Shape.Selected)
                        {
                            var adorner = new ShapeAdorner(this, visualShape, true);
                            _shapeSelections.Add(adorner);
                            Children.Add(adorner);
                            adorner.ApplyTransform(visualShape.Bounds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shapes whose width or height is 1e-7 or less get no visual. The shape renders itself
        /// with this layer as its IDrawingContext; when that returns a WpfVisualShape, the visual
        /// gets the computed rect as Bounds and is added through DrawVisualShape.
        /// </summary>
        private void DrawNewShape(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            WpfRect rect = GetShapeRect(shape, false);

            if (!(rect.Width > 0.0000001 && rect.Height > 0.0000001))
                return;

            var visualShape = shape.DrawShape(Worksheet.Workbook, this, new GrapeCity.Drawing.Size(rect.Width, rect.Height))
                as WpfVisualShape;
            if (visualShape != null)
            {
                // DrawingRect is built from left, top, right and bottom here, not from width and
                // height.
                visualShape.Bounds = new DrawingRect(rect.X, rect.Y, rect.Right, rect.Bottom);
                DrawVisualShape(visualShape, visualShape.Bounds);
            }
        }

        #endregion

        #region FindShapeAdorner

        /// <summary>
        /// Searches direct children first and then descends into group adorners, returning the
        /// first adorner whose shape is the same object. It returns null when the shape has no
        /// adorner in this layer.
        /// </summary>
        private ShapeAdorner FindShapeAdorner(GrapeCity.Spreadsheet.Drawing.Shape shape, UIElementCollection children = null)
        {
            if (children == null)
                children = Children;

            int count = children.Count;
            for (int i = 0; i < count; i++)
            {
                if (children[i] is ShapeAdorner adorner)
                {
                    if (adorner.GcShape == shape)
                        return adorner;

                    if (adorner.IsGroup)
                    {
                        var childAdorner = FindShapeAdorner(shape, adorner.Children);
                        if (childAdorner != null)
                            return childAdorner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks each top-level visual and then its descendants through FindChild. It returns null
        /// when the shape is not drawn in this viewport, for example when it lies outside the
        /// visible range.
        /// </summary>
        internal WpfVisualShape FindWpfVisualShape(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            if (_shapes != null)
            {
                for (int i = 0; i < _shapes.Count; i++)
                {
                    if (_shapes[i].Shape == shape)
                        return _shapes[i];

                    var shp = _shapes[i].FindChild(shape);
                    if (shp != null)
                        return shp;
                }
            }
            return null;
        }

        #endregion

        #region DrawingObjectChanged

        /// <summary>
        /// Asks the layer of every pane to refresh one shape, because the same shape may be visible
        /// in several panes.
        /// </summary>
        internal void InvalidateAllViewports(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (var row = 0; row < rowViewportCount; row++)
            {
                for (var column = 0; column < columnViewportCount; column++)
                {
                    var pane = (SpreadsheetPane)spread.GetPane(row, column);
                    var shapeLayer = pane.Viewport.ShapesLayer;
                    shapeLayer.Invalidate(shape);
                }
            }
        }

        /// <summary>
        /// Adding a shape only drops the cached context menu so it reflects the new state; the
        /// visual itself appears later through Invalidate or a rebuild. Removal accepts either a
        /// single shape or an array of shapes.
        /// </summary>
        internal void DrawingObjectChanged(ShapeEventArgs e)
        {
            switch (e.Type)
            {
                case GrapeCity.Spreadsheet.Drawing.ShapeChangeType.Add:
                    _contextMenu = null;
                    break;

                case GrapeCity.Spreadsheet.Drawing.ShapeChangeType.Remove:
                    IShape shape = e.Shape;
                    if (shape != null)
                        RemovedChild(shape);
                    else
                    {
                        var shapes = e.Shapes;
                        if (shapes != null)
                        {
                            for (var i = 0; i < shapes.Length; i++)
                                RemovedChild(shapes[i]);
                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Compares only top-level visuals and removes the first match. A shape with no visual here
        /// is ignored.
        /// </summary>
        private void RemovedChild(IShape shape)
        {
            for (var index = 0; index < _shapes.Count; index++)
            {
                if (shape == _shapes[index].Shape)
                {
                    RemovedVisualShape(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes the visual and then its adorner, if any, keeping _shapes, _shapeSelections and
        /// Children consistent.
        /// </summary>
        private void RemovedVisualShape(int index)
        {
            var removedShape = _shapes[index];

            Children.Remove(removedShape);
            _shapes.RemoveAt(index);

            var removedAdorner = FindShapeAdorner(removedShape.Shape);
            if (removedAdorner != null)
            {
                Children.Remove(removedAdorner);
                _shapeSelections.Remove(removedAdorner);
            }
        }

        /// <summary>
        /// Does nothing before the layer has built its children. A known shape that is still alive
        /// and visible is repainted and its adorner kept or removed to match its selection; one
        /// that is dead or hidden is removed; an unknown shape is drawn as newly inserted.
        /// </summary>
        internal void Invalidate(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            if (!_createdChildControls)
                return; // ShapesLayer is not created yet

            bool found = false;
            if (_shapes.Count > 0)
            {
                for (var index = 0; index < _shapes.Count; index++)
                {
                    if (shape == _shapes[index].Shape)
                    {
                        // A shape that was deleted or hidden keeps no visual, so the branch below
                        // removes it and returns.
                        if (shape.IsAlive && shape.Visible)
                        {
                            _shapes[index].Invalidate();

                            var adorner = FindShapeAdorner(shape);
                            if (adorner != null)
                            {
                                // Only a still-selected shape keeps its adorner; a deselected
                                // shape loses it here.
                                if (shape.Selected)
                                {
                                    adorner.VisualShape.Invalidate();
                                }
                                else
                                {
                                    _shapeSelections.Remove(adorner);
                                    Children.Remove(adorner);
                                }
                            }
                            InvalidateMeasure();
                            InvalidateArrange();
                            found = true;
                        }
                        else
                        {
                            RemovedChild(shape);
                            return;
                        }
                    }
                }
            }

            // No visual matched, so the shape is treated as inserted after the layer was built.
            if (!found)
            {
                // Inserted shape

                DrawNewShape(shape);
                // For an unselected new shape, the adorners only need to move back on top of it; a
                // selected one needs its adorners rebuilt on all panes.
                ShowAdorner(!shape.Selected);
            }
        }

        #endregion

        #region Draw & Scroll

        /// <summary>
        /// Nothing is painted directly; the shapes are child elements laid out by MeasureOverride
        /// and ArrangeOverride.
        /// </summary>
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2,
            WpfSize availableSize)
        {
            // do nothing
        }

        /// <summary>
        /// During a gesture the children stay, because Arrange subtracts the new scroll offset;
        /// otherwise the set of shapes in view may have changed, so everything is rebuilt.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2,
            bool isHorizontal, double offset = 0d)
        {
            if (IsProcessing)
            {
                InvalidateMeasure();
                return;
            }
            Clear();
        }

        #endregion

        #region Measure & Arrange

        /// <summary>
        /// Builds the children on the first pass after a Clear, then measures every visual shape
        /// and adorner to the size of its shape's bounds. Other children, such as previews and the
        /// text editor, are measured by the code that adds them. The full available size is
        /// returned so the layer covers the whole viewport.
        /// </summary>
        protected override WpfSize MeasureOverride(WpfSize availableSize)
        {
            // CreateShapes runs before the flag is set, so a rebuild happens once per Clear.
            if (_createdChildControls == false)
            {
                CreateShapes(false);
                _createdChildControls = true;
            }

            int count = Children.Count;
            for (var i = 0; i < count; i++)
            {
                var child = Children[i];
                WpfRect arrangeRect;
                if (child is WpfVisualShape visualShape)
                {
                    arrangeRect = visualShape.Bounds.ToWpfRect();
                    visualShape.Measure(arrangeRect.Size);
                }
                else
                {
                    if (child is ShapeAdorner shapeAdorner)
                    {
                        arrangeRect = shapeAdorner.VisualShape.Bounds.ToWpfRect();
                        shapeAdorner.Measure(arrangeRect.Size);
                    }
                }
            }

            // The layer claims all of the space it is offered.
            return availableSize;
        }

        /// <summary>
        /// Places every visual shape and adorner at its shape's bounds, shifted into viewport
        /// coordinates by Arrange.
        /// </summary>
        protected override WpfSize ArrangeOverride(WpfSize finalSize)
        {
            int count = Children.Count;
            for (int i = 0; i < count; i++)
            {
                var child = Children[i];
                WpfRect arrangeRect;
                if (child is WpfVisualShape visualShape)
                {
                    arrangeRect = visualShape.Bounds.ToWpfRect();
                    Arrange(visualShape, arrangeRect);
                }
                else
                {
                    if (child is ShapeAdorner shapeAdorner)
                    {
                        arrangeRect = shapeAdorner.VisualShape.Bounds.ToWpfRect();
                        Arrange(shapeAdorner, arrangeRect);
                    }
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Bounds are kept in sheet pixel coordinates; subtracting the scroll offset turns them
        /// into viewport positions. A shape at X 500 in a viewport scrolled to OffsetX 400 is
        /// arranged at X 100.
        /// </summary>
        private void Arrange(FrameworkElement element, WpfRect rect)
        {
            rect.Offset(-Viewport.OffsetX, -Viewport.OffsetY);
            element.Arrange(rect);
        }

        #endregion

        #region IDrawingContext Members

        /// <summary>
        /// This context builds visual elements instead of painting primitives, so direct drawing
        /// requests throw NotSupportedException.
        /// </summary>
        public void DrawRectangle(GrapeCity.Drawing.Brush brush, GrapeCity.Drawing.Pen pen, DrawingRect rect)
        {
            throw new NotSupportedException();
        }

        public void DrawRoundedRectangle(GrapeCity.Drawing.Brush brush, GrapeCity.Drawing.Pen pen, DrawingRect rect, double radiusX, double radiusY)
        {
            throw new NotSupportedException();
        }

        public void DrawEllipse(GrapeCity.Drawing.Brush brush, GrapeCity.Drawing.Pen pen, DrawingPoint center, double radiusX, double radiusY)
        {
            throw new NotSupportedException();
        }

        public void DrawLine(GrapeCity.Drawing.Pen pen, DrawingPoint point1, DrawingPoint point2)
        {
            throw new NotSupportedException();
        }

        public void DrawLine(GrapeCity.Drawing.Pen pen, double x1, double y1, double x2, double y2)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The rect argument is not used; the visual's Bounds must already be set. A WPF element
        /// can have only one parent, so a visual that belongs to another ShapesLayer of the same
        /// pane position is detached and reused, while one parented anywhere else is cloned for
        /// this layer.
        /// </summary>
        public void DrawVisualShape(IVisualShape geometryDrawing, DrawingRect rect)
        {
            var visualShape = geometryDrawing as WpfVisualShape;

            // Replace to new WpfVisualShape that WpfContext is changed
            if (visualShape.Parent != null && visualShape.Parent != this)
            {
                bool moved = false;
                // A layer of the same pane row and column holds an element this layer can take
                // over directly.
                if (visualShape.Parent is ShapesLayer shapeLayer)
                {
                    var shapesLayerViewport = shapeLayer.Viewport;
                    if (shapesLayerViewport.PaneColumn == Viewport.PaneColumn &&
                        shapesLayerViewport.PaneRow == Viewport.PaneRow)
                    {
                        shapeLayer.Children.Remove(visualShape);
                        moved = true;
                    }
                }

                // A visual owned elsewhere is cloned, leaving the original in place.
                if (!moved)
                    visualShape = visualShape.Clone(this);
            }

            // The visual is recorded in _shapes as well as in Children, so FindWpfVisualShape and
            // the removal code can find it.
            _shapes.Add(visualShape);
            Children.Add(visualShape);
        }

        public void DrawEffects(IVisualShape geometryDrawing, DrawingRect rect)
        {
        }

        #endregion

        #region ProcessingMouseDown
        /// <summary>
        /// Sets a flip flag when a resize drag moves the dragged edge past the opposite edge. For
        /// example, dragging a right-side anchor 150 to the left on a 100-wide shape gives
        /// horizontal -150, whose size exceeds 100, so flipH is set; a drag of -80 leaves it false.
        /// </summary>
        private void ShouldFlip(ResizeAnchor resizeAnchor, double resizeHorizontal, double resizeVertical, double shapeWidth, double shapeHeight, out bool flipV, out bool flipH)
        {
            flipV = flipH = false;

            // A negative horizontal drag flips only when the dragged handle is on the right side.
            if (resizeHorizontal < 0 && Math.Abs(resizeHorizontal) > shapeWidth)
            {
                if (resizeAnchor == ResizeAnchor.MiddleRight ||
                    resizeAnchor == ResizeAnchor.BottomRight ||
                    resizeAnchor == ResizeAnchor.TopRight)
                {
                    flipH = true;
                }
            }
            // A positive horizontal drag flips only when the dragged handle is on the left side.
            if (resizeHorizontal > 0 && resizeHorizontal > shapeWidth)
            {
                if (resizeAnchor == ResizeAnchor.MiddleLeft ||
                    resizeAnchor == ResizeAnchor.BottomLeft ||
                    resizeAnchor == ResizeAnchor.TopLeft)
                {
                    flipH = true;
                }
            }

            // An upward drag flips only when a bottom handle is dragged.
            if (resizeVertical < 0 && Math.Abs(resizeVertical) > shapeHeight)
            {
                if (resizeAnchor == ResizeAnchor.MiddleBottom ||
                    resizeAnchor == ResizeAnchor.BottomRight ||
                    resizeAnchor == ResizeAnchor.BottomLeft)
                {
                    flipV = true;
                }
            }
            // A downward drag flips only when a top handle is dragged.
            if (resizeVertical > 0 && resizeVertical > shapeHeight)
            {
                if (resizeAnchor == ResizeAnchor.MiddleTop ||
                    resizeAnchor == ResizeAnchor.TopRight ||
                    resizeAnchor == ResizeAnchor.TopLeft)
                {
                    flipV = true;
                }
            }
        }

        /// <summary>
        /// Shows the adorner of the given shape among this layer's direct children. For a group
        /// with selected children, it recurses to show those children's adorners as well.
        /// </summary>
        private void ShowSelection(GrapeCity.Spreadsheet.Drawing.Shape shape, bool connectionSiteOnly)
        {
            var childCollections = Children;
            var count = childCollections.Count;
            for (int i = 0; i < count; i++)
            {
                if (childCollections[i] is ShapeAdorner adornerElement)
                    if (adornerElement.GcShape == shape)
                    {
                        adornerElement.Show(connectionSiteOnly);
                        if (shape is GroupShape groupShape)
                        {
                            if (groupShape.ContainsSelectedChild())
                            {
                                GrapeCity.Spreadsheet.Drawing.Shape[] childs = groupShape.GetSelectedChilds();
                                if (childs != null)
                                {
                                    for (int j = 0; j < childs.Length; j++)
                                    {
                                        ShowSelection(childs[j], connectionSiteOnly);
                                    }
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Shows, on every pane, only the connection sites of the given shape, as targets for a
        /// connector being dragged.
        /// </summary>
        internal void ShowConnectionSites(GrapeCity.Spreadsheet.Drawing.Shape s)
        {
            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    viewport.ShapesLayer.ShowConnectionSitesPrivate(s);
                }
            }
        }

        /// <summary>
        /// Nothing is shown when the shape has no adorner in this pane.
        /// </summary>
        private void ShowConnectionSitesPrivate(GrapeCity.Spreadsheet.Drawing.Shape s)
        {
            var adorner = FindShapeAdorner(s);
            if (adorner != null)
                adorner.Show(true);
        }

        /// <summary>
        /// Changes whether the shape's visual takes part in WPF hit testing on every pane; with
        /// false, mouse input passes through it to whatever lies beneath.
        /// </summary>
        internal void VisibleHitTest(GrapeCity.Spreadsheet.Drawing.Shape shape, bool isVisible)
        {
            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;

                    var childShape = shapeLayer.FindWpfVisualShape(shape);
                    if (childShape != null)
                        childShape.IsHitTestVisible = isVisible;
                }
            }
        }
        #endregion

        /// <summary>
        /// Converts the visual's render bounds into a DrawingRect built from left, top, right and
        /// bottom.
        /// </summary>
        public DrawingRect MeasureVisualShape(IVisualShape geometryDrawing)
        {
            var shape = (WpfVisualShape)geometryDrawing;
            WpfRect bounds = shape.GetRenderBounds();
            return new DrawingRect(bounds.X, bounds.Y, bounds.Right, bounds.Bottom);
        }

        #region GetResizingRect

        /// <summary>
        /// Computes the rectangle for a resize preview in viewport coordinates. It starts from the
        /// shape's absolute bounds minus the scroll offset and scales the stored ratios by the
        /// current size. With Shift held or the aspect ratio locked, a corner drag first gets its
        /// ratios corrected by GetReSizeRatio, and the corrected values are stored back so later
        /// moves start from them.
        /// </summary>
        internal DrawingRect GetResizingRect(WpfVisualShape visualShape)
        {
            DrawingRect bounds = GetAbsoluteRect(visualShape);
            GrapeCity.Spreadsheet.Drawing.Shape shape = visualShape.Shape;
            bounds.Offset(-Viewport.OffsetX, -Viewport.OffsetY);

            const System.Windows.Input.ModifierKeys ctrlShiftKeyConst = System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control;
            const System.Windows.Input.ModifierKeys ctrlKeyConst = System.Windows.Input.ModifierKeys.Control;

            // ctrlPress is handed to GetResizeRectangle. shiftPress is true whenever Shift is
            // held, with or without Ctrl.
            bool ctrlPress = System.Windows.Input.Keyboard.Modifiers.HasFlag(ctrlKeyConst);
            bool shiftPress = (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift) ||
                System.Windows.Input.Keyboard.Modifiers.HasFlag(ctrlShiftKeyConst));

            // Only corner anchors are corrected; side anchors change one dimension and keep their
            // ratios.
            if (shape.LockAspectRatio || shiftPress)
            {
                if (_resizeAnchor == ResizeAnchor.TopLeft
                    || _resizeAnchor == ResizeAnchor.TopRight
                    || _resizeAnchor == ResizeAnchor.BottomLeft
                    || _resizeAnchor == ResizeAnchor.BottomRight)
                {
                    GrapeCity.Drawing.Size adjust = new GrapeCity.Drawing.Size(_resizeWidthRatio, _resizeHeightRatio);

                    adjust = Worksheet.Drawing.GetReSizeRatio(_processingShape, _resizeAnchor, ref adjust, true);

                    _resizeWidthRatio = adjust.Width;
                    _resizeHeightRatio = adjust.Height;
                }
            }
            // The ratio multiplied by the size gives the pixel change; a 200-wide shape with ratio
            // 0.25 changes by 50. A zero-size side cannot scale a ratio, so the ratio is used as
            // the change itself.
            double ratioWidthValue = bounds.Width == 0 ? _resizeWidthRatio : bounds.Width * _resizeWidthRatio;
            double ratioHeightValue = bounds.Height == 0 ? _resizeHeightRatio : bounds.Height * _resizeHeightRatio;
            return Worksheet.Drawing.GetResizeRectangle(shape, bounds, ref _resizeAnchor,
                ref ratioWidthValue, ref ratioHeightValue, ctrlPress, true, false, false, true, ZoomScale, false);
        }

        #endregion

        /// <summary>
        /// Returns a shape's rectangle in sheet pixels at the current zoom, without the scroll
        /// offset. A child of a group is placed by its root's CalculateRect and, when isRelative is
        /// true, shifted to be relative to its parent. A top-level shape is located according to
        /// its placement, corrected by the worksheet drawing, and clamped to non-negative width and
        /// height.
        /// </summary>
        internal WpfRect GetShapeRect(GrapeCity.Spreadsheet.Drawing.DrawingObject shape, bool isRelative = true)
        {
            if (shape.Parent != null)
            {
                // The spread's layout zoom is passed to CalculateRect as the scale for the child
                // rectangle.
                var parentOffset = Viewport.Spread.LayoutData.Zoom;
                // The child's position is derived from the root's absolute rectangle, so this
                // recursion always ends at a top-level shape.
                var rootRect = GetShapeRect(shape.Root, false);
                var wpfRect = shape.Root.CalculateRect(this, shape,
                    new DrawingRect(rootRect.X, rootRect.Y, rootRect.Right, rootRect.Bottom), parentOffset);
                var rect = new WpfRect(wpfRect.X, wpfRect.Y, wpfRect.Width, wpfRect.Height);
                // Subtracting the parent's absolute origin gives the position inside the parent,
                // which is what the child element is arranged against.
                if (isRelative)
                {
                    var parentRect = GetShapeRect(shape.Parent, false);
                    rect.Offset(-parentRect.X, -parentRect.Y);
                }

                return rect;
            }
            var startAnchorPoint = shape.StartAnchorPoint;
            var endAnchorPoint = shape.EndAnchorPoint;
            DrawingRect r = DrawingRect.Empty;

            double left, top, right, bottom, zoomScale;
            switch (shape.Placement)
            {
                // Both corners follow their anchor cells, so column widths and row heights between
                // them set the size.
                case Placement.MoveAndSize:
                    Viewport.GetLocation(startAnchorPoint, false, out left, out top);
                    Viewport.GetLocation(endAnchorPoint, true, out right, out bottom);
                    r = new DrawingRect(left, top, right, bottom);
                    break;

                // The start corner follows its cell, while the end anchor's offsets hold the width
                // and height scaled by zoom; ColumnOffset 100 at zoom 1.5 gives a 150-pixel width.
                case Placement.MoveOnly:
                    Viewport.GetLocation(startAnchorPoint, false, out left, out top);
                    zoomScale = ZoomScale;
                    r = new DrawingRect(left, top, left + (endAnchorPoint.ColumnOffset * zoomScale),
                        top + (endAnchorPoint.RowOffset * zoomScale));
                    break;

                // Cells play no part; the start offsets give the position and the end offsets give
                // the size, all scaled by zoom.
                case Placement.Absolute:
                    zoomScale = ZoomScale;
                    r = new DrawingRect(startAnchorPoint.ColumnOffset * zoomScale, startAnchorPoint.RowOffset * zoomScale,
                        (startAnchorPoint.ColumnOffset + endAnchorPoint.ColumnOffset) * zoomScale,
                        (startAnchorPoint.RowOffset + endAnchorPoint.RowOffset) * zoomScale);
                    break;
            }

            // The worksheet drawing may still adjust the rectangle before the size is clamped.
            shape.WorksheetDrawing.CorrectDrawingObjectRectangle(shape, ref r);
            // A corrected rectangle with negative width or height is reported with size 0, never
            // negative.
            double width = Math.Max(r.Width, 0);
            double height = Math.Max(r.Height, 0);
            return new WpfRect(r.X, r.Y, width, height);
        }

        #region DrawImage

        /// <summary>
        /// Image drawing requests are not supported by this context.
        /// </summary>
        public void DrawImage(IDrawingVisual imageDrawing, DrawingRect rect)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region DrawText

        /// <summary>
        /// Text drawing requests are not supported here; shape text appears through the visual
        /// shapes and the editor.
        /// </summary>
        public void DrawText(string value, Font font, DrawingRect rect,
            DrawingTextFormat drawingTextFormat = default(DrawingTextFormat), double rotation = 0)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region DrawIcon

        /// <summary>
        /// Icon drawing requests are not supported by this context.
        /// </summary>
        public void DrawIcon(BuiltInIcons builtInIcon, DrawingRect rect, RectAlignment alignment, Filter[] filters)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Stores the gesture kind and capturing element on every pane. The processing shape is
        /// taken from an adorner's shape or from a visual shape; any other element leaves each
        /// pane's previous processing shape unchanged.
        /// </summary>
        internal void BeginMouseProcessing(ProcessingMouseAction processingMouseAction, UIElement capturedMouse)
        {
            var spread = Viewport.Spread;
            int rowViewportCount = spread.RowViewportCount;
            int columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;
                    shapeLayer._processingMouseAction = processingMouseAction;
                    shapeLayer._capturedMouse = capturedMouse;
                    // An adorner handle reports the shape it decorates, while a body press reports
                    // the visual's own shape.
                    if (capturedMouse is BaseAdornerElement adornerElement)
                        shapeLayer._processingShape = adornerElement.GcShape;
                    else
                    {
                        if (capturedMouse is WpfVisualShape visualShape)
                        {
                            shapeLayer._processingShape = visualShape.Shape;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the gesture state on every pane and optionally removes previews; it neither
        /// releases mouse capture nor clears _processingShape. Auto-scrolling is stopped even when
        /// the panes do not exist yet.
        /// </summary>
        internal void EndMouseProcessing(bool clearPreviewShapes = true)
        {
            var spread = Viewport.Spread;
            if (spread.ControlsCreated)
            {
                int rowViewportCount = spread.RowViewportCount;
                int columnViewportCount = spread.ColumnViewportCount;
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;
                        shapeLayer._processingMouseAction = ProcessingMouseAction.None;
                        shapeLayer._backupCommand = null;
                        shapeLayer._overcamePrecision = false;
                        shapeLayer._prepareToMoving = false;

                        // ProcessingMouseUp passes false after a right-button press, so the
                        // previews remain for the move menu to act on.
                        if (clearPreviewShapes)
                            shapeLayer.ClearPreviewShapes();
                    }
                }
            }

            StopAutoScroll();
        }

        /// <summary>
        /// Both scroll directions are cleared before the manager stops, so nothing is left set for
        /// the next drag. The info object is only touched while scrolling is active.
        /// </summary>
        private void StopAutoScroll()
        {
            var spread = Spread;
            var autoScrolling = spread.AutoScrollManager;
            if (autoScrolling.IsAutoScrolling)
            {
                _consummerInfo.IsAllowAutoHorizontalScroll = false;
                _consummerInfo.IsAllowAutoVerticalScroll = false;
                autoScrolling.Stop();
            }
        }

        #region ProcessingResizing

        /// <summary>
        /// Propagates a resize drag to every pane. Each pane stores the shape, anchor and ratios,
        /// works out flip flags, and either lays out light preview rectangles or re-measures the
        /// live shapes. With isFinish set, a resize command is built from this layer's anchor and
        /// ratios, all pane state and previews are cleared, the command is executed and adorners
        /// are rebuilt.
        /// </summary>
        internal void ProcessResizing(GrapeCity.Spreadsheet.Drawing.Shape shape, WpfRect shapeRect,
            ResizeAnchor resizeAnchor,
            double horizontal, double vertical, bool isFinish = false)
        {
            const System.Windows.Input.ModifierKeys ctrlKeyConst = System.Windows.Input.ModifierKeys.Control;

            // A shape that may not resize vertically gets no vertical change; otherwise a shape
            // that may not resize horizontally gets no horizontal change.
            if ((shape.CanSize & GrapeCity.Spreadsheet.Drawing.ResizeModes.Vertically) == 0)
                vertical = 0;
            else if ((shape.CanSize & GrapeCity.Spreadsheet.Drawing.ResizeModes.Horizontally) == 0)
                horizontal = 0;

            // This zoom includes the DPI scale, unlike ZoomScale.
            double zoomScale = GrapeCity.Spreadsheet.Utils.ZoomScaleIncludeDpi(this);
            var spread = Viewport.Spread;
            bool ctrlPress = System.Windows.Input.Keyboard.Modifiers.HasFlag(ctrlKeyConst);

            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;

            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;
                    shapeLayer._processingShape = shape;
                    shapeLayer._resizeAnchor = resizeAnchor;
                    shapeLayer._overcamePrecision = _overcamePrecision;
                    // Ratio is the drag distance over the current size, scaled by zoom. A 50-pixel
                    // drag on a 200-wide shape at zoom 1 gives 0.25; a zero-width shape stores 50
                    // itself.
                    shapeLayer._resizeWidthRatio = (shapeRect.Width == 0 ? horizontal : horizontal / shapeRect.Width) * zoomScale;
                    shapeLayer._resizeHeightRatio = (shapeRect.Height == 0 ? vertical : vertical / shapeRect.Height) * zoomScale;

                    // With Ctrl held, ShouldFlip is given half the width and height as its
                    // threshold. A 200-wide shape at zoom 1 then flips once the drag passes 100
                    // instead of 200.
                    double resizeAreaWidth = ctrlPress ? shapeRect.Width / 2 : shapeRect.Width;
                    double resizeAreaHeight = ctrlPress ? shapeRect.Height / 2 : shapeRect.Height;
                    
                    shapeLayer.ShouldFlip(resizeAnchor,
                        horizontal, vertical,
                        resizeAreaWidth / zoomScale,
                        resizeAreaHeight / zoomScale,
                        out shapeLayer._flipV,
                        out shapeLayer._flipH);

                    // Shapes that show a resizing preview get separate preview elements; other
                    // shapes are re-measured in place.
                    if (shape.ShowResizingPreview())
                    {
                        // The first call of a drag creates one preview per processing visual at
                        // its current absolute position; later calls only resize the existing
                        // previews.
                        if (!shapeLayer._overcamePrecision)
                        {
                            // Createing Resizing PreviewShape
                            var processingShapes = shapeLayer.GetProcessingVisualShapes(null);
                            int count = processingShapes.Count;
                            for (int index = 0; index < count; index++)
                            {
                                var previewShape = shapeLayer.CreatePreviewShape(processingShapes[index]);
                                processingShapes[index].PreviewShape = previewShape;
                                shapeLayer.Children.Add(previewShape);

                                // Previews are direct children of the layer, so a grouped shape's
                                // bounds are turned into absolute bounds before the scroll offset
                                // is removed.
                                var arrangeRect = GetAbsoluteRect(processingShapes[index]).ToWpfRect();
                                arrangeRect.Offset(-shapeLayer.Viewport.OffsetX, -shapeLayer.Viewport.OffsetY);

                                previewShape.Width = arrangeRect.Width;
                                previewShape.Height = arrangeRect.Height;
                                previewShape.Measure(arrangeRect.Size);
                                previewShape.Arrange(arrangeRect);
                            }
                        }
                        else
                            shapeLayer.AdjustResizePreviewShapes();
                    }
                    else
                    {
                        shapeLayer.InvalidateMeasure();

                        if (!shapeLayer._overcamePrecision)
                            if (ctrlPress)
                                shapeLayer.CloneSelectedShapesPrivate();
                    }
                }
            }

            // The command is built from this layer's fields, which the loop above has just set
            // because this layer is one of the panes; GetResizingRect may since have corrected the
            // ratios.
            if (isFinish)
            {
                var command = ShapeActionsCommand.Resize(
                   shape, _resizeAnchor,
                   new GrapeCity.Drawing.Size(_resizeWidthRatio, _resizeHeightRatio),
                    ctrlPress, false);

                var workbook = Worksheet.Workbook;
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;

                        // State and previews are reset on every pane before the command runs, so
                        // the redraw it causes no longer sees preview elements or a processing
                        // gesture.
                        shapeLayer._processingShape = null;
                        shapeLayer._flipH = false;
                        shapeLayer._flipV = false;
                        shapeLayer._resizeAnchor = ResizeAnchor.None;
                        shapeLayer._resizeWidthRatio = 0;
                        shapeLayer._resizeHeightRatio = 0;
                        shapeLayer._processingMouseAction = ProcessingMouseAction.None;
                        shapeLayer._overcamePrecision = false;
                        shapeLayer.ClearPreviewShapes();
                    }
                }

                // The resize is applied to the model only here, through the command manager.
                workbook.WorkbookSet.CommandManager.Execute(command, workbook, true);

                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;

                        // Adorners are created again for the resized selection on every pane.
                        shapeLayer.ShowAdornerPrivate();
                    }
                }
            }
        }

        /// <summary>
        /// Adds every ancestor visual's origin to the visual's own bounds. A child at (10, 5)
        /// inside a group at (100, 200) gives (110, 205).
        /// </summary>
        private DrawingRect GetAbsoluteRect(WpfVisualShape visualShape)
        {
            DrawingRect bounds = visualShape.Bounds;
            var parent = visualShape.VisualShapeParent;
            while (parent != null)
            {
                bounds.Offset(parent.Bounds.X, parent.Bounds.Y);
                parent = parent.VisualShapeParent;
            }
            return bounds;
        }

        /// <summary>
        /// Removes the preview element of every selected processing visual in this pane and
        /// detaches it from that visual.
        /// </summary>
        internal void ClearPreviewShapes()
        {
            var shapes = GetProcessingVisualShapes(null);
            int count = shapes.Count;
            for (int i = 0; i < count; i++)
            {
                Children.Remove(shapes[i].PreviewShape);
                shapes[i].PreviewShape = null;
            }
        }

        #endregion

        #region PrepareResizing

        /// <summary>
        /// Sets the preview rotation on every pane and refreshes their render transforms. With
        /// Shift held, the angle snaps so the resulting rotation is a multiple of 15 degrees.
        /// </summary>
        internal void ProcessRotate(WpfVisualShape visualShape, double angle)
        {
            const System.Windows.Input.ModifierKeys ctrlShiftKeyConst = System.Windows.Input.ModifierKeys.Shift | System.Windows.Input.ModifierKeys.Control;
            const System.Windows.Input.ModifierKeys ctrlKeyConst = System.Windows.Input.ModifierKeys.Control;

            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            bool ctrlPress = System.Windows.Input.Keyboard.Modifiers.HasFlag(ctrlKeyConst);
            bool shiftPress = (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift) ||
                System.Windows.Input.Keyboard.Modifiers.HasFlag(ctrlShiftKeyConst));

            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;

                    if (shiftPress)
                    {
                        // For angle 37 and current Rotation 20: 15 * (int)(37 / 15) is 30, minus
                        // 20 % 15 (which is 5), giving 25, so the shape ends at 45. The cast
                        // truncates toward zero, so -37 snaps to -30.
                        double offsetAngle = (15 * (int)(angle / 15)) - _processingShape.Rotation % 15;
                        shapeLayer._rotatingAngle = offsetAngle;
                    }
                    else
                        shapeLayer._rotatingAngle = angle;
                    shapeLayer._overcamePrecision = _overcamePrecision;
                    shapeLayer.UpdateRenderTransforms();
                }
            }
        }

        /// <summary>
        /// Re-lays every resize preview at the rectangle GetResizingRect computes now. It is called
        /// on resize moves after the threshold and whenever Ctrl goes down or up, so the preview
        /// follows the changed modifier.
        /// </summary>
        private void AdjustResizePreviewShapes()
        {
            var shapes = GetProcessingVisualShapes(null);
            int count = shapes.Count;
            for (int i = 0; i < count; i++)
            {
                var previewShape = shapes[i].PreviewShape;
                var arrangeRect = GetResizingRect(shapes[i]).ToWpfRect();
                previewShape.Width = arrangeRect.Width;
                previewShape.Height = arrangeRect.Height;
                previewShape.Measure(arrangeRect.Size);
                previewShape.Arrange(arrangeRect);
            }
        }
        #endregion

        #region UpdateRenderTransforms

        /// <summary>
        /// Reapplies each top-level visual's model transform using its bounds moved to the origin,
        /// since transforms are applied in the element's local space.
        /// </summary>
        private void ResetTransform()
        {
            if (_shapes.Count > 0)
            {
                for (var index = 0; index < _shapes.Count; index++)
                {
                    DrawingRect bounds = new DrawingRect(new DrawingPoint(), _shapes[index].Bounds.Size);
                    _shapes[index].ApplyTransform(_shapes[index].Shape, bounds);
                }
            }
        }

        /// <summary>
        /// Combines each processing visual's model transform with the gesture transform and applies
        /// the result to the visual's preview when there is one, or to the visual itself. When no
        /// gesture transform applies, the model transform is put back.
        /// </summary>
        private void UpdateRenderTransforms()
        {
            var shapes = GetProcessingVisualShapes(null);
            int count = shapes.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var wpfVisualShape = shapes[i];
                    // A preview, when present, carries the transform so the original stays where
                    // it was.
                    var targetShape = wpfVisualShape.PreviewShape ?? wpfVisualShape;
                    WpfTransform originalTransform = wpfVisualShape.GetTransform();
                    WpfTransform processingTransform = GetProcessingTransform(wpfVisualShape);
                    if (processingTransform != null)
                    {
                        // An existing TransformGroup gets the gesture transform appended to it.
                        if (originalTransform is TransformGroup group1)
                        {
                            group1.Children.Add(processingTransform);
                        }
                        else if (originalTransform != null)
                        {
                            // A single model transform is wrapped with the gesture transform in a
                            // new group, model transform first.
                            var group2 = new TransformGroup();
                            group2.Children.Add(originalTransform);
                            group2.Children.Add(processingTransform);
                            targetShape.RenderTransform = group2;
                        }
                        else
                        {
                            targetShape.RenderTransform = processingTransform;
                        }
                    }
                    else
                    {
                        // Outside a rotation, the element shows just its model transform again.
                        targetShape.RenderTransform = originalTransform;
                    }
                }
            }
        }

        /// <summary>
        /// Only a rotation produces a gesture transform, and only for shapes that may rotate; moves
        /// and resizes are shown through arrangement and previews instead.
        /// </summary>
        private WpfTransform GetProcessingTransform(WpfVisualShape wpfVisualShape)
        {
            switch (_processingMouseAction)
            {
                case ProcessingMouseAction.None:
                case ProcessingMouseAction.Move:
                case ProcessingMouseAction.Resize:
                case ProcessingMouseAction.AdjustHandles:
                case ProcessingMouseAction.InsideObject:
                case ProcessingMouseAction.Connecting:
                    break;

                case ProcessingMouseAction.Rotate:
                    if (wpfVisualShape.Shape.CanRotate)
                    {
                        return new RotateTransform(_rotatingAngle);
                    }

                    break;
            }
            return null;
        }

        /// <summary>
        /// Collects the visuals that a gesture acts on. A selected visual without selected children
        /// is taken itself; a selected visual with selected children is replaced by the result of
        /// searching inside it, so a group with one selected child yields that child and not the
        /// group.
        /// </summary>
        private List<WpfVisualShape> GetProcessingVisualShapes(WpfVisualShape parent)
        {
            var shapes = new List<WpfVisualShape>();
            // A null parent means the top-level list of this layer; otherwise the children of the
            // given visual are searched.
            int count = parent == null ? _shapes.Count : parent.ChildCount;
            if (count > 0)
            {
                for (var index = 0; index < count; index++)
                {
                    WpfVisualShape wpfVisualShape = parent == null ? _shapes[index] : parent[index] as WpfVisualShape;
                    // An unselected visual is skipped along with everything inside it.
                    if (wpfVisualShape.Shape.Selected)
                    {
                        if (wpfVisualShape.ContainsSelectedChild() == false)
                            shapes.Add(wpfVisualShape);
                        else
                        {
                            shapes.AddRange(GetProcessingVisualShapes(wpfVisualShape));
                        }
                    }
                }
            }
            return shapes;
        }

        #endregion

        #region ProcessAdjustHandle

        /// <summary>
        /// On completion, executes the adjust-handle command and then clears and re-measures every
        /// pane so the changed geometry is drawn fresh. During the drag it only passes the
        /// threshold flag to every pane.
        /// </summary>
        internal void ProcessAdjustHandle(GrapeCity.Spreadsheet.Drawing.Shape shape, int adjustHandleIndex, bool completed,
            double value1, double value2)
        {
            if (completed)
            {
                var command = new ShapeActionsCommand(shape, adjustHandleIndex, value1, value2);
                Workbook wb = Worksheet.Workbook;
                wb.WorkbookSet.CommandManager.Execute(command, wb, true);
            }

            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;

                    if (completed)
                    {
                        shapeLayer.Clear();

                        shapeLayer.InvalidateMeasure();
                    }
                    else
                    {
                        shapeLayer._overcamePrecision = _overcamePrecision;
                    }
                }
            }
        }

        #endregion

        #region ProcessConnecting
        /// <summary>
        /// Updates a connector while one of its ends is dragged. Processing objects fade to 0.6
        /// opacity in every pane during the drag and return to 1 on completion. The dragged end is
        /// disconnected and, if a site is under the pointer, connected to it. On completion the
        /// backup command is undone and a command connects or moves that end in the model.
        /// </summary>
        internal void ProcessConnecting(GrapeCity.Spreadsheet.Drawing.ConnectionShape connectionShape, ConnectionSiteAdorner targetAdornerShape,
            GrapeCity.Spreadsheet.Drawing.Shape targetConnectingShape,
            ConnectorDirection connectorDirection, double horizontal, double vertical, bool completed = false)
        {
            GrapeCity.Spreadsheet.Drawing.IShape shape = connectionShape;
            var connector = shape.ConnectorFormat;

            // These objects come from the worksheet drawing and may include shapes in any pane, so
            // each pane looks up its own visual for them.
            var targetShapes = Worksheet.Drawing.GetProcessingDrawingObjects();
            if (targetShapes != null)
            {
                var spread = Viewport.Spread;
                var rowViewportCount = spread.RowViewportCount;
                var columnViewportCount = spread.ColumnViewportCount;
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;

                        for (int index = 0; index < targetShapes.Length; index++)
                        {
                            var shapeChild = shapeLayer.FindWpfVisualShape(targetShapes[index]);
                            if (shapeChild != null)
                            {
                                if (completed)
                                    shapeChild.Opacity = 1;
                                else
                                    shapeChild.Opacity = 0.6;
                            }
                        }
                    }
                }
            }

            var connectorAdorner = FindShapeAdorner(connectionShape);
            connectorAdorner.Hide();

            // Only the end named by connectorDirection changes; the other end keeps its
            // connection.
            if (connectorDirection == ConnectorDirection.Begin)
            {
                // A connected end is released and the connector re-laid before a new target is
                // tried, so moving between sites never leaves two connections on one end.
                if (connector.BeginConnected)
                {
                    connectionShape.BeginDisconnect();
                    connectionShape.AutoLayout(false, true);
                }

                // The site index identifies which connection site of the target shape is used.
                if (targetAdornerShape != null)
                    connectionShape.BeginConnect(targetAdornerShape.GcShape, targetAdornerShape._index, true);

                if (connectorAdorner != null)
                {
                    connectorAdorner.UpdateAdjustmentPoints();
                }
            }
            else
            {
                if (connector.EndConnected)
                {
                    connectionShape.EndDisconnect();
                    connectionShape.AutoLayout(false, true);
                }

                if (targetAdornerShape != null)
                    connectionShape.EndConnect(targetAdornerShape.GcShape, targetAdornerShape._index, true);

                if (connectorAdorner != null)
                {
                    connectorAdorner.UpdateAdjustmentPoints();
                }
            }

            // The preview changes are undone first, so the command starts from the geometry
            // captured when the gesture began.
            if (completed)
            {
                RestoreData();

                ShapeActionsCommand command;
                if (targetAdornerShape != null)
                {
                    command = new ShapeActionsCommand(connectionShape,
                        targetAdornerShape.GcShape, targetAdornerShape._index, connectorDirection);
                }
                else
                {
                    // A free begin end is moved as the top-left corner and a free end end as the
                    // bottom-right corner, by the drag distance.
                    var resizeAnchor = connectorDirection == ConnectorDirection.Begin ?
                        ResizeAnchor.TopLeft : ResizeAnchor.BottomRight;
                    command = new ShapeActionsCommand(connectionShape, (GrapeCity.Spreadsheet.Drawing.Shape[])null, resizeAnchor, horizontal, vertical, false,
                        true);
                }

                var wb = Worksheet.Workbook;
                wb.WorkbookSet.CommandManager.Execute(command, wb, true);
                // The adorner of the shape that was connected to is hidden after the command.
                if (targetConnectingShape != null)
                {
                    var connectWpfVisualShape = FindShapeAdorner(targetConnectingShape);
                    if (connectWpfVisualShape != null)
                        connectWpfVisualShape.Hide();
                }

                if (connectorAdorner != null)
                {
                    connectorAdorner.Children.Clear();
                    connectorAdorner.InvalidateMeasure();
                }

                ClearPreviewShapes();
            }
        }

        #endregion

        #region SaveState

        /// <summary>
        /// Saves the current geometry of the shape in a resize command with no anchor and zero
        /// size, used only as an undo snapshot, and gives that command to every pane.
        /// </summary>
        internal void SaveState(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            var command = ShapeActionsCommand.Resize(
                shape, ResizeAnchor.None, new GrapeCity.Drawing.Size(), false, false);
            command.SaveUndoState();
            SaveCommand(command);
        }

        /// <summary>
        /// Clears the shape's cached painting layout before saving an adjust-handle snapshot and
        /// sharing it with every pane.
        /// </summary>
        internal void SaveState(GrapeCity.Spreadsheet.Drawing.Shape shape, int index, double shapeAdjustHandleFirstValue, double shapeAdjustHandleSecondValue)
        {
            shape.WorksheetDrawing.ClearCachePaintingLayout(shape, false, true, false);

            var command = new ShapeActionsCommand(shape, index, shapeAdjustHandleFirstValue, shapeAdjustHandleSecondValue);
            command.SaveUndoState();
            SaveCommand(command);
        }

        /// <summary>
        /// Every pane keeps the same command instance, so any pane's RestoreData can undo it once.
        /// </summary>
        private void SaveCommand(Command command)
        {
            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;
                    shapeLayer._backupCommand = command;
                }
            }
        }

        /// <summary>
        /// Undoes the backup command, clears it on every pane, and invalidates each affected shape
        /// on every pane so its visual shows the restored geometry. With no backup command it does
        /// nothing, so calling it more than once is harmless.
        /// </summary>
        private void RestoreData()
        {
            if (_backupCommand != null)
            {
                // The affected shapes, connectors included, are read from the selection before the
                // undo runs.
                var selectedDrawingObjects = Worksheet.Drawing.SelectedDrawingObjects;
                var shape = GetProcessingDrawingObjects(selectedDrawingObjects, true);

                _backupCommand.Undo(true);

                var spread = Viewport.Spread;
                var rowViewportCount = spread.RowViewportCount;
                var columnViewportCount = spread.ColumnViewportCount;
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;
                        shapeLayer._backupCommand = null;

                        if (shape != null && shape.Length > 0)
                        {
                            for (var index = 0; index < shape.Length; index++)
                            {
                                shapeLayer.Invalidate(shape[index]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the selection into the shapes a gesture acts on. A selected group stands for its
        /// selected children, or for itself when GetSelectedChilds returns null. With
        /// includeConnectors, connectors attached to these shapes are added when both ends are on
        /// selected shapes, an end is free, or both ends are on the same shape. A null selection
        /// returns null.
        /// </summary>
        private GrapeCity.Spreadsheet.Drawing.Shape[] GetProcessingDrawingObjects(
            GrapeCity.Spreadsheet.Drawing.DrawingObject[] selectedDrawingObjects, bool includeConnectors = false)
        {
            if (selectedDrawingObjects != null)
            {
                var arrShape = new List<GrapeCity.Spreadsheet.Drawing.Shape>();
                for (var index = 0; index < selectedDrawingObjects.Length; index++)
                {
                    // skip unselected DrawingObject
                    GrapeCity.Spreadsheet.Drawing.Shape shape = selectedDrawingObjects[index] as GrapeCity.Spreadsheet.Drawing.Shape;
                    // Objects no longer marked selected are skipped.
                    if (!shape.Selected)
                        continue;

                    if (shape is GroupShape)
                    {
                        GrapeCity.Spreadsheet.Drawing.Shape[] groupShapes = ((GroupShape)shape).GetSelectedChilds();
                        if (groupShapes != null)
                            arrShape.AddRange(groupShapes);
                        else
                            arrShape.Add(shape as GroupShape);
                    }
                    else
                    {
                        arrShape.Add(shape);
                    }
                }
                if (includeConnectors)
                {
                    List<ConnectionShape> connectors = new List<ConnectionShape>();
                    for (int i = 0; i < arrShape.Count; i++)
                    {
                        if (arrShape[i].Connectors.Length > 0)
                        {
                            for (int j = 0; j < arrShape[i].Connectors.Length; j++)
                            {
                                var connector = arrShape[i].Connectors[j];
                                var connectorFormat = ((IShape)connector).ConnectorFormat;
                                // With shapes A and B joined by a connector, the connector is
                                // included when both A and B are selected but left out when only A
                                // is.
                                if (connectorFormat.BeginConnectedShape == connectorFormat.EndConnectedShape ||
                                (connectorFormat.BeginConnectedShape == null || connectorFormat.EndConnectedShape == null ||
                                (connectorFormat.BeginConnectedShape.Selected && connectorFormat.EndConnectedShape.Selected)))
                                {
                                    // A connector shared by two selected shapes is met twice; the
                                    // Contains check adds it only once.
                                    if (connectors.Contains(connector) == false)
                                        connectors.Add(connector);
                                }
                            }
                        }
                    }

                    if (connectors.Count > 0)
                        arrShape.AddRange(connectors);
                }

                return arrShape.ToArray();
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Clears every pane and re-measures it, so all visuals and adorners are built again from
        /// the model.
        /// </summary>
        private void Invalidate()
        {
            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;
                    shapeLayer.Clear();
                    shapeLayer.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Updates adorners on every pane once the spread's panes exist. With updateZOrderOnly,
        /// existing adorners are only moved behind the other children in the collection; otherwise
        /// every adorner is removed and created again for the current selection.
        /// </summary>
        internal void ShowAdorner(bool updateZOrderOnly = false)
        {
            var spread = Viewport.Spread;
            // Plane not created yet
            if (!spread.ControlsCreated)
                return;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (var i = 0; i < rowViewportCount; i++)
            {
                for (var j = 0; j < columnViewportCount; j++)
                {
                    var pane = (SpreadsheetPane)spread.GetPane(i, j);
                    var viewport = pane.Viewport;
                    if (updateZOrderOnly)
                        viewport.ShapesLayer.UpdateAdornerZOrder();
                    else
                    {
                        viewport.ShapesLayer.HideAdornersPrivate(true);
                        viewport.ShapesLayer.ShowAdornerPrivate();
                    }
                }
            }
        }

        /// <summary>
        /// Reorders Children so adorners end up after all non-adorner children, which places them
        /// above the shapes. For [S1, A1, S2], S2 is taken from the back and inserted at the first
        /// adorner, giving [S1, S2, A1]. It does nothing during a gesture or without a selection.
        /// </summary>
        private void UpdateAdornerZOrder()
        {
            if (IsProcessing || !Worksheet.Drawing.ContainsSelectedDrawingObjects)
                return;

            // Bubble front only adorner ShapeAdorner
            var children = Children;
            // front advances to the first adorner and back retreats to the last non-adorner; while
            // back lies beyond front, that element is moved in front of the adorner.
            var front = 0;
            var back = children.Count - 1;
            while (front < back)
            {
                while (back > front && children[back] is ShapeAdorner)
                    back--;

                if (front >= back)
                    break;

                while (front < back && !(children[front] is ShapeAdorner))
                    front++;

                if (front >= back)
                    break;

                var last = children[back];
                children.RemoveAt(back);
                children.Insert(front, last);
                front++;
            }
        }

        /// <summary>
        /// Adds an adorner for every selected top-level visual, with its transform applied from the
        /// visual's bounds. It does not remove existing adorners, so callers remove them first. It
        /// does nothing during a gesture or when nothing is selected.
        /// </summary>
        private void ShowAdornerPrivate()
        {
            if (IsProcessing || !Worksheet.Drawing.ContainsSelectedDrawingObjects)
                return;

            int count = _shapes.Count;
            for (var index = 0; index < count; index++)
            {
                WpfVisualShape wpfVisualShape = _shapes[index];
                if (wpfVisualShape.Shape.Selected)
                {
                    var adorner = new ShapeAdorner(this, wpfVisualShape, true);
                    _shapeSelections.Add(adorner);
                    Children.Add(adorner);
                    adorner.ApplyTransform(wpfVisualShape.Bounds);
                }
            }
            InvalidateMeasure();
        }

        /// <summary>
        /// Returns the drawing objects whose area overlaps this viewport's cell range, widened by
        /// the adorner margin, so a shape just outside still gets a visual and its handles can
        /// show. The query uses unzoomed sheet coordinates.
        /// </summary>
        private GrapeCity.Spreadsheet.Drawing.DrawingObject[] GetShapes(GrapeCity.Spreadsheet.Drawing.WorksheetDrawing worksheetDrawing,
            Viewport viewport, bool selectedOnly)
        {
            Reference viewportReference = new Reference(viewport.Row, viewport.Column, viewport.Row2, viewport.Column2);
            WpfRect rect = viewport.GetRangeBounds(viewportReference, false);
            // A viewport whose range has no width or height yields no shapes.
            if (rect.Width == 0 || rect.Height == 0)
                return null;

            // The range bounds are moved from viewport to sheet coordinates by adding the scroll
            // offset.
            rect.Offset(viewport.OffsetX, viewport.OffsetY);
            float adjustMargin = Math.Max((float)BaseAdornerElement.MOVING_SIZE, 18f); // move size always large than resizing or rotate size
            rect.Inflate(BaseAdornerElement.DISTANCE_FROM_RECT + adjustMargin, BaseAdornerElement.DISTANCE_FROM_RECT + adjustMargin);
            // Widening near the sheet origin must not produce negative coordinates.
            rect.X = Math.Max(0, rect.X);
            rect.Y = Math.Max(0, rect.Y);

            double zoomScale = Spread.LayoutData.Zoom;
            // Pixels become model units; at zoom 2, a left edge of 400 becomes 200.
            rect.Scale(1 / zoomScale, 1 / zoomScale);

            var shapes = worksheetDrawing.QueryPaintObjects(rect.X, rect.Y, rect.Right, rect.Bottom);
            if (shapes == null)
                return null;

            // Only selected objects are kept, and the array grows by one for each one found.
            if (selectedOnly)
            {
                var object1 = new GrapeCity.Spreadsheet.Drawing.DrawingObject[0];
                for (var index = 0; index < shapes.Length; index++)
                {
                    GrapeCity.Spreadsheet.Drawing.DrawingObject shape = shapes[index];
                    GrapeCity.Spreadsheet.Drawing.Shape abstractShape = shape as GrapeCity.Spreadsheet.Drawing.Shape;
                    int length = object1.Length;
                    if (abstractShape.Selected)
                    {
                        Array.Resize(ref object1, length + 1);
                        object1[length] = abstractShape;
                    }
                }
                return object1;
            }

            // In print view only printable objects are returned.
            if (IsPrinting)
            {
                return worksheetDrawing.GetPrintableDrawingObjects(shapes);
            }

            return shapes;
        }


        /// <summary>
        /// Set on every pane when the mouse goes down on a movable shape. OnMouseMove then treats
        /// movement as a drag of the selection.
        /// </summary>
        private bool _prepareToMoving { get; set; } = false;

        /// <summary>
        /// Handles a press on the layer. Modeless selection swallows it. A right press marks every
        /// pane and lets a chart cancel it through BeforeRightClick. A cell edit is committed
        /// first. The source then decides the path: handle adorners only prepare auto-scroll;
        /// boundary adorners and shape bodies update the selection. Finally, on an unprotected
        /// sheet, every pane records the start of a possible move.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            var spread = Spread;
            if (spread.IsModelessSelecting)
            {
                e.Handled = true;
                return;
            }

            var doubleClicked = false;
            if (e.ChangedButton == MouseButton.Right)
            {
                // Reset on every right press, so only the current press can suppress the context
                // menu.
                _chartBeforeRightClickHandled = false;
                var rowViewportCount = spread.RowViewportCount;
                var columnViewportCount = spread.ColumnViewportCount;
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = (SpreadsheetPane)spread.GetPane(i, j);
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;
                        shapeLayer._processingRightMouse = true;
                    }
                }

                Shape shape = null;
                // The clicked shape is found from a visual shape, an adorner, or the nearest
                // visual-shape ancestor of the element hit.
                if (e.OriginalSource is WpfVisualShape wpfShape)
                    shape = wpfShape.Shape;
                else if (e.OriginalSource is BaseAdornerElement adornerElement)
                    shape = adornerElement.VisualShape.Shape;
                else if (e.OriginalSource is DependencyObject dependencyObject)
                    shape = GetWpfVisualShape(dependencyObject);

                if (shape != null)
                {
                    // Only a shape belonging to a chart is offered to the chart's BeforeRightClick
                    // handler.
                    var chartShape = shape.FindChartShape(false) as GraphicFrame;
                    if (chartShape != null)
                    {
                        var chart = chartShape.GraphicObject as ChartObject;
                        var beforeRightOpenArgs = new CancelEventArgs();
                        chart.OnBeforeRightClick(this, beforeRightOpenArgs);
                        if (beforeRightOpenArgs.Cancel)
                        {
                            e.Handled = true;
                            _chartBeforeRightClickHandled = true;
                            base.OnMouseDown(e);
                            return;
                        }
                    }
                }
            }
            else
            {
                if (e.ClickCount == 2)
                    doubleClicked = true;
            }

            var result = false;
            // Shapes are handled unless a formula is being built on another sheet than the active
            // one.
            if (!spread.IsFormulaSelecting || spread.WorkingWorksheet == null ||
                      spread.WorkingWorksheet == spread.ActiveSheet)
            {
                // result remembers whether a cell edit was active. If stopping the edit is
                // cancelled, the press is dropped and the cell stays in edit mode.
                if ((result = spread.IsEditing) == true)
                {
                    var accepted = spread.StopCellEditing(false);
                    if (accepted == StopEditingResult.Cancel)
                        return;
                }

                var viewportPoint = GetPointOnViewport(e);
                // Modifiers is compared as a whole set, so only Ctrl alone or Shift alone counts;
                // Ctrl+Shift counts as neither.
                bool ctrl = Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift;
                var drawing = Worksheet.Drawing;
                var source = e.OriginalSource;
                Shape adornerShape;

                // Rotate, resize and adjust handles start their own drags; here the press only
                // settles the selection and prepares auto-scroll.
                if (source is RotateHandlerAdorner || source is ResizeAnchorAdorner || source is AdjustHandleAdorner)
                {
                    e.Handled = true;
                    adornerShape = ((BaseAdornerElement)source).GcShape;
                    var groupShape = adornerShape as GroupShape;
                    // Pressing a handle of the only selected object, when that object is a group,
                    // selects the group alone again, dropping any selected children, and rebuilds
                    // the adorners.
                    if (groupShape != null && drawing.SelectedDrawingObjectCount == 1)
                    {
                        if (ctrl && groupShape.ContainsSelectedChild() == false && _processingRightMouse == false)
                            _selectShapeWhenMouseUp = true;
                        drawing.Deselect(null, false, false);
                        drawing.Select(adornerShape, true, false, false, false);
                        ShowAdorner(false);
                    }
                    else if (_processingRightMouse == false)
                        _selectShapeWhenMouseUp = true;

                    spread.InvalidateSelections(false);
                    PrepareAutoScrollConsummerInfo(viewportPoint, e.ChangedButton, e.ClickCount);
                    if (IsShapeTextEditing)
                        StopShapeEditing(false);
                    return;
                }

                // A press on a selection boundary selects a group immediately when no modifier is
                // held, but defers the choice to mouse up when Ctrl or Shift is held.
                if (source is BoundaryAdorner boundaryAdorner)
                {
                    adornerShape = boundaryAdorner.GcShape;
                    if (adornerShape is GroupShape)
                    {
                        if (ctrl)
                        {
                            if (_processingRightMouse == false)
                                _selectShapeWhenMouseUp = true;
                        }
                        else
                        {
                            drawing.Deselect(null, false, false);
                            drawing.Select(adornerShape, true, false, false, false);
                            _contextMenu = null;
                            ShowAdorner(false);
                        }
                    }
                    else
                    {
                        var root = adornerShape.Root;
                        // For charts, a press on the chart frame selects the chart, while a press
                        // on a chart part selects that part inside the chart.
                        if (root.Type == GrapeCity.Spreadsheet.Drawing.ShapeType.Chart)
                        {
                            if (ReferenceEquals(root, adornerShape))
                            {
                                drawing.Deselect(null, false, false);
                                drawing.Select(adornerShape, true, true, false, false);
                            }
                            else
                            {
                                ((ICompositeShape)root).Select(adornerShape);
                            }
                            ShowAdorner(false);
                        }
                        else if (_processingRightMouse == false)
                        {
                            _selectShapeWhenMouseUp = true;
                        }
                    }
                }
                else
                {
                    WpfVisualShape visualShape = null;
                    Shape selectedShape;
                    // A 3D visual is hit-tested through its 3D content; a press that hits nothing
                    // in it is ignored.
                    if (source is Viewport3D viewport3D)
                    {
                        var visualShape3D = viewport3D.Parent as WpfVisualShape3D;
                        selectedShape = visualShape3D.HitTest(this, e.GetPosition(viewport3D));
                        if (selectedShape == null)
                            return;
                        visualShape = visualShape3D;
                        _selectShapeWhenMouseUp = false;
                    }
                    else
                    {
                        if (source is WpfVisualShape wpfVisualShape)
                            visualShape = wpfVisualShape;
                        else if (source is DependencyObject ancestor)
                        {
                            // Walks up the visual tree from the element hit to the nearest
                            // WpfVisualShape. An element with no visual parent is taken to be
                            // raised by a visual shape through e.Source.
                            ancestor = VisualTreeHelper.GetParent(ancestor);
                            if (ancestor == null)
                                visualShape = (WpfVisualShape)e.Source;

                            while (ancestor != null)
                            {
                                if (ancestor is WpfVisualShape visualShapeN)
                                {
                                    visualShape = visualShapeN;
                                    break;
                                }

                                ancestor = VisualTreeHelper.GetParent(ancestor);
                            }
                        }

                        if (visualShape == null)
                        {
                            base.OnMouseDown(e);
                            return;
                        }

                        // The nearest selectable shape at or above the hit is used. If there is
                        // none, the root is used when it is selectable and selection waits for
                        // mouse up; otherwise the press is ignored.
                        var selectableShape = GetSelectableVisualShape(visualShape);
                        if (selectableShape == null)
                        {
                            selectedShape = visualShape.Shape.Root;
                            if (!selectedShape.Selectable)
                                return;
                            _selectShapeWhenMouseUp = true;
                        }
                        else
                        {
                            visualShape = selectableShape;
                            selectedShape = visualShape.Shape;
                            _selectShapeWhenMouseUp = false;
                        }
                    }

                    // Capture keeps the following moves and the release on this visual, even when
                    // the pointer leaves it.
                    visualShape.CaptureMouse();

                    var rootShape = selectedShape.Root;
                    if (selectedShape.Selected == false)
                    {
                        // add is true without the Ctrl or Shift modifier and always for a chart
                        // root; it is passed on as the second argument of Select.
                        bool add = !ctrl || rootShape.Type == GrapeCity.Spreadsheet.Drawing.ShapeType.Chart;

                        // A part inside an unselected composite is reached in steps: the first
                        // press selects the root; a later press inside a root that already has a
                        // selected child selects the part itself.
                        if (selectedShape.IsAssignedAction() == false && !ReferenceEquals(rootShape, selectedShape))
                        {
                            if (!rootShape.Selected)
                            {
                                drawing.Select(rootShape, add, true, true, false);
                                var chartShape = selectedShape.FindChartShape(false);
                                if (chartShape != null && e.ChangedButton == MouseButton.Left)
                                {
                                    var chartObject = (ChartObject)((GraphicFrame)chartShape).GraphicObject;
                                    SelectChartElement(chartObject, selectedShape);
                                }

                                _contextMenu = null;
                                ShowAdorner(false);
                            }
                            else
                            {
                                // Once the root already has a selected child, a press on another
                                // part moves the selection to that part.
                                if (((ICompositeShape)rootShape).ContainsSelectedChild())
                                {
                                    drawing.Select(selectedShape, add, true, false, false);
                                    _contextMenu = null;
                                    ShowAdorner(false);
                                }
                                else
                                {
                                    var chartShape = selectedShape.FindChartShape(false);
                                    if (chartShape != null && e.ChangedButton == MouseButton.Left)
                                    {
                                        var chartObject = (ChartObject)((GraphicFrame)chartShape).GraphicObject;
                                        SelectChartElement(chartObject, selectedShape);
                                        ShowAdorner(false);
                                    }
                                    else if (_processingRightMouse == false)
                                        _selectShapeWhenMouseUp = true;
                                }
                            }
                        }
                        else
                        {
                            drawing.Select(selectedShape, add, true, true, false);
                            _contextMenu = null;
                            ShowAdorner(false);
                        }
                    }
                    else
                    {
                        // Pressing a selected shape that has selected children selects that shape
                        // alone.
                        if (visualShape.ContainsSelectedChild())
                        {
                            drawing.Deselect(null, false, false);
                            drawing.Select(selectedShape, true, true, false, false);
                            _contextMenu = null;
                            ShowAdorner(false);
                        }
                        else
                        {
                            var chartShape = selectedShape.FindChartShape(false);
                            if (chartShape != null && e.ChangedButton == MouseButton.Left)
                            {
                                var chartObject = (ChartObject)((GraphicFrame)chartShape).GraphicObject;
                                SelectChartElement(chartObject, selectedShape);
                                ShowAdorner(false);
                            }
                            else if (_processingRightMouse == false)
                                _selectShapeWhenMouseUp = true;
                        }
                    }

                    // A double click on a non-chart shape selects it and opens its text for
                    // editing, then consumes the press so no move starts. StartShapeEditing
                    // returns when CanEditText is null, so only true opens the editor.
                    if (doubleClicked)
                    {
                        if (rootShape.Type != GrapeCity.Spreadsheet.Drawing.ShapeType.Chart)
                        {
                            drawing.Deselect(null, false, false);
                            drawing.Select(selectedShape, !ctrl, true, false, false);
                            _contextMenu = null;
                            ShowAdorner(false);

                            if (selectedShape.CanEditText != false)
                            {
                                string textOfShape = ((IShape)selectedShape).TextFrame.TextRange.Text;
                                StartShapeEditing(selectedShape, textOfShape);
                            }
                        }
                        e.Handled = true;
                        return;
                    }

                    if (IsShapeTextEditing)
                        StopShapeEditing(false);
                    // The press only committed a cell edit; the shape is selected but no move is
                    // prepared.
                    if (result)
                    {
                        e.Handled = true;
                        spread.InvalidateSelections(false);
                        return;
                    }

                    adornerShape = selectedShape;
                }

                // On a sheet whose protection disallows selection, the press is consumed before
                // any move is prepared.
                if (!BelnoRex.IsAllowedTo(Worksheet, WorksheetLocks.SelectProtection))
                {
                    e.Handled = true;
                    return;
                }

                // A move is prepared on every pane unless the shape cannot move or a move is
                // already running.
                if (adornerShape.CanMove != GrapeCity.Spreadsheet.Drawing.Moving.None &&
                    _processingMouseAction != ProcessingMouseAction.Move)
                {
                    // ProcessingMouseDown for moving
                    var rowViewportCount = spread.RowViewportCount;
                    var columnViewportCount = spread.ColumnViewportCount;
                    for (int i = 0; i < rowViewportCount; i++)
                    {
                        for (int j = 0; j < columnViewportCount; j++)
                        {
                            var pane = (SpreadsheetPane)spread.GetPane(i, j);
                            var spreadPane = pane;
                            var viewport = spreadPane.Viewport;
                            var shapeLayer = viewport.ShapesLayer;
                            // A selected shape moves by itself; an unselected part moves its whole
                            // root.
                            shapeLayer._processingShape = adornerShape.Selected ? adornerShape : adornerShape.Root;
                            var shapeRect = GetShapeRect(shapeLayer._processingShape, false);

                            shapeLayer._prepareToMoving = true;
                            viewportPoint = shapeLayer.GetPointOnViewport(e);
                            shapeLayer._lastMouseY = viewportPoint.Y;
                            shapeLayer._lastMouseX = viewportPoint.X;
                            // The press offset is kept per pane, because each pane's point
                            // includes its own scroll offset.
                            shapeLayer._lastOffsetX = viewportPoint.X - shapeRect.X;
                            shapeLayer._lastOffsetY = viewportPoint.Y - shapeRect.Y;
                            shapeLayer._movingTranslateX = 0;
                            shapeLayer._movingTranslateY = 0;
                            shapeLayer.PrepareAutoScrollConsummerInfo(viewportPoint, e.ChangedButton, e.ClickCount);
                        }
                    }
                }

                e.Handled = true;
                spread.InvalidateSelections(false);
                _lastHitTestResult = null;
                spread.HideToolTip();
                return;
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Shapes that show a resizing preview get a half-transparent white rectangle with a grey
        /// border, tagged with the shape so OnMouseMove can map it back; every other shape is
        /// previewed by a clone of its visual.
        /// </summary>
        private FrameworkElement CreatePreviewShape(WpfVisualShape visualShape)
        {
            var shape = visualShape.Shape;
            if (shape.ShowResizingPreview())
            {
                var rectangle = new WpfRectangle();
                rectangle.Tag = shape;
                rectangle.Fill = new WpfSolidColorBrush(System.Windows.Media.Color.FromArgb(128, 255, 255, 255));
                rectangle.Stroke = new WpfSolidColorBrush(System.Windows.Media.Color.FromArgb(255, 192, 192, 192));
                rectangle.StrokeThickness = 1;

                return rectangle;
            }
            else
                return visualShape.Clone(this);
        }

        /// <summary>
        /// Selects a chart element from a hit on a chart part. For data series and data labels, the
        /// first press selects the series-level result built by CreateSeriesHitTest or
        /// CreateDataLabelHitTest; a later press on the same series in the same chart passes the
        /// element's own result. The legend works the same way, and series lines always take the
        /// series-lines result.
        /// </summary>
        private void SelectChartElement(ChartObject chartObject, GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            var hitTest = ChartHitTestResult.FromElement(shape);

            if (hitTest != null)
            {
                var oldHitTest = ChartHitTestResult.FromElement(chartObject);
                switch (hitTest.Type)
                {
                    case ChartHitTestType.DataSeries:
                        // A new selection is needed when nothing was selected, another kind of
                        // element was selected, or the chart or series differs.
                        var selectSeries = (oldHitTest == null || oldHitTest.Type != ChartHitTestType.DataSeries ||
                            hitTest.Chart != oldHitTest.Chart || !hitTest.Series.Equals(oldHitTest.Series));
                        chartObject.Select(selectSeries ? hitTest.CreateSeriesHitTest() : hitTest, true);
                        break;

                    case ChartHitTestType.DataLabel:
                        var selectDataLabel = (oldHitTest == null || oldHitTest.Type != ChartHitTestType.DataLabel ||
                            hitTest.Chart != oldHitTest.Chart || !hitTest.Series.Equals(oldHitTest.Series));
                        chartObject.Select(selectDataLabel ? hitTest.CreateDataLabelHitTest() : hitTest, true);
                        break;

                    case ChartHitTestType.SeriesLines:
                        chartObject.Select(hitTest.CreateSeriesLinesHitTest(), true);
                        break;

                    case ChartHitTestType.Legend:
                        var selectLegend = (oldHitTest == null || oldHitTest.Type != ChartHitTestType.Legend);
                        chartObject.Select(selectLegend ? hitTest.CreateLegendHitTest() : hitTest, true);
                        break;

                    default:
                        chartObject.Select(hitTest, true);
                        break;
                }
            }
            else
                chartObject.Select((ChartHitTestResult)null, true);
        }

        /// <summary>
        /// Climbs the shape's parents until a selectable one is found and returns its visual in
        /// this layer, or null when no ancestor is selectable or it has no visual here.
        /// </summary>
        private WpfVisualShape GetSelectableVisualShape(WpfVisualShape hitTest)
        {
            GrapeCity.Spreadsheet.Drawing.Shape shape = hitTest.Shape;
            while (shape != null && !shape.Selectable)
                shape = shape.Parent as GrapeCity.Spreadsheet.Drawing.Shape;
            if (shape != null)
                return FindWpfVisualShape(shape);
            else
                return null;
        }

        /// <summary>
        /// Opens a text box over the shape's text area, filled with the given text and styled from
        /// the shape's font. The box is rotated like the shape, turned a further 180 degrees when
        /// the shape is flipped vertically. It is focused with the caret at the end and marks the
        /// layer as editing the shape.
        /// </summary>
        private void StartShapeEditing(GrapeCity.Spreadsheet.Drawing.Shape shape, string defaultText)
        {
            if (!shape.CanEditText.HasValue)
                return;

            var wpfShape = FindWpfVisualShape(shape);
            IShape gcShape = shape;
            // The flags read from the text frame choose how the text area is measured, as the next
            // branch shows.
            bool wordWrap = gcShape.TextFrame.HorizontalOverflow;
            bool clipText = gcShape.TextFrame.VerticalOverflow;

            WpfRect wpfRectangle = GetShapeRect(shape, false);
            wpfRectangle.Offset(-Viewport.OffsetX, -Viewport.OffsetY);
            DrawingRect shapeRect = new DrawingRect(wpfRectangle.X, wpfRectangle.Y, wpfRectangle.Right,
                wpfRectangle.Bottom);
            DrawingRect textRec;

            // Text margins are in unzoomed units, so they are scaled by the spread's zoom;
            // MarginLeft 7.2 at zoom 1.5 on a shape at X 100 gives a left edge of 110.8.
            double zoom = Viewport.Spread.LayoutData.Zoom;
            if (wordWrap || clipText)
            {
                if (((DrawingObject)shape).VisualElement != null &&
                    ((DrawingObject)shape).VisualElement.TextVisualElement != null)
                {
                    var textSize = ((DrawingObject)shape).VisualElement.TextVisualElement.Bounds;
                    var left = gcShape.TextFrame.MarginLeft * zoom + shapeRect.X;
                    var top = gcShape.TextFrame.MarginTop * zoom + shapeRect.Y;
                    var right = left + textSize.Width;
                    var bottom = top + textSize.Height;

                    textRec = new DrawingRect(left, top, right, bottom);
                }
                else
                {
                    // Without a laid-out text element, the shape computes its own text area.
                    textRec = shape.GetTextRectangle(shapeRect, zoom);
                }
            }
            else
                textRec = shape.GetTextRectangle(shapeRect, zoom);

            wpfRectangle = new WpfRect(textRec.X, textRec.Y, textRec.Width, textRec.Height);
            // Non-wrapping text gets the width of the visual's measured geometry, so the box is
            // not limited to the text area.
            if (!shape.WordWrap && wpfShape != null)
                wpfRectangle.Width = wpfShape.MeasureGeometryDrawing(true).Width;

            _editingTextBox = new TextBoxInternal(wpfRectangle)
            {
                BorderBrush = null,
                BorderThickness = new Thickness(0),
                IsEnabled = true,
                AcceptsTab = false,
                Background = System.Windows.Media.Brushes.Transparent,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                IsReadOnly = false,
                Text = defaultText
            };

            // The box is measured and arranged at once because the layer's own measure pass does
            // not lay it out.
            Children.Add(_editingTextBox);
            _editingTextBox.Width = wpfRectangle.Width;
            _editingTextBox.Height = wpfRectangle.Height;
            _editingTextBox.Measure(wpfRectangle.Size);
            _editingTextBox.Arrange(wpfRectangle);

            // A high ZIndex keeps the editor above children with a lower ZIndex.
            SetZIndex(_editingTextBox, 99);

            IsShapeTextEditing = true;
            _processingShape = shape;

            Keyboard.Focus(_editingTextBox);
            _editingTextBox.SelectionStart = _editingTextBox.Text.Length;

            var shapeFont = shape.TextFont;
            _editingTextBox.FontFamily = new FontFamily(shapeFont.Name);
            _editingTextBox.FontWeight = shapeFont.Bold ? FontWeights.Bold : FontWeights.Normal;
            // Font sizes are in points, while the text box needs pixels.
            _editingTextBox.FontSize = Spread.SharedObjects.UnitConverter.PointsToPixels(shapeFont.Size);
            _editingTextBox.FontStyle = shapeFont.Italic ? FontStyles.Italic : FontStyles.Normal;
            // FontStretches stays Normal because the shape font has no equivalent setting.
            _editingTextBox.FontStretch = FontStretches.Normal; // Ignore FontStretches, because there is no equivalent Font.Style
            var gcColor = shapeFont.Color;
            var color = Spread.SharedObjects.GetColor(ref gcColor);
            var brush = new WpfSolidColorBrush(color);
            _editingTextBox.Foreground = brush;

            if (wpfShape != null)
            {
                wpfShape.InvalidateMeasure();

                // Rotation plus 180 for a vertical flip gives the angle the editor turns about its
                // own centre.
                double angle = shape.Rotation;

                if (shape.VerticalFlip)
                    angle += 180;

                if (angle != 0)
                {
                    double cx = wpfRectangle.Width / 2f;
                    double cy = wpfRectangle.Height / 2f;

                    var group = new TransformGroup();
                    group.Children.Add(new RotateTransform(angle, cx, cy));
                    _editingTextBox.RenderTransform = group;
                }

                // The text element's fill, when there is one, replaces the plain font colour, so
                // the editor matches the displayed text.
                var textElement = (WpfVisualShape)wpfShape.TextVisualElement;
                if (textElement != null)
                    _editingTextBox.Foreground = GetBrush(Spread, textElement, textElement.Fill);
                else
                    _editingTextBox.Foreground = brush;
            }
        }
         
        /// <summary>
        /// Converts a drawing pen into a WPF pen, or returns null when the pen is missing,
        /// invisible, has an empty brush, or its brush converts to null. Width defaults to 1 when
        /// not set. Dash style, line caps, joins and arrowheads are translated in turn, and
        /// arrowheads override the caps of their own ends.
        /// </summary>
        internal static System.Windows.Media.Pen GetPen(BelnoRex spread, WpfVisualShape visualShape, GrapeCity.Drawing.Pen gcPen)
        {
            if (gcPen != null && gcPen.Visible && gcPen.Brush != GrapeCity.Drawing.Brush.Empty)
            {
                GrapeCity.Drawing.Brush innerBrush = gcPen.Brush;

                var brush = GetBrush(spread, visualShape, innerBrush);
                if (brush != null)
                {
                    // A pen whose width attribute is not set draws 1 unit wide.
                    double width = gcPen.IsSet(GrapeCity.Drawing.Pen.Attributes.Width) ? gcPen.Width : 1;

                    var gdiPen = new System.Windows.Media.Pen(brush, width);
                    DashStop[] dashes;
                    switch (gcPen.DashStyle)
                    {
                        case GrapeCity.Drawing.DashStyle.Dot:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_DOT, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.SquareDot:
                            // Square dots pick a pattern by line cap, since round caps lengthen
                            // each dash.
                            switch (gcPen.LineCap)
                            {
                                case LineCap.Flat:
                                    gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_ROUND_DOT_FLAT, 0);
                                    break;

                                default:
                                    gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_ROUND_DOT_ROUND, 0);
                                    break;
                            }
                            break;

                        case GrapeCity.Drawing.DashStyle.Dash:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_DASH, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.SquareDash:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_ROUND_DASH, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.LargeDash:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_LARGE_DASH, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.DashDot:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_DASH_DOT, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.SquareDashDot:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_ROUND_DASH_DOT, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.LargeDashDot:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_LARGE_DASH_DOT, 0);
                            break;

                        case GrapeCity.Drawing.DashStyle.SquareDashDotDot:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_ROUND_DASH_DOT_DOT, 0); // Flat line Not supported
                            break;

                        case GrapeCity.Drawing.DashStyle.LargeDashDotDot:
                            gdiPen.DashStyle = new System.Windows.Media.DashStyle(DASH_PATTERN_LARGE_DASH_DOT_DOT, 0); // Flat line Not supported
                            break;

                        case GrapeCity.Drawing.DashStyle.Custom:
                            // A custom pattern is flattened into alternating dash and gap lengths;
                            // entries (3, 1) and (1, 1) become {3, 1, 1, 1}.
                            dashes = gcPen.DashPattern;
                            if (dashes != null)
                            {
                                int length = dashes.Length;
                                var dash = new double[length * 2];
                                for (int i = 0; i < length; i++)
                                {
                                    dash[i * 2] = dashes[i].DashLength;
                                    dash[(i * 2) + 1] = dashes[i].SpaceLength;
                                }

                                gdiPen.DashStyle = new System.Windows.Media.DashStyle(new DoubleCollection(dash), 0);
                            }
                            break;
                    }

                    // The line cap applies to dash ends and both line ends; arrowheads below may
                    // override the line ends.
                    switch (gcPen.LineCap)
                    {
                        case LineCap.Round:
                            gdiPen.DashCap = PenLineCap.Round;
                            gdiPen.StartLineCap = PenLineCap.Round;
                            gdiPen.EndLineCap = PenLineCap.Round;
                            break;

                        case LineCap.Square:
                            gdiPen.DashCap = PenLineCap.Square;
                            gdiPen.StartLineCap = PenLineCap.Square;
                            gdiPen.EndLineCap = PenLineCap.Square;
                            break;

                        default:
                            gdiPen.DashCap = PenLineCap.Flat;
                            gdiPen.StartLineCap = PenLineCap.Flat;
                            gdiPen.EndLineCap = PenLineCap.Flat;
                            break;
                    }

                    switch (gcPen.LineJoin)
                    {
                        case LineJoin.Bevel:
                            gdiPen.LineJoin = PenLineJoin.Bevel;
                            break;

                        case LineJoin.Round:
                            gdiPen.LineJoin = PenLineJoin.Round;
                            break;

                        default:
                            gdiPen.LineJoin = PenLineJoin.Miter;
                            // The miter limit never exceeds the pen width; a limit of 10 on a pen
                            // 2 wide gives 2.
                            gdiPen.MiterLimit = Math.Min(gcPen.MiterLimit, (float)gcPen.Width);
                            break;
                    }

                    // The head arrowhead sets the start cap and the tail arrowhead sets the end
                    // cap, using the nearest WPF cap shape.
                    switch (gcPen.LineEndHead.Type)
                    {
                        default:
                        case ArrowheadStyle.None:
                            break;

                        case ArrowheadStyle.Triange:
                        case ArrowheadStyle.Stealth:
                        case ArrowheadStyle.Arrow:
                            gdiPen.StartLineCap = PenLineCap.Triangle;
                            break;

                        case ArrowheadStyle.Diamond:
                            gdiPen.StartLineCap = PenLineCap.Square;
                            break;

                        case ArrowheadStyle.Oval:
                            gdiPen.StartLineCap = PenLineCap.Round;
                            break;
                    }
                    switch (gcPen.LineEndTail.Type)
                    {
                        default:
                        case ArrowheadStyle.None:
                            break;

                        case ArrowheadStyle.Triange:
                        case ArrowheadStyle.Stealth:
                        case ArrowheadStyle.Arrow:
                            gdiPen.EndLineCap = PenLineCap.Triangle;
                            break;

                        case ArrowheadStyle.Diamond:
                            gdiPen.EndLineCap = PenLineCap.Square;
                            break;

                        case ArrowheadStyle.Oval:
                            gdiPen.EndLineCap = PenLineCap.Round;
                            break;
                    }

                    return gdiPen;
                }

            }

            return null;
        }

        /// <summary>
        /// Converts each part of a combined brush separately, so the array has one entry per part
        /// and entries may be null.
        /// </summary>
        internal static System.Windows.Media.Brush[] GetBrush(BelnoRex spread,
            WpfVisualShape visualShape, GrapeCity.Drawing.CombinedBrush combinedBrush)
        {
            int count = combinedBrush.Count;
            var brushes = new System.Windows.Media.Brush[count];
            for (int i = 0; i < count; i++)
            {
                var brush = combinedBrush[i];
                brushes[i] = GetBrush(spread, visualShape, brush);
            }

            return brushes;
        }

        /// <summary>
        /// A NoFill geometry gets no brush; otherwise the brush is returned as given.
        /// </summary>
        internal static System.Windows.Media.Brush GetBrush(System.Windows.Media.Brush brush, GeometryFillMode fillMode)
        {
            if (fillMode == GeometryFillMode.NoFill)
                return null;

            return brush;
        }

        /// <summary>
        /// Converts a drawing brush for a visual's render size. The scale is 1 for DPI-aware
        /// visuals and 96 / DpiX otherwise, so 144 DPI gives about 0.667. A fill that does not
        /// rotate with the shape then gets a counter-rotation.
        /// </summary>
        internal static System.Windows.Media.Brush GetBrush(BelnoRex spread, WpfVisualShape visualShape, GrapeCity.Drawing.Brush fill)
        {
            var brush = BrushToBrushConverter.GetBrush(spread, fill, visualShape.RenderSize,
                visualShape.DpiAwareness ? 1d : 96d / spread.DpiX);
            if (brush != null && !fill.RotateWithShape)
            {
                var shape = visualShape.Shape;
                SetBrushRotation(brush, shape.Rotation, shape.HorizontalFlip, shape.VerticalFlip);
            }
            return brush;
        }

        /// <summary>
        /// Cancels the shape's rotation and flips for a fill that must stay upright, using
        /// transforms around the brush centre (0.5, 0.5 in relative units). A frozen brush is
        /// cloned before its transform is set, since frozen freezables cannot be changed. Tile
        /// brushes without tiling also get a stretch and viewport that suit the angle.
        /// </summary>
        private static void SetBrushRotation(System.Windows.Media.Brush gdiBrush, double angle, bool horizontalFlip, bool verticalFlip)
        {
            if (angle != 0)
            {
                // The fill is turned by the negative of the shape's rotation.
                WpfTransform transform = new RotateTransform(-angle, 0.5, 0.5);
                if (horizontalFlip || verticalFlip)
                {
                    var group = new TransformGroup();
                    group.Children.Add(transform);
                    group.Children.Add(new ScaleTransform(horizontalFlip ? -1 : 1, verticalFlip ? -1 : 1, 0.5, 0.5));
                    transform = group;
                }

                if (gdiBrush.IsFrozen)
                    gdiBrush = gdiBrush.Clone();
                gdiBrush.RelativeTransform = transform;

                if (gdiBrush is System.Windows.Media.TileBrush tileBrush && tileBrush.TileMode == System.Windows.Media.TileMode.None)
                {
                    tileBrush.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    // The viewport becomes the bounding box of the unit square rotated about its
                    // centre, so the fill still covers the shape. At 45 degrees this is about
                    // (-0.207, -0.207) with size 1.414.
                    var points = GeometryHelper.Rotate(new DrawingRect(0, 0, 1, 1), -angle * Math.PI / 180, 0.5, 0.5);
                    GeometryHelper.MinMax(points, out double minX, out double maxX, out double minY, out double maxY);
                    tileBrush.Viewport = new WpfRect(minX, minY, maxX - minX, maxY - minY);
                }
            }
            else
            {
                if (horizontalFlip || verticalFlip)
                {
                    if (gdiBrush.IsFrozen)
                        gdiBrush = gdiBrush.Clone();
                    gdiBrush.RelativeTransform = new ScaleTransform(horizontalFlip ? -1 : 1, verticalFlip ? -1 : 1, 0.5, 0.5);
                }
                else
                {
                    // With no rotation and no flip, any leftover relative transform is removed.
                    var relativeTransform = gdiBrush.RelativeTransform;
                    if (relativeTransform != null && relativeTransform != WpfTransform.Identity)
                    {
                        if (gdiBrush.IsFrozen)
                            gdiBrush = gdiBrush.Clone();
                        gdiBrush.RelativeTransform = null;
                    }
                }

                if (gdiBrush is System.Windows.Media.TileBrush tileBrush && tileBrush.TileMode == System.Windows.Media.TileMode.None)
                {
                    // An untiled tile brush unrotated simply fills the unit area.
                    tileBrush.Stretch = System.Windows.Media.Stretch.Fill;
                    tileBrush.Viewport = new WpfRect(0, 0, 1, 1);
                }
            }
        }

        /// <summary>
        /// Ends text editing, writing the text back to the shape unless cancel is set, then removes
        /// the editor and refreshes the root's visual. _processingShape must still refer to the
        /// edited shape, because its Root is read here.
        /// </summary>
        private void StopShapeEditing(bool cancel)
        {
            if (!cancel)
            {
                var shape = _processingShape;
                if (shape != null && _editingTextBox != null)
                    ((IShape)shape).TextFrame.TextRange.Text = _editingTextBox.Text;
            }

            Children.Remove(_editingTextBox);
            IsShapeTextEditing = false;

            var wpfVisualShape = FindWpfVisualShape(_processingShape.Root);
            if (wpfVisualShape != null)
            {
                wpfVisualShape.Refresh();
            }
        }

        #region AutoScroll

        /// <summary>
        /// Creates the auto-scroll state only on the first call; later calls keep the existing
        /// object, including its pane and the position of the first press.
        /// </summary>
        internal void PrepareAutoScrollConsummerInfo(WpfPoint mousePosition,
            MouseButton button, int mouseClickCount)
        {
            if (_consummerInfo == null)
            {
                _consummerInfo = new ConsumerInfo(mousePosition, button, mouseClickCount)
                {
                    PaneColumn = Viewport.PaneColumn,
                    PaneRow = Viewport.PaneRow,
                    IsHandled = true,
                };
            }
        }

        /// <summary>
        /// Decides whether the pointer lies in an edge band that should scroll, and starts or stops
        /// the auto-scroll manager to match. Horizontal edges are checked first and the vertical
        /// check runs only when no horizontal scroll was chosen, so at most one direction is
        /// active. With frozen panes, scrolling stops at the freeze line.
        /// </summary>
        internal void AutoScrollIfNeed(WpfPoint mousePosition)
        {
            Reference viewportReference = new Reference(Viewport.Row, Viewport.Column, Viewport.Row2, Viewport.Column2);
            var viewportRect = new WpfRect(new WpfPoint(), Viewport.RenderSize);

            // Reset ConsummerInfo IsAllow...
            _consummerInfo.IsAllowAutoHorizontalScroll = false;
            _consummerInfo.IsAllowAutoVerticalScroll = false;

            // if the mouse position within some pixels on the boundary of the reference range, then perform the scroll
            var spread = Spread;
            // At the left band a scroll is allowed only when columns are hidden to the left; a
            // pointer at X 5 in a viewport starting at column 3 scrolls left.
            if ((mousePosition.X > 0) && (mousePosition.X < viewportRect.X + AUTO_SCROLLING_SIZE))
            {
                // With frozen columns, the leftmost pane never scrolls left, and a pane that
                // starts right after its left neighbour's last column has nothing hidden between
                // them.
                if (Worksheet.View.FreezePanes && Worksheet.View.SplitColumn > 0)
                {
                    // Handle left splitter
                    if (Viewport.PaneColumn == 0)
                        return;

                    var leftViewport = spread.GetPane(Viewport.PaneRow, Viewport.PaneColumn - 1) as SpreadsheetPane;
                    if (leftViewport.Viewport.Column2 == Viewport.Column - 1)
                        return;
                }
                if (Viewport.Column > 0)
                {
                    _consummerInfo.IsAllowAutoHorizontalScroll = true;
                    _consummerInfo.ScrolledToLeft = true;
                }
            }
            else if ((mousePosition.X < viewportRect.Right) && (mousePosition.X > viewportRect.Right - AUTO_SCROLLING_SIZE))
            {
                // At the right band, the frozen left pane does not scroll; other panes scroll
                // while columns remain past the viewport's last column.
                if (Viewport.PaneColumn >= 0)
                {
                    // Handle right splitter
                    if (Viewport.PaneColumn == 0 && Worksheet.View.FreezePanes && Worksheet.View.SplitColumn > 0)
                        return;

                    int maxColumn = Worksheet.ColumnCount - 1;
                    if (Viewport.Column2 < maxColumn)
                    {
                        _consummerInfo.IsAllowAutoHorizontalScroll = true;
                        _consummerInfo.ScrolledToLeft = false;
                    }
                }
            }

            // The vertical bands follow the same rules with rows and the frozen top pane.
            if (!_consummerInfo.IsAllowAutoHorizontalScroll)
            {
                if ((mousePosition.Y > 0) && (mousePosition.Y < viewportRect.Y + AUTO_SCROLLING_SIZE))
                {
                    if (Worksheet.View.FreezePanes && Worksheet.View.SplitRow > 0)
                    {
                        // Handle top splitter
                        if (Viewport.PaneRow == 0)
                            return;

                        var topViewport = spread.GetPane(Viewport.PaneRow - 1, Viewport.PaneColumn) as SpreadsheetPane;
                        if (topViewport.Viewport.Row2 == Viewport.Row - 1)
                            return;
                    }

                    if (Viewport.Row > 0)
                    {
                        _consummerInfo.IsAllowAutoVerticalScroll = true;
                        _consummerInfo.ScrolledToTop = true;
                    }
                }
                else if ((mousePosition.Y < viewportRect.Bottom) && (mousePosition.Y > viewportRect.Bottom - AUTO_SCROLLING_SIZE))
                {
                    if (Viewport.PaneRow >= 0)
                    {
                        // Handle bottom splitter
                        if (Viewport.PaneRow == 0 && Worksheet.View.FreezePanes && Worksheet.View.SplitRow > 0)
                            return;

                        int maxRow = Worksheet.RowCount - 1;
                        if (Viewport.Row2 < maxRow)
                        {
                            _consummerInfo.IsAllowAutoVerticalScroll = true;
                            _consummerInfo.ScrolledToTop = false;
                        }
                    }
                }
            }

            // Scrolling starts once and keeps running through OnAutoScrolled until the pointer
            // leaves every band.
            var autoScrolling = Spread.AutoScrollManager;
            if (_consummerInfo.IsAllowAutoHorizontalScroll || _consummerInfo.IsAllowAutoVerticalScroll)
            {
                if (!autoScrolling.IsAutoScrolling)
                {
                    autoScrolling.Start(this.Viewport,
                        _consummerInfo, OnAutoScrolled, true);
                }
            }
            else if (!_consummerInfo.IsAllowAutoHorizontalScroll && !_consummerInfo.IsAllowAutoVerticalScroll)
                StopAutoScroll();
        }

        /// <summary>
        /// Runs on each auto-scroll tick. It scrolls the pane by one column or row and adds that
        /// column's width or row's height to the moving translation, then takes it off the stored
        /// mouse position, so a dragged shape keeps pace with the scrolled cells. Scrolling right
        /// past a 64-pixel column adds 64 to _movingTranslateX and subtracts 64 from _lastMouseX.
        /// </summary>
        private void OnAutoScrolled(ConsumerInfo info)
        {
            var layoutManager = Worksheet.LayoutManager;
            var deltaOffsetX = 0d;
            var deltaOffsetY = 0d;
            var paneRow = layoutManager.GetPaneRow(info.PaneRow);
            var paneColumn = layoutManager.GetPaneColumn(info.PaneColumn);
            if (_consummerInfo.IsAllowAutoHorizontalScroll)
            {
                if (_consummerInfo.ScrolledToLeft)
                {
                    paneColumn--;
                    deltaOffsetX = -layoutManager.GetColumnWidth(Viewport.Column - 1);
                }
                else
                {
                    paneColumn++;
                    deltaOffsetX = layoutManager.GetColumnWidth(Viewport.Column2 + 1);
                }
            }

            if (_consummerInfo.IsAllowAutoVerticalScroll)
            {
                if (_consummerInfo.ScrolledToTop)
                {
                    paneRow--;
                    deltaOffsetY = -layoutManager.GetRowHeight(Viewport.Row - 1);
                }
                else
                {
                    paneRow++;
                    deltaOffsetY = layoutManager.GetRowHeight(Viewport.Row2 + 1);
                }
            }
            // Only one axis scrolls per tick, rows taking precedence.
            if (_consummerInfo.IsAllowAutoVerticalScroll)
                Spread.Scroll(info.PaneRow, paneRow, false);
            else
                Spread.Scroll(info.PaneColumn, paneColumn, true);
            _movingTranslateX += deltaOffsetX;
            _movingTranslateY += deltaOffsetY;
            _resizeWidthRatio += deltaOffsetX;
            _resizeHeightRatio += deltaOffsetY;
            _lastMouseX -= deltaOffsetX;
            _lastMouseY -= deltaOffsetY;
            InvalidateMeasure();
        }

        #endregion

        /// <summary>
        /// Maps the element under the pointer to a shape, in one of three ways. Handle drags only
        /// drive auto-scroll. When a move is prepared, the drag goes to ProcessMovingShape on the
        /// shape or its root. Otherwise chart tooltips follow the pointer. Unknown elements are
        /// left to the base handler.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Shape shape;
            switch (e.OriginalSource)
            {
                case Viewport3D viewport3D:
                    var visualShape = viewport3D.Parent as WpfVisualShape3D;
                    shape = visualShape.HitTest(this, e.GetPosition(viewport3D));
                    break;

                case WpfVisualShape3D visualShape3D:
                    shape = visualShape3D.HitTest(this, e.GetPosition(visualShape3D.Children[0] as Viewport3D));
                    break;

                case WpfVisualShape wpfVisualShape:
                    shape = wpfVisualShape.Shape;
                    break;

                // Shape text is hosted in a text element whose visual parent is the shape's
                // visual.
                case ShapeTextElement wpfVisualShapeTextBlock:
                    shape = ((WpfVisualShape)VisualTreeHelper.GetParent(wpfVisualShapeTextBlock)).Shape;
                    break;

                case RotateHandlerAdorner _:
                case ResizeAnchorAdorner _:
                case AdjustHandleAdorner _:
                {
                    e.Handled = true;
                    // The handle adorner itself performs the drag; this layer only scrolls while
                    // the pointer stays inside the spread.
                    if (_processingMouseAction != ProcessingMouseAction.None)
                    {
                        var contentRect = new WpfRect(new WpfPoint(), Spread.RenderSize);
                        WpfPoint currentMousePosition = e.GetPosition(Spread);
                        if (contentRect.Contains(currentMousePosition))
                            AutoScrollIfNeed(e.GetPosition(Viewport));
                        else
                            StopAutoScroll();
                    }
                    return;
                }

                case BaseAdornerElement adorner:
                    shape = adorner.GcShape;
                    break;

                // An image's parent is the visual shape that hosts it.
                case System.Windows.Controls.Image image:
                    shape = ((WpfVisualShape)image.Parent).Shape;
                    break;

                // Preview rectangles carry their shape in Tag, as set by CreatePreviewShape.
                case WpfShape wpfShape:
                    shape = wpfShape.Tag as Shape;
                    break;

                default:
                    base.OnMouseMove(e);
                    return;
            }

            // A prepared move goes on only while something is selected; otherwise the gesture kind
            // is reset.
            if (_prepareToMoving)
            {
                if (Spread.ActiveSheet.Drawing.ContainsSelectedDrawingObjects)
                {
                    // A selected shape moves by itself; an unselected part moves its root.
                    if (shape.Selected)
                        ProcessMovingShape(shape, e);
                    else
                        ProcessMovingShape(shape.Root, e);

                    var contentRect = new WpfRect(new WpfPoint(), Spread.RenderSize);
                    WpfPoint currentMousePosition = e.GetPosition(Spread);
                    if (contentRect.Contains(currentMousePosition))
                        AutoScrollIfNeed(e.GetPosition(Viewport));
                    else
                        StopAutoScroll();
                }
                else
                    _processingMouseAction = ProcessingMouseAction.None;

                e.Handled = true;
            }
            else
            {
                // A chart tooltip is shown only while the pointer is inside the chart's rectangle
                // in viewport coordinates; everywhere else it is hidden.
                if (shape != null && shape.Root.Type == GrapeCity.Spreadsheet.Drawing.ShapeType.Chart)
                {
                    var rect = GetShapeRect(shape.Root, false);
                    rect.Offset(-Viewport.OffsetX, -Viewport.OffsetY);
                    var mousePoint = e.GetPosition(this);
                    if (rect.Contains(mousePoint))
                    {
                        var hitTestResult = ChartHitTestResult.FromElement(shape);
                        if (hitTestResult != null)
                        {
                            // The same element as last time keeps its current tooltip instead of
                            // showing it again.
                            if (!hitTestResult.Equals(_lastHitTestResult))
                            {
                                _lastHitTestResult = hitTestResult;
                                var chartShape = shape.FindChartShape(true);
                                var text = chartShape.GetToolTip(hitTestResult);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    // The tooltip is placed one cursor height below the pointer so
                                    // the cursor does not cover it.
                                    var position = Viewport.MapTopSpreadPoint(e.GetPosition(this));
                                    Spread.ShowTooltip(string.Empty, text, TooltipType.ChartElement, position.X,
                                        position.Y + SystemParameters.CursorHeight);
                                }
                                else
                                {
                                    HideChartToolTip();
                                }
                            }
                        }
                        else
                        {
                            HideChartToolTip();
                        }
                    }
                    else
                    {
                        HideChartToolTip();
                    }
                }
                else
                {
                    HideChartToolTip();
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            HideChartToolTip();
        }

        /// <summary>
        /// Hides the tooltip only when this layer recorded a chart hit, so tooltips shown by other
        /// parts of the spread stay.
        /// </summary>
        private void HideChartToolTip()
        {
            var chartHitTest = _lastHitTestResult as ChartHitTestResult;
            if (chartHitTest != null)
            {
                _lastHitTestResult = null;
                Spread.HideToolTip();
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ProcessingMouseUp(e);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Starts from the element's visual parent and returns the shape of the nearest
        /// WpfVisualShape ancestor, or null at the top of the tree.
        /// </summary>
        private Shape GetWpfVisualShape(DependencyObject dependencyObject)
        {
            dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            while (dependencyObject != null)
            {
                var wpfVisualShape = dependencyObject as WpfVisualShape;
                if (wpfVisualShape != null)
                    return wpfVisualShape.Shape;

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            return null;
        }

        /// <summary>
        /// Finishes a press. It finds the shape under the pointer, completes a left-button move,
        /// and applies a selection deferred at mouse down when no drag happened. It then resets
        /// gesture state on every pane and, after a right press, shows the context menu. Previews
        /// are kept after a right press so the menu can act on them.
        /// </summary>
        internal void ProcessingMouseUp(MouseButtonEventArgs e)
        {
            var clearOperation = false;

            var spread = Spread;
            ContextMenu rightButtonContextMenu = null;
            if (e.ChangedButton == MouseButton.Right)
            {
                // A right press leads to a context menu unless a chart handler cancelled it.
                clearOperation = !_chartBeforeRightClickHandled;

                // A right-button drag offers the move menu, which restores the adorners and clears
                // previews when it closes.
                if (_overcamePrecision)
                {
                    rightButtonContextMenu = GetMoveContextMenu(spread);
                    rightButtonContextMenu.Closed += MoveCopyShapeMenuContext_Closed;
                }
            }

            var handled = false;
            var drawing = Worksheet.Drawing;
            Shape adornerShape = null;
            var operation = false;
            var source = e.OriginalSource;
            // Handle adorners rebuild their adorners here; the deferred selection applies only
            // when no drag took place.
            if (source is RotateHandlerAdorner || source is ResizeAnchorAdorner || source is AdjustHandleAdorner)
            {
                handled = true;
                adornerShape = ((BaseAdornerElement)source).GcShape;
                ShowAdorner();
                operation = !_overcamePrecision && _selectShapeWhenMouseUp;
            }
            else if (source is BaseAdornerElement adorner)
            {
                handled = true;
                adornerShape = adorner.GcShape;

                // A press without a drag becomes a selection step; a completed left drag commits
                // the move.
                if (!_overcamePrecision)
                {
                    _processingMouseAction = ProcessingMouseAction.None;
                    operation = true;
                }
                else if (_processingMouseAction == ProcessingMouseAction.Move &&
                    clearOperation == false)
                    CompleteMovingShape(adornerShape);
            }
            else if (source is System.Windows.Controls.Image image)
            {
                adornerShape = (Shape)image.Tag;
                // Over an image, the selection step is skipped only when a left-button move was
                // committed.
                operation = !(_processingMouseAction == ProcessingMouseAction.Move &&
                    clearOperation == false &&
                    CompleteMovingShape(adornerShape));
            }
            else if (source is WpfVisualShape wpfVisualShape)
            {
                adornerShape = wpfVisualShape.Shape;
                wpfVisualShape.ReleaseMouseCapture();
                handled = true;
                operation = true;
                // Dropping a left-button drag outside the spread cancels the move; otherwise a
                // committed move replaces the selection step.
                if (_processingMouseAction == ProcessingMouseAction.Move && clearOperation == false)
                {
                    var contentRect = new WpfRect(new WpfPoint(), spread.RenderSize);
                    if (contentRect.Contains(e.GetPosition(spread)) == false)
                    {
                        CancelAction();
                        operation = false;
                    }
                    else if (CompleteMovingShape(adornerShape))
                        operation = false;
                }
            }
            else if (source is DependencyObject dependencyObject)
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                while (dependencyObject != null)
                {
                    if (dependencyObject is WpfVisualShape parentShape)
                    {
                        adornerShape = parentShape.Shape;
                        break;
                    }

                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }
                operation = true;
            }

            // Only presses without a completed drag reach the deferred selection below.
            if (operation)
            {
                // As in OnMouseDown, only Ctrl alone or Shift alone counts as the modifier.
                var isShiftPressed = (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift);
                // If selection is it self after mouse up, call Worksheet.Drawing.Select(...) to add back the selection,
                // otherwise we just clear selection to progress.

                if (_selectShapeWhenMouseUp && !IsProcessing)
                {
                    _selectShapeWhenMouseUp = false;
                    if (!adornerShape.Selected)
                    {
                        // For a part of a composite: an unselected root is selected first; a
                        // selected root with no selected child has the part selected, or is
                        // deselected when Ctrl or Shift extends a larger selection; otherwise the
                        // root is deselected.
                        if (ReferenceEquals(adornerShape.Root, adornerShape) == false)
                        {
                            if (adornerShape.Root.Selected == false)
                            {
                                drawing.Select(adornerShape.Root, !isShiftPressed, false, false, true);
                            }
                            else if (((ICompositeShape)adornerShape.Root).ContainsSelectedChild() == false)
                            {
                                if (Worksheet.Drawing.SelectedDrawingObjectCount > 1 && isShiftPressed)
                                    drawing.Deselect(adornerShape.Root, false, true);
                                else
                                    drawing.Select(adornerShape, !isShiftPressed, true, true, false);
                            }
                            else
                            {
                                drawing.Deselect(adornerShape.Root, false, true);
                            }
                            ShowAdorner(false);
                        }
                        else
                        {
                            // A top-level shape is selected, replacing the selection unless the
                            // modifier is held.
                            drawing.Select(adornerShape, !isShiftPressed, false, false, false);
                            ShowAdorner(false);
                        }
                    }
                    else if (isShiftPressed && adornerShape is GroupShape selectedShape && selectedShape.ContainsSelectedChild())
                    {
                        // Ctrl or Shift on a selected group with selected children drops the
                        // children and keeps the group selected.
                        drawing.DeSelectChildren(selectedShape, false, true);
                        drawing.Select(adornerShape.Root, true, false, false, false);
                        ShowAdorner(false);
                    }
                }
            }

            _overcamePrecision = false;
            _prepareToMoving = false;
            _processingRightMouse = false;
            // Previews are cleared only for non-right presses, because a right press leaves them
            // for the move menu.
            EndMouseProcessing(!clearOperation); // All merged processing shapes are ended

            // The context menu appears only when something stays selected; OnBeforeRightClick may
            // supply a different menu or none.
            if (clearOperation && drawing.ContainsSelectedDrawingObjects)
            {
                var menu = spread.OnBeforeRightClick(rightButtonContextMenu);
                if (menu != null)
                {
                    WpfPoint position = e.GetPosition(spread);
                    spread.OnContextMenu(position, menu);
                }
            }

            if (handled)
                e.Handled = true;
        }


        /// <summary>
        /// When the move menu closes, adorners are rebuilt and the spread's previews removed,
        /// whichever item was chosen.
        /// </summary>
        private void MoveCopyShapeMenuContext_Closed(object sender, RoutedEventArgs e)
        {
            ShowAdorner();
            Spread.ClearPreviewShapes();
        }

        #region Default ContextMenu
        /// <summary>
        /// Built on first use for the current selection and cached until the selection changes and
        /// clears it.
        /// </summary>
        private ContextMenu DefaultContextMenu
        {
            get
            {
                if (_contextMenu == null)
                {
                    _contextMenu = BuiltInDialogs.ContextMenu(
                        Spread, Worksheet.Drawing.SelectedDrawingObjects, null);
                }
                return _contextMenu;
            }
        }
        private static System.Resources.ResourceManager SpreadContextMenuResource
        {
            get { return ResourceManagers.SpreadContextMenu; }
        }
        #endregion


        public bool Stateless { get; set; }

        public bool ExcludeExtendArea { get; set; }

        public bool IsMeasuring { get; set; }

        public bool ShowColor { get; set; }

        public double ScaleFactor { get; set; }

        /// <summary>
        /// Fixed at 96; CreateVisualShape passes this value as the DPI of each visual shape.
        /// </summary>
        public double DpiX => 96;

        public double DpiY => 96;

        public WindowsGraphics Graphics => null;

        /// <summary>
        /// A layer built for a workbook uses it; otherwise the viewport's workbook is used.
        /// </summary>
        public GrapeCity.Spreadsheet.IWorkbook Workbook => _workbook ?? Viewport.Worksheet.Workbook;

        public bool RightToLeft { get; set; }

        public bool Effectless { get; set; } = false;

        #region Context Menu For Move& Scale & Move/Copy

        /// <summary>
        /// Builds the Move, Move and Copy, and Cancel menu once, anchored to the spread, and then
        /// returns the same instance. All three items use MenuItem_Click.
        /// </summary>
        private ContextMenu GetMoveContextMenu(BelnoRex spread)
        {
            if (_moveShapeContextmenu != null)
                return _moveShapeContextmenu;

            var menu = new ContextMenu();
            var moveMenuItem = new MenuItem
            {
                Header = new AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Move")),
                Tag = MOVE_MENU_ITEM
            };
            var moveCopyMenuItem = new MenuItem
            {
                Header = new AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.MoveAndCopy")),
                Tag = MOVE_COPY_MENU_ITEM
            };
            var cancelMenuItem = new MenuItem
            {
                Header = new AccessTextControl(SpreadContextMenuResource.GetString("SpreadContextMenu.Cancel")),
            };

            moveMenuItem.Click += MenuItem_Click;
            moveCopyMenuItem.Click += MenuItem_Click;
            cancelMenuItem.Click += MenuItem_Click;

            menu.Items.Add(moveMenuItem);
            menu.Items.Add(moveCopyMenuItem);
            menu.Items.Add(new Separator());
            menu.Items.Add(cancelMenuItem);

            menu.PlacementTarget = spread;
            return _moveShapeContextmenu = menu;
        }

        /// <summary>
        /// Move builds a move command from the drag translation for the selected processing shapes,
        /// and Move and Copy does the same with the copy flag set. Cancel builds no command. Every
        /// choice ends by removing previews and rebuilding all panes.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem.Tag != null)
            {
                ShapeActionsCommand command = null;
                if (menuItem.Tag.Equals(MOVE_MENU_ITEM))
                {
                    var shapes = Worksheet.Drawing.SelectedDrawingObjects;
                    command = new ShapeActionsCommand(GetProcessingDrawingObjects(shapes, false),
                            _movingTranslateX, _movingTranslateY, false, false);
                }
                else if (menuItem.Tag.Equals(MOVE_COPY_MENU_ITEM))
                {
                    var shapes = Worksheet.Drawing.SelectedDrawingObjects;
                    command = new ShapeActionsCommand(GetProcessingDrawingObjects(shapes, false),
                            _movingTranslateX, _movingTranslateY, true, false);
                }

                if (command != null)
                {
                    var wb = Worksheet.Workbook;
                    wb.WorkbookSet.CommandManager.Execute(command, wb, true);
                }
            }

            ClearPreviewShapes();
            Invalidate();
        }
        #endregion

        /// <summary>
        /// Converts the mouse position to unzoomed coordinates, dividing by the zoom including DPI,
        /// and adds the scroll offset unless offset is false. At zoom 1.5, X 300 becomes 200, and
        /// with OffsetX 100 it becomes 300.
        /// </summary>
        internal WpfPoint GetPointOnViewport(MouseEventArgs e, bool offset = true)
        {
            var viewport = Viewport;
            var point  = e.GetPosition(viewport);
            var zoomScale = GrapeCity.Spreadsheet.Utils.ZoomScaleIncludeDpi(this);
            point.X /= zoomScale;
            point.Y /= zoomScale;
            if (offset)
                point.Offset(viewport.OffsetX, viewport.OffsetY);
            return point;
        }

        /// <summary>
        /// Moves the selection for a drag. Nothing happens while the pointer is outside the spread
        /// or has not left the click threshold. The translation follows from the press offset and
        /// the shape's movement limits, and the union of all moving shapes is kept from crossing
        /// the sheet's top or left edge. The first move past the threshold saves an undo snapshot
        /// and starts the gesture. Every pane then gets the translation, previews where needed, and
        /// rearranged shapes.
        /// </summary>
        private void ProcessMovingShape(GrapeCity.Spreadsheet.Drawing.Shape shape, MouseEventArgs e)
        {
            var contentRect = new WpfRect(new WpfPoint(), Spread.RenderSize);
            WpfPoint currentMousePosition = e.GetPosition(Spread);
            if (contentRect.Contains(currentMousePosition) == false)
                return;

            var viewportPoint = GetPointOnViewport(e);

            var processingMinError = BaseAdornerElement.MIN_SIZE_PROCESS;

            // Once the threshold has been passed, every later move is processed, even a tiny one.
            if (Math.Abs(viewportPoint.X - _lastMouseX) > processingMinError ||
                Math.Abs(viewportPoint.Y - _lastMouseY) > processingMinError ||
                _overcamePrecision == true)
            {
                var bounds = GetShapeRect(_processingShape, false);
                double x = (viewportPoint.X - _lastOffsetX);
                double y = (viewportPoint.Y - _lastOffsetY);

                // A shape limited to one axis keeps its current coordinate on the other axis; a
                // shape that cannot move stops the drag here.
                switch (_processingShape?.CanMove)
                {                
                    case GrapeCity.Spreadsheet.Drawing.Moving.None:
                        return;
                    case GrapeCity.Spreadsheet.Drawing.Moving.Horizontally:
                        y = bounds.Y;
                        break;
                    case GrapeCity.Spreadsheet.Drawing.Moving.Vertically:
                        x = bounds.X;
                        break;
                }


                // When the computed position equals the current one, the previous translation is
                // kept.
                if (x - bounds.X != 0 ||
                    y - bounds.Y != 0)
                {
                    _movingTranslateX = x - bounds.X;
                    _movingTranslateY = y - bounds.Y;
                }

                var zoomScale = GrapeCity.Spreadsheet.Utils.ZoomScaleIncludeDpi(this);

                var shapes = Worksheet.Drawing.SelectedDrawingObjects;
                shapes = GetProcessingDrawingObjects(shapes, true);
                var rect = Worksheet.Drawing.GetUnionRectangle(shapes, shapes.Length, Worksheet.View.DisplayFormulas);
                bounds = new WpfRect(rect.X, rect.Y, rect.Width, rect.Height);

                bounds.Offset(_movingTranslateX, _movingTranslateY);

                // The union's new origin is remembered so any clamping below can be added back
                // into the translation.
                var deltaX = bounds.X;
                var deltaY = bounds.Y;

                // check inner region
                if (bounds.X < 0)
                {
                    // The moved union may not go left of or above the sheet origin. A union at X
                    // 20 moved by -50 would reach -30, so it is shifted back by 30 and the
                    // translation becomes -20.
                    bounds.Offset(-bounds.X, 0);
                }

                if (bounds.Y < 0)
                {
                    bounds.Offset(0, -bounds.Y);
                }

                if (bounds.X != deltaX)
                    _movingTranslateX += (bounds.X - deltaX);

                if (bounds.Y != deltaY)
                    _movingTranslateY += (bounds.Y - deltaY);

                double movedX = _movingTranslateX;
                double movedY = _movingTranslateY;
                // Only the first move past the threshold saves the undo snapshot, captures the
                // mouse and marks every pane as moving.
                if (!_overcamePrecision)
                {
                    _backupCommand = ShapeActionsCommand.Move(_processingShape);
                    _backupCommand.SaveUndoState();

                    var visualShape = FindWpfVisualShape(shape);
                    visualShape.CaptureMouse();
                    BeginMouseProcessing(ProcessingMouseAction.Move, visualShape);
                }

                var spread = Viewport.Spread;
                int rowViewportCount = spread.RowViewportCount;
                int columnViewportCount = spread.ColumnViewportCount;
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;

                        shapeLayer._processingMouseAction = ProcessingMouseAction.Move;
                        if (!shapeLayer._overcamePrecision)
                        {
                            shapeLayer._backupCommand = _backupCommand;

                            bool ctrlPress = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
                            // Previews are created only for a real displacement with Ctrl or the
                            // right button held, so the originals stay in place while the previews
                            // show where copies or moves will land.
                            if (movedX != 0 || movedY != 0)
                            {
                                if (ctrlPress || shapeLayer._processingRightMouse)
                                {
                                    if (ctrlPress || shapeLayer._processingRightMouse)
                                    {
                                        // Createing Moving PreviewShape
                                        var processingShapes = shapeLayer.GetProcessingVisualShapes(null);
                                        int count = processingShapes.Count;
                                        for (int index = 0; index < count; index++)
                                        {
                                            FrameworkElement previewShape = CreatePreviewShape(processingShapes[index]);
                                            processingShapes[index].PreviewShape = previewShape;
                                            shapeLayer.Children.Add(previewShape);

                                            WpfRect arrangeRect = GetAbsoluteRect(processingShapes[index]).ToWpfRect();
                                            arrangeRect.Offset(movedX - shapeLayer.Viewport.OffsetX, movedY - shapeLayer.Viewport.OffsetY);

                                            previewShape.Width = arrangeRect.Width;
                                            previewShape.Height = arrangeRect.Height;
                                            previewShape.Arrange(arrangeRect);
                                        }
                                    }

                                    shapeLayer._movingTranslateX = 0;
                                    shapeLayer._movingTranslateY = 0;
                                    if (shapeLayer._processingRightMouse)
                                        shapeLayer._processingRightMouse = false;
                                }
                            }
                        }

                        // Every pane gets the same translation and is marked past the threshold.
                        shapeLayer._movingTranslateX = _movingTranslateX;
                        shapeLayer._movingTranslateY = _movingTranslateY;
                        // Adorners are removed while moving and are rebuilt when the move
                        // completes or is cancelled.
                        shapeLayer._overcamePrecision = true;
                        shapeLayer.HideAdornersPrivate(true);
                        shapeLayer.ArrangeMovingShapes(movedX, movedY, zoomScale);
                        shapeLayer.UpdateRenderTransforms();
                    }
                }
            }
        }

        /// <summary>
        /// Arranges each processing visual, or its preview when it has one, at the shape's
        /// rectangle shifted by the translation times zoom and moved into viewport coordinates. A
        /// translation of 10 at zoom 2 shifts the element by 20 pixels.
        /// </summary>
        private void ArrangeMovingShapes(double movedX, double movedY, double zoomScale)
        {
            var shapes = GetProcessingVisualShapes(null);
            int count = shapes.Count;
            for (int i = 0; i < count; i++)
            {
                var previewShape = shapes[i].PreviewShape ?? shapes[i];
                WpfRect bounds = GetShapeRect(shapes[i].Shape);
                bounds.Offset(movedX * zoomScale - Viewport.OffsetX, movedY * zoomScale - Viewport.OffsetY);
                previewShape.Arrange(bounds);
            }
        }

        internal void CloneSelectedShapes()
        {
            var spread = Viewport.Spread;
            int rowViewportCount = spread.RowViewportCount;
            int columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;

                    shapeLayer.CloneSelectedShapesPrivate();
                }
            }
        }

        private void CloneSelectedShapesPrivate()
        {
        }

        /// <summary>
        /// Commits a drag move and returns true; it returns false when no drag passed the
        /// threshold. The translation is checked against the sheet bounds. A move that fits runs as
        /// a command, with Ctrl making it a copy; one that does not fit is undone through
        /// RestoreData. Afterwards every pane is reset, capture is released and adorners are
        /// rebuilt.
        /// </summary>
        private bool CompleteMovingShape(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            if (!_overcamePrecision)
                return false;

            var spread = Viewport.Spread;
            bool ctrlPress = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
            int rowViewportCount = spread.RowViewportCount;
            int columnViewportCount = spread.ColumnViewportCount;

            // Previews are removed before the command so the redraw only shows the real shapes.
            spread.ClearPreviewShapes();

            // The backup command saved at drag start is snapshotted again here.
            _backupCommand.SaveUndoState();

            GrapeCity.Spreadsheet.Drawing.Shape[] shapes = Worksheet.Drawing.SelectedDrawingObjects;
            shapes = GetProcessingDrawingObjects(shapes, true);

            double zoomScale = GrapeCity.Spreadsheet.Utils.ZoomScaleIncludeDpi(this);
            double x = _movingTranslateX * zoomScale;
            double y = _movingTranslateY * zoomScale;

            // The bounds check works in zoomed pixels, so the translation is scaled first.
            if (CanMove(shapes, x, y))
            {
                Workbook wb = Worksheet.Workbook;
                var command = ShapeActionsCommand.Move(_processingShape,
                    new GrapeCity.Drawing.Size(_movingTranslateX, _movingTranslateY), ctrlPress);

                wb.WorkbookSet.CommandManager.Execute(command, wb, true);
            }
            else
            {
                RestoreData();
            }

            if (spread.ControlsCreated)
            {
                for (int i = 0; i < rowViewportCount; i++)
                {
                    for (int j = 0; j < columnViewportCount; j++)
                    {
                        var pane = spread.GetPane(i, j) as SpreadsheetPane;
                        var viewport = pane.Viewport;
                        var shapeLayer = viewport.ShapesLayer;
                        shapeLayer._movingTranslateX = 0;
                        shapeLayer._movingTranslateY = 0;
                        shapeLayer._overcamePrecision = false;
                        shapeLayer._processingMouseAction = ProcessingMouseAction.None;
                        if (shapeLayer._capturedMouse != null)
                        {
                            shapeLayer._capturedMouse.ReleaseMouseCapture();
                            shapeLayer._capturedMouse = null;
                        }

                        shapeLayer._prepareToMoving = false;

                        shapeLayer.ShowAdornerPrivate();
                    }
                }
            }

            // True reports that a drag was handled, whether or not the move fitted.
            return true;
        }

        /// <summary>
        /// Checks whether the union of the shapes' rectangles, shifted by the given amounts, stays
        /// inside the cell area. The right and bottom edges must stay strictly inside the total
        /// layout size, and the left and top, rounded away from zero, must be at least 0. A union
        /// at X 10 shifted by -10.4 rounds to 0 and passes, while -10.5 rounds to -1 and fails.
        /// Null or empty input returns false.
        /// </summary>
        private bool CanMove(GrapeCity.Spreadsheet.Drawing.Shape[] shapes, double horizontal, double vertical)
        {
            if (shapes != null && shapes.Length > 0)
            {
                WpfRect shapesBounds = GetShapeRect(shapes[0], false);
                for (var index = 1; index < shapes.Length; index++)
                {
                    shapesBounds.Union(GetShapeRect(shapes[index], false));
                }

                // Calculate viewport total size
                const ViewportType viewportType = ViewportType.Cell;
                var spread = Viewport.Spread;
                // The total size of the cell layout models is the largest area shapes may occupy.
                LayoutModel rowLayoutModel = spread.LayoutData.GetRowLayoutModel(viewportType);
                LayoutModel columnLayoutModel = spread.LayoutData.GetColumnLayoutModel(viewportType);
                var totalSize = new WpfRect(new WpfPoint(), new WpfSize(
                    columnLayoutModel.TotalSize, rowLayoutModel.TotalSize));

                if ((shapesBounds.Right + horizontal < totalSize.Right) &&
                    (shapesBounds.Bottom + vertical < totalSize.Bottom) &&
                    Math.Round(shapesBounds.X + horizontal, MidpointRounding.AwayFromZero) >= 0 &&
                    Math.Round(shapesBounds.Y + vertical, MidpointRounding.AwayFromZero) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Commits a rotation by the preview angle; a zero angle does nothing. The backup snapshot
        /// is undone first, then a rotate command runs on the selected objects, or on the
        /// processing objects when the shape is inside a group. Each pane then restores opacity,
        /// refreshes resize cursors and clears its angle.
        /// </summary>
        internal void CompleteRotating(WpfVisualShape visualShape)
        {
            if (_rotatingAngle == 0)
                return;

            RestoreData();

            var shape = visualShape.Shape;
            var parent = shape.WorksheetDrawing;
            // A shape inside a group rotates with the processing objects the drawing reports, not
            // the whole top-level selection.
            Shape[] selectedShapes = shape.Parent != null
                ? parent.GetProcessingDrawingObjects()
                : parent.SelectedDrawingObjects;
            var value = _rotatingAngle;
            var command = new ShapeActionsCommand(selectedShapes, value, false);
            var workbook = Worksheet.Workbook;
            workbook.WorkbookSet.CommandManager.Execute(command, workbook, true);

            var spread = Viewport.Spread;
            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (var j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;
                    for (var index = 0; index < selectedShapes.Length; index++)
                    {
                        var childShape = shapeLayer.FindWpfVisualShape(selectedShapes[index]);
                        if (childShape != null)
                            childShape.Opacity = 1;

                        var shapeAdorner = shapeLayer.FindShapeAdorner(selectedShapes[index]);
                        if (shapeAdorner != null)
                            shapeAdorner.UpdateResizeCursor();
                    }

                    shapeLayer._rotatingAngle = 0;
                }
            }
        }

        /// <summary>
        /// Handles keys while shapes are selected. During a gesture keys are consumed, and during
        /// text editing only Esc is handled, cancelling the edit. Otherwise Delete, Esc, Tab,
        /// Ctrl+D and the arrows map to commands, Ctrl toggles move previews, and other keys open
        /// the first processing shape's text. The key is always marked handled at the end.
        /// </summary>
        internal void ProcessPreviewKeyDown(KeyEventArgs e)
        {
            var worksheet = Worksheet;
            var drawing = worksheet.Drawing;
            if (drawing.ContainsSelectedDrawingObjects)
            {
                var spread = Viewport.Spread;
                Command command = null;
                var workbook = worksheet.Workbook;
                GrapeCity.Spreadsheet.Drawing.Shape[] shapes = drawing.GetProcessingDrawingObjects();
                
                // With Alt held WPF reports Key.System, and IME or dead-key input reports
                // placeholder keys; RealKey returns the actual key in those cases.
                Key realKey = RealKey(e);
                if (IsProcessing)
                {
                    e.Handled = true;
                    if ((realKey & Key.Escape) == Key.None)
                        return;
                }

                // Handle shape is under writing in processing mode.
                if (IsShapeTextEditing)
                {
                    // Esc discards the edit; other keys are left to the text box.
                    if (realKey == Key.Escape)
                    {
                        StopShapeEditing(true);
                        e.Handled = true;
                    }
                    return;
                }

                var keyHandled = true;
                switch (realKey)
                {
                    case Key.Delete:
                        // A copy of the processing shapes is handed to the built-in Delete
                        // command.
                        spread._spreadCommandManager.ExecuteCommand(BuiltInCommands.Delete, shapes.Clone(), e);
                        e.Handled = true;
                        break;

                    case Key.Escape:
                        // Esc ends a running gesture, restoring the shapes, or otherwise runs the
                        // Esc shape command.
                        if (IsProcessing)
                        {
                            CancelAction();
                        }
                        else
                        {
                            if (drawing.ContainsSelectedDrawingObjects)
                                command = ShapeCommand.Esc(workbook);
                        }
                        e.Handled = true;
                        break;

                    case Key.Tab:
                        // Shift+Tab selects the previous drawing object and Tab the next; adorners
                        // are removed before and rebuilt after.
                        bool backward = Keyboard.Modifiers == ModifierKeys.Shift;
                        HideAdorners(true);
                        drawing.SelectNextDrawingObject(!backward, true, false);
                        ShowAdorner();

                        e.Handled = true;
                        break;

                    case Key.D:
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            // Ctrl+D duplicates the processing shapes with an offset of 16 in both
                            // directions, the copy flag being set.
                            command = new ShapeActionsCommand(GrapeCity.CalcEngine.ArrayHelper.Clone(shapes), 16, 16, true, false);
                            e.Handled = true;
                        }
                        else
                            keyHandled = false;
                        break;

                    case Key.Up:
                        // Without Alt, Up moves the shapes, Shift+Up reduces their height, and
                        // Ctrl+Shift+Up reduces it by a pixel. Alt+Up runs no command but is still
                        // handled.
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                            {
                                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.DecreaseHeightByPixel);
                                else
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.DecreaseHeight);
                            }
                            else
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.MoveUp);
                        }

                        e.Handled = true;
                        break;

                    case Key.Right:
                        // Without Alt, Right moves, Shift widens and Ctrl+Shift widens by a pixel.
                        // With Alt and no Shift, it rotates right, by a degree when Ctrl is also
                        // held.
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                            {
                                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.IncreaseWidthByPixel);
                                else
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.IncreaseWidth);
                            }
                            else
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.MoveRight);
                        }
                        else if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.RotateRightByDegree);
                            else
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.RotateRight);
                        }

                        e.Handled = true;
                        break;

                    case Key.Down:
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                            {
                                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.IncreaseHeightByPixel);
                                else
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.IncreaseHeight);
                            }
                            else
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.MoveDown);
                        }

                        e.Handled = true;
                        break;

                    case Key.Left:
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                            {
                                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.DecreaseWidthByPixel);
                                else
                                    command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.DecreaseWidth);
                            }
                            else
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.MoveLeft);
                        }
                        else if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.RotateLeftByDegree);
                            else
                                command = new ShapeActionsCommand(shapes, ShapeActionsCommand.Actions.RotateLeft);
                        }

                        e.Handled = true;
                        break;

                    default:
                        keyHandled = false;
                        break;
                }

                // Keys that no shape command claimed fall through to modifier handling or text
                // entry.
                if (!keyHandled)
                {
                    switch (e.Key)
                    {
                        case Key.LeftShift:
                        case Key.RightShift:
                        case Key.System:
                            break;

                        case Key.LeftCtrl:
                        case Key.RightCtrl:
                            // Pressing Ctrl during a move adds a preview for each moving visual at
                            // the translated position and puts the visual back at its original
                            // place, showing a copy in progress.
                            if (_processingMouseAction == ProcessingMouseAction.Move)
                            {
                                var processingShapes = GetProcessingVisualShapes(null);
                                int count = processingShapes.Count;
                                var zoomScale = GrapeCity.Spreadsheet.Utils.ZoomScaleIncludeDpi(this);
                                var movedX = zoomScale * _movingTranslateX;
                                var movedY = zoomScale * _movingTranslateY;
                                for (int i = 0; i < count; i++)
                                {
                                    var previewShape = processingShapes[i].PreviewShape;
                                    if (previewShape == null)
                                    {
                                        // A preview is added only once, since a held key repeats
                                        // its key-down events.
                                        previewShape = processingShapes[i].PreviewShape = CreatePreviewShape(processingShapes[i]);
                                        processingShapes[i].RenderTransform = null;
                                        WpfRect arrangeRect = GetShapeRect(processingShapes[i].Shape, false);
                                        arrangeRect.Offset(-Viewport.OffsetX, -Viewport.OffsetY);
                                        processingShapes[i].Arrange(arrangeRect);

                                        arrangeRect.Offset(movedX, movedY);
                                        previewShape.Arrange(arrangeRect);
                                        Children.Add(previewShape);
                                    }
                                }
                            }
                            else if (_processingMouseAction == ProcessingMouseAction.Resize)
                                AdjustResizePreviewShapes();
                            break;

                        default:
                            // Any other key opens the first processing shape's text with the key's
                            // enum name appended, so the A key adds "A".
                            if (IsShapeTextEditing == false)
                            {
                                var shape = shapes[0];
                                if (CanEditText(shape))
                                {
                                    var text = ((IShape)shape).TextFrame.TextRange.Text;
                                    StartShapeEditing(shape, text + e.Key.ToString());
                                    e.Handled = true;
                                }
                            }
                            break;
                    }
                }
                if (command != null)
                    workbook.WorkbookSet.CommandManager.Execute(command, workbook, true);
                // While shapes are selected, every key event is marked handled, including keys
                // that ran no command.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Text may be edited when CanEditText is true or unset. On a sheet whose protection
        /// disallows selection, locked text cannot be edited.
        /// </summary>
        internal bool CanEditText(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            var clickToEdit = shape.CanEditText;
            // A null CanEditText allows editing here, unlike the double-click path, where
            // StartShapeEditing requires a value.
            var canEditText = (clickToEdit.HasValue && clickToEdit.Value) || (clickToEdit.HasValue == false);
            if (canEditText == false)
                return false;
            if (!BelnoRex.IsAllowedTo(shape.WorksheetDrawing.Worksheet, WorksheetLocks.SelectProtection) &&
                  shape.LockedText)
                return false;
            return true;
        }

        /// <summary>
        /// Reverses the Ctrl key-down behaviour. A resize re-lays its previews, and a move removes
        /// its previews and arranges the originals at the translated position again.
        /// </summary>
        internal void ProcessPreviewKeyUp(KeyEventArgs e)
        {
            if (IsShapeTextEditing)
                return;
            switch (e.Key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    e.Handled = true;

                    if (_processingMouseAction == ProcessingMouseAction.Resize)
                    {
                        AdjustResizePreviewShapes();
                        return;
                    }

                    if (_processingMouseAction == ProcessingMouseAction.Move)
                    {
                        var processingShapes = GetProcessingVisualShapes(null);
                        int count = processingShapes.Count;
                        var zoomScale = GrapeCity.Spreadsheet.Utils.ZoomScaleIncludeDpi(this);
                        var movedX = zoomScale * _movingTranslateX;
                        var movedY = zoomScale * _movingTranslateY;
                        for (int i = 0; i < count; i++)
                        {
                            var previewShape = processingShapes[i].PreviewShape;
                            if (previewShape != null)
                            {
                                Children.Remove(previewShape);
                                processingShapes[i].PreviewShape = null;
                                WpfRect arrangeRect = GetShapeRect(processingShapes[i].Shape, false);
                                arrangeRect.Offset(movedX - Viewport.OffsetX, movedY - Viewport.OffsetY);
                                processingShapes[i].Arrange(arrangeRect);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the key that was really pressed when WPF reports Key.System, Key.ImeProcessed or
        /// Key.DeadCharProcessed in place of it.
        /// </summary>
        private Key RealKey(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.System:
                    return e.SystemKey;
                case Key.ImeProcessed:
                    return e.ImeProcessedKey;
                case Key.DeadCharProcessed:
                    return e.DeadCharProcessedKey;

                default:
                    return e.Key;
            }
        }

        /// <summary>
        /// Cancels the gesture on every pane once the panes exist. The backup snapshot is undone,
        /// gesture fields are reset, faded shapes regain full opacity, capture is released with the
        /// capturing adorner told to cancel, and previews are removed.
        /// </summary>
        internal void CancelAction()
        {
            var spread = Viewport.Spread;
            if (!spread.ControlsCreated)
                return;
            // The model is restored once, before the per-pane loop, because the panes share one
            // backup command.
            RestoreData();

            var rowViewportCount = spread.RowViewportCount;
            var columnViewportCount = spread.ColumnViewportCount;
            for (int i = 0; i < rowViewportCount; i++)
            {
                for (int j = 0; j < columnViewportCount; j++)
                {
                    var pane = spread.GetPane(i, j) as SpreadsheetPane;
                    var viewport = pane.Viewport;
                    var shapeLayer = viewport.ShapesLayer;
                    shapeLayer._overcamePrecision = false;
                    shapeLayer._resizeAnchor = ResizeAnchor.None;
                    shapeLayer._movingTranslateX = 0;
                    shapeLayer._movingTranslateY = 0;
                    shapeLayer._rotatingAngle = 0;
                    shapeLayer._resizeHeightRatio = 0;
                    shapeLayer._resizeHeightRatio = 0;
                    shapeLayer._prepareToMoving = false;
                    shapeLayer._flipH = false;
                    shapeLayer._flipV = false;
                    shapeLayer._processingMouseAction = ProcessingMouseAction.None;

                    // The shapes to reset are taken from the current selection for each pane.
                    var selectedDrawingObject = Worksheet.Drawing.SelectedDrawingObjects;
                    GrapeCity.Spreadsheet.Drawing.Shape[] shapes = GetProcessingDrawingObjects(selectedDrawingObject, false);
                    if (shapes != null)
                    {
                        for (var index = 0; index < shapes.Length; index++)
                        {
                            var visualShape = shapeLayer.FindWpfVisualShape(shapes[index]);
                            if (visualShape != null)
                            {
                                visualShape.Opacity = 1;
                            }
                        }
                    }

                    // An adorner that held the mouse is told to cancel its own action as well.
                    if (shapeLayer._capturedMouse != null)
                    {
                        shapeLayer._capturedMouse.ReleaseMouseCapture();
                        var adornerElement = shapeLayer._capturedMouse as BaseAdornerElement;
                        if (adornerElement != null)
                            adornerElement.CancelAction();
                        shapeLayer._capturedMouse = null;
                    }

                    shapeLayer.ClearPreviewShapes();
                }
            }
        }

        /// <summary>
        /// Multiplies position and size by the factor; (10, 20, 30, 40) at factor 2 becomes (20,
        /// 40, 60, 80).
        /// </summary>
        private void Scale(ref WpfRect rect, double ZoomScale)
        {
            rect.X *= ZoomScale;
            rect.Y *= ZoomScale;
            rect.Width *= ZoomScale;
            rect.Height *= ZoomScale;
        }

        #region IDrawingContext Members
        /// <summary>
        /// Form-control, rich-text and other primitive drawing requests are not supported by this
        /// context.
        /// </summary>
        public void DrawOptionButton(DrawingRect rect, ControlState state, bool isChecked)
        {
            throw new NotSupportedException();
        }

        public void DrawCheckBox(DrawingRect rect, ControlState controlState, CheckState state)
        {
            throw new NotSupportedException();
        }

        public void DrawText(RichText richText, DrawingRect rect,
            DrawingTextFormat drawingTextFormat = default(DrawingTextFormat))
        {
            throw new NotSupportedException();
        }

        public void DrawText(TextDocument text, DrawingRect rect)
        {
            throw new NotSupportedException();
        }

        public GrapeCity.Drawing.ImageBrush DrawCamera(ICamera camera,
            int width = 0, int height = 0)
        {
            throw new NotSupportedException();
        }

        public void DrawSparkline(ISparkline sparkline, int x, int y, int width, int height)
        {
            throw new NotSupportedException();
        }

        public void DrawFocusRectangle(DrawingRect rect)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Narrows the layer's clip to the given rectangle and returns the clip that was active
        /// before, for RestoreClip. Without an earlier clip, the rectangle becomes the clip and
        /// null is returned, so restoring removes clipping. Coordinates pass through float on the
        /// way.
        /// </summary>
        public object IntersectClip(DrawingRect clipBounds)
        {
            object retVal = Clip;
            if (retVal != null)
            {
                System.Windows.Media.Geometry origClip = Clip;
                Clip = System.Windows.Media.Geometry.Combine(origClip,
                    new RectangleGeometry(new System.Windows.Rect(
                        (float)clipBounds.X, (float)clipBounds.Y,
                        (float)clipBounds.Width, (float)clipBounds.Height)),
                    GeometryCombineMode.Intersect, null);
            }
            else
            {
                Clip = new RectangleGeometry(new System.Windows.Rect(
                    (float)clipBounds.X, (float)clipBounds.Y,
                    (float)clipBounds.Width, (float)clipBounds.Height));
            }

            return retVal;
        }

        /// <summary>
        /// Puts back the clip returned by IntersectClip; null removes clipping.
        /// </summary>
        public void RestoreClip(object clipObj)
        {
            Clip = (System.Windows.Media.Geometry)clipObj;
        }

        public IDrawingVisual CreateEmptyImageDrawing(int width, int height, IShape shape)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rich text is not measured by this context; the result is an empty size.
        /// </summary>
        public GrapeCity.Drawing.Size MeasureText(RichText richText, Font baseFont, GrapeCity.Drawing.Size size,
            bool wordWrap)
        {
            return GrapeCity.Drawing.Size.Empty;
        }

        /// <summary>
        /// Measures a text document as shape text. An empty document is measured as one character
        /// in a clone, so it still gets the height of one line. The body insets are rounded up,
        /// taken from the available size and added back to the result. Width 100 with insets 7.2
        /// and 7.2 leaves 84 for layout, and a measured width of 50 is reported as 66.
        /// </summary>
        public GrapeCity.Drawing.Size MeasureText(TextDocument txDoc, TextFormat baseFormat, GrapeCity.Drawing.Size size, bool wrapByCharacter = true)
        {
            if (txDoc == null)
                return GrapeCity.Drawing.Size.Empty;

            if (string.IsNullOrEmpty(txDoc.Text))
            {
                TextFormat endParagraphFormat = null;

                if (txDoc.ParagraphCount > 0)
                {
                    var headParagraph = txDoc[0];
                    endParagraphFormat = headParagraph.EndParagraphFormat;
                    endParagraphFormat?.Merge(headParagraph.DefaultFormat);
                }

                txDoc = txDoc.Clone();

                txDoc.Text = "c";

                if (endParagraphFormat != null)
                    txDoc[0].Format(0, 1, endParagraphFormat);
            }

            double totalHorizontalInset;
            double totalVerticalInset;

            var textBodyProperties = txDoc.BodyProperties;

            var scale = ZoomScale;

            if (textBodyProperties == null)
            {
                totalHorizontalInset = totalVerticalInset = 0;
            }
            else
            {
                // Calculate and measure with gcText, then we can get spreadsheetLayout bounds and alignment bounds.
                totalHorizontalInset = Math.Ceiling(textBodyProperties.InsetLeft) + Math.Ceiling(textBodyProperties.InsetRight);
                // A negative size keeps its sign and moves toward zero by the inset.
                if (size.Width >= 0)
                    size.Width = Math.Max(0, size.Width - totalHorizontalInset);
                else
                    size.Width = Math.Min(0, size.Width + totalHorizontalInset);

                totalVerticalInset = Math.Ceiling(textBodyProperties.InsetTop) + Math.Ceiling(textBodyProperties.InsetBottom);
                if (size.Height >= 0)
                    size.Height = Math.Max(0, size.Height - totalVerticalInset);
                else
                    size.Height = Math.Min(0, size.Height + totalVerticalInset);
            }

            // A font missing on the system is replaced by the fallback of the workbook's Normal
            // style font before layout.
            if (!Spread.SharedObjects.IsFontExisted(baseFormat.FontName))
                baseFormat.FontName = Spread.WorkbookInternal.Styles.NormalStyle.Font.Fallback().Name;

            // Layout uses the absolute size and the layer's zoom, and wraps by character when
            // asked.
            var shapeTextElement = ShapeTextElement.Create(Spread, txDoc,
                       baseFormat,
                       new GrapeCity.Drawing.Rectangle(0, 0, Math.Abs(size.Width), Math.Abs(size.Height)), scale, wrapByCharacter);

            if (shapeTextElement == null)
                return GrapeCity.Drawing.Size.Empty;

            var result = shapeTextElement.TextBounds.Size;
            // Insets are added back so the result covers the whole text box.
            return new GrapeCity.Drawing.Size(result.Width + totalHorizontalInset, result.Height + totalVerticalInset);
        }

        /// <summary>
        /// Builds formatted text at scale 1 and measures it, wrapping only when the WordBreak flag
        /// is set.
        /// </summary>
        public GrapeCity.Drawing.Size MeasureText(string str, Font font, GrapeCity.Drawing.Size size,
            DrawingTextFormat drawingTextFormat = default(DrawingTextFormat), double rotate = 0d)
        {
            var formattedText = DrawingHelper.ToFormattedText(Spread, str, ref font, out Typeface typeface, 1d);
            return MeasureText(formattedText, size, (drawingTextFormat & DrawingTextFormat.WordBreak) ==
                                                    DrawingTextFormat.WordBreak);
        }

        /// <summary>
        /// Measures formatted text within a size. A zero width or height yields an empty size. A
        /// negative width without wrapping, or a negative height, means no limit, replaced by the
        /// width cap or double.MaxValue. Overhangs are rounded down and taken off the width, so
        /// width 80.6 with overhangs 1.4 and 0.7 gives 79.6.
        /// </summary>
        private GrapeCity.Drawing.Size MeasureText(System.Windows.Media.FormattedText ft, GrapeCity.Drawing.Size size, bool wrapText)
        {
            if (size.Width == 0 || size.Height == 0)
                return new GrapeCity.Drawing.Size();

            bool widthLessThanZero = size.Width < 0;
            bool heightMathZero = size.Height < 0;

            // When wrapping, the absolute width is the wrap width, capped by WPF_MAX_TEXT_WIDTH.
            if (wrapText)
                ft.MaxTextWidth = Math.Min(Math.Abs(size.Width), WPF_MAX_TEXT_WIDTH);
            else
            {
                // Limit a text of the width for WPF Exception
                // Limit width when the value is Infinity, because Infinity have a logical bug for WPF

                ft.MaxTextWidth = widthLessThanZero ? WPF_MAX_TEXT_WIDTH : Math.Min(size.Width, WPF_MAX_TEXT_WIDTH);
            }
            // A negative height lifts the height limit.
            ft.MaxTextHeight = heightMathZero ? double.MaxValue : size.Height;

            var overhangLeading = Math.Floor(ft.OverhangLeading);
            var overhangTrailing = Math.Floor(ft.OverhangTrailing);

            // For an unlimited width the larger of MinWidth and Width is used, and the result
            // never exceeds WPF_MAX_TEXT_WIDTH.
            var width = Math.Min((widthLessThanZero ? Math.Max(ft.MinWidth, ft.Width) : ft.Width) - (overhangLeading + overhangTrailing), WPF_MAX_TEXT_WIDTH);
            var height = ft.Height;
            return new GrapeCity.Drawing.Size(width, height);
        }

        /// <summary>
        /// Visual shapes manage their own children, so this context never paints children for them.
        /// </summary>
        public bool ShouldPaintChildren(IVisualShape visualShape)
        {
            return false;
        }

        /// <summary>
        /// Creates a 3D visual when any 3D setting is non-zero, and an ordinary visual otherwise.
        /// An appearance's 3D settings take precedence over the shape's own, and both get this
        /// context's DPI.
        /// </summary>
        public IVisualShape CreateVisualShape(IShape shape, GrapeCity.Drawing.Size paintSize)
        {
            IThreeDFormat threeD = null;
            if (shape is IShapeAppearance appearance)
                threeD = appearance.ThreeD;
            else
                threeD = shape?.ThreeD;

            if (threeD != null)
            {
                if (threeD.RotationX != 0 || threeD.RotationY != 0 || threeD.RotationZ != 0 ||
                    threeD.Depth != 0 || threeD.Z != 0 || threeD.FieldOfView != 0)
                {
                    return new WpfVisualShape3D(this, (Shape)shape, DpiX, new System.Windows.Size(paintSize.Width, paintSize.Height));
                }
            }
            return new WpfVisualShape(this, (Shape)shape, DpiX);
        }

        public DrawingRect GetAutoMargins(Font font)
        {
            throw new NotSupportedException();
        }

        void IDrawingContext.DrawBorder(BorderLine borderLine, double x, double y, double x2, double y2)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Formats a value to fit the render width, using run properties built from the text format
        /// at scale 1.
        /// </summary>
        public string GetAutoNumberFormatText(object value, double renderWidth, TextFormat textFormat)
        {
            var properties = new TextFormatRunProperties(Spread, textFormat, 1d);
            return PlainTextCell.GetAutoNumberFormatText(value, null, renderWidth, properties);
        }

        /// <summary>
        /// Reports that outset pens are supported by this context.
        /// </summary>
        public bool SupportOutsetPen()
        {
            return true;
        }
        #endregion

        #region Pen DashStyle Const
        /// <summary>
        /// Dash patterns used by GetPen, one per dash style and cap. Entries alternate dash and gap
        /// lengths in units of pen thickness, as WPF DashStyle expects.
        /// </summary>
        private static System.Windows.Media.DoubleCollection DASH_PATTERN_DOT = new DoubleCollection(new[]
                    { 1d, 3d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_ROUND_DOT_FLAT = new DoubleCollection(new[]
                    { 1d, 1d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_ROUND_DOT_ROUND = new DoubleCollection(new[]
                    { 0.08333f, 2d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_DASH = new DoubleCollection(new[]
                    { 4d, 3d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_ROUND_DASH = new DoubleCollection(new[]
                    { 3d, 1d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_LARGE_DASH = new DoubleCollection(new[]
                    { 8d, 3d }); // Round & Flat Has a little different

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_DASH_DOT = new DoubleCollection(new[]
                    { 4d, 3d, 1d, 3d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_ROUND_DASH_DOT = new DoubleCollection(new[]
                    { 4d, 3d, 1d, 3d });

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_LARGE_DASH_DOT = new DoubleCollection(new[]
                    { 8d, 3d, 1d, 3d }); // Round & Flat Has a little different

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_LARGE_DASH_DOT_DOT = new DoubleCollection(new[]
                    { 8d, 3d, 1d, 3d, 1d, 3d }); // Round & Flat Has a little different, no less support

        private static System.Windows.Media.DoubleCollection DASH_PATTERN_ROUND_DASH_DOT_DOT = new DoubleCollection(new[]
                    { 8d, 3d, 1d, 3d, 1d, 3d });


        private static System.Windows.Media.DoubleCollection COMPOUND_DOUBLE = new DoubleCollection(new[]
                    { 0d, 0.3333f, 0.6667f, 1d });

        private static System.Windows.Media.DoubleCollection COMPOUND_THIN_THICK = new DoubleCollection(new[]
                    { 0d, 0.25d, 0.5d, 1d });

        private static System.Windows.Media.DoubleCollection COMPOUND_THICK_THIN = new DoubleCollection(new[]
                    { 0d, 0.5d, 0.75d, 1d });

        private static System.Windows.Media.DoubleCollection COMPOUND_THIN_THICK_THIN = new DoubleCollection(new[]
                    { 0d, 0.1666f, 0.3333f, 0.6667f, 0.8333f, 1d });

        #endregion
    }
}
