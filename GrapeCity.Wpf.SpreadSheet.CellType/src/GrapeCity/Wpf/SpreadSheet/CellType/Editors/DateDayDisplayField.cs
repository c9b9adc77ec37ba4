/*
 * Shows the day of month of a date editor's value as text, padded with zeros when ShowLeadingZero
 * is set and filled with prompt characters when there is no date. OnEditorAttached builds that
 * text from the private Value, and the XML pair saves and restores ShowLeadingZero and PromptChar
 * as attributes of one element.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
  [DesignTimeVisible(false)]
  public class DateDayDisplayField : DateInputDisplayField
  {
    public static readonly DependencyProperty ShowLeadingZeroProperty;

    static DateDayDisplayField()
    {
      DateInputDisplayField.DoNothing();
      var type = typeof(DateDayDisplayField);

      // The default is false, and every change goes through the base class's
      // OnDisplayFormatChanged handler.
      ShowLeadingZeroProperty = DependencyProperty.Register("ShowLeadingZero", typeof(bool), type,
        new PropertyMetadata(false, DateInputDisplayField.OnDisplayFormatChanged));

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateDayDisplayField), new FrameworkPropertyMetadata(type));
    }

    public DateDayDisplayField()
    {
    }

    public DateDayDisplayField(bool showLeadingZero)
    {
      ShowLeadingZero = showLeadingZero;
    }

    public bool ShowLeadingZero
    {
      get { return (bool)this.GetValue(ShowLeadingZeroProperty); }
      set { this.SetValue(ShowLeadingZeroProperty, value); }
    }

    /// <summary>
    /// The day is returned only when a model is present, it holds a date and the date editor is not
    /// marked null; otherwise it is null, which OnEditorAttached treats as no date.
    /// </summary>
    private int? Value
    {
      get
      {
        if (EditorModel != null)
        {
          if (EditorModel.Value.HasValue && DateEditor != null && !DateEditor.IsNull)
            return new int?(EditorModel.Value.Value.Day);
        }

        return new int?();
      }
    }

    internal override void OnEditorAttached()
    {
      if (this.Value.HasValue)
      {
        // With leading zeros and MaxDigits 2, day 5 is formatted with "D2" as "05"; without them
        // the empty format gives "5".
        this.TextContent = this.Value.Value.ToString(this.ShowLeadingZero ? "D" + this.MaxDigits.ToString() : string.Empty);
      }
      else
      {
        // With no day, the prompt is MaxDigits wide when padding is on and MinDigits wide
        // otherwise.
        this.TextContent = new string(this.PromptChar, this.ShowLeadingZero ? this.MaxDigits : this.MinDigits);
      }
    }

    internal override void WriteXmlContent(XmlWriter writer)
    {
      writer.WriteStartElement("DateDayDisplayField");
      writer.WriteAttributeString("ShowLeadingZero", this.ShowLeadingZero ? "1" : "0");
      writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteEndElement();
    }

    internal override void ReadXmlContent(XmlReader reader)
    {
      // Attributes are matched by name, and unknown ones are skipped. Each continue jumps to the
      // loop condition, which moves to the next attribute.
      if (!reader.MoveToFirstAttribute())
        return;
      do
      {
        switch (reader.Name)
        {
          case "ShowLeadingZero":
            this.ShowLeadingZero = GrapeCity.Spreadsheet.IO.OpenXml.OpenXmlHelper.ReadAttributeAsBoolean(reader);
            continue;
          case "PromptChar":
            this.PromptChar = reader.Value[0];
            continue;
          default:
            continue;
        }
      }
      while (reader.MoveToNextAttribute());
    }
  }
}
