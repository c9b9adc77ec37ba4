/*
 * Mutable compound record handed back through ICompound. Time starts as NaN, QntKey is always
 * empty, and Signals and Levels start as empty lists. AgilentMrmCompoundBuilder fills Signals and
 * the retention and ISTD fields but leaves Levels, Istd and the curve and concentration settings
 * at their defaults. ToString labels the compound ISTD or Target.
 */
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;

namespace AgilentMassHunterDataMethod;

internal sealed class Compound : ICompound
{
  public string Name { get; set; } = string.Empty;
  public string Group { get; set; } = string.Empty;
  public double Time { get; set; } = double.NaN;
  public double? BeginOffset { get; set; }
  public double? EndOffset { get; set; }
  public bool IsIstd { get; set; }
  public bool IsTimeReference { get; set; }
  public bool QuantitateByHeight { get; set; }
  public bool IsQualifierToleranceRelative { get; set; }
  public ICompound? Istd { get; set; }
  public CurveWeight CurveWeight { get; set; }
  public CurveOrigin CurveOrigin { get; set; }
  public CurveFit CurveFit { get; set; }
  public double? ConcentrationLowerLimit { get; set; }
  public double? ConcentrationLowLimit { get; set; }
  public double? ConcentrationHighLimit { get; set; }
  public double? IstdConcentration { get; set; }
  public string QntKey => string.Empty;
  public List<ISignal> Signals { get; set; } = new();
  public List<ILevel> Levels { get; set; } = new();

  public override string ToString()
  {
    return this.Name + " " + (this.IsIstd ? "ISTD" : "Target");
  }
}
