// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ControlBase : global::System.Windows.Controls.Control
    {
        public static bool IsValidEnumValue(global::System.Type arg0, object value) => default!;
        public static bool IsEnumDefined(global::System.Type arg0, object value) => default!;
        public static bool IsValidEnumValue(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.YearDigitType value) => default!;
        public static bool IsValidEnumMember(global::System.Type arg0, object value) => default!;
        public static global::System.Windows.PropertyChangedCallback m_czd { get; set; }
        public static bool isValidEnum(global::System.Type arg0, global::System.Windows.Visibility value) => default!;
        public static void RegisterClassDefaults() { }
        internal static void OnIsEnabledChanged(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e) { }
        internal virtual void InitializeVisuals() { }
        internal virtual void ChangeVisualState(bool useTransitions) { }
        internal virtual void OnRestructureTemplate() { }
        internal virtual void OnPostApplyTemplate() { }
    }
}
