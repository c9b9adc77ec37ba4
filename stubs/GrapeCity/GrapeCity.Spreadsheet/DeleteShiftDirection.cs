// Stand-in for GrapeCity.Spreadsheet.DeleteShiftDirection (enum) of the spreadsheet engine: declarations written from the callers in Valrebex.WPF.Views; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public enum DeleteShiftDirection
    {
        Auto,
        Up,
    }
}
