/*
 * Compile-time constants for the Sample Review sheet: its name, a print title row name, and the
 * analyte section's column and header text.
 */
namespace Spreado.Workbooks;

public static class ReportPageSetupNames
{
    public const string SampleReviewSheetName = "Sample Review";

    public const string SampleReviewPrintTitleRow = "Q.SampleReviewPrintTitleRow";

    public const int CompoundsHeaderColumn = 2;

    public const string CompoundsSectionTitle = "Analytes";

    public const string CompoundColumnHeader = "Analyte";
}
