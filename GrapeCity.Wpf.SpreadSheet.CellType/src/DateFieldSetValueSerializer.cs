/*
 * Reads a string into a new DateFieldSet by passing it to Fields.AddRange, which parses it into
 * date fields; it claims every string can be read and never converts a set back to a string.
 */
using System.Windows.Markup;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal sealed class DateFieldSetValueSerializer : ValueSerializer
{
    public override bool CanConvertFromString(string value, IValueSerializerContext context)
    {
        return true;
    }

    public override object ConvertFromString(string value, IValueSerializerContext context)
    {
        DateFieldSet dateFields = new DateFieldSet();
        dateFields.Fields.AddRange(value);
        return dateFields;
    }

    public override bool CanConvertToString(object value, IValueSerializerContext context)
    {
        return false;
    }
}
