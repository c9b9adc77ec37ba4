/*
 * Turns a 2D shape outline, given in pixel coordinates, into WPF 3D meshes for an extruded shape:
 * a front face, plus a back face and side walls when there is depth, and optional box-shaped
 * contour edges. A caller first runs one of the BuildMeshGeometry3D overloads, which converts
 * points to viewport-relative units through ToRelative and fills the mesh fields. Then
 * GetGeometryModel3Ds builds the edge boxes and wraps each mesh in a GeometryModel3D, choosing
 * materials from the shape's fill or stroke brush and its preset material. The two steps share
 * state only through the mesh fields, so the model list stays empty until a build has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using GrapeCity.Spreadsheet.Drawing;
using WpfGeometry = System.Windows.Media.Geometry;
using WpfGeometry3D = System.Windows.Media.Media3D.Geometry3D;
using WpfColor = System.Windows.Media.Color;
using WpfShape = System.Windows.Shapes.Shape;
using WpfPoint = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    internal sealed class WpfPathGeometry3D : WpfPathGeometryBase
    {
#nullable disable
        /// <summary>
        /// Front-face mesh in relative units; when depth is positive, the second half of its
        /// positions and triangles forms the back face.
        /// </summary>
        private MeshGeometry3D _frondGeometry;

        /// <summary>
        /// Side-wall mesh; only the outline overload of BuildMeshGeometry3D sets it, and only when
        /// depth is positive.
        /// </summary>
        private MeshGeometry3D _sidesGeometry;

        private WpfVisualShape3D _visualShape;

        /// <summary>
        /// Brush for the front face, and the colour source for the preset materials.
        /// </summary>
        private Brush _fillBrush;

        /// <summary>
        /// Viewport whose size sets the centre and scale used by ToRelative, and by the depth,
        /// edge-thickness and texture scaling.
        /// </summary>
        private Rect _viewport;

        internal WpfPathGeometry3D(WpfVisualShape3D visualShape, bool fill, bool stroke, Rect viewport)
        {
            var sheet = visualShape.ShapesLayer.Spread;
            _visualShape = visualShape;
            _viewport = viewport;
            // Fill takes precedence over stroke; with neither, the brush stays null.
            if (fill)
            {
                _fillBrush = ShapesLayer.GetBrush(sheet, visualShape, visualShape.PaintedFill);
            }
            else if(stroke)
            {
                _fillBrush = ShapesLayer.GetPen(sheet, visualShape, visualShape.Stroke)?.Brush;
            }
        }

        internal MeshGeometry3D MeshGeometry3D => _frondGeometry;

        /// <summary>
        /// Uses a triangulation supplied by the caller. Positions are converted in order, and with
        /// null indices every three consecutive points form one triangle; for example, six points
        /// give 0-1-2 and 3-4-5. Only the front mesh is replaced, and no sides or back are made.
        /// </summary>
        internal void BuildMeshGeometry3D(List<Point3D> points, int[] triangleIndices)
        {
            _frondGeometry = new();
            var viewport = _viewport.Size;
            for (int i = 0; i < points.Count; i++)
            {

                var point3d = points[i];
                ToRelative(ref point3d, viewport);

                _frondGeometry.Positions.Add(point3d);
            }

            if (triangleIndices == null)
            {
                for (int i = 0; i < points.Count; i += 3)
                {
                    _frondGeometry.TriangleIndices.Add(i);
                    _frondGeometry.TriangleIndices.Add(i + 1);
                    _frondGeometry.TriangleIndices.Add(i + 2);
                }
            }
            else
            {
                _frondGeometry.TriangleIndices = new Int32Collection(triangleIndices);
            }
        }

        /// <summary>
        /// Triangulates an outline itself. With innerPoints it builds a ring between the outlines
        /// by pairing outer[i] with inner[i], so the inner list needs at least as many points as
        /// the outer list; otherwise it fills the outer polygon. A positive depth then adds a back
        /// face and side walls, with depth divided by the same larger viewport side as X and Y.
        /// </summary>
        internal void BuildMeshGeometry3D(List<Point3D> outerPoints, List<Point3D> innerPoints, double depth)
        {
            _frondGeometry = new();
            var viewport = _viewport.Size;
            double size = Math.Max(viewport.Width, viewport.Height);
            if (innerPoints != null)
            {
                for (int i = 0; i < outerPoints.Count; i++)
                {
                    var point3d = outerPoints[i];
                    ToRelative(ref point3d, viewport);
                    _frondGeometry.Positions.Add(point3d);

                }

                for (int i = 0; i < innerPoints.Count; i++)
                {
                    var point3d = innerPoints[i];

                    ToRelative(ref point3d, viewport);
                    _frondGeometry.Positions.Add(point3d);
                }

                // Outer points hold indices 0..points-1 and inner points start at points, so each
                // step joins outer i, inner i and their successors as a quad of two triangles.
                int points = outerPoints.Count;
                for (int i = 0; i < points; i++)
                {
                    // The last quad wraps to outer 0 and inner 0, which sits at index points.
                    if (i == (points -1))
                    {
                        var triangle = new Vector3D(i, i + points, 0);
                        AddTrianglesToGeometry(_frondGeometry, triangle);
                        triangle = new Vector3D(i + points, points, 0);
                        AddTrianglesToGeometry(_frondGeometry, triangle);
                    }
                    else
                    {
                        var triangle = new Vector3D(i, i + points, i + 1);
                        AddTrianglesToGeometry(_frondGeometry, triangle);
                        triangle = new Vector3D(i + points, i + points + 1, i + 1);
                        AddTrianglesToGeometry(_frondGeometry, triangle);
                    }
                }
            }
            else
            {
                // Adds the outline in zig-zag order from both ends, so consecutive index triples
                // form a strip across the polygon. With five points the order is p0, p4, p1, p3,
                // p2, giving triangles p0-p4-p1, p4-p3-p1 and p1-p3-p2.
                int end = outerPoints.Count / 2;
                int iterator = outerPoints.Count - 1;
                for (int i = 0; i <= end; i++)
                {
                    var point3d = outerPoints[i];
                    ToRelative(ref point3d, viewport);
                    _frondGeometry.Positions.Add(point3d);
                    if (iterator > end)
                    {
                        point3d = outerPoints[iterator];
                        ToRelative(ref point3d, viewport);
                        _frondGeometry.Positions.Add(point3d);
                        iterator--;
                    }
                }

                if (outerPoints.Count <= 3)
                {
                    var triangle = new Vector3D(0, 1, 2);
                    AddTrianglesToGeometry(_frondGeometry, triangle);
                }
                else
                {
                    // Each even step adds triangle i, i+1, i+2 and, when a fourth index exists,
                    // triangle i+1, i+3, i+2 to complete the quad.
                    for (int i = 0; i <= outerPoints.Count - 3; i += 2)
                    {
                        var triangle = new Vector3D(i, i + 1, i + 2);
                        AddTrianglesToGeometry(_frondGeometry, triangle);
                        if (i + 3 < outerPoints.Count)
                        {
                            triangle = new Vector3D(i + 1, i + 3, i + 2);
                            AddTrianglesToGeometry(_frondGeometry, triangle);
                        }
                    }
                }
            }

            if (depth > 0)
            {
                // count is read before appending, so only front vertices are copied; the copy of
                // vertex k sits at k+count, pushed depth/size along Z.
                int count = _frondGeometry.Positions.Count;
                for (int i = 0; i < count; i++)
                {
                    var point3d = _frondGeometry.Positions[i];
                    point3d.Z = point3d.Z + depth / size;
                    _frondGeometry.Positions.Add(point3d);
                }

                int indicesCount = _frondGeometry.TriangleIndices.Count;
                for (int i = 0; i < indicesCount; i += 3)
                {
                    var i1 = _frondGeometry.TriangleIndices[i];
                    var i2 = _frondGeometry.TriangleIndices[i + 1];
                    var i3 = _frondGeometry.TriangleIndices[i + 2];

                    _frondGeometry.TriangleIndices.Add(i1 + count);
                    // Back triangles reuse the front indices shifted by count, with the last two
                    // swapped; this reverses the winding so the back face points the opposite way.
                    _frondGeometry.TriangleIndices.Add(i3 + count);
                    _frondGeometry.TriangleIndices.Add(i2 + count);
                }

                // By default the walls follow the outer outline in its given order, converted to
                // relative units.
                var sidesPoints = new Point3DCollection();
                for (int i = 0; i < outerPoints.Count; i++)
                {
                    var point3d = outerPoints[i];
                    ToRelative(ref point3d, viewport);
                    sidesPoints.Add(point3d);
                }

                if (innerPoints != null)
                {
                    var outerSize = GetBounds(outerPoints);
                    var innerSize = GetBounds(innerPoints);
                    // The walls follow the inner outline instead when its bounds exceed the outer
                    // outline's in width or height.
                    if (outerSize.Width < innerSize.Width ||
                        outerSize.Height < innerSize.Height)
                    {
                        sidesPoints.Clear();
                        for (int i = 0; i < innerPoints.Count; i++)
                        {
                            var point3d = innerPoints[i];
                            ToRelative(ref point3d, viewport);
                            sidesPoints.Add(point3d);
                        }
                    }
                }
                _sidesGeometry = new MeshGeometry3D();
                _sidesGeometry.Positions = sidesPoints;

                // pointsCount is fixed before the depth copies are appended, so the loops below
                // cover only the original ring: vertex i at the front and i+pointsCount at the
                // back.
                var pointsCount = sidesPoints.Count;

                for (int i = 0; i < pointsCount; i++)
                {
                    var point3d = sidesPoints[i];
                    point3d.Z = point3d.Z + depth / size;
                    _sidesGeometry.Positions.Add(point3d);
                }

                for (int i = 0; i < pointsCount; i++)
                {
                    int p1, p2, p3, p4;
                    // The last wall quad wraps to vertex 0 and its back copy at pointsCount.
                    if (i == (pointsCount - 1))
                    {
                        p1 = i;
                        p2 = 0;
                        p3 = i + pointsCount;
                        p4 = pointsCount;
                    }
                    else
                    {
                        p1 = i;
                        p2 = i + 1;
                        p3 = i + pointsCount;
                        p4 = i + pointsCount + 1;
                    }

                    var triangle = new Vector3D(p1, p2, p3);
                    AddTrianglesToGeometry(_sidesGeometry, triangle);
                    triangle = new Vector3D(p3, p2, p4);
                    AddTrianglesToGeometry(_sidesGeometry, triangle);
                }
            }
        }

        /// <summary>
        /// Axis-aligned X/Y bounds of raw, unconverted points, ignoring Z. For an empty list the
        /// maximum stays below the minimum, and the Rect constructor rejects the negative width
        /// with an ArgumentException.
        /// </summary>
        internal static Rect GetBounds(List<Point3D> points)
        {
            double minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;

            for (int i = 0; i < points.Count; i++)
            {
                minX = Math.Min(minX, points[i].X);
                maxX = Math.Max(maxX, points[i].X);
                minY = Math.Min(minY, points[i].Y);
                maxY = Math.Max(maxY, points[i].Y);
            }
            var size = new Rect(minX, minY, maxX - minX, maxY - minY);
            return size;
        }

        /// <summary>
        /// Returns models in this order: the front face (with its back part), one box per contour
        /// edge, then the side walls. depth tells the edge builder whether half the front positions
        /// are back copies; contourWidth is in pixels, and a value of 0 or less gives no edges.
        /// </summary>
        internal List<GeometryModel3D> GetGeometryModel3Ds(double depth, double contourWidth, WpfColor depthColor, WpfColor contourColor)
        {
            List<GeometryModel3D> list = new();
            if (_frondGeometry != null)
            {
                GenerateSidesAndEdges(_frondGeometry, depth, contourWidth, out var edgeGeometries);

                var materialF = new DiffuseMaterial { Brush = _fillBrush };

                // Gradient and drawing brushes need texture coordinates; (x+0.5)·maxSide undoes
                // ToRelative's centring and scaling along the larger viewport side. Example: on a
                // 200×100 viewport, pixel x 150 becomes relative 0.25, and u = 0.75·200 = 150. v
                // uses the same formula.
                if (_fillBrush is GradientBrush || _fillBrush is DrawingBrush)
                {
                    var textureCoordinates = new PointCollection();
                    foreach (var position in _frondGeometry.Positions)
                    {
                        double u = (position.X + 0.5) * Math.Max(_viewport.Height, _viewport.Width);
                        double v = (position.Y + 0.5) * Math.Max(_viewport.Height, _viewport.Width);

                        textureCoordinates.Add(new System.Windows.Point(u, v));
                    }
                    _frondGeometry.TextureCoordinates = textureCoordinates;
                }

                var triangleOutNormals = new Vector3D[_frondGeometry.Positions.Count];
                var triangles = _frondGeometry.TriangleIndices.ToArray();
                for (int i = 0; i < triangles.Length; i = i + 3)
                {
                    var ti1 = triangles[i];
                    var ti2 = triangles[i + 1];
                    var ti3 = triangles[i + 2];

                    var p1 = _frondGeometry.Positions[ti1];
                    var p2 = _frondGeometry.Positions[ti2];
                    var p3 = _frondGeometry.Positions[ti3];
                    var u = p2 - p1;
                    var v = p3 - p1;
                    var outNormal = Vector3D.CrossProduct(u, v);
                    outNormal.Normalize();
                    triangleOutNormals[ti1] += outNormal;
                    triangleOutNormals[ti2] += outNormal;
                    triangleOutNormals[ti3] += outNormal;
                }

                for (int i = 0; i < triangleOutNormals.Length; i++)
                {
                    triangleOutNormals[i].Normalize();
                }


                Material material = materialF;

                // Preset materials apply only to a solid colour brush; any other brush keeps the
                // plain diffuse material.
                switch (_visualShape._presetMaterial)
                {
                    case PresetMaterial.PlasticSurface:
                        {
                            var mg = new MaterialGroup();
                            if ((_fillBrush as SolidColorBrush) is { } paintedBrush)
                            {
                                var paintedColor = paintedBrush.Color;
                                // The plastic preset adds a specular highlight at 75% of each
                                // channel, so R 200 becomes 150, with specular power 50.
                                var specularBrushColor = Color.FromRgb((byte)Math.Min(paintedColor.R * 0.75, 255), (byte)Math.Min(paintedColor.G * 0.75, 255),
                                    (byte)Math.Min(paintedColor.B * 0.75, 255));
                                var specularMaterial = new SpecularMaterial(new SolidColorBrush(specularBrushColor), 50);
                                mg.Children.Add(materialF);
                                mg.Children.Add(specularMaterial);
                                material = mg;
                            }
                            break;
                        }
                    case PresetMaterial.BrightRoom:
                        {
                            var mg = new MaterialGroup();
                            if ((_fillBrush as SolidColorBrush) is { } paintedBrush)
                            {
                                var paintedColor = paintedBrush.Color;
                                // The bright-room preset replaces the diffuse layer with one at
                                // alpha (byte)(0.25·255) = 63, under a full-alpha specular of the
                                // same colour.
                                var diffuseMaterial = new DiffuseMaterial(
                                    new SolidColorBrush(Color.FromArgb((byte)(0.25 * 255), paintedColor.R, paintedColor.G, paintedColor.B)));
                                var specularMaterial = new SpecularMaterial(
                                    new SolidColorBrush(Color.FromArgb((byte)255, paintedColor.R, paintedColor.G, paintedColor.B)), 50);

                                mg.Children.Add(diffuseMaterial);
                                mg.Children.Add(specularMaterial);
                                material = mg;
                            }
                            break;
                        }
                    default:
                        break;
                }

                GeometryModel3D model3D = new GeometryModel3D(_frondGeometry, material);
                // The back material is set only on request; without it, back-facing triangles are
                // not drawn.
                if (_visualShape._useBackMaterial)
                {
                    model3D.BackMaterial = material;
                }
                list.Add(model3D);

                // add edges
                if (edgeGeometries is not null)
                {
                    // All edge boxes share one diffuse material in the contour colour.
                    materialF = new DiffuseMaterial { Brush = new SolidColorBrush(contourColor) };
                    foreach (var emg in edgeGeometries)
                    {
                        GeometryModel3D edgeModel = new GeometryModel3D(emg, materialF);
                        list.Add(edgeModel);
                    }
                }
            }

            // add sides
            if (_sidesGeometry != null)
            {
                // Side walls use the depth colour and follow the same back-material rule as the
                // front.
                var frontMaterial = new DiffuseMaterial { Brush = new SolidColorBrush(depthColor) };
                var model = new GeometryModel3D(_sidesGeometry, frontMaterial);
                if (_visualShape._useBackMaterial)
                {
                    model.BackMaterial = frontMaterial;
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// Converts a pixel point to relative units: it adds the shape's offset, moves the origin
        /// to the viewport centre, and divides X and Y by the larger viewport side, leaving Z
        /// unchanged. Example: on a 200×100 viewport with zero offset, (150, 50) becomes (0.25, 0),
        /// and X and Y span about -0.5 to 0.5 along the larger side.
        /// </summary>
        private void ToRelative(ref Point3D point, Size viewport)
        {
            var shape = _visualShape;
            point.Offset(shape._offset.X, shape._offset.Y, 0);
            WpfPoint middle = new WpfPoint(viewport.Width / 2, viewport.Height / 2);
            double size = Math.Max(viewport.Width, viewport.Height);
            point = new Point3D((point.X - middle.X) / size, (point.Y - middle.Y) / size, point.Z);
        }

        private MeshGeometry3D GenerateEdgeGeometries(Point3D point1, Point3D point2, double thickness)
        {
            // Builds a box of square cross-section, with side equal to thickness, around segment
            // point1–point2 in relative units; thickness arrives in pixels and is scaled by the
            // larger viewport side.
            var viewport = _viewport.Size;
            double size = Math.Max(viewport.Width, viewport.Height);
            thickness = thickness / size;
            double radius = thickness / 2;
            MeshGeometry3D meshGeometry = new();
            // creating cube known as 3D rectangle in Excel
            double k = Math.Abs(point1.X - point2.X) / (Math.Abs(point1.Y - point2.Y));
            double ak = Math.Atan(k);
            var x = radius * Math.Cos(ak);
            var y = radius * Math.Sin(ak);
            Point3D p1, p2, p3, p4;
            // The sign pattern keeps the offset perpendicular: when X rises as Y falls along the
            // segment, (x, y) is the normal; when both rise or both fall, (x, -y) is.
            if ((point1.X <= point2.X && point1.Y >= point2.Y) || (point2.X <= point1.X && point2.Y >= point1.Y))
            {
                // Raising both ends by the radius and later lowering the copies by the full
                // thickness centres the box on the segment's original Z.
                point1.Z += radius;
                point2.Z += radius;

                p1 = point1;
                p1.Offset(-x, -y, 0);
                p2 = point1;
                p2.Offset(x, y, 0);
                p3 = point2;
                p3.Offset(x, y, 0);
                p4 = point2;
                p4.Offset(-x, -y, 0);
            }
            else
            {
                point1.Z += radius;
                point2.Z += radius;

                p1 = point1;
                p1.Offset(-x, y, 0);
                p2 = point1;
                p2.Offset(x, -y, 0);
                p3 = point2;
                p3.Offset(x, -y, 0);
                p4 = point2;
                p4.Offset(-x, y, 0);
            }

            meshGeometry.Positions.Add(p1);
            meshGeometry.Positions.Add(p2);
            meshGeometry.Positions.Add(p3);
            meshGeometry.Positions.Add(p4);

            p1.Z -= thickness;
            p2.Z -= thickness;
            p3.Z -= thickness;
            p4.Z -= thickness;

            meshGeometry.Positions.Add(p1);
            meshGeometry.Positions.Add(p2);
            meshGeometry.Positions.Add(p3);
            meshGeometry.Positions.Add(p4);

            var count = 4;

            // Top cap as the fan 0-1-2 and 0-2-3; the next loop builds the bottom cap from the
            // copies at 4–7 with the same winding.
            for (int i = 1; i < (count - 1); i++)
            {
                var triangle = new Vector3D(0, i, (i + 1));
                AddTrianglesToGeometry(meshGeometry, triangle);
            }

            for (int i = 1; i < count - 1; i++)
            {
                var triangle = new Vector3D(count, (i + count), (i + 1 + count));
                AddTrianglesToGeometry(meshGeometry, triangle);
            }

            // Four side quads join each top corner to its bottom copy, and the last one wraps back
            // to corner 0.
            for (var i = 0; i < count; i++)
            {
                if (i == (count - 1))
                {
                    var triangle = new Vector3D(i, i + count, 0);
                    AddTrianglesToGeometry(meshGeometry, triangle);
                    triangle = new Vector3D(0, i + count, count);
                    AddTrianglesToGeometry(meshGeometry, triangle);
                }
                else
                {
                    var triangle = new Vector3D(i, (i + count), (i + 1));
                    AddTrianglesToGeometry(meshGeometry, triangle);
                    triangle = new Vector3D((i + 1), (i + count), (i + count + 1));
                    AddTrianglesToGeometry(meshGeometry, triangle);
                }
            }

            return meshGeometry;
        }

        /// <summary>
        /// Produces only contour edge boxes, one per consecutive pair of front positions in stored
        /// order, with the last position joined back to the first. When depth is positive the
        /// second half of the positions are back copies, so only the first half is walked. With
        /// edgeThickness of 0 or less, the output stays null.
        /// </summary>
        private void GenerateSidesAndEdges(MeshGeometry3D meshGeometry, double depth, double edgeThickness, out MeshGeometry3D[] edgeGeometries)
        {
            edgeGeometries = null;
            int count = meshGeometry.Positions.Count;
            if (depth > 0)
            {
                count = meshGeometry.Positions.Count / 2;
            }

            if (edgeThickness > 0)
            {
                edgeGeometries = new MeshGeometry3D[0];
                for (int i = 0; i < count; i++)
                {
                    var p1 = meshGeometry.Positions[i];
                    var p2 = i == count - 1 ? meshGeometry.Positions[0] : meshGeometry.Positions[i + 1];
                    var emLen = edgeGeometries.Length;
                    // The array grows by one slot per edge, so n walked positions give n boxes.
                    Array.Resize(ref edgeGeometries, emLen + 1);
                    edgeGeometries[emLen] = GenerateEdgeGeometries(p1, p2, edgeThickness);
                }
            }
        }

        /// <summary>
        /// Reads a Vector3D as three vertex indices, casting each component to int; whole-number
        /// components convert exactly.
        /// </summary>
        private void AddTrianglesToGeometry(MeshGeometry3D meshGeometry3D, Vector3D vector3D)
        {
            meshGeometry3D.TriangleIndices.Add((int)vector3D.X);
            meshGeometry3D.TriangleIndices.Add((int)vector3D.Y);
            meshGeometry3D.TriangleIndices.Add((int)vector3D.Z);
        }
    }
}
