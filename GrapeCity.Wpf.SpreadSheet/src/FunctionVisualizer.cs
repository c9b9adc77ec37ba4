using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Spreadsheet;
using GrapeCity.CalcEngine;
using System.Windows.Controls;
using System.Windows;
using GrapeCity.Drawing;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Defines the methods and properties to be implemented by visualize  components. 
    /// </summary>
    public abstract class FunctionVisualizer : IFunctionVisualizer
    {
        /// <summary>
        /// Gets a value indicating whether the component is visualized.
        /// </summary>
        public virtual bool IsVisual { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether the component support cell background visualized. 
        /// </summary>
        public virtual bool IsBackgroundSupported { get { return true; } }

        /// <summary>
        /// Determines whether the component should be displayed for the provided cell value.
        /// </summary>
        /// <param name="cellValue">The cell value.</param>
        /// <returns>Return true if the component should be displayed for the provided cell value; otherwise returns false.</returns>
        public virtual bool IsShowCell(object cellValue) { return !(cellValue is VisualizationData); }

        /// <summary>
        /// Applies a style format to the provided cell value.
        /// </summary>
        /// <param name="cellValue">The cell value.</param>
        /// <param name="styleFormat">The style format.</param>
        public virtual void ApplyFormat(object cellValue, ref StyleFormat styleFormat)
        {
        }

        /// <summary>
        /// Paints the background of the provided cell.
        /// </summary>
        /// <param name="paintingContext">The painting context.</param>
        /// <param name="cellData">The cell to be visualized.</param>
        /// <returns>Returns a <see cref="UIElement"/> instance.</returns>
        protected internal virtual UIElement PaintBackground(PaintingContext paintingContext, CellData cellData)
        {
            // By default no background element is painted.
            return null;
        }

        /// <summary>
        /// Paints the content of the provided cell.
        /// </summary>
        /// <param name="paintingContext">The painting context.</param>
        /// <param name="cellData">The cell to be visualized.</param>
        /// <returns>Returns a <see cref="UIElement"/> instance.</returns>
        protected internal virtual UIElement PaintContent(PaintingContext paintingContext, CellData cellData)
        {
            // By default no content element is painted.
            return null;
        }
    }
}
