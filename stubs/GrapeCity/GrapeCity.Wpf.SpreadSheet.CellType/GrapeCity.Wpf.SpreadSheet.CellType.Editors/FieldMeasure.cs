// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldMeasure (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class FieldMeasure
    {
        public static global::System.Windows.Size MeasureString(string heading, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Field integer) => default!;
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_bwz m_bwz(string displayCharText, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateInputField tempField) => default!;
    }
}
