// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.IConsumerProvider (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal interface IConsumerProvider
    {
        global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.InteractionConsumer GetConsumer(global::System.Windows.Input.MouseButtonEventArgs e);
        bool IsConsummerAvailable(global::System.Windows.Input.MouseButtonEventArgs e);
        bool IsAllowSelectionLayerHandleRightClick();
        bool ShouldStopEditing(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::System.Windows.Input.MouseButtonEventArgs e);
    }
}
