/*
 * Carries the per-paint state that cell types and renderers read while drawing a cell: the
 * control, workbook and worksheet, zoom, horizontal DPI, default cell type and layout models. The
 * viewport constructor chains to the control/worksheet constructor, then adds the
 * viewport-specific data, the layout models for that viewport type, the hover background and
 * whether the control is in print view. Painting code moves the context from cell to cell by
 * setting _viewRow and _viewColumn, and the model-index methods translate those through the layout
 * models. Brush and color lookups are delegated to the control's SharedObjects.
 */
using GrapeCity.Windows.MessageSet;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Base;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.UI.Graphics;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace GrapeCity.Wpf.SpreadSheet
{
    public sealed class PaintingContext
    {
        private SharedObjects _sharedObjects;
        private double _dpiX;

        internal bool _paintingOverflow;
        internal bool _printing;
        /// <summary>
        /// When set, EditingWorksheet returns this instead of the control's editing worksheet.
        /// </summary>
        internal Worksheet _editingWorksheet;

        /// <summary>
        /// View-space position of the cell being painted. GetRowModelIndex and GetColumnModelIndex
        /// map it to model indexes.
        /// </summary>
        internal int _viewRow;
        internal int _viewColumn;

        internal Viewport Viewport;

        internal Worksheet WorksheetInternal;
        internal Workbook WorkbookInternal;

        internal ViewportData ViewportData;

        internal LayoutModel RowLayoutModel;
        internal LayoutModel ColumnLayoutModel;

        /// <summary>
        /// Chaining runs the other constructor first, so the default cell type, zoom, DPI and
        /// shared objects already exist before the viewport fields are filled.
        /// </summary>
        internal PaintingContext(Viewport viewport) : this(viewport.Spread, viewport.Worksheet)
        {
            Viewport = viewport;
            ViewportData viewportData = viewport.CreateViewportData();
            this.ViewportData = viewportData;

            var viewportType = viewport.ViewportType;
            BelnoRex spread = Spread;
            // Layout models are chosen per viewport type. The model-index methods treat a null
            // model as an identity mapping.
            RowLayoutModel = spread.LayoutData.GetRowLayoutModel(viewportType);
            ColumnLayoutModel = spread.LayoutData.GetColumnLayoutModel(viewportType);

            HoverCellBackground = spread.HoverCellBackground;

            this._printing = spread.ViewMode == ViewMode.Print;
        }

        internal PaintingContext(BelnoRex spread, Worksheet worksheet)
        {
            // Header sub-sheets paint with the skin's row-header or column-header cell type,
            // depending on their subtype. A null worksheet, or any other kind of sheet, uses the
            // workbook's universal cell type.
            if (worksheet != null && worksheet.Type == WorksheetType.SubSheet)
            {
                DefaultCellType = ((SubWorksheet)worksheet).SubType == WorksheetSubType.RowHeader ?
                    spread.SpreadSkin.DefaultRowHeaderCellType : spread.SpreadSkin.DefaultColumnHeaderCellType;
            }
            else
            {
                DefaultCellType = spread.WorkbookInternal.UniversalCellType;
            }
            
            Spread = spread;
            _sharedObjects = spread.SharedObjects;
            WorksheetInternal = worksheet;
            WorkbookInternal = spread.WorkbookInternal;

            // Sub-sheets take their owner's zoom, and a null worksheet counts as 100. For example,
            // a zoom of 150 gives ZoomScale 1.5.
            var internalZoom = worksheet == null ? 100 : worksheet.Type != WorksheetType.SubSheet ? worksheet.View.ZoomScale : ((SubWorksheet)worksheet).Owner.View.ZoomScale;

            if (internalZoom != 100)
            {
                ZoomScale = internalZoom / 100.0;
            }
            else
            {
                ZoomScale = 1;
            }
            // DPI is derived from the presentation source's device transform, so an M11 of 1.25
            // gives 120. Before the control is attached to a source there is none, and 96 is
            // assumed.
            PresentationSource src = PresentationSource.FromVisual(spread);

            if (src != null)
            {
                _dpiX = src.CompositionTarget.TransformToDevice.M11 * 96;
            }
            else
            {
                _dpiX = 96;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public GrapeCity.Spreadsheet.IWorksheet EditingWorksheet
        {
            get
            {
                // The context's own override wins. Otherwise the control's current editing
                // worksheet is returned.
                var editingWorksheet = this._editingWorksheet;
                if (editingWorksheet != null)
                {
                    return editingWorksheet;
                }
                return Spread.EditingWorksheet;
            }
        }

        public double ZoomScale { get; private set; }

        public ViewMode ViewMode
        {
            get { return Spread.ViewMode; }
        }

        /// <summary>
        /// Internal callers receive a reference to the normal style. The public method below
        /// returns the value read through the same reference.
        /// </summary>
        internal ref StyleFormat GetNormalStyleFormatRef()
        {
            return ref Spread.WorkbookInternal.Styles.GetNormalStyleRef();
        }

        public StyleFormat GetNormalStyleFormat()
        {
            return Spread.WorkbookInternal.Styles.GetNormalStyleRef();
        }

        /// <summary>
        /// The control itself serves as the hover manager.
        /// </summary>
        public GrapeCity.Wpf.SpreadSheet.CellType.IBackgroundHoverManager HoverManager
        {
            get
            {
                return Spread;
            }
        }

        internal CellTypeBase DefaultCellType { get; private set; }

        internal bool ShowFormulas { get; private set; }

        public System.Windows.Media.Brush HoverCellBackground { get; private set; }

        internal double DpiX
        {
            get { return _dpiX; }
        }

        /// <summary>
        /// Without a row layout model the view row is returned unchanged.
        /// </summary>
        internal int GetRowModelIndex()
        {
            LayoutModel layoutModel = this.RowLayoutModel;
            if (layoutModel != null)
            {
                return layoutModel.GetModelIndex(_viewRow);
            }
            return _viewRow;
        }

        internal int GetColumnModelIndex()
        {
            LayoutModel layoutModel = this.ColumnLayoutModel;
            if (layoutModel != null)
            {
                return layoutModel.GetModelIndex(_viewColumn);
            }
            return _viewColumn;
        }

        public BelnoRex Spread { get; }

        public GrapeCity.Spreadsheet.IWorkbook Workbook
        {
            get { return this.WorkbookInternal; }
        }

        public GrapeCity.Spreadsheet.IWorksheet Worksheet
        {
            get { return this.WorksheetInternal; }
        }

        public System.Globalization.CultureInfo Culture
        {
            get { return ((WorkbookBase)WorkbookInternal).WorkbookSet.Culture; }
        }

        /// <summary>
        /// Negative rows never count as covered. Otherwise the cell is covered if it lies in any
        /// displayed merged range or any auto-merged range. Because this method reads Viewport, the
        /// context must have been built from a viewport.
        /// </summary>
        internal bool HasOverlayCell(int row, int column)
        {
            if (row >= 0)
            {
                var viewport = Viewport;
                BelnoRex spread = Spread;

                GrapeCity.Spreadsheet.Reference[] displayMergedCells = viewport.DisplayMergedCells;
                if (displayMergedCells != null && Contains(displayMergedCells, row, column))
                {
                    return true;
                }

                displayMergedCells = viewport.DisplayAutoMergedCells;
                if (displayMergedCells != null && Contains(displayMergedCells, row, column))
                {
                    return true;
                }
                return false;

            }
            return false;
        }

        /// <summary>
        /// Linear scan that stops at the first range containing the cell.
        /// </summary>
        private bool Contains(GrapeCity.Spreadsheet.Reference[] displayMergedCells, int row, int column)
        {
            for (int i = 0; i < displayMergedCells.Length; i++)
            {
                if (displayMergedCells[i].Contains(row, column))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A fill whose pattern is None yields null, meaning no brush. Any other fill is passed by
        /// reference to SharedObjects for its brush.
        /// </summary>
        internal Brush GetBrush(ref Fill fill)
        {
            if (fill.PatternType != PatternType.None)
            {
                return _sharedObjects.GetBrush(ref fill);
            }
            return null;
        }

        public Brush GetBrush(Fill fill)
        {
            if (fill.PatternType != PatternType.None)
            {
                return _sharedObjects.GetBrush(ref fill);
            }
            return null;
        }

        /// <summary>
        /// Resolution order: the cell's override background wins first. Next comes a fill that
        /// differs from the normal style's fill. A fill equal to the normal fill returns null. A
        /// non-normal fill whose pattern is None gets no brush from GetBrush, so white is returned
        /// instead.
        /// </summary>
        public Brush GetBackground(CellData cellData)
        {
            var overrideBackground = cellData.OverrideBackground;
            if (overrideBackground != null)
            {
                return overrideBackground;
            }
            var fill = cellData.CellFormatInternal.Format.Fill;
            if (!Spread.WorkbookInternal.Styles.IsSameAsNormalFill(ref fill))
            {
                var brush = GetBrush(ref fill);
                if (brush == null)
                {
                    brush = Brushes.White;
                }
                return brush;
            }
            return null;
        }

        /// <summary>
        /// Example: 12 points become 16 pixels, and 9 points become 12.
        /// </summary>
        internal static double GetFontSizeFromPoints(double fontSize)
        {
            //  16/12 = FontSize(pt) * 96(pixel per inch) / 72(point per inch)
            return fontSize * (double)16 / (double)12;
        }

        /// <summary>
        /// Inverse of the method above: 16 pixels become 12 points.
        /// </summary>
        internal static double GetFontSizeFromPixels(double fontSize)
        {
            // 12/16 = FontSize(pt) * 72(point per inch) / 96(dot per inch)
            return fontSize * (double)12 / (double)16;
        }

        internal Color GetColor(ref GrapeCity.Spreadsheet.Color color)
        {
            return _sharedObjects.GetColor(ref color);
        }

        public Brush GetBrush(GrapeCity.Spreadsheet.Color color)
        {
            return _sharedObjects.GetBrush(ref color);
        }

        /// <summary>
        /// Each call creates a new FontFamily.
        /// </summary>
        internal FontFamily GetFont(string name)
        {
            return new FontFamily(name);
        }

        /// <summary>
        /// The indent is a flat 10 per level and does not depend on the font, so 3 levels give 30.
        /// </summary>
        internal double GetIndent(int indent, ref GrapeCity.Spreadsheet.Font textFont)
        {
            return indent * 10;
        }
    }
}
