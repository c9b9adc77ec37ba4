using Valrebex.Shared.Core.Interfaces;

namespace SciexWiffMethod
{
    /// <summary>
    /// This class is not used for SCIEX methods.
    /// </summary>
    internal sealed class Level : ILevel
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// NaN marks a concentration that was never set.
        /// </summary>
        public double Concentration { get; set; } = double.NaN;
        public override string ToString() => $"  {Name}\t{Concentration:F5}";
    }
}
