// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IInputHost (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface IInputHost
    {
        void BeginInput(global::OperationCallback arg0, bool arg1, bool arg2, bool arg3);
    }
}
