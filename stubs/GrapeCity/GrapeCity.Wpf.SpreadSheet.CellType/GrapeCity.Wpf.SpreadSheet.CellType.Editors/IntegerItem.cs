// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IntegerItem (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>One whole number of a list (the number field's group sizes).</summary>
    public class IntegerItem
    {
        public IntegerItem(int value) { Value = value; }
        public int Value { get; set; }
        public static explicit operator IntegerItem(int value) => new IntegerItem(value);
        public static explicit operator int(IntegerItem item) => item?.Value ?? 0;
    }
}
