// Stand-in for AutoFilterDataType, the name under which the auto-filter editor reads a FilterDataType value.
namespace GrapeCity.Spreadsheet
{
    public static class AutoFilterDataType
    {
        public const FilterDataType Empty = default;
    }
}
