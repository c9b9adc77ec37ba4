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
    /// Null when p_hgk is not a TimeSegment.
    /// </summary>
    protected TimeSegment GregorianSettings => this.p_hgk as TimeSegment;

    public object p_hgk { get; set; }
}
