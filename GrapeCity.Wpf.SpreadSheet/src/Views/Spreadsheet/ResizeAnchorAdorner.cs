/*
 * Draws the small grips on a selected shape's frame and turns mouse drags on them into either a
 * shape resize or a move of one connector end. Each grip is tied to one fixed ResizeAnchor
 * position. Bounds places a small square at that point of the owner's rectangle, and
 * SetDefaultCursor picks a resize cursor from the shape's flips and rotation. Mouse down records
 * the start state and captures the mouse: connector endpoints, the flip-corrected anchor, the
 * shape rectangle and the corrected press point. Each move past the threshold sends deltas to
 * ShapesLayer.ProcessConnecting or ProcessResizing, and mouse up sends one final call with the
 * last argument set to true and restores the cursor. A derived class draws fixed 6-unit square
 * grips for note objects.
 */
using System;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using GrapeCity.Wpf.SpreadSheet.Controls.Layout;

    using Spreadsheet = GrapeCity.Spreadsheet;
    using SSDrawing = GrapeCity.Spreadsheet.Drawing;
    using GcDrawing = GrapeCity.Drawing;

    /// <summary>
    /// Represents resize anchor adorner.
    /// </summary>
    internal class ResizeAnchorAdorner : BaseAdornerElement
    {
        /// <summary>
        /// THICKNESS
        /// </summary>
        internal const double THICKNESS = 2.0f;

        /// <summary>
        /// anchor type
        /// </summary>
        protected readonly SSDrawing.ResizeAnchor _resizeAnchor;

        #region metrics variables

        /// <summary>
        /// Last mouse resize point drag
        /// </summary>
        protected GcDrawing.Point _resizePoint;

        /// <summary>
        /// Last mouse unresize point drag
        /// </summary>
        protected GcDrawing.Point _unResizePoint;

        /// <summary>
        /// Drag delta from the corrected press point to the current mouse position. For
        /// non-connectors it is recomputed after the rotation step in OnMouseMove. Both values are
        /// reset to 0 on mouse up.
        /// </summary>
        private double _horizontal;
        private double _vertical;

        /// <summary>
        /// The anchor after flip correction, computed on mouse down and used for resizing. Mouse up
        /// sets it back to _resizeAnchor.
        /// </summary>
        private SSDrawing.ResizeAnchor resizingAnchor;
        /// <summary>
        /// Snapshot of the shape bounds at press time. Every move resizes from this same start
        /// rectangle with the total delta, so the deltas do not pile up.
        /// </summary>
        private Rect _processingShapeRect;

        /// <summary>
        /// Connection target found by the hit test on each connector drag move. Both fields are
        /// cleared at the start of every move, then passed to ProcessConnecting on move and on
        /// release.
        /// </summary>
        private ConnectionSiteAdorner _connectionSite;
        private SSDrawing.Shape _targetConnectingShape;
        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="shapeAdorner">owner adorner</param>
        /// <param name="resizeAnchor">type</param>
        public ResizeAnchorAdorner(ShapeAdorner shapeAdorner, SSDrawing.ResizeAnchor resizeAnchor)
            : base(shapeAdorner)
        {
            _resizeAnchor = resizeAnchor;

            // set default anchor cursor
            SetDefaultCursor();
        }
#endregion

        #region properties

        /// <summary>
        /// False for any shape that is not a ConnectionShape, so plain shapes never count as
        /// connected.
        /// </summary>
        private bool _beginConnected
        {
            get
            {
                var ctrl = GcShape as SSDrawing.ConnectionShape;
                return ctrl != null && ctrl.IsBeginConnected();
            }
        }
        private bool _endConnected
        {
            get
            {
                var ctrl = GcShape as SSDrawing.ConnectionShape;

                return ctrl != null && ctrl.IsEndConnected();
            }
        }
        /// <summary>
        /// True only when this grip sits on an end that is connected: TopLeft with the begin end,
        /// or BottomRight with the end end. OnRender uses it to choose the grip colours.
        /// </summary>
        private bool Connected
        {
            get
            {
                return (_beginConnected && _resizeAnchor == SSDrawing.ResizeAnchor.TopLeft) || (_endConnected && _resizeAnchor == SSDrawing.ResizeAnchor.BottomRight);
            }
        }

        /// <summary>
        /// Falls back to the root shape's WorksheetDrawing when the shape's own one is null.
        /// </summary>
        private SSDrawing.WorksheetDrawing WorksheetDrawing
        {
            get
            {
                return GcShape.WorksheetDrawing ?? GcShape.Root.WorksheetDrawing;
            }
        }

        /// <summary>
        /// Gets adorner bounds
        /// </summary>
        protected internal override Rect Bounds
        {
            get 
            {
                // Works in adorner-local coordinates: the origin is at zero and the size comes
                // from the base bounds.
                var bounds = new Rect(new Point(), base.Bounds.Size);

                // Groups push their grips 8 units outward on each side. CorrectMouseDownLocation
                // moves the press point back by the same 8 units.
                if (VisualShape.IsGroup())
                {
                    bounds.Inflate(8, 8);
                }

                Point point = bounds.Location;
                // Each grip is a 10x10 square centred on its anchor point. Example: a 100x50 shape
                // with BottomRight starts at (-5,-5), is offset by (100,50), and gives
                // Rect(95,45,10,10).
                double offsetResizer = THICKNESS * 2.5f;
                point.Offset(-offsetResizer, -offsetResizer);
                Size size = new Size(offsetResizer * 2, offsetResizer * 2);

                switch (_resizeAnchor)
                {
                    case SSDrawing.ResizeAnchor.TopLeft: return new Rect(point, size);
                    // Each non-TopLeft case shifts the point to its edge or corner, then jumps to
                    // the TopLeft case, which builds the square.
                    case SSDrawing.ResizeAnchor.TopMiddle: point.Offset(bounds.Width / 2, 0); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.TopRight: point.Offset(bounds.Width, 0); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.MiddleRight: point.Offset(bounds.Width, bounds.Height / 2); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.BottomRight: point.Offset(bounds.Width, bounds.Height); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.BottomMiddle: point.Offset(bounds.Width / 2, bounds.Height); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.BottomLeft: point.Offset(0, bounds.Height); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.MiddleLeft: point.Offset(0, bounds.Height / 2); goto case SSDrawing.ResizeAnchor.TopLeft;
                }

                // Reached only for an anchor none of the cases handle, such as None. It returns
                // the whole, possibly inflated, rectangle.
                return bounds;
            }
        }

        #endregion

        #region methods

        //根据倾角 设置锚点光标
        internal void SetDefaultCursor()
        {
            // calculate default anchors cursors based on shape rotation
            var rotation = GcShape.Rotation;
            // Normalises rotation into [0,360), including negative values. Example: -30 % 360 is
            // -30 in C#, plus 360 is 330, and % 360 stays 330.
            rotation = ((rotation % 360) + 360) % 360;

         

            var anchor = _resizeAnchor;

            bool verticalFlip = GcShape.VerticalFlip;
            bool horizontalFlip = GcShape.HorizontalFlip;

            // A flip moves a corner grip visually to another corner, so the cursor is chosen for
            // the corner it now shows at. Only the four corners are remapped, because a flip does
            // not change the axis of a middle grip.
            switch (_resizeAnchor)
            {
                case SSDrawing.ResizeAnchor.TopLeft:
                    if (horizontalFlip && !verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.TopRight;
                    }
                    else if (!horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.BottomLeft;
                    }
                    else if (horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.BottomRight;
                    }
                    break;
                case SSDrawing.ResizeAnchor.BottomRight:
                    if (horizontalFlip && !verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.BottomLeft;
                    }
                    else if (!horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.TopRight;
                    }
                    else if (horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.TopLeft;
                    }
                    break;
                case SSDrawing.ResizeAnchor.TopRight:
                    if (horizontalFlip && !verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.TopLeft;
                    }
                    else if (!horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.BottomRight;
                    }
                    else if (horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.BottomLeft;
                    }
                    break;
                case SSDrawing.ResizeAnchor.BottomLeft:
                    if (horizontalFlip && !verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.BottomRight;
                    }
                    else if (!horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.TopLeft;
                    }
                    else if (horizontalFlip && verticalFlip)
                    {
                        anchor = SSDrawing.ResizeAnchor.TopRight;
                    }
                    break;
            }
            // Each anchor pair picks one of four cursors by 45-degree sectors centred on multiples
            // of 45, with borders at 22.5, 67.5 and so on. Sectors 180 degrees apart share a
            // cursor. Example: TopLeft at 30 degrees falls in (22.5, 67.5] and gets SizeNS.
            switch (anchor)
            {
                case SSDrawing.ResizeAnchor.TopLeft:
                case SSDrawing.ResizeAnchor.BottomRight:
                    if (rotation <= 22.5 || rotation > 337.5 || (rotation > 157.5 && rotation <= 202.5))
                    {
                        Cursor = Cursors.SizeNWSE; //╲
                    }
                    else if ((rotation > 22.5 && rotation <= 67.5) || (rotation > 202.5 && rotation <= 247.5))
                    {
                        Cursor = Cursors.SizeNS; //│
                    }
                    else if ((rotation > 67.5 && rotation <= 112.5) || (rotation > 247.5 && rotation <= 292.5))
                    {
                        Cursor = Cursors.SizeNESW; //╱
                    }
                    else if ((rotation > 112.5 && rotation <= 157.5) || (rotation > 292.5 && rotation <= 337.5))
                    {
                        Cursor = Cursors.SizeWE; //─
                    }
                    break;
                case SSDrawing.ResizeAnchor.TopMiddle:
                case SSDrawing.ResizeAnchor.BottomMiddle:
                      if (rotation <= 22.5 || rotation > 337.5 || (rotation > 157.5 && rotation <= 202.5))
                      {
                          Cursor = Cursors.SizeNS; //│
                      }
                      else if ((rotation > 22.5 && rotation <= 67.5) || (rotation > 202.5 && rotation <= 247.5))
                      {
                          Cursor = Cursors.SizeNESW; //╱
                      }
                      else if ((rotation > 67.5 && rotation <= 112.5) || (rotation > 247.5 && rotation <= 292.5))
                      {
                          Cursor = Cursors.SizeWE; //─
                      }
                      else if ((rotation > 112.5 && rotation <= 157.5) || (rotation > 292.5 && rotation <= 337.5))
                      {
                          Cursor = Cursors.SizeNWSE; //╲
                      }
                     break;
                    case SSDrawing.ResizeAnchor.TopRight:
                case SSDrawing.ResizeAnchor.BottomLeft:
                    if (rotation <= 22.5 || rotation > 337.5 || (rotation > 157.5 && rotation <= 202.5))
                    {
                        Cursor = Cursors.SizeNESW; //╱
                    }
                    else if ((rotation > 22.5 && rotation <= 67.5) || (rotation > 202.5 && rotation <= 247.5))
                    {
                        Cursor = Cursors.SizeWE; //─
                    }
                    else if ((rotation > 67.5 && rotation <= 112.5) || (rotation > 247.5 && rotation <= 292.5))
                    {
                        Cursor = Cursors.SizeNWSE; //╲
                    }
                    else if ((rotation > 112.5 && rotation <= 157.5) || (rotation > 292.5 && rotation <= 337.5))
                    {
                        Cursor = Cursors.SizeNS; //│
                    }
                    break;
                case SSDrawing.ResizeAnchor.MiddleRight:
                case SSDrawing.ResizeAnchor.MiddleLeft:

                    if (rotation <= 22.5 || rotation > 337.5 || (rotation > 157.5 && rotation <= 202.5))
                    {
                        Cursor = Cursors.SizeWE; //─
                    }
                    else if ((rotation > 22.5 && rotation <= 67.5) || (rotation > 202.5 && rotation <= 247.5))
                    {
                        Cursor = Cursors.SizeNWSE; //╲
                    }
                    else if ((rotation > 67.5 && rotation <= 112.5) || (rotation > 247.5 && rotation <= 292.5))
                    {
                        Cursor = Cursors.SizeNS; //│
                    }
                    else if ((rotation > 112.5 && rotation <= 157.5) || (rotation > 292.5 && rotation <= 337.5))
                    {
                        Cursor = Cursors.SizeNESW; //╱
                    }
                    break;
            }
           
        }

        /// <summary>
        /// Render Adorner.
        /// </summary>
        /// <param name="drawingContext">drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draws nothing while the adorner is hidden.
            if (!Visible)
                return;
            // A connected end is drawn green with a white border. Every other grip is white with a
            // grey border.
            Color borderThumbColor = Connected ? Colors.White : Color.FromArgb(255, 150, 150, 150);
            Color backgroundColor = Connected ? Color.FromArgb(255, 40, 127, 0) : Colors.White;

            SolidColorBrush thumbPointerBackgroundBrush = new SolidColorBrush(backgroundColor);
            Pen thumbPointerBorderPen = new Pen(new SolidColorBrush(borderThumbColor), 2.0f);
            // A radius of 5 matches the half-size used in Bounds, so a circle centred at (5,5)
            // fills the 10x10 grip square.
            double thumbPointerRadius = THICKNESS * 2.5f;
           
            // The first ellipse uses a transparent pen 4 units wide (5 / 1.25), so it adds no
            // visible stroke. The second ellipse paints the same fill with the visible 2-unit
            // border.
            Pen pen = new Pen(Brushes.Transparent, thumbPointerRadius / 1.25f);
            
            System.Windows.Point pt = new System.Windows.Point(thumbPointerRadius, thumbPointerRadius);
            drawingContext.DrawEllipse(thumbPointerBackgroundBrush, pen, pt, thumbPointerRadius, thumbPointerRadius);
            drawingContext.DrawEllipse(thumbPointerBackgroundBrush, thumbPointerBorderPen, pt, thumbPointerRadius, thumbPointerRadius);
        }

        /// <summary>
        /// Called when the mouse left button is pressed
        /// </summary>
        /// <param name="e">MouseButtonEventArgs</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // For connectors, reads both current endpoints. A TopLeft grip drags the first
            // returned point and keeps the second fixed; any other anchor drags the second point
            // and keeps the first fixed.
            if (GcShape.Connector)
            {
               var bounds = WorksheetDrawing.GetRectangle(null, GcShape, false);
                WorksheetDrawing.GetConnectionLocation((SSDrawing.ConnectionShape)GcShape, bounds, out GcDrawing.Point resizePoint, out GcDrawing.Point unResizePoint);

                if (_resizeAnchor == SSDrawing.ResizeAnchor.TopLeft)
                {
                    _resizePoint = resizePoint;
                    _unResizePoint = unResizePoint;
                }
                else
                {
                    _resizePoint = unResizePoint;
                    _unResizePoint = resizePoint;
                }
            }

            // The cross cursor stays for the whole drag. Mouse up recomputes the resize cursor.
            Cursor = Cursors.Cross;
            // Passes VerticalFlip first, which matches the (flipV, flipH) parameter order of
            // GetResizeAnchor.
            resizingAnchor = GetResizeAnchor(GcShape.VerticalFlip, GcShape.HorizontalFlip);

            var worksheetShapes = GcShape.WorksheetDrawing ?? GcShape.Root.WorksheetDrawing;
            worksheetShapes.DeSelectChildren(GcShape,false, false);

            // variables initialize
            _processingShapeRect = SpreadsheetHelper.ToWpfRect(VisualShape.Bounds);

            // Starts from the press location stored by the base class. After the group correction
            // it is written back, so every move delta is measured from the corrected point.
            var x = _lastMouseX;
            var y = _lastMouseY;

            // Example: pressing the TopLeft grip of a group at (40,30) moves the point 8 units
            // inward, to (48,38).
            CorrectMouseDownLocation(ref x, ref y, resizingAnchor, VisualShape.IsGroup());

            _lastMouseX = x;
            _lastMouseY = y;

          

            // Capturing the mouse keeps move and up events coming here even after the pointer
            // leaves the small grip area.
            CaptureMouse();
        }

        /// <summary>
        /// Called when mouse moves
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only handles moves while the base class reports the button as pressed.
            if (_isPress)
            {
                var mousePoint = ShapesLayer.GetPointOnViewport(e, false);

                var worksheet = WorksheetDrawing.Worksheet;
                // If the shape cannot be sized, or the worksheet check for ResizeShapes fails, the
                // whole drag is ignored and no processing starts.
                if (GcShape.CanSize == SSDrawing.Sizing.None ||
                    !BelnoRex.IsAllowedTo(worksheet, Spreadsheet.WorksheetLocks.ResizeShapes))
                {
                    return;
                }

                // Starts processing shape's resize
                if (Math.Abs(mousePoint.X - _lastMouseX) > MIN_SIZE_PROCESS ||
                    Math.Abs(mousePoint.Y - _lastMouseY) > MIN_SIZE_PROCESS ||
                    OvercamePrecision)
                {
                    // Runs once the pointer passes MIN_SIZE_PROCESS in either axis.
                    // OvercamePrecision then keeps later small moves flowing through this branch.
                    ShapesLayer.HideAdorners();

                    // Raw viewport delta. Connectors use it as it is; the resize branch replaces
                    // it with a rotation-adjusted delta.
                    _horizontal = mousePoint.X - _lastMouseX;
                    _vertical = mousePoint.Y - _lastMouseY;

                    if (GcShape is SSDrawing.ConnectionShape)
                    {
                        var connection = (SSDrawing.ConnectionShape)GcShape;

                        // On the first move past the threshold only: start Connecting mode, save
                        // the connection's state once, and clone the selected shapes if Ctrl is
                        // held.
                        if (!OvercamePrecision)
                        {
                            ShapesLayer.BeginMouseProcessing(ProcessingMouseAction.Connecting, this);
                            ShapesLayer.SaveState(connection);

                            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                            {
                                ShapesLayer.CloneSelectedShapes();
                            }
                        }

                        // Hit testing is switched off on the owner adorner, this grip and the
                        // dragged shape. That way InputHitTest finds what lies under the pointer
                        // instead of the connector itself. All three are switched back on after
                        // the test.
                        _shapeAdorner.IsHitTestVisible = false;
                        this.IsHitTestVisible = false;

                        ShapesLayer.VisibleHitTest(GcShape, false);

                        IInputElement inputHit = null;
                        // The hit test runs in the PaneContainer's coordinates. With no container
                        // found, inputHit stays null and no target is set.
                        var paneContainer = TreeHelper.FindVisualParrent<PaneContainer>(ShapesLayer);
                        if (paneContainer != null)
                        {
                            var point = e.GetPosition(paneContainer);
                            inputHit = paneContainer.InputHitTest(point);
                        }

                        _connectionSite = null;
                        _targetConnectingShape = null;

                        if (inputHit != null)
                        {
                            SSDrawing.Shape gcShapeConnection = null;
                            // A WPF Shape that is hit carries its spreadsheet shape in Tag. A hit
                            // on a ConnectionSiteAdorner also records the site itself.
                            var shape = inputHit as Shape;
                            if (shape != null)
                            {
                                gcShapeConnection = shape.Tag as SSDrawing.Shape;
                                _targetConnectingShape = gcShapeConnection;
                            }
                            else
                            {
                                var connectionSite = inputHit as ConnectionSiteAdorner;
                                if (connectionSite != null)
                                {
                                    gcShapeConnection = connectionSite.GcShape;
                                    _targetConnectingShape = gcShapeConnection;
                                    _connectionSite = connectionSite;
                                }
                            }

                            // Connection sites are shown only on targets that are neither
                            // connectors nor selected.
                            if (gcShapeConnection != null &&
                                !gcShapeConnection.Connector && !gcShapeConnection.Selected)
                            {
                                ShapesLayer.ShowConnectionSites(gcShapeConnection);
                            }
                        }

                        _shapeAdorner.IsHitTestVisible = true;
                        this.IsHitTestVisible = true;

                        ShapesLayer.VisibleHitTest(GcShape, true);

                        // The dragged end equals the endpoint at press time plus the total delta.
                        // Example: (10,10) with delta (5,-3) gives (15,7). The other end stays at
                        // _unResizePoint.
                        var draggedEndPoint = new GcDrawing.Point(_resizePoint.X + _horizontal, _resizePoint.Y + _vertical);

                       
                        SSDrawing.ConnectorDirection resizeAnchor;
                        // AutoLayout takes the begin point first, so the dragged point goes first
                        // for TopLeft and second for any other anchor.
                        if (_resizeAnchor == SSDrawing.ResizeAnchor.TopLeft)
                        {
                            
                            connection.AutoLayout(draggedEndPoint, _unResizePoint);
                            resizeAnchor = SSDrawing.ConnectorDirection.Begin;
                        }
                        else
                        {

                            connection.AutoLayout( _unResizePoint, draggedEndPoint);
                            resizeAnchor = SSDrawing.ConnectorDirection.End;
                        }

                        ShapesLayer.ProcessConnecting(connection, _connectionSite, _targetConnectingShape, resizeAnchor, _horizontal, _vertical);

                        // A shape inside a parent invalidates the parent, so the whole parent
                        // shape is repainted.
                        if (GcShape.Parent != null)
                        {
                            ShapesLayer.InvalidateAllViewports((SSDrawing.Shape)GcShape.Parent);
                        }
                        else
                        {
                            ShapesLayer.InvalidateAllViewports(GcShape);
                        }
                    }
                    else
                    {
                        // Process resize
                        if (!OvercamePrecision)
                        {
                            ShapesLayer.BeginMouseProcessing(ProcessingMouseAction.Resize, this);
                            ShapesLayer.SaveState(GcShape);
                        }

                        // Resizing always starts from the press-time rectangle. Its centre is the
                        // pivot point passed to Rotate.
                        Rect processingBounds = _processingShapeRect;
                        GcDrawing.Point point = new GcDrawing.Point(processingBounds.X + (processingBounds.Width / 2), processingBounds.Y + (processingBounds.Height / 2));

                        double angle = GcShape.Rotation;

                        GcDrawing.Point lastMousePoint = new GcDrawing.Point(_lastMouseX, _lastMouseY);
                        GcDrawing.Point currentMousePoint = new GcDrawing.Point(mousePoint.X, mousePoint.Y);

                        // When the shape is rotated, both mouse points go through Rotate with the
                        // negated angle around the centre before they are subtracted. The delta
                        // given to ProcessResizing therefore comes from these rotated points.
                        if (angle != 0.0)
                        {
                            Rotate(-angle, ref lastMousePoint, ref point);
                            Rotate(-angle, ref currentMousePoint, ref point);
                        }

                        _horizontal = currentMousePoint.X - lastMousePoint.X;
                        _vertical = currentMousePoint.Y - lastMousePoint.Y;

                        ShapesLayer.ProcessResizing(GcShape, processingBounds, resizingAnchor, _horizontal, _vertical);
                    }

                    // Marks the threshold as passed, so mode setup and state saving are skipped on
                    // later moves.
                    OvercamePrecision = true;
                }
            }
        }

        /// <summary>
        /// Called when the mouse left button is released
        /// </summary>
        /// <param name="e">MouseButtonEventArgs</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (_isPress)
            {
                // The final resize call happens only if processing actually started, so a click
                // without a drag commits nothing. It uses the current visual bounds rather than
                // the snapshot, together with the last deltas.
                if (resizingAnchor != SSDrawing.ResizeAnchor.None && !GcShape.Connector && ShapesLayer.IsProcessing)
                {
                    ShapesLayer.ProcessResizing(
                        GcShape,
                        SpreadsheetHelper.ToWpfRect(_shapeAdorner.VisualShape.Bounds),
                        resizingAnchor,
                        _horizontal,
                        _vertical,
                        true);
                }
                else if (GcShape.Connector)
                {
                    // Uses the same mapping as OnMouseMove: TopLeft is Begin and every other
                    // anchor is End. The final call passes the target found on the last move.
                    var resizeAnchor = _resizeAnchor == SSDrawing.ResizeAnchor.TopLeft ? SSDrawing.ConnectorDirection.Begin : SSDrawing.ConnectorDirection.End;
                    ShapesLayer.ProcessConnecting((SSDrawing.ConnectionShape)GcShape, _connectionSite, _targetConnectingShape, resizeAnchor, _horizontal, _vertical, true);
                }

                // Resets the per-drag state so the next press starts clean. The cursor is
                // recomputed from the current flips and rotation.
                _horizontal = 0;
                _vertical = 0;
                resizingAnchor = _resizeAnchor;
                SetDefaultCursor();
                ReleaseMouseCapture();
                base.OnMouseUp(e);
            }
        }

        #endregion

        #region auxiliary methods

        /// <summary>
        /// Group grips sit 8 units outside the frame, so the press point moves 8 units inward
        /// toward the frame edge or corner under the grip. Points for non-group shapes are left
        /// unchanged.
        /// </summary>
        private void CorrectMouseDownLocation(ref double x, ref double y, SSDrawing.ResizeAnchor resizeAnchor, bool isGroup)
        {
            if (isGroup)
            {
                switch (resizeAnchor)
                {
                    case SSDrawing.ResizeAnchor.TopLeft:
                        y += 8;
                        x += 8;
                        break;
                    case SSDrawing.ResizeAnchor.TopMiddle:
                        y += 8;
                        break;
                    case SSDrawing.ResizeAnchor.TopRight:
                        y += 8;
                        x -= 8;
                        break;
                    case SSDrawing.ResizeAnchor.MiddleRight:
                        x -= 8;
                        break;
                    case SSDrawing.ResizeAnchor.BottomRight:
                        y -= 8;
                        x -= 8;
                        break;
                    case SSDrawing.ResizeAnchor.BottomMiddle:
                        y -= 8;
                        break;
                    case SSDrawing.ResizeAnchor.BottomLeft:
                        y -= 8;
                        x += 8;
                        break;
                    case SSDrawing.ResizeAnchor.MiddleLeft:
                        x += 8;
                        break;
                }
            }
        }
        
        //根据图形翻转情况确定 抓取点类型 
        private SSDrawing.ResizeAnchor GetResizeAnchor(bool flipV, bool flipH)
        {
            // The vertical flip swaps top and bottom first, then the horizontal flip swaps left
            // and right on that result. Example: TopLeft with both flips becomes BottomLeft, then
            // BottomRight. MiddleLeft and MiddleRight ignore the vertical flip, and TopMiddle and
            // BottomMiddle ignore the horizontal flip.
            var anchor = _resizeAnchor; 
            // 垂直翻转
            if (flipV)
            {
                switch (_resizeAnchor)
                {
                    case SSDrawing.ResizeAnchor.TopLeft: anchor = SSDrawing.ResizeAnchor.BottomLeft; break;
                    case SSDrawing.ResizeAnchor.TopMiddle: anchor = SSDrawing.ResizeAnchor.BottomMiddle; break;
                    case SSDrawing.ResizeAnchor.TopRight: anchor = SSDrawing.ResizeAnchor.BottomRight; break;
                    case SSDrawing.ResizeAnchor.BottomRight: anchor = SSDrawing.ResizeAnchor.TopRight; break;
                    case SSDrawing.ResizeAnchor.BottomMiddle: anchor = SSDrawing.ResizeAnchor.TopMiddle; break;
                    case SSDrawing.ResizeAnchor.BottomLeft: anchor = SSDrawing.ResizeAnchor.TopLeft; break;
                }
            }

            // 水平翻转
            if (flipH)
            {
                switch (anchor)
                {
                    case SSDrawing.ResizeAnchor.TopLeft: anchor = SSDrawing.ResizeAnchor.TopRight; break;
                    case SSDrawing.ResizeAnchor.TopRight: anchor = SSDrawing.ResizeAnchor.TopLeft; break;
                    case SSDrawing.ResizeAnchor.MiddleRight: anchor = SSDrawing.ResizeAnchor.MiddleLeft; break;
                    case SSDrawing.ResizeAnchor.BottomRight: anchor = SSDrawing.ResizeAnchor.BottomLeft; break;
                    case SSDrawing.ResizeAnchor.BottomLeft: anchor = SSDrawing.ResizeAnchor.BottomRight; break;
                    case SSDrawing.ResizeAnchor.MiddleLeft: anchor = SSDrawing.ResizeAnchor.MiddleRight; break;
                }
            }

            return anchor;
        }

        #endregion
    }

    /// <summary>
    /// Represents anchor adorner for note drawing objects.
    /// </summary>
    internal class NoteResizeAnchorAdorner : ResizeAnchorAdorner
    {
        /// <summary>
        /// Side length of each square note grip, in the same units as Bounds.
        /// </summary>
        private const int GRIP_SIZE = 6;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="shapeAdorner">owner adorner</param>
        /// <param name="resizeAnchor">type</param>
        public NoteResizeAnchorAdorner(ShapeAdorner shapeAdorner, SSDrawing.ResizeAnchor resizeAnchor)
            : base(shapeAdorner, resizeAnchor)
        {
            // set default anchor cursor
            this.SetDefaultCursor();
            // Aliased edges keep the 1-unit grip border sharp instead of anti-aliased.
            this.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
        }

        /// <summary>
        /// Gets adorner bounds
        /// </summary>
        protected internal override Rect Bounds
        {
            get
            {
                // Takes the size straight from VisualShape.Bounds, with no inflation for groups.
                var bounds = new Rect(new Point(), SpreadsheetHelper.ToWpfRect(this.VisualShape.Bounds).Size);

                Point point = bounds.Location;
                // A grip starts at (-6,-6) and is pushed outward. Example: on a 100x50 note,
                // BottomRight moves by (106,56) to Rect(100,50,6,6) and TopMiddle lands at
                // (47,-6).
                point.Offset(-GRIP_SIZE, -GRIP_SIZE);
                Size size = new Size(GRIP_SIZE, GRIP_SIZE);

                switch (this._resizeAnchor)
                {
                    case SSDrawing.ResizeAnchor.TopLeft: return new Rect(point, size);
                    case SSDrawing.ResizeAnchor.TopMiddle: point.Offset((bounds.Width / 2) + 3, 0); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.TopRight: point.Offset(bounds.Width + GRIP_SIZE, 0); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.MiddleRight: point.Offset(bounds.Width + GRIP_SIZE, (bounds.Height / 2) + 3); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.BottomRight: point.Offset(bounds.Width + GRIP_SIZE, bounds.Height + GRIP_SIZE); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.BottomMiddle: point.Offset((bounds.Width / 2) + 3, bounds.Height + GRIP_SIZE); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.BottomLeft: point.Offset(0, bounds.Height + GRIP_SIZE); goto case SSDrawing.ResizeAnchor.TopLeft;
                    case SSDrawing.ResizeAnchor.MiddleLeft: point.Offset(0, (bounds.Height / 2) + 3); goto case SSDrawing.ResizeAnchor.TopLeft;
                }

                return bounds;
            }
        }

        /// <summary>
        /// Render Adorner.
        /// </summary>
        /// <param name="drawingContext">drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Color borderThumbColor = Color.FromArgb(255, 145, 145, 145);

            // Draws a fixed 6x6 outline with a transparent fill. There is no Visible check and no
            // colour for connected ends here.
            drawingContext.DrawRectangle(
                new SolidColorBrush(Colors.Transparent),
                new Pen(new SolidColorBrush(borderThumbColor), 1.0f),
                new Rect(0, 0, 6, 6));
        }
    }
}
