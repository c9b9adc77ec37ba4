// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcListBox (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Every method returns the default or does nothing. m_emp, both GetListItem overloads,
    /// GetDataItem and FindFirstItem give null, ContainsItem and m_emq/m_emr give false, and m_nk,
    /// m_emw and m_eoq give 0. m_eoy and m_eoz return null rather than an empty array, so reading
    /// Length or indexing the result throws. SelectedIndex, SelectionMode and Columns only store
    /// what is set. RaiseSelectionChanged, ApplySort and the column change callbacks ignore their
    /// arguments, so no selection, sort or width change takes effect.
    /// </summary>
    public class GcListBox : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlBase
    {
        public global::System.Windows.Controls.ItemContainerGenerator ItemContainerGenerator { get; set; }
        internal global::ColumnSorter Sorter { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IItems Items { get; set; }
        public double p_erd { get; set; }
        public global::System.Windows.Controls.SelectionMode SelectionMode { get; set; }
        public bool IsActive { get; set; }
        public void RaiseSelectionChanged(global::System.Collections.Generic.List<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase> removedList, global::System.Collections.Generic.List<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase> addList) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemsPresenter ItemsPresenter { get; set; }
        public global::System.Windows.Controls.ScrollContentPresenter ScrollContentPresenter { get; set; }
        public double[] m_eoy() => default!;
        public double[] m_eoz() => default!;
        public global::System.Windows.Controls.ScrollViewer ScrollViewer { get; set; }
        public global::System.Windows.Controls.ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase m_emp(double firstIndex, global::System.Windows.Controls.Primitives.GeneratorDirection backward, bool arg2, bool? arg3 = default, bool arg4 = default) => default!;
        public int m_nk(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase item) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListHeadersPresenter ListHeadersPresenter { get; set; }
        public global::System.Windows.Controls.Primitives.ScrollEventType _elc { get; set; }
        public bool UseMultipleColumn { get; set; }
        public bool p_erc { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IGcListBoxColumns Columns { get; set; }
        public bool p_ero { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IItemsGenerator ItemsGenerator { get; set; }
        public double MaxItemWidth { get; set; }
        public bool m_emq(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase lastRealizedItem) => default!;
        public bool m_emr(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase firstRealizedItem) => default!;
        public int SelectedIndex { get; set; }
        public double p_erb { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_erh p_erh { get; set; }
        public void m_eph(global::System.Windows.Input.KeyEventArgs e) { }
        public void m_epq(bool arg0) { }
        public void m_eps(bool arg0 = default) { }
        public void m_epk(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase item, bool extendSelection) { }
        public int m_eoq() => default!;
        public int m_emw(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase item) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IHorizontalScrollBar HorizontalScrollBar { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IVerticalScrollBar VerticalScrollBar { get; set; }
        public void m_eox() { }
        public global::System.Windows.Style SubItemStyle { get; set; }
        public global::System.Windows.Style ItemCheckBoxStyle { get; set; }
        public int MinColumnWidth { get; set; }
        public double MaxColumnWidth { get; set; }
        public void OnColumnMaxWidthChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0, double oldValue) { }
        public void OnColumnMinWidthChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0, double oldValue) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListBoxLength ColumnWidth { get; set; }
        public void OnColumnWidthChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0) { }
        public global::System.Windows.Style HeaderStyle { get; set; }
        public bool CanUserResizeColumns { get; set; }
        public bool CanUserSortColumns { get; set; }
        public void ApplySort(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0, global::System.ComponentModel.ListSortDirection? arg1) { }
        public void OnColumnSubItemStyleChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0, global::System.Windows.Style oldSubItemStyle) { }
        public void OnColumnVisibilityChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0) { }
        public void OnMemberPathChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0) { }
        public void OnColumnElementStyleChanged(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0) { }
        public bool ContainsItem(object item) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem GetListItem(object item) => default!;
        public object GetDataItem(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem listItem) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem GetListItem(int a, bool b) => default!;
        public object UIElementParent { get; set; }
        public object FindFirstItem(global::System.Func<object, object> arg0) => default!;
        public void CallColumnEvent(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0, string eventName) { }
        public void OnColumnUnregistered(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn arg0) { }
        public void m_epu(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_gmyItem col, double width) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase m_emp(int firstIndex, global::System.Windows.Controls.Primitives.GeneratorDirection backward, bool arg2, bool arg3 = default, bool arg4 = default) => default!;
    }
}
