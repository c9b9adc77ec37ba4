namespace Fast.Model;

/// <summary>A grid's row <c>#</c>-display setting — a readonly record struct whose <see cref="Start"/>
/// is the number shown for the first row.</summary>
public readonly record struct RowNumber(int Start = 1) {

/// <summary>Formats a view row's <c>#</c>-display text as <c>viewRow + start</c>.
/// <c>viewRow &lt; 0</c> (the new-row placeholder) → empty.</summary>
public static string FormatDisplay(int viewRow, int start = 1) {
    // Negative view rows are the new-row placeholder and show blank; viewRow 0 with start 1 shows
    // "1".
    if (viewRow >= 0)
        return (viewRow + start).ToString();
    return string.Empty;
}

}
