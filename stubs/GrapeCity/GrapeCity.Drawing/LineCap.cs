// Stand-in for GrapeCity.Drawing.LineCap, the cap at the ends of an engine pen's line.
namespace GrapeCity.Drawing
{
    public enum LineCap
    {
        Flat,
        Round,
        Square,
    }
}
