// Stand-in for IFormat (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface IFormat
{
    string FormatDisplay(object editor, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState currentSignState, global::FieldCollection fields, bool arg3);
}
