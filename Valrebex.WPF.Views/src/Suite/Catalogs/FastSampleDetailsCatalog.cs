/*
 * Builds the field catalog for the focused sample's details. It starts with two fixed columns, an
 * HTML summary and the total-ion chromatogram. After those come columns generated from SampleView
 * and then from MethodView for the sample's linked method. Method dropdown source lists are
 * attached once every column exists.
 */
namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Per-Sample field catalog for the sample-results grid's focused sample details. Exposes the
/// Sample's own properties plus the linked method's properties.
/// </summary>
internal static class FastSampleDetailsCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The fixed getters cast the row to Sample directly, so they throw on any other row type.
        List<FastColumnDefinition> cols = new()
            {
                new FastColumnDefinition
                {
                    Key        = new FastFieldKey("Sample", "SampleSummary"),
                    Title      = "Sample summary",
                    Header     = "Summary",
                    Width      = 195,
                    Tooltip    = "Sample summary",
                    Getter     = static s => new HtmlSummaryCell((Valrebex.Core.Models.Run.Sample)s, "Sample", "SampleSummary"),
                    ValueType  = typeof(HtmlSummaryCell),
                    IsEssential = true,
                    IsReadOnly = true
                },
                new FastColumnDefinition
                {
                    Key        = new FastFieldKey("Sample", "TotalSignal"),
                    Title      = "Total ion chromatogram",
                    Header     = "TIC",
                    ShortTitle = "TIC",
                    Width      = 280,
                    Tooltip    = "Sample total-ion chromatogram with optional SCAN / SIM / MSMS overlays",
                    Getter     = static s => new SampleTicCell((Valrebex.Core.Models.Run.Sample)s),
                    ValueType  = typeof(SampleTicCell),
                    IsEssential = true,
                    IsReadOnly = false
                }
            };
        // The accessor passed here uses "as", so a row that is not a Sample maps to null instead
        // of throwing.
        cols.AddRange(Valrebex.WPF.Views.Utilities.ViewFieldCatalogBuilder
            .FromView<Valrebex.GridViewModels.Views.Run.SampleView>(
                "Sample", r => r as Valrebex.Core.Models.Run.Sample));
        // Method columns reach the method through the Sample. The accessor is null when the row is
        // not a Sample or the sample has no Method.
        cols.AddRange(Valrebex.WPF.Views.Utilities.ViewFieldCatalogBuilder
            .FromView<Valrebex.GridViewModels.Views.Method.MethodView>(
                "Method",
                r => (r as Valrebex.Core.Models.Run.Sample)?.Method));
        // This runs after all columns are added so the generated Sample and Method columns can
        // receive their lists. The public refresh method re-applies the same step when the method
        // changes.
        MethodDropdownSourceLists.ApplyToCatalog(cols);
        return cols;
    }

    /// <summary>Re-apply type/acq-key dropdown source lists after the host method changes.</summary>
    public static void RefreshMethodSourceLists(IEnumerable<FastColumnDefinition> catalog) =>
        MethodDropdownSourceLists.ApplyToCatalog(catalog);
}
