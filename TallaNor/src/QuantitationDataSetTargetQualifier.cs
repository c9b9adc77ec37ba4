/*
 * Holds one target-qualifier row of a quantitation data set as settable properties, laid out for
 * XmlSerializer. The constructor assigns the same values that the DefaultValue attributes declare.
 * Each value-type property with an XmlIgnore-marked companion named with a "Specified" suffix
 * follows the XmlSerializer convention: the companion decides whether the value is written, and it
 * is set when the value is read.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace TallaNor
{
    /// <summary>
    /// Target qualifier row of a quantitation data set.
    /// </summary>
    public class QuantitationDataSetTargetQualifier
    {
        /// <summary>
        /// XmlSerializer does not write a member whose value equals its DefaultValue, and a missing
        /// element leaves the property unassigned on read. Setting the same values here means an
        /// omitted element reads back as the value that was skipped on write.
        /// </summary>
        public QuantitationDataSetTargetQualifier()
        {
            this.AreaSum = false;
            this.IntegrationParametersModified = false;
            this.MzExtractionWindowFilterLeft = 0.3D;
            this.MzExtractionWindowFilterRight = 0.7D;
        }

        public short BatchId { get; set; }

        public short SampleId { get; set; }

        public short CompoundId { get; set; }

        public short QualifierId { get; set; }

        [DefaultValue(false)]
        public bool AreaSum { get; set; }

        public double CellAcceleratorVoltage { get; set; }

        /// <summary>
        /// Left false, CellAcceleratorVoltage is not written even when it is non-zero. Callers must
        /// set this flag together with the value, and the same holds for every other "Specified"
        /// pair below.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool CellAcceleratorVoltageSpecified { get; set; }

        public double CollisionEnergy { get; set; }

        [XmlIgnoreAttribute()]
        public bool CollisionEnergySpecified { get; set; }

        public double CollisionEnergyDelta { get; set; }

        [XmlIgnoreAttribute()]
        public bool CollisionEnergyDeltaSpecified { get; set; }

        public double FragmentorVoltage { get; set; }

        [XmlIgnoreAttribute()]
        public bool FragmentorVoltageSpecified { get; set; }

        public double FragmentorVoltageDelta { get; set; }

        [XmlIgnoreAttribute()]
        public bool FragmentorVoltageDeltaSpecified { get; set; }

        public string GraphicPeakQualifierChromatogram { get; set; }

        public string IntegrationParameters { get; set; }

        [DefaultValue(false)]
        public bool IntegrationParametersModified { get; set; }

        public string IonPolarity { get; set; }

        public double Mz { get; set; }

        [XmlIgnoreAttribute()]
        public bool MzSpecified { get; set; }

        /// <summary>
        /// The constructor value and this attribute must stay equal. If they differ, a serialized
        /// 0.3 is omitted and then reads back as the constructor value.
        /// </summary>
        [DefaultValue(0.3D)]
        public double MzExtractionWindowFilterLeft { get; set; }

        [DefaultValue(0.7D)]
        public double MzExtractionWindowFilterRight { get; set; }

        public string MzExtractionWindowUnits { get; set; }

        public string OutliepeakNotFound { get; set; }

        public string PeakFilterThreshold { get; set; }

        public double PeakFilterThresholdValue { get; set; }

        [XmlIgnoreAttribute()]
        public bool PeakFilterThresholdValueSpecified { get; set; }

        public string QualifierName { get; set; }

        public double QualifierRangeMaximum { get; set; }

        [XmlIgnoreAttribute()]
        public bool QualifierRangeMaximumSpecified { get; set; }

        public double QualifierRangeMinimum { get; set; }

        [XmlIgnoreAttribute()]
        public bool QualifierRangeMinimumSpecified { get; set; }

        public string QuantitationMessage { get; set; }

        public double RelativeResponse { get; set; }

        [XmlIgnoreAttribute()]
        public bool RelativeResponseSpecified { get; set; }

        public string ScanType { get; set; }

        public double SelectedMz { get; set; }

        [XmlIgnoreAttribute()]
        public bool SelectedMzSpecified { get; set; }

        /// <summary>
        /// Unlike the other numeric pairs this is an int. Zero is still written only when
        /// ThresholdNumberOfPeaksSpecified is true.
        /// </summary>
        public int ThresholdNumberOfPeaks { get; set; }

        [XmlIgnoreAttribute()]
        public bool ThresholdNumberOfPeaksSpecified { get; set; }

        public string Transition { get; set; }

        public double Uncertainty { get; set; }

        [XmlIgnoreAttribute()]
        public bool UncertaintySpecified { get; set; }

        public string UserDefined { get; set; }
    }
}
