/// <summary>
/// Represents a time unit of a date and time value.
/// </summary>
internal abstract class TimeSegment : DateTimeSegment
{

    /// <summary>
    /// Initializes a new instance of the TimeSegment class.
    /// </summary>
    public TimeSegment(DateTimeInput owner) : base(owner)
    {
    }

}
