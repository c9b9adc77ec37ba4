// Stand-in for GrapeCity.Wpf.SpreadSheet.ManipulationOptions (enum), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    [System.Flags]
    public enum ManipulationOptions
    {
        All = 1,
        Values = 1 << 1,
        Formulas = 1 << 2,
        Style = 1 << 3,
        Default = 0,
        Formats = 1 << 4,
        Format = 1 << 5,
        NumberFormats = 1 << 6,
        Value = 1 << 7,
        Font = 1 << 8,
        MergedCell = 1 << 9,
    }
}
