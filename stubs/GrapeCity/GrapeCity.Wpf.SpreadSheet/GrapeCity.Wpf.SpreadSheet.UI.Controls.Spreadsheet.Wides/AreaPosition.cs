// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.Controls.Spreadsheet.Wides.AreaPosition (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI.Controls.Spreadsheet.Wides
{
    public class AreaPosition
    {
        public static int Right { get; set; }
        public static int None { get; set; }
    }
}
