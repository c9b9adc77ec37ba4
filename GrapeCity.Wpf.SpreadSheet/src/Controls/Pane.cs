/*
 * An abstract panel base for one pane of the spreadsheet view. It stores the pane's type, owner
 * and grid position, and reports whether frozen panes pin the pane on each axis. It places itself
 * through Canvas attached properties and tracks the adorners it adds so they can be removed
 * together. Subclasses supply scrolling, editing, key handling, sizing and refresh.
 */
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal abstract class Pane : Panel
    {
        protected Pane(PaneType type, BelnoRex spread)
        {
            this.PaneType = type;
            this.Spread = spread;
            this.ClipToBounds = true;
            _adorners = new List<Adorner>();
        }

        /// <summary>
        /// A pane is pinned horizontally only when it sits in pane column 0 while panes are frozen
        /// with a nonzero split. With frozen panes and split column 2, column 0 stays fixed and
        /// column 1 scrolls.
        /// </summary>
        internal bool IsHorizontalScrollable
        {
            get
            {
                var spread = this.Spread;
                return this.PaneColumn > 0 || spread.ActiveSheet.View.SplitColumn == 0 || (!spread.ActiveSheet.View.FreezePanes);
            }
        }

        /// <summary>
        /// Same rule as horizontal scrolling, using the pane row and SplitRow.
        /// </summary>
        internal bool IsVerticalScrollable
        {
            get
            {
                var spread = this.Spread;
                return this.PaneRow > 0 || spread.ActiveSheet.View.SplitRow == 0 || (!spread.ActiveSheet.View.FreezePanes);
            }
        }

        /// <summary>
        /// X and Y live in Canvas.Left and Canvas.Top, so a parent Canvas positions the pane by
        /// them.
        /// </summary>
        public double X
        {
            get => (double)GetValue(Canvas.LeftProperty);
            set => SetValue(Canvas.LeftProperty, value);
        }

        public double Y
        {
            get => (double)GetValue(Canvas.TopProperty);
            set => SetValue(Canvas.TopProperty, value);
        }

        public int PaneColumn { get; set; }

        public int PaneRow { get; set; }

        protected internal PaneType PaneType { get; }

        protected internal BelnoRex Spread { get; }

        /// <summary>
        /// By default the split point is the pointer coordinate along the given axis; subclasses
        /// may adjust it.
        /// </summary>
        internal virtual double RefineSplitingPoint(bool isHorizontal, Point position)
        {
            if (!isHorizontal)
                return position.Y;
            return position.X;
        }

        protected internal abstract bool Scroll(bool isHorizontal, ref int newViewIndex, ref double offset, ScrollMode scrollMode = ScrollMode.TopLeft);

        internal abstract bool StartEditing(object parameter, Point? mousePos);

        internal abstract StopEditingResult StopEditing(bool cancel, bool changeSelections, bool arrayFormula);

        internal abstract void Refresh();

        internal abstract bool IsGrayArea(MouseEventArgs e);

        internal abstract void OnAfterArranged();

        internal abstract double CalculatePaneHeight(double worksheetHeight);

        internal abstract double CalculatePaneWidth(double worksheetWidth);

        internal abstract void RefreshVolatileCells();

        protected internal abstract bool IsPreventCancellingAction();

        internal abstract void ProcessPreviewKeyDown(KeyEventArgs e);

        internal abstract void ProcessPreviewKeyUp(KeyEventArgs e);

        internal abstract bool InsideEditingArea(MouseEventArgs mouseEvent);

        /// <summary>
        /// Needs an adorner layer among the pane's ancestors. The adorner is also recorded in
        /// _adorners so that ClearAdorners can remove it later.
        /// </summary>
        public void AddAdorner(Adorner adorner)
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            layer.Add(adorner);
            _adorners.Add(adorner);
        }

        public void RemoveAdorner(Adorner adorner)
        {
            var layer = AdornerLayer.GetAdornerLayer(this);
            layer.Remove(adorner);
            _adorners.Remove(adorner);
        }

        /// <summary>
        /// Looks up the layer only when something is recorded, removes each recorded adorner from
        /// it, and then empties the list.
        /// </summary>
        public void ClearAdorners()
        {
            var adorners = _adorners;
            var adornersCount = adorners.Count;
            if (adornersCount > 0)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                for (int i = 0; i < adornersCount; i++)
                {
                    layer.Remove(adorners[i]);
                }
                adorners.Clear();
            }
        }

        internal virtual void HideToolTip()
        {
        }

        internal virtual void ReShowTooltip()
        {
        }

        /// <summary>
        /// Holds the adorners added through AddAdorner and not yet removed.
        /// </summary>
        private List<Adorner> _adorners;
    }

}
