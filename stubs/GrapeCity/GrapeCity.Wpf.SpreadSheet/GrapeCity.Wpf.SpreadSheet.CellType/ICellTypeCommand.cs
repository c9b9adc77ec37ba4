// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.ICellTypeCommand (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    public interface ICellTypeCommand
    {
        bool CanExecute(global::GrapeCity.Wpf.SpreadSheet.CellType.CellTypeCommandParameter parameter);
        void Execute(global::GrapeCity.Wpf.SpreadSheet.CellType.CellTypeCommandParameter parameter);
    }
}
