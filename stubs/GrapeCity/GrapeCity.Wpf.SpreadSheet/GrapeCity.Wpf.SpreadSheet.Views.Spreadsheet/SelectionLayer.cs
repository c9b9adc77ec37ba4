// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.SelectionLayer (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class SelectionLayer : global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.UILayer
    {
        public static double ADJUST_CORD_SELECTION_BORDER { get; set; }
        public static double ADJUST_SIZE_SELECTION_BORDER { get; set; }
        internal SelectionLayer(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport viewport) : base(viewport) { }
        internal global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.InteractionConsumer GetConsumer(global::System.Windows.Input.MouseButtonEventArgs e) => default!;
        public void HideDraggingBorder() { }
        public override void Draw(global::GrapeCity.Wpf.SpreadSheet.PaintingContext context, int row, int column, int row2, int column2, global::System.Windows.Size availableSize) { }
        public override void Scroll(global::GrapeCity.Wpf.SpreadSheet.PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = default) { }
        public override void Clear(int row, int column, int row2, int column2) { }
    }
}
