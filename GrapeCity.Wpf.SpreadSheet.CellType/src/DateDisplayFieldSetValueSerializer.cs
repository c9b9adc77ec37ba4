/*
 * Turns a XAML attribute string into a DateDisplayFieldSet by handing the whole string to
 * DisplayFields.AddRange, which builds the fields; it accepts every string for reading and never
 * converts a set back to text.
 */
using System.Windows.Markup;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal sealed class DateDisplayFieldSetValueSerializer : ValueSerializer
{
    public override bool CanConvertFromString(string value, IValueSerializerContext context)
    {
        return true;
    }

    public override object ConvertFromString(string value, IValueSerializerContext context)
    {
        DateDisplayFieldSet dateFields = new DateDisplayFieldSet();
        dateFields.DisplayFields.AddRange(value);
        return dateFields;
    }

    public override bool CanConvertToString(object value, IValueSerializerContext context)
    {
        return false;
    }
}
