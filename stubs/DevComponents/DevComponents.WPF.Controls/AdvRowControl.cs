// Stand-in for DevComponents.WPF.Controls.AdvRowControl (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvRowControl : global::System.Windows.Controls.Control
    {
        public global::DevComponents.WPF.Controls.ColumnDefinitionCollection CellDefinitions { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::DevComponents.WPF.Controls.AdvCellControl> Cells { get; set; }
        /// <summary>
        /// Connect, Disconnect, CreateCell and GetCell are empty or give null in this stub, so a
        /// row gets no cells, unlike the control, which builds and looks up the row's cells.
        /// </summary>
        public void Connect(global::DevComponents.WPF.Controls.AdvTabularControl arg0, object item) { }
        public global::DevComponents.WPF.Controls.AdvCellControl CreateCell() => default!;
        public void Disconnect(bool arg0) { }
        public global::DevComponents.WPF.Controls.AdvCellControl GetCell(global::DevComponents.WPF.Controls.ColumnDefinition definition) => default!;
        public bool IsConnected { get; set; }
        public bool IsSelected { get; set; }
        public object Item { get; set; }
        public global::DevComponents.WPF.Controls.AdvTabularControl ParentTable { get; set; }
        public global::DevComponents.WPF.Controls.RowPin Pin { get; set; }
        public static readonly global::System.Windows.RoutedEvent PinChangedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("PinChanged", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(AdvRowControl));
        public enum RowSelectionState
        {
            None,
            Selected,
            AllColumnsSelected,
            CellSelectedWithin,
            SelectedInactive,
            CellSelectedWithinInactive,
            AllColumnsSelectedInactive,
        }
        public static readonly global::System.Windows.RoutedEvent SelectedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("Selected", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(AdvRowControl));
        public static readonly global::System.Windows.RoutedEvent UnselectedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("Unselected", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(AdvRowControl));
    }
}
