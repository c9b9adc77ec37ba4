/*
 * Supplies calibration-curve cell editors to the grid, accepting either a CalibrationCurveCell
 * value or that declared type; each Create builds a new editor and records it in LastCreated.
 */
using Fast.Grid;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>Inline in-cell calibration editor (Excel-like); no popup chart.</summary>
    public sealed class CalibrationCurveCellEditorFactory : ICellEditorFactory
    {
        public CalibrationCurveCellEditor? LastCreated { get; private set; }

        public bool CanEdit(System.Type valueType, object? value, System.Collections.Generic.IReadOnlyList<object?>? sourceList)
            => value is CalibrationCurveCell
            || valueType == typeof(CalibrationCurveCell);

        public ICellEditor Create() => LastCreated = new CalibrationCurveCellEditor();
    }
}
