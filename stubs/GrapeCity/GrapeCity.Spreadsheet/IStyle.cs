// Stand-in for GrapeCity.Spreadsheet.IStyle (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IStyle
    {
        bool WrapText { get; set; }
        int Orientation { get; set; }
        global::GrapeCity.Spreadsheet.IBorders Borders { get; }
        global::GrapeCity.Spreadsheet.IFont Font { get; }
        global::GrapeCity.Spreadsheet.IInterior Interior { get; }
        string NumberFormat { get; set; }
        global::GrapeCity.Spreadsheet.HorizontalAlignment HorizontalAlignment { get; set; }
        global::GrapeCity.Spreadsheet.VerticalAlignment VerticalAlignment { get; set; }
        int IndentLevel { get; set; }
        bool Locked { get; set; }
        bool ShrinkToFit { get; set; }
        bool BuiltIn { get; set; }
        bool? IncludeAlignment { get; set; }
        bool? IncludeBorder { get; set; }
        bool? IncludeFont { get; set; }
        bool? IncludeNumber { get; set; }
        bool? IncludePatterns { get; set; }
        bool? IncludeProtection { get; set; }
        string Name { get; set; }
        void Delete();
    }
}
