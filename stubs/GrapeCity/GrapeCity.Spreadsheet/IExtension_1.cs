// Stand-in for GrapeCity.Spreadsheet.IExtension (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IExtension<T>
    {
        global::System.Guid Key { get; }
        bool IsRequiredExport(global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext context, global::System.Guid key);
        void Attach(T owner);
        void Detach(T owner);
        void ExportExtensionData(global::System.Xml.XmlWriter writer, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext context, global::GrapeCity.Spreadsheet.IExtensibleObject<T> extensibleObject, global::System.Guid key);
        void ImportExtensionData(global::System.Xml.XmlReader reader, global::GrapeCity.IO.Packaging.PackagePart packagePart, global::GrapeCity.Spreadsheet.IO.OpenXml.ImportContext context, global::GrapeCity.Spreadsheet.IExtensibleObject<T> extensibleObject, global::System.Guid key);
    }
}
