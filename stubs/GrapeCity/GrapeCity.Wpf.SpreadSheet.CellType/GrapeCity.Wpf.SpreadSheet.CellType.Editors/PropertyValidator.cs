// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.PropertyValidator (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Declares the library's argument checks with empty bodies, so every Validate and Check
    /// overload here returns without looking at its value. Out-of-range, below-minimum, negative or
    /// undefined enum arguments therefore pass with no exception in this stub. Code run against it
    /// that relies on such a check rejecting bad input sees no rejection.
    /// </summary>
    public class PropertyValidator
    {
        public static void ValidateRange(int value, int arg1, int arg2, string arg3) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DayOfWeek value, string arg2) { }
        public static void ValidateMinimum(int value, int arg1, string arg2) { }
        public static void CheckEnumValue(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.CellButtonVisibility value, string arg2) { }
        public static void CheckMinValue(int value, int arg1, string arg2) { }
        public static void CheckRange(int value, int arg1, int arg2, string arg3) { }
        public static void ValidateNonNegative(double value, string arg1) { }
        public static void ValidateValue(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditMode value, string arg2) { }
        public static void CheckMinimum(int value, int arg1, string arg2) { }
        public static void CheckEnumValue(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CrLfMode value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.TabAction value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditMode value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSpinMode value, string arg2) { }
        public static void CheckEnumValue(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.LengthUnit value, string arg2) { }
        public static void CheckEnumValue(global::System.Type arg0, global::System.Windows.TextWrapping value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.CellButtonVisibility value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValueSignControl value, string arg2) { }
        public static void ValidateEnum(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberSpinMode value, string arg2) { }
        public static void CheckEnumValue(global::System.Type arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle value, string arg2) { }
    }
}
