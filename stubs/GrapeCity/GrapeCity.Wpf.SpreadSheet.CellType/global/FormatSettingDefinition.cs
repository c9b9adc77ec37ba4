// Stand-in for the format-setting description of an edited cell-type property (PropertyEditorValue.FormatSettingDefinition): the property and its type.
#nullable disable
internal class FormatSettingDefinition
{
    public global::System.Reflection.PropertyInfo FieldInfo { get; set; }
    public global::System.Type PropertyType { get; set; }
}
