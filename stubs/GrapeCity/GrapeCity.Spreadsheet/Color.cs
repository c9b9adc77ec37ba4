// Stand-in for GrapeCity.Spreadsheet.Color (struct) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Declares the engine's color value type, but every factory, conversion and query here returns
    /// default: FromArgb, FromThemeColor and FromKnownColor ignore their arguments, and each
    /// Is-check gives false.
    /// </summary>
    public struct Color
    {
        public static global::GrapeCity.Spreadsheet.Color FromIndexedColor(int arg0, double arg1 = default) => default!;
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static global::GrapeCity.Spreadsheet.Color FromArgb(int arg0, int arg1 = default, int arg2 = default) => default!;
        public bool IsNoDefinedColor() => default!;
        public static global::GrapeCity.Spreadsheet.Color Auto { get; set; }
        public static global::GrapeCity.Spreadsheet.Color Empty { get; set; }
        public bool IsEmpty() => default!;
        public bool IsAutoColor() => default!;
        public static global::GrapeCity.Spreadsheet.Color FromThemeColor(global::GrapeCity.Core.ThemeColors arg0, double arg1 = default) => default!;
        public global::GrapeCity.Spreadsheet.ColorType Type { get; set; }
        public double Tint { get; set; }
        public global::System.Windows.Media.Color ToPlatformColor(global::GrapeCity.Spreadsheet.Workbook workbook) => default!;
        public static global::GrapeCity.Spreadsheet.Color FromArgb(byte a, byte r, byte g, byte b) => default!;
        public bool IsKnownColor() => default!;
        public int ToArgb() => default!;
        public static global::GrapeCity.Spreadsheet.Color FromKnownColor(global::GrapeCity.Core.KnownColor white, int arg1 = default) => default!;
        public global::GrapeCity.CalcEngine.ThemeColors ToThemeColors() => default!;
        public global::GrapeCity.Spreadsheet.IToGrayscale ToGrayscale() => default!;
        public int ToIndexedColor() => default!;
        public bool IsTransparent() => default!;
        public static global::GrapeCity.Spreadsheet.Color FromFormatColorEnum(global::GrapeCity.Spreadsheet.FormatColorEnum color) => default!;
    }
}
