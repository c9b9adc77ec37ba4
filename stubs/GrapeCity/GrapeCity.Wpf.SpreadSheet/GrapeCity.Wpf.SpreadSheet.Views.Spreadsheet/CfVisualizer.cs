// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.CfVisualizer (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class CfVisualizer : global::System.Windows.UIElement
    {
        public CfVisualizer(object context, object cellData) { }
        public void SetIndex(int index) { }
    }
}
