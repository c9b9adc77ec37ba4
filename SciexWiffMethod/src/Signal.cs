/*
 * Holds one MRM transition as a signal: its Q1 and Q3 masses, collision energy, polarity, relative
 * percent, tolerance and quantifier flags. The builder sets all of these except FragmentorVoltage
 * and AcquisitionMode.
 */
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;

namespace SciexWiffMethod
{
    /// <summary>
    /// Signal within a Sciex Compound.
    /// </summary>
    internal sealed class Signal : ISignal
    {
        public string Name { get; set; } = string.Empty;
        public double Mass1 { get; set; } = double.NaN;
        public double Mass2 { get; set; } = double.NaN;
        /// <summary>
        /// NaN until set. The builder gives the quantifier 100 and every other signal 0.
        /// </summary>
        public double Percent { get; set; } = double.NaN;
        public double Tolerance { get; set; } = double.NaN;
        public double? CollisionEnergy { get; set; }
        public double? FragmentorVoltage { get; set; }
        public IonPolarity? IonPolarity { get; set; }
        public ChromatogramAcquisitionMode AcquisitionMode { get; set; }
        public bool IsQuant { get; set; }
        public bool IsQualifierBase { get; set; }
        /// <summary>
        /// Mass1 prints to one decimal and Mass2 to two, as in "  A\t301.1\t184.04".
        /// </summary>
        public override string ToString() => $"  {Name}\t{Mass1:F1}\t{Mass2:F2}";
    }
}
