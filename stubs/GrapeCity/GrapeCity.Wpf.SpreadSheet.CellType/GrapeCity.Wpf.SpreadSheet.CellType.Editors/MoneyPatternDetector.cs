// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.MoneyPatternDetector (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class MoneyPatternDetector
    {
        public MoneyPatternDetector(string pattern) { }
        public bool p_acf { get; set; }
        public string p_bdg { get; set; }
        public string DecimalPoint { get; set; }
        public string p_bdf { get; set; }
        public string m_bbc(decimal abs) => default!;
    }
}
