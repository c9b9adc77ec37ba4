/*
 * Calibration level name and concentration; Concentration is NaN until set, and ToString prints it
 * with five decimals.
 */
using Valrebex.Shared.Core.Interfaces;

namespace AgilentMassHunterDataMethod;

internal sealed class Level : ILevel
{
  public string Name { get; set; } = string.Empty;
  public double Concentration { get; set; } = double.NaN;

  public override string ToString()
  {
    return $"  {Name}\t{Concentration:F5}";
  }
}
