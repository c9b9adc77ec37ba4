using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Specifies an ordered rectangle <see cref="Viewport3D"/> that splits the composition layer causing zindex issues.
    /// </summary>
    [DesignTimeVisible(false)]
    public class Rectangle3D : Viewport3D
    {

        /// <summary>
        /// Initializes a new instance of a <see cref="Rectangle3D"/> object.
        /// </summary>
        public Rectangle3D()
        {
            // The light is added first and is not a Viewport2DVisual3D, so the indexer skips it
            // and viewport index 0 is the first surface.
            this.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
        }

        /// <summary>
        /// Gets the child 2d viewport at the specified index.
        /// </summary>
        /// <param name="index">The index of the child.</param>
        /// <returns>The <see cref="Viewport2DVisual3D"/> at the specified index.</returns>
        public Viewport2DVisual3D this[int index]
        {
            get
            {
                var list = this.Children.OfType<Viewport2DVisual3D>().ToList();
                // Asking for index Count appends a new viewport, which lets [0] create the first
                // surface on demand; any larger index returns null.
                if (list.Count > index)
                    return list[index];
                else if (list.Count == index)
                    return AddViewport();
                else
                    return null;
            }
        }

        /// <summary>
        /// Adds a new child viewport window in the correct position and order.
        /// </summary>
        /// <returns>The new <see cref="Viewport2DVisual3D"/></returns>
        public Viewport2DVisual3D AddViewport()
        {
            var visual = new Viewport2DVisual3D();

            // Before the first layout, both sizes are 0 and the ratio is NaN; ArrangeOverride
            // rebuilds every mesh with the arranged size.
            visual.Geometry = ConstructMesh(this.ActualWidth / this.ActualHeight);
            this.Children.Add(visual);

            return visual;
        }

        /// <summary>
        /// Material Dependency Property
        /// </summary>
        public static readonly DependencyProperty MaterialProperty =
            DependencyProperty.Register("Material", typeof(Material), typeof(Rectangle3D),
                new UIPropertyMetadata(null, (s, e) => ((Rectangle3D)s)[0].Material = (Material)e.NewValue));
        /// <summary>
        /// Gets or sets the Material property.
        /// </summary>
        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetCurrentValue(MaterialProperty, value); }
        }

        /// <summary>
        /// Transform Dependency Property
        /// </summary>
        public static readonly DependencyProperty TransformProperty =
            DependencyProperty.Register("Transform", typeof(Transform3D), typeof(Rectangle3D),
                new UIPropertyMetadata(null, (s, e) => ((Rectangle3D)s)[0].Transform = (Transform3D)e.NewValue));
        /// <summary>
        /// Gets or sets the Transform property.
        /// </summary>
        public Transform3D Transform
        {
            get { return (Transform3D)GetValue(TransformProperty); }
            set { SetCurrentValue(TransformProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Update the camera and mesh when the size changes.
            var ratio = finalSize.Width / finalSize.Height;
            // Camera and mesh must use the same ratio, or the surface no longer fills the view
            // exactly.
            this.Camera = ConstructCamera(ratio);

            foreach (var visual in this.Children.OfType<Viewport2DVisual3D>())
                visual.Geometry = ConstructMesh(ratio);

            return base.ArrangeOverride(finalSize);
        }


        private MeshGeometry3D ConstructMesh(double aspectRatio)
        {
            var mesh = new MeshGeometry3D();

            var points = mesh.Positions;
            // Detaching the collection while filling it means the mesh sees one change when it is
            // reassigned, not one per point.
            mesh.Positions = null;
            // The quad spans x from -ratio to ratio and y from -1 to 1; for example a 200x100
            // control gives corners at x = ±2.
            points.Add(new Point3D(-aspectRatio, 1, 0));
            points.Add(new Point3D(aspectRatio, 1, 0));
            points.Add(new Point3D(aspectRatio, -1, 0));
            points.Add(new Point3D(-aspectRatio, -1, 0));
            mesh.Positions = points;

            mesh.Normals.Add(new Vector3D(0, 0, 1));
            mesh.Normals.Add(new Vector3D(0, 0, 1));
            mesh.Normals.Add(new Vector3D(0, 0, 1));
            mesh.Normals.Add(new Vector3D(0, 0, 1));

            // Both triangles wind counterclockwise as seen from +Z, so their front faces point at
            // the camera.
            mesh.TriangleIndices = new Int32Collection(new int[] { 0, 3, 2, 0, 2, 1 });

            // Texture (0,0) is the top-left corner, matching the y-down layout of the hosted 2D
            // content.
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));

            return mesh;
        }

        private Camera ConstructCamera(double aspectRatio)
        {
            // FieldOfView on PerspectiveCamera is horizontal, so the half-angle used below is 30
            // degrees.
            var camera = new PerspectiveCamera { FieldOfView = 60 };
            camera.LookDirection = new Vector3D(0, 0, -1);
            camera.UpDirection = new Vector3D(0, 1, 0);

            // The distance puts the quad's half-width exactly at the edge of the view: ratio 2
            // gives 2 / tan(30°) ≈ 3.46.
            double distance = aspectRatio / Math.Tan(30 * Math.PI / 180);
            camera.Position = new Point3D(0, 0, distance);

            return camera;
        }
    }
}
