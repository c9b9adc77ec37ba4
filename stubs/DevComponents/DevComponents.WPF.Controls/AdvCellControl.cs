// Stand-in for DevComponents.WPF.Controls.AdvCellControl (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvCellControl : global::System.Windows.Controls.ContentControl
    {
        public global::DevComponents.WPF.Controls.ColumnDefinition CellDefinition { get; set; }
        /// <summary>
        /// Does nothing here: ParentRow, CellDefinition and IsConnected stay unchanged, whereas the
        /// control ties the cell to its row and column.
        /// </summary>
        public void Connect(global::DevComponents.WPF.Controls.AdvRowControl ParentRow, global::DevComponents.WPF.Controls.ColumnDefinition cellDef) { }
        public void Disconnect() { }
        public int IndexInRow { get; set; }
        public bool IsConnected { get; set; }
        public bool IsEditing { get; set; }
        public bool IsSelectable { get; set; }
        protected virtual bool IsSelectableInternal { get; set; }
        public bool IsSelected { get; set; }
        public global::DevComponents.WPF.Controls.AdvRowControl ParentRow { get; set; }
        public static readonly global::System.Windows.RoutedEvent SelectedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("Selected", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(AdvCellControl));
        public static readonly global::System.Windows.RoutedEvent UnselectedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("Unselected", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(AdvCellControl));
    }
}
