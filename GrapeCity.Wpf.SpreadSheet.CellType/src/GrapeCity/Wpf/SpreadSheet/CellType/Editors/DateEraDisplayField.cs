/*
 * Displays the Japanese-calendar era of a date editor's value as a full name, an abbreviated name
 * or a symbol, chosen by Pattern. MinDigits works out the prompt width for the chosen pattern from
 * the calendar's eras and caches it in _eraMinDigits. Changing Pattern clears that cache, rebuilds
 * the text through OnEditorAttached and refreshes the attached editor. A date outside the
 * calendar's supported range, or one with no era, shows PromptChar repeated MinDigits times.
 * Pattern and PromptChar are saved to and read from XML attributes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using GrapeCity.Windows.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
  [DesignTimeVisible(false)]
  public class DateEraDisplayField : DateInputDisplayField
  {
    public static readonly DependencyProperty PatternProperty;
    /// <summary>
    /// Cached result of MinDigits, where -1 means not yet computed; both constructors and
    /// OnPatternChanged set it to -1.
    /// </summary>
    private int _eraMinDigits;

    static DateEraDisplayField()
    {
      DateInputDisplayField.DoNothing();
      var type = typeof(DateEraDisplayField);

      // The default is EraName. If the validate callback rejects a value, WPF throws an
      // ArgumentException on set.
      PatternProperty = DependencyProperty.Register("Pattern", typeof(EraPattern), type,
        new PropertyMetadata(EraPattern.EraName, OnPatternChanged),
        ValidateEraPatternEnumValue);

      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
    }

    public DateEraDisplayField()
    {
      _eraMinDigits = -1;
    }

    public DateEraDisplayField(EraPattern pattern)
    {
      _eraMinDigits = -1;
      Pattern = pattern;
    }

    public EraPattern Pattern
    {
      get { return (EraPattern)this.GetValue(PatternProperty); }
      set { this.SetValue(PatternProperty, value); }
    }

    internal override int MinDigits
    {
      get
      {
        if (this._eraMinDigits == -1)
        {
          var min = int.MaxValue;
          // Only eras that overlap the calendar's supported date range are counted. For the name
          // patterns the shortest non-empty name wins, so names of lengths 2, 1 and 2 give 1.
          foreach (EraInfo era in CalendarDefaults.JapaneseCalendar.Eras)
          {
            if (era.StartDate <= CalendarDefaults.JapaneseCalendar.MaxSupportedDateTime
              && era.EndDate >= CalendarDefaults.JapaneseCalendar.MinSupportedDateTime)
            {
              switch (this.Pattern)
              {
                case EraPattern.AbbreviatedEraName:
                  if (string.IsNullOrEmpty(era.AbbreviatedName) || era.AbbreviatedName.Length >= min)
                    continue;
                  min = era.AbbreviatedName.Length;
                  continue;
                case EraPattern.EraName:
                  if (string.IsNullOrEmpty(era.EraName) || era.EraName.Length >= min)
                    continue;
                  min = era.EraName.Length;
                  continue;
                case EraPattern.Symbol:
                  // Symbol leaves the switch and sets min to base.MinDigits for each counted era.
                  // Any pattern not listed skips the era through continue.
                  break;
                default:
                  continue;
              }
              min = base.MinDigits;
            }
          }
          // If no era supplied a length, min is still int.MaxValue and the base width is used
          // instead.
          this._eraMinDigits = min == int.MaxValue ? base.MinDigits : min;
        }
        return this._eraMinDigits;
      }
    }

    private static void OnPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DateEraDisplayField eraDisplayField = d as DateEraDisplayField;
      if (eraDisplayField == null)
        return;
      // The cache is cleared before OnEditorAttached runs because the prompt text width reads
      // MinDigits.
      eraDisplayField._eraMinDigits = -1;
      eraDisplayField.OnEditorAttached();
      // Without an attached editor, only the text is updated.
      if (eraDisplayField.Editor == null)
        return;
      eraDisplayField.Editor.Refresh();
    }

    private static bool ValidateEraPatternEnumValue(object value)
    {
      return ControlBase.IsValidEnumValue(typeof(EraPattern), value);
    }

    internal override void OnEditorAttached()
    {
      if (EditorModel != null)
      {
        if (EditorModel.Value.HasValue)
        {
          // Both range checks run before GetEra, so only dates the calendar supports are looked
          // up.
          if (EditorModel.Value.Value <= CalendarDefaults.JapaneseCalendar.MaxSupportedDateTime)
          {
            if (EditorModel.Value.Value >= CalendarDefaults.JapaneseCalendar.MinSupportedDateTime)
            {
              EraInfo era = CalendarDefaults.JapaneseCalendar.GetEra(EditorModel.Value.Value);
              string empty = string.Empty;
              if (era != null)
              {
                switch (Pattern)
                {
                  case EraPattern.AbbreviatedEraName:
                    empty = era.AbbreviatedName;
                    break;
                  case EraPattern.EraName:
                    empty = era.EraName;
                    break;
                  case EraPattern.Symbol:
                    // ShortName is converted with ToString, so Symbol shows the text that value
                    // produces.
                    empty = era.ShortName.ToString();
                    break;
                }
                TextContent = empty;
                return;
              }
            }
          }
        }
      }
      // Reached when there is no model, no value, a date out of range or no era for the date.
      TextContent = new string(PromptChar, MinDigits);
    }

    internal override void WriteXmlContent(XmlWriter writer)
    {
      writer.WriteStartElement("DateEraDisplayField");
      // Pattern is written as its integer value. ReadXmlContent reads it back with int.Parse and a
      // cast, and the assignment passes through the validate callback.
      writer.WriteAttributeString("Pattern", ((int)Pattern).ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("PromptChar", PromptChar.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteEndElement();
    }

    internal override void ReadXmlContent(XmlReader reader)
    {
      if (!reader.MoveToFirstAttribute())
        return;
      do
      {
        // There is no default case: unknown attributes fall out of the switch, and the loop moves
        // to the next attribute.
        switch (reader.Name)
        {
          case "Pattern":
            Pattern = (EraPattern)int.Parse(reader.Value);
            continue;
          case "PromptChar":
            PromptChar = reader.Value[0];
            continue;
        }
      }
      while (reader.MoveToNextAttribute());
    }
  }
}
