/*
 * Shared base for row and column header viewports that keeps typed references to its resizer,
 * selection and drag-and-drop layers as they are added. It draws its border only when the
 * worksheet view shows gridlines. When ShowHeaderResizerOnly is set, it arranges only the resizer
 * layer.
 */
using System.Windows;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class HeaderViewport : Viewport
    {
        protected bool IsColumn;
        public HeaderViewport(BelnoRex sheet, SpreadsheetPane spreadsheetPane, GrapeCity.Spreadsheet.Worksheet worksheet, bool isColumn) : base(sheet, spreadsheetPane, worksheet)
        {
            IsColumn = isColumn;
        }

        internal bool ShowHeaderResizerOnly { get; set; }

        internal HeaderResizerLayer HeaderResizerLayer { get; private set; }

        internal HeaderResizerLayer HeaderResizerLayerOnTop { get; private set; }

        internal HeaderSelectionLayer HeaderSelectionLayer { get; private set; }

        internal DragDropRowColumnLayer DragDropRowColumnLayer { get; private set; }

        internal sealed override void AddLayer(UILayer layer)
        {
            base.AddLayer(layer);
            // Every layer is added to the base first. A resizer flagged IsOnTopMergedLayer goes to
            // HeaderResizerLayerOnTop and any other resizer goes to HeaderResizerLayer. Layers of
            // any other type than the three named ones are only added.
            if (!(layer is HeaderResizerLayer headerResizerLayer))
            {
                if (!(layer is HeaderSelectionLayer headerSelectionLayer))
                {
                    if (!(layer is DragDropRowColumnLayer dragDropRowColumnLayer))
                        return;
                    DragDropRowColumnLayer = dragDropRowColumnLayer;
                }
                else
                    HeaderSelectionLayer = headerSelectionLayer;
            }
            else if (headerResizerLayer.IsOnTopMergedLayer)
                HeaderResizerLayerOnTop = headerResizerLayer;
            else
                HeaderResizerLayer = headerResizerLayer;
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (!Worksheet.View.DisplayGridlines)
                return;
            RenderBorder(dc);
        }

        private protected override Size ArrangeWithoutCell(Size finalSize)
        {
            // In resizer-only mode no other layer is arranged, so HeaderResizerLayer must already
            // have been set through AddLayer.
            if (!ShowHeaderResizerOnly)
                return base.ArrangeWithoutCell(finalSize);
            this.HeaderResizerLayer.Arrange(new Rect(new Point(), finalSize));
            return finalSize;
        }
    }
}
