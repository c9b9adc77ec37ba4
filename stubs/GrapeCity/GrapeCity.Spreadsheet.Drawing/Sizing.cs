// Stand-in for Sizing, the name under which the shape adorner reads a shape's ResizeModes value.
namespace GrapeCity.Spreadsheet.Drawing
{
    public static class Sizing
    {
        public const ResizeModes None = default;
    }
}
