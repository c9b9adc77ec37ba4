// Stand-in for GrapeCity.IO.Packaging.PackagePart (a part of an OpenXml package that extension data is read from).
namespace GrapeCity.IO.Packaging
{
    public class PackagePart
    {
    }
}
