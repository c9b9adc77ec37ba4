/*
 * Holds one calibration level's name and concentration; NaN marks an unset concentration, and
 * ToString prints five decimals.
 */
using Valrebex.Shared.Core.Interfaces;

namespace TallaNor
{
    public class Level : ILevel
    {
        public string Name { get; set; } = string.Empty;
        public double Concentration { get; set; } = double.NaN;

        public override string ToString() => $"  {Name}\t{Concentration:F5}";
    }
}
