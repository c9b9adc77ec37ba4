// Stand-in for GrapeCity.CalcEngine.IThreeDGeometryShape (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IThreeDGeometryShape
    {
        global::GrapeCity.CalcEngine.IGeometry3DPositions Geometry3DPositions { get; }
        bool IsGridLines { get; }
        int[] TriangleIndices { get; }
    }
}
