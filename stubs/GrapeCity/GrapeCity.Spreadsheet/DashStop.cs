// Stand-in for GrapeCity.Spreadsheet.DashStop (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DashStop
    {
        public double DashLength { get; set; }
        public double SpaceLength { get; set; }
    }
}
