// Stand-in for DevComponents.WPF.Controls.ColumnDefinition (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Relays every dependency property change on the column through its PropertyChanged event,
    /// after the base handling. In this stub the registered dependency properties are typed object
    /// and have no metadata, so they accept any value. The like-named plain properties, such as Pin
    /// or Visibility, are not backed by them, so setting those raises no event. PrepareCell,
    /// RegisterWidthForAutoSize and UserSetPixelWidth do nothing, and
    /// GetPropertyNameForSortDescription returns null.
    /// </summary>
    public class ColumnDefinition : global::System.Windows.FrameworkContentElement
    {
        /// <summary>Occurs when a dependency property of the column changes.</summary>
        public event global::System.Windows.DependencyPropertyChangedEventHandler PropertyChanged;
        protected override void OnPropertyChanged(global::System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            PropertyChanged?.Invoke(this, e);
        }
        public void PrepareCell(global::System.Windows.FrameworkElement element, object item) { }
        public static readonly global::System.Windows.DependencyProperty AllowColumnResizeProperty = global::System.Windows.DependencyProperty.Register("AllowColumnResize", typeof(object), typeof(ColumnDefinition));
        public static readonly global::System.Windows.DependencyProperty BackgroundProperty = global::System.Windows.DependencyProperty.Register("Background", typeof(object), typeof(ColumnDefinition));
        public string BindingMemberPath { get; set; }
        public static readonly global::System.Windows.DependencyProperty CellHorizontalContentAlignmentProperty = global::System.Windows.DependencyProperty.Register("CellHorizontalContentAlignment", typeof(object), typeof(ColumnDefinition));
        public bool CellIsEditable { get; set; }
        public static readonly global::System.Windows.DependencyProperty CellPaddingProperty = global::System.Windows.DependencyProperty.Register("CellPadding", typeof(object), typeof(ColumnDefinition));
        public static readonly global::System.Windows.DependencyProperty CellStyleProperty = global::System.Windows.DependencyProperty.Register("CellStyle", typeof(object), typeof(ColumnDefinition));
        public static readonly global::System.Windows.DependencyProperty CellVerticalContentAlignmentProperty = global::System.Windows.DependencyProperty.Register("CellVerticalContentAlignment", typeof(object), typeof(ColumnDefinition));
        public global::DevComponents.WPF.Controls.ColumnSort ColumnSort { get; set; }
        public static readonly global::System.Windows.DependencyProperty ColumnSortProperty = global::System.Windows.DependencyProperty.Register("ColumnSort", typeof(object), typeof(ColumnDefinition));
        public global::DevComponents.WPF.Controls.EditorSettings EditorSettings { get; set; }
        public string GetPropertyNameForSortDescription() => default!;
        public static readonly global::System.Windows.DependencyProperty GridLineBrushProperty = global::System.Windows.DependencyProperty.Register("GridLineBrush", typeof(object), typeof(ColumnDefinition));
        public global::System.Windows.Visibility GridLineVisibility { get; set; }
        public static readonly global::System.Windows.DependencyProperty GridLineVisibilityProperty = global::System.Windows.DependencyProperty.Register("GridLineVisibility", typeof(object), typeof(ColumnDefinition));
        public double GridLineWidth { get; set; }
        public static readonly global::System.Windows.DependencyProperty GridLineWidthProperty = global::System.Windows.DependencyProperty.Register("GridLineWidth", typeof(object), typeof(ColumnDefinition));
        public bool HasUserSetPixelWidth { get; set; }
        public string Header { get; set; }
        public static readonly global::System.Windows.DependencyProperty HeaderBackgroundProperty = global::System.Windows.DependencyProperty.Register("HeaderBackground", typeof(object), typeof(ColumnDefinition));
        public static readonly global::System.Windows.DependencyProperty HeaderBorderThicknessProperty = global::System.Windows.DependencyProperty.Register("HeaderBorderThickness", typeof(object), typeof(ColumnDefinition));
        public global::DevComponents.WPF.Controls.ColumnHeaderClickBehavior HeaderClickBehavior { get; set; }
        public static readonly global::System.Windows.DependencyProperty HeaderClickBehaviorProperty = global::System.Windows.DependencyProperty.Register("HeaderClickBehavior", typeof(object), typeof(ColumnDefinition));
        public static readonly global::System.Windows.DependencyProperty HeaderClickModeProperty = global::System.Windows.DependencyProperty.Register("HeaderClickMode", typeof(object), typeof(ColumnDefinition));
        public static readonly global::System.Windows.DependencyProperty HorizontalContentAlignmentProperty = global::System.Windows.DependencyProperty.Register("HorizontalContentAlignment", typeof(object), typeof(ColumnDefinition));
        public int IndexInParent { get; set; }
        public bool IsAutoSizing { get; set; }
        public bool IsCellSelectedWithin { get; set; }
        public static readonly global::System.Windows.DependencyProperty IsCellSelectedWithinProperty = global::System.Windows.DependencyProperty.Register("IsCellSelectedWithin", typeof(object), typeof(ColumnDefinition));
        public bool IsColumnVirtualized { get; set; }
        public bool IsLocked { get; set; }
        public bool IsSelectable { get; set; }
        public static readonly global::System.Windows.DependencyProperty IsSelectableProperty = global::System.Windows.DependencyProperty.Register("IsSelectable", typeof(object), typeof(ColumnDefinition));
        public bool IsSelected { get; set; }
        public static readonly global::System.Windows.DependencyProperty IsSelectedProperty = global::System.Windows.DependencyProperty.Register("IsSelected", typeof(object), typeof(ColumnDefinition));
        public global::System.Windows.Thickness Padding { get; set; }
        public static readonly global::System.Windows.DependencyProperty PaddingProperty = global::System.Windows.DependencyProperty.Register("Padding", typeof(object), typeof(ColumnDefinition));
        public global::DevComponents.WPF.Controls.ColumnDefinitionCollection ParentCollection { get; set; }
        public global::DevComponents.WPF.Controls.ColumnPin Pin { get; set; }
        public static readonly global::System.Windows.DependencyProperty PinProperty = global::System.Windows.DependencyProperty.Register("Pin", typeof(object), typeof(ColumnDefinition));
        public double PixelWidth { get; set; }
        public void RegisterWidthForAutoSize(double width) { }
        public static readonly global::System.Windows.DependencyProperty ShowHeaderProperty = global::System.Windows.DependencyProperty.Register("ShowHeader", typeof(object), typeof(ColumnDefinition));
        public int SortPriorityLevel { get; set; }
        public static readonly global::System.Windows.DependencyProperty SortPriorityLevelProperty = global::System.Windows.DependencyProperty.Register("SortPriorityLevel", typeof(object), typeof(ColumnDefinition));
        public void UserSetPixelWidth(double num) { }
        public static readonly global::System.Windows.DependencyProperty VerticalContentAlignmentProperty = global::System.Windows.DependencyProperty.Register("VerticalContentAlignment", typeof(object), typeof(ColumnDefinition));
        public global::System.Windows.Visibility Visibility { get; set; }
        public static readonly global::System.Windows.DependencyProperty VisibilityProperty = global::System.Windows.DependencyProperty.Register("Visibility", typeof(object), typeof(ColumnDefinition));
        public global::System.Windows.GridLength Width { get; set; }
    }
}
