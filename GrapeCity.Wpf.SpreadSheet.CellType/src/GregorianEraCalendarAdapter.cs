/// <summary>
/// Base class for adapters that connect a spin model to the Gregorian era calendar.
/// </summary>
internal abstract class GregorianEraCalendarAdapter : CalendarHostBase
{
    public GregorianEraCalendarAdapter(DateTimeSpinModel model)
  : base(model)
    {
    }

    /// <summary>
    /// Null when Settings is not a TimeSegment.
    /// </summary>
    protected TimeSegment GregorianSettings => this.Settings as TimeSegment;

    public object Settings { get; set; }
}
