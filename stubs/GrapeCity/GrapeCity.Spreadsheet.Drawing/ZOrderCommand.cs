// Stand-in for GrapeCity.Spreadsheet.Drawing.ZOrderCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class ZOrderCommand
    {
        public static object BringToFront { get; set; }
        public static object BringForward { get; set; }
        public static object SendToBack { get; set; }
        public static object SendBackward { get; set; }
    }
}
