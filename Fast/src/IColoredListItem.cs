namespace Fast;

/// <summary>A list/tree row model whose text and background the generic
/// <c>Fast.Avalonia.FastList</c> control renders directly — no per-consumer <c>ItemRenderer</c>
/// needed. <c>where TItem : IColoredListItem</c> pairs
/// with the control's <c>IList&lt;TItem&gt;.Add</c> convenience; add items <i>after</i>
/// constructing the control (a mixed pre-populated collection won't satisfy the constraint).</summary>
public interface IColoredListItem {
/// <summary>
/// The row text, rendered as given.
/// </summary>
string DisplayText { get; }
/// <summary>
/// Nullable, so a row may carry no background of its own.
/// </summary>
FastColor? Background { get; }
}
