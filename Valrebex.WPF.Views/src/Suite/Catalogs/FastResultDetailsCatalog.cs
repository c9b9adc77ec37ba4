/*
 * Builds the ordered column list for the result details grid. The list runs in this order: an HTML
 * summary cell, the sample's total-ion chromatogram, the quantifier and ISTD chromatograms, one
 * column per qualifier slot, the calibration curve, and then the shared property groups. Each
 * chart getter receives the grid row as a plain object and resolves it through
 * ResultGridRecordCompounds to a Result or a Compound. When that lookup yields null, the getter
 * returns null instead of building a cell. The resolved qualifier slot count sets how many Q
 * columns are built, and the same count is handed to the shared property groups so both parts
 * agree. Create keeps no state, and every call returns a new list.
 */
namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Per-Result / per-Sample field catalog for the sample-results details grid.
/// </summary>
internal static class FastResultDetailsCatalog
{
    /// <summary>Builds catalog columns. qualifierSlotCount null uses the display qualifier slot count.</summary>
    public static List<FastColumnDefinition> Create(int? qualifierSlotCount = null)
    {
        // A null argument falls back to the display setting. An explicit value is used as given,
        // so 3 yields Q1, Q2 and Q3, while 0 or a negative number yields no qualifier columns
        // because the loop below never runs.
        int qualifierSlots = qualifierSlotCount ?? RepeatingFieldExpansion.ResolveDisplayQualifierSlotCount();
        List<FastColumnDefinition> cols = new()
            {
                new FastColumnDefinition
                {
                    // The summary getter hands the raw row straight to HtmlSummaryCell without
                    // resolving it, unlike the chromatogram and curve getters.
                    Key            = new FastFieldKey("Result", "CompoundSummary"),
                    Title          = "Analyte summary",
                    Header         = "Summary",
                    Width          = 195,
                    Tooltip        = "Analyte summary (ISTD summary when the row analyte is an ISTD)",
                    Getter         = static r => new HtmlSummaryCell(r, "Result", "CompoundSummary"),
                    ValueType      = typeof(HtmlSummaryCell),
                    IsEssential    = true,
                    IsReadOnly     = true
                },
                new FastColumnDefinition
                {
                    Key            = new FastFieldKey("Sample", "TotalSignal"),
                    Title          = "Total ion chromatogram",
                    Header         = "TIC",
                    ShortTitle     = "TIC",
                    Width          = 220,
                    Tooltip        = "Sample total-ion chromatogram with optional SCAN / SIM / MSMS overlays",
                    Getter         = static r =>
                    {
                        // The TIC is reached through the compound's Sample, so the cell is null
                        // when the row has no compound or the compound has no sample.
                        Valrebex.Core.Models.Run.Sample? s = CompoundOf(r)?.Sample;
                        return s is null ? null : new SampleTicCell(s);
                    },
                    ValueType      = typeof(SampleTicCell),
                    IsEssential    = true,
                    IsReadOnly     = false
                },
                new FastColumnDefinition
                {
                    Key            = new FastFieldKey("Result", "ResultSignal"),
                    Title          = "Quantifier chromatogram",
                    Header         = "Quant",
                    ShortTitle     = "T",
                    Width          = 220,
                    Tooltip        = "Quantifier chromatogram",
                    Getter         = static r =>
                    {
                        // Quantifier, ISTD and curve cells all wrap the same resolved Result, so a
                        // row without a Result shows all of them empty.
                        Valrebex.Core.Models.Run.Result? res = ResultOf(r);
                        return res is null ? null : new AnalyteChromCell(res);
                    },
                    ValueType      = typeof(AnalyteChromCell),
                    IsEssential    = true,
                    IsReadOnly     = false
                },
                new FastColumnDefinition
                {
                    Key            = new FastFieldKey("Result", "IstdSignal"),
                    Title          = "ISTD chromatogram",
                    Header         = "ISTD",
                    ShortTitle     = "I",
                    Width          = 220,
                    Tooltip        = "Internal-standard chromatogram",
                    Getter         = static r =>
                    {
                        Valrebex.Core.Models.Run.Result? res = ResultOf(r);
                        return res is null ? null : new IstdChromCell(res);
                    },
                    ValueType      = typeof(IstdChromCell),
                    IsEssential    = true,
                    IsReadOnly     = false
                }
            };

        // Qualifier columns sit between the ISTD column and the curve column, in ascending slot
        // order.
        for (int s = 0; s < qualifierSlots; s++)
        {
            cols.Add(QualCol(s));
        }

        cols.Add(new FastColumnDefinition
        {
            Key            = new FastFieldKey("Result", "Curve"),
            Title          = "Calibration curve",
            Header         = "Curve",
            ShortTitle     = "Curve",
            Width          = 220,
            Tooltip        = "Calibration curve",
            Getter         = static r =>
            {
                Valrebex.Core.Models.Run.Result? res = ResultOf(r);
                return res is null ? null : new CalibrationCurveCell(res);
            },
            ValueType      = typeof(CalibrationCurveCell),
            IsEssential    = true,
            IsReadOnly     = false
        });

        // The predicate matches properties named CompoundSummary or IstdSummary. The slot count is
        // passed on so the generated groups line up with the qualifier columns built above.
        cols.AddRange(FastResultCatalogShared.CreatePropertyGroups(
            p => p.Name is "CompoundSummary" or "IstdSummary",
            qualifierSlots));
        return cols;
    }

    /// <summary>
    /// The slot is zero-based, but keys and labels are one-based, so slot 0 gives key Q1Signal and
    /// header "Q1". The getter is not static because it captures the slot, and only the first
    /// qualifier column is marked essential.
    /// </summary>
    private static FastColumnDefinition QualCol(int slot) => new()
    {
        Key         = new FastFieldKey("Result", $"Q{slot + 1}Signal"),
        Title       = $"Qualifier Q{slot + 1} chromatogram",
        Header      = $"Q{slot + 1}",
        ShortTitle  = $"Q{slot + 1}",
        Width       = 200,
        Tooltip     = $"Qualifier Q{slot + 1} chromatogram",
        Getter      = r =>
        {
            Valrebex.Core.Models.Run.Result? res = ResultOf(r);
            return res is null ? null : new QualifierChromCell(res, slot);
        },
        ValueType   = typeof(QualifierChromCell),
        IsEssential = slot == 0,
        IsReadOnly  = false
    };

    /// <summary>
    /// ResultOf and CompoundOf are thin wrappers so that every getter resolves rows the same way.
    /// </summary>
    private static Valrebex.Core.Models.Run.Result? ResultOf(object r) =>
        Valrebex.WPF.Views.Utilities.ResultGridRecordCompounds.TryGetResult(r);

    private static Valrebex.Core.Models.Run.Compound? CompoundOf(object r) =>
        Valrebex.WPF.Views.Utilities.ResultGridRecordCompounds.TryGetCompound(r);
}
