/*
 * Defines the cell type used for header cells, which never edit and only paint. The editing
 * members return the cancel command, no editor, an empty value and no formatter. PaintBackground
 * turns a non-empty cell fill into a brushed IndexedControlPresenter. PaintContent returns a
 * HeaderDisplayControl, a panel that hosts one TextBlock laid out from the cell's text, alignment
 * and font. The panel switches to the skin's highlight brush while the pointer is over it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    internal class HeaderCellType : CellTypeBase
    {
        /// <summary>
        /// Editing always resolves to the cancel command, so header text cannot be changed through
        /// the editor.
        /// </summary>
        protected internal override Spreadsheet.Commands.Command GetEditingCommand(Worksheet worksheet, int row, int column, bool arrayFormula, CellData cellData, FrameworkElement editor)
        {
            return CancelCommand;
        }

        /// <summary>
        /// No editor element is created for header cells.
        /// </summary>
        public override FrameworkElement GetEditingElement(PaintingContext paintingContext, int row, int column, CellData paintingData, EventArgs eventArgs)
        {
            return null;
        }

        public override EditingData GetEditingValue(Worksheet worksheet, int row, int column, FrameworkElement editor)
        {
            return EditingData.Empty;
        }

        protected internal override IFormatter GetFormatter(System.Globalization.CultureInfo culture)
        {
            // Header cells carry no number formatter.
            return null;
        }

        public override UIElement PaintBackground(PaintingContext paintingContext, int row, int column, CellData cellData)
        {
            Fill fill = cellData.CellFormatInternal.Format.Fill;
            // An empty fill, or a fill that yields no brush, produces no background element.
            if (!fill.IsEmpty())
            {
                Brush color = paintingContext.GetBrush(ref fill);
                if (color != null)
                {
                    // The presenter is created with index −1 and gets aliased edges, like
                    // CellBackground.
                    IndexedControlPresenter backgroundControl = new IndexedControlPresenter(-1);
                    RenderOptions.SetEdgeMode(backgroundControl, EdgeMode.Aliased);
                    backgroundControl.Background = color;
                    return backgroundControl;
                }
            }

            return null;
        }

        public override UIElement PaintContent(PaintingContext paintingContext, int row, int column, CellData celldata)
        {
            HeaderDisplayControl headerDisplayControl = new HeaderDisplayControl(paintingContext, celldata);
            // Content shows the row-selection cursor.
            headerDisplayControl.Cursor = SpreadCursors.GetCursor(SpreadCursorType.SelectRow);
            return headerDisplayControl;
        }

        protected internal override NumberFormat ToNumberFormat()
        {
            return NumberFormat.General;
        }

        /// <summary>
        /// The type has no instance state, so one instance can be shared instead of copied.
        /// </summary>
        protected internal override ICellType Clone()
        {
            return this;
        }

        /// <summary>
        /// The cell type never creates an editor, so no element counts as holding its focus.
        /// </summary>
        protected internal override bool ContainsFocus(FrameworkElement editor, IInputElement element)
        {
            return false;
        }

        /// <summary>
        /// A single-child panel. The TextBlock is not hit-testable, so mouse events reach the
        /// panel. The panel's own brush (Transparent or the highlight brush) keeps it hit-testable.
        /// </summary>
        internal class HeaderDisplayControl : Panel
        {
            readonly Brush _highlightBackground;

            public int TableColumnIndex;

            public HeaderDisplayControl(PaintingContext paintingContext, CellData celldata)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.IsHitTestVisible = false;
                Alignment align;
                // With null cell data the text stays empty and the normal style's alignment is
                // used.
                if (celldata != null)
                {
                    textBlock.Text = celldata.GetText(paintingContext.WorkbookInternal);
                    align = celldata.CellFormatInternal.Format.Alignment;
                }
                else
                {
                    align = paintingContext.GetNormalStyleFormatRef().Alignment;
                }

                ControlUIHelper.SetupFontForTextBlock(paintingContext, celldata, textBlock);
                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                // Left and Right map directly and Fill maps to Justify. Any other horizontal
                // alignment is centred.
                switch (align.HAlignment)
                {
                    case Spreadsheet.HorizontalAlignment.Left:
                        textBlock.TextAlignment = TextAlignment.Left;
                        break;
                    case Spreadsheet.HorizontalAlignment.Right:
                        textBlock.TextAlignment = TextAlignment.Right;
                        break;
                    case Spreadsheet.HorizontalAlignment.Fill:
                        textBlock.TextAlignment = TextAlignment.Justify;
                        break;
                    default:
                        textBlock.TextAlignment = TextAlignment.Center;
                        break;
                }

                // Top maps to Top. Center, Justify and Distributed all centre vertically. Any
                // other value aligns to the bottom.
                switch (align.VAlignment)
                {
                    case Spreadsheet.VerticalAlignment.Top:
                        textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        break;
                    case Spreadsheet.VerticalAlignment.Center:
                    case Spreadsheet.VerticalAlignment.Justify:
                    case Spreadsheet.VerticalAlignment.Distributed:
                        textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        break;
                    default:
                        textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        break;
                }

                BelnoRex spread = paintingContext.Spread;
                SpreadSkin spreadSkin = spread.SpreadSkin;
                // The skin's header brush is used only when the font setup left Foreground null.
                if (textBlock.Foreground == null)
                {
                    textBlock.Foreground = spreadSkin.HeaderForegroundBrush;
                }

                // Stored once at construction and applied on mouse enter.
                _highlightBackground = spreadSkin.HeaderHighlightBackground;
                Background = Brushes.Transparent;
                Children.Add(textBlock);
            }

            /// <summary>
            /// Relies on the constructor having added the TextBlock as the first and only child.
            /// </summary>
            internal void SetText(string text)
            {
                ((TextBlock)Children[0]).Text = text;
            }

            /// <summary>
            /// The child is measured within the full space, and the panel claims the whole header
            /// cell.
            /// </summary>
            protected override Size MeasureOverride(Size availableSize)
            {
                UIElementCollection children = Children;
                if (children.Count > 0)
                {
                    children[0].Measure(availableSize);
                }

                return availableSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                UIElementCollection children = Children;
                if (children.Count > 0)
                {

                    // The text fills the entire panel. Placement within it comes from the
                    // alignments set in the constructor.
                    children[0].Arrange(new Rect(new Point(), finalSize));
                }

                return finalSize;
            }

            protected override void OnMouseEnter(MouseEventArgs e)
            {
                // Highlight while hovered. Leaving restores Transparent rather than null so the
                // panel stays hit-testable.
                Background = _highlightBackground;
                base.OnMouseEnter(e);
            }

            protected override void OnMouseLeave(MouseEventArgs e)
            {
                Background = Brushes.Transparent;
                base.OnMouseLeave(e);
            }
        }
    }
}
