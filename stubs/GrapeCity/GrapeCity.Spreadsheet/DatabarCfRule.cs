// Stand-in for GrapeCity.Spreadsheet.DatabarCfRule (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DatabarCfRule : global::GrapeCity.Spreadsheet.CfRule
    {
        public global::GrapeCity.Spreadsheet.CfValue GetValue(int arg0) => default!;
        public global::GrapeCity.Spreadsheet.Color FillColor { get; set; }
        public bool ShowValue { get; set; }
        public bool Gradient { get; set; }
        public bool ShowBorder { get; set; }
        public global::GrapeCity.Spreadsheet.DatabarDirection Direction { get; set; }
        public global::GrapeCity.Spreadsheet.Color BorderColor { get; set; }
        public global::GrapeCity.Spreadsheet.Color NegativeBorderColor { get; set; }
        public global::GrapeCity.Spreadsheet.Color NegativeFillColor { get; set; }
        public bool UseNegativeFillColor { get; set; }
        public bool UseNegativeBorderColor { get; set; }
        public global::GrapeCity.Spreadsheet.DatabarAxisPosition AxisPosition { get; set; }
        public global::GrapeCity.Spreadsheet.Color AxisColor { get; set; }
    }
}
