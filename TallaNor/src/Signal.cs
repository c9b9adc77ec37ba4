/*
 * Holds one monitored ion: two masses, relative response, tolerance, optional instrument settings,
 * polarity and acquisition mode, plus flags for the quant signal and the qualifier base.
 */
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;


namespace TallaNor
{
    public class Signal : ISignal
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// NaN defaults mark masses never set; the importer writes 0.0 when a source field is
        /// missing.
        /// </summary>
        public double Mass1 { get; set; } = double.NaN; // Precursor
        public double Mass2 { get; set; } = double.NaN;
        public double Percent { get; set; } = double.NaN;
        public double Tolerance { get; set; } = double.NaN; // Uncertainty
        public double? CollisionEnergy { get; set; }
        public double? FragmentorVoltage { get; set; }
        public IonPolarity? IonPolarity { get; set; }
        public ChromatogramAcquisitionMode AcquisitionMode { get; set; }
        public bool IsQuant { get; set; }
        public bool IsQualifierBase { get; set; }

        /// <summary>
        /// Masses print with one decimal; for example, Mass1 285.07 shows as 285.1.
        /// </summary>
        public override string ToString() => $"  {Name}\t{Mass1:F1}\t{Mass2:F1}";
    }
}
