// Stand-in for GrapeCity.Wpf.SpreadSheet.Helper (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class Helper
    {
        public static global::GrapeCity.Wpf.SpreadSheet.Helper SpreadsheetHelper { get; set; }
        public T FindFirstVisualParent<T>(global::System.Windows.DependencyObject originalSource) => default!;
    }
}
