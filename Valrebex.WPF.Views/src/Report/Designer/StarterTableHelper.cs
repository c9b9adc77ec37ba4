using GrapeCity.Spreadsheet;

namespace Valrebex.WPF.Views.Report.Designer
{
    /// <summary>Shared cell styles and helper-sheet markers for the starter report tables.</summary>
    internal static class StarterTableHelper
    {
        /// <summary>Registers the shared cell styles the starter tables reference by name…</summary>
        internal static void AddStyles(IWorkbook workbook)
        {
            // The base style is registered first because each number style below is added with
            // Default as its parent.
            workbook.Styles.Add($"{StarterTableStyle.Default}", null);
            AddNumberStyle(workbook, StarterTableStyle.RetentionTime, "0.000");
            AddNumberStyle(workbook, StarterTableStyle.DateTime, "yyyy-MM-dd HH:mm:ss");
            AddNumberStyle(workbook, StarterTableStyle.Concentration, "0.0000");
            AddNumberStyle(workbook, StarterTableStyle.Accuracy, "0.0");
            AddNumberStyle(workbook, StarterTableStyle.Response, "0");
            AddNumberStyle(workbook, StarterTableStyle.R2, "0.00000");
            AddNumberStyle(workbook, StarterTableStyle.QualifierPercent, "0");
            // Sections are positive;negative;zero, so zero shows as a dash and -3 shows as 3 with
            // no minus sign.
            AddNumberStyle(workbook, StarterTableStyle.Count, "0;-0;\"-\"");
        }

        static void AddNumberStyle(IWorkbook workbook, StarterTableStyle style, string format)
        {
            var curationStyle = workbook.Styles.Add($"{style}", $"{StarterTableStyle.Default}");
            // A null result means the catalog added no style and the format is skipped without
            // error.
            if (curationStyle != null)
            {
                curationStyle.NumberFormat = format;
            }
        }

        /// <summary>Marks a helper sheet with "HIDE" sentinels: in cell A1, in the header row at <paramref name="column" /> and, when <paramref name="row" /> is not negative, in the first column at <paramref name="row" />.</summary>
        internal static void MarkHideSheet(IWorksheet worksheet, int row, int column)
        {
            // A1 is always marked, whatever row and column are.
            worksheet.Cells[0, 0].Value = "HIDE";
            // With column 0 this writes A1 again.
            worksheet.Cells[0, column].Value = "HIDE";
            if (row >= 0)
            {
                // A negative row skips the first-column marker; row 0 would write A1 again.
                worksheet.Cells[row, 0].Value = "HIDE";
            }
        }
    }
}
