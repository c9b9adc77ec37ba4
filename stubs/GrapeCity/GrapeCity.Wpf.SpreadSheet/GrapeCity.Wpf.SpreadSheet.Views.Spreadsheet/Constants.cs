// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Constants (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class Constants
    {
        public static int NEWROW_MODELINDEX { get; set; }
        public static int ROWINDEX_INFINITE { get; set; }
    }
}
