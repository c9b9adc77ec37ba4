/*
 * Renders a spreadsheet drawing shape as a WPF Panel. Geometries collected through CreateGeometry
 * or AddGeometry are painted in OnRender, using the fill and pen that the owning ShapesLayer
 * resolves. Child visual shapes, a text element and other elements are hosted as panel children
 * and arranged at their own rectangles. The model shape's flip and rotation, taken relative to its
 * parent shape, become a RenderTransform pivoting on the element's center. Invalidate queues a
 * Refresh for the next measure pass, which recomputes bounds, redraws the model shape and may swap
 * in a different element at the same index in the layer. Cloning, render-bound measurement,
 * selection queries and searches all walk the child tree recursively, while WpfTextGeometry wraps
 * a ready-made WPF Geometry with no line caps, compound lines or effects.
 */
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    using GrapeCity.Drawing;
    using GrapeCity.Drawing.Effects;
    using GrapeCity.Spreadsheet;
    using GrapeCity.Spreadsheet.Drawing;
    using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
    using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Effects;
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using Brush = System.Windows.Media.Brush;
    using Pen = System.Windows.Media.Pen;
    using Effect = GrapeCity.Drawing.Effects.Effect;
    using Size = System.Windows.Size;
    using Point3D = GrapeCity.Spreadsheet.Drawing.Point3D;
    using Rect = System.Windows.Rect;

    /// <summary>
    /// 绘制shape使用的元素
    /// </summary>
    [DebuggerDisplay("Visual Shape: {Shape}")]
    internal class WpfVisualShape : Panel, IVisualShape, IDisposable
    {
        /// <summary>
        /// Layer that owns this element. It supplies Spread, Workbook, shape rectangles, pens and
        /// brushes, and it is the panel whose Children and _shapes lists Refresh swaps replacements
        /// into.
        /// </summary>
        private ShapesLayer _owner;
        /// <summary>
        /// DPI fixed at construction; IsCompatible compares it with a drawing surface's DpiX, and
        /// Clone passes it on unchanged.
        /// </summary>
        private double _dpi;

        /// <summary>
        /// Carried over to the replacement element when Refresh swaps this one out of the layer.
        /// </summary>
        internal FrameworkElement PreviewShape { get; set; }

        /// <summary>
        /// Defaults to true; CopyTo copies it along with DpiAwareness.
        /// </summary>
        public bool AntiAlias { get; set; } = true;

        public bool DpiAwareness { get; set; } = true;

        /// <summary>
        /// Creates no children or geometry; Bounds and the render transform are set later through
        /// ApplyTransform, Refresh or Clone.
        /// </summary>
        internal WpfVisualShape(ShapesLayer owner,
            GrapeCity.Spreadsheet.Drawing.Shape shape,
            double dpi)
        {
            _owner = owner;
            Shape = shape;
            _dpi = dpi;
        }

        /// <summary>
        /// The target shares Fill, Stroke, the Effects array and the text element by reference.
        /// Only the geometry list is a new list, so a later AddGeometry on either side does not
        /// change the other, though both lists hold the same IGeometry objects. Children,
        /// RenderTransform, Shape and owner are not copied here.
        /// </summary>
        internal virtual void CopyTo(WpfVisualShape target)
        {
            target.Bounds = this.Bounds;
            target.Fill = this.Fill;
            target.Stroke = this.Stroke;
            target.Effects = this.Effects;
            target.AntiAlias = this.AntiAlias;
            target.DpiAwareness = this.DpiAwareness;
            target.ThreeDRotation = this.ThreeDRotation;
            target._textElement = this._textElement;
            target.ClipToBounds = this.ClipToBounds;

            if (this._geometries != null)
            {
                target._geometries = new System.Collections.Generic.List<IGeometry>(_geometries);
            }
        }

        /// <summary>
        /// Builds a new element for the same model Shape and DPI, possibly under another layer.
        /// WpfVisualShape children are cloned recursively, other children are copied only when they
        /// implement ICloneable and are otherwise left out. The transforms are then reapplied to
        /// the whole cloned tree, because CopyTo does not carry RenderTransform.
        /// </summary>
        internal virtual WpfVisualShape Clone(ShapesLayer owner)
        {
            var shape = new WpfVisualShape(owner, Shape, _dpi);
            CopyTo(shape);
            if (this.ChildCount > 0)
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    var visualShape = this.Children[i] as WpfVisualShape;
                    if (visualShape != null)
                    {
                        shape.AddChild(visualShape.Clone(owner));
                    }
                    else
                    {
                        var cc = this.Children[i] as System.ICloneable;
                        if (cc != null)
                        {
                            shape.Children.Add((UIElement)cc.Clone());
                        }
                    }
                }
            }

            shape.ApplyTransformPrivate(Shape, Bounds, true);
            return shape;
        }

        /// <summary>
        /// 获取文本元素
        /// </summary>
        internal ShapeTextElement TextElement
        {
            get { return _textElement; }
        }

        /// <summary>
        /// 相关的shape
        /// </summary>
        internal GrapeCity.Spreadsheet.Drawing.Shape Shape { get; set; }

        internal ShapesLayer ShapesLayer
        {
            get { return _owner; }
        }

        /// <summary>
        /// Returns null for children that are not IVisualShape, such as a ShapeTextElement, so
        /// callers cast the result and check it.
        /// </summary>
        public virtual IVisualShape this[int index]
        {
            get { return this.Children[index] as IVisualShape; }
        }

        public Effect[] Effects { get; set; }

        /// <summary>
        /// Counts every panel child, including the text element and non-shape elements, not only
        /// child shapes.
        /// </summary>
        public virtual int ChildCount
        {
            get { return this.Children.Count; }
        }

        internal Point3D ThreeDRotation { get; set; }

        public virtual Rectangle Bounds { get; set; }

        public GrapeCity.Drawing.Brush Fill { get; set; }

        public GrapeCity.Drawing.Pen Stroke { get; set; }

        //为自动图形使用的，不能向下寻找子形状。
        public IVisualShape TextVisualElement { get { return null; } set { } }

        public bool IsSupportedText()
        {
            return true;
        }

        public bool IsSupportRotatedText(GrapeCity.Spreadsheet.IWorkbook workbook)
        {
            return true;
        }

        /// <summary>
        /// Through the interface the parent is the visual parent, and it is null when that parent
        /// is not a WpfVisualShape, for example the layer itself.
        /// </summary>
        IVisualShape IVisualShape.Parent { get { return VisualShapeParent; } }

        internal bool IsGroup()
        {
            return Shape is GrapeCity.Spreadsheet.Drawing.GroupShape;
        }

        internal virtual WpfVisualShape VisualShapeParent
        {
            get { return this.VisualParent as WpfVisualShape; }
        }

        /// <summary>
        /// Null means the value is taken from the nearest WpfVisualShape ancestor; see
        /// IsRenderAsBitmap.
        /// </summary>
        internal bool? RenderAsBitmap { get; set; }

        /// <summary>
        /// Scans direct children in order and decides on the first one whose model shape is
        /// Selected. The answer is true if that child shows its own selection, otherwise it is the
        /// same test run inside that child, and later children are not examined. With no children,
        /// or no selected child, the result is false.
        /// </summary>
        internal bool ContainsSelectedChild()
        {
            var n = ChildCount;
            if (n > 0)
            {
                for (var i = 0; i < n; i++)
                {
                    var shape = this.GetChildAt(i) as WpfVisualShape;
                    if (shape != null && shape.Shape.Selected)
                    {
                        if (shape.Shape.ShowSelection)
                        {
                            return true;
                        }
                        else
                        {
                            return shape.ContainsSelectedChild();
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Overridable child access; ContainsSelectedChild and GetRenderBounds reach children
        /// through it rather than through Children directly.
        /// </summary>
        protected virtual UIElement GetChildAt(int i)
        {
            return this.Children[i];
        }

        /// <summary>
        /// Depth-first, pre-order search by model Shape reference. Each child is compared before
        /// its own subtree is searched, the first match wins, and null is returned when nothing
        /// matches.
        /// </summary>
        internal WpfVisualShape FindChild(GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            for (var i = 0; i < this.ChildCount; i++)
            {
                var child = this[i] as WpfVisualShape;
                if (child != null)
                {
                    if (child.Shape == shape)
                    {
                        return child;
                    }

                    var childChild = child.FindChild(shape);
                    if (childChild != null)
                    {
                        return childChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For each selected direct child, if ContainsSelectedChild reports a selected descendant,
        /// that child's own selected descendants are collected recursively in its place; otherwise
        /// the child itself is added. Example: a selected group whose selected member shows
        /// selection contributes the member, not the group. The result is always a list, empty when
        /// nothing qualifies.
        /// </summary>
        internal System.Collections.Generic.List<WpfVisualShape> GetSelectedChild()
        {
            var mSelectedShapeList = new System.Collections.Generic.List<WpfVisualShape>();
            var n = ChildCount;
            if (n > 0)
            {
                for (var i = 0; i < n; i++)
                {
                    var shape = this[i] as WpfVisualShape;
                    if (shape != null && shape.Shape.Selected)
                    {
                        if (shape.ContainsSelectedChild())
                        {
                            var list = shape.GetSelectedChild();
                            if (list.Count > 0)
                            {
                                mSelectedShapeList.AddRange(list);
                            }
                        }
                        else
                        {
                            mSelectedShapeList.Add(shape);
                        }
                    }
                }
            }

            return mSelectedShapeList;
        }


        #region IDrawGeometry
        /// <summary>
        /// The cast throws InvalidCastException for any IVisualShape that is not a WpfVisualShape.
        /// </summary>
        public virtual void AddChild(IVisualShape child)
        {
            var visualShape = (WpfVisualShape)child;
            this.Children.Add(visualShape);
        }

        /// <summary>
        /// The list is created lazily and stays null for elements that never receive geometry;
        /// OnRender, GetRenderBounds and GetGeometries all check for that null.
        /// </summary>
        public virtual void AddGeometry(IGeometry geometry)
        {
            if (this._geometries == null)
            {
                this._geometries = new System.Collections.Generic.List<IGeometry>();
            }

            _geometries.Add(geometry);
        }

        /// <summary>
        /// 变形，包括平移，翻转和旋转。
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="rect">绘图区域</param>
        public void ApplyTransform(IShape shape, GrapeCity.Drawing.Rectangle rect)
        {
            // This call affects only this element, not its children. The 3-D rotation angles are
            // recorded here from shape.ThreeD; the recursive path used by Clone and Refresh does
            // not set them.
            ApplyTransformPrivate(shape, rect, false);
            this.ThreeDRotation = new Point3D(shape.ThreeD.RotationX, shape.ThreeD.RotationY, shape.ThreeD.RotationZ);
        }

        /// <summary>
        /// The transform is computed from this element's own Shape and Bounds through GetTransform.
        /// With includedChildren set, each WpfVisualShape child computes its own transform from its
        /// Shape and Bounds.
        /// </summary>
        private void ApplyTransformPrivate(IShape shape, GrapeCity.Drawing.Rectangle rect, bool includedChildren)
        {
            var t = this.GetTransform();
            this.RenderTransform = t;
            // The origin sits at the element's center, so flips and rotation pivot about the
            // middle of the arranged rectangle instead of its top-left corner.
            this.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            if (includedChildren && this.ChildCount > 0)
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    var visualShape = this[i] as WpfVisualShape;
                    if (visualShape != null)
                    {
                        visualShape.ApplyTransformPrivate(visualShape.Shape, visualShape.Bounds, includedChildren);
                    }
                }
            }
        }

        internal Transform GetTransform()
        {
            return GetTransform(Shape, Bounds);
        }

        /// <summary>
        /// Flip and rotation are taken relative to the parent shape. The flips are XORed with the
        /// parent's, the parent's rotation is subtracted, and the sign is reversed when the parent
        /// is flipped on exactly one axis. Example: an unflipped child rotated 30 inside a parent
        /// rotated 10 with only HorizontalFlip set gives h = true, v = false and r = 20, then −20;
        /// the result is a group of scale (−1, 1) followed by a −20 degree rotation. Returns null
        /// when nothing is flipped or rotated.
        /// </summary>
        internal static Transform GetTransform(GrapeCity.Spreadsheet.Drawing.Shape s, GrapeCity.Drawing.Rectangle bounds)
        {
            Transform t = null;
            var h = s.HorizontalFlip;
            var v = s.VerticalFlip;
            var r = s.Rotation;
            var pShape = s.Parent as GrapeCity.Spreadsheet.Drawing.Shape;
            if (pShape != null)
            {
                h ^= pShape.HorizontalFlip;
                v ^= pShape.VerticalFlip;
                r -= pShape.Rotation;
                // Mirroring on one axis reverses the direction of rotation, so the relative angle
                // changes sign. Flipping both axes equals a 180-degree turn and keeps the sign.
                if (pShape.HorizontalFlip ^ pShape.VerticalFlip)
                {
                    r = -r;
                }
            }

            if (h || v)
            {
                var scaleX = h ? -1 : 1;
                var scaleY = v ? -1 : 1;
                t = new MatrixTransform(scaleX, 0, 0, scaleY, 0, 0);
            }

            if (r != 0)
            {
                if (t != null)
                {
                    // The scale is added to the group before the rotation, so the mirror is
                    // applied first and the mirrored element is then rotated.
                    var tg = new TransformGroup();
                    tg.Children.Add(t);
                    var rt = new RotateTransform(r);
                    tg.Children.Add(rt);

                    t = tg;
                }
                else
                {
                    t = new RotateTransform(r);
                }
            }

            return t;
        }

        /// <summary>
        /// The shape's current transform is applied first, then the flip corrections. For flipH the
        /// content is mirrored and then shifted right by the width, so it lands back inside [0,
        /// width].
        /// </summary>
        internal static Transform GetTextTransform(bool flipV, bool flipH, Rect shapeRect, Transform currentTransform)
        {
            var group = new TransformGroup();
            if (currentTransform != null)
            {
                group.Children.Add(currentTransform);
            }

            if (flipH)
            {
                group.Children.Add(new ScaleTransform(-1, 1));
                group.Children.Add(new TranslateTransform(shapeRect.Width, 0));
            }

            // These three steps map a point (x, y) to (width − x, y). With width 100 and height
            // 40, the point (10, 5) becomes (10, −5), then (10, 35), and the 180-degree turn about
            // (50, 20) gives (90, 5).
            if (flipV)
            {
                group.Children.Add(new ScaleTransform(1, -1));
                group.Children.Add(new TranslateTransform(0, shapeRect.Height));
                group.Children.Add(new RotateTransform(180, shapeRect.Width / 2.0, shapeRect.Height / 2.0));
            }

            return group;
        }
        #endregion
        #region IGeometry

        /// <summary>
        /// Overridable factory for CreateGeometry; the base produces WpfPathGeometry, which is the
        /// type GetRenderBounds looks for when it measures strokes.
        /// </summary>
        private protected virtual IGeometry CreateGeometryInstance()
        {
            return new WpfPathGeometry();
        }

        /// <summary>
        /// With add set to false, the caller gets a geometry that this element neither paints nor
        /// measures until it is added through AddGeometry.
        /// </summary>
        public IGeometry CreateGeometry(bool add = true)
        {
            var geometry = CreateGeometryInstance();
            if (add)
                this.AddGeometry(geometry);
            return geometry;
        }
        #endregion

        public void Dispose()
        {
        }


        #region IVisualShape 成员

        /// <summary>
        /// True only when the model shape has a brush and that brush is visible; the result depends
        /// on the brush alone.
        /// </summary>
        public bool HitTest(double x, double y, GrapeCity.Spreadsheet.Drawing.Shape shape, Rectangle shapeRect)
        {
            if ((shape.Brush != null) && (shape.Brush.Visible))
                return true;
            return false;
        }

        /// <summary>
        /// Exact double comparison of the construction DPI with the surface's horizontal DPI, so
        /// any difference at all makes the element incompatible.
        /// </summary>
        public bool IsCompatible(IDrawingContext drawingSurface)
        {
            return this._dpi == drawingSurface.DpiX;
        }

        /// <summary>
        /// Leaves the element empty: children are reset and removed, the geometry list is cleared
        /// but kept, and the model Shape no longer points at a visual element.
        /// </summary>
        public void Reset()
        {
            this.ClearChildren();

            if (_geometries != null)
                _geometries.Clear();
            Shape.VisualElement = null;
        }

        /// <summary>
        /// Child shapes are reset recursively before Children.Clear, so every descendant drops its
        /// VisualElement link. Non-shape children, such as the text element, are removed without a
        /// reset.
        /// </summary>
        internal virtual void ClearChildren()
        {
            var n = ChildCount;
            if (n > 0)
            {
                for (var i = 0; i < n; i++)
                {
                    var child = this[i] as WpfVisualShape;
                    if (child != null)
                    {
                        child.Reset();
                        child.Shape.VisualElement = null;
                    }
                }

                this.Children.Clear();
            }
        }

        public void TextOut(IDrawingContext drawingContext, string text, bool cjk, Rectangle textRect, GrapeCity.Drawing.TextFormat format, bool wordWrap, GrapeCity.Drawing.TextAlign textAlign, VerticalAnchor verticalAnchor, TextOrientation textOrientation, GrapeCity.Drawing.TextOverflowType horizontalOverflow, GrapeCity.Drawing.TextOverflowType verticalOverflow, GrapeCity.Spreadsheet.Workbook workbook)
        {
        }

        /// <summary>
        /// Weighted luminance. For (R, G, B) = (255, 0, 0) the level is 255 × 0.2126 = 54.213,
        /// which rounds to 54, giving (54, 54, 54) with alpha kept; an exact .5 rounds up.
        /// </summary>
        private System.Windows.Media.Color ConvertColorToGrayscale(System.Windows.Media.Color c)
        {
            var level = (byte)(System.Math.Round(c.R * 0.2126 + c.G * 0.7152 + c.B * 0.0722, MidpointRounding.AwayFromZero));
            return System.Windows.Media.Color.FromArgb(c.A, level, level, level);
        }

        /// <summary>
        /// Returns the layout Bounds as a WPF Rect; unlike GetRenderBounds, no stroke extents are
        /// added.
        /// </summary>
        internal Rect MeasureGeometryDrawing(bool measurePathOnly = false)
        {
            return new Rect(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
        }

        /// <summary>
        /// 当输入availableSize时，设置Children的size至availableSize
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // A refresh requested through Invalidate runs here, before the children are measured,
            // so measurement sees the rebuilt children and bounds. The flag is cleared afterwards.
            if (this._repaintRequired)
            {
                Refresh();
                _repaintRequired = false;
            }
            if (this.ChildCount > 0)
            {
                for (var i = 0; i < ChildCount; i++)
                {
                    var ele = this.Children[i];
                    // 只针对普通的child，不对textElement等的child进行size设置。
                    if (!(ele is WpfVisualShape || ele is ShapeTextElement))
                    {
                        // Plain elements are stretched to the full available size through explicit
                        // Width and Height, and those values stay set for later layout passes.
                        var f = ele as FrameworkElement;
                        if (f != null)
                        {
                            f.Width = availableSize.Width;
                            f.Height = availableSize.Height;
                        }
                    }
                    // Every child is measured, but child shapes and text elements keep their own
                    // sizes; ArrangeOverride places them at their own rectangles.
                    ele.Measure(availableSize);
                }
            }

            return base.MeasureOverride(availableSize);
        }



        /// <summary>
        /// 根据渲染实际的size，来设置transform的Matrix。
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            #region 不支持3D；放在这时支持3D翻转。
            // 支持DPI
            if (finalSize.Width == 0)
            {
                // A zero arranged width for a shape with nonzero width, such as a vertical line,
                // is widened to one device pixel in DIPs. At 144 DPI, M11 is 1.5, giving 0.667;
                // without a PresentationSource the fallback is 1.
                if (finalSize.Height > 0 && this.Bounds.Width > 0)
                {
                    var source = PresentationSource.FromVisual(this);
                    finalSize.Width = (source == null) ? 1 : 1 / source.CompositionTarget.TransformToDevice.M11;
                }
            }
            else if (finalSize.Height == 0)
            {
                // The same applies to a zero height, using M22. Because of the else, only one axis
                // is corrected in a single pass.
                if (Bounds.Height > 0)
                {
                    var source = PresentationSource.FromVisual(this);
                    finalSize.Height = (source == null) ? 1 : 1 / source.CompositionTarget.TransformToDevice.M22;
                }
            }
            #endregion

            var children = this.Children;
            var n = children.Count;
            if (n > 0)
            {
                for (var i = 0; i < n; i++)
                {
                    var child = children[i];
                    var shape = child as WpfVisualShape;
                    if (shape != null)
                    {
                        // Child shapes are placed at their Bounds, which Refresh stores relative
                        // to the parent shape. Text elements go to their TextRect, and any other
                        // element is placed at the origin with its desired size.
                        shape.Arrange(SpreadsheetHelper.ToWpfRect(shape.Bounds));
                        continue;
                    }
                    var text = child as ShapeTextElement;
                    if (text != null)
                    {
                        text.Arrange(SpreadsheetHelper.ToWpfRect(text.TextRect));
                        continue;
                    }
                    child.Arrange(new Rect(default, child.DesiredSize));
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// 如果填充色为GroupFill，则向上级查找直到父shape的填充色。
        /// 否则返回本身的填充色。
        /// </summary>
        protected internal GrapeCity.Drawing.Brush PaintedFill
        {
            get
            {
                // Walks up VisualShapeParent while the fill is Brush.Group, so a group-filled
                // member paints with the first ancestor fill that is not Group.
                var shape = this;
                var fill = Fill;
                while (shape != null && fill == GrapeCity.Drawing.Brush.Group)
                {
                    shape = shape.VisualShapeParent;
                    fill = shape.Fill;
                }

                return fill;
            }
        }
        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            // Nothing is drawn when both dimensions are essentially zero; a zero-width line still
            // renders, because only one of its axes is zero.
            var size = this.RenderSize;
            if (size.Width <= 0.0000001 && size.Height <= 0.0000001) {
                return;
            }
            var isRenderAsBitmap = IsRenderAsBitmap();
            if (isRenderAsBitmap)
            {
                // When IsRenderAsBitmap is true, the whole render area is covered with a
                // transparent brush, and WPF still hit-tests transparent fills.
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, size.Width, size.Height));
            }
            if (_geometries != null)
            {
                var spread = _owner.Spread;
                var geometries = _geometries;
                var count = geometries.Count;
                var fill = PaintedFill;
                // The pen may be null; then lineWidth is 0 and no widened transparent stroke is
                // drawn.
                var pen = ShapesLayer.GetPen(spread, this, Stroke);
                var lineWidth =  pen == null ? 0 : pen.Thickness;
                // create Stroke array
                var drawStrokeArray = !isRenderAsBitmap && lineWidth > 0;
                // A transparent pen 4 DIPs wider than the stroke, so a 2-wide line gets a 6-wide
                // band. Drawn before the real stroke, it widens the hit-testable area around
                // stroked geometry without changing what is seen.
                var transparentPen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent), lineWidth + 4);
                // With a CombinedBrush, each layer of the fill is drawn in order. All but the last
                // layer are fill-only; the last is drawn together with the pen, so the outline
                // lies on top of every layer.
                if (fill is CombinedBrush comFill)
                {
                    var brushes = ShapesLayer.GetBrush(spread, this, comFill);
                    var brushCount1 = brushes.Length - 1;
                    for (var j = 0; j < count; j++)
                    {
                        var geometry = geometries[j];
                        var wpfGeometry = geometry as IWpfGeometry;
                        if (wpfGeometry != null)
                        {
                            var geo = wpfGeometry.GetGeometry();
                            var geoFillMode = geometry.FillMode;
                            // A fill mode of None skips the lower layers, but the last layer still
                            // goes through GetBrush with that mode.
                            if (geoFillMode != GeometryFillMode.None)
                            {
                                for (var k = 0; k < brushCount1; k++)
                                {
                                    dc.DrawGeometry(ShapesLayer.GetBrush(brushes[k], geoFillMode), null, geo);
                                }
                            }

                            if (drawStrokeArray && geometry.Stroke)
                            {
                                dc.DrawGeometry(null, transparentPen, geo);
                            }

                            dc.DrawGeometry(ShapesLayer.GetBrush(brushes[brushCount1], geoFillMode), geometry.Stroke ? pen : null, geo);
                            wpfGeometry.DrawLineCap(dc, Stroke, pen);
                        }
                    }    
                }
                else
                {
                    var brush = ShapesLayer.GetBrush(spread, this, fill);
                    for (var j = 0; j < count; j++)
                    {
                        var geometry = geometries[j];
                        var wpfGeometry = geometry as IWpfGeometry;
                        if (wpfGeometry != null)
                        {
                            var geo = wpfGeometry.GetGeometry();

                            if (drawStrokeArray && geometry.Stroke)
                            {
                                dc.DrawGeometry(null, transparentPen, geo);
                            }

                            // ShapesLayer.GetBrush adapts the fill brush to each geometry's fill
                            // mode.
                            var geoBrush = ShapesLayer.GetBrush(brush, geometry.FillMode);
                            var compoundHandled = false;
                            // Non-solid line styles on a PathGeometry go through GetLineCompound,
                            // and each returned part is drawn with a copy of the pen scaled by its
                            // factor; a pen of thickness 3 with factors 0.25 and 0.5 gives 0.75
                            // and 1.5. compoundHandled is set before the result is checked, so the
                            // plain draw below is skipped for any such PathGeometry.
                            if (geometry.Stroke && pen != null && Stroke.Style != SpreadsheetHelper.SolidLineStyle)
                            {
                                var pg = wpfGeometry.GetGeometry() as PathGeometry;
                                if (pg != null)
                                {
                                    compoundHandled = true;
                                    var strokeGeoArray = wpfGeometry.GetLineCompound(Stroke, out var widthArray);
                                    if (strokeGeoArray != null && strokeGeoArray.Length > 0)
                                    {
                                        for (var k = 0; k < strokeGeoArray.Length; k++)
                                        {
                                            // Cloning keeps the shared pen's thickness unchanged
                                            // for the next part and the next geometry.
                                            var lPen = pen.Clone();
                                            lPen.Thickness = lPen.Thickness * widthArray[k];
                                            dc.DrawGeometry(geoBrush, lPen, strokeGeoArray[k]);
                                        }
                                    }
                                }
                            }
                            if (!compoundHandled)
                            {
                                dc.DrawGeometry(geoBrush, geometry.Stroke ? pen : null, geo);
                            }
                            // Line caps are drawn only for stroked geometry that has a pen.
                            // Effects are drawn per geometry, and only in this branch, not for
                            // combined fills.
                            if (geometry.Stroke && pen != null)
                            {
                                wpfGeometry.DrawLineCap(dc, Stroke, pen);
                            }

                            if (Effects != null)
                            {
                                wpfGeometry.DrawEffects(spread, dc, geo, Effects);
                            }
                        }
                    }

                }
            }
        }



        /// <summary>
        /// Unions the given rectangle with the stroke extents of each stroked WpfPathGeometry and
        /// with every child shape's render bounds. A rectangle with zero width and zero height
        /// returns Rect.Empty without looking at strokes or children.
        /// </summary>
        internal virtual Rect GetRenderBounds(GrapeCity.Drawing.Rectangle bounds)
        {
            var renderBounds = SpreadsheetHelper.ToWpfRect(bounds);
            if (renderBounds.Width == 0 && renderBounds.Height == 0)
                return Rect.Empty;

            var spread = _owner.Spread;
            var pen = ShapesLayer.GetPen(spread, this, Stroke);
            if (_geometries != null)
            {
                var geometries = _geometries;
                var count = geometries.Count;
                for (var i = 0; i < count; i++)
                {
                    var geometry = geometries[i] as WpfPathGeometry;
                    if (geometry != null && geometry.Stroke && Stroke != null)
                    {
                        // Mirrors OnRender: each compound part is measured with the pen thickness
                        // scaled by its factor, so dashed and compound outlines are covered.
                        if (Stroke.Style != SpreadsheetHelper.SolidLineStyle)
                        {
                            // stroke region for dash line
                            var strokeGeoArray = geometry.GetLineCompound(Stroke, out var widthArray);
                            if (strokeGeoArray != null && strokeGeoArray.Length > 0)
                            {
                                for (var k = 0; k < strokeGeoArray.Length; k++)
                                {
                                    var lPen = pen.Clone();
                                    lPen.Thickness = lPen.Thickness * widthArray[k];
                                    renderBounds.Union(geometry.GetRenderBounds(strokeGeoArray[k], Stroke, lPen));
                                }
                            }
                        }
                        else
                        {
                            // stroke region for solid line
                            renderBounds.Union(geometry.GetRenderBounds(Stroke, pen));
                        }
                    }
                }
            }
            var childCount = this.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                // Child bounds are relative to this element, so each child is measured at the
                // origin and then moved. Example: a child at (10, 20) sized 50×30 is measured as
                // (0, 0, 50, 30), and its result is offset by (10, 20).
                var child = this.GetChildAt(i) as WpfVisualShape;
                if (child != null)
                {
                    var childBounds = child.Bounds;
                    var x = childBounds.X;
                    var y = childBounds.Y;
                    childBounds.Location = default;
                    var childRenderBounds = child.GetRenderBounds(childBounds);
                    childRenderBounds.Offset(x, y);
                    renderBounds.Union(childRenderBounds);
                }
            }

            return renderBounds;
        }
        /// <summary>
        /// Does the same for this element: it measures from the origin using the size of Bounds,
        /// then moves the result back to the position of Bounds, so the result is in the parent's
        /// coordinates.
        /// </summary>
        internal virtual Rect GetRenderBounds()
        {
            var rect = SpreadsheetHelper.ToWpfRect(Bounds);
            var x = rect.X;
            var y = rect.Y;
            rect.Location = default;
            rect = GetRenderBounds(new Rectangle(0, 0, rect.Width, rect.Height));
            rect.Offset(x, y);
            return rect;
        }

        /// <summary>
        /// 当用户移动鼠标时，更新鼠标样式。提供对QueryCursor的入口。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            DoQueryCursor(e);
        }

        /// <summary>
        /// Marks the event handled so ancestors are not asked for a cursor, even when
        /// UpdateCursorByShape leaves Cursor unset.
        /// </summary>
        internal virtual void DoQueryCursor(QueryCursorEventArgs e)
        {
            e.Handled = true;
            UpdateCursorByShape(e, this.Shape);
        }
        /// <summary>
        /// 更新移动时的ugc
        /// </summary>
        /// <param name="e"></param>
        /// <param name="shape"></param>
        protected void UpdateCursorByShape(QueryCursorEventArgs e, GrapeCity.Spreadsheet.Drawing.Shape shape)
        {
            // Precedence: holding Ctrl gives the duplicate cursor, even on shapes with an action.
            // Otherwise an assigned action gives the hand cursor, and failing that the cursor is
            // Move when the shape can move, else None.
            SpreadCursorType type;
            // 复制、移动
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                type = SpreadCursorType.Duplicate;
            else
            {
                // 超链接
                if (shape != null && shape.IsAssignedAction())
                {
                    e.Cursor = Cursors.Hand;
                    return;
                }

                //移动
                type = (shape != null && shape.CanMove != GrapeCity.Spreadsheet.Drawing.Moving.Disabled) ? SpreadCursorType.Move : SpreadCursorType.None;
            }
            // A cursor is assigned only for non-negative cursor types.
            if (type >= 0)
                e.Cursor = SpreadCursors.GetCursor(type);
        }


        /// <summary>
        /// Repeated calls before the next measure pass queue a single Refresh, because only the
        /// first call sets the flag and calls InvalidateMeasure.
        /// </summary>
        internal void Invalidate()
        {
            if (!_repaintRequired)
            {
                _repaintRequired = true;
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// 更新shape的相关属性，或创建新的shape对象并添加在图层中，将当前这个删除掉。
        /// </summary>
        internal virtual void Refresh()
        {
            // The rectangle comes from the layer. For a child shape it is shifted by the parent's
            // position, so Bounds is relative to the parent shape, which is how ArrangeOverride
            // places children.
            var rect = _owner.GetShapeRect(this.Shape,false);
            if (this.Shape.Parent!= null)
            {
                var pRect = _owner.GetShapeRect(this.Shape.Parent, false);
                rect.Offset(-pRect.X, -pRect.Y);
            }
            Bounds = new Rectangle(rect.X, rect.Y, rect.Right, rect.Bottom);
            // The transforms of this element and all child shapes are updated from the new Bounds
            // before the model shape is redrawn.
            ApplyTransformPrivate(Shape, Bounds, true);
            // DrawShape may return this element or a different one; the cast throws if it returns
            // another IVisualShape type.
            var visualShape = (WpfVisualShape)Shape.DrawShape(_owner.Workbook, _owner, Bounds.Size);

            var parent = this.Parent;
            // For a shape inside a group, the layer is found through the root shape's element,
            // because this element's Parent is the group element rather than the layer.
            if (Shape.ParentGroup != null)
            {
                var ws = _owner.FindWpfVisualShape(Shape.Root);
                if (ws != null)
                    parent = ws.Parent;
            }
            var layer = parent as ShapesLayer;
            // 当验证之后vs不是本身的时候，删除本身，添加vs。
            if (layer != null)
            {
                // A replacement takes this element's slot at the same index in both the layer's
                // Children and its _shapes list, so z-order and list order are kept.
                if (visualShape != this && visualShape != null)
                {
                    var viewPort = layer.Viewport;

                    var removeObj = this;
                    var removeObjIndex = layer.Children.IndexOf(removeObj);
                    layer.Children.RemoveAt(removeObjIndex);
                    var removeVSIndex = layer._shapes.IndexOf(removeObj);
                    layer._shapes.RemoveAt(removeVSIndex);
                    if (visualShape != null)
                    {
                        var wpfLayer = visualShape.Parent as ShapesLayer;
                        if (wpfLayer != null)
                        {
                            // An element already hosted by a layer of another pane is cloned for
                            // this layer, because a WPF element can have only one parent.
                            if (viewPort.PaneColumn != wpfLayer.Viewport.PaneColumn ||
                                viewPort.PaneRow != wpfLayer.Viewport.PaneRow)
                            {
                                visualShape = visualShape.Clone(layer);
                            }
                        }
                        layer.Children.Insert(removeObjIndex, visualShape);
                        layer._shapes.Insert(removeVSIndex, visualShape);
                        if (removeObj.PreviewShape != null)
                        {
                            visualShape.PreviewShape = removeObj.PreviewShape;
                        }

                        visualShape.Bounds = Bounds;
                    }
                }

                if (Shape.Selected)
                {
                    layer.ShowAdorner(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Created by DrawText and hosted in Children, except for WpfVisualShape3D; CopyTo shares
        /// it by reference.
        /// </summary>
        ShapeTextElement _textElement;
        /// <summary>
        /// Set by Invalidate, then consumed and cleared by MeasureOverride.
        /// </summary>
        bool _repaintRequired = false;

        /// <summary>
        /// Shrinks textRect by the body insets, each edge moved inward and clamped by the opposite
        /// edge so the rectangle never turns inside out. The text element is then built at the
        /// context's zoom, and the method returns true even when Create yields null.
        /// </summary>
        public virtual bool DrawText(IDrawingContext drawingContext, TextDocument txDoc, Rectangle textRect)
        {
            // The cast throws when the context's workbook is not a WpfWorkbook.
            var workbook = (GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook)drawingContext.Workbook;
            var spread = workbook.Spread;
            var zoomFactor = drawingContext.ZoomScale;
            var bodyProperties = txDoc.BodyProperties;

            if (bodyProperties != null)
            {
                textRect.Left = Math.Min(textRect.X + bodyProperties.InsetLeft, textRect.Right);
                textRect.Right = Math.Max(textRect.Right - bodyProperties.InsetRight, textRect.X);
                textRect.Top = Math.Min(textRect.Y + bodyProperties.InsetTop, textRect.Bottom);
                textRect.Bottom = Math.Max(textRect.Bottom - bodyProperties.InsetBottom, textRect.Y);
            }
  
            _textElement = ShapeTextElement.Create(spread, txDoc, Shape, textRect, zoomFactor, true);
            // For WpfVisualShape3D the element is kept in _textElement but not added as a child.
            if (_textElement != null && !(this is WpfVisualShape3D))
            {
                this.Children.Add(_textElement);
            }

            return true;
        }

        /// <summary>
        /// Returns a snapshot array, so callers cannot change this element's list; the result is
        /// null when no geometry was ever added.
        /// </summary>
        public IGeometry[] GetGeometries()
        {
            if (_geometries != null)
                return _geometries.ToArray();
            return null;
        }

        /// <summary>
        /// OnRender paints these in list order, so later geometries are drawn over earlier ones.
        /// </summary>
        internal System.Collections.Generic.List<IGeometry> _geometries;

        /// <summary>
        /// The nearest explicit RenderAsBitmap value wins, found by walking up the logical Parent
        /// chain through WpfVisualShape ancestors; the result is false when none sets it.
        /// </summary>
        internal bool IsRenderAsBitmap()
        {
            if (this.RenderAsBitmap.HasValue) return this.RenderAsBitmap.Value;

            var parent = this.Parent as WpfVisualShape;
            while (parent != null)
            {
                if (parent.RenderAsBitmap.HasValue)
                    return parent.RenderAsBitmap.Value;
                parent = parent.Parent as WpfVisualShape;
            }
            return false;
        }

        /// <summary>
        /// The interface property forwards to UIElement.ClipToBounds.
        /// </summary>
        bool IVisualShape.ClipToBounds {
            get { return this.ClipToBounds; }
            set { this.ClipToBounds = value; }
        }

    }

    /// <summary>
    /// Wraps a ready-made WPF Geometry together with a brush and a pen. It draws no line caps or
    /// effects and reports no compound lines.
    /// </summary>
    internal sealed class WpfTextGeometry : IWpfGeometry
    {
        Geometry _geometry;
        public WpfTextGeometry(Geometry geometry, Brush brush, Pen pen)
        {
            _geometry = geometry;
            Brush = brush;
            Pen = pen;
        }

        #region IGeometry 成员

        public GeometryFillMode FillMode { get; set; }

        public bool Stroke { get; set; }

        #endregion

        public Geometry GetGeometry()
        {
            return _geometry;
        }

        public void DrawLineCap(DrawingContext dc, GrapeCity.Drawing.Pen gcPen, Pen pen)
        {
        }

        /// <summary>
        /// Both outputs are null, which OnRender and GetRenderBounds treat as having no compound
        /// parts.
        /// </summary>
        public PathGeometry[] GetLineCompound(GrapeCity.Drawing.Pen pen, out double[] thicknessScale)
        {
            thicknessScale = null;
            return null;
        }

        public void DrawEffects(BelnoRex spread, DrawingContext dc, Geometry geometry, Effect[] effects)
        {
        }

        internal Brush Brush { get; private set; }

        internal Pen Pen { get; private set; }
    }
}
