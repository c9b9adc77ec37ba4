// Stand-in for GrapeCity.Wpf.SpreadSheet.IFormulaEditor (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public interface IFormulaEditor
    {
        bool FocusOnWorkingSheet { get; }
        bool IsAppendingMode { get; set; }
        bool CanChangeReferenceSource { get; }
        bool IncludeReferenceSource { get; }
        bool IncludeStructureObjectReference { get; }
        bool StartWithEqualSign { get; }
        void SelectEntireText();
        global::GrapeCity.CalcEngine.Expression GetTableSelectionExpression(global::GrapeCity.Spreadsheet.Table table, global::GrapeCity.CalcEngine.StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId);
        event global::System.EventHandler TextChanged;
        event global::System.EventHandler FormulaChanged;
        event global::System.EventHandler<global::System.Windows.Input.KeyEventArgs> OnKeyDown;
        event global::System.EventHandler Clicked;
        bool IsSupportedFormula { get; }
        global::System.Windows.Media.Brush Foreground { get; }
        int CurrentPosition { get; }
        int SelectionStart { get; set; }
        int SelectionLength { get; }
        string Text { get; set; }
        bool FormulaAsRelative { get; }
        void ApplyStyleForRange(int charIndex, int charLength, global::System.Windows.Media.Brush color);
    }
}
