// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.CellTypePropertyAttribute (attribute): marks a cell-type property with its name space, usage and category.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Only properties can carry this attribute. Its three constructor arguments are kept as given
    /// in get-only properties.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property)]
    public sealed class CellTypePropertyAttribute : global::System.Attribute
    {
        public const string NS_SC_CONTROL = nameof(NS_SC_CONTROL);

        public CellTypePropertyAttribute(string nameSpace, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.UsageHintEx usageHint, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DefaultCategoryEx category)
        {
            NameSpace = nameSpace;
            UsageHint = usageHint;
            Category = category;
        }

        public string NameSpace { get; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.UsageHintEx UsageHint { get; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DefaultCategoryEx Category { get; }
    }
}
