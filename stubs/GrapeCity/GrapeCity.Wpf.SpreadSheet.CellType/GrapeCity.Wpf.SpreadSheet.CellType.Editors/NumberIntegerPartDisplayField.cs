// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberIntegerPartDisplayField (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Declares the integer-part display field members its callers use; in this stub
    /// FormatGroupSizes returns null, ParseGroupSizes leaves the collection as it is, IsInteractive
    /// gives false, and the properties only store what is set.
    /// </summary>
    public class NumberIntegerPartDisplayField : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayField
    {
        public int MinDigits { get; set; }
        public object GroupSizeArray { get; set; }
        public object GroupSeparator { get; set; }
        public global::System.Collections.ObjectModel.ObservableCollection<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IntegerItem> GroupSizes { get; set; }
        public static readonly global::System.Windows.DependencyProperty GroupSeparatorProperty = global::System.Windows.DependencyProperty.RegisterAttached("GroupSeparator", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberIntegerPartDisplayField));
        public static readonly global::System.Windows.DependencyProperty MinDigitsProperty = global::System.Windows.DependencyProperty.RegisterAttached("MinDigits", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberIntegerPartDisplayField));
        public static string FormatGroupSizes(global::System.Collections.ObjectModel.ObservableCollection<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IntegerItem> groupSizes) => default!;
        public static void ParseGroupSizes(global::System.Collections.ObjectModel.ObservableCollection<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IntegerItem> groupSizes, string value) { }
        public object groupSizeItems { get; set; }
        internal override bool IsInteractive { get => default!; }
    }
}
