/*
 * Builds the nine read-only columns of the calibration bracket response grid, each keyed under
 * "ResultBracketGridRow". Every getter casts its row to ResultBracketGridRow, so any other row
 * type throws an InvalidCastException. Most values come from ResultBracketGridRowDisplay. The Use
 * and Concentration values are worked out here, depending on the row kind and on whether a
 * displayable response exists.
 */
namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Catalog for the calibration bracket response grid.</summary>
internal static class FastResultResponseCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The capacity matches the nine entries. For Concentration, the getter first builds a
        // ResponseView over the displayed response. If there is no response, or the view's
        // Concentration is null, it falls back to the overlay result's nominal concentration, and
        // it yields null when both paths fail.
        List<FastColumnDefinition> cols = new(9)
        {
            Col("Kind",            "Kind",     72, r => ((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r).Kind.ToString()),
            Col("File",            "File",    120, r => Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.File((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r)),
            Col("Acquired",        "Acquired", 132, r => Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.Acquired((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r), format: "DateTime"),
            Col("DoseName",        "Dose",     90, r => Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.DoseName((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r)),
            Col("Concentration",   "Conc",     96, r => ViewOrNull(r)?.Concentration ?? OverlayConcentration(r), format: "Concentration"),
            Col("Resp",            "Rsp",      88, r => Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.ResponseValue((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r), format: "Response"),
            Col("Use",             "Use",      52, r => UseValue(r)),
            Col("AccuracyPercent", "Acc %",    88, r => Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.AccuracyPercent((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r), format: "Accuracy"),
            Col("ResidualPercent", "Resid %",  88, r => Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.ResidualPercent((Valrebex.GridViewModels.Grids.ResultBracketGridRow)r), format: "MaxRelativeResidual")
        };
        return cols;
    }

    private static object? UseValue(object row)
    {
        var gridRow = (Valrebex.GridViewModels.Grids.ResultBracketGridRow)row;
        // BracketPoint rows read Use from BracketPoint without a null check. Overlay rows have no
        // Use and always give null. Every other kind reads SampleResponse, which is null when
        // there is no sample response.
        bool? use = gridRow.Kind switch
        {
            Valrebex.GridViewModels.Grids.ResultResponseGridRowKind.BracketPoint => gridRow.BracketPoint.Use,
            Valrebex.GridViewModels.Grids.ResultResponseGridRowKind.Overlay      => null,
            _ => gridRow.SampleResponse?.Use
        };
        // A null bool? boxes to a null object, so the Use cell is empty for overlay rows.
        return use;
    }

    private static Valrebex.GridViewModels.Views.Run.ResponseView? ViewOrNull(object row)
    {
        var gridRow = (Valrebex.GridViewModels.Grids.ResultBracketGridRow)row;
        // A null display response ends the first Concentration path early, which is what lets the
        // overlay fallback run.
        Valrebex.Core.Models.Method.Response? response = Valrebex.GridViewModels.Grids.ResultBracketGridRowDisplay.DisplayResponse(gridRow);
        if (response is null) return null;
        // A new ResponseView is created and bound to the row's calibration bracket on every call,
        // so nothing is cached between cell reads.
        Valrebex.GridViewModels.Views.Run.ResponseView view = new();
        view.SetItem(response, gridRow.CalBracket);
        return view;
    }

    private static double? OverlayConcentration(object row)
    {
        Valrebex.Core.Models.Run.Result? result = ((Valrebex.GridViewModels.Grids.ResultBracketGridRow)row).OverlayResult;
        // The result is null when the row has no overlay result, the result has no compound or
        // quant, or TryGetNominalConcentration reports failure.
        if (result?.Compound is null || result.Quant is null) return null;
        if (!Valrebex.Core.Calibration.CalibrationOverlay.TryGetNominalConcentration(result.Compound, result.Quant, out double concentration))
            return null;
        return concentration;
    }

    /// <summary>
    /// Every column is keyed under the row type name, is essential and read-only, and takes its
    /// title from GridMetadata.TitleFor applied to the short header.
    /// </summary>
    private static FastColumnDefinition Col(
        string property,
        string header,
        double width,
        Func<object, object?> getter,
        string? format = null) => new()
        {
            Key          = new FastFieldKey("ResultBracketGridRow", property),
            Title        = Valrebex.GridViewModels.Metadata.GridMetadata.TitleFor(header),
            Header       = header,
            Width        = width,
            FormatString = format,
            Getter       = getter,
            IsEssential  = true,
            IsReadOnly   = true
        };
}
