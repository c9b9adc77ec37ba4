/// <summary>
/// Abstract calendar host built on a DateTimeSpinModel. It keeps an untyped Settings object and
/// exposes it through EraSettings only when that object is a DateSegment.
/// </summary>
internal abstract class JapaneseEraCalendarAdapter : CalendarHostBase
{
    public JapaneseEraCalendarAdapter(DateTimeSpinModel model)
  : base(model)
    {
    }

    /// <summary>
    /// Null when Settings is not a DateSegment.
    /// </summary>
    protected DateSegment EraSettings => this.Settings as DateSegment;

    public object Settings { get; set; }
    internal int ConvertToRecord() => default!;
    public int GetMaximum(global::FieldKind mode) => default!;
    public int GetMinimum(global::FieldKind mode) => default!;
}
