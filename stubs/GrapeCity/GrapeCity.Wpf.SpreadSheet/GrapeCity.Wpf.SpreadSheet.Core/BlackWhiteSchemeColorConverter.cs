// Stand-in for GrapeCity.Wpf.SpreadSheet.Core.BlackWhiteSchemeColorConverter (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Core
{
    public class BlackWhiteSchemeColorConverter : global::GrapeCity.Wpf.SpreadSheet.Core.SchemeColorConverter
    {
        public BlackWhiteSchemeColorConverter(global::System.Windows.Controls.Control spread) { }
    }
}
