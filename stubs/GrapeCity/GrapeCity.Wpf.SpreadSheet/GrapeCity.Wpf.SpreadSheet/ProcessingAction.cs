// Stand-in for GrapeCity.Wpf.SpreadSheet.ProcessingAction (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class ProcessingAction
    {
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction EditingTabStrip { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.ProcessingAction Editing { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction None { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction ModifyTable { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction DragCellRange { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction Selecting { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction Others { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.ProcessingAction SheetRenaming { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction EditingIMECellEditor { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction EditingframeCellEditor { get; set; }
        public static global::GrapeCity.Wpf.SpreadSheet.ProcessingAction ExpandingDynamicArray { get; set; }
    }
}
