/*
 * Builds a WPF 3D visual for grid lines: each pair of input points becomes a tube, optionally
 * split into dashes, with an outward cone at each end. The constructor passes the points to
 * CreateLineVisual3D. That method collects every tube into one shared MeshGeometry3D through
 * AddCylinderToMesh and AddPyramid, freezes it, and wraps it in a model coloured by an emissive
 * material, so lights do not change the line's colour. GenerateDashedLine is a standalone static
 * helper that turns one span into its visible dash spans.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using WpfColor = System.Windows.Media.Color;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfSolidColorBrush = System.Windows.Media.SolidColorBrush;
using GrapeCity.Spreadsheet.Drawing;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes;

[DebuggerDisplay("{Shape}")]
internal class GridLine3D : ModelVisual3D
{
#nullable disable
    internal GridLine3D(Shape shape, List<Point3D> points, double thickness, WpfColor color, int segmentCount, double[] dashArray)
    {
        Shape = shape;
        // The thickness is a diameter; the mesh builders work with half of it as the radius.
        Content = CreateLineVisual3D(points, thickness / 2, color, segmentCount, dashArray);
    }

    /// <summary>
    /// The drawing shape this visual stands for; the DebuggerDisplay attribute also shows it.
    /// </summary>
    internal Shape Shape { get; set; }

    private GeometryModel3D CreateLineVisual3D(List<Point3D> points, double radius, WpfColor color, int segmentCount, double[] dashArray)
    {
        var mesh = new MeshGeometry3D();

        // Points are read as independent pairs (0–1, 2–3, …), not as a polyline, so an odd count
        // leaves the last point unused. Example: five points give two tubes, p0–p1 and p2–p3.
        for (var i = 0; i < points.Count - 1; i += 2)
        {
            var p1 = points[i];
            var p2 = points[i + 1];

            // A non-empty dash array splits the pair into dash spans; a null or empty array draws
            // the whole span as one tube.
            if (dashArray is { Length: > 0 })
            {
                var segments = GenerateDashedLine(p1, p2, dashArray);
                if (segments.Count > 0)
                {
                    foreach (var segment in segments)
                    {
                        AddCylinderToMesh(mesh, segment.start, segment.end, radius, segmentCount);
                    }
                }
            }
            else
            {
                AddCylinderToMesh(mesh, points[i], points[i + 1], radius, segmentCount);
            }
        }

        // Freezing makes the mesh read-only, so nothing can change it once the model is built.
        mesh.Freeze();
        var visual = new GeometryModel3D
        {
            Geometry = mesh
        };

        var materialGroup = new MaterialGroup();
        // The diffuse layer is black, so lighting adds nothing to the surface; the emissive brush
        // added below supplies the visible colour evenly on every side of the tube.
        materialGroup.Children.Add(new DiffuseMaterial(WpfBrushes.Black));

        //  There are several bad implementation, so we set the opacity to 255.
        if (color.A != 255)
        {
            // Color is a struct, so forcing full alpha changes only this local copy; a
            // half-transparent red (A 128) still draws as opaque red.
            color.A = 255;
        }

        materialGroup.Children.Add(new EmissiveMaterial(new WpfSolidColorBrush(color)));

        materialGroup.Freeze();

        visual.Material = materialGroup;
        // Back faces get the same material, so a tube looks the same whichever side of its
        // triangles faces the camera.
        visual.BackMaterial = materialGroup;

        return visual;
    }

    /// <summary>
    /// Builds a ring of segmentCount vertex pairs around the Z axis, spanning height 0 to the span
    /// length, then rotates it onto the p1→p2 direction and moves it to p1. Vertices are
    /// interleaved: baseIndex+2k is the bottom of ring step k and baseIndex+2k+1 is its top. Each
    /// call appends 2·segmentCount tube vertices plus segmentCount+1 per end cone; for example,
    /// segmentCount 8 adds 16+9+9 = 34 positions.
    /// </summary>
    private void AddCylinderToMesh(MeshGeometry3D mesh, Point3D p1, Point3D p2, double radius, int segmentCount)
    {
        // Cylinder center line from p1 to p2
        var direction = p2 - p1;
        double height = direction.Length;
        direction.Normalize();

        // Create an orthogonal frame from direction
        var up = new Vector3D(0, 0, 1);
        // Crossing Z with the direction gives the axis that turns Z onto the direction, by the
        // angle between them in degrees, as AxisAngleRotation3D expects.
        var axis = Vector3D.CrossProduct(up, direction);
        double angle = Vector3D.AngleBetween(up, direction);
        // When the direction is parallel to Z the cross product vanishes and the angle is 0 or
        // 180; a half turn about X maps +Z onto -Z, so X serves as the axis.
        if (axis.Length == 0)
            axis = new Vector3D(1, 0, 0); // Prevent rotation axis of zero length

        var rotation = new RotateTransform3D(new AxisAngleRotation3D(axis, angle));

        int baseIndex = mesh.Positions.Count;
        int count = segmentCount;

        for (int i = 0; i < count; i++)
        {
            double theta = 2 * Math.PI * i / count;
            double x = radius * Math.Cos(theta);
            double y = radius * Math.Sin(theta);

            var offsetBottom = new Point3D(x, y, 0);
            var offsetTop = new Point3D(x, y, height);

            // Apply rotation
            offsetBottom = rotation.Transform(offsetBottom) + (Vector3D)p1;
            offsetTop = rotation.Transform(offsetTop) + (Vector3D)p1;

            mesh.Positions.Add(offsetBottom);
            mesh.Positions.Add(offsetTop);

            // Each step after the first closes a quad between ring steps i-1 and i with two
            // triangles.
            if (i > 0)
            {
                int i0 = baseIndex + (i - 1) * 2;
                int i1 = baseIndex + i * 2;
                int i2 = i0 + 1;
                int i3 = i1 + 1;

                mesh.TriangleIndices.Add(i0);
                mesh.TriangleIndices.Add(i1);
                mesh.TriangleIndices.Add(i2);

                mesh.TriangleIndices.Add(i2);
                mesh.TriangleIndices.Add(i1);
                mesh.TriangleIndices.Add(i3);
            }
        }

        // Close the circle
        {
            // The loop never joins the last step back to step 0, so this quad closes the seam with
            // the same two-triangle pattern.
            int i0 = baseIndex;
            int i1 = baseIndex + (count - 1) * 2;
            int i2 = i0 + 1;
            int i3 = i1 + 1;

            mesh.TriangleIndices.Add(i1);
            mesh.TriangleIndices.Add(i0);
            mesh.TriangleIndices.Add(i3);

            mesh.TriangleIndices.Add(i3);
            mesh.TriangleIndices.Add(i0);
            mesh.TriangleIndices.Add(i2);
        }

        // Cones with height equal to the radius cap both ends, each pointing away from the tube.
        AddPyramid(mesh, p1, -direction, radius, count);

        AddPyramid(mesh, p2, direction, radius, count);
    }

    /// <summary>
    /// パスの始点と終点に半球を配置する
    /// </summary>
    private void AddHemisphere(MeshGeometry3D mesh, Point3D center, Vector3D direction, double radius, int segments)
    {
        // Vertices form a grid of segments/2+1 latitude rows by segments+1 longitude columns; the
        // last column repeats angle 0, so each row's quads need no wraparound index.
        int index = mesh.Positions.Count;

        // Create local coordinate system aligned with direction
        var up = new Vector3D(0, 1, 0);
        var right = Vector3D.CrossProduct(direction, up);

        if (right.LengthSquared < 1e-6) // Degenerate case
        {
            up = new Vector3D(1, 0, 0);
            right = Vector3D.CrossProduct(direction, up);
        }

        right.Normalize();
        up = Vector3D.CrossProduct(direction, right);
        up.Normalize();

        for (int lat = 0; lat <= segments / 2; lat++)
        {
            // Integer division of segments sets the row step, and theta runs from 0 on the first
            // row to π on the last; segments 8 gives rows at 0, π/4, π/2, 3π/4 and π.
            double theta = Math.PI * lat / (segments / 2);
            double sinTheta = Math.Sin(theta);
            double cosTheta = Math.Cos(theta);

            for (int lon = 0; lon <= segments; lon++)
            {
                double phi = 2 * Math.PI * lon / segments;
                double sinPhi = Math.Sin(phi);
                double cosPhi = Math.Cos(phi);

                // Compute x, y, z in local space
                double x = sinTheta * cosPhi;
                double y = sinTheta * sinPhi;

                // Create vertex position in direction-aligned coordinate system
                Point3D vertex = center + radius * (x * right + cosTheta * direction + y * up);

                mesh.Positions.Add(vertex);

                // Add triangle indices
                if (lat > 0 && lon > 0)
                {
                    // i0 and i3 lie on the previous row and i1 and i2 on this row; the row stride
                    // is segments+1 because of the repeated seam column.
                    int i0 = index + (lat - 1) * (segments + 1) + (lon - 1);
                    int i1 = index + lat * (segments + 1) + (lon - 1);
                    int i2 = index + lat * (segments + 1) + lon;
                    int i3 = index + (lat - 1) * (segments + 1) + lon;

                    mesh.TriangleIndices.Add(i0);
                    mesh.TriangleIndices.Add(i1);
                    mesh.TriangleIndices.Add(i2);

                    mesh.TriangleIndices.Add(i0);
                    mesh.TriangleIndices.Add(i2);
                    mesh.TriangleIndices.Add(i3);
                }
            }
        }
    }

    /// <summary>
    /// パスの始点と終点に三角錐を配置する
    /// </summary>
    private void AddPyramid(MeshGeometry3D mesh, Point3D center, Vector3D direction, double radius, int segments)
    {
        // Builds a cone from segments base vertices on a circle of the given radius around center,
        // in the plane perpendicular to direction, plus one apex; the base is left open.
        int index = mesh.Positions.Count;

        // Create local coordinate system aligned with direction
        var up = new Vector3D(0, 1, 0);
        var right = Vector3D.CrossProduct(direction, up);

        // The cross product of direction with Y gives a perpendicular axis unless direction is
        // nearly parallel to Y, in which case X is used instead.
        if (right.LengthSquared < 1e-6) // Degenerate case
        {
            up = new Vector3D(1, 0, 0);
            right = Vector3D.CrossProduct(direction, up);
        }

        right.Normalize();
        // Recomputing up as direction × right makes the frame orthogonal; it is unit length when
        // direction is.
        up = Vector3D.CrossProduct(direction, right);
        up.Normalize();

        // Create a base circle
        var baseCenter = center;
        List<Point3D> basePoints = new List<Point3D>();
        for (int i = 0; i < segments; i++)
        {
            double angle = 2 * Math.PI * i / segments;
            double x = radius * Math.Cos(angle);
            double y = radius * Math.Sin(angle);
            basePoints.Add(baseCenter + x * right + y * up);
            mesh.Positions.Add(basePoints[i]);
        }

        // Create a single apex point
        var apex = center + direction * radius;
        mesh.Positions.Add(apex);
        int apexIndex = mesh.Positions.Count - 1;

        // Create triangles connecting the base circle to the apex
        for (int i = 0; i < segments; i++)
        {
            // The modulo joins the last base vertex back to index 0 so the fan closes.
            int next = (i + 1) % segments;

            // Add triangle: current base point, next base point, and apex
            mesh.TriangleIndices.Add(index + i);
            mesh.TriangleIndices.Add(index + next);
            mesh.TriangleIndices.Add(apexIndex);
        }
    }

    /// <summary>
    /// Walks from start to end, alternately emitting a drawn span and skipping one, taking lengths
    /// from dashArray in order and cycling through it; the final span is clipped to the line's end.
    /// Example: length 10 with [3, 2] yields drawn spans 0–3 and 5–8. The on/off toggle and the
    /// pattern index advance independently, so [3] alternates 3 on and 3 off.
    /// </summary>
    public static List<(Point3D start, Point3D end)> GenerateDashedLine(Point3D startPoint, Point3D endPoint, double[] dashArray)
    {
        List<(Point3D start, Point3D end)> dashedSegments = new();

        double totalLength = (endPoint - startPoint).Length; // Total length of the line
        var direction = endPoint - startPoint;
        direction.Normalize();

        Point3D currentPos = startPoint;
        bool drawing = true;
        double currentLength = 0;
        int patternIndex = 0;

        while (currentLength < totalLength)
        {
            double segmentLength = Math.Min(dashArray[patternIndex], totalLength - currentLength);

            var nextPos = currentPos + direction * segmentLength;

            if (drawing)
            {
                dashedSegments.Add((currentPos, nextPos));
            }
            currentPos = nextPos;
            currentLength += segmentLength;
            drawing = !drawing;
            patternIndex = (patternIndex + 1) % dashArray.Length;
        }
        return dashedSegments;
    }
}
