namespace Fast;

/// <summary>How the sample grid chooses row heights: measure all rows
/// and use the tallest, measure the largest number that fits the viewport, or give every row its
/// own measured height. Applies to the sample grid only — the calibrators list has no measuring
/// renderer; it stays Variable (per-item heights).</summary>
public enum RowHeightMode {
/// <summary>
/// This is the zero value, so an unset mode means MaxRowsInViewport.
/// </summary>
MaxRowsInViewport,
Identical,
Variable,
}
