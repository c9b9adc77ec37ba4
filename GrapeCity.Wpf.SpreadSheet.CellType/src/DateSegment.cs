/// <summary>
/// Represents a date unit of a date and time value.
/// </summary>
internal abstract class DateSegment : DateTimeSegment
{

    /// <summary>
    /// Initializes a new instance of the DateSegment class.
    /// </summary>
    public DateSegment(DateTimeInput owner)
        : base(owner)
    {
    }

}
