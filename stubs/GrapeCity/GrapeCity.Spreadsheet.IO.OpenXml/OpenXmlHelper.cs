// Stand-in for GrapeCity.Spreadsheet.IO.OpenXml.OpenXmlHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.IO.OpenXml
{
    public class OpenXmlHelper
    {
        public static bool ReadAttributeAsBoolean(global::System.Xml.XmlReader reader) => default!;
        public static void IgnoreReadingElement(global::System.Xml.XmlReader reader) { }
        public static global::GrapeCity.Spreadsheet.Reference[] ParseSequenceReferences(string strValue, char arg1, bool arg2, bool arg3) => default!;
    }
}
