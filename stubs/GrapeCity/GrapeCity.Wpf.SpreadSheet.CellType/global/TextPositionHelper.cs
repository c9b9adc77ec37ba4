// Stand-in for TextPositionHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class TextPositionHelper
{
    internal static global::GrapeCity.Windows.Text.CharPosition GetLastPosition(global::OperationTarget target, bool arg1, bool arg2) => default!;
    internal static global::GrapeCity.Windows.Text.CharPosition m_amf(global::OperationTarget target, bool arg1, bool arg2) => default!;
    internal static global::GrapeCity.Windows.Text.CharPosition GetAdjustedSelection(global::SegmentedText2 arg0, global::GrapeCity.Windows.Text.CharPosition selStart) => default!;
    internal static global::GrapeCity.Windows.Text.CharPosition PositionCaretAfterLiterals(global::OperationTarget segments, global::GrapeCity.Windows.Text.CharPosition newPosition) => default!;
    public static int GetNextField(global::OperationTarget segments, int segmentIndex, bool arg2, bool arg3, bool arg4 = default, bool arg5 = default) => default!;
    internal static global::GrapeCity.Windows.Text.CharPosition GetSelectionPoint(global::OperationTarget segments, global::GrapeCity.Windows.Text.CharPosition mousePosition) => default!;
    public static int FindPreviousFieldIndex(global::OperationTarget segments, int segmentIndex, bool arg2, bool arg3) => default!;
    public static int FindNextFieldIndex(global::OperationTarget segments, int segmentIndex, bool arg2, bool arg3) => default!;
    internal static global::GrapeCity.Windows.Text.CharPosition m_amm(global::OperationTarget target, global::GrapeCity.Windows.Text.CharPosition s_cp) => default!;
    internal static global::GrapeCity.Windows.Text.CharPosition m_amd(global::OperationTarget target, global::GrapeCity.Windows.Text.CharPosition end) => default!;
    public static int FindCaretSegmentIndex(global::OperationTarget segments, int segmentIndex, bool arg2, bool arg3) => default!;
}
