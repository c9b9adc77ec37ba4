// Stand-in for GrapeCity.CalcEngine.SyntaxHighlight (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class SyntaxHighlight
    {
        public void Accept(global::GrapeCity.Spreadsheet.ISyntaxHighlighter formulaSelectionFeature, int activeRow, int activeCol) { }
        public global::GrapeCity.CalcEngine.IFormula Formula { get; set; }
    }
}
