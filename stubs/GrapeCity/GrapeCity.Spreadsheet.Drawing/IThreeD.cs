// Stand-in for GrapeCity.Spreadsheet.Drawing.IThreeD (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public interface IThreeD : global::GrapeCity.Drawing.IThreeDFormat
    {
        object RotationX { get; }
        object RotationY { get; }
        object RotationZ { get; }
    }
}
