/*
 * Base for the panels a viewport stacks as layers: subclasses draw, scroll and clear a row and
 * column range, and this class holds the viewport and view engine they work against. Refresh
 * discards every child element and requests a new measure pass.
 */
using GrapeCity.Spreadsheet.Data;
using _FloatingDropDown = GrapeCity.Spreadsheet.FarPoint.UserInput.Editors.FloatingDropDown;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using WorksheetArea = GrapeCity.Spreadsheet.WorksheetArea;
using GrapeCity.Spreadsheet.FarPoint.Comment;
using PaintingContext = GrapeCity.Spreadsheet.Wpf.PaintingContext;
using GrapeCity.Wpf.SpreadSheet.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using GrapeCity.Spreadsheet.Wpf.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using GrapeCity.Spreadsheet.Message;
using GrapeCity.Spreadsheet.Data.Validation;
using GrapeCity.Spreadsheet;
using GrapeCity.Windows.SpreadSheet.Windows;



namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    abstract class UILayer : Panel
    {
        SpreadsheetViewEngine _viewEngine;
        Viewport _viewport;
        public abstract void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize);
        public abstract void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0);

        public abstract void Clear(int row, int column, int row2, int column2);

        /// <summary>
        /// A null viewport leaves Viewport unset, so Worksheet and Spread then throw, and the
        /// engine falls back to the shared instance. Clipping keeps children from painting outside
        /// the layer.
        /// </summary>
        protected UILayer(Viewport viewport)
        {
            if (viewport != null)
            {
                Viewport = viewport;
            }
            ViewEngine = viewport?.ViewEngine ?? SpreadsheetViewEngine.Instance;
            ClipToBounds = true;
        }

        private protected Worksheet Worksheet => Viewport.Worksheet;

        internal virtual BelnoRex Spread => Viewport.Spread;

        public SpreadsheetViewEngine ViewEngine { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _viewEngine; set => _viewEngine = value; }
        
        internal Viewport Viewport { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _viewport; set => _viewport = value; }
        
        /// <summary>
        /// Overridable; the base version drops all children so the next measure pass starts from
        /// nothing.
        /// </summary>
        internal virtual void Refresh()
        {
            Children.Clear();
            InvalidateMeasure();
        }
    }
}
