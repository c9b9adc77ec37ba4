// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.ISpread (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public interface ISpread
    {
        global::GrapeCity.Spreadsheet.Workbook Workbook { get; }
        double Width { get; set; }
        double Height { get; set; }
        global::System.Windows.Thickness Margin { get; set; }
        global::GrapeCity.Wpf.SpreadSheet.Dialogs.IActiveSheet ActiveSheet { get; }
        object ViewMode { get; set; }
    }
}
