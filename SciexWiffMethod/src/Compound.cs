/*
 * Holds one compound's retention time, window offsets, ISTD flag, calibration settings, signals
 * and levels in a mutable record behind ICompound. The builder in this add-in fills it from
 * grouped transitions and adds one Signal per transition.
 */
using System.Collections.Generic;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;

namespace SciexWiffMethod
{
    /// <summary>
    /// Compound within a SCIEX method.
    /// </summary>
    internal sealed class Compound : ICompound
    {
        public string Name { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;
        /// <summary>
        /// NaN marks a time that has not been set; the builder replaces it with the expected
        /// retention time of the compound's first transition after sorting.
        /// </summary>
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
        /// <summary>
        /// Always empty, since this type has no source for such a key.
        /// </summary>
        public string QntKey => string.Empty;
        public List<ISignal> Signals { get; set; } = new List<ISignal>();
        public List<ILevel> Levels { get; set; } = new List<ILevel>();
        /// <summary>
        /// For example, a compound named "X" with IsIstd true prints as "X ISTD", and otherwise as
        /// "X Target".
        /// </summary>
        public override string ToString() => Name + " " + (IsIstd ? "ISTD" : "Target");
    }
}
