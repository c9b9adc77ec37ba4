// Stand-in for GrapeCity.Core.SchemeColor (struct) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Core
{
    public struct SchemeColor
    {
        public bool IsDefault() => default!;
        public bool IsTransparent() => default!;
        public void Export(global::System.Xml.XmlWriter writer, global::GrapeCity.Spreadsheet.IWorkbook workbook, object arg2) { }
        public void Import(global::System.Xml.XmlReader reader) { }
        public static object CreateArgbColor(int argb) => default!;
        public static global::GrapeCity.Core.SchemeColor CreateThemeColor(global::GrapeCity.Spreadsheet.SchemeThemeColors background1) => default!;
        public double? GetColorTransform(global::GrapeCity.Core.ColorTransformType type) => default!;
    }
}
