// Stand-in for GrapeCity.Drawing.ImageBrush (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Drawing
{
    public class ImageBrush : global::GrapeCity.Drawing.Brush
    {
        public global::System.Windows.Media.Imaging.BitmapSource Tag { get; set; }
        public global::GrapeCity.Drawing.Data Data { get; set; }
        public string Link { get; set; }
        public bool TitlePictureAsTexture { get; set; }
        public global::GrapeCity.Drawing.TileFlipMode TileFlipMode { get; set; }
        public global::GrapeCity.Drawing.RectAlignment Alignment { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public int RightOffset { get; set; }
        public int BottomOffset { get; set; }
        public double LeftOffset { get; set; }
        public double TopOffset { get; set; }
        public ImageBrush(global::System.IO.MemoryStream ms, object arg1) { }
    }
}
