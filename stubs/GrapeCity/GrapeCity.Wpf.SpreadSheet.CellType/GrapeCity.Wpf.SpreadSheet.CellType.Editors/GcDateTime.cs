// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Every method is empty or returns the default. GetInputContainer and m_dzq give null, and
    /// ApplyEditContext, AttachEvents, Clear and InitializeDropDown ignore their arguments. Value,
    /// MaxDate, MinDate, RecommendedValue and IsDropDownOpen are auto-properties kept apart from
    /// MaxDateProperty, MinDateProperty and RecommendedValueProperty, so writing one side leaves
    /// the other unchanged. Nothing keeps Value between MinDate and MaxDate, and no setter calls
    /// OnValueChanged. SetValueFromEditor and SetNumberFromEditor leave Value and Number as they
    /// were. The attached properties are typed object with no metadata, so an unset one reads as
    /// null. No bindings are added for SetNowCommand, SwitchDropDownCommand or
    /// ApplyRecommendedValueCommand.
    /// </summary>
    public class GcDateTime : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditorControl
    {
        internal virtual void ApplyEditContext(global::CellEditContext context) { }
        protected virtual void OnTextChanged(global::System.Windows.Controls.TextChangedEventArgs e) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValidationTrigger ValidationTrigger { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlValidatorSet ControlValidatorSet { get; set; }
        public global::System.DateTime? Value { get; set; }
        internal global::ValidationState ValidationState { get; set; }
        public static readonly global::System.Windows.DependencyProperty PromptCharProperty = global::System.Windows.DependencyProperty.RegisterAttached("PromptChar", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty ShowLiteralsProperty = global::System.Windows.DependencyProperty.RegisterAttached("ShowLiterals", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty MaxDateProperty = global::System.Windows.DependencyProperty.RegisterAttached("MaxDate", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty MinDateProperty = global::System.Windows.DependencyProperty.RegisterAttached("MinDate", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty WatermarkDisplayEmptyEraProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkDisplayEmptyEra", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty WatermarkEmptyEraProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkEmptyEra", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty WatermarkDisplayEmptyEraForegroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkDisplayEmptyEraForeground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty WatermarkEmptyEraForegroundProperty = global::System.Windows.DependencyProperty.RegisterAttached("WatermarkEmptyEraForeground", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty RecommendedValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("RecommendedValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty ShowRecommendedValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("ShowRecommendedValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty FirstDayOfWeekProperty = global::System.Windows.DependencyProperty.RegisterAttached("FirstDayOfWeek", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty IsTodayHighlightedProperty = global::System.Windows.DependencyProperty.RegisterAttached("IsTodayHighlighted", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty SpinIncrementValueProperty = global::System.Windows.DependencyProperty.RegisterAttached("SpinIncrementValue", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty SpinModeProperty = global::System.Windows.DependencyProperty.RegisterAttached("SpinMode", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty AllowDropDownOpenProperty = global::System.Windows.DependencyProperty.RegisterAttached("AllowDropDownOpen", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty AutoOpenDropDownProperty = global::System.Windows.DependencyProperty.RegisterAttached("AutoOpenDropDown", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty DropDownCalendarStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownCalendarStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty DropDownWindowStyleProperty = global::System.Windows.DependencyProperty.RegisterAttached("DropDownWindowStyle", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty FieldsEditModeProperty = global::System.Windows.DependencyProperty.RegisterAttached("FieldsEditMode", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty TabActionProperty = global::System.Windows.DependencyProperty.RegisterAttached("TabAction", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty ExitOnLastCharProperty = global::System.Windows.DependencyProperty.RegisterAttached("ExitOnLastChar", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.DependencyProperty HighlightTextProperty = global::System.Windows.DependencyProperty.RegisterAttached("HighlightText", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public void AttachEvents() { }
        public void Clear() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldSet FieldSet { get; set; }
        public GcDateTime(object arg0) { }
        public GcDateTime() { }
        protected virtual void OnDropDownClosed(global::System.EventArgs a) { }
        protected virtual void OnDropDownOpened(global::System.EventArgs a) { }
        public global::System.DateTime MaxDate { get; set; }
        public global::System.DateTime MinDate { get; set; }
        protected virtual void OnValueChanged(global::System.Windows.RoutedEventArgs a) { }
        public void SetValueFromEditor(global::System.DateTime? value) { }
        public bool p_gse { get; set; }
        public long Number { get; set; }
        public void SetNumberFromEditor(long number) { }
        public bool IsInvalidText { get; set; }
        public bool p_ecb { get; set; }
        public bool p_ech { get; set; }
        public bool p_eci { get; set; }
        public void OnDisplayFieldsCollectionChanged(global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateDisplayFieldSet DisplayFieldSet { get; set; }
        public string WatermarkDisplayEmptyEra { get; set; }
        public global::System.Collections.ICollection DisplayFields { get; set; }
        public static readonly global::System.Windows.DependencyProperty FieldSetProperty = global::System.Windows.DependencyProperty.RegisterAttached("FieldSet", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public object DefaultActiveFieldIndex { get; set; }
        public static readonly global::System.Windows.Input.RoutedUICommand SetNowCommand = new global::System.Windows.Input.RoutedUICommand("SetNowCommand", "SetNowCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.Input.RoutedUICommand SwitchDropDownCommand = new global::System.Windows.Input.RoutedUICommand("SwitchDropDownCommand", "SwitchDropDownCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public static readonly global::System.Windows.Input.RoutedUICommand ApplyRecommendedValueCommand = new global::System.Windows.Input.RoutedUICommand("ApplyRecommendedValueCommand", "ApplyRecommendedValueCommand", typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDateTime));
        public bool IsDropDownOpen { get; set; }
        public global::System.DateTime RecommendedValue { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DropDownWindow DropDownWindow { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_eck p_eck { get; set; }
        internal virtual bool IsHoverEnabled { get; set; }
        internal virtual global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.InputContainer GetInputContainer() => default!;
        internal virtual void InitializeDropDown() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateField m_dzq(object defaultActiveFieldIndex) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditMode FieldsEditMode { get; set; }
        public bool p_hhm { get; set; }
    }
}
