// Stand-in for GrapeCity.Spreadsheet.IShapeBase (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IShapeBase
    {
        double Rotation { get; set; }
        bool HorizontalFlip { get; }
        bool VerticalFlip { get; }
    }
}
