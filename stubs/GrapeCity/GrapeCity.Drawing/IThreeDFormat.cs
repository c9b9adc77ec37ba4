// Stand-in for GrapeCity.Drawing.IThreeDFormat (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public interface IThreeDFormat
    {
        double Depth { get; }
        double Z { get; }
        global::GrapeCity.Spreadsheet.Drawing.PresetMaterial PresetMaterial { get; }
        double ContourWidth { get; }
        global::GrapeCity.CalcEngine.LightRigDirection PresetLightingDirection { get; }
        global::GrapeCity.CalcEngine.LightRigType PresetLighting { get; }
        global::GrapeCity.CalcEngine.PresetCamera PresetCamera { get; }
        global::GrapeCity.Spreadsheet.Drawing.Point3D CameraPosition { get; }
        double FieldOfView { get; }
        double CameraWidth { get; }
        global::GrapeCity.Core.SchemeColor ExtrusionColor { get; }
        global::GrapeCity.Core.SchemeColor ContourColor { get; }
        int RotationX { get; }
        int RotationY { get; }
        int RotationZ { get; }
    }
}
