// Stand-in for GrapeCity.Spreadsheet.AlignmentAttributes (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum AlignmentAttributes
    {
        WrapText,
        ShrinkToFit,
        AlignmentOrientation,
        HorizontalAlignment,
        VerticalAlignment,
        Indent,
        HAlignment,
        TextRotation,
        VAlignment,
    }
}
