// Stand-in for DigitFormatter (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class DigitFormatter : global::OperationTarget
{
    public object FormatFill(char fillChar, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState signState) => default!;
    public static string GroupDigits(string digits, int[] groupSizes, char groupSeparator) => default!;
    public global::IDecimalPoint DecimalPoint { get; set; }
    public global::IIntegerPartSegment IntegerPartSegment { get; set; }
    public global::GrapeCity.Windows.Text.OperationResult SetValue(decimal? arg0, bool arg1) => default!;
    public global::IFractionPartSegment FractionPartSegment { get; set; }
    public static bool ContainsOnly(string allowedChars, string text) => default!;
    public decimal? Value { get; set; }
    public global::IIntegerFormat IntegerFormat { get; set; }
    public global::IDecimalFormat DecimalFormat { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ValueSignControl ValueSign { get; set; }
    public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState SignState { get; set; }
    public bool SegmentsEnabled { get; set; }
    public byte MaxValue { get; set; }
    public byte MinValue { get; set; }
    public event global::System.Action<object, global::OperationEventArgs> ValueValidating;
    public void ResetSelection() { }
    public global::GrapeCity.Windows.Text.OperationResult ValidateRange(global::OperationOptions? runtimeValidateAction, bool arg1) => default!;
    public global::GrapeCity.Windows.Text.ISegment SignSuffixSegment { get; set; }
    public global::GrapeCity.Windows.Text.ISegment SignPrefixSegment { get; set; }
    public static int MaxAllowedDigits { get; set; }
    internal void SetSelection(global::GrapeCity.Windows.Text.CharPosition selIndex, global::GrapeCity.Windows.Text.CharPosition selIndex2) { }
    internal global::IntegerSegment IntegerSegment { get; set; }
    public bool SetNumbers(decimal? arg0, bool arg1) => default!;
    public global::IOwner Owner { get; set; }
    public global::DecimalSegment DecimalSegment { get; set; }
    public static object FormatGroups(string arg0, object groupSizeArray, object groupSeparator) => default!;
    public void SetSignState(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SignState positive) { }
    public static int m_agp { get; set; }
    public static int MaxTotalDigits { get; set; }
}
