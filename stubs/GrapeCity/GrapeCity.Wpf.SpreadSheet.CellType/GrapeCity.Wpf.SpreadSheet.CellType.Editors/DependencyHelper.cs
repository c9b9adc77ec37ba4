// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.DependencyHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class DependencyHelper
    {
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, string positivePrefix) { }
        public static void m_brt(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.YearDigitType positivePrefix) { }
        public static void m_brt(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MonthPattern positivePrefix) { }
        public static void m_brt(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AmPmPattern positivePrefix) { }
        public static void m_brt(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EraPattern positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DecimalGeneralFormat positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, int positivePrefix) { }
        public static void m_brt(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, string positivePrefix) { }
        public static void m_brt(global::System.Windows.Controls.Control @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, int positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, bool positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.YearDigitType positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.MonthPattern positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.WeekdayPattern positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.Hour12Mode positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.AmPmPattern positivePrefix) { }
        public static void m_brt(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DisplayField @field, global::System.Windows.DependencyProperty positivePatternProperty, global::System.Type arg2, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EraPattern positivePrefix) { }
    }
}
