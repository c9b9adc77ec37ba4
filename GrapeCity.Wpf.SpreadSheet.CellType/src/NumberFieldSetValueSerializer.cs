/*
 * Reads a XAML string into a new NumberFieldSet through SetFields, so the string needs a pattern
 * plus four comma-separated sign strings or ArgumentException follows; converting a set back to
 * text is never offered.
 */
using System.Windows.Markup;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal sealed class NumberFieldSetValueSerializer : ValueSerializer
{
    public override bool CanConvertFromString(string value, IValueSerializerContext context)
    {
        return true;
    }

    public override object ConvertFromString(string value, IValueSerializerContext context)
    {
        NumberFieldSet numberFields = new NumberFieldSet();
        numberFields.SetFields(value);
        return numberFields;
    }

    public override bool CanConvertToString(object value, IValueSerializerContext context)
    {
        return false;
    }
}
