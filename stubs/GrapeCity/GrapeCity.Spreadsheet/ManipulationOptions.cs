// Stand-in for GrapeCity.Spreadsheet.ManipulationOptions (enum) of the spreadsheet engine: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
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
        Celltype = 1 << 10,
        ClearContents = Values | Formulas,
        ValuesOnly = Values,
        PasteEverything = All,
    }
}
