// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Every method is empty or returns the default, and Value, MinValue, MaxValue and
    /// RecommendedValue are auto-properties with no link to MaxValueProperty, MinValueProperty or
    /// RecommendedValueProperty. Setting Value neither applies MinValue, MaxValue or CoercesValue
    /// nor calls OnValueChanged, and SetValueInternal leaves Value as it was. CoerceValueInternal
    /// returns null for any input, GetTemplateChild and GetInputContainer give null, and UpdateText
    /// and UpdateDisplayState change nothing. The attached properties are typed object with no
    /// metadata, so an unset one reads as null. No bindings are added for the routed UI commands.
    /// </summary>
    public class GcNumber : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditorControl
    {
        public decimal? Value { get; set; }
        public object GetTemplateChild(object m_gag) => default!;
        protected virtual void OnValueChanged(global::System.Windows.RoutedEventArgs e) { }
        public bool CoercesValue { get; set; }
        public void SetValueInternal(decimal? value) { }
        public void UpdateDisplayState() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValidationTrigger ValidationTrigger { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlValidatorSet ControlValidatorSet { get; set; }
        internal global::ValidationState ValidationState { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldSet FieldSet { get; set; }
        public static readonly global::System.Windows.DependencyProperty FieldSetProperty = global::System.Windows.DependencyProperty.RegisterAttached("FieldSet", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public decimal RecommendedValue { get; set; }
        public decimal MaxValue { get; set; }
        public decimal MinValue { get; set; }
        public static readonly global::System.Windows.DependencyProperty RecommendedValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("RecommendedValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public global::System.Collections.ICollection DisplayFields { get; set; }
        public static readonly global::System.Windows.Input.RoutedUICommand SwitchDropDownCommand = new global::System.Windows.Input.RoutedUICommand("SwitchDropDownCommand", "SwitchDropDownCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        /// <summary>
        /// Unlike the routed commands beside it, which are created when the type loads,
        /// ThreeZeroCommand is a static auto-property and stays null until some code assigns it.
        /// </summary>
        public static global::System.Windows.Input.ICommand ThreeZeroCommand { get; set; }
        public static readonly global::System.Windows.Input.RoutedUICommand SetZeroCommand = new global::System.Windows.Input.RoutedUICommand("SetZeroCommand", "SetZeroCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.Input.RoutedUICommand SwitchSignCommand = new global::System.Windows.Input.RoutedUICommand("SwitchSignCommand", "SwitchSignCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.Input.RoutedUICommand ApplyRecommendedValueCommand = new global::System.Windows.Input.RoutedUICommand("ApplyRecommendedValueCommand", "ApplyRecommendedValueCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public bool IsDropDownOpen { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownWindow DropDownWindow { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IRecommendedValueAdapter RecommendedValueAdapter { get; set; }
        public static readonly global::System.Windows.DependencyProperty MaxValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("MaxValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty MinValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("MinValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty WatermarkDisplayZeroProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkDisplayZero", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty WatermarkZeroProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkZero", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty WatermarkDisplayZeroForegroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkDisplayZeroForeground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty WatermarkZeroForegroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkZeroForeground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty NegativeForegroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("NegativeForeground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty ShowRecommendedValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("ShowRecommendedValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty AllowDeleteToNullProperty = global::System.Windows.DependencyProperty.RegisterAttached("AllowDeleteToNull", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty SpinIncrementValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("SpinIncrementValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty SpinModeProperty = global::System.Windows.DependencyProperty.RegisterAttached("SpinMode", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty AllowDropDownOpenProperty = global::System.Windows.DependencyProperty.RegisterAttached("AllowDropDownOpen", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty AutoOpenDropDownProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoOpenDropDown", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty DropDownCalculatorStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownCalculatorStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty DropDownWindowStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownWindowStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty DropDownButtonStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownButtonStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public static readonly global::System.Windows.DependencyProperty SpinButtonStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("SpinButtonStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValueSignControl ValueSign { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility SpinButtonVisibility { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ButtonVisibility DropDownButtonVisibility { get; set; }
        public global::System.Windows.Style SpinButtonStyle { get; set; }
        public global::System.Windows.Style DropDownButtonStyle { get; set; }
        public bool AllowDeleteToNull { get; set; }
        public void UpdateText() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet DisplayFieldSet { get; set; }
        public bool ShowRecommendedValue { get; set; }
        public global::System.Windows.Media.Brush NegativeForeground { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_ebz p_ebz { get; set; }
        public GcNumber(object arg0) { }
        public GcNumber() { }
        protected virtual void OnDropDownClosed(global::System.EventArgs e) { }
        protected virtual void OnDropDownOpened(global::System.EventArgs e) { }
        public void OnDisplayFieldsCollectionChanged(global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { }
        internal virtual void ApplyLayoutState(global::CellEditContext e) { }
        protected virtual void OnTextChanged(global::System.Windows.Controls.TextChangedEventArgs e) { }
        public string WatermarkDisplayZero { get; set; }
        internal virtual bool UsesCustomLayout { get; set; }
        internal virtual global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer GetInputContainer() => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState SignState { get; set; }
        public decimal? CoerceValueInternal(decimal? value, bool arg1) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberSpinMode SpinMode { get; set; }
        public bool p_hhm { get; set; }
        public bool IsRestoring { get; set; }
        public bool FieldsInitialized { get; set; }
        public static readonly global::System.Windows.RoutedEvent ValueChangedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("ValueChanged", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcNumber));
        /// <summary>
        /// Adding and removing handlers goes through AddHandler and RemoveHandler on the registered
        /// bubbling ValueChangedEvent, but no code in this class raises that event, so attached
        /// handlers run only if something else raises it.
        /// </summary>
        public event global::System.Windows.RoutedEventHandler ValueChanged { add { AddHandler(ValueChangedEvent, value); } remove { RemoveHandler(ValueChangedEvent, value); } }
    }
}
