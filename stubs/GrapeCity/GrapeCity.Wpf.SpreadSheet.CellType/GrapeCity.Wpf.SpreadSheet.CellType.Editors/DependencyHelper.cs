// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DependencyHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Overloads of SetPropertyValue are picked at compile time by the field or control type and by
    /// the value type: string, int, bool or one of the pattern enums. Each also takes a dependency
    /// property and an owner type. Every body here is empty, so a call sets nothing and the target
    /// keeps whatever value it had.
    /// </summary>
    public class DependencyHelper
    {
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, string value) { }
        public static void SetPropertyValue(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.YearDigitType value) { }
        public static void SetPropertyValue(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MonthPattern value) { }
        public static void SetPropertyValue(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AmPmPattern value) { }
        public static void SetPropertyValue(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EraPattern value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DecimalGeneralFormat value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, int value) { }
        public static void SetPropertyValue(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, string value) { }
        public static void SetPropertyValue(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, int value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, bool value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.YearDigitType value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MonthPattern value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.WeekdayPattern value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Hour12Mode value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AmPmPattern value) { }
        public static void SetPropertyValue(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty property, global::System.Type ownerType, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EraPattern value) { }
    }
}
