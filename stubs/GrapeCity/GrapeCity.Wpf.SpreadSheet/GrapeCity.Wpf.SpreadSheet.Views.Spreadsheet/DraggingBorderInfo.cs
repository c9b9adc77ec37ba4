// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.DraggingBorderInfo (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Declares members for callers to compile against; the constructor and SetData ignore every
    /// argument, so ModelRange, SourceRange, Valid and the other members keep their defaults.
    /// </summary>
    public class DraggingBorderInfo
    {
        public int CurrentModelRow { get; set; }
        public int CurrentModelColumn { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.MousePositionOnCellPart MousePositionOnCellPart { get; set; }
        public DraggingBorderInfo(global::GrapeCity.Spreadsheet.Reference range, global::GrapeCity.Spreadsheet.Reference target, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.TableSelection tableSelection, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.MousePositionOnCellPart lastHistPositionOnCellPart, int currentRow, int currentCol, object consumerObject, global::System.Windows.Controls.ExpandDirection tooltipDirection, global::GrapeCity.Wpf.SpreadSheet.DragDropMode dragDropMode, bool isDragFill) { }
        public void SetData(global::GrapeCity.Spreadsheet.Reference range, global::GrapeCity.Spreadsheet.Reference target, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters.TableSelection tableSelection, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.MousePositionOnCellPart lastHistPositionOnCellPart, int currentRow, int currentCol, object consumerObject, global::System.Windows.Controls.ExpandDirection tooltipDirection, global::GrapeCity.Wpf.SpreadSheet.DragDropMode dragDropMode) { }
        public global::GrapeCity.Spreadsheet.Reference ModelRange;
        public bool Valid { get; set; }
        public global::GrapeCity.Spreadsheet.Reference SourceRange;
    }
}
