/*
 * Lets XAML turn a format string into a NumberDisplayFieldSet whose fields are parsed from that
 * string. Writing a set back to a string is never offered.
 */
using System.Windows.Markup;

internal sealed class NumberDisplayFieldSetValueSerializer : ValueSerializer
{
    public override bool CanConvertFromString(string value, IValueSerializerContext context)
    {
        // Every string is accepted up front. Whether it parses is only found out in
        // ConvertFromString.
        return true;
    }

    public override object ConvertFromString(string value, IValueSerializerContext context)
    {
        GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet numberDisplayFieldSet = new GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet();
        numberDisplayFieldSet.DisplayFields.AddRange(GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldsBuilder.BuildFields(value));
        return numberDisplayFieldSet;
    }

    public override bool CanConvertToString(object value, IValueSerializerContext context)
    {
        return false;
    }
}
