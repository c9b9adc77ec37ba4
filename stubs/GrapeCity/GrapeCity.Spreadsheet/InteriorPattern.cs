// Stand-in for InteriorPattern, the name under which the auto-filter menu reads an interior's PatternType.
namespace GrapeCity.Spreadsheet
{
    public static class InteriorPattern
    {
        public const PatternType None = PatternType.None;
    }
}
