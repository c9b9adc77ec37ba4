// Stand-in for GrapeCity.Wpf.SpreadSheet.Core.SchemeColorConverter (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Core
{
    public class SchemeColorConverter
    {
        public SchemeColorConverter(global::System.Windows.Controls.Control spread) { }
        public global::System.Windows.Media.Color ConvertCore(ref global::GrapeCity.Core.SchemeColor schemeColor) => default!;
        public SchemeColorConverter() { }
    }
}
