// Stand-in for GrapeCity.Spreadsheet.FarPoint.MessageData.Resize (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.FarPoint.MessageData
{
    public class Resize
    {
    }
}
