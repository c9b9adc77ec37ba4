// Stand-in for GrapeCity.Spreadsheet.Charts.Chart3DHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Charts
{
    public class Chart3DHelper
    {
        public static global::System.Windows.Controls.Viewport3D BuildViewport3D(double width, double height, double perspective, global::GrapeCity.CalcEngine.PresetCamera presetCamera) => default!;
        public static double GetFieldOfView(object perspective) => default!;
        public static void RotateMeshPosition(ref global::System.Windows.Media.Media3D.Point3D position, double x, double y, bool arg3, double perspective, bool arg5) { }
        public static void RotateMeshGeometry(global::System.Windows.Media.Media3D.MeshGeometry3D meshGeo, double x, double y, bool arg3, double perspective, bool arg5) { }
        public static global::System.Windows.Media.Media3D.Vector3D RotateVector3D(global::System.Windows.Media.Media3D.Vector3D normal1, double x, double y, bool arg3, double perspective) => default!;
    }
}
