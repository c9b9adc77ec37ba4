// Stand-in for CellContentSerializer (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class CellContentSerializer
{
    public static object Read(global::System.Xml.XmlReader reader) => default!;
    public static void Write(global::System.Xml.XmlWriter writer, object content, string arg2) { }
    public static object ReadContent(global::System.Xml.XmlReader reader) => default!;
    public static T ReadXamlObject<T>(global::System.Xml.XmlReader reader) => default!;
    public static void WriteContent(global::System.Xml.XmlWriter writer, object content, string arg2) { }
    public static string m_cgl(global::System.Windows.DataTemplate displayTemplate) => default!;
    public static T m_cfr<T>(global::System.Xml.XmlReader reader) => default!;
    public static void ReadNumberDisplayFieldSet(global::System.Xml.XmlReader reader, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet @set) { }
    public static void ReadNumberFieldSet(global::System.Xml.XmlReader reader, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFieldSet fieldSet) { }
    public static void WriteNumberDisplayFieldSet(global::System.Xml.XmlWriter writer, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet displayFieldSet, string arg2) { }
    public static void WriteNumberFieldSet(global::System.Xml.XmlWriter writer, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFieldSet fieldSet, string arg2) { }
    public static object ReadObject(global::System.Xml.XmlReader reader) => default!;
    public static global::System.Windows.Input.InputScope ReadInputScope(global::System.Xml.XmlReader reader) => default!;
    public static void WriteObject(global::System.Xml.XmlWriter writer, global::System.Collections.Generic.IEnumerable<object> itemsSource, string arg2) { }
    public static void WriteInputScope(global::System.Xml.XmlWriter writer, global::System.Windows.Input.InputScope inputScope, string arg2) { }
    public static void ReadBlackoutDates(global::System.Xml.XmlReader reader, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.BlackoutDatesCollection blackoutDates) { }
    public static void ReadDisplayFieldSet(global::System.Xml.XmlReader reader, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateDisplayFieldSet displayFieldSet) { }
    public static void ReadFieldSet(global::System.Xml.XmlReader reader, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateFieldSet fieldSet) { }
    public static void WriteBlackoutDates(global::System.Xml.XmlWriter writer, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.BlackoutDatesCollection blackoutDates, string arg2) { }
    public static void WriteDisplayFieldSet(global::System.Xml.XmlWriter writer, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateDisplayFieldSet displayFieldSet, string arg2) { }
    public static void WriteFieldSet(global::System.Xml.XmlWriter writer, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateFieldSet fieldSet, string arg2) { }
    public static void WriteObject(global::System.Xml.XmlWriter writer, object itemsSource, string arg2) { }
}
