// Stand-in for GrapeCity.Spreadsheet.CellProtection (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CellProtection
    {
        public bool Locked { get; set; }
        public void Reset(global::GrapeCity.Spreadsheet.CellProtectionAttributes locked) { }
        public bool IsSet(global::GrapeCity.Spreadsheet.CellProtectionAttributes locked) => default!;
        public bool IsEmpty() => default!;
    }
}
