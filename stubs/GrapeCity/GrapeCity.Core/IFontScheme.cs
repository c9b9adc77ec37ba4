// Stand-in for GrapeCity.Core.IFontScheme (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Core
{
    public interface IFontScheme
    {
        global::GrapeCity.Core.IMajor Major { get; }
        global::GrapeCity.Core.IMinor Minor { get; }
    }
}
