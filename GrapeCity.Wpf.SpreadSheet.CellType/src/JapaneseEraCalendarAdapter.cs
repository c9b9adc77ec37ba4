/// <summary>
/// Base class for adapters that connect a spin model to the Japanese era calendar.
/// </summary>
internal abstract class JapaneseEraCalendarAdapter : CalendarHostBase
{
    public JapaneseEraCalendarAdapter(DateTimeSpinModel model)
  : base(model)
    {
    }

    /// <summary>
    /// Null when p_hgk is not a DateSegment.
    /// </summary>
    protected DateSegment EraSettings => this.p_hgk as DateSegment;

    public object p_hgk { get; set; }
    internal int ConvertToRecord() => default!;
    public int GetMaximum(global::FieldKind mode) => default!;
    public int GetMinimum(global::FieldKind mode) => default!;
}
