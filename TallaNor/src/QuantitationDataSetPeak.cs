namespace TallaNor {
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Quantitation")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    public class QuantitationDataSetPeak {
        
        private short _batchIdField;
        
        private short _sampleIdField;
        
        private short _compoundIdField;
        
        private short _peakIdField;
        
        private double _accuracyField;
        
        private bool _accuracyFieldSpecified;
        
        private double _alternativePeakRtDiffField;
        
        private bool _alternativePeakRtDiffFieldSpecified;
        
        private string _alternativeTargetHitField;
        
        private double _areaField;
        
        private bool _areaFieldSpecified;
        
        private double _areaCorrectionResponseField;
        
        private bool _areaCorrectionResponseFieldSpecified;
        
        private string _baselineDrawField;
        
        private double _baselineEndField;
        
        private bool _baselineEndFieldSpecified;
        
        private double _baselineEndOriginalField;
        
        private bool _baselineEndOriginalFieldSpecified;
        
        private double _baselineStandardDeviationField;
        
        private bool _baselineStandardDeviationFieldSpecified;
        
        private double _baselineStartField;
        
        private bool _baselineStartFieldSpecified;
        
        private double _baselineStartOriginalField;
        
        private bool _baselineStartOriginalFieldSpecified;
        
        private double _calculatedConcentrationField;
        
        private bool _calculatedConcentrationFieldSpecified;
        
        private double _capacityFactorField;
        
        private bool _capacityFactorFieldSpecified;
        
        private double _cCistdResponseRatioField;
        
        private bool _cCistdResponseRatioFieldSpecified;
        
        private double _cCResponseRatioField;
        
        private bool _cCResponseRatioFieldSpecified;
        
        private string _estimatedConcentrationField;
        
        private double _finalConcentrationField;
        
        private bool _finalConcentrationFieldSpecified;
        
        private double _fullWidthHalfMaximumField;
        
        private bool _fullWidthHalfMaximumFieldSpecified;
        
        private int _groupNumberField;
        
        private bool _groupNumberFieldSpecified;
        
        private double _heightField;
        
        private bool _heightFieldSpecified;
        
        private double _integrationEndTimeField;
        
        private bool _integrationEndTimeFieldSpecified;
        
        private double _integrationEndTimeOriginalField;
        
        private bool _integrationEndTimeOriginalFieldSpecified;
        
        private string _integrationMetricQualityFlagsField;
        
        private string _integrationQualityMetricField;
        
        private double _integrationStartTimeField;
        
        private bool _integrationStartTimeFieldSpecified;
        
        private double _integrationStartTimeOriginalField;
        
        private bool _integrationStartTimeOriginalFieldSpecified;
        
        private double _iStdConcentrationRatioField;
        
        private bool _iStdConcentrationRatioFieldSpecified;
        
        private double _iStdResponsePercentDeviationField;
        
        private bool _iStdResponsePercentDeviationFieldSpecified;
        
        private double _iStdResponseRatioField;
        
        private bool _iStdResponseRatioFieldSpecified;
        
        private bool _manuallyIntegratedField;
        
        private double _massAbundanceScoreField;
        
        private bool _massAbundanceScoreFieldSpecified;
        
        private double _massAccuracyField;
        
        private bool _massAccuracyFieldSpecified;
        
        private double _massAccuracyScoreField;
        
        private bool _massAccuracyScoreFieldSpecified;
        
        private double _massMatchScoreField;
        
        private bool _massMatchScoreFieldSpecified;
        
        private double _massSpacingScoreField;
        
        private bool _massSpacingScoreFieldSpecified;
        
        private double _matrixSpikePercentDeviationField;
        
        private bool _matrixSpikePercentDeviationFieldSpecified;
        
        private double _matrixSpikePercentRecoveryField;
        
        private bool _matrixSpikePercentRecoveryFieldSpecified;
        
        private double _mzField;
        
        private bool _mzFieldSpecified;
        
        private double _noiseField;
        
        private bool _noiseFieldSpecified;
        
        private string _noiseRegionsField;
        
        private short _numberOfVerifiedIonsField;
        
        private bool _numberOfVerifiedIonsFieldSpecified;
        
        private string _outlierAccuracyField;
        
        private string _outlierBelowLimitOfDetectionField;
        
        private string _outlierBelowLimitOfQuantitationField;
        
        private string _outlierBlankConcentrationOutsideLimitField;
        
        private string _outlierCapacityFactorField;
        
        private string _outlierCcistdResponseRatioField;
        
        private string _outlierCcResponseRatioField;
        
        private string _outlierCcRetentionTimeField;
        
        private string _outlierFullWidthHalfMaximumField;
        
        private string _outlierIntegrationQualityMetricField;
        
        private string _outlierIstdResponseField;
        
        private string _outlierIstdResponsePercentDeviationField;
        
        private string _outlierLibraryMatchScoreField;
        
        private string _outlierMassAccuracyField;
        
        private string _outlierMassMatchScoreField;
        
        private string _outlierMatrixSpikeGroupRecoveryField;
        
        private string _outlierMatrixSpikeOutOfLimitsField;
        
        private string _outlierMatrixSpikeOutsidePercentDeviationField;
        
        private string _outlierMatrixSpikePercentRecoveryField;
        
        private string _outlierNumberOfVerifiedIonsField;
        
        private string _outlierOutOfCalibrationRangeField;
        
        private string _outlierPlatesField;
        
        private string _outlierPurityField;
        
        private string _outlierQclcsRecoveryOutOfLimitsField;
        
        private string _outlierQcOutOfLimitsField;
        
        private string _outlierQcOutsideRsdField;
        
        private string _outlierQValueField;
        
        private string _outlierRelativeRetentionTimeField;
        
        private string _outlierResolutionFrontField;
        
        private string _outlierResolutionRearField;
        
        private string _outlierRetentionTimeField;
        
        private string _outliesampleAmountOutOfLimitsField;
        
        private string _outliesampleOutsideRsdField;
        
        private string _outlierSaturationRecoveryField;
        
        private string _outlierSignalToNoiseRatioBelowLimitField;
        
        private string _outlierSurrogateOutOfLimitsField;
        
        private string _outlierSurrogatePercentRecoveryField;
        
        private string _outlierSymmetryField;
        
        private int _platesField;
        
        private bool _platesFieldSpecified;
        
        private double _purityField;
        
        private bool _purityFieldSpecified;
        
        private int _qValueComputedField;
        
        private bool _qValueComputedFieldSpecified;
        
        private int _qValueSortField;
        
        private bool _qValueSortFieldSpecified;
        
        private double _referenceLibraryMatchScoreField;
        
        private bool _referenceLibraryMatchScoreFieldSpecified;
        
        private double _relativeRetentionTimeField;
        
        private bool _relativeRetentionTimeFieldSpecified;
        
        private double _resolutionFrontField;
        
        private bool _resolutionFrontFieldSpecified;
        
        private double _resolutionRearField;
        
        private bool _resolutionRearFieldSpecified;
        
        private double _responseRatioField;
        
        private bool _responseRatioFieldSpecified;
        
        private double _retentionIndexField;
        
        private bool _retentionIndexFieldSpecified;
        
        private double _retentionTimeField;
        
        private bool _retentionTimeFieldSpecified;
        
        private double _retentionTimeDifferenceField;
        
        private bool _retentionTimeDifferenceFieldSpecified;
        
        private int _retentionTimeDifferenceKeyField;
        
        private bool _retentionTimeDifferenceKeyFieldSpecified;
        
        private double _retentionTimeOriginalField;
        
        private bool _retentionTimeOriginalFieldSpecified;
        
        private double _sampleRsdField;
        
        private bool _sampleRsdFieldSpecified;
        
        private double _saturationRecoveryRatioField;
        
        private bool _saturationRecoveryRatioFieldSpecified;
        
        private double _selectedGroupRetentionTimeField;
        
        private bool _selectedGroupRetentionTimeFieldSpecified;
        
        private double _selectedTargetRetentionTimeField;
        
        private bool _selectedTargetRetentionTimeFieldSpecified;
        
        private double _signalToNoiseRatioField;
        
        private bool _signalToNoiseRatioFieldSpecified;
        
        private double _surrogatePercentRecoveryField;
        
        private bool _surrogatePercentRecoveryFieldSpecified;
        
        private double _symmetryField;
        
        private bool _symmetryFieldSpecified;
        
        private double _targetResponseField;
        
        private bool _targetResponseFieldSpecified;
        
        private double _targetResponseOriginalField;
        
        private bool _targetResponseOriginalFieldSpecified;
        
        private double _userCustomCalculationField;
        
        private bool _userCustomCalculationFieldSpecified;
        
        private double _userCustomCalculation1Field;
        
        private bool _userCustomCalculation1FieldSpecified;
        
        private double _userCustomCalculation2Field;
        
        private bool _userCustomCalculation2FieldSpecified;
        
        private double _userCustomCalculation3Field;
        
        private bool _userCustomCalculation3FieldSpecified;
        
        private double _userCustomCalculation4Field;
        
        private bool _userCustomCalculation4FieldSpecified;
        
        private double _widthField;
        
        private bool _widthFieldSpecified;
        
        public QuantitationDataSetPeak() {
            this._manuallyIntegratedField = false;
        }
        
        public short BatchId {
            get {
                return this._batchIdField;
            }
            set {
                this._batchIdField = value;
            }
        }
        
        public short SampleId {
            get {
                return this._sampleIdField;
            }
            set {
                this._sampleIdField = value;
            }
        }
        
        public short CompoundId {
            get {
                return this._compoundIdField;
            }
            set {
                this._compoundIdField = value;
            }
        }
        
        public short PeakId {
            get {
                return this._peakIdField;
            }
            set {
                this._peakIdField = value;
            }
        }
        
        public double Accuracy {
            get {
                return this._accuracyField;
            }
            set {
                this._accuracyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccuracySpecified {
            get {
                return this._accuracyFieldSpecified;
            }
            set {
                this._accuracyFieldSpecified = value;
            }
        }
        
        public double AlternativePeakRtDiff {
            get {
                return this._alternativePeakRtDiffField;
            }
            set {
                this._alternativePeakRtDiffField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlternativePeakRtDiffSpecified {
            get {
                return this._alternativePeakRtDiffFieldSpecified;
            }
            set {
                this._alternativePeakRtDiffFieldSpecified = value;
            }
        }
        
        public string AlternativeTargetHit {
            get {
                return this._alternativeTargetHitField;
            }
            set {
                this._alternativeTargetHitField = value;
            }
        }
        
        public double Area {
            get {
                return this._areaField;
            }
            set {
                this._areaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AreaSpecified {
            get {
                return this._areaFieldSpecified;
            }
            set {
                this._areaFieldSpecified = value;
            }
        }
        
        public double AreaCorrectionResponse {
            get {
                return this._areaCorrectionResponseField;
            }
            set {
                this._areaCorrectionResponseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AreaCorrectionResponseSpecified {
            get {
                return this._areaCorrectionResponseFieldSpecified;
            }
            set {
                this._areaCorrectionResponseFieldSpecified = value;
            }
        }
        
        public string BaselineDraw {
            get {
                return this._baselineDrawField;
            }
            set {
                this._baselineDrawField = value;
            }
        }
        
        public double BaselineEnd {
            get {
                return this._baselineEndField;
            }
            set {
                this._baselineEndField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaselineEndSpecified {
            get {
                return this._baselineEndFieldSpecified;
            }
            set {
                this._baselineEndFieldSpecified = value;
            }
        }
        
        public double BaselineEndOriginal {
            get {
                return this._baselineEndOriginalField;
            }
            set {
                this._baselineEndOriginalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaselineEndOriginalSpecified {
            get {
                return this._baselineEndOriginalFieldSpecified;
            }
            set {
                this._baselineEndOriginalFieldSpecified = value;
            }
        }
        
        public double BaselineStandardDeviation {
            get {
                return this._baselineStandardDeviationField;
            }
            set {
                this._baselineStandardDeviationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaselineStandardDeviationSpecified {
            get {
                return this._baselineStandardDeviationFieldSpecified;
            }
            set {
                this._baselineStandardDeviationFieldSpecified = value;
            }
        }
        
        public double BaselineStart {
            get {
                return this._baselineStartField;
            }
            set {
                this._baselineStartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaselineStartSpecified {
            get {
                return this._baselineStartFieldSpecified;
            }
            set {
                this._baselineStartFieldSpecified = value;
            }
        }
        
        public double BaselineStartOriginal {
            get {
                return this._baselineStartOriginalField;
            }
            set {
                this._baselineStartOriginalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaselineStartOriginalSpecified {
            get {
                return this._baselineStartOriginalFieldSpecified;
            }
            set {
                this._baselineStartOriginalFieldSpecified = value;
            }
        }
        
        public double CalculatedConcentration {
            get {
                return this._calculatedConcentrationField;
            }
            set {
                this._calculatedConcentrationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalculatedConcentrationSpecified {
            get {
                return this._calculatedConcentrationFieldSpecified;
            }
            set {
                this._calculatedConcentrationFieldSpecified = value;
            }
        }
        
        public double CapacityFactor {
            get {
                return this._capacityFactorField;
            }
            set {
                this._capacityFactorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CapacityFactorSpecified {
            get {
                return this._capacityFactorFieldSpecified;
            }
            set {
                this._capacityFactorFieldSpecified = value;
            }
        }
        
        public double CcistdResponseRatio {
            get {
                return this._cCistdResponseRatioField;
            }
            set {
                this._cCistdResponseRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcistdResponseRatioSpecified {
            get {
                return this._cCistdResponseRatioFieldSpecified;
            }
            set {
                this._cCistdResponseRatioFieldSpecified = value;
            }
        }
        
        public double CcResponseRatio {
            get {
                return this._cCResponseRatioField;
            }
            set {
                this._cCResponseRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcResponseRatioSpecified {
            get {
                return this._cCResponseRatioFieldSpecified;
            }
            set {
                this._cCResponseRatioFieldSpecified = value;
            }
        }
        
        public string EstimatedConcentration {
            get {
                return this._estimatedConcentrationField;
            }
            set {
                this._estimatedConcentrationField = value;
            }
        }
        
        public double FinalConcentration {
            get {
                return this._finalConcentrationField;
            }
            set {
                this._finalConcentrationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FinalConcentrationSpecified {
            get {
                return this._finalConcentrationFieldSpecified;
            }
            set {
                this._finalConcentrationFieldSpecified = value;
            }
        }
        
        public double FullWidthHalfMaximum {
            get {
                return this._fullWidthHalfMaximumField;
            }
            set {
                this._fullWidthHalfMaximumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FullWidthHalfMaximumSpecified {
            get {
                return this._fullWidthHalfMaximumFieldSpecified;
            }
            set {
                this._fullWidthHalfMaximumFieldSpecified = value;
            }
        }
        
        public int GroupNumber {
            get {
                return this._groupNumberField;
            }
            set {
                this._groupNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupNumberSpecified {
            get {
                return this._groupNumberFieldSpecified;
            }
            set {
                this._groupNumberFieldSpecified = value;
            }
        }
        
        public double Height {
            get {
                return this._heightField;
            }
            set {
                this._heightField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HeightSpecified {
            get {
                return this._heightFieldSpecified;
            }
            set {
                this._heightFieldSpecified = value;
            }
        }
        
        public double IntegrationEndTime {
            get {
                return this._integrationEndTimeField;
            }
            set {
                this._integrationEndTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrationEndTimeSpecified {
            get {
                return this._integrationEndTimeFieldSpecified;
            }
            set {
                this._integrationEndTimeFieldSpecified = value;
            }
        }
        
        public double IntegrationEndTimeOriginal {
            get {
                return this._integrationEndTimeOriginalField;
            }
            set {
                this._integrationEndTimeOriginalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrationEndTimeOriginalSpecified {
            get {
                return this._integrationEndTimeOriginalFieldSpecified;
            }
            set {
                this._integrationEndTimeOriginalFieldSpecified = value;
            }
        }
        
        public string IntegrationMetricQualityFlags {
            get {
                return this._integrationMetricQualityFlagsField;
            }
            set {
                this._integrationMetricQualityFlagsField = value;
            }
        }
        
        public string IntegrationQualityMetric {
            get {
                return this._integrationQualityMetricField;
            }
            set {
                this._integrationQualityMetricField = value;
            }
        }
        
        public double IntegrationStartTime {
            get {
                return this._integrationStartTimeField;
            }
            set {
                this._integrationStartTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrationStartTimeSpecified {
            get {
                return this._integrationStartTimeFieldSpecified;
            }
            set {
                this._integrationStartTimeFieldSpecified = value;
            }
        }
        
        public double IntegrationStartTimeOriginal {
            get {
                return this._integrationStartTimeOriginalField;
            }
            set {
                this._integrationStartTimeOriginalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegrationStartTimeOriginalSpecified {
            get {
                return this._integrationStartTimeOriginalFieldSpecified;
            }
            set {
                this._integrationStartTimeOriginalFieldSpecified = value;
            }
        }
        
        public double IstdConcentrationRatio {
            get {
                return this._iStdConcentrationRatioField;
            }
            set {
                this._iStdConcentrationRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdConcentrationRatioSpecified {
            get {
                return this._iStdConcentrationRatioFieldSpecified;
            }
            set {
                this._iStdConcentrationRatioFieldSpecified = value;
            }
        }
        
        public double IstdResponsePercentDeviation {
            get {
                return this._iStdResponsePercentDeviationField;
            }
            set {
                this._iStdResponsePercentDeviationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdResponsePercentDeviationSpecified {
            get {
                return this._iStdResponsePercentDeviationFieldSpecified;
            }
            set {
                this._iStdResponsePercentDeviationFieldSpecified = value;
            }
        }
        
        public double IstdResponseRatio {
            get {
                return this._iStdResponseRatioField;
            }
            set {
                this._iStdResponseRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdResponseRatioSpecified {
            get {
                return this._iStdResponseRatioFieldSpecified;
            }
            set {
                this._iStdResponseRatioFieldSpecified = value;
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ManuallyIntegrated {
            get {
                return this._manuallyIntegratedField;
            }
            set {
                this._manuallyIntegratedField = value;
            }
        }
        
        public double MassAbundanceScore {
            get {
                return this._massAbundanceScoreField;
            }
            set {
                this._massAbundanceScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassAbundanceScoreSpecified {
            get {
                return this._massAbundanceScoreFieldSpecified;
            }
            set {
                this._massAbundanceScoreFieldSpecified = value;
            }
        }
        
        public double MassAccuracy {
            get {
                return this._massAccuracyField;
            }
            set {
                this._massAccuracyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassAccuracySpecified {
            get {
                return this._massAccuracyFieldSpecified;
            }
            set {
                this._massAccuracyFieldSpecified = value;
            }
        }
        
        public double MassAccuracyScore {
            get {
                return this._massAccuracyScoreField;
            }
            set {
                this._massAccuracyScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassAccuracyScoreSpecified {
            get {
                return this._massAccuracyScoreFieldSpecified;
            }
            set {
                this._massAccuracyScoreFieldSpecified = value;
            }
        }
        
        public double MassMatchScore {
            get {
                return this._massMatchScoreField;
            }
            set {
                this._massMatchScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassMatchScoreSpecified {
            get {
                return this._massMatchScoreFieldSpecified;
            }
            set {
                this._massMatchScoreFieldSpecified = value;
            }
        }
        
        public double MassSpacingScore {
            get {
                return this._massSpacingScoreField;
            }
            set {
                this._massSpacingScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassSpacingScoreSpecified {
            get {
                return this._massSpacingScoreFieldSpecified;
            }
            set {
                this._massSpacingScoreFieldSpecified = value;
            }
        }
        
        public double MatrixSpikePercentDeviation {
            get {
                return this._matrixSpikePercentDeviationField;
            }
            set {
                this._matrixSpikePercentDeviationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikePercentDeviationSpecified {
            get {
                return this._matrixSpikePercentDeviationFieldSpecified;
            }
            set {
                this._matrixSpikePercentDeviationFieldSpecified = value;
            }
        }
        
        public double MatrixSpikePercentRecovery {
            get {
                return this._matrixSpikePercentRecoveryField;
            }
            set {
                this._matrixSpikePercentRecoveryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikePercentRecoverySpecified {
            get {
                return this._matrixSpikePercentRecoveryFieldSpecified;
            }
            set {
                this._matrixSpikePercentRecoveryFieldSpecified = value;
            }
        }
        
        public double Mz {
            get {
                return this._mzField;
            }
            set {
                this._mzField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MzSpecified {
            get {
                return this._mzFieldSpecified;
            }
            set {
                this._mzFieldSpecified = value;
            }
        }
        
        public double Noise {
            get {
                return this._noiseField;
            }
            set {
                this._noiseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoiseSpecified {
            get {
                return this._noiseFieldSpecified;
            }
            set {
                this._noiseFieldSpecified = value;
            }
        }
        
        public string NoiseRegions {
            get {
                return this._noiseRegionsField;
            }
            set {
                this._noiseRegionsField = value;
            }
        }
        
        public short NumberOfVerifiedIons {
            get {
                return this._numberOfVerifiedIonsField;
            }
            set {
                this._numberOfVerifiedIonsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfVerifiedIonsSpecified {
            get {
                return this._numberOfVerifiedIonsFieldSpecified;
            }
            set {
                this._numberOfVerifiedIonsFieldSpecified = value;
            }
        }
        
        public string OutlierAccuracy {
            get {
                return this._outlierAccuracyField;
            }
            set {
                this._outlierAccuracyField = value;
            }
        }
        
        public string OutlierBelowLimitOfDetection {
            get {
                return this._outlierBelowLimitOfDetectionField;
            }
            set {
                this._outlierBelowLimitOfDetectionField = value;
            }
        }
        
        public string OutlierBelowLimitOfQuantitation {
            get {
                return this._outlierBelowLimitOfQuantitationField;
            }
            set {
                this._outlierBelowLimitOfQuantitationField = value;
            }
        }
        
        public string OutlierBlankConcentrationOutsideLimit {
            get {
                return this._outlierBlankConcentrationOutsideLimitField;
            }
            set {
                this._outlierBlankConcentrationOutsideLimitField = value;
            }
        }
        
        public string OutlierCapacityFactor {
            get {
                return this._outlierCapacityFactorField;
            }
            set {
                this._outlierCapacityFactorField = value;
            }
        }
        
        public string OutlierCcistdResponseRatio {
            get {
                return this._outlierCcistdResponseRatioField;
            }
            set {
                this._outlierCcistdResponseRatioField = value;
            }
        }
        
        public string OutlierCcResponseRatio {
            get {
                return this._outlierCcResponseRatioField;
            }
            set {
                this._outlierCcResponseRatioField = value;
            }
        }
        
        public string OutlierCcRetentionTime {
            get {
                return this._outlierCcRetentionTimeField;
            }
            set {
                this._outlierCcRetentionTimeField = value;
            }
        }
        
        public string OutlierFullWidthHalfMaximum {
            get {
                return this._outlierFullWidthHalfMaximumField;
            }
            set {
                this._outlierFullWidthHalfMaximumField = value;
            }
        }
        
        public string OutlierIntegrationQualityMetric {
            get {
                return this._outlierIntegrationQualityMetricField;
            }
            set {
                this._outlierIntegrationQualityMetricField = value;
            }
        }
        
        public string OutlierIstdResponse {
            get {
                return this._outlierIstdResponseField;
            }
            set {
                this._outlierIstdResponseField = value;
            }
        }
        
        public string OutlierIstdResponsePercentDeviation {
            get {
                return this._outlierIstdResponsePercentDeviationField;
            }
            set {
                this._outlierIstdResponsePercentDeviationField = value;
            }
        }
        
        public string OutlierLibraryMatchScore {
            get {
                return this._outlierLibraryMatchScoreField;
            }
            set {
                this._outlierLibraryMatchScoreField = value;
            }
        }
        
        public string OutlierMassAccuracy {
            get {
                return this._outlierMassAccuracyField;
            }
            set {
                this._outlierMassAccuracyField = value;
            }
        }
        
        public string OutlierMassMatchScore {
            get {
                return this._outlierMassMatchScoreField;
            }
            set {
                this._outlierMassMatchScoreField = value;
            }
        }
        
        public string OutlierMatrixSpikeGroupRecovery {
            get {
                return this._outlierMatrixSpikeGroupRecoveryField;
            }
            set {
                this._outlierMatrixSpikeGroupRecoveryField = value;
            }
        }
        
        public string OutlierMatrixSpikeOutOfLimits {
            get {
                return this._outlierMatrixSpikeOutOfLimitsField;
            }
            set {
                this._outlierMatrixSpikeOutOfLimitsField = value;
            }
        }
        
        public string OutlierMatrixSpikeOutsidePercentDeviation {
            get {
                return this._outlierMatrixSpikeOutsidePercentDeviationField;
            }
            set {
                this._outlierMatrixSpikeOutsidePercentDeviationField = value;
            }
        }
        
        public string OutlierMatrixSpikePercentRecovery {
            get {
                return this._outlierMatrixSpikePercentRecoveryField;
            }
            set {
                this._outlierMatrixSpikePercentRecoveryField = value;
            }
        }
        
        public string OutlierNumberOfVerifiedIons {
            get {
                return this._outlierNumberOfVerifiedIonsField;
            }
            set {
                this._outlierNumberOfVerifiedIonsField = value;
            }
        }
        
        public string OutlierOutOfCalibrationRange {
            get {
                return this._outlierOutOfCalibrationRangeField;
            }
            set {
                this._outlierOutOfCalibrationRangeField = value;
            }
        }
        
        public string OutlierPlates {
            get {
                return this._outlierPlatesField;
            }
            set {
                this._outlierPlatesField = value;
            }
        }
        
        public string OutlierPurity {
            get {
                return this._outlierPurityField;
            }
            set {
                this._outlierPurityField = value;
            }
        }
        
        public string OutlierQclcsRecoveryOutOfLimits {
            get {
                return this._outlierQclcsRecoveryOutOfLimitsField;
            }
            set {
                this._outlierQclcsRecoveryOutOfLimitsField = value;
            }
        }
        
        public string OutlierQcOutOfLimits {
            get {
                return this._outlierQcOutOfLimitsField;
            }
            set {
                this._outlierQcOutOfLimitsField = value;
            }
        }
        
        public string OutlierQcOutsideRsd {
            get {
                return this._outlierQcOutsideRsdField;
            }
            set {
                this._outlierQcOutsideRsdField = value;
            }
        }
        
        public string OutlierQValue {
            get {
                return this._outlierQValueField;
            }
            set {
                this._outlierQValueField = value;
            }
        }
        
        public string OutlierRelativeRetentionTime {
            get {
                return this._outlierRelativeRetentionTimeField;
            }
            set {
                this._outlierRelativeRetentionTimeField = value;
            }
        }
        
        public string OutlierResolutionFront {
            get {
                return this._outlierResolutionFrontField;
            }
            set {
                this._outlierResolutionFrontField = value;
            }
        }
        
        public string OutlierResolutionRear {
            get {
                return this._outlierResolutionRearField;
            }
            set {
                this._outlierResolutionRearField = value;
            }
        }
        
        public string OutlierRetentionTime {
            get {
                return this._outlierRetentionTimeField;
            }
            set {
                this._outlierRetentionTimeField = value;
            }
        }
        
        public string OutliesampleAmountOutOfLimits {
            get {
                return this._outliesampleAmountOutOfLimitsField;
            }
            set {
                this._outliesampleAmountOutOfLimitsField = value;
            }
        }
        
        public string OutliesampleOutsideRsd {
            get {
                return this._outliesampleOutsideRsdField;
            }
            set {
                this._outliesampleOutsideRsdField = value;
            }
        }
        
        public string OutlierSaturationRecovery {
            get {
                return this._outlierSaturationRecoveryField;
            }
            set {
                this._outlierSaturationRecoveryField = value;
            }
        }
        
        public string OutlierSignalToNoiseRatioBelowLimit {
            get {
                return this._outlierSignalToNoiseRatioBelowLimitField;
            }
            set {
                this._outlierSignalToNoiseRatioBelowLimitField = value;
            }
        }
        
        public string OutlierSurrogateOutOfLimits {
            get {
                return this._outlierSurrogateOutOfLimitsField;
            }
            set {
                this._outlierSurrogateOutOfLimitsField = value;
            }
        }
        
        public string OutlierSurrogatePercentRecovery {
            get {
                return this._outlierSurrogatePercentRecoveryField;
            }
            set {
                this._outlierSurrogatePercentRecoveryField = value;
            }
        }
        
        public string OutlierSymmetry {
            get {
                return this._outlierSymmetryField;
            }
            set {
                this._outlierSymmetryField = value;
            }
        }
        
        public int Plates {
            get {
                return this._platesField;
            }
            set {
                this._platesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlatesSpecified {
            get {
                return this._platesFieldSpecified;
            }
            set {
                this._platesFieldSpecified = value;
            }
        }
        
        public double Purity {
            get {
                return this._purityField;
            }
            set {
                this._purityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PuritySpecified {
            get {
                return this._purityFieldSpecified;
            }
            set {
                this._purityFieldSpecified = value;
            }
        }
        
        public int QValueComputed {
            get {
                return this._qValueComputedField;
            }
            set {
                this._qValueComputedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QValueComputedSpecified {
            get {
                return this._qValueComputedFieldSpecified;
            }
            set {
                this._qValueComputedFieldSpecified = value;
            }
        }
        
        public int QValueSort {
            get {
                return this._qValueSortField;
            }
            set {
                this._qValueSortField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QValueSortSpecified {
            get {
                return this._qValueSortFieldSpecified;
            }
            set {
                this._qValueSortFieldSpecified = value;
            }
        }
        
        public double ReferenceLibraryMatchScore {
            get {
                return this._referenceLibraryMatchScoreField;
            }
            set {
                this._referenceLibraryMatchScoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceLibraryMatchScoreSpecified {
            get {
                return this._referenceLibraryMatchScoreFieldSpecified;
            }
            set {
                this._referenceLibraryMatchScoreFieldSpecified = value;
            }
        }
        
        public double RelativeRetentionTime {
            get {
                return this._relativeRetentionTimeField;
            }
            set {
                this._relativeRetentionTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeRetentionTimeSpecified {
            get {
                return this._relativeRetentionTimeFieldSpecified;
            }
            set {
                this._relativeRetentionTimeFieldSpecified = value;
            }
        }
        
        public double ResolutionFront {
            get {
                return this._resolutionFrontField;
            }
            set {
                this._resolutionFrontField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResolutionFrontSpecified {
            get {
                return this._resolutionFrontFieldSpecified;
            }
            set {
                this._resolutionFrontFieldSpecified = value;
            }
        }
        
        public double ResolutionRear {
            get {
                return this._resolutionRearField;
            }
            set {
                this._resolutionRearField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResolutionRearSpecified {
            get {
                return this._resolutionRearFieldSpecified;
            }
            set {
                this._resolutionRearFieldSpecified = value;
            }
        }
        
        public double ResponseRatio {
            get {
                return this._responseRatioField;
            }
            set {
                this._responseRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResponseRatioSpecified {
            get {
                return this._responseRatioFieldSpecified;
            }
            set {
                this._responseRatioFieldSpecified = value;
            }
        }
        
        public double RetentionIndex {
            get {
                return this._retentionIndexField;
            }
            set {
                this._retentionIndexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionIndexSpecified {
            get {
                return this._retentionIndexFieldSpecified;
            }
            set {
                this._retentionIndexFieldSpecified = value;
            }
        }
        
        public double RetentionTime {
            get {
                return this._retentionTimeField;
            }
            set {
                this._retentionTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeSpecified {
            get {
                return this._retentionTimeFieldSpecified;
            }
            set {
                this._retentionTimeFieldSpecified = value;
            }
        }
        
        public double RetentionTimeDifference {
            get {
                return this._retentionTimeDifferenceField;
            }
            set {
                this._retentionTimeDifferenceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeDifferenceSpecified {
            get {
                return this._retentionTimeDifferenceFieldSpecified;
            }
            set {
                this._retentionTimeDifferenceFieldSpecified = value;
            }
        }
        
        public int RetentionTimeDifferenceKey {
            get {
                return this._retentionTimeDifferenceKeyField;
            }
            set {
                this._retentionTimeDifferenceKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeDifferenceKeySpecified {
            get {
                return this._retentionTimeDifferenceKeyFieldSpecified;
            }
            set {
                this._retentionTimeDifferenceKeyFieldSpecified = value;
            }
        }
        
        public double RetentionTimeOriginal {
            get {
                return this._retentionTimeOriginalField;
            }
            set {
                this._retentionTimeOriginalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeOriginalSpecified {
            get {
                return this._retentionTimeOriginalFieldSpecified;
            }
            set {
                this._retentionTimeOriginalFieldSpecified = value;
            }
        }
        
        public double SampleRsd {
            get {
                return this._sampleRsdField;
            }
            set {
                this._sampleRsdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SampleRsdSpecified {
            get {
                return this._sampleRsdFieldSpecified;
            }
            set {
                this._sampleRsdFieldSpecified = value;
            }
        }
        
        public double SaturationRecoveryRatio {
            get {
                return this._saturationRecoveryRatioField;
            }
            set {
                this._saturationRecoveryRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SaturationRecoveryRatioSpecified {
            get {
                return this._saturationRecoveryRatioFieldSpecified;
            }
            set {
                this._saturationRecoveryRatioFieldSpecified = value;
            }
        }
        
        public double SelectedGroupRetentionTime {
            get {
                return this._selectedGroupRetentionTimeField;
            }
            set {
                this._selectedGroupRetentionTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SelectedGroupRetentionTimeSpecified {
            get {
                return this._selectedGroupRetentionTimeFieldSpecified;
            }
            set {
                this._selectedGroupRetentionTimeFieldSpecified = value;
            }
        }
        
        public double SelectedTargetRetentionTime {
            get {
                return this._selectedTargetRetentionTimeField;
            }
            set {
                this._selectedTargetRetentionTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SelectedTargetRetentionTimeSpecified {
            get {
                return this._selectedTargetRetentionTimeFieldSpecified;
            }
            set {
                this._selectedTargetRetentionTimeFieldSpecified = value;
            }
        }
        
        public double SignalToNoiseRatio {
            get {
                return this._signalToNoiseRatioField;
            }
            set {
                this._signalToNoiseRatioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignalToNoiseRatioSpecified {
            get {
                return this._signalToNoiseRatioFieldSpecified;
            }
            set {
                this._signalToNoiseRatioFieldSpecified = value;
            }
        }
        
        public double SurrogatePercentRecovery {
            get {
                return this._surrogatePercentRecoveryField;
            }
            set {
                this._surrogatePercentRecoveryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SurrogatePercentRecoverySpecified {
            get {
                return this._surrogatePercentRecoveryFieldSpecified;
            }
            set {
                this._surrogatePercentRecoveryFieldSpecified = value;
            }
        }
        
        public double Symmetry {
            get {
                return this._symmetryField;
            }
            set {
                this._symmetryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SymmetrySpecified {
            get {
                return this._symmetryFieldSpecified;
            }
            set {
                this._symmetryFieldSpecified = value;
            }
        }
        
        public double TargetResponse {
            get {
                return this._targetResponseField;
            }
            set {
                this._targetResponseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TargetResponseSpecified {
            get {
                return this._targetResponseFieldSpecified;
            }
            set {
                this._targetResponseFieldSpecified = value;
            }
        }
        
        public double TargetResponseOriginal {
            get {
                return this._targetResponseOriginalField;
            }
            set {
                this._targetResponseOriginalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TargetResponseOriginalSpecified {
            get {
                return this._targetResponseOriginalFieldSpecified;
            }
            set {
                this._targetResponseOriginalFieldSpecified = value;
            }
        }
        
        public double UserCustomCalculation {
            get {
                return this._userCustomCalculationField;
            }
            set {
                this._userCustomCalculationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculationSpecified {
            get {
                return this._userCustomCalculationFieldSpecified;
            }
            set {
                this._userCustomCalculationFieldSpecified = value;
            }
        }
        
        public double UserCustomCalculation1 {
            get {
                return this._userCustomCalculation1Field;
            }
            set {
                this._userCustomCalculation1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculation1Specified {
            get {
                return this._userCustomCalculation1FieldSpecified;
            }
            set {
                this._userCustomCalculation1FieldSpecified = value;
            }
        }
        
        public double UserCustomCalculation2 {
            get {
                return this._userCustomCalculation2Field;
            }
            set {
                this._userCustomCalculation2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculation2Specified {
            get {
                return this._userCustomCalculation2FieldSpecified;
            }
            set {
                this._userCustomCalculation2FieldSpecified = value;
            }
        }
        
        public double UserCustomCalculation3 {
            get {
                return this._userCustomCalculation3Field;
            }
            set {
                this._userCustomCalculation3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculation3Specified {
            get {
                return this._userCustomCalculation3FieldSpecified;
            }
            set {
                this._userCustomCalculation3FieldSpecified = value;
            }
        }
        
        public double UserCustomCalculation4 {
            get {
                return this._userCustomCalculation4Field;
            }
            set {
                this._userCustomCalculation4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculation4Specified {
            get {
                return this._userCustomCalculation4FieldSpecified;
            }
            set {
                this._userCustomCalculation4FieldSpecified = value;
            }
        }
        
        public double Width {
            get {
                return this._widthField;
            }
            set {
                this._widthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WidthSpecified {
            get {
                return this._widthFieldSpecified;
            }
            set {
                this._widthFieldSpecified = value;
            }
        }
    }
}
