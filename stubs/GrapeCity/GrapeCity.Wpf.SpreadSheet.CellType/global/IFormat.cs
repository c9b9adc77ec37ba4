// Stand-in for IFormat (interface), a type of the maker's input-control library that no part of 015 holds (compiled into 015's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface IFormat
{
    string FormatDisplay(object editor, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState currentSignState, global::FieldCollection fields, bool arg3);
}
