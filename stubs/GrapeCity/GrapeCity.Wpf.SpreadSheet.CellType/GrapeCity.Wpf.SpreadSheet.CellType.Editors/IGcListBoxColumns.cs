// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IGcListBoxColumns (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface IGcListBoxColumns : global::System.Collections.Generic.IEnumerable<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn>
    {
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn p_gnl { get; }
        global::System.Collections.Generic.IEnumerable<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_gmyItem> m_gmy(bool arg0);
        void m_gne(double arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem item, out double widthToUse, out double heightToUse, out double maxHeightFromXCols);
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn m_gmz(global::System.Windows.Visibility[] arg0);
        int m_gng(bool arg0);
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn m_gnj();
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn m_gni(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn listColumn);
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn m_gnh(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn ownerColumn);
        global::System.Collections.Generic.IEnumerable<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn> GetColumns(bool arg0);
        int IndexOf(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0);
    }
}
