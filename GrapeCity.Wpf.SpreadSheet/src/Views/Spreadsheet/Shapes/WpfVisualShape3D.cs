/*
 * Renders a spreadsheet shape and its child shapes as WPF 3D content inside one Viewport3D. On the
 * first measure pass, the root copies its viewport, camera, rotation and perspective settings down
 * the child tree. It then builds the viewport and camera and walks the children recursively,
 * adding a mesh model for each 3D geometry shape or grid line. Next it reorders the models so that
 * lights come first, opaque models next and semi-transparent ones last, and adds children that are
 * not 3D shapes beside the viewport as ordinary elements. Cursor queries cast a ray through the
 * viewport and climb to the nearest selectable shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GrapeCity.CalcEngine;
using GrapeCity.Core;
using GrapeCity.Drawing;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Charts.Drawing;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.Drawing.Shapes;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Rectangle = GrapeCity.Drawing.Rectangle;
using Size = System.Windows.Size;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Rect = System.Windows.Rect;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    internal class WpfVisualShape3D : WpfVisualShape
    {
        /// <summary>
        /// Pixel size of the 3D area. Every shape in one tree shares the root's value, because
        /// AddChild and CorrectingViewport copy it down; its larger side is the divisor that turns
        /// pixel depths into model units.
        /// </summary>
        internal Size _viewport;
        /// <summary>
        /// Pixel offset of a child inside the root's viewport, taken from the child's bounds in
        /// AddChild and accumulated with ancestor offsets in CorrectingViewport. Grid line
        /// positions are shifted by it before being centred.
        /// </summary>
        internal Point _offset;
        private double _contourWidth;
        private double _depth;
        private double _z;
        private GrapeCity.Spreadsheet.Drawing.Point3D _cameraPosition;
        private double _cameraWidth;
        private Color _depthColor;
        private Color _contourColor;
        private LightRigType _lightingType;
        private LightRigDirection _lightingDirection;
        private PresetCamera _presetCamera;
        /// <summary>
        /// Holds the field of view derived from the chart's perspective setting, not the raw
        /// perspective value; it stays 0 when the shape has no chart frame.
        /// </summary>
        private double _perspective;
        private double _fieldOfView;
        private bool _rightAngleAxes;
        /// <summary>
        /// Logical 3D children in insertion order. The list is created lazily by AddChild, so it is
        /// null until the first child arrives.
        /// </summary>
        private List<WpfVisualShape> _children;
        /// <summary>
        /// Set by AddChild. When it is non-null, Bounds reports a zero origin and position comes
        /// from _offset instead.
        /// </summary>
        private WpfVisualShape _parent = null;
        /// <summary>
        /// Guards the one-time build in MeasureOverride, so that the viewport is created once and
        /// offsets are not accumulated again on later measure passes.
        /// </summary>
        private bool _controlCreated = false;
        private Viewport3D _viewport3D;
        private bool _preferAreaThickness;
        /// <summary>
        /// Whether the chart supports right-angle axes at all. _rightAngleAxes can be true only
        /// when this is true.
        /// </summary>
        private bool _rightAngelAxesAvailable;
        internal bool _useBackMaterial;
        internal PresetMaterial _presetMaterial;

        internal WpfVisualShape3D(ShapesLayer owner, Shape shape, double dpi, Size viewport) : base(owner, shape, dpi)
        {
            _viewport = viewport;
            _offset = new Point();

            // The shape must implement IThreeDFormat; the cast throws for any other shape, so only
            // 3D-formatted shapes can be wrapped here.
            var shape3D = (IThreeDFormat)shape;
            _depth = shape3D.Depth;
            _z = shape3D.Z;
            _presetMaterial = shape3D.PresetMaterial;

            // Chart-specific settings are read only when the shape sits inside a chart graphic
            // frame; otherwise perspective, axes and thickness flags keep their default values.
            var paw = shape.FindChartShape(false) as GrapeCity.Spreadsheet.Drawing.GraphicFrame;
            if (paw != null)
            {
                var chart = paw.GraphicObject as ChartObject;
                var chart3D = (IChart)paw.GraphicObject;
                // The chart's perspective is converted to a field of view here, and that converted
                // value is what later rotation and viewport calls receive as _perspective.
                var fov = Chart3DHelper.GetFieldOfView(chart3D.Perspective);
                _perspective = fov;
                _rightAngelAxesAvailable = chart.RightAngleAxesAvailable;
                // Right-angle axes are honoured only when the chart reports them as available,
                // even if the chart asks for them.
                _rightAngleAxes = chart.RightAngleAxesAvailable && chart3D.RightAngleAxes;
                _preferAreaThickness = chart.PreferAreaThickness;
                _useBackMaterial = chart.UseBackMaterial;
            }

            _contourWidth = shape3D.ContourWidth;

            _lightingDirection = shape3D.PresetLightingDirection;
            _lightingType = shape3D.PresetLighting;
            _presetCamera = shape3D.PresetCamera;
            _cameraPosition = shape3D.CameraPosition;
            _fieldOfView = shape3D.FieldOfView;
            _cameraWidth = shape3D.CameraWidth;

            BelnoRex spread = owner.Spread;
            SchemeColor extrusionColor = shape3D.ExtrusionColor;
            SchemeColor contourColor = shape3D.ContourColor;
            // Scheme colors are resolved to concrete WPF colors once, through the spread's shared
            // objects, so that building a mesh needs no further lookups.
            _depthColor = spread.SharedObjects.GetColor(ref extrusionColor);
            _contourColor = spread.SharedObjects.GetColor(ref contourColor);
        }

        /// <summary>
        /// Copies per-instance settings that may differ from what the constructor reads off the
        /// Shape. Values such as depth, camera position, camera width and perspective are not
        /// copied here, because a clone built from the same Shape re-reads them in its constructor.
        /// </summary>
        internal override void CopyTo(WpfVisualShape target)
        {
            base.CopyTo(target);
            var target3D = (WpfVisualShape3D)target;
            target3D._offset = _offset;
            target3D._z = _z;
            target3D._fieldOfView = _fieldOfView;
            target3D._rightAngleAxes = _rightAngleAxes;
            target3D._contourWidth = _contourWidth;
            target3D._lightingDirection = _lightingDirection;
            target3D._lightingType = _lightingType;
            target3D._presetCamera = _presetCamera;
            target3D._depthColor = _depthColor;
            target3D._contourColor = _contourColor;
            target3D._rightAngelAxesAvailable = _rightAngelAxesAvailable;
            target3D._useBackMaterial = _useBackMaterial;
        }

        /// <summary>
        /// Builds a new visual over the same Shape, copies its settings, then clones each non-null
        /// child recursively. Each cloned child goes through AddChild, which resets its viewport,
        /// offset and parent. Bounds is assigned last so that the clone keeps this shape's
        /// rectangle.
        /// </summary>
        internal override WpfVisualShape Clone(ShapesLayer owner)
        {
            var result = new WpfVisualShape3D(owner, Shape, owner.DpiX, _viewport);
            CopyTo(result);

            if (ChildCount > 0)
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    WpfVisualShape child = _children[i];
                    if (child != null)
                    {
                        result.AddChild(child.Clone(owner));
                    }
                }
            }

            result.Bounds = Bounds;
            return result;
        }

        /// <summary>
        /// The list instance is kept and only emptied, so ChildCount drops to 0 without
        /// reallocating.
        /// </summary>
        internal override void ClearChildren()
        {
            base.ClearChildren();
            _children?.Clear();
        }

        /// <summary>
        /// Reads the logical _children list, which is separate from the Children collection that
        /// MeasureOverride fills with the viewport and the 2D children.
        /// </summary>
        protected override UIElement GetChildAt(int i)
        {
            return _children[i];
        }

        internal Viewport3D Viewport3D
        {
            get
            {
                return _viewport3D;
            }
        }

        public override int ChildCount
        {
            // A null list counts as no children, so callers can loop on ChildCount before any
            // child is added.
            get { return _children == null ? 0 : _children.Count; }
        }

        public override IVisualShape this[int index]
        {
            get
            {
                // Returns null only when no child was ever added. An out-of-range index on an
                // existing list throws as usual.
                if (_children != null)
                {
                    return _children[index];
                }

                return null;
            }
        }

        internal override WpfVisualShape VisualShapeParent
        {
            // A nested 3D shape reports its 3D parent. A root shape falls back to the base parent.
            get { return _parent ?? base.VisualShapeParent; }
        }

        public override Rectangle Bounds
        {
            get
            {
                // Only a root shape reports its real position. A nested shape reports the same
                // size at origin (0, 0), because its position is already carried by _offset inside
                // the shared viewport.
                if (_parent == null)
                {
                    return base.Bounds;
                }

                return new Rectangle(new Drawing.Point(0, 0), base.Bounds.Size);
            }

            set
            {
                base.Bounds = value;
            }
        }

        /// <summary>
        /// Non-3D children are stored as they are and later shown as ordinary elements. 3D children
        /// join this shape's viewport and get their offset from their current bounds.
        /// </summary>
        public override void AddChild(IVisualShape child)
        {
            var child3D = child as WpfVisualShape3D;
            if (child3D != null)
            {
                child3D._viewport = _viewport;
                // This must run before _parent is set: once the parent is assigned, the child's
                // Bounds getter returns origin (0, 0) and the offset would be lost.
                child3D._offset = new Point(child.Bounds.X, child.Bounds.Y);
                child3D._parent = this;
            }

            if (_children == null)
            {
                _children = new List<WpfVisualShape>();
            }
            _children.Add((WpfVisualShape)child);
        }

        /// <summary>
        /// Builds the 3D scene only on the first pass. Later passes just re-measure the Viewport3D
        /// elements already in Children. The desired size is always the stored viewport size,
        /// whatever availableSize offers.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_controlCreated)
            {
                var count = Children.Count;
                for (int i = 0; i < count; i++)
                {
                    var visual = Children[i] as Viewport3D;
                    visual?.Measure(availableSize);
                }
            }
            else
            {
                // Settings must reach every descendant before any mesh is built, because
                // Build3DMeshRecursive reads each child's own rotation, perspective, offset and
                // viewport.
                CorrectingViewport(_viewport);
                var count = ChildCount;

                var viewport3D = Build3DViewport();
                Build3DMeshRecursive(viewport3D);
                viewport3D.Measure(availableSize);
                Children.Add(viewport3D);

                // The camera cast depends on Build3DViewport having created an orthographic camera
                // for OrthographicFront and a perspective camera for every other preset, since
                // _presetCamera is passed to it for that choice.
                if (_presetCamera == PresetCamera.OrthographicFront)
                {
                    var ortCamera = viewport3D.Camera as OrthographicCamera;
                    ortCamera.Width = _cameraWidth;
                    ortCamera.Position = new Point3D(_cameraPosition.X, _cameraPosition.Y, _cameraPosition.Z);
                }
                else
                {
                    var prjCamera = viewport3D.Camera as PerspectiveCamera;
                    prjCamera.Position = new Point3D(_cameraPosition.X, _cameraPosition.Y, _cameraPosition.Z);
                    // The camera looks back along Z toward the plane z = 0. For example, a
                    // position of (0, 0, 5) gives a look direction of (0, 0, -5).
                    prjCamera.LookDirection = new Vector3D(0.0, 0.0, -_cameraPosition.Z);
                    prjCamera.FieldOfView = _fieldOfView;
                }

                // Reordering runs after the camera is set and after every mesh has been added, so
                // it sees the full model list.
                ReorderGeometries(viewport3D);

                // 3D children were already drawn into the viewport by Build3DMeshRecursive. Only
                // children of other types are added here, as ordinary elements over the viewport.
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var shape = this[i];
                        var shape2D = shape as WpfVisualShape3D;
                        if (shape2D == null)
                        {
                            var shape3D = shape as WpfVisualShape;
                            if (shape3D != null)
                                Children.Add(shape3D);
                        }
                    }
                }

                _controlCreated = true;
                _viewport3D = viewport3D;
            }

            return new Size(_viewport.Width, _viewport.Height);
        }

        /// <summary>
        /// Recursively pushes the viewport size and this shape's camera, axis, perspective,
        /// rotation and bitmap settings down to every 3D descendant. For children that are not 3D
        /// geometry shapes, the parent's offset is added to the child's own; for example, a parent
        /// at (10, 20) and a child at (5, 5) give the child (15, 25). MeasureOverride calls this
        /// only on the pass that builds the control, so offsets are added once.
        /// </summary>
        private void CorrectingViewport(Size viewport)
        {
            var count = ChildCount;
            for (int i = 0; i < count; i++)
            {
                var shape = this[i];
                var shape3D = shape as WpfVisualShape3D;
                if (shape3D != null)
                {
                    shape3D._viewport = viewport;
                    if (shape3D.Shape is IThreeDGeometryShape == false)
                    {
                        shape3D._offset.Offset(_offset.X, _offset.Y);
                    }
                    shape3D._rightAngleAxes = _rightAngleAxes;
                    shape3D._presetCamera = _presetCamera;
                    shape3D._fieldOfView = _fieldOfView;
                    shape3D._perspective = _perspective;
                    shape3D.ThreeDRotation = ThreeDRotation;
                    shape3D.RenderAsBitmap = RenderAsBitmap;
                    shape3D.CorrectingViewport(viewport);
                }
            }
        }

        /// <summary>
        /// Rebuilds the viewport's child list in this order: a fresh lighting visual, then the
        /// opaque models in their existing order, then the semi-transparent models.
        /// Semi-transparent models are drawn last so they blend over surfaces that are already
        /// drawn. An item is classed by the first GeometryModel3D in its content.
        /// </summary>
        private void ReorderGeometries(Viewport3D viewport3D)
        {
            // re-order models
            var nonTransparentModels = new List<ModelVisual3D>();
            var transparentModels = new List<ModelVisual3D>();
            var transparentValue = new int[] { };
            var cameraPosition = ((ProjectionCamera)viewport3D.Camera).Position;
            // Items whose content yields no GeometryModel3D, such as a group holding only lights,
            // land in neither list. They are therefore dropped by the Clear below, and lighting is
            // rebuilt afterwards.
            foreach (ModelVisual3D item in viewport3D.Children)
            {
                GeometryModel3D model = null;
                Model3DGroup model3DGroup = item.Content as Model3DGroup;
                if (model3DGroup != null)
                {
                    model = model3DGroup.Children.Count > 0 ? model3DGroup.Children[0] as GeometryModel3D : null;
                }
                else
                {
                    model = item.Content as GeometryModel3D;
                }

                if (model != null)
                {
                    DiffuseMaterial material = model.Material as DiffuseMaterial;
                    if (material != null)
                    {
                        var brush = material.Brush as SolidColorBrush;
                        if (brush != null)
                        {
                            // A plain diffuse material with a solid brush whose alpha is below 255
                            // marks the item as semi-transparent. Its alpha is recorded at the
                            // same index as the item, so the two lists stay parallel.
                            if (brush.Color.A < 255)
                            {
                                var length = transparentValue.Length;
                                Array.Resize(ref transparentValue, length + 1);
                                transparentValue[length] = brush.Color.A;
                                transparentModels.Add(item);
                                continue;
                            }
                        }
                    }

                    // For a material group, the first diffuse child with a semi-transparent solid
                    // brush decides. Its alpha is recorded and the scan stops, so each item is
                    // added to exactly one list.
                    MaterialGroup materials = model.Material as MaterialGroup;
                    if (materials != null)
                    {
                        bool isTransparent = false;
                        for (int i = 0; i < materials.Children.Count; i++)
                        {
                            var diffuse = materials.Children[i] as DiffuseMaterial;
                            if (diffuse != null)
                            {
                                var solidBrush = diffuse.Brush as SolidColorBrush;
                                if (solidBrush != null)
                                {
                                    if (solidBrush.Color.A < 255)
                                    {
                                        var length = transparentValue.Length;
                                        Array.Resize(ref transparentValue, length + 1);
                                        transparentValue[length] = solidBrush.Color.A;
                                        transparentModels.Add(item);
                                        isTransparent = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!isTransparent)
                        {
                            nonTransparentModels.Add(item);
                        }
                    }
                    else
                    {
                        nonTransparentModels.Add(item);
                    }
                }
            }

            // Clearing also removes the lighting visual that Build3DViewport created, so lights
            // are added again before any model.
            viewport3D.Children.Clear();

            SetupLighting(viewport3D, _lightingType, _lightingDirection);

            if (nonTransparentModels.Count > 0)
            {
                foreach (var item in nonTransparentModels)
                {
                    viewport3D.Children.Add(item);
                }
            }

            var count = transparentModels.Count;
            if (count > 0)
            {
                // Sorts the recorded alpha values and returns the item order. For example, alphas
                // [128, 64] produce an index pair that places the two semi-transparent models in
                // the order the helper ranks those values.
                var tranIds = ArrayHelper.GetSortedIndexes(transparentValue, count, false, false);
                for (int i = 0; i < count; i++)
                {
                    viewport3D.Children.Add(transparentModels[tranIds[i]]);
                }
            }
        }

        /// <summary>
        /// Takes the first child of a group, or the content itself, and measures from the camera to
        /// the centre of that model's bounding box.
        /// </summary>
        private double GetDistanceFromCamera(Point3D cameraPosition, ModelVisual3D model)
        {
            GeometryModel3D geoModel;
            Model3DGroup model3DGroup = model.Content as Model3DGroup;
            if (model3DGroup != null)
            {
                geoModel = model3DGroup.Children[0] as GeometryModel3D;
            }
            else
            {
                geoModel = model.Content as GeometryModel3D;
            }
            return GetDistanceFromCamera(cameraPosition, geoModel);
        }

        private double GetDistanceFromCamera(Point3D cameraPosition, GeometryModel3D model)
        {
            // The centre of the axis-aligned bounds stands in for the model's position. For
            // example, bounds starting at (0, 0, 0) with size (2, 4, 6) give (1, 2, 3).
            var bound = model.Bounds;
            var modelPosition = new Point3D(
                bound.X + (bound.SizeX / 2),
                bound.Y + (bound.SizeY / 2),
                bound.Z + (bound.SizeZ / 2));

            return (modelPosition - cameraPosition).Length;
        }

        /// <summary>
        /// Nothing is drawn in 2D: the visible content comes from the Viewport3D and the child
        /// elements added in MeasureOverride.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
        }

        internal override void DoQueryCursor(QueryCursorEventArgs e)
        {
            // The event is marked handled so that the cursor chosen for the hit 3D shape is not
            // replaced further up the tree.
            e.Handled = true;
            Shape hitShape = HitTest(this, e.GetPosition(_viewport3D));
            UpdateCursorByShape(e, hitShape);
        }

        /// <summary>
        /// Casts a ray from a point in viewport coordinates. Each hit visual is checked in turn,
        /// and the search stops at the first one that maps to a selectable shape. Grid lines and
        /// shape visuals carry their source Shape; any other visual hit is passed over.
        /// </summary>
        internal Shape HitTest(object sender, Point mouseposition)
        {
            Point3D pt3d = new Point3D(mouseposition.X, mouseposition.Y, 0);
            PointHitTestParameters pointparams = new PointHitTestParameters(mouseposition);

            Shape hitShape = null;
            VisualTreeHelper.HitTest(this._viewport3D, null,
                                        htResult =>
                                        {
                                            var rayResult = htResult as RayHitTestResult;

                                            if (rayResult != null)
                                            {
                                                GridLine3D hitvisual3D = rayResult.VisualHit as GridLine3D;
                                                if (hitvisual3D != null)
                                                {
                                                    hitShape = hitvisual3D.Shape;
                                                }
                                                else
                                                {
                                                    ShapeVisual3D hitvisual3D_2 = rayResult.VisualHit as ShapeVisual3D;
                                                    if (hitvisual3D_2 != null)
                                                    {
                                                        hitShape = hitvisual3D_2.Shape;
                                                    }
                                                }
                                            }

                                            // A hit on a non-selectable shape climbs to the
                                            // nearest selectable ancestor. If none exists,
                                            // hitShape ends as null and testing continues with the
                                            // next visual along the ray.
                                            while (hitShape != null && hitShape.Selectable == false)
                                            {
                                                hitShape = hitShape.Parent as Shape;
                                            }

                                            if (hitShape == null)
                                            {
                                                return HitTestResultBehavior.Continue;
                                            }

                                            return HitTestResultBehavior.Stop;
                                        }, pointparams);
            return hitShape;
        }

        public HitTestResultBehavior HTResult()
        {
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Adds meshes for this shape and then for each 3D descendant, all into the same root
        /// viewport. Only shapes that implement IThreeDGeometryShape and have at least one position
        /// produce a model here. Grid lines become a GridLine3D; other geometry becomes a triangle
        /// mesh wrapped in a ShapeVisual3D.
        /// </summary>
        private void Build3DMeshRecursive(Viewport3D viewport3D)
        {
            var shape = Shape;
            var model = shape as IThreeDGeometryShape;
            if (model != null &&
                model.Geometry3DPositions != null &&
                model.Geometry3DPositions.Count > 0)
            {
                // The larger viewport side normalises coordinates, so depth and grid positions
                // share one scale whatever the aspect ratio.
                var maxSide = Math.Max(_viewport.Width, _viewport.Height);
                List<Point3D> points;
                if (model.IsGridLines)
                {
                    Point center = new Point(_viewport.Width / 2, _viewport.Height / 2);
                    // Grid positions are shifted by the offset, centred on the viewport and
                    // divided by the larger side. For example, with an 800 by 600 viewport and a
                    // zero offset, the point (500, 300, 40) becomes (0.125, 0, 0.05).
                    points = model.Geometry3DPositions.Select(m => new Point3D((m.X + _offset.X - center.X) / maxSide, (m.Y + _offset.Y - center.Y) / maxSide, m.Z / maxSide)).ToList();

                    var spread = ShapesLayer.Spread;
                    var pen = ShapesLayer.GetPen(spread, this, Stroke);
                    // With no pen or a zero-width pen, no grid line is built. Returning here also
                    // skips the loop over children at the end of this method.
                    if (pen == null || pen.Thickness == 0)
                        return;

                    for (int i = 0; i < points.Count; i++)
                    {
                        var position = points[i];
                        // Grid points are rotated with the same rotation and flags that
                        // AppendVisual3DModelToViewport applies to surface meshes, so lines and
                        // surfaces stay aligned.
                        Chart3DHelper.RotateMeshPosition(ref position, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective, !_rightAngelAxesAvailable);
                        points[i] = position;
                    }

                    // With area thickness preferred, the pen width is treated as an area and
                    // converted to a radius. Either way the result is at least 1. For example, a
                    // width of 2 gives sqrt(2 / π) ≈ 0.80, raised to 1; without the flag it stays
                    // 2.
                    var gridSize = Math.Max(1, _preferAreaThickness ? Math.Sqrt(pen.Thickness / Math.PI) : pen.Thickness);
                    var thicknessRatio = gridSize / maxSide;
                    var drawingColor = Stroke.Brush.GetColor();
                    Color color;
                    if (drawingColor.IsTransparent())
                    {
                        color = Colors.Transparent;
                    }
                    else
                    {
                        color = SpreadSheetExtensions.GetColor(spread.SharedObjects, drawingColor);
                    }
                    if (color.A == 0)
                    {
                        // A fully transparent stroke gets zero thickness, so the grid line takes
                        // no visible width.
                        thicknessRatio = 0;
                    }

                    var thicknessHalf = gridSize;
                    // The value is the circumference for the chosen size, rounded and kept at
                    // least 4. For example, a size of 2 gives 4π ≈ 12.57, rounded to 13; a size of
                    // 1 gives 2π ≈ 6.28, rounded to 6.
                    var heightAndWidth = (int)Math.Max(4, Math.Round(thicknessHalf * 2 * Math.PI, MidpointRounding.AwayFromZero));
                    var dash = pen.DashStyle?.Dashes?.ToArray();
                    if (dash != null)
                    {
                        for (int i = 0; i < dash.Length; i++)
                        {
                            // Dash lengths are scaled into the same normalised units as the
                            // points. For example, a dash of 4 in an 800-pixel viewport becomes
                            // 0.005.
                            dash[i] /= maxSide;
                        }
                    }
                    var gridLine = new GridLine3D(shape, points, thicknessRatio, color, heightAndWidth, dash);
                    viewport3D.Children.Add(gridLine);
                }
                else
                {
                    // Surface meshes keep X and Y in pixels and only scale Z by the larger side.
                    // The viewport rectangle passed to the mesh builder gives it the pixel frame
                    // for that conversion.
                    points = model.Geometry3DPositions.Select(m => new Point3D(m.X, m.Y, m.Z / maxSide)).ToList();
                    var pathGeometry3D = new WpfPathGeometry3D(this, true, false, new Rect(new Point(), _viewport));
                    pathGeometry3D.BuildMeshGeometry3D(points, model.TriangleIndices);
                    AppendVisual3DModelToViewport(viewport3D, shape, new List<WpfPathGeometry3D> { pathGeometry3D });
                }
            }
            else if (_geometries == null)
            {
                var text = TextElement;
            }

            if (ChildCount > 0)
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    var child = this[i] as WpfVisualShape3D;
                    if (child != null)
                    {
                        child.Build3DMeshRecursive(viewport3D);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each position into the 0 to 1 range of the positions' X/Y bounding box. For
        /// example, with X from 100 to 300, a point at X = 150 gets u = 0.25.
        /// </summary>
        private PointCollection CalculateTextureCoordinates(Point3DCollection positions)
        {
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;

            foreach (var position in positions)
            {
                if (position.X < minX) minX = position.X;
                if (position.X > maxX) maxX = position.X;
                if (position.Y < minY) minY = position.Y;
                if (position.Y > maxY) maxY = position.Y;
            }

            var width = maxX - minX;
            var height = maxY - minY;

            var textureCoordinates = new PointCollection();

            foreach (var position in positions)
            {
                var u = (position.X - minX) / width;
                var v = (position.Y - minY) / height;
                textureCoordinates.Add(new Point(u, v));
            }

            return textureCoordinates;
        }

        /// <summary>
        /// Turns 2D path geometries into 3D meshes. Each geometry is flattened first, because
        /// GetPointsOfAFigure reads only line and polyline segments. Fill meshes are built for
        /// every fill mode except FillStroke. When the geometry is stroked and a pen exists, an
        /// edge mesh is also built along each figure, widened by the pen.
        /// </summary>
        private List<WpfPathGeometry3D> From2DTo3D(List<IGeometry> geometries, Viewport3D viewport3D)
        {
            var width = viewport3D.Width;
            var height = viewport3D.Height;

            var result = new List<WpfPathGeometry3D>();
            var spread = ShapesLayer.Spread;
            var pen = ShapesLayer.GetPen(spread, this, Stroke);
            var maxSide = Math.Max(_viewport.Width, _viewport.Height);
            var useXAsZ = Shape.UseXAsZ;
            for (int i = 0; i < geometries.Count; i++)
            {
                var geo = geometries[i] as WpfPathGeometry;
                var pathGeometry = geo.GetGeometry() as PathGeometry;
                pathGeometry = pathGeometry.GetFlattenedPathGeometry();
                if (geo.FillMode != GeometryFillMode.FillStroke)
                {
                    // When the first figure's fill overlaps or contains another figure, the
                    // figures form one shape with holes. All their points go into a single mesh,
                    // set 0.1 in front and built 0.2 shallower than the edge.
                    if (IsHollowPath(pathGeometry))
                    {
                        var points = new List<Point3D>();
                        points.AddRange(GetPointsOfAFigure(pathGeometry.Figures[0], (_z + .1) / maxSide, false, maxSide));
                        for (int j = 1; j < pathGeometry.Figures.Count; j++)
                        {
                            var points_2 = GetPointsOfAFigure(pathGeometry.Figures[j], (_z + .1) / maxSide, false, maxSide);
                            points.AddRange(points_2);
                        }

                        var pathGeometry3D = new WpfPathGeometry3D(this, true, false, new Rect(new Point(), _viewport));
                        pathGeometry3D.BuildMeshGeometry3D(points, null, _depth - .2);
                        result.Add(pathGeometry3D);
                    }
                    else
                    {
                        foreach (var figure in pathGeometry.Figures)
                        {
                            // With a stroke present, each fill is pushed 0.1 inward on the front
                            // and made 0.2 shallower, so it sits inside the edge band. For
                            // example, with _z = 0, a depth of 10 and an 800-pixel side, the fill
                            // starts at z = 0.000125 with depth 9.8.
                            double contourWidthX2 = geo.Stroke && pen != null ? 0.1 : 0;
                            var points = GetPointsOfAFigure(figure, (_z + contourWidthX2) / maxSide, useXAsZ, maxSide);
                            // Figures with two points or fewer enclose no area and produce no fill
                            // mesh.
                            if (points.Count > 2)
                            {
                                // In X-as-Z mode, X has already been moved into Z, so the mesh is
                                // built with zero extrusion depth.
                                double depth = useXAsZ ? 0 : _depth - contourWidthX2 * 2;
                                var pathGeometry3D = new WpfPathGeometry3D(this, true, false, new Rect(new Point(), _viewport));
                                pathGeometry3D.BuildMeshGeometry3D(points, null, depth);
                                result.Add(pathGeometry3D);
                            }
                        }
                    }
                }

                if (geo.Stroke && pen != null)
                {
                    double z = (_z) / maxSide;
                    foreach (var figure in pathGeometry.Figures)
                    {
                        var innerPoints = new List<Point3D>();
                        var outerPoints = new List<Point3D>();
                        var pathPoints = GetPointsOfAFigure(figure, z, false, maxSide);

                        for (int j = 0; j < pathPoints.Count; j++)
                        {
                            var endPoint = pathPoints[j];
                            var startPoint = GetPreviousPoint(pathPoints, j, figure.IsClosed);
                            var nextPoint = GetNextPoint(pathPoints, j, figure.IsClosed);

                            // On a closed figure, a point that equals its previous or next
                            // neighbour is skipped, because a zero-length segment has no direction
                            // to widen along.
                            if (figure.IsClosed && startPoint.HasValue && startPoint == endPoint ||
                                figure.IsClosed && nextPoint.HasValue && nextPoint == endPoint)
                            {
                                continue;
                            }

                            // A clone is changed so the pen returned by GetPen stays as it was.
                            // Flat caps make each widened segment end exactly at its endpoints,
                            // and a miter join matches the corner intersection computed in
                            // GetWidenPoints.
                            var pen0 = pen.Clone();
                            pen0.LineJoin = PenLineJoin.Miter;
                            pen0.StartLineCap = PenLineCap.Flat;
                            pen0.EndLineCap = PenLineCap.Flat;

                            GetWidenPoints(startPoint, endPoint, nextPoint, pen0, z, useXAsZ, maxSide, out Point3D outerPoint, out Point3D innerPoint);
                            outerPoints.Add(outerPoint);
                            innerPoints.Add(innerPoint);
                            startPoint = endPoint;
                        }
                        // Outer and inner point lists run in parallel, one pair per kept path
                        // point, and together they bound the stroke band extruded to the full
                        // depth.
                        var edgeGeometry = new WpfPathGeometry3D(this, false, true, new Rect(new Point(), _viewport));
                        var depth = useXAsZ ? 0 : _depth;
                        edgeGeometry.BuildMeshGeometry3D(outerPoints, innerPoints, depth);
                        result.Add(edgeGeometry);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The helper builds the camera and viewport for the stored size, perspective and preset
        /// camera. Lights are then added into the model group of its first child, which must be a
        /// ModelVisual3D for the cast to hold.
        /// </summary>
        private Viewport3D Build3DViewport()
        {
            Viewport3D viewport3D = Chart3DHelper.BuildViewport3D(_viewport.Width, _viewport.Height, _perspective, _presetCamera);
            var model = ((ModelVisual3D)viewport3D.Children[0]).Content as Model3DGroup;
            SetupLighting(model, _lightingType, _lightingDirection);
            return viewport3D;
        }

        /// <summary>
        /// On a closed path, the point before index 0 is found by walking back from the end past
        /// copies of the first point. For example, with [A, B, C, A], the walk skips the final A
        /// and returns C. Open paths have no previous point at index 0.
        /// </summary>
        private Point3D? GetPreviousPoint(List<Point3D> pathPoints, int index, bool closedPath)
        {
            if (index == 0)
            {
                if (closedPath)
                {
                    var i = pathPoints.Count - 1;
                    // The walk stops at index itself, so a path whose points are all equal returns
                    // the point itself rather than running off the list.
                    for (; pathPoints[i] == pathPoints[index] && i != index; i--)
                    {
                    }

                    return pathPoints[i];
                }

                return null;
            }

            return pathPoints[index - 1];
        }

        /// <summary>
        /// Mirrors GetPreviousPoint. On a closed path, the point after the last index is found by
        /// walking forward past copies of the last point; for example, [A, B, C, A] at index 3
        /// returns B. Open paths return null at the end.
        /// </summary>
        private Point3D? GetNextPoint(List<Point3D> pathPoints, int index, bool closedPath)
        {
            var count = pathPoints.Count;
            if (index == count - 1)
            {
                if (closedPath)
                {
                    var i = 0;
                    for (; pathPoints[i] == pathPoints[index] && i != index; i++)
                    {
                    }

                    return pathPoints[i];
                }

                return null;
            }

            return pathPoints[index + 1];
        }

        /// <summary>
        /// Only the first figure is tested against each of the others. Any result other than Empty
        /// or NotCalculated, meaning the figures intersect or one contains the other, marks the
        /// path as having holes.
        /// </summary>
        private bool IsHollowPath(PathGeometry pathGeometry)
        {
            var count = pathGeometry.Figures.Count;
            if (count > 1)
            {
                var pathGeo0 = new PathGeometry(new[] { pathGeometry.Figures[0] });
                for (int i = 1; i < count; i++)
                {
                    var pathGeo1 = new PathGeometry(new[] { pathGeometry.Figures[i] });
                    var intersect = pathGeo0.FillContainsWithDetail(pathGeo1);
                    if (intersect != IntersectionDetail.Empty && intersect != IntersectionDetail.NotCalculated)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the two corners of the stroke band at endPoint. The segments on each side are
        /// widened with the pen, and the matching long edges of the two resulting quads are
        /// intersected, which gives miter corners. When either intersection has a NaN X, both
        /// corners stay at endPoint.
        /// </summary>
        private void GetWidenPoints(Point3D? startPoint, Point3D endPoint, Point3D? nextPoint, Pen pen, double z, bool useXAsZ, double basedSize, out Point3D outerPoint, out Point3D innerPoint)
        {
            outerPoint = innerPoint = endPoint;
            if (startPoint.HasValue)
            {
                var pathGeo0 = CreateLineGeometry(startPoint.Value, endPoint);
                pathGeo0 = pathGeo0.GetWidenedPathGeometry(pen);
                // The widened line is expected to be one figure whose first polyline holds four
                // corners: points 0 and 1 lie on one long side, and points 2 and 3 on the opposite
                // side.
                var pathSeg = pathGeo0.Figures[0].Segments[0] as PolyLineSegment;
                var point0Top = new Drawing.Point(pathSeg.Points[0].X, pathSeg.Points[0].Y);
                var point0Bottom = new Drawing.Point(pathSeg.Points[1].X, pathSeg.Points[1].Y);
                var point0Bottom_2 = new Drawing.Point(pathSeg.Points[2].X, pathSeg.Points[2].Y);
                var point0Top_2 = new Drawing.Point(pathSeg.Points[3].X, pathSeg.Points[3].Y);

                if (nextPoint.HasValue)
                {
                    var pathGeo1 = CreateLineGeometry(endPoint, nextPoint.Value);
                    pathGeo1 = pathGeo1.GetWidenedPathGeometry(pen);
                    pathSeg = pathGeo1.Figures[0].Segments[0] as PolyLineSegment;
                    var point1Top = new Drawing.Point(pathSeg.Points[0].X, pathSeg.Points[0].Y);
                    var point1Bottom = new Drawing.Point(pathSeg.Points[1].X, pathSeg.Points[1].Y);
                    var point1Bottom_2 = new Drawing.Point(pathSeg.Points[2].X, pathSeg.Points[2].Y);
                    var point1Top_2 = new Drawing.Point(pathSeg.Points[3].X, pathSeg.Points[3].Y);
                    var point2Top = GeometryHelper.IntersectionVector(point0Top, point0Bottom, point1Top, point1Bottom);
                    var point2Top_2 = GeometryHelper.IntersectionVector(point0Top_2, point0Bottom_2, point1Top_2, point1Bottom_2);
                    if (!double.IsNaN(point2Top.X) && !double.IsNaN(point2Top_2.X))
                    {
                        outerPoint = new Point3D(point2Top.X, point2Top.Y, z);
                        innerPoint = new Point3D(point2Top_2.X, point2Top_2.Y, z);
                    }
                }
                else
                {
                    // At the end of an open path the band narrows to the end point itself, at
                    // depth z.
                    outerPoint = new Point3D(endPoint.X, endPoint.Y, z);
                    innerPoint = new Point3D(endPoint.X, endPoint.Y, z);
                }
            }
            else if (nextPoint.HasValue)
            {
                // At the start of an open path, points 0 and 3 of the first widened segment serve
                // as the outer and inner corners.
                var pathGeo0 = CreateLineGeometry(endPoint, nextPoint.Value);
                pathGeo0 = pathGeo0.GetWidenedPathGeometry(pen);
                var pathSeg = pathGeo0.Figures[0].Segments[0] as PolyLineSegment;
                var point0Top = new Drawing.Point(pathSeg.Points[0].X, pathSeg.Points[0].Y);
                var point0Bottom = new Drawing.Point(pathSeg.Points[1].X, pathSeg.Points[1].Y);
                var point0Bottom_2 = new Drawing.Point(pathSeg.Points[2].X, pathSeg.Points[2].Y);
                var point0Top_2 = new Drawing.Point(pathSeg.Points[3].X, pathSeg.Points[3].Y);
                outerPoint = new Point3D(point0Top.X, point0Top.Y, z);
                innerPoint = new Point3D(point0Top_2.X, point0Top_2.Y, z);
            }
            else
            {
                outerPoint = new Point3D(endPoint.X, endPoint.Y, z);
                innerPoint = new Point3D(endPoint.X, endPoint.Y, z);
            }

            // In X-as-Z mode, each corner's X is moved into Z, scaled by the larger viewport side,
            // and X is set to 0. For example, X = 400 with a side of 800 gives (0, y, 0.5).
            if (useXAsZ)
            {
                outerPoint.Z = outerPoint.X / basedSize;
                outerPoint.X = 0;
                innerPoint.Z = innerPoint.X / basedSize;
                innerPoint.X = 0;
            }
        }

        /// <summary>
        /// Wraps all models for one shape in a single ShapeVisual3D, so a ray hit on any of them
        /// can be traced back to that shape. Each mesh is rotated in place with this shape's
        /// rotation, perspective and axis flags before it is added.
        /// </summary>
        private void AppendVisual3DModelToViewport(Viewport3D viewport3D, Shape shape, List<WpfPathGeometry3D> wpfPathGeometry3Ds)
        {
            var model3D = new ShapeVisual3D(shape);
            var model3DGroup = new Model3DGroup();

            foreach (var geo in wpfPathGeometry3Ds)
            {
                var geoModels = geo.GetGeometryModel3Ds(_depth, 0, _depthColor, _contourColor);
                foreach (var gm in geoModels)
                {
                    var meshGeo = gm.Geometry as MeshGeometry3D;
                    GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateMeshGeometry(meshGeo, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective, !_rightAngelAxesAvailable);
                    model3DGroup.Children.Add(gm);
                }
            }

            model3D.Content = model3DGroup;
            viewport3D.Children.Add(model3D);
        }

        /// <summary>
        /// Adds a separate lighting visual to the viewport. ReorderGeometries calls this after
        /// clearing, so the lights end up before every model.
        /// </summary>
        private void SetupLighting(Viewport3D viewport3D, LightRigType lightRigType, LightRigDirection lightRigDirection)
        {
            ModelVisual3D lighting = new ModelVisual3D();
            Model3DGroup model3DGroup = new Model3DGroup();
            lighting.Content = model3DGroup;
            viewport3D.Children.Add(lighting);
            SetupLighting(model3DGroup, lightRigType, lightRigDirection);
        }

        /// <summary>
        /// Adds lights for the preset rig into the given group. ThreePt and TwoPt lights turn with
        /// the shape's 3D rotation. Balanced and Chilly use fixed directions, and direction is
        /// consulted only for Chilly. Rig types not listed here add no lights.
        /// </summary>
        private void SetupLighting(Model3DGroup model3DGroup, LightRigType lightRigType, LightRigDirection lightRigDirection)
        {
            switch (lightRigType)
            {
                case LightRigType.ThreePt:
                    {
                        var normal1 = new Vector3D(-0.5, 0.5, 1);
                        normal1 = GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateVector3D(normal1, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective);
                        var directionalLight1 = new DirectionalLight(Colors.White, normal1);
                        var normal2 = new Vector3D(0.5, 0.5, 1);
                        normal2 = GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateVector3D(normal2, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective);
                        var directionalLight2 = new DirectionalLight(Colors.LightGray, normal2);
                        var normal3 = new Vector3D(0.0, 0.5, -1);
                        normal3 = GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateVector3D(normal3, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective);
                        var directionalLight3 = new DirectionalLight(Colors.Gray, normal3);
                        model3DGroup.Children.Add(directionalLight1);
                        model3DGroup.Children.Add(directionalLight2);
                        model3DGroup.Children.Add(directionalLight3);
                    }
                    break;
                case LightRigType.Balanced:
                    {
                        var ambientLight1 = new AmbientLight(Colors.Gray);
                        var normal1 = new Vector3D(-1, 0.5, 0.5);
                        var directionalLight1 = new DirectionalLight(Color.FromArgb(255, 196, 196, 196), normal1);
                        model3DGroup.Children.Add(ambientLight1);
                        model3DGroup.Children.Add(directionalLight1);
                    }
                    break;
                case LightRigType.TwoPt:
                    {
                        var ambientLight = new AmbientLight(Colors.Gray);
                        var normal0 = new Vector3D(0, 0, 1);
                        normal0 = GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateVector3D(normal0, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective);
                        var directionalLight0 = new DirectionalLight(Colors.LightGray, normal0);
                        var normal1 = new Vector3D(0, 0, -1);
                        normal1 = GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateVector3D(normal1, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective);
                        var directionalLight1 = new DirectionalLight(Colors.LightGray, normal1);
                        var normal2 = new Vector3D(0.0, 1, 0.5);
                        normal2 = GrapeCity.Spreadsheet.Charts.Chart3DHelper.RotateVector3D(normal2, ThreeDRotation.X, ThreeDRotation.Y, !_rightAngleAxes, _perspective);
                        var directionalLight2 = new DirectionalLight(Color.FromRgb(30, 30, 30), normal2);
                        model3DGroup.Children.Add(ambientLight);
                        model3DGroup.Children.Add(directionalLight0);
                        model3DGroup.Children.Add(directionalLight1);
                        model3DGroup.Children.Add(directionalLight2);
                    }
                    break;
                case LightRigType.Chilly:
                    {
                        var ambientLight1 = new AmbientLight(Colors.Gray);
                        var normal0 = new Vector3D(0, 0, 1);
                        // Only the TopLeft direction changes the Chilly light. Every other
                        // direction keeps the light along +Z.
                        if (lightRigDirection == LightRigDirection.TopLeft)
                        {
                            normal0 = new Vector3D(0.0, 1, 0.5);
                        }
                        var directionalLight0 = new DirectionalLight(Colors.White, normal0);
                        model3DGroup.Children.Add(ambientLight1);
                        model3DGroup.Children.Add(directionalLight0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Projects both points onto the XY plane, dropping Z, and joins them with one stroked line
        /// segment. The result is suitable for widening with a pen.
        /// </summary>
        private PathGeometry CreateLineGeometry(Point3D startPoint, Point3D endPoint)
        {
            var pathGeo = new PathGeometry();
            var fig = new PathFigure();
            fig.StartPoint = new Point(startPoint.X, startPoint.Y);
            LineSegment seg = new LineSegment(new Point(endPoint.X, endPoint.Y), true);
            fig.Segments.Add(seg);
            pathGeo.Figures.Add(fig);
            return pathGeo;
        }

        /// <summary>
        /// Collects the start point and then every point of the figure's line and polyline
        /// segments; other segment types are passed over. In X-as-Z mode each later point's X is
        /// scaled into Z and X is set to 0, but the start point keeps its X and takes z. For
        /// example, (400, 50) with a base size of 800 becomes (0, 50, 0.5).
        /// </summary>
        private List<Point3D> GetPointsOfAFigure(PathFigure figure, double z, bool useXAsZ, double baseSize)
        {
            var points = new List<Point3D>();
            points.Add(new Point3D(figure.StartPoint.X, figure.StartPoint.Y, z));
            var count = figure.Segments.Count;
            if (useXAsZ)
            {
                for (int i = 0; i < count; i++)
                {
                    var segment = figure.Segments[i];
                    var polyLineSeg = segment as PolyLineSegment;
                    if (polyLineSeg != null)
                    {
                        var count2 = polyLineSeg.Points.Count;
                        for (int j = 0; j < count2; j++)
                        {
                            points.Add(new Point3D(0, polyLineSeg.Points[j].Y, polyLineSeg.Points[j].X / baseSize));
                        }
                    }
                    else
                    {
                        var lineSeg = segment as LineSegment;
                        if (lineSeg != null)
                        {
                            points.Add(new Point3D(0, lineSeg.Point.Y, lineSeg.Point.X / baseSize));
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    var segment = figure.Segments[i];
                    var polyLineSeg = segment as PolyLineSegment;
                    if (polyLineSeg != null)
                    {
                        var count2 = polyLineSeg.Points.Count;
                        for (int j = 0; j < count2; j++)
                        {
                            points.Add(new Point3D(polyLineSeg.Points[j].X, polyLineSeg.Points[j].Y, z));
                        }
                    }
                    else
                    {
                        var lineSeg = segment as LineSegment;
                        if (lineSeg != null)
                        {
                            points.Add(new Point3D(lineSeg.Point.X, lineSeg.Point.Y, z));
                        }
                    }
                }
            }
            return points;
        }
    }
}
