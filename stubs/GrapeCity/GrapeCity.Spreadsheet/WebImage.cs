// Stand-in for GrapeCity.Spreadsheet.WebImage (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class WebImage : global::GrapeCity.CalcEngine.CellImage
    {
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public bool Connected { get; set; }
        public bool IsPaintable { get; set; }
        public object Data { get; set; }
        public string Value { get; set; }
        public int ClipX { get; set; }
        public int ClipY { get; set; }
        public int ClipWidth { get; set; }
        public int ClipHeight { get; set; }
        public bool Load(bool arg0, bool hasFlag) => default!;
    }
}
