/*
 * Draws the small square expand/collapse glyph shown in pivot table cells and toggles the matching
 * pivot item on a left click. GetBtnSize computes the size in device pixels from zoom and DPI, and
 * MeasureOverride and OnRender convert it to device-independent units. Execute finds the enclosing
 * PivotTableCell and asks it for the pivot item. TogglePivotFieldItem then issues the toggle
 * command through the workbook set's command manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.PivotTables;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using Color = System.Windows.Media.Color;

namespace GrapeCity.Wpf.SpreadSheet.CellTypes
{
    internal class ExpandCollapseButton : Control, IMouseDownIconCommand
    {
        private const int DEFAULT_SIZE = 9;
        private static Color ExpandCollapseBackgroundColor => Color.FromRgb(227, 227, 227);
        private static Color ExpandCollapseBorderColor => Color.FromRgb(170, 181, 201);
        private static Color GlyphColor => Color.FromRgb(61, 78, 124);

        private readonly double _zoomFactor;
        private readonly bool _collapsed;

        /// <summary>
        /// Padding given by the creator and exposed to other code; drawing uses its own inner
        /// padding instead.
        /// </summary>
        internal readonly double IconPadding;

        public ExpandCollapseButton(bool collapsed, double zoomFactor, double padding)
        {
            var dpiScaleX = VisualTreeHelper.GetDpi(this).DpiScaleX;
            _collapsed = collapsed;
            _zoomFactor = zoomFactor;
            this.IconPadding = padding;
            this.UseLayoutRounding = true;
            this.Cursor = Cursors.Arrow;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var dpiScaleX = VisualTreeHelper.GetDpi(this).DpiScaleX;
            // GetBtnSize works in device pixels, so dividing by the DPI scale gives DIPs; at 96
            // DPI and zoom 1 the result is 9 by 9.
            var size = GetBtnSize(_zoomFactor, dpiScaleX * 96d) / dpiScaleX;
            return new Size(size, size);
        }

        protected override void OnRender(DrawingContext dc)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            var dpiScale = dpi.DpiScaleX;
            // pixelScale is one device pixel expressed in DIPs. It is used for the border width
            // and corner radius, so the border stays one pixel thick at any DPI.
            var pixelScale = 1 / dpiScale;
            var iconSize = GetBtnSize(_zoomFactor, dpiScale * 96d) * pixelScale;
            var middle = iconSize / 2;

            var xEdgeOffset = 0d;
            var yEdgeOffset = 0d;

            // Because of the way pixels (and rendering) work on WPF, we need to adjust the border so it will be perfectly alligned
            var adjustedOffset = pixelScale / 2;
            var innerPadding = GetInnerPadding(_zoomFactor, dpiScale * 96d) * pixelScale;

            var borderThickness = pixelScale;
            var rectangleRadius = pixelScale;

            var guidelineSet = new GuidelineSet(new double[]
            {
                adjustedOffset + xEdgeOffset,
                iconSize - adjustedOffset + xEdgeOffset
            },
            new double[]
            {
                adjustedOffset,
                iconSize - adjustedOffset
            });
            dc.PushGuidelineSet(guidelineSet);
            Brush background = new SolidColorBrush(ExpandCollapseBackgroundColor);
            Pen border = new Pen(new SolidColorBrush(ExpandCollapseBorderColor), borderThickness);
            // The rectangle is reduced by one border width so the right and bottom strokes stay
            // inside iconSize.
            dc.DrawRoundedRectangle(background, border, new Rect(xEdgeOffset, yEdgeOffset, iconSize - borderThickness, iconSize - borderThickness),
                rectangleRadius, rectangleRadius);
            dc.Pop();

            var glyphPen = new Pen(new SolidColorBrush(GlyphColor), borderThickness);
            // The horizontal stroke is always drawn, and when the button is not collapsed a
            // vertical stroke is added to make a plus.
            dc.DrawLine(glyphPen, new Point(innerPadding + borderThickness + xEdgeOffset, middle),
                new Point(iconSize - innerPadding - borderThickness + xEdgeOffset, middle));
            if (!_collapsed)
            {
                dc.DrawLine(glyphPen, new Point(middle + xEdgeOffset, innerPadding + borderThickness),
                    new Point(middle + xEdgeOffset, iconSize - innerPadding - borderThickness));
            }
        }

        /// <summary>
        /// Example at zoom 1 and 96 DPI: round(2 * 96 / 80) = 2 and padding is 1, so (2 + 1 + 1) *
        /// 2 + 1 = 9. At zoom 2, round(5.125 * 1.2) = 6 and padding is 2, giving 19. The result is
        /// always odd, so the glyph has a centre pixel.
        /// </summary>
        internal static int GetBtnSize(double zoom, double dpi)
        {
            int iconSize = System.Math.Max(0, (int)System.Math.Round((2 + (zoom * 100 - 100) / 32) * dpi / 80));
            int iconPadding = GetInnerPadding(zoom, dpi);
            return (iconSize + iconPadding + 1) * 2 + 1;
        }

        /// <summary>
        /// インナーパディングを返します。
        /// </summary>
        private static int GetInnerPadding(double zoom, double dpi)
        {
            // BASE_VALUE works out to 0, so padding is 1 plus floor(zoom - 1) plus one per full 48
            // DPI above 160. For example, 192 DPI adds floor(32 / 48) = 0.
            const int BASE_VALUE = (int)((1d / 80d /* Base Mag * 96dpi */ * (80d /* Current Mag * Current dpi */ - 80d)) / 8);
            return 1 + BASE_VALUE + (int)System.Math.Max(0d, System.Math.Floor((zoom - 1)))
                + (int)System.Math.Max(0d, System.Math.Floor((dpi - 160 /* = BaseDPI */) / 48));
        }

        public bool CanExecute(GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ConsumerInfo info)
        {
            // Only the left mouse button triggers the toggle.
            return info.MouseButton == MouseButton.Left;
        }

        public void Execute(BelnoRex spread)
        {
            var cell = TreeHelper.FindVisualParrent<PivotTableCell>(this);
            IPivotItem pi = cell.GetPivotItem(this, false);

            TogglePivotFieldItem(spread, pi);
        }

        internal static void TogglePivotFieldItem(BelnoRex spread, IPivotItem pivotItem)
        {
            // A null item is ignored, and only row and column fields can be toggled, never the
            // innermost one. With three row fields at positions 0 to 2, positions 0 and 1 toggle
            // while 2 does nothing.
            if (pivotItem != null)
            {
                IPivotField field = pivotItem.Field;
                int fieldCount;
                switch (field.Orientation)
                {
                    case PivotFieldOrientation.Row:
                        fieldCount = field.PivotTable.RowFields.Count;
                        break;

                    case PivotFieldOrientation.Column:
                        fieldCount = field.PivotTable.ColumnFields.Count;
                        break;

                    default:
                        return;
                }

                if (field.Position < (fieldCount - 1))
                {
                    var wkb = spread.WorkbookInternal;
                    wkb.WorkbookSet.CommandManager.Execute(GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableCommand.ToggleDetailFieldItem(pivotItem), wkb, true);
                }
            }
        }
    }
}
