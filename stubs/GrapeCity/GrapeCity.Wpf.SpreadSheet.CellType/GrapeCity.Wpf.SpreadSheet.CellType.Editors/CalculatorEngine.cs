// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalculatorEngine (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class CalculatorEngine
    {
        public void Calculate(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalculatorOperation operationType) { }
        public object History { get; set; }
        public bool HasEqualError { get; set; }
        public string Text { get; set; }
        public double Value { get; set; }
        public void Clear() { }
        public object HasError { get; set; }
        public object HasMemory { get; set; }
        public global::System.Collections.ObjectModel.ObservableCollection<string> HistoryEntries { get; set; }
    }
}
