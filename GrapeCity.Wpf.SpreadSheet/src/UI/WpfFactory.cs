/*
 * Supplies the WPF-specific implementations that the spreadsheet core factory asks for: workbook
 * sets, workbooks, worksheets, styles, worksheet drawings, drawing visuals and a cell exporter.
 * Default is the shared instance that WpfWorkbookSet hands to its base class. The exporter writes
 * image cell values as their source URI string.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.UI
{
    using GrapeCity.Drawing;
    using GrapeCity.Spreadsheet.Drawing;
    using GrapeCity.Spreadsheet.IO.OpenXml;
    using System.Globalization;
    using System.Windows.Media.Imaging;
    using System.Windows;

    internal sealed class WpfFactory : GrapeCity.Spreadsheet.Factory
    {
        internal new readonly static WpfFactory Default = new WpfFactory();

        public static WpfWorkbookSet CreateWorkbookSet(CultureInfo culture = null)
        {
            return new WpfWorkbookSet(culture);
        }

        protected override WorkbookSet GetWorkbookSet(CultureInfo culture)
        {
            return new WpfWorkbookSet(culture);
        }

        protected override Workbook GetWorkbook(WorkbookSet workbookSet, bool legacyMode)
        {
            // Every new workbook gets automatic row height and automatic formatting turned on. Its
            // culture comes from the owning workbook set.
            var workbook = new WpfWorkbook(workbookSet);
            workbook.CompatibleFeatures.AutoRowHeight = true; // compatible with old versions
            ((IWorkbook)workbook).Features.AutoFormatting = true;
            var culture = workbookSet.Culture;
            // LCID 1041 is Japanese (Japan); only that culture has its theme's major and minor
            // fonts replaced.
            if (culture.LCID == 1041)
            {
                // override fonts for japanese
                workbook.Theme.FontScheme.Major.SetFont(workbook, "Yu Gothic UI Light");
                workbook.Theme.FontScheme.Minor.SetFont(workbook, "Yu Gothic UI");
            }
            return workbook;
        }

        protected override Worksheet GetWorksheet(string worksheetName, WorksheetType sheetType = WorksheetType.Worksheet, Workbook workbook = null)
        {
            // The workbook argument is not passed on; the worksheet receives this factory instead.
            return new WpfWorksheet(worksheetName, sheetType, this);
        }

        protected override Styles GetStyles(Workbook workbook, bool legacyMode)
        {
            return new WpfStyles(workbook);
        }

        public override WorksheetDrawing CreateWorksheetDrawing(Worksheet worksheet)
        {
            return new WpfWorksheetDrawing(worksheet);
        }

        public override IDrawingVisual CreateDrawingVisual(int width, int height, CopyPictureFormat displayFormat, bool compatible, IShape shape, bool makeTransparent = false)
        {
            // Ignores every argument and returns a new, empty visual on each call.
            return new WpfDrawingVisual();
        }

        public override ICellExporter GetCellExporter()
        {
            return new WpfCellExporter();
        }
    }
}


namespace GrapeCity.Wpf.SpreadSheet.UI
{
    using GrapeCity.CalcEngine;
    using GrapeCity.Spreadsheet.IO.OpenXml;
    using System.Windows.Media.Imaging;
    
    internal sealed class WpfCellExporter : ICellExporter
    {
        public GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }

        public bool Export(ExportContext context, int row, int column, object value, Expression expression, int cellStyleId, IPrimitiveValue result)
        {
            // Only a BitmapImage that has a UriSource is exported, as the URI's original string.
            // Every other value returns false, including images with no source URI.
            if (value is BitmapImage image)
            {
                var uri = image.UriSource;
                if (uri != null)
                {
                    result.SetValue(uri.OriginalString, false);
                    return true;
                }
            }
            return false;
        }

        public bool Export(ExportContext context, string value, int styleDataId, IPrimitiveValue result)
        {
            // String values are always declined.
            return false;
        }
    }
}
