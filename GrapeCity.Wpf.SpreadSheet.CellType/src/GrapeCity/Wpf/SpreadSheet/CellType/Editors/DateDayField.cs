/*
 * Holds the editable day segment of a date input and persists its settings. Segment exposes the
 * numeric segment each instance creates. CreateValueHolder wraps the owning date editor's value
 * holder in a DayField when an editor exists. The XML pair writes and reads PromptChar,
 * SpinIncrement and Value as attributes of a DateDayField element.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
  [DesignTimeVisible(false)]
  public class DateDayField : DateInputField
  {
    private NumericSegment _day;

    static DateDayField()
    {
      DateInputField.InitializeDateFieldType();
      var type = typeof(DateDayField);
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
    }

    public DateDayField()
    {
      this._day = new NumericSegment(2, 0, 99);
    }

    internal override ISegment Segment
    {
      get { return _day; }
    }

    internal override CalendarHostBase CreateValueHolder()
    {
      // Without an owning date editor there is no value holder to wrap, so no holder is created.
      if (this.DateEditor == null)
        return (CalendarHostBase) null;
      else
        return new DayField(this.DateEditor.ValueHolder);
    }

    internal override void WriteFieldXml(XmlWriter writer)
    {
      writer.WriteStartElement("DateDayField");
      // Only properties given a local value are written, so values from defaults or styles are
      // left out of the XML.
      if (this.IsLocalValue(DateDayField.PromptCharProperty))
      {
        writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
      if (this.IsLocalValue(DateDayField.SpinIncrementProperty))
      {
        writer.WriteAttributeString("SpinIncrement", this.SpinIncrement.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
      if (this.IsLocalValue(DateDayField.ValueProperty))
      {
        int? nullable = this.Value;
        // A Value that is local but null produces no attribute, so reading the XML back leaves
        // Value unchanged.
        if (nullable.HasValue)
          writer.WriteAttributeString("Value", nullable.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
      writer.WriteEndElement();
    }

    internal override void ReadFieldXml(XmlReader reader)
    {
      if (!reader.MoveToFirstAttribute())
        return;
      do
      {
        // Attributes are matched by name, and unknown names are ignored. Each continue advances
        // through MoveToNextAttribute in the loop condition.
        switch (reader.Name)
        {
          case "PromptChar":
            this.PromptChar = reader.Value[0];
            continue;
          case "SpinIncrement":
            this.SpinIncrement = int.Parse(reader.Value);
            continue;
          case "Value":
            // The attribute is parsed as an integer and stored as a non-null int?.
            this.Value = new int?(int.Parse(reader.Value));
            continue;
          default:
            continue;
        }
      }
      while (reader.MoveToNextAttribute());
    }

    public bool IsLocalValue(global::System.Windows.DependencyProperty promptCharProperty) => default!;
  }
}
