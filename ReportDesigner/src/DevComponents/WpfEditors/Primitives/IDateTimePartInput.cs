/*
 * Contract for an input bound to one date-time part, with a nullable value and integer bounds,
 * plus an up-down auto-change enum.
 */
namespace DevComponents.WpfEditors.Primitives
{
    public interface IDateTimePartInput
    {
        int? Value { get; set; }
        int MinValue { get; set; }
        int MaxValue { get; set; }
        eDateTimePart Part { get; }
        void UndoInput();
    }

    public enum eUpDownButtonAutoChange
    {
        None,
        FocusedItem,
        PreviousInputItem
    }
}
