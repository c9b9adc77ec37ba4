// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength (struct), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public struct ListBoxLength
    {
        public ListBoxLength(double arg0, object unitType = default, double calculatedValue = default, double displayValue2 = default) { }
        public double DisplayValue { get; set; }
        public bool IsStar { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength Auto { get; set; }
        public double CalculatedValue { get; set; }
        public double Value { get; set; }
        public bool IsAbsolute { get; set; }
        public object UnitType { get; set; }
        public void WriteXmlValue(global::System.Xml.XmlWriter writer, string arg1) { }
        public void ReadXmlValue(global::System.Xml.XmlReader reader) { }
        public static bool operator !=(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength left, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength right) => default!;
        public static bool operator ==(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength left, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength right) => default!;
    }
}
