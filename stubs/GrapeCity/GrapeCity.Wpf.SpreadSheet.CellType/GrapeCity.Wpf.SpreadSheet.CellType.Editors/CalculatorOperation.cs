// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalculatorOperation (enum), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public enum CalculatorOperation
    {
        None,
        C,
        CE,
        Equal,
        Backspace,
        Digit0,
        Digit1,
        Digit2,
        Digit3,
        Digit4,
        Digit5,
        Digit6,
        Digit7,
        Digit8,
        Digit9,
        DecimalPoint,
        Sign,
        Add,
        Subtract,
        Multiply,
        Divide,
        Percentage,
        SquareRoot,
        Reciprocal,
        MemoryClear,
        MemoryRecall,
        MemorySave,
        MemoryPlus,
        MemoryMinus,
    }
}
