// Stand-in for GrapeCity.Spreadsheet.BorderLineStyle (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum BorderLineStyle
    {
        Hair,
        None,
        Double,
        SlantedDashDot,
        Thin,
        Mixed,
        Array,
        Dotted,
        DashDotDot,
        DashDot,
        Dashed,
        MediumDashDotDot,
        MediumDashDot,
        MediumDashed,
        Medium,
        Thick,
        Continuous,
        Unspecified,
    }
}
