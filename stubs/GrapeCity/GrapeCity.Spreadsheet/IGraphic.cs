// Stand-in for GrapeCity.Spreadsheet.IGraphic (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IGraphic
    {
        int Width { get; set; }
        int Height { get; set; }
        double Brightness { get; set; }
        double Contrast { get; set; }
        global::GrapeCity.Spreadsheet.PictureColorType ColorType { get; set; }
        global::System.IO.Stream Data { get; }
        void Reset();
        string Filename { get; set; }
        bool LockAspectRatio { get; set; }
        bool RelativeOriginalSize { get; set; }
    }
}
