/*
 * A mutable holder for one imported compound: name and group, a retention time with optional
 * window offsets, ISTD and variant flags, its signals and calibration levels, curve settings and
 * concentration limits. Extra quant slices sit in their own list, which the interface sees
 * read-only.
 */
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using System.Collections.Generic;

namespace TallaNor
{
    public class Compound : ICompoundWithAdditionalQuants
    {
        public string Name { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;
        /// <summary>
        /// NaN marks a time never set; the importer writes 0.0 instead when the source has no
        /// retention time.
        /// </summary>
        public double Time { get; set; } = double.NaN;
        /// <summary>
        /// Null means no window edge was given, which is distinct from a zero offset.
        /// </summary>
        public double? BeginOffset { get; set; } = null;
        public double? EndOffset { get; set; } = null;
        public bool IsRaVariant { get; set; }
        public bool IsIstd { get; set; }
        public bool IsTimeReference { get; set; }
        public string QntKey { get; set; } = string.Empty;

        public List<ISignal> Signals { get; set; } = [];
        public List<ILevel> Levels { get; set; } = [];


        /// <summary>
        /// Returns the same List instance typed as IReadOnlyList, so slices added later are visible
        /// through the interface.
        /// </summary>
        IReadOnlyList<ICompound> ICompoundWithAdditionalQuants.AdditionalQuantSlices => AdditionalQuantSlices;

        public bool QuantitateByHeight { get; set; }

        public bool IsQualifierToleranceRelative { get; set; }

        public List<ICompound> AdditionalQuantSlices { get; } = [];

        public ICompound? Istd { get; set; }

        public CurveWeight CurveWeight { get; set; }

        public CurveOrigin CurveOrigin { get; set; }

        public CurveFit CurveFit { get; set; }

        public double? ConcentrationLowerLimit { get; set; } // LOD

        public double? ConcentrationLowLimit { get; set; } // LOQ

        public double? ConcentrationHighLimit { get; set; } // SampleAmountLimitHigh

        public double? IstdConcentration { get; set; }

        /// <summary>
        /// Example: Name "Atrazine" with IsIstd false prints "Atrazine Target".
        /// </summary>
        public override string ToString() => Name + " " + (IsIstd ? "ISTD" : "Target");
    }
}
