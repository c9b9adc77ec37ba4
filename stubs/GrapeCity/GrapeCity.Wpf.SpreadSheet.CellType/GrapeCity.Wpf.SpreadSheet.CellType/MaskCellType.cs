// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.MaskCellType (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    /// <summary>
    /// Declares a spreadsheet cell type configured by a field set, prompt and literal display,
    /// spin, watermark and input-method settings. In this stub the properties only store values,
    /// UpdateProperties and SetValue do nothing, and the ICellType members return null.
    /// </summary>
    public class MaskCellType : global::GrapeCity.Spreadsheet.ICellType
    {
        public void UpdateProperties() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldSet FieldSet { get; set; }
        public bool? ShowRecommendedValue { get; set; }
        public string RecommendedValue { get; set; }
        public bool? ExitOnLastChar { get; set; }
        public bool? AutoConvert { get; set; }
        public bool? IsReadOnly { get; set; }
        public bool UseTextAsValue { get; set; }
        public object TabAction { get; set; }
        public object EditMode { get; set; }
        public object HighlightText { get; set; }
        public double SelectionOpacity { get; set; }
        public char PromptChar { get; set; }
        public global::System.Windows.TextTrimming TextTrimming { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals ShowLiterals { get; set; }
        public bool? AllowSpin { get; set; }
        public bool? SpinAllowWrap { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.CellButtonVisibility SpinButtonVisibility { get; set; }
        public decimal SpinIncrement { get; set; }
        public decimal DefaultActiveFieldIndex { get; set; }
        public string WatermarkNull { get; set; }
        public string WatermarkDisplayNull { get; set; }
        public bool IsInputMethodEnabled { get; set; }
        public global::System.Windows.Input.InputMethodState ImeState { get; set; }
        public global::System.Windows.Input.InputScope InputScope { get; set; }
        public global::System.Windows.Input.ImeConversionModeValues ImeConversionMode { get; set; }
        public global::System.Windows.Input.ImeSentenceModeValues ImeSentenceMode { get; set; }
        public void SetValue(string arg0, object arg1) { }
        object global::GrapeCity.Spreadsheet.ICellType.Parse(string str) => default!;
        global::GrapeCity.Spreadsheet.IFormatter global::GrapeCity.Spreadsheet.ICellType.GetFormatter(global::System.Globalization.CultureInfo culture) => default!;
        global::GrapeCity.Spreadsheet.NumberFormat global::GrapeCity.Spreadsheet.ICellType.ToNumberFormat() => default!;
    }
}
