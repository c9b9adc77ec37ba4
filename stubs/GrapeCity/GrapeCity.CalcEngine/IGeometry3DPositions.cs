// Stand-in for GrapeCity.CalcEngine.IGeometry3DPositions (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public interface IGeometry3DPositions : global::System.Collections.Generic.IEnumerable<global::GrapeCity.CalcEngine.IP282Item>
    {
        int Count { get; }
    }
}
