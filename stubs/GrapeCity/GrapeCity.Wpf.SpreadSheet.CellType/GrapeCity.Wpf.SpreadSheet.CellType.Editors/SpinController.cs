// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinController (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class SpinController
    {
        public bool IsInfinity { get; set; }
        public bool Wrap { get; set; }
        public bool Enabled { get; set; }
        public bool FlickEnabled { get; set; }
        public bool SpinOnKeys { get; set; }
        public bool IsSpinnable { get; set; }
        public bool AcceptsUpAndDownKeys { get; set; }
        public bool CanSpin { get; set; }
        public bool p_axt { get; set; }
        public int p_axr { get; set; }
        public bool p_axs { get; set; }
        public bool p_axq { get; set; }
        public int Increment { get; set; }
        public bool AllowSpin { get; set; }
    }
}
