// Stand-in for GrapeCity.Core.ColorTransformType (enum) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Core
{
    public enum ColorTransformType
    {
        ShadePercent,
        LuminancePercent,
    }
}
