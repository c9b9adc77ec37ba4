// Stand-in for GrapeCity.Core.KnownColor (enum) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Core
{
    public enum KnownColor
    {
        White,
        Black,
        Control,
        Red,
        System_Window,
        WindowText,
    }
}
