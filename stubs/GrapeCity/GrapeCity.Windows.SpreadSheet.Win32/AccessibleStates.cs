// Stand-in for GrapeCity.Windows.SpreadSheet.Win32.AccessibleStates (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Windows.SpreadSheet.Win32
{
    public class AccessibleStates
    {
    }
}
