/*
 * Draws one cell-border run as a WPF Canvas that paints itself in OnRender. The run is a
 * horizontal, vertical or diagonal line from StartRow/StartCol to EndRow/EndCol. The work runs in
 * three steps that share private arrays. GetBorderInformation gathers the border lines around the
 * run and passes them to Layout or LayoutDiagonal, which hand them to a style-specific helper that
 * fills the adjust arrays with offsets. Layout(Viewport, …) adds the run's cell extents to those
 * offsets, giving endpoints, dash offsets and clip corners, and OnRender draws one or two strokes
 * from them. IsGetCellBorder caches the first step and is cleared whenever EndRow or EndCol is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.UI;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Canvas whose own OnRender output is the line; every coordinate it draws with is relative to
    /// the canvas origin, which corresponds to the top-left of the run's first cell.
    /// </summary>
    internal class ComboLine : System.Windows.Controls.Canvas
    {
        #region propery

        /// <summary>
        /// True once GetBorderInformation has filled the adjust arrays; while it stays true, later
        /// calls return at once, so the neighbour lines are not read again until LayoutChanged
        /// clears it.
        /// </summary>
        public bool IsGetCellBorder { get; set; }

        internal ComboLine()
        {
            // Aligns the canvas to the top-left of its slot instead of the default stretch,
            // matching the top-left origin the layout coordinates assume.
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
        }

        /// <summary>
        /// Copies the run's cells, side, line, brush and flags, but none of the computed arrays;
        /// the copy starts with IsGetCellBorder false and null xData, so OnRender draws nothing for
        /// it until GetBorderInformation and Layout(Viewport, …) have run on it.
        /// </summary>
        internal ComboLine Clone()
        {
            ComboLine comboLine = new ComboLine();
            comboLine._isDiagonal = this._isDiagonal;
            comboLine._startRow = this._startRow;
            comboLine._endRow = this._endRow;
            comboLine._startCol = this._startCol;
            comboLine._endCol = this._endCol;
            comboLine._bordersIndex = this._bordersIndex;
            comboLine._borderLine = this._borderLine;
            comboLine._color = this._color;
            comboLine._isGridLine = this._isGridLine;
            return comboLine;
        }

        /// <summary>
        /// Flag stored with the run and copied by Clone; the layout and drawing code in this class
        /// does not consult it.
        /// </summary>
        internal bool IsGridLine
        {
            get
            {
                return _isGridLine;
            }
            set
            {
                if(_isGridLine != value)
                {
                    _isGridLine = value;
                }
            }
        }
        /// <summary>
        /// Brush for every stroke; when it is null OnRender falls back to black.
        /// </summary>
        internal System.Windows.Media.Brush Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }
        /// <summary>
        /// Viewport row of the run's first cell; GetBorderInformation maps it to a model index
        /// through the row layout model. Unlike EndRow, setting it does not clear the neighbour
        /// cache.
        /// </summary>
        public int StartRow
        {
            get
            {
                return _startRow;
            }
            set
            {
                _startRow = value;
            }
        }

        /// <summary>
        /// Viewport column of the run's first cell; setting it does not clear the neighbour cache.
        /// </summary>
        public int StartCol
        {
            get
            {
                return _startCol;
            }
            set
            {
                _startCol = value;
            }
        }

        /// <summary>
        /// Last row of the run, equal to StartRow for a one-cell run; every assignment calls
        /// LayoutChanged, even with an unchanged value, so the next GetBorderInformation reads the
        /// neighbours again.
        /// </summary>
        public int EndRow
        {
            get
            {
                return _endRow;
            }
            set
            {
                _endRow = value;
                this.LayoutChanged();
            }
        }

        /// <summary>
        /// Last column of the run; like EndRow, every assignment clears the neighbour cache.
        /// </summary>
        public int EndCol
        {
            get
            {
                return _endCol;
            }
            set
            {
                _endCol = value;
                this.LayoutChanged();
            }
        }

        /// <summary>
        /// OnRender branches on this flag, while Layout(Viewport, …) and GetBorderInformation
        /// branch on BordersIndex; the clip corners that the diagonal drawing reads are filled only
        /// when BordersIndex is DiagonalDown or DiagonalUp.
        /// </summary>
        internal bool IsDiagonal
        {
            get
            {
                return _isDiagonal;
            }
            set
            {
                _isDiagonal = value;
            }
        }

        internal void LayoutChanged()
        {
            // Only clears the cache flag; nothing is recomputed or redrawn here, so
            // GetBorderInformation and Layout(Viewport, …) still have to be called.
            IsGetCellBorder = false;
        }

        /// <summary>
        /// Which side the run draws: DiagonalDown/DiagonalUp and EdgeTop/EdgeBottom have their own
        /// branches, and any other value takes the vertical-edge path. Setting it does not clear
        /// the neighbour cache.
        /// </summary>
        public GrapeCity.Spreadsheet.BordersIndex BordersIndex
        {
            get
            {
                return _bordersIndex;
            }
            set
            {
                _bordersIndex = value;
            }
        }

        /// <summary>
        /// Read-only access to _borderLine, whose Style chooses the helper in both layout methods
        /// and the drawing path in OnRender.
        /// </summary>
        internal BorderLine BorderLine
        {
            get
            {
                return _borderLine;
            }
        }

        /// <summary>
        /// Fills all four adjust arrays for a diagonal from the lines around its cell. Double goes
        /// to DoubleLineLayout, the only helper given neighborLine (the crossing diagonal);
        /// SlantedDashDot goes to SlantedLinelayout and every other style to DefaultLineLayout.
        /// Only offsets are produced here; Layout(Viewport, …) later adds the cell extents.
        /// </summary>
        internal void LayoutDiagonal(bool isUp, BorderLine mainLine, BorderLine topLine, BorderLine bottomLine, BorderLine leftLine, BorderLine rightLine, BorderLine neighborLine)
        {
            if (mainLine.Style == BorderLineStyle.Double)
            {
                DoubleLineLayout.LayoutDiagonal(isUp, mainLine, topLine, bottomLine, leftLine, rightLine, neighborLine, out xAdjustData, out yAdjustData, out clipOffsetXAdjustData, out clipOffsetYAdjustData);
            }
            else if (mainLine.Style == BorderLineStyle.SlantedDashDot)
            {
                SlantedLinelayout.LayoutDiagonal(isUp, mainLine, topLine, bottomLine, leftLine, rightLine, out xAdjustData, out yAdjustData, out clipOffsetXAdjustData, out clipOffsetYAdjustData);
            }
            else
            {
                DefaultLineLayout.LayoutDiagonal(isUp, mainLine, topLine, bottomLine, leftLine, rightLine, out xAdjustData, out yAdjustData, out clipOffsetXAdjustData, out clipOffsetYAdjustData);
            }
        }

        /// <summary>
        /// Straight-edge counterpart of LayoutDiagonal that writes only xAdjustData and
        /// yAdjustData, never the clip arrays. Empty or no-line styles are tested first and use
        /// DefaultLineLayout. Double is the only style whose helper also gets the four diagonals
        /// touching the ends. Callers pass the same side of the neighbouring cells as
        /// previousLine/nextLine and the lines crossing each end as the breakers.
        /// </summary>
        internal void Layout(GrapeCity.Spreadsheet.UI.BorderLayoutEngine borderLineLayoutEngine, GrapeCity.Spreadsheet.BordersIndex bordersIndex, BorderLine mainLine, BorderLine previousLine, BorderLine nextLine, BorderLine previousBreaker1, BorderLine previousBreaker2, BorderLine nextBreaker1, BorderLine nextBreaker2, BorderLine previousDiagonalDown, BorderLine previousDiagonalUp, BorderLine nextDiagonalDown, BorderLine nextDiagonalUp)
        {
            if (BorderLayoutEngine.IsEmptyOrNoLine(mainLine.Style))
            {
                DefaultLineLayout.Layout(borderLineLayoutEngine, bordersIndex, mainLine, previousLine, nextLine, previousBreaker1, previousBreaker2, nextBreaker1, nextBreaker2, out xAdjustData, out yAdjustData);
            }
            else if (mainLine.Style == BorderLineStyle.Double)
            {
                DoubleLineLayout.Layout(borderLineLayoutEngine, bordersIndex, mainLine, previousLine, nextLine, previousBreaker1, previousBreaker2, nextBreaker1, nextBreaker2, previousDiagonalDown, previousDiagonalUp, nextDiagonalDown, nextDiagonalUp, out xAdjustData, out yAdjustData);
            }
            else if (mainLine.Style == BorderLineStyle.SlantedDashDot)
            {
                SlantedLinelayout.Layout(borderLineLayoutEngine, bordersIndex, mainLine, previousLine, nextLine, previousBreaker1, previousBreaker2, nextBreaker1, nextBreaker2, out xAdjustData, out yAdjustData);
            }
            else
            {
                DefaultLineLayout.Layout(borderLineLayoutEngine, bordersIndex, mainLine, previousLine, nextLine, previousBreaker1, previousBreaker2, nextBreaker1, nextBreaker2, out xAdjustData, out yAdjustData);
            }
        }

        /// <summary>
        /// The base call still measures the children, but its result is dropped and the whole
        /// constraint is reported, so the canvas asks for all the space it is offered.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);

            return constraint;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(arrangeSize);
        }


        /// <summary>
        /// Draws from the arrays left by Layout(Viewport, …); nothing is drawn while xData or yData
        /// is null. Double draws two one-pixel strokes, SlantedDashDot two dashed one-pixel passes,
        /// and every other style one stroke of its drawing thickness.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {


            // Aliased edges keep one-pixel strokes from being anti-aliased across two device
            // pixels.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            if (this.xData != null && this.yData != null)
            {

                DpiScale dpiScale = VisualTreeHelper.GetDpi(this);
                double dpiX = dpiScale.DpiScaleX;
                // One device pixel in device-independent units: at 150% scaling DpiScaleX is 1.5,
                // so pixelWidth is about 0.667.
                double pixelWidth = 1 / dpiX;



                // Looks up the thickness, drawing thickness and dash patterns for the current line
                // style.
                BorderLineData lineStyle = BorderLineLayoutEngine.GetBorderLineData(ref _borderLine);
                System.Windows.Media.Brush brush = (_color ?? System.Windows.Media.Brushes.Black);
                // SlantedDashDot is drawn as two one-pixel passes, so its half-pixel fix is worked
                // out as for thickness 1, whatever the style data says.
                int thickness = (_borderLine.Style == BorderLineStyle.SlantedDashDot) ? 1 : lineStyle.Thickness;
                // Odd thicknesses get a half-pixel shift so the stroke covers whole device pixels
                // instead of straddling a pixel boundary, and even ones get none. Thickness 1
                // gives 0.5 at DpiScaleX 1.0 and 0.25 at 2.0; thickness 2 gives 0.
                double fixThickness = (((double)thickness) % 2.0) / 2.0 / dpiScale.DpiScaleX;
                // The same shift for horizontal strokes, using the vertical DPI scale.
                double fixThicknessY = (((double)thickness) % 2.0) / 2.0 / dpiScale.DpiScaleY;

                // Double lines are two hairlines, each one device pixel wide.
                if (_borderLine.Style == BorderLineStyle.Double)
                {
                    double clipOffsetXData0 = 0.0;
                    double clipOffsetXData1 = 0.0;
                    double clipOffsetYData0 = 0.0;
                    double clipOffsetYData1 = 0.0;

                    double xData0 = xData[0];
                    double xData1 = xData[1];
                    double yData0 = yData[0];
                    double yData1 = yData[1];

                    // Clip arrays are filled only for diagonal runs; if one is missing, its
                    // corners stay at zero.
                    if (clipOffsetXData != null)
                    {
                        clipOffsetXData0 = clipOffsetXData[0];
                        clipOffsetXData1 = clipOffsetXData[1];
                    }

                    if (clipOffsetYData != null)
                    {
                        clipOffsetYData0 = clipOffsetYData[0];
                        clipOffsetYData1 = clipOffsetYData[1];
                    }

                    Pen pen = new Pen();
                    pen.Brush = brush;
                    pen.Thickness = pixelWidth;
                    pen.LineJoin = PenLineJoin.Bevel;


                    // Diagonal double: both strokes are the centre line moved about one pen width
                    // to either side, drawn inside a clip of the cell rectangle so the shifted
                    // ends cannot spill past it.
                    if (this.IsDiagonal)
                    {
                        //start clip
                        Point clipLeftTop = new Point(clipOffsetXData0, clipOffsetYData0);
                        Point clipRightBottom = new Point(clipOffsetXData1, clipOffsetYData1);
                        // Rect built from two corners spans x from clip entry 0 to entry 1 and y
                        // likewise, whichever corner is larger.
                        dc.PushClip(new RectangleGeometry(new Rect(clipLeftTop, clipRightBottom)));

                        Point startPoint = new Point(xData0, yData0);
                        Point endPoint = new Point(xData1, yData1);

                        // Unit vector along the line, then turned 90 degrees into the
                        // perpendicular the strokes are moved along; direction (1, 0) gives
                        // shifted (0, 1).
                        Vector normal = endPoint - startPoint;
                        normal.Normalize();

                        Vector shifted = new Vector(-normal.Y, normal.X);

                        // 線の太さを加味して描画位置を調整
                        double thicknessRate = pen.Thickness;
                        Vector normal1 = shifted * thicknessRate;
                        Vector normal2 = normal1;
                        double xDif = Math.Abs(endPoint.X - startPoint.X);
                        double yDit = Math.Abs(endPoint.Y - startPoint.Y);
                        double adjust = pixelWidth / 2;
                        // Worked case at DpiScaleX 1, line (0,0) to (100,10): shifted is about
                        // (-0.0995, 0.995), so normal1 becomes (-0.0995, 1.495) and normal2
                        // (-0.0995, 0.495). The left stroke sits 1.495 below the centre and the
                        // right one 0.495 above it, so the pair moves half a pixel in y and stays
                        // about two pixels apart.
                        if (xDif > 2 * yDit)
                        {
                            // 線が横方向に長い場合、線の上下両方を少し長くする
                            normal1.Y += adjust;
                            normal2.Y -= adjust;

                        }
                        else if (yDit > 2 * xDif)
                        {
                            // 線が縦方向に長い場合、左右を少し長くする
                            normal1.X += adjust;
                            // Steep lines, with yDif more than twice xDif, get the same half-pixel
                            // move along x; lines between those two ratios keep the plain
                            // perpendicular offset.
                            normal2.X -= adjust;
                        }

                        // The left pair adds normal1 and the right pair subtracts normal2, which
                        // puts the two strokes on opposite sides of the centre line.
                        Point drawStartLeft = startPoint + normal1;
                        Point drawEndLeft = endPoint + normal1;
                        Point drawStartRight = startPoint - normal2;
                        Point drawEndRight = endPoint - normal2;

                        dc.DrawLine(pen, drawStartLeft, drawEndLeft);
                        dc.DrawLine(pen, drawStartRight, drawEndRight);
                        //end clip
                        dc.Pop();

                    }
                    else
                    {
                        // Straight double: the first stroke uses points 0–1 of the six-entry
                        // arrays Layout builds for Double. Equal x values at both ends mark a
                        // vertical line, which gets the half-pixel shift in x; any other line gets
                        // it in y.
                        Point startPoint;
                        Point endPoint;

                        if (xData0 == xData1)
                        {
                            startPoint = new Point(xData0 + fixThickness, yData0);
                            endPoint = new Point(xData1 + fixThickness, yData1);
                        }
                        else
                        {
                            startPoint = new Point(xData[0], yData[0] + fixThicknessY);
                            endPoint = new Point(xData1, yData1 + fixThicknessY);
                        }

                        dc.DrawLine(pen, startPoint, endPoint);


                        Pen pen1 = new Pen();
                        pen1.Brush = brush;
                        pen1.Thickness = pixelWidth;

                        // The second stroke of the pair comes from points 4 and 5.
                        xData0 = xData[4];
                        xData1 = xData[5];
                        yData0 = yData[4];
                        yData1 = yData[5];

                        if (xData0 == xData1)
                        {
                            startPoint = new Point(xData0 + fixThickness, yData0);
                            endPoint = new Point(xData1 + fixThickness, yData1);
                        }
                        else
                        {
                            startPoint = new Point(xData0, yData0 + fixThicknessY);
                            endPoint = new Point(xData1, yData1 + fixThicknessY);
                        }

                        dc.DrawLine(pen1, startPoint, endPoint);
                    }

                }
                else if (_borderLine.Style == BorderLineStyle.SlantedDashDot)
                {
                    Path path = new Path();


                    // SlantedDashDot: points 0–1 are drawn with the FarDash pattern and points 2–3
                    // with MiddleDash. Layout sets their dash offsets exactly one unit apart,
                    // which staggers the second pass against the first.
                    double xData0 = xData[0];
                    double xData1 = xData[1];
                    double yData0 = yData[0];
                    double yData1 = yData[1];


                    Point startPoint;
                    Point endPoint;

                    if (xData0 == xData1)
                    {
                        startPoint = new Point(xData0 + fixThickness, yData0);
                        endPoint = new Point(xData1 + fixThickness, yData1);
                    }
                    else
                    {
                        startPoint = new Point(xData0, yData0 + fixThicknessY);
                        endPoint = new Point(xData1, yData1 + fixThicknessY);
                    }

                    Pen pen = new Pen();
                    pen.Thickness = pixelWidth;
                    pen.Brush = brush;
                    pen.DashCap = PenLineCap.Flat;
                    // WPF scales dash lengths and the dash offset by the pen thickness, which here
                    // is one device pixel.
                    pen.DashStyle = new DashStyle(lineStyle.FarDash, strokeDashOffsets[0]);
                    dc.DrawLine(pen, startPoint, endPoint);

                    Pen pen1 = new Pen();

                    xData0 = xData[2];
                    xData1 = xData[3];
                    yData0 = yData[2];
                    yData1 = yData[3];

                    if (xData0 == xData1)
                    {
                        startPoint = new Point(xData0 + fixThickness, yData0);
                        endPoint = new Point(xData1 + fixThickness, yData1);
                    }
                    else
                    {
                        startPoint = new Point(xData0, yData0 + fixThicknessY);
                        endPoint = new Point(xData1, yData1 + fixThicknessY);
                    }

                    pen1.Thickness = pixelWidth;
                    pen1.DashCap = PenLineCap.Flat;
                    pen1.Brush = brush;
                    pen1.DashStyle = new DashStyle(lineStyle.MiddleDash, strokeDashOffsets[1]);
                    dc.DrawLine(pen1, startPoint, endPoint);

                }
                else
                {
                    // Every other style is drawn as one stroke. Diagonals are clipped to the cell
                    // rectangle, and this PushClip is matched by the Pop at the end under the same
                    // IsDiagonal test, so the two tests must stay in step.
                    if (this.IsDiagonal)
                    {
                        double clipOffsetXData0 = 0.0;
                        double clipOffsetXData1 = 0.0;
                        double clipOffsetYData0 = 0.0;
                        double clipOffsetYData1 = 0.0;

                        if (clipOffsetXData != null)
                        {
                            clipOffsetXData0 = clipOffsetXData[0];
                            clipOffsetXData1 = clipOffsetXData[1];
                        }

                        if (clipOffsetYData != null)
                        {
                            clipOffsetYData0 = clipOffsetYData[0];
                            clipOffsetYData1 = clipOffsetYData[1];
                        }

                        //start clip
                        Point clipLeftTop = new Point(clipOffsetXData0, clipOffsetYData0);
                        Point clipRightBottom = new Point(clipOffsetXData1, clipOffsetYData1);
                        dc.PushClip(new RectangleGeometry(new Rect(clipLeftTop, clipRightBottom)));
                    }

                    double xData0 = xData[0];
                    double xData1 = xData[1];
                    double yData0 = yData[0];
                    double yData1 = yData[1];

                    Point startPoint;
                    Point endPoint;

                    // Vertical strokes (equal x ends) get the half-pixel shift in x, all others in
                    // y, as in the branches above.
                    if (xData0 == xData1)
                    {
                        startPoint = new Point(xData0 + fixThickness, yData0);
                        endPoint = new Point(xData1 + fixThickness, yData1);
                    }
                    else
                    {
                        startPoint = new Point(xData0, yData0 + fixThicknessY);
                        endPoint = new Point(xData1, yData1 + fixThicknessY);
                    }


                    Pen pen = new Pen();
                    // Divided by DpiScaleX like pixelWidth, so a DrawingThickness of 2 becomes
                    // about 1.33 units at 150% scaling.
                    pen.Thickness = lineStyle.DrawingThickness / dpiX;
                    pen.Brush = brush;
                    pen.DashCap = PenLineCap.Flat;
                    // Uses strokeDashOffsets[0], the single entry Layout(Viewport, …) sets for
                    // these styles.
                    pen.DashStyle = new DashStyle(lineStyle.MiddleDash, strokeDashOffsets[0]);
                    dc.DrawLine(pen, startPoint, endPoint);

                    if (this.IsDiagonal)
                    {
                        dc.Pop();
                    }
                }
            }
        }


        /// <summary>
        /// Element-wise sum of a helper's offsets and a run's base extents, returned as a new array
        /// as long as sourceArray. A null sourceArray returns null, and delta needs at least as
        /// many entries as sourceArray. Example: {0.5, -0.5} plus {0, 64} gives {0.5, 63.5}.
        /// </summary>
        private double[] GetArray(double[] sourceArray, double[] delta)
        {
            if (sourceArray != null)
            {
                double[] adjusted = new double[sourceArray.Length];

                for (int i = 0; i < sourceArray.Length; i++)
                {
                    adjusted[i] = sourceArray[i] + delta[i];
                }

                return adjusted;
            }

            return null;
        }

        /// <summary>
        /// Turns the helper offsets into canvas coordinates. It reads the rectangles of the run's
        /// first and last cells from the viewport, derives the run's width and height, and adds
        /// them as the far-end values of the adjust arrays. The first cell's absolute position (x1,
        /// left, top) is used only to phase the dash patterns. The method reads the adjust arrays
        /// that GetBorderInformation leaves, so it runs after that.
        /// </summary>
        internal void Layout(Viewport viewport, double offsetX, double offsetY)
        {
            BelnoRex spread = viewport.Spread;
            BorderLineStyle borderLineStyle = this._borderLine.Style;
            BorderLineData lineStyle = BorderLineLayoutEngine.GetBorderLineData(ref _borderLine);
            int thickness = lineStyle.DrawingThickness;
            GrapeCity.Spreadsheet.Worksheet sheet = viewport.Worksheet;

            DpiScale dpiScale = VisualTreeHelper.GetDpi(this);
            double dpiX = dpiScale.DpiScaleX;
            double dpiBorderWidth = 1;
            // One device pixel in device-independent units, as in OnRender.
            double pixeleWidth = dpiBorderWidth / dpiX;
            // Gap between one unit and one device pixel: 0 at DpiScaleX 1.0 and 1 - 1/1.5, about
            // 0.333, at 150%. It is added to the bottom and right edges of default-style lines.
            double fixWidth = dpiBorderWidth - dpiBorderWidth / dpiX;
            double space = dpiBorderWidth / 2.0;

            #region Matrix outline

            // Diagonal runs span from the first cell's top-left to the last cell's bottom-right.
            if (_bordersIndex == BordersIndex.DiagonalDown || _bordersIndex == BordersIndex.DiagonalUp)
            {
                bool isUp = _bordersIndex == BordersIndex.DiagonalUp;
                int row = _startRow;
                int col = _startCol;
                int rowEnd = _endRow;
                int colEnd = _endCol;
                List<Rect> rects = new List<Rect>();
                double x1, y1, width1, height1;
                // A second lookup happens only when the run ends in a different cell; a one-cell
                // diagonal uses the single rectangle for both ends.
                viewport.GetLayoutInfo(row, col, out x1, out y1, out width1, out height1, offsetX, offsetY);
                rects.Add(new Rect(x1, y1, width1, height1));
                if (row != rowEnd || col != colEnd)
                {
                    double x2, y2, width2, height2;
                    viewport.GetLayoutInfo(rowEnd, colEnd, out x2, out y2, out width2, out height2, offsetX, offsetY);
                    rects.Add(new Rect(x2, y2, width2, height2));
                }

                // The span runs from the first cell's left to the last cell's right: a first cell
                // at x 10, width 60 and a last cell at x 130, width 50 give width 180 - 10 = 170.
                // Height is found the same way.
                Rect rect;
                rect = rects[rects.Count - 1];
                double width = rect.Right;
                rect = rects[0];
                width = width - rect.Left;

                rect = rects[rects.Count - 1];
                double height = rect.Bottom;
                rect = rects[0];
                height = height - rect.Top;


                // Double: points 0 and 1 go corner to corner. For DiagonalUp, y runs from height
                // to 0, so the line rises from bottom-left to top-right; DiagonalDown runs from 0
                // to height. The clip covers the whole run.
                if (borderLineStyle == BorderLineStyle.Double)
                {
                    this.xData = GetArray(xAdjustData, new double[] { 0.0, width });

                    if (isUp)
                    {
                        this.yData = GetArray(yAdjustData, new double[] { height, 0.0 });
                    }
                    else
                    {
                        this.yData = GetArray(yAdjustData, new double[] { 0.0, height });
                    }

                    clipOffsetYData = GetArray(clipOffsetYAdjustData, new double[] { 0.0, height });
                    clipOffsetXData = GetArray(clipOffsetXAdjustData, new double[] { 0.0, width });
                }
                else if (borderLineStyle == BorderLineStyle.SlantedDashDot)
                {
                    // SlantedDashDot repeats the corner-to-corner pair at points 2–3 for the
                    // second dash pass.
                    this.xData = GetArray(xAdjustData, new double[] { 0.0, width, 0.0, width });

                    if (isUp)
                    {
                        this.yData = GetArray(yAdjustData, new double[] { height, 0.0, height, 0.0 });
                    }
                    else
                    {
                        this.yData = GetArray(yAdjustData, new double[] { 0.0, height, 0.0, height });
                    }

                    // Both dash offsets come from the absolute start x, the first one unit
                    // smaller; a start at 40 gives {39, 40}.
                    double v1 = this.xData[0] + x1 - 1.0;
                    double v2 = this.xData[0] + x1;
                    this.strokeDashOffsets = new double[] { v1, v2 };
                    clipOffsetXData = GetArray(clipOffsetXAdjustData, new double[] { 0.0, width, 0.0, width });

                    if (isUp)
                    {
                        clipOffsetYData = GetArray(clipOffsetYAdjustData, new double[] { height, 0.0, height, 0.0 });
                    }
                    else
                    {
                        clipOffsetYData = GetArray(clipOffsetYAdjustData, new double[] { 0.0, height, 0.0, height });
                    }
                }
                else
                {
                    // Other styles use a single corner-to-corner pair with the same up/down rule
                    // as Double.
                    this.xData = GetArray(xAdjustData, new double[] { 0.0, width });

                    if (isUp)
                    {
                        this.yData = GetArray(yAdjustData, new double[] { height, 0.0 });
                    }
                    else
                    {
                        this.yData = GetArray(yAdjustData, new double[] { 0.0, height });
                    }

                    // Operator precedence makes the test (StrokeDashOffset + DrawingThickness) ==
                    // 0, which gives offset 0. Otherwise the absolute start x is divided by one
                    // pixel width: at DpiScaleX 1.25 a start at x 100 gives 125. This ties the
                    // dash phase to the viewport position rather than to the run's own start.
                    double[] strokeDashOffsetsNew = new double[] { lineStyle.StrokeDashOffset + lineStyle.DrawingThickness == 0 ? 0.0 : (xAdjustData[0] + x1) / pixeleWidth };
                    this.strokeDashOffsets = strokeDashOffsetsNew;
                    clipOffsetXData = GetArray(clipOffsetXAdjustData, new double[] { 0.0, width });

                    if (isUp)
                    {
                        clipOffsetYData = GetArray(clipOffsetYAdjustData, new double[] { height, 0.0 });
                    }
                    else
                    {
                        clipOffsetYData = GetArray(clipOffsetYAdjustData, new double[] { 0.0, height });
                    }
                }
            }
            else if (_bordersIndex == BordersIndex.EdgeTop || _bordersIndex == BordersIndex.EdgeBottom)
            {
                // Horizontal edge: both rectangles come from StartRow and EndRow is not read, so
                // the run is one row tall.
                bool isBottom = _bordersIndex == BordersIndex.EdgeBottom;
                int startRow = _startRow;
                int startCol = _startCol;
                int endCol = _endCol;
                List<Rect> rects = new List<Rect>();
                double x, y, width, height;
                viewport.GetLayoutInfo(startRow, startCol, out x, out y, out width, out height, offsetX, offsetY);
                rects.Add(new Rect(x, y, width, height));

                // The second rectangle is the last column's cell, looked up only when the run
                // covers more than one column.
                if (_endCol != _startCol)
                {
                    double x1, y1, width1, height1;
                    viewport.GetLayoutInfo(startRow, endCol, out x1, out y1, out width1, out height1, offsetX, offsetY);
                    rects.Add(new Rect(x1, y1, width1, height1));
                }

                Rect rect;
                rect = rects[0];
                double left = rect.Left;
                rect = rects[rects.Count - 1];
                double right = rect.Right;
                double width2 = right - left;

                rect = rects[rects.Count - 1];
                double bottom = rect.Bottom;
                rect = rects[0];
                double height2 = bottom - rect.Top;


                // Empty or no-line runs still get a two-point layout and a dash offset.
                if (BorderLayoutEngine.IsEmptyOrNoLine(this._borderLine.Style))
                {
                    this.xData = GetArray(xAdjustData, new double[] { 0.0, width2 });

                    if (isBottom)
                    {
                        // A bottom edge moves both points down by the row height. A top edge uses
                        // the helper offsets unchanged, so yData refers to the same array as
                        // yAdjustData.
                        this.yData = GetArray(yAdjustData, new double[] { height2, height2 });
                    }
                    else
                    {
                        this.yData = yAdjustData;
                    }

                    // xData[0] equals xAdjustData[0] here because the first delta is 0; the offset
                    // follows the same rule as for diagonals.
                    double[] strokeDashOffsetsNew = new double[] { lineStyle.StrokeDashOffset + lineStyle.DrawingThickness == 0 ? 0.0 : (xData[0] + left) / pixeleWidth };
                    this.strokeDashOffsets = strokeDashOffsetsNew;
                }
                else
                {
                    if (borderLineStyle == BorderLineStyle.Double)
                    {
                        // Double: six entries form three (start, end) pairs, each from 0 to
                        // width2; OnRender draws the pairs at 0–1 and 4–5.
                        this.xData = GetArray(xAdjustData, new double[] { 0.0, width2, 0.0, width2, 0.0, width2 });

                        if (isBottom)
                        {
                            this.yData = GetArray(yAdjustData, new double[] { height2, height2, height2, height2, height2, height2 });
                        }
                        else
                        {
                            this.yData = yAdjustData;
                        }
                    }
                    else if (borderLineStyle == BorderLineStyle.SlantedDashDot)
                    {
                        // SlantedDashDot: two pairs, one for each dash pass.
                        this.xData = GetArray(xAdjustData, new double[] { 0.0, width2, 0.0, width2 });

                        if (isBottom)
                        {
                            this.yData = GetArray(yAdjustData, new double[] { height2, height2, height2, height2 });
                        }
                        else
                        {
                            this.yData = yAdjustData;
                        }

                        // Dash offsets one unit apart along x, anchored at the run's absolute left
                        // edge.
                        double v1 = this.xData[0] + left - 1.0;
                        double v2 = this.xData[0] + left;
                        this.strokeDashOffsets = new double[] { v1, v2 };
                    }
                    else
                    {
                        this.xData = GetArray(xAdjustData, new double[] { 0.0, width2 });

                        if (isBottom)
                        {
                            // Default bottom edges are also pushed down by fixWidth; a 20-unit row
                            // at DpiScaleX 1.5 places the line at 20.333 plus the helper offset.
                            this.yData = GetArray(yAdjustData, new double[] { height2 + fixWidth, height2 + fixWidth });
                        }
                        else
                        {
                            this.yData = yAdjustData;
                        }

                        double[] strokeDashOffsetsNew = new double[] { lineStyle.StrokeDashOffset + lineStyle.DrawingThickness == 0 ? 0.0 : (xData[0] + left) / pixeleWidth };
                        this.strokeDashOffsets = strokeDashOffsetsNew;
                    }
                }
            }

            #endregion Matrix outline

            #region Matrix
            else
            {
                // Any other BordersIndex is a vertical edge in StartCol running from StartRow to
                // EndRow; EndCol is not read.
                int col = this._startCol;
                int row = this._startRow;
                int rowEnd = this._endRow;
                List<Rect> rects = new List<Rect>();

                double x, y, width, height;
                viewport.GetLayoutInfo(row, col, out x, out y, out width, out height, offsetX, offsetY);
                rects.Add(new Rect(x, y, width, height));

                double x1, y1, width1, height1;
                // The second rectangle is the last row's cell, looked up only when the run covers
                // more than one row.
                if (row != rowEnd)
                {
                    viewport.GetLayoutInfo(rowEnd, col, out x1, out y1, out width1, out height1, offsetX, offsetY);
                    rects.Add(new Rect(x1, y1, width1, height1));
                }

                Rect rect;
                rect = rects[0];
                double top = rect.Top;
                rect = rects[rects.Count - 1];
                double bottom = rect.Bottom;
                // height2 is the full height of the run, and width2 is the column width used to
                // move right edges.
                double height2 = bottom - top;
                rect = rects[rects.Count - 1];
                double right = rect.Right;
                rect = rects[0];
                double width2 = right - rect.Left;

                if (!BorderLayoutEngine.IsEmptyOrNoLine(this._borderLine.Style))
                {
                    if (borderLineStyle == BorderLineStyle.Double)
                    {
                        // Double vertical: six y entries from 0 to height2. A right edge moves all
                        // x values over by the column width; a left edge uses the helper offsets
                        // as they are.
                        this.yData = GetArray(yAdjustData, new double[] { 0.0, height2, 0.0, height2, 0.0, height2 });
                        if (this._bordersIndex == BordersIndex.EdgeRight)
                        {
                            this.xData = GetArray(xAdjustData, new double[] { width2, width2, width2, width2, width2, width2 });
                        }
                        else
                        {
                            this.xData = xAdjustData;
                        }
                    }
                    else if (borderLineStyle == BorderLineStyle.SlantedDashDot)
                    {
                        this.yData = GetArray(yAdjustData, new double[] { 0.0, height2, 0.0, height2 });

                        if (this._bordersIndex == BordersIndex.EdgeRight)
                        {
                            this.xData = GetArray(xAdjustData, new double[] { width2, width2, width2, width2 });
                        }
                        else
                        {
                            this.xData = xAdjustData;
                        }

                        // Dash offsets one unit apart along y, anchored at the run's absolute top.
                        double v1 = this.yData[0] + top - 1.0;
                        double v2 = this.yData[0] + top;
                        this.strokeDashOffsets = new double[] { v1, v2 };
                    }
                    else
                    {

                        this.yData = GetArray(yAdjustData, new double[] { 0.0, height2 });

                        if (this._bordersIndex == BordersIndex.EdgeRight)
                        {
                            // Default right edges are also moved right by fixWidth, mirroring the
                            // bottom-edge case.
                            this.xData = GetArray(xAdjustData, new double[] { width2 + fixWidth, width2 + fixWidth });
                        }
                        else
                        {
                            this.xData = xAdjustData;
                        }


                        // Same dash-offset rule as the horizontal case, measured along y.
                        double[] strokeDashOffsetsNew = new double[] { lineStyle.StrokeDashOffset + lineStyle.DrawingThickness == 0 ? 0.0 : (yData[0] + top) / pixeleWidth };
                        this.strokeDashOffsets = strokeDashOffsetsNew;
                    }
                }
                else
                {
                    // Empty or no-line vertical runs get two points without the fixWidth shift.
                    this.yData = GetArray(yAdjustData, new double[] { 0.0, height2 });

                    if (this._bordersIndex == BordersIndex.EdgeRight)
                    {
                        this.xData = GetArray(xAdjustData, new double[] { width2, width2 });
                    }
                    else
                    {
                        this.xData = xAdjustData;
                    }

                    double[] strokeDashOffsetsNew = new double[] { lineStyle.StrokeDashOffset + lineStyle.DrawingThickness == 0 ? 0.0 : (yData[0] + top) / pixeleWidth };
                    this.strokeDashOffsets = strokeDashOffsetsNew;
                }
            }
            #endregion Matrix
        }

        /// <summary>
        /// Collects the border lines that decide how this run's ends meet other lines, and passes
        /// them to Layout or LayoutDiagonal to fill the adjust arrays. It then sets
        /// IsGetCellBorder, so repeated calls do nothing until EndRow or EndCol is assigned again.
        /// Each neighbour comes from LineLayer.GetBorderLine, which takes viewport indices together
        /// with the matching model indices.
        /// </summary>
        internal void GetBorderInformation(PaintingContext context)
        {
            if (!IsGetCellBorder)
            {
                Viewport viewport = context.Viewport;
                BorderLayoutEngine borderLineLayoutEngine = context.Viewport.BorderLayoutEngine;
                     
                GrapeCity.Spreadsheet.Worksheet sheet = viewport.Worksheet;
                LayoutManager manager = sheet.LayoutManager;

                ViewportType viewportType = context.Viewport.ViewportType;
                LayoutModel rowModel = context.Spread.LayoutData.GetRowLayoutModel(viewportType);
                LayoutModel columnModel = context.Spread.LayoutData.GetColumnLayoutModel(viewportType);

                // Model indices for the run's corners, passed with the viewport indices in every
                // lookup.
                int rowIndex = rowModel.GetModelIndex(_startRow);
                int col = columnModel.GetModelIndex(_startCol);
                int rowEndIndex = rowModel.GetModelIndex(_endRow);
                int colEndIndex = columnModel.GetModelIndex(_endCol);

                IWorksheetNavigator uirounder = context.ViewportData;
                // Model indices of the rows and columns just beyond the run, as the worksheet
                // navigator reports them.
                int previousRow = uirounder.PreviousRow(sheet, rowIndex);
                int previousCol = uirounder.PreviousColumn(sheet, col);
                int nextRow = uirounder.NextRow(sheet, rowEndIndex);
                int nextCol = uirounder.NextColumn(sheet, colEndIndex);

                // Viewport neighbours, with -1 where none exists. _startRow 0 gives row1 -1, and
                // _endRow equal to the last visible row index gives row2 -1.
                int row1 = _startRow > 0 ? _startRow - 1 : -1;
                int col1 = _startCol > 0 ? _startCol - 1 : -1;
                int row2 = _endRow < rowModel.GetMaxVisibleIndex() ? _endRow + 1 : -1;
                int col2 = _endCol < columnModel.GetMaxVisibleIndex() ? _endCol + 1 : -1;

                ViewportData vdata = context.ViewportData;

                // Diagonal: every line looked up belongs to the run's first cell, namely its four
                // edges and the opposite diagonal.
                if (_bordersIndex == BordersIndex.DiagonalDown || _bordersIndex == BordersIndex.DiagonalUp)
                {
                    bool isUp = _bordersIndex == BordersIndex.DiagonalUp;
                    BorderLine upBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, this._startRow, this._startCol, rowIndex, col, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    BorderLine upLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, this._startRow, this._startCol, rowIndex, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    BorderLine downBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, this._startRow, this._startCol, rowIndex, col, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                    BorderLine downLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, this._startRow, this._startCol, rowIndex, col, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                    BorderLine leftLine;

                    if (isUp)
                    {
                        leftLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, this._startRow, this._startCol, rowIndex, col, BordersIndex.DiagonalDown, false, BordersIndex.EdgeLeft);
                    }
                    else
                    {
                        leftLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, this._startRow, this._startCol, rowIndex, col, BordersIndex.DiagonalUp, false, BordersIndex.EdgeLeft);
                    }

                    // The names map onto LayoutDiagonal's parameters as follows: upBreaker1 is the
                    // top edge, downBreaker1 the bottom, upLine the left, downLine the right, and
                    // leftLine the crossing diagonal passed as neighborLine.
                    LayoutDiagonal(isUp, this._borderLine, upBreaker1, downBreaker1, upLine, downLine, leftLine);
                }
                else if (_bordersIndex == BordersIndex.EdgeTop || _bordersIndex == BordersIndex.EdgeBottom)
                {
                    BorderLine upBreaker1, downBreaker1, upLine, downLine;

                    // Runs over several columns pass NoLine for the diagonals at their ends.
                    if (_endCol != _startCol)
                    {
                        upBreaker1 = BorderLine.NoLine;
                        downBreaker1 = BorderLine.NoLine;
                        upLine = BorderLine.NoLine;
                        downLine = BorderLine.NoLine;
                    }
                    else
                    {
                        // For a top edge the breakers are the diagonals of the cell above and the
                        // lines those of this cell; for a bottom edge they come from this cell and
                        // the cell below.
                        if (_bordersIndex == BordersIndex.EdgeTop)
                        {
                            downBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row1, _startCol, previousRow, col, BordersIndex.DiagonalDown, true, BordersIndex.EdgeBottom);
                            upBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row1, _startCol, previousRow, col, BordersIndex.DiagonalUp, true, BordersIndex.EdgeBottom);
                            downLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalDown, true, BordersIndex.EdgeTop);
                            upLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalUp, true, BordersIndex.EdgeTop);
                        }
                        else
                        {
                            downBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalDown, true, BordersIndex.EdgeBottom);
                            upBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalUp, true, BordersIndex.EdgeBottom);
                            downLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row2, _startCol, nextRow, col, BordersIndex.DiagonalDown, true, BordersIndex.EdgeTop);
                            upLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row2, _startCol, nextRow, col, BordersIndex.DiagonalUp, true, BordersIndex.EdgeTop);
                        }
                    }

                    BorderLine previousBorderLine, nextBorderLine, previousLine, nextLine;

                    // previousBorderLine and nextBorderLine are the same side of the cells left
                    // and right of the run. previousLine and nextLine are the left edges of the
                    // two cells on either side of the edge, crossing its start.
                    if (_bordersIndex == BordersIndex.EdgeTop)
                    {
                        previousBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col1, rowIndex, previousCol, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        nextBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col2, rowIndex, nextCol, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        previousLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row1, _startCol, previousRow, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        nextLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    }
                    else
                    {
                        previousBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col1, rowIndex, previousCol, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                        nextBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col2, rowIndex, nextCol, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                        previousLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        nextLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row2, _startCol, nextRow, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                    }

                    BorderLine previousRightBorderLine, nextRightBorderLine;

                    // Right edges of the same two cells at the end column, crossing the run's far
                    // end.
                    if (_bordersIndex == BordersIndex.EdgeTop)
                    {
                        previousRightBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row1, _endCol, previousRow, colEndIndex, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                        nextRightBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _endCol, rowIndex, colEndIndex, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                    }
                    else
                    {
                        previousRightBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _endCol, rowIndex, colEndIndex, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                        nextRightBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row2, _endCol, nextRow, colEndIndex, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                    }

                    // The arguments map as follows: the along-run neighbours, then the start
                    // crossings as previousBreaker1/2, the end crossings as nextBreaker1/2, and
                    // finally the down and up diagonals of the previous side and of the next side.
                    Layout(borderLineLayoutEngine, _bordersIndex, _borderLine, previousBorderLine, nextBorderLine, previousLine, nextLine, previousRightBorderLine, nextRightBorderLine, downBreaker1, upBreaker1, downLine, upLine);
                }
                else
                {
                    // Vertical edge: mirrors the horizontal case with rows and columns swapped.
                    BorderLine upBreaker1, downBreaker1, upLine, downLine;
                    int startRow = _startRow;
                    int endRow = _endRow;

                    // Runs over several rows pass NoLine for the diagonals at their ends.
                    if (startRow != endRow)
                    {
                        upBreaker1 = BorderLine.NoLine;
                        downBreaker1 = BorderLine.NoLine;
                        upLine = BorderLine.NoLine;
                        downLine = BorderLine.NoLine;
                    }
                    else
                    {
                        // A left edge takes its breakers from the cell to the left and its lines
                        // from this cell; any other side uses this cell and the cell to the right.
                        if (this._bordersIndex == BordersIndex.EdgeLeft)
                        {
                            downBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col1, rowIndex, previousCol, BordersIndex.DiagonalDown, true, BordersIndex.EdgeRight);
                            upBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col1, rowIndex, previousCol, BordersIndex.DiagonalUp, true, BordersIndex.EdgeRight);
                            downLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalDown, true, BordersIndex.EdgeLeft);
                            upLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalUp, true, BordersIndex.EdgeLeft);
                        }
                        else
                        {
                            downBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalDown, true, BordersIndex.EdgeRight);
                            upBreaker1 = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.DiagonalUp, true, BordersIndex.EdgeRight);
                            downLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col2, rowIndex, nextCol, BordersIndex.DiagonalDown, true, BordersIndex.EdgeLeft);
                            upLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col2, rowIndex, nextCol, BordersIndex.DiagonalUp, true, BordersIndex.EdgeLeft);
                        }
                    }

                    BorderLine previousBorderLine, nextBorderLine, previousLine, nextLine;

                    // previousBorderLine and nextBorderLine are the same side of the cells above
                    // and below the run. previousLine and nextLine are the top edges of the two
                    // cells sharing the edge, crossing its upper end.
                    if (this._bordersIndex == BordersIndex.EdgeLeft)
                    {
                        previousBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row1, _startCol, previousRow, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        nextBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row2, _startCol, nextRow, col, BordersIndex.EdgeLeft, false, BordersIndex.EdgeLeft);
                        previousLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col1, rowIndex, previousCol, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        nextLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    }
                    else
                    {
                        previousBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row1, _startCol, previousRow, col, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                        nextBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, row2, _startCol, nextRow, col, BordersIndex.EdgeRight, false, BordersIndex.EdgeLeft);
                        previousLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, _startCol, rowIndex, col, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                        nextLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _startRow, col2, rowIndex, nextCol, BordersIndex.EdgeTop, false, BordersIndex.EdgeLeft);
                    }

                    BorderLine previousBottomBorderLine, nextBottomBorderLine;

                    // Bottom edges of those two cells in EndRow, crossing the run's lower end.
                    if (this._bordersIndex == BordersIndex.EdgeLeft)
                    {
                        previousBottomBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _endRow, col1, rowEndIndex, previousCol, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                        nextBottomBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _endRow, _startCol, rowEndIndex, col, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                    }
                    else
                    {
                        previousBottomBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _endRow, _startCol, rowEndIndex, col, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                        nextBottomBorderLine = LineLayer.GetBorderLine(context, borderLineLayoutEngine, sheet, viewport, vdata, _endRow, col2, rowEndIndex, nextCol, BordersIndex.EdgeBottom, false, BordersIndex.EdgeLeft);
                    }

                    Layout(borderLineLayoutEngine, _bordersIndex, _borderLine, previousBorderLine, nextBorderLine, previousLine, nextLine, previousBottomBorderLine, nextBottomBorderLine, downBreaker1, upBreaker1, downLine, upLine);
                }

                // Set last, so a call that throws part-way leaves the flag false and the next call
                // tries again.
                IsGetCellBorder = true;
            }
        }
        #endregion

        #region implement
        /// <summary>
        /// Canvas x coordinates of stroke endpoints, read in pairs: 0–1 for the main stroke, 2–3
        /// for the second SlantedDashDot pass, 4–5 for the second Double stroke.
        /// </summary>
        private double[] xData;

        /// <summary>
        /// Matching y coordinates, indexed like xData.
        /// </summary>
        private double[] yData;
        /// <summary>
        /// Dash offsets in pen-thickness units: one entry for default styles, two for
        /// SlantedDashDot.
        /// </summary>
        private double[] strokeDashOffsets;
        /// <summary>
        /// Clip rectangle corners for diagonals, entry 0 for the near side and 1 for the far side;
        /// only the diagonal branch of Layout(Viewport, …) fills these and the y array.
        /// </summary>
        private double[] clipOffsetXData;
        private double[] clipOffsetYData;
        /// <summary>
        /// Offsets from the run's origin, written by the style helpers via LayoutDiagonal or
        /// Layout; GetArray adds the cell extents to them.
        /// </summary>
        private double[] xAdjustData;
        private double[] yAdjustData;
        /// <summary>
        /// Clip offsets, written only through LayoutDiagonal.
        /// </summary>
        private double[] clipOffsetXAdjustData;
        private double[] clipOffsetYAdjustData;
        /// <summary>
        /// Line whose Style and data drive every step; the BorderLine property is read-only, so
        /// this field is where the line is assigned.
        /// </summary>
        internal GrapeCity.Spreadsheet.BorderLine _borderLine;
        private bool _isDiagonal;

        private int _startRow;
        private int _endRow;
        private int _startCol;
        private int _endCol;

        private GrapeCity.Spreadsheet.BordersIndex _bordersIndex;


        private System.Windows.Media.Brush _color; // getter, setter

        private bool _isGridLine;

        #endregion

    }

}
