// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.BatchUpdater (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class BatchUpdater
    {
        public void m_bvk() { }
        public void m_bvl() { }
        public bool p_bvm { get; set; }
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public bool CanRefresh { get; set; }
    }
}
