namespace Spreado.Workbooks;

/// <summary>Cell and range names used by the editable limit report cells.</summary>
public static class ReportEditableLimitNames
{
    /// <summary>
    /// Defined name given to editable limit cells.
    /// </summary>
    public const string LimitCellName = "ValrebexEditableLimit";

    /// <summary>
    /// Defined name for the key review limit range.
    /// </summary>
    public const string KeyReviewLimitRangeName = "ValrebexKeyReviewLimit";
}
