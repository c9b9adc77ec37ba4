// Stand-in for TableSelectionMode and ModelessSelectionAdapterMode, the names under which the table and modeless-selection
// code read the TableSelection and SelectionAdapterMode values of its own adapters.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal static class TableSelectionMode
    {
        public const Adapters.TableSelection Worksheet = Adapters.TableSelection.Worksheet;
    }

    internal static class ModelessSelectionAdapterMode
    {
        public const Adapters.SelectionAdapterMode None = Adapters.SelectionAdapterMode.None;
    }
}
