/*
 * Wraps a Quant for a grid: each column property reads a field of the wrapped model and, where a
 * setter exists, writes the edit straight back, doing nothing while no item is set. Concentration
 * and response limits go out as nullable doubles through Finite, and a cleared cell is stored on
 * the model as NaN. The static label helpers add nothing of their own; they hand the quant or
 * method to QuantLabels and return its answer.
 */
using Valrebex.Core.Attributes;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.GridViewModels.Views.Method;

/// <summary>A quant of an analyte as the quant grids show it, and the quant labels the ISTD lists use.</summary>
public sealed class QuantView : ItemViewBase<Quant>
{
    /// <summary>
    /// Text columns give an empty string rather than null when no quant is wrapped.
    /// </summary>
    [Column("Quant")] public string QntKey { get => Item?.QntKey ?? string.Empty; set { if (Item is not null) Item.QntKey = value; } }
    [Column("ISTD")] public string Istd { get => Item?.Istd ?? string.Empty; set { if (Item is not null) Item.Istd = value; } }
    /// <summary>
    /// Fit and weight pass a null straight to the model, so clearing the cell clears the setting.
    /// </summary>
    [Column("Fit")] public CurveFit? CurveFit { get => Item?.CurveFit; set { if (Item is not null) Item.CurveFit = value; } }
    [Column("Weight")] public CurveWeight? CurveWeight { get => Item?.CurveWeight; set { if (Item is not null) Item.CurveWeight = value; } }
    /// <summary>
    /// Unlike fit and weight, a null origin is dropped and the model keeps its previous origin.
    /// </summary>
    [Column("Origin")] public CurveOrigin? CurveOrigin { get => Item?.CurveOrigin; set { if (Item is not null && value is { } v) Item.CurveOrigin = v; } }
    /// <summary>
    /// Clearing the cell stores NaN, so null becomes double.NaN in ConcentrationLowerLimit; the
    /// low, high and unexpected-Y limits below follow the same rule.
    /// </summary>
    [Column("Conc Lower"), Format("Concentration")] public double? ConcLower { get => Item is null ? null : Finite(Item.ConcentrationLowerLimit); set { if (Item is not null) Item.ConcentrationLowerLimit = value ?? double.NaN; } }
    [Column("Conc Low"), Format("Concentration")] public double? ConcLow { get => Item is null ? null : Finite(Item.ConcentrationLowLimit); set { if (Item is not null) Item.ConcentrationLowLimit = value ?? double.NaN; } }
    [Column("Conc High"), Format("Concentration")] public double? ConcHigh { get => Item is null ? null : Finite(Item.ConcentrationHighLimit); set { if (Item is not null) Item.ConcentrationHighLimit = value ?? double.NaN; } }
    /// <summary>
    /// Read-only: the above-curve concentration has no setter, so it cannot be edited from the
    /// grid.
    /// </summary>
    [Column("Conc Above"), Format("Concentration")] public double? ConcAboveCurve => Item is null ? null : Finite(Item.ConcentrationAboveCurve);
    [Column("Unexp Y lim"), Format("Response")] public double? OutlierUnexpectedQuantY { get => Item is null ? null : Finite(Item.OutlierUnexpectedQuantY); set { if (Item is not null) Item.OutlierUnexpectedQuantY = value ?? double.NaN; } }

    /// <inheritdoc cref="QuantLabels.FormatQuantLabel"/>
    public static string FormatQuantLabel(Quant quant) => QuantLabels.FormatQuantLabel(quant);

    /// <inheritdoc cref="QuantLabels.FormatIstdLabel"/>
    public static string FormatIstdLabel(Quant quant) => QuantLabels.FormatIstdLabel(quant);

    /// <inheritdoc cref="QuantLabels.ListExistingIstdLabels"/>
    public static IReadOnlyList<object> ListExistingIstdLabels(MethodModel? method, Quant? quant = null) => QuantLabels.ListExistingIstdLabels(method, quant);
}
