// Stand-in for GrapeCity.Spreadsheet.IFont (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IFont
    {
        bool Bold { get; set; }
        bool Italic { get; set; }
        string Name { get; set; }
        double Size { get; set; }
        double SizeInPixels { get; set; }
        bool Strikethrough { get; set; }
        bool Subscript { get; set; }
        bool Superscript { get; set; }
        global::GrapeCity.Spreadsheet.UnderlineStyle Underline { get; set; }
        global::GrapeCity.Spreadsheet.ThemeFont ThemeFont { get; set; }
        void ApplyFont(global::GrapeCity.Spreadsheet.Font empty);
        object Color { get; set; }
    }
}
