/*
 * Writes the formatted text of the chosen sheets to a tab-separated file. The current culture is
 * switched to invariant for the whole export and restored in a finally block. Formulas are turned
 * into values and other sheets deleted first. No dynamic-array fixing or plot baking happens here.
 * Each sheet's used range is written row by row in sheetNames order, with no separator between
 * sheets. PostProcess runs only after the file has been written and the culture restored.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using GrapeCity.Spreadsheet;
using Valrebex.Core.Infrastructure;

namespace Spreado.Reporting.Export;

using GrapeCity.Wpf.SpreadSheet;

sealed class ReportTsvExporter : ExporterBase
{
    public ReportTsvExporter(BelnoRex spread, string templateName, string outputFolder,
        IWorkbook bakeSourceWorkbook = null) : base(spread, templateName, outputFolder, bakeSourceWorkbook)
    {
    }

    public override string Extension => ".tsv";

    public override void Export(string name, string[] sheetNames, string additionalFolder, string command)
    {
        string fileName = this.GetFileName(name);
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
        if (!this.DeleteIfExist(name))
        {
            return;
        }

        // Export with invariant culture so values are always written with dot
        var previousCulture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var workbook = Spread.Workbook;
            if (workbook == null)
            {
                // Returning here still restores the culture through finally, but it skips
                // PostProcess.
                return;
            }

            ConvertAllFormulasToValues(sheetNames);
            DeleteSheetsExcept(sheetNames);

            var builder = new StringBuilder();
            // The sheets are appended one after another in the order given, so their rows follow
            // on directly from each other.
            foreach (var sheetName in sheetNames)
            {
                var sheet = workbook.Worksheets[sheetName];
                // A sheet with no used range adds nothing, not even an empty line.
                var usedRange = sheet.UsedRange;
                if (usedRange == null)
                {
                    continue;
                }

                for (var row = usedRange.Row; row <= usedRange.Row2; row++)
                {
                    for (var column = usedRange.Column; column <= usedRange.Column2; column++)
                    {
                        // Formatted text is written, as the user sees it, with tabs and line breaks
                        // turned into spaces; a tab separates columns with none after the last.
                        builder.Append($"{sheet.Cells[row, column].FormattedValue}"
                            .Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' '));
                        if (column < usedRange.Column2)
                        {
                            builder.Append('\t');
                        }
                    }

                    // Each row ends with Environment.NewLine through AppendLine, including the
                    // last row.
                    builder.AppendLine();
                }
            }

            File.WriteAllText(fileName, builder.ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = previousCulture;
        }

        // Runs outside the try block, after the culture has been restored.
        this.PostProcess(fileName, additionalFolder, command);
    }
}
