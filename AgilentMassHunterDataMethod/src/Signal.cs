/*
 * One MRM transition exposed as an ISignal, where the builder sets Mass1 to the precursor and
 * Mass2 to the product m/z. Masses, Percent and Tolerance default to NaN until assigned. ToString
 * prints Mass1 with one decimal and Mass2 with two.
 */
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;

namespace AgilentMassHunterDataMethod;

internal sealed class Signal : ISignal
{
  public string Name { get; set; } = string.Empty;
  public double Mass1 { get; set; } = double.NaN;
  public double Mass2 { get; set; } = double.NaN;
  public double Percent { get; set; } = double.NaN;
  public double Tolerance { get; set; } = double.NaN;
  public double? CollisionEnergy { get; set; }
  public double? FragmentorVoltage { get; set; }
  public IonPolarity? IonPolarity { get; set; }
  public ChromatogramAcquisitionMode AcquisitionMode { get; set; }
  public bool IsQuant { get; set; }
  public bool IsQualifierBase { get; set; }

  public override string ToString()
  {
    return $"  {Name}\t{Mass1:F1}\t{Mass2:F2}";
  }
}
