// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ImeConstants (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public static class ImeConstants
    {
        public enum ReadingApi
        {
            ReadingToResult,
            ResultToReading,
        }

        public enum ResultApi
        {
            Default,
        }
    }
}
