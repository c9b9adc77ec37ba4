// Stand-in for NamedType (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class NamedType
{
    public global::System.Type TargetType { get; set; }
    public string Name { get; set; }
    public NamedType(global::System.Type targetType, string name) { TargetType = targetType; Name = name; }
}
