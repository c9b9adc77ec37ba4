// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Every member here is a bare declaration: the methods do nothing or return the type's
    /// default, so GetItemText and GetItemValue give null and GetItemIndex gives 0. The CLR
    /// properties are plain auto-properties with no link to the registered dependency properties.
    /// Setting SelectedIndex or Items only stores the value, and neither OnSelectionChanged nor
    /// OnTextChanged is called. The dependency properties are registered as attached, typed object,
    /// with no metadata, so an unset one reads as null, and unboxing that null to bool, int or
    /// double throws. No command bindings are added for SpinUpCommand or SpinDownCommand, so
    /// executing them runs nothing.
    /// </summary>
    public class GcComboBox : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditBase
    {
        protected virtual void OnTextChanged(global::System.Windows.RoutedEventArgs a) { }
        protected virtual void OnSelectionChanged(global::System.Windows.Controls.SelectionChangedEventArgs a) { }
        protected virtual void OnDropDownOpened(global::System.EventArgs a) { }
        protected virtual void OnDropDownClosed(global::System.EventArgs a) { }
        public static readonly global::System.Windows.Input.RoutedCommand SpinUpCommand = new global::System.Windows.Input.RoutedCommand("SpinUpCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.Input.RoutedCommand SpinDownCommand = new global::System.Windows.Input.RoutedCommand("SpinDownCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty ContentPathProperty = global::System.Windows.DependencyProperty.RegisterAttached("ContentPath", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty SelectedValuePathProperty = global::System.Windows.DependencyProperty.RegisterAttached("SelectedValuePath", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty ItemsSourceProperty = global::System.Windows.DependencyProperty.RegisterAttached("ItemsSource", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty DropDownButtonStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownButtonStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty AutoSelectProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoSelect", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty IsAutoSelectCaseSensitiveProperty = global::System.Windows.DependencyProperty.RegisterAttached("IsAutoSelectCaseSensitive", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty IsEditableProperty = global::System.Windows.DependencyProperty.RegisterAttached("IsEditable", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty IsSelectableProperty = global::System.Windows.DependencyProperty.RegisterAttached("IsSelectable", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty AlternatingItemBackgroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("AlternatingItemBackground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty AlternationCountProperty = global::System.Windows.DependencyProperty.RegisterAttached("AlternationCount", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty ItemBackgroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("ItemBackground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty DropDownWidthProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownWidth", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty AutoOpenDropDownProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoOpenDropDown", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty DropDownControlStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownControlStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty DropDownWindowStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownWindowStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty FocusDropDownControlOnOpenProperty = global::System.Windows.DependencyProperty.RegisterAttached("FocusDropDownControlOnOpen", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty StaysOpenOnEditProperty = global::System.Windows.DependencyProperty.RegisterAttached("StaysOpenOnEdit", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty MaxDropDownItemsProperty = global::System.Windows.DependencyProperty.RegisterAttached("MaxDropDownItems", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty MaxDropDownHeightProperty = global::System.Windows.DependencyProperty.RegisterAttached("MaxDropDownHeight", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty UseMultipleColumnProperty = global::System.Windows.DependencyProperty.RegisterAttached("UseMultipleColumn", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty CanUserResizeColumnsProperty = global::System.Windows.DependencyProperty.RegisterAttached("CanUserResizeColumns", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty CanUserSortColumnsProperty = global::System.Windows.DependencyProperty.RegisterAttached("CanUserSortColumns", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty HorizontalGridLineStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("HorizontalGridLineStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty HorizontalGridLineBrushProperty = global::System.Windows.DependencyProperty.RegisterAttached("HorizontalGridLineBrush", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty VerticalGridLineStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("VerticalGridLineStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty ItemContainerStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("ItemContainerStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty ItemTemplateProperty = global::System.Windows.DependencyProperty.RegisterAttached("ItemTemplate", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public static readonly global::System.Windows.DependencyProperty VerticalGridLineBrushProperty = global::System.Windows.DependencyProperty.RegisterAttached("VerticalGridLineBrush", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcComboBox));
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Items Items { get; set; }
        public string GetItemText(object arg0) => default!;
        public int SelectedIndex { get; set; }
        public int GetItemIndex(int index) => default!;
        public bool AllowDropDownOpen { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility DropDownButtonVisibility { get; set; }
        public static object GetItemValue(object arg0, string selectedValuePath) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ExitOnLeftRightKey ExitOnLeftRightKey { get; set; }
        public global::System.Windows.Media.Brush EditableBackground { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility SpinButtonVisibility { get; set; }
    }
}
