namespace TallaNor
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Quantitation")]
    public class QuantitationDataSetTargetCompound
    {

        private short _batchIdField;

        private short _sampleIdField;

        private short _compoundIdField;

        private double _accuracyLimitMultiplierLoqField = 1;

        private double _accuracyMaximumPercentDeviationField;

        private bool _accuracyMaximumPercentDeviationFieldSpecified;

        private string _agilentIdField;

        private string _alternativePeakCriteriaField;

        private short _alternativePeakIdField;

        private bool _alternativePeakIdFieldSpecified;

        private double _areaCorrectionFactorField;

        private bool _areaCorrectionFactorFieldSpecified;

        private double _areaCorrectionSelectedMzField;

        private bool _areaCorrectionSelectedMzFieldSpecified;

        private double _areaCorrectionMzField;

        private bool _areaCorrectionMzFieldSpecified;

        private double _averageRelativeRetentionTimeField;

        private bool _averageRelativeRetentionTimeFieldSpecified;

        private double _averageResponseFactorField;

        private bool _averageResponseFactorFieldSpecified;

        private double _averageResponseFactorRsdField;

        private bool _averageResponseFactorRsdFieldSpecified;

        private double _blankResponseOffsetField;

        private bool _blankResponseOffsetFieldSpecified;

        private string _calibrationRangeFilterField;

        private short _calibrationReferenceCompoundIdField;

        private bool _calibrationReferenceCompoundIdFieldSpecified;

        private double _capacityFactorLimitField;

        private bool _capacityFactorLimitFieldSpecified;

        private string _cAsNumberField;

        private double _cCistdResponseRatioLimitHighField;

        private bool _cCistdResponseRatioLimitHighFieldSpecified;

        private double _cCistdResponseRatioLimitLowField;

        private bool _cCistdResponseRatioLimitLowFieldSpecified;

        private double _cCResponseRatioLimitHighField;

        private bool _cCResponseRatioLimitHighFieldSpecified;

        private double _cCResponseRatioLimitLowField;

        private bool _cCResponseRatioLimitLowFieldSpecified;

        private double _cellAcceleratorVoltageField;

        private bool _cellAcceleratorVoltageFieldSpecified;

        private double _coelutionScoreLimitField;

        private bool _coelutionScoreLimitFieldSpecified;

        private double _collisionEnergyField;

        private bool _collisionEnergyFieldSpecified;

        private double _collisionEnergyDeltaField;

        private bool _collisionEnergyDeltaFieldSpecified;

        private double _columnVoidTimeField;

        private bool _columnVoidTimeFieldSpecified;

        private bool _compoundApprovedField;

        private string _compoundGroupField;

        private string _compoundMathField;

        private string _compoundNameField;

        private string _compoundTypeField;

        private string _concentrationUnitsField;

        private string _curveFitField;

        private string _curveFitFormulaField;

        private double _curveFitLimitHighField;

        private bool _curveFitLimitHighFieldSpecified;

        private double _curveFitLimitLowField;

        private bool _curveFitLimitLowFieldSpecified;

        private double _curveFitMinimumRField;

        private bool _curveFitMinimumRFieldSpecified;

        private double _curveFitMinimumR2Field;

        private bool _curveFitMinimumR2FieldSpecified;

        private string _curveFitOriginField;

        private double _curveFitRField;

        private bool _curveFitRFieldSpecified;

        private double _curveFitR2Field;

        private bool _curveFitR2FieldSpecified;

        private string _curveFitStatusField;

        private string _curveFitWeightField;

        private double _dilutionHighestConcentrationField;

        private bool _dilutionHighestConcentrationFieldSpecified;

        private string _dilutionPatternField;

        private short _dynamicTargetCompoundIdField;

        private bool _dynamicTargetCompoundIdFieldSpecified;

        private short _dynamicTargetRankField;

        private bool _dynamicTargetRankFieldSpecified;

        private double _expectedConcentrationField;

        private bool _expectedConcentrationFieldSpecified;

        private double _fragmentorVoltageField;

        private bool _fragmentorVoltageFieldSpecified;

        private double _fragmentorVoltageDeltaField;

        private bool _fragmentorVoltageDeltaFieldSpecified;

        private double _fullWidthHalfMaximumLimitHighField;

        private bool _fullWidthHalfMaximumLimitHighFieldSpecified;

        private double _fullWidthHalfMaximumLimitLowField;

        private bool _fullWidthHalfMaximumLimitLowFieldSpecified;

        private string _graphicPeakChromatogramField;

        private string _graphicPeakQualifiersField;

        private string _graphicPeakSpectrumField;

        private string _graphicTargetCompoundCalibrationField;

        private short _idField;

        private bool _idFieldSpecified;

        private string _integrationParametersField;

        private bool _integrationParametersModifiedField = false;

        private string _integratorField;

        private string _ionPolarityField;

        private string _ionSourceField;

        private short _iStdCompoundIdField;

        private bool _iStdCompoundIdFieldSpecified;

        private double _iStdConcentrationField;

        private bool _iStdConcentrationFieldSpecified;

        private bool _iStdFlagField = false;

        private double _iStdResponseLimitHighField;

        private bool _iStdResponseLimitHighFieldSpecified;

        private double _iStdResponseLimitLowField;

        private bool _iStdResponseLimitLowFieldSpecified;

        private double _iStdResponseMaximumPercentDeviationField;

        private bool _iStdResponseMaximumPercentDeviationFieldSpecified;

        private double _iStdResponseMinimumPercentDeviationField;

        private bool _iStdResponseMinimumPercentDeviationFieldSpecified;

        private string _kEggidField;

        private double _leftRetentionTimeDeltaField = 0.5;

        private double _libraryMatchScoreField;

        private bool _libraryMatchScoreFieldSpecified;

        private double _libraryMatchScoreMinimumField;

        private bool _libraryMatchScoreMinimumFieldSpecified;

        private double _libraryRetentionIndexField;

        private bool _libraryRetentionIndexFieldSpecified;

        private double _libraryRetentionTimeField;

        private bool _libraryRetentionTimeFieldSpecified;

        private double _limitOfDetectionField;

        private bool _limitOfDetectionFieldSpecified;

        private double _limitOfQuantitationField;

        private bool _limitOfQuantitationFieldSpecified;

        private double _linearResponseRangeMaxField;

        private bool _linearResponseRangeMaxFieldSpecified;

        private double _linearResponseRangeMinField;

        private bool _linearResponseRangeMinFieldSpecified;

        private double _massAccuracyLimitField;

        private bool _massAccuracyLimitFieldSpecified;

        private double _massMatchScoreMinimumField;

        private bool _massMatchScoreMinimumFieldSpecified;

        private double _matrixAConcentrationLimitHighField;

        private bool _matrixAConcentrationLimitHighFieldSpecified;

        private double _matrixAConcentrationLimitLowField;

        private bool _matrixAConcentrationLimitLowFieldSpecified;

        private double _matrixBConcentrationLimitHighField;

        private bool _matrixBConcentrationLimitHighFieldSpecified;

        private double _matrixBConcentrationLimitLowField;

        private bool _matrixBConcentrationLimitLowFieldSpecified;

        private double _matrixSpikeBConcentrationField;

        private bool _matrixSpikeBConcentrationFieldSpecified;

        private double _matrixSpikeBPercentRecoveryMaximumField;

        private bool _matrixSpikeBPercentRecoveryMaximumFieldSpecified;

        private double _matrixSpikeBPercentRecoveryMinimumField;

        private bool _matrixSpikeBPercentRecoveryMinimumFieldSpecified;

        private double _matrixSpikeConcentrationField;

        private bool _matrixSpikeConcentrationFieldSpecified;

        private double _matrixSpikeMaximumPercentDeviationField;

        private bool _matrixSpikeMaximumPercentDeviationFieldSpecified;

        private double _matrixSpikeBMaximumPercentDeviationField;

        private bool _matrixSpikeBMaximumPercentDeviationFieldSpecified;

        private double _matrixSpikePercentRecoveryMaximumField;

        private bool _matrixSpikePercentRecoveryMaximumFieldSpecified;

        private double _matrixSpikePercentRecoveryMinimumField;

        private bool _matrixSpikePercentRecoveryMinimumFieldSpecified;

        private string _matrixTypeOverrideField;

        private double _maximumAverageResponseFactorRsdField;

        private bool _maximumAverageResponseFactorRsdFieldSpecified;

        private double _maximumBlankConcentrationField;

        private bool _maximumBlankConcentrationFieldSpecified;

        private double _maximumBlankResponseField;

        private bool _maximumBlankResponseFieldSpecified;

        private double _maximumCcResponseFactorDeviationField;

        private bool _maximumCcResponseFactorDeviationFieldSpecified;

        private int _maximumNumberOfHitsField = 9;

        private double _maximumPercentResidualField;

        private bool _maximumPercentResidualFieldSpecified;

        private double _methodDetectionLimitField;

        private bool _methodDetectionLimitFieldSpecified;

        private double _minimumAverageResponseFactorField;

        private bool _minimumAverageResponseFactorFieldSpecified;

        private double _minimumCcRelativeResponseFactorField;

        private bool _minimumCcRelativeResponseFactorFieldSpecified;

        private double _minimumPercentPurityField;

        private bool _minimumPercentPurityFieldSpecified;

        private double _minimuChannelToNoiseRatioField;

        private bool _minimuChannelToNoiseRatioFieldSpecified;

        private string _molecularFormulaField;

        private double _multiplierField;

        private bool _multiplierFieldSpecified;

        private double _mzField = 0;

        private string _mZAdditionalField;

        private double _mZExtractionWindowFilterLeftField = 0.3;

        private double _mZExtractionWindowFilterRightField = 0.7;

        private string _mZExtractionWindowUnitsField;

        private double _mZScanRangeHighField;

        private bool _mZScanRangeHighFieldSpecified;

        private double _mZScanRangeLowField;

        private bool _mZScanRangeLowFieldSpecified;

        private double _neutralLossGainField;

        private bool _neutralLossGainFieldSpecified;

        private string _noiseAlgorithmTypeField;

        private double _noiseOfRawSignalField;

        private bool _noiseOfRawSignalFieldSpecified;

        private string _noiseReferenceField;

        private string _noiseRegionsField;

        private double _noiseStandardDeviationMultiplierField;

        private bool _noiseStandardDeviationMultiplierFieldSpecified;

        private double _nonReferenceWindowOverrideField;

        private bool _nonReferenceWindowOverrideFieldSpecified;

        private short _numberOfVerifiedIonsLimitField;

        private bool _numberOfVerifiedIonsLimitFieldSpecified;

        private string _outlierAlternativePeakField;

        private string _outlierAverageResponseFactorField;

        private string _outlierAverageResponseFactorRsdField;

        private string _outlierBlankResponseOutsideLimitField;

        private string _outlierCcAverageResponseFactorField;

        private string _outlierCcRelativeResponseFactorField;

        private string _outlierCurveFitRField;

        private string _outlierCustomCalculationField;

        private string _outlierMethodDetectionLimitField;

        private string _outlierMinimumCurveFitR2Field;

        private string _outliepeakNotFoundField;

        private string _outlierRelativeResponseFactorField;

        private string _outlierRelativeStandardErrorField;

        private string _outlierResponseCheckBelowLimitField;

        private string _outlierResponseFactorField;

        private string _peakFilterThresholdField;

        private double _peakFilterThresholdValueField;

        private bool _peakFilterThresholdValueFieldSpecified;

        private string _peakSelectionCriterionField;

        private string _platesCalculationTypeField;

        private int _platesLimitField;

        private bool _platesLimitFieldSpecified;

        private short _primaryHitPeakIdField;

        private bool _primaryHitPeakIdFieldSpecified;

        private double _qClcsMaximumRecoveryAField;

        private bool _qClcsMaximumRecoveryAFieldSpecified;

        private double _qClcsMaximumRecoveryBField;

        private bool _qClcsMaximumRecoveryBFieldSpecified;

        private double _qClcsMinimumRecoveryAField;

        private bool _qClcsMinimumRecoveryAFieldSpecified;

        private double _qClcsMinimumRecoveryBField;

        private bool _qClcsMinimumRecoveryBFieldSpecified;

        private double _qCMaximumDeviationField;

        private bool _qCMaximumDeviationFieldSpecified;

        private double _qCMaximumPercentRsdField;

        private bool _qCMaximumPercentRsdFieldSpecified;

        private int _qualifierRatioMethodField;

        private bool _qualifierRatioMethodFieldSpecified;

        private bool _quantitateByHeightField = false;

        private string _quantitationMessageField;

        private int _qValueMinimumField;

        private bool _qValueMinimumFieldSpecified;

        private string _referenceMsPathNameField;

        private double _referenceWindowOverrideField;

        private bool _referenceWindowOverrideFieldSpecified;

        private double _relativeIstdMultiplierField;

        private bool _relativeIstdMultiplierFieldSpecified;

        private double _relativeResponseFactorMaximumPercentDeviationField;

        private bool _relativeResponseFactorMaximumPercentDeviationFieldSpecified;

        private double _relativeRetentionTimeMaximumPercentDeviationField;

        private bool _relativeRetentionTimeMaximumPercentDeviationFieldSpecified;

        private double _relativeStandardErrorField;

        private bool _relativeStandardErrorFieldSpecified;

        private double _relativeStandardErrorMaximumField;

        private bool _relativeStandardErrorMaximumFieldSpecified;

        private string _resolutionCalculationTypeField;

        private double _resolutionLimitField;

        private bool _resolutionLimitFieldSpecified;

        private double _responseCheckMinimumField;

        private bool _responseCheckMinimumFieldSpecified;

        private double _responseFactorMaximumPercentDeviationField;

        private bool _responseFactorMaximumPercentDeviationFieldSpecified;

        private double _retentionIndexField;

        private bool _retentionIndexFieldSpecified;

        private double _retentionTimeField;

        private bool _retentionTimeFieldSpecified;

        private string _retentionTimeDeltaUnitsField;

        private double _retentionTimeWindowField;

        private bool _retentionTimeWindowFieldSpecified;

        private double _retentionTimeWindowCcField;

        private bool _retentionTimeWindowCcFieldSpecified;

        private string _retentionTimeWindowUnitsField;

        private double _rightRetentionTimeDeltaField = 0.5;

        private double _rxUnlabeledIsotopicDilutionField;

        private bool _rxUnlabeledIsotopicDilutionFieldSpecified;

        private double _ryLabeledIsotopicDilutionField;

        private bool _ryLabeledIsotopicDilutionFieldSpecified;

        private double _sampleAmountLimitHighField;

        private bool _sampleAmountLimitHighFieldSpecified;

        private double _sampleAmountLimitLowField;

        private bool _sampleAmountLimitLowFieldSpecified;

        private double _sampleMaximumPercentRsdField;

        private bool _sampleMaximumPercentRsdFieldSpecified;

        private string _scanTypeField;

        private double _selectedMzField;

        private bool _selectedMzFieldSpecified;

        private int _signalInstanceField;

        private bool _signalInstanceFieldSpecified;

        private string _signalNameField;

        private double _signalRetentionTimeOffsetField;

        private bool _signalRetentionTimeOffsetFieldSpecified;

        private double _signalToNoiseMultiplierField;

        private bool _signalToNoiseMultiplierFieldSpecified;

        private string _signalTypeField;

        private string _smoothingField;

        private int _smoothingFunctionWidthField;

        private bool _smoothingFunctionWidthFieldSpecified;

        private double _smoothingGaussianWidthField;

        private bool _smoothingGaussianWidthFieldSpecified;

        private string _speciesField;

        private double _spectrumBaselineThresholdField;

        private bool _spectrumBaselineThresholdFieldSpecified;

        private string _spectrumExtractionOverrideField;

        private string _spectrumScanInclusionField;

        private double _spectrumPeakHeightPercentThresholdField;

        private bool _spectrumPeakHeightPercentThresholdFieldSpecified;

        private double _spectrumPercentSaturationThresholdField;

        private bool _spectrumPercentSaturationThresholdFieldSpecified;

        private bool _spectruquantifiequalificationOnlyField = false;

        private bool _sublistField;

        private bool _sublistFieldSpecified;

        private double _surrogateConcentrationField;

        private bool _surrogateConcentrationFieldSpecified;

        private double _surrogateConcentrationLimitHighField;

        private bool _surrogateConcentrationLimitHighFieldSpecified;

        private double _surrogateConcentrationLimitLowField;

        private bool _surrogateConcentrationLimitLowFieldSpecified;

        private double _surrogatePercentRecoveryMaximumField;

        private bool _surrogatePercentRecoveryMaximumFieldSpecified;

        private double _surrogatePercentRecoveryMinimumField;

        private bool _surrogatePercentRecoveryMinimumFieldSpecified;

        private string _symmetryCalculationTypeField;

        private double _symmetryLimitHighField;

        private bool _symmetryLimitHighFieldSpecified;

        private double _symmetryLimitLowField;

        private bool _symmetryLimitLowFieldSpecified;

        private string _targetCompoundIdStatusField;

        private int _thresholdNumberOfPeaksField;

        private bool _thresholdNumberOfPeaksFieldSpecified;

        private bool _timeReferenceFlagField;

        private bool _timeReferenceFlagFieldSpecified;

        private int _timeSegmentField;

        private bool _timeSegmentFieldSpecified;

        private string _transitionField;

        private string _triggeredTransitionsField;

        private string _uncertaintyRelativeOrAbsoluteField;

        private string _userAnnotationField;

        private double _userCustomCalculationField;

        private bool _userCustomCalculationFieldSpecified;

        private double _userCustomCalculationLimitHighField;

        private bool _userCustomCalculationLimitHighFieldSpecified;

        private double _userCustomCalculationLimitLowField;

        private bool _userCustomCalculationLimitLowFieldSpecified;

        private string _userDefinedField;

        private string _userDefined1Field;

        private string _userDefined2Field;

        private string _userDefined3Field;

        private string _userDefined4Field;

        private string _userDefined5Field;

        private string _userDefined6Field;

        private string _userDefined7Field;

        private string _userDefined8Field;

        private string _userDefined9Field;

        private short _userDefinedTargetCompoundIdField;

        private bool _userDefinedTargetCompoundIdFieldSpecified;

        private double _wavelengthExtractionRangeHighField;

        private bool _wavelengthExtractionRangeHighFieldSpecified;

        private double _wavelengthExtractionRangeLowField;

        private bool _wavelengthExtractionRangeLowFieldSpecified;

        private double _wavelengthReferenceRangeHighField;

        private bool _wavelengthReferenceRangeHighFieldSpecified;

        private double _wavelengthReferenceRangeLowField;

        private bool _wavelengthReferenceRangeLowFieldSpecified;

        public short BatchId
        {
            get
            {
                return this._batchIdField;
            }
            set
            {
                this._batchIdField = value;
            }
        }

        public short SampleId
        {
            get
            {
                return this._sampleIdField;
            }
            set
            {
                this._sampleIdField = value;
            }
        }

        public short CompoundId
        {
            get
            {
                return this._compoundIdField;
            }
            set
            {
                this._compoundIdField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(1D)]
        public double AccuracyLimitMultiplierLoq
        {
            get
            {
                return this._accuracyLimitMultiplierLoqField;
            }
            set
            {
                this._accuracyLimitMultiplierLoqField = value;
            }
        }

        public double AccuracyMaximumPercentDeviation
        {
            get
            {
                return this._accuracyMaximumPercentDeviationField;
            }
            set
            {
                this._accuracyMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccuracyMaximumPercentDeviationSpecified
        {
            get
            {
                return this._accuracyMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._accuracyMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public string AgilentId
        {
            get
            {
                return this._agilentIdField;
            }
            set
            {
                this._agilentIdField = value;
            }
        }

        public string AlternativePeakCriteria
        {
            get
            {
                return this._alternativePeakCriteriaField;
            }
            set
            {
                this._alternativePeakCriteriaField = value;
            }
        }

        public short AlternativePeakId
        {
            get
            {
                return this._alternativePeakIdField;
            }
            set
            {
                this._alternativePeakIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlternativePeakIdSpecified
        {
            get
            {
                return this._alternativePeakIdFieldSpecified;
            }
            set
            {
                this._alternativePeakIdFieldSpecified = value;
            }
        }

        public double AreaCorrectionFactor
        {
            get
            {
                return this._areaCorrectionFactorField;
            }
            set
            {
                this._areaCorrectionFactorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AreaCorrectionFactorSpecified
        {
            get
            {
                return this._areaCorrectionFactorFieldSpecified;
            }
            set
            {
                this._areaCorrectionFactorFieldSpecified = value;
            }
        }

        public double AreaCorrectionSelectedMz
        {
            get
            {
                return this._areaCorrectionSelectedMzField;
            }
            set
            {
                this._areaCorrectionSelectedMzField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AreaCorrectionSelectedMzSpecified
        {
            get
            {
                return this._areaCorrectionSelectedMzFieldSpecified;
            }
            set
            {
                this._areaCorrectionSelectedMzFieldSpecified = value;
            }
        }

        public double AreaCorrectionMz
        {
            get
            {
                return this._areaCorrectionMzField;
            }
            set
            {
                this._areaCorrectionMzField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AreaCorrectionMzSpecified
        {
            get
            {
                return this._areaCorrectionMzFieldSpecified;
            }
            set
            {
                this._areaCorrectionMzFieldSpecified = value;
            }
        }

        public double AverageRelativeRetentionTime
        {
            get
            {
                return this._averageRelativeRetentionTimeField;
            }
            set
            {
                this._averageRelativeRetentionTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AverageRelativeRetentionTimeSpecified
        {
            get
            {
                return this._averageRelativeRetentionTimeFieldSpecified;
            }
            set
            {
                this._averageRelativeRetentionTimeFieldSpecified = value;
            }
        }

        public double AverageResponseFactor
        {
            get
            {
                return this._averageResponseFactorField;
            }
            set
            {
                this._averageResponseFactorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AverageResponseFactorSpecified
        {
            get
            {
                return this._averageResponseFactorFieldSpecified;
            }
            set
            {
                this._averageResponseFactorFieldSpecified = value;
            }
        }

        public double AverageResponseFactorRsd
        {
            get
            {
                return this._averageResponseFactorRsdField;
            }
            set
            {
                this._averageResponseFactorRsdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AverageResponseFactorRsdSpecified
        {
            get
            {
                return this._averageResponseFactorRsdFieldSpecified;
            }
            set
            {
                this._averageResponseFactorRsdFieldSpecified = value;
            }
        }

        public double BlankResponseOffset
        {
            get
            {
                return this._blankResponseOffsetField;
            }
            set
            {
                this._blankResponseOffsetField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BlankResponseOffsetSpecified
        {
            get
            {
                return this._blankResponseOffsetFieldSpecified;
            }
            set
            {
                this._blankResponseOffsetFieldSpecified = value;
            }
        }

        public string CalibrationRangeFilter
        {
            get
            {
                return this._calibrationRangeFilterField;
            }
            set
            {
                this._calibrationRangeFilterField = value;
            }
        }

        public short CalibrationReferenceCompoundId
        {
            get
            {
                return this._calibrationReferenceCompoundIdField;
            }
            set
            {
                this._calibrationReferenceCompoundIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalibrationReferenceCompoundIdSpecified
        {
            get
            {
                return this._calibrationReferenceCompoundIdFieldSpecified;
            }
            set
            {
                this._calibrationReferenceCompoundIdFieldSpecified = value;
            }
        }

        public double CapacityFactorLimit
        {
            get
            {
                return this._capacityFactorLimitField;
            }
            set
            {
                this._capacityFactorLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CapacityFactorLimitSpecified
        {
            get
            {
                return this._capacityFactorLimitFieldSpecified;
            }
            set
            {
                this._capacityFactorLimitFieldSpecified = value;
            }
        }

        public string CasNumber
        {
            get
            {
                return this._cAsNumberField;
            }
            set
            {
                this._cAsNumberField = value;
            }
        }

        public double CcistdResponseRatioLimitHigh
        {
            get
            {
                return this._cCistdResponseRatioLimitHighField;
            }
            set
            {
                this._cCistdResponseRatioLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcistdResponseRatioLimitHighSpecified
        {
            get
            {
                return this._cCistdResponseRatioLimitHighFieldSpecified;
            }
            set
            {
                this._cCistdResponseRatioLimitHighFieldSpecified = value;
            }
        }

        public double CcistdResponseRatioLimitLow
        {
            get
            {
                return this._cCistdResponseRatioLimitLowField;
            }
            set
            {
                this._cCistdResponseRatioLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcistdResponseRatioLimitLowSpecified
        {
            get
            {
                return this._cCistdResponseRatioLimitLowFieldSpecified;
            }
            set
            {
                this._cCistdResponseRatioLimitLowFieldSpecified = value;
            }
        }

        public double CcResponseRatioLimitHigh
        {
            get
            {
                return this._cCResponseRatioLimitHighField;
            }
            set
            {
                this._cCResponseRatioLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcResponseRatioLimitHighSpecified
        {
            get
            {
                return this._cCResponseRatioLimitHighFieldSpecified;
            }
            set
            {
                this._cCResponseRatioLimitHighFieldSpecified = value;
            }
        }

        public double CcResponseRatioLimitLow
        {
            get
            {
                return this._cCResponseRatioLimitLowField;
            }
            set
            {
                this._cCResponseRatioLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CcResponseRatioLimitLowSpecified
        {
            get
            {
                return this._cCResponseRatioLimitLowFieldSpecified;
            }
            set
            {
                this._cCResponseRatioLimitLowFieldSpecified = value;
            }
        }

        public double CellAcceleratorVoltage
        {
            get
            {
                return this._cellAcceleratorVoltageField;
            }
            set
            {
                this._cellAcceleratorVoltageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CellAcceleratorVoltageSpecified
        {
            get
            {
                return this._cellAcceleratorVoltageFieldSpecified;
            }
            set
            {
                this._cellAcceleratorVoltageFieldSpecified = value;
            }
        }

        public double CoelutionScoreLimit
        {
            get
            {
                return this._coelutionScoreLimitField;
            }
            set
            {
                this._coelutionScoreLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CoelutionScoreLimitSpecified
        {
            get
            {
                return this._coelutionScoreLimitFieldSpecified;
            }
            set
            {
                this._coelutionScoreLimitFieldSpecified = value;
            }
        }

        public double CollisionEnergy
        {
            get
            {
                return this._collisionEnergyField;
            }
            set
            {
                this._collisionEnergyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CollisionEnergySpecified
        {
            get
            {
                return this._collisionEnergyFieldSpecified;
            }
            set
            {
                this._collisionEnergyFieldSpecified = value;
            }
        }

        public double CollisionEnergyDelta
        {
            get
            {
                return this._collisionEnergyDeltaField;
            }
            set
            {
                this._collisionEnergyDeltaField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CollisionEnergyDeltaSpecified
        {
            get
            {
                return this._collisionEnergyDeltaFieldSpecified;
            }
            set
            {
                this._collisionEnergyDeltaFieldSpecified = value;
            }
        }

        public double ColumnVoidTime
        {
            get
            {
                return this._columnVoidTimeField;
            }
            set
            {
                this._columnVoidTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ColumnVoidTimeSpecified
        {
            get
            {
                return this._columnVoidTimeFieldSpecified;
            }
            set
            {
                this._columnVoidTimeFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CompoundApproved
        {
            get
            {
                return this._compoundApprovedField;
            }
            set
            {
                this._compoundApprovedField = value;
            }
        }

        public string CompoundGroup
        {
            get
            {
                return this._compoundGroupField;
            }
            set
            {
                this._compoundGroupField = value;
            }
        }

        public string CompoundMath
        {
            get
            {
                return this._compoundMathField;
            }
            set
            {
                this._compoundMathField = value;
            }
        }

        public string CompoundName
        {
            get
            {
                return this._compoundNameField;
            }
            set
            {
                this._compoundNameField = value;
            }
        }

        public string CompoundType
        {
            get
            {
                return this._compoundTypeField;
            }
            set
            {
                this._compoundTypeField = value;
            }
        }

        public string ConcentrationUnits
        {
            get
            {
                return this._concentrationUnitsField;
            }
            set
            {
                this._concentrationUnitsField = value;
            }
        }

        public string CurveFit
        {
            get
            {
                return this._curveFitField;
            }
            set
            {
                this._curveFitField = value;
            }
        }

        public string CurveFitFormula
        {
            get
            {
                return this._curveFitFormulaField;
            }
            set
            {
                this._curveFitFormulaField = value;
            }
        }

        public double CurveFitLimitHigh
        {
            get
            {
                return this._curveFitLimitHighField;
            }
            set
            {
                this._curveFitLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurveFitLimitHighSpecified
        {
            get
            {
                return this._curveFitLimitHighFieldSpecified;
            }
            set
            {
                this._curveFitLimitHighFieldSpecified = value;
            }
        }

        public double CurveFitLimitLow
        {
            get
            {
                return this._curveFitLimitLowField;
            }
            set
            {
                this._curveFitLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurveFitLimitLowSpecified
        {
            get
            {
                return this._curveFitLimitLowFieldSpecified;
            }
            set
            {
                this._curveFitLimitLowFieldSpecified = value;
            }
        }

        public double CurveFitMinimumR
        {
            get
            {
                return this._curveFitMinimumRField;
            }
            set
            {
                this._curveFitMinimumRField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurveFitMinimumRSpecified
        {
            get
            {
                return this._curveFitMinimumRFieldSpecified;
            }
            set
            {
                this._curveFitMinimumRFieldSpecified = value;
            }
        }

        public double CurveFitMinimumR2
        {
            get
            {
                return this._curveFitMinimumR2Field;
            }
            set
            {
                this._curveFitMinimumR2Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurveFitMinimumR2Specified
        {
            get
            {
                return this._curveFitMinimumR2FieldSpecified;
            }
            set
            {
                this._curveFitMinimumR2FieldSpecified = value;
            }
        }

        public string CurveFitOrigin
        {
            get
            {
                return this._curveFitOriginField;
            }
            set
            {
                this._curveFitOriginField = value;
            }
        }

        public double CurveFitR
        {
            get
            {
                return this._curveFitRField;
            }
            set
            {
                this._curveFitRField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurveFitRSpecified
        {
            get
            {
                return this._curveFitRFieldSpecified;
            }
            set
            {
                this._curveFitRFieldSpecified = value;
            }
        }

        public double CurveFitR2
        {
            get
            {
                return this._curveFitR2Field;
            }
            set
            {
                this._curveFitR2Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurveFitR2Specified
        {
            get
            {
                return this._curveFitR2FieldSpecified;
            }
            set
            {
                this._curveFitR2FieldSpecified = value;
            }
        }

        public string CurveFitStatus
        {
            get
            {
                return this._curveFitStatusField;
            }
            set
            {
                this._curveFitStatusField = value;
            }
        }

        public string CurveFitWeight
        {
            get
            {
                return this._curveFitWeightField;
            }
            set
            {
                this._curveFitWeightField = value;
            }
        }

        public double DilutionHighestConcentration
        {
            get
            {
                return this._dilutionHighestConcentrationField;
            }
            set
            {
                this._dilutionHighestConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DilutionHighestConcentrationSpecified
        {
            get
            {
                return this._dilutionHighestConcentrationFieldSpecified;
            }
            set
            {
                this._dilutionHighestConcentrationFieldSpecified = value;
            }
        }

        public string DilutionPattern
        {
            get
            {
                return this._dilutionPatternField;
            }
            set
            {
                this._dilutionPatternField = value;
            }
        }

        public short DynamicTargetCompoundId
        {
            get
            {
                return this._dynamicTargetCompoundIdField;
            }
            set
            {
                this._dynamicTargetCompoundIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DynamicTargetCompoundIdSpecified
        {
            get
            {
                return this._dynamicTargetCompoundIdFieldSpecified;
            }
            set
            {
                this._dynamicTargetCompoundIdFieldSpecified = value;
            }
        }

        public short DynamicTargetRank
        {
            get
            {
                return this._dynamicTargetRankField;
            }
            set
            {
                this._dynamicTargetRankField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DynamicTargetRankSpecified
        {
            get
            {
                return this._dynamicTargetRankFieldSpecified;
            }
            set
            {
                this._dynamicTargetRankFieldSpecified = value;
            }
        }

        public double ExpectedConcentration
        {
            get
            {
                return this._expectedConcentrationField;
            }
            set
            {
                this._expectedConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpectedConcentrationSpecified
        {
            get
            {
                return this._expectedConcentrationFieldSpecified;
            }
            set
            {
                this._expectedConcentrationFieldSpecified = value;
            }
        }

        public double FragmentorVoltage
        {
            get
            {
                return this._fragmentorVoltageField;
            }
            set
            {
                this._fragmentorVoltageField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FragmentorVoltageSpecified
        {
            get
            {
                return this._fragmentorVoltageFieldSpecified;
            }
            set
            {
                this._fragmentorVoltageFieldSpecified = value;
            }
        }

        public double FragmentorVoltageDelta
        {
            get
            {
                return this._fragmentorVoltageDeltaField;
            }
            set
            {
                this._fragmentorVoltageDeltaField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FragmentorVoltageDeltaSpecified
        {
            get
            {
                return this._fragmentorVoltageDeltaFieldSpecified;
            }
            set
            {
                this._fragmentorVoltageDeltaFieldSpecified = value;
            }
        }

        public double FullWidthHalfMaximumLimitHigh
        {
            get
            {
                return this._fullWidthHalfMaximumLimitHighField;
            }
            set
            {
                this._fullWidthHalfMaximumLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FullWidthHalfMaximumLimitHighSpecified
        {
            get
            {
                return this._fullWidthHalfMaximumLimitHighFieldSpecified;
            }
            set
            {
                this._fullWidthHalfMaximumLimitHighFieldSpecified = value;
            }
        }

        public double FullWidthHalfMaximumLimitLow
        {
            get
            {
                return this._fullWidthHalfMaximumLimitLowField;
            }
            set
            {
                this._fullWidthHalfMaximumLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FullWidthHalfMaximumLimitLowSpecified
        {
            get
            {
                return this._fullWidthHalfMaximumLimitLowFieldSpecified;
            }
            set
            {
                this._fullWidthHalfMaximumLimitLowFieldSpecified = value;
            }
        }

        public string GraphicPeakChromatogram
        {
            get
            {
                return this._graphicPeakChromatogramField;
            }
            set
            {
                this._graphicPeakChromatogramField = value;
            }
        }

        public string GraphicPeakQualifiers
        {
            get
            {
                return this._graphicPeakQualifiersField;
            }
            set
            {
                this._graphicPeakQualifiersField = value;
            }
        }

        public string GraphicPeakSpectrum
        {
            get
            {
                return this._graphicPeakSpectrumField;
            }
            set
            {
                this._graphicPeakSpectrumField = value;
            }
        }

        public string GraphicTargetCompoundCalibration
        {
            get
            {
                return this._graphicTargetCompoundCalibrationField;
            }
            set
            {
                this._graphicTargetCompoundCalibrationField = value;
            }
        }

        public short Id
        {
            get
            {
                return this._idField;
            }
            set
            {
                this._idField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IdSpecified
        {
            get
            {
                return this._idFieldSpecified;
            }
            set
            {
                this._idFieldSpecified = value;
            }
        }

        public string IntegrationParameters
        {
            get
            {
                return this._integrationParametersField;
            }
            set
            {
                this._integrationParametersField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IntegrationParametersModified
        {
            get
            {
                return this._integrationParametersModifiedField;
            }
            set
            {
                this._integrationParametersModifiedField = value;
            }
        }

        public string Integrator
        {
            get
            {
                return this._integratorField;
            }
            set
            {
                this._integratorField = value;
            }
        }

        public string IonPolarity
        {
            get
            {
                return this._ionPolarityField;
            }
            set
            {
                this._ionPolarityField = value;
            }
        }

        public string IonSource
        {
            get
            {
                return this._ionSourceField;
            }
            set
            {
                this._ionSourceField = value;
            }
        }

        public short IstdCompoundId
        {
            get
            {
                return this._iStdCompoundIdField;
            }
            set
            {
                this._iStdCompoundIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdCompoundIdSpecified
        {
            get
            {
                return this._iStdCompoundIdFieldSpecified;
            }
            set
            {
                this._iStdCompoundIdFieldSpecified = value;
            }
        }

        public double IstdConcentration
        {
            get
            {
                return this._iStdConcentrationField;
            }
            set
            {
                this._iStdConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdConcentrationSpecified
        {
            get
            {
                return this._iStdConcentrationFieldSpecified;
            }
            set
            {
                this._iStdConcentrationFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IstdFlag
        {
            get
            {
                return this._iStdFlagField;
            }
            set
            {
                this._iStdFlagField = value;
            }
        }

        public double IstdResponseLimitHigh
        {
            get
            {
                return this._iStdResponseLimitHighField;
            }
            set
            {
                this._iStdResponseLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdResponseLimitHighSpecified
        {
            get
            {
                return this._iStdResponseLimitHighFieldSpecified;
            }
            set
            {
                this._iStdResponseLimitHighFieldSpecified = value;
            }
        }

        public double IstdResponseLimitLow
        {
            get
            {
                return this._iStdResponseLimitLowField;
            }
            set
            {
                this._iStdResponseLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdResponseLimitLowSpecified
        {
            get
            {
                return this._iStdResponseLimitLowFieldSpecified;
            }
            set
            {
                this._iStdResponseLimitLowFieldSpecified = value;
            }
        }

        public double IstdResponseMaximumPercentDeviation
        {
            get
            {
                return this._iStdResponseMaximumPercentDeviationField;
            }
            set
            {
                this._iStdResponseMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdResponseMaximumPercentDeviationSpecified
        {
            get
            {
                return this._iStdResponseMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._iStdResponseMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public double IstdResponseMinimumPercentDeviation
        {
            get
            {
                return this._iStdResponseMinimumPercentDeviationField;
            }
            set
            {
                this._iStdResponseMinimumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IstdResponseMinimumPercentDeviationSpecified
        {
            get
            {
                return this._iStdResponseMinimumPercentDeviationFieldSpecified;
            }
            set
            {
                this._iStdResponseMinimumPercentDeviationFieldSpecified = value;
            }
        }

        public string Keggid
        {
            get
            {
                return this._kEggidField;
            }
            set
            {
                this._kEggidField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0.5)]
        public double LeftRetentionTimeDelta
        {
            get
            {
                return this._leftRetentionTimeDeltaField;
            }
            set
            {
                this._leftRetentionTimeDeltaField = value;
            }
        }

        public double LibraryMatchScore
        {
            get
            {
                return this._libraryMatchScoreField;
            }
            set
            {
                this._libraryMatchScoreField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LibraryMatchScoreSpecified
        {
            get
            {
                return this._libraryMatchScoreFieldSpecified;
            }
            set
            {
                this._libraryMatchScoreFieldSpecified = value;
            }
        }

        public double LibraryMatchScoreMinimum
        {
            get
            {
                return this._libraryMatchScoreMinimumField;
            }
            set
            {
                this._libraryMatchScoreMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LibraryMatchScoreMinimumSpecified
        {
            get
            {
                return this._libraryMatchScoreMinimumFieldSpecified;
            }
            set
            {
                this._libraryMatchScoreMinimumFieldSpecified = value;
            }
        }

        public double LibraryRetentionIndex
        {
            get
            {
                return this._libraryRetentionIndexField;
            }
            set
            {
                this._libraryRetentionIndexField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LibraryRetentionIndexSpecified
        {
            get
            {
                return this._libraryRetentionIndexFieldSpecified;
            }
            set
            {
                this._libraryRetentionIndexFieldSpecified = value;
            }
        }

        public double LibraryRetentionTime
        {
            get
            {
                return this._libraryRetentionTimeField;
            }
            set
            {
                this._libraryRetentionTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LibraryRetentionTimeSpecified
        {
            get
            {
                return this._libraryRetentionTimeFieldSpecified;
            }
            set
            {
                this._libraryRetentionTimeFieldSpecified = value;
            }
        }

        public double LimitOfDetection
        {
            get
            {
                return this._limitOfDetectionField;
            }
            set
            {
                this._limitOfDetectionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LimitOfDetectionSpecified
        {
            get
            {
                return this._limitOfDetectionFieldSpecified;
            }
            set
            {
                this._limitOfDetectionFieldSpecified = value;
            }
        }

        public double LimitOfQuantitation
        {
            get
            {
                return this._limitOfQuantitationField;
            }
            set
            {
                this._limitOfQuantitationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LimitOfQuantitationSpecified
        {
            get
            {
                return this._limitOfQuantitationFieldSpecified;
            }
            set
            {
                this._limitOfQuantitationFieldSpecified = value;
            }
        }

        public double LinearResponseRangeMax
        {
            get
            {
                return this._linearResponseRangeMaxField;
            }
            set
            {
                this._linearResponseRangeMaxField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LinearResponseRangeMaxSpecified
        {
            get
            {
                return this._linearResponseRangeMaxFieldSpecified;
            }
            set
            {
                this._linearResponseRangeMaxFieldSpecified = value;
            }
        }

        public double LinearResponseRangeMin
        {
            get
            {
                return this._linearResponseRangeMinField;
            }
            set
            {
                this._linearResponseRangeMinField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LinearResponseRangeMinSpecified
        {
            get
            {
                return this._linearResponseRangeMinFieldSpecified;
            }
            set
            {
                this._linearResponseRangeMinFieldSpecified = value;
            }
        }

        public double MassAccuracyLimit
        {
            get
            {
                return this._massAccuracyLimitField;
            }
            set
            {
                this._massAccuracyLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassAccuracyLimitSpecified
        {
            get
            {
                return this._massAccuracyLimitFieldSpecified;
            }
            set
            {
                this._massAccuracyLimitFieldSpecified = value;
            }
        }

        public double MassMatchScoreMinimum
        {
            get
            {
                return this._massMatchScoreMinimumField;
            }
            set
            {
                this._massMatchScoreMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MassMatchScoreMinimumSpecified
        {
            get
            {
                return this._massMatchScoreMinimumFieldSpecified;
            }
            set
            {
                this._massMatchScoreMinimumFieldSpecified = value;
            }
        }

        public double MatrixAConcentrationLimitHigh
        {
            get
            {
                return this._matrixAConcentrationLimitHighField;
            }
            set
            {
                this._matrixAConcentrationLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixAConcentrationLimitHighSpecified
        {
            get
            {
                return this._matrixAConcentrationLimitHighFieldSpecified;
            }
            set
            {
                this._matrixAConcentrationLimitHighFieldSpecified = value;
            }
        }

        public double MatrixAConcentrationLimitLow
        {
            get
            {
                return this._matrixAConcentrationLimitLowField;
            }
            set
            {
                this._matrixAConcentrationLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixAConcentrationLimitLowSpecified
        {
            get
            {
                return this._matrixAConcentrationLimitLowFieldSpecified;
            }
            set
            {
                this._matrixAConcentrationLimitLowFieldSpecified = value;
            }
        }

        public double MatrixBConcentrationLimitHigh
        {
            get
            {
                return this._matrixBConcentrationLimitHighField;
            }
            set
            {
                this._matrixBConcentrationLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixBConcentrationLimitHighSpecified
        {
            get
            {
                return this._matrixBConcentrationLimitHighFieldSpecified;
            }
            set
            {
                this._matrixBConcentrationLimitHighFieldSpecified = value;
            }
        }

        public double MatrixBConcentrationLimitLow
        {
            get
            {
                return this._matrixBConcentrationLimitLowField;
            }
            set
            {
                this._matrixBConcentrationLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixBConcentrationLimitLowSpecified
        {
            get
            {
                return this._matrixBConcentrationLimitLowFieldSpecified;
            }
            set
            {
                this._matrixBConcentrationLimitLowFieldSpecified = value;
            }
        }

        public double MatrixSpikeBConcentration
        {
            get
            {
                return this._matrixSpikeBConcentrationField;
            }
            set
            {
                this._matrixSpikeBConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikeBConcentrationSpecified
        {
            get
            {
                return this._matrixSpikeBConcentrationFieldSpecified;
            }
            set
            {
                this._matrixSpikeBConcentrationFieldSpecified = value;
            }
        }

        public double MatrixSpikeBPercentRecoveryMaximum
        {
            get
            {
                return this._matrixSpikeBPercentRecoveryMaximumField;
            }
            set
            {
                this._matrixSpikeBPercentRecoveryMaximumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikeBPercentRecoveryMaximumSpecified
        {
            get
            {
                return this._matrixSpikeBPercentRecoveryMaximumFieldSpecified;
            }
            set
            {
                this._matrixSpikeBPercentRecoveryMaximumFieldSpecified = value;
            }
        }

        public double MatrixSpikeBPercentRecoveryMinimum
        {
            get
            {
                return this._matrixSpikeBPercentRecoveryMinimumField;
            }
            set
            {
                this._matrixSpikeBPercentRecoveryMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikeBPercentRecoveryMinimumSpecified
        {
            get
            {
                return this._matrixSpikeBPercentRecoveryMinimumFieldSpecified;
            }
            set
            {
                this._matrixSpikeBPercentRecoveryMinimumFieldSpecified = value;
            }
        }

        public double MatrixSpikeConcentration
        {
            get
            {
                return this._matrixSpikeConcentrationField;
            }
            set
            {
                this._matrixSpikeConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikeConcentrationSpecified
        {
            get
            {
                return this._matrixSpikeConcentrationFieldSpecified;
            }
            set
            {
                this._matrixSpikeConcentrationFieldSpecified = value;
            }
        }

        public double MatrixSpikeMaximumPercentDeviation
        {
            get
            {
                return this._matrixSpikeMaximumPercentDeviationField;
            }
            set
            {
                this._matrixSpikeMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikeMaximumPercentDeviationSpecified
        {
            get
            {
                return this._matrixSpikeMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._matrixSpikeMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public double MatrixSpikeBMaximumPercentDeviation
        {
            get
            {
                return this._matrixSpikeBMaximumPercentDeviationField;
            }
            set
            {
                this._matrixSpikeBMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikeBMaximumPercentDeviationSpecified
        {
            get
            {
                return this._matrixSpikeBMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._matrixSpikeBMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public double MatrixSpikePercentRecoveryMaximum
        {
            get
            {
                return this._matrixSpikePercentRecoveryMaximumField;
            }
            set
            {
                this._matrixSpikePercentRecoveryMaximumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikePercentRecoveryMaximumSpecified
        {
            get
            {
                return this._matrixSpikePercentRecoveryMaximumFieldSpecified;
            }
            set
            {
                this._matrixSpikePercentRecoveryMaximumFieldSpecified = value;
            }
        }

        public double MatrixSpikePercentRecoveryMinimum
        {
            get
            {
                return this._matrixSpikePercentRecoveryMinimumField;
            }
            set
            {
                this._matrixSpikePercentRecoveryMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MatrixSpikePercentRecoveryMinimumSpecified
        {
            get
            {
                return this._matrixSpikePercentRecoveryMinimumFieldSpecified;
            }
            set
            {
                this._matrixSpikePercentRecoveryMinimumFieldSpecified = value;
            }
        }

        public string MatrixTypeOverride
        {
            get
            {
                return this._matrixTypeOverrideField;
            }
            set
            {
                this._matrixTypeOverrideField = value;
            }
        }

        public double MaximumAverageResponseFactorRsd
        {
            get
            {
                return this._maximumAverageResponseFactorRsdField;
            }
            set
            {
                this._maximumAverageResponseFactorRsdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumAverageResponseFactorRsdSpecified
        {
            get
            {
                return this._maximumAverageResponseFactorRsdFieldSpecified;
            }
            set
            {
                this._maximumAverageResponseFactorRsdFieldSpecified = value;
            }
        }

        public double MaximumBlankConcentration
        {
            get
            {
                return this._maximumBlankConcentrationField;
            }
            set
            {
                this._maximumBlankConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumBlankConcentrationSpecified
        {
            get
            {
                return this._maximumBlankConcentrationFieldSpecified;
            }
            set
            {
                this._maximumBlankConcentrationFieldSpecified = value;
            }
        }

        public double MaximumBlankResponse
        {
            get
            {
                return this._maximumBlankResponseField;
            }
            set
            {
                this._maximumBlankResponseField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumBlankResponseSpecified
        {
            get
            {
                return this._maximumBlankResponseFieldSpecified;
            }
            set
            {
                this._maximumBlankResponseFieldSpecified = value;
            }
        }

        public double MaximumCcResponseFactorDeviation
        {
            get
            {
                return this._maximumCcResponseFactorDeviationField;
            }
            set
            {
                this._maximumCcResponseFactorDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumCcResponseFactorDeviationSpecified
        {
            get
            {
                return this._maximumCcResponseFactorDeviationFieldSpecified;
            }
            set
            {
                this._maximumCcResponseFactorDeviationFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(9)]
        public int MaximumNumberOfHits
        {
            get
            {
                return this._maximumNumberOfHitsField;
            }
            set
            {
                this._maximumNumberOfHitsField = value;
            }
        }

        public double MaximumPercentResidual
        {
            get
            {
                return this._maximumPercentResidualField;
            }
            set
            {
                this._maximumPercentResidualField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaximumPercentResidualSpecified
        {
            get
            {
                return this._maximumPercentResidualFieldSpecified;
            }
            set
            {
                this._maximumPercentResidualFieldSpecified = value;
            }
        }

        public double MethodDetectionLimit
        {
            get
            {
                return this._methodDetectionLimitField;
            }
            set
            {
                this._methodDetectionLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MethodDetectionLimitSpecified
        {
            get
            {
                return this._methodDetectionLimitFieldSpecified;
            }
            set
            {
                this._methodDetectionLimitFieldSpecified = value;
            }
        }

        public double MinimumAverageResponseFactor
        {
            get
            {
                return this._minimumAverageResponseFactorField;
            }
            set
            {
                this._minimumAverageResponseFactorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinimumAverageResponseFactorSpecified
        {
            get
            {
                return this._minimumAverageResponseFactorFieldSpecified;
            }
            set
            {
                this._minimumAverageResponseFactorFieldSpecified = value;
            }
        }

        public double MinimumCcRelativeResponseFactor
        {
            get
            {
                return this._minimumCcRelativeResponseFactorField;
            }
            set
            {
                this._minimumCcRelativeResponseFactorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinimumCcRelativeResponseFactorSpecified
        {
            get
            {
                return this._minimumCcRelativeResponseFactorFieldSpecified;
            }
            set
            {
                this._minimumCcRelativeResponseFactorFieldSpecified = value;
            }
        }

        public double MinimumPercentPurity
        {
            get
            {
                return this._minimumPercentPurityField;
            }
            set
            {
                this._minimumPercentPurityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinimumPercentPuritySpecified
        {
            get
            {
                return this._minimumPercentPurityFieldSpecified;
            }
            set
            {
                this._minimumPercentPurityFieldSpecified = value;
            }
        }

        public double MinimuChannelToNoiseRatio
        {
            get
            {
                return this._minimuChannelToNoiseRatioField;
            }
            set
            {
                this._minimuChannelToNoiseRatioField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinimuChannelToNoiseRatioSpecified
        {
            get
            {
                return this._minimuChannelToNoiseRatioFieldSpecified;
            }
            set
            {
                this._minimuChannelToNoiseRatioFieldSpecified = value;
            }
        }

        public string MolecularFormula
        {
            get
            {
                return this._molecularFormulaField;
            }
            set
            {
                this._molecularFormulaField = value;
            }
        }

        public double Multiplier
        {
            get
            {
                return this._multiplierField;
            }
            set
            {
                this._multiplierField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultiplierSpecified
        {
            get
            {
                return this._multiplierFieldSpecified;
            }
            set
            {
                this._multiplierFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0D)]
        public double Mz
        {
            get
            {
                return this._mzField;
            }
            set
            {
                this._mzField = value;
            }
        }

        public string MzAdditional
        {
            get
            {
                return this._mZAdditionalField;
            }
            set
            {
                this._mZAdditionalField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0.3)]
        public double MzExtractionWindowFilterLeft
        {
            get
            {
                return this._mZExtractionWindowFilterLeftField;
            }
            set
            {
                this._mZExtractionWindowFilterLeftField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0.7)]
        public double MzExtractionWindowFilterRight
        {
            get
            {
                return this._mZExtractionWindowFilterRightField;
            }
            set
            {
                this._mZExtractionWindowFilterRightField = value;
            }
        }

        public string MzExtractionWindowUnits
        {
            get
            {
                return this._mZExtractionWindowUnitsField;
            }
            set
            {
                this._mZExtractionWindowUnitsField = value;
            }
        }

        public double MzScanRangeHigh
        {
            get
            {
                return this._mZScanRangeHighField;
            }
            set
            {
                this._mZScanRangeHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MzScanRangeHighSpecified
        {
            get
            {
                return this._mZScanRangeHighFieldSpecified;
            }
            set
            {
                this._mZScanRangeHighFieldSpecified = value;
            }
        }

        public double MzScanRangeLow
        {
            get
            {
                return this._mZScanRangeLowField;
            }
            set
            {
                this._mZScanRangeLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MzScanRangeLowSpecified
        {
            get
            {
                return this._mZScanRangeLowFieldSpecified;
            }
            set
            {
                this._mZScanRangeLowFieldSpecified = value;
            }
        }

        public double NeutralLossGain
        {
            get
            {
                return this._neutralLossGainField;
            }
            set
            {
                this._neutralLossGainField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NeutralLossGainSpecified
        {
            get
            {
                return this._neutralLossGainFieldSpecified;
            }
            set
            {
                this._neutralLossGainFieldSpecified = value;
            }
        }

        public string NoiseAlgorithmType
        {
            get
            {
                return this._noiseAlgorithmTypeField;
            }
            set
            {
                this._noiseAlgorithmTypeField = value;
            }
        }

        public double NoiseOfRawSignal
        {
            get
            {
                return this._noiseOfRawSignalField;
            }
            set
            {
                this._noiseOfRawSignalField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoiseOfRawSignalSpecified
        {
            get
            {
                return this._noiseOfRawSignalFieldSpecified;
            }
            set
            {
                this._noiseOfRawSignalFieldSpecified = value;
            }
        }

        public string NoiseReference
        {
            get
            {
                return this._noiseReferenceField;
            }
            set
            {
                this._noiseReferenceField = value;
            }
        }

        public string NoiseRegions
        {
            get
            {
                return this._noiseRegionsField;
            }
            set
            {
                this._noiseRegionsField = value;
            }
        }

        public double NoiseStandardDeviationMultiplier
        {
            get
            {
                return this._noiseStandardDeviationMultiplierField;
            }
            set
            {
                this._noiseStandardDeviationMultiplierField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoiseStandardDeviationMultiplierSpecified
        {
            get
            {
                return this._noiseStandardDeviationMultiplierFieldSpecified;
            }
            set
            {
                this._noiseStandardDeviationMultiplierFieldSpecified = value;
            }
        }

        public double NonReferenceWindowOverride
        {
            get
            {
                return this._nonReferenceWindowOverrideField;
            }
            set
            {
                this._nonReferenceWindowOverrideField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NonReferenceWindowOverrideSpecified
        {
            get
            {
                return this._nonReferenceWindowOverrideFieldSpecified;
            }
            set
            {
                this._nonReferenceWindowOverrideFieldSpecified = value;
            }
        }

        public short NumberOfVerifiedIonsLimit
        {
            get
            {
                return this._numberOfVerifiedIonsLimitField;
            }
            set
            {
                this._numberOfVerifiedIonsLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfVerifiedIonsLimitSpecified
        {
            get
            {
                return this._numberOfVerifiedIonsLimitFieldSpecified;
            }
            set
            {
                this._numberOfVerifiedIonsLimitFieldSpecified = value;
            }
        }

        public string OutlierAlternativePeak
        {
            get
            {
                return this._outlierAlternativePeakField;
            }
            set
            {
                this._outlierAlternativePeakField = value;
            }
        }

        public string OutlierAverageResponseFactor
        {
            get
            {
                return this._outlierAverageResponseFactorField;
            }
            set
            {
                this._outlierAverageResponseFactorField = value;
            }
        }

        public string OutlierAverageResponseFactorRsd
        {
            get
            {
                return this._outlierAverageResponseFactorRsdField;
            }
            set
            {
                this._outlierAverageResponseFactorRsdField = value;
            }
        }

        public string OutlierBlankResponseOutsideLimit
        {
            get
            {
                return this._outlierBlankResponseOutsideLimitField;
            }
            set
            {
                this._outlierBlankResponseOutsideLimitField = value;
            }
        }

        public string OutlierCcAverageResponseFactor
        {
            get
            {
                return this._outlierCcAverageResponseFactorField;
            }
            set
            {
                this._outlierCcAverageResponseFactorField = value;
            }
        }

        public string OutlierCcRelativeResponseFactor
        {
            get
            {
                return this._outlierCcRelativeResponseFactorField;
            }
            set
            {
                this._outlierCcRelativeResponseFactorField = value;
            }
        }

        public string OutlierCurveFitR
        {
            get
            {
                return this._outlierCurveFitRField;
            }
            set
            {
                this._outlierCurveFitRField = value;
            }
        }

        public string OutlierCustomCalculation
        {
            get
            {
                return this._outlierCustomCalculationField;
            }
            set
            {
                this._outlierCustomCalculationField = value;
            }
        }

        public string OutlierMethodDetectionLimit
        {
            get
            {
                return this._outlierMethodDetectionLimitField;
            }
            set
            {
                this._outlierMethodDetectionLimitField = value;
            }
        }

        public string OutlierMinimumCurveFitR2
        {
            get
            {
                return this._outlierMinimumCurveFitR2Field;
            }
            set
            {
                this._outlierMinimumCurveFitR2Field = value;
            }
        }

        public string OutliepeakNotFound
        {
            get
            {
                return this._outliepeakNotFoundField;
            }
            set
            {
                this._outliepeakNotFoundField = value;
            }
        }

        public string OutlierRelativeResponseFactor
        {
            get
            {
                return this._outlierRelativeResponseFactorField;
            }
            set
            {
                this._outlierRelativeResponseFactorField = value;
            }
        }

        public string OutlierRelativeStandardError
        {
            get
            {
                return this._outlierRelativeStandardErrorField;
            }
            set
            {
                this._outlierRelativeStandardErrorField = value;
            }
        }

        public string OutlierResponseCheckBelowLimit
        {
            get
            {
                return this._outlierResponseCheckBelowLimitField;
            }
            set
            {
                this._outlierResponseCheckBelowLimitField = value;
            }
        }

        public string OutlierResponseFactor
        {
            get
            {
                return this._outlierResponseFactorField;
            }
            set
            {
                this._outlierResponseFactorField = value;
            }
        }

        public string PeakFilterThreshold
        {
            get
            {
                return this._peakFilterThresholdField;
            }
            set
            {
                this._peakFilterThresholdField = value;
            }
        }

        public double PeakFilterThresholdValue
        {
            get
            {
                return this._peakFilterThresholdValueField;
            }
            set
            {
                this._peakFilterThresholdValueField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PeakFilterThresholdValueSpecified
        {
            get
            {
                return this._peakFilterThresholdValueFieldSpecified;
            }
            set
            {
                this._peakFilterThresholdValueFieldSpecified = value;
            }
        }

        public string PeakSelectionCriterion
        {
            get
            {
                return this._peakSelectionCriterionField;
            }
            set
            {
                this._peakSelectionCriterionField = value;
            }
        }

        public string PlatesCalculationType
        {
            get
            {
                return this._platesCalculationTypeField;
            }
            set
            {
                this._platesCalculationTypeField = value;
            }
        }

        public int PlatesLimit
        {
            get
            {
                return this._platesLimitField;
            }
            set
            {
                this._platesLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlatesLimitSpecified
        {
            get
            {
                return this._platesLimitFieldSpecified;
            }
            set
            {
                this._platesLimitFieldSpecified = value;
            }
        }

        public short PrimaryHitPeakId
        {
            get
            {
                return this._primaryHitPeakIdField;
            }
            set
            {
                this._primaryHitPeakIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrimaryHitPeakIdSpecified
        {
            get
            {
                return this._primaryHitPeakIdFieldSpecified;
            }
            set
            {
                this._primaryHitPeakIdFieldSpecified = value;
            }
        }

        public double QclcsMaximumRecoveryA
        {
            get
            {
                return this._qClcsMaximumRecoveryAField;
            }
            set
            {
                this._qClcsMaximumRecoveryAField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QclcsMaximumRecoveryASpecified
        {
            get
            {
                return this._qClcsMaximumRecoveryAFieldSpecified;
            }
            set
            {
                this._qClcsMaximumRecoveryAFieldSpecified = value;
            }
        }

        public double QclcsMaximumRecoveryB
        {
            get
            {
                return this._qClcsMaximumRecoveryBField;
            }
            set
            {
                this._qClcsMaximumRecoveryBField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QclcsMaximumRecoveryBSpecified
        {
            get
            {
                return this._qClcsMaximumRecoveryBFieldSpecified;
            }
            set
            {
                this._qClcsMaximumRecoveryBFieldSpecified = value;
            }
        }

        public double QclcsMinimumRecoveryA
        {
            get
            {
                return this._qClcsMinimumRecoveryAField;
            }
            set
            {
                this._qClcsMinimumRecoveryAField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QclcsMinimumRecoveryASpecified
        {
            get
            {
                return this._qClcsMinimumRecoveryAFieldSpecified;
            }
            set
            {
                this._qClcsMinimumRecoveryAFieldSpecified = value;
            }
        }

        public double QclcsMinimumRecoveryB
        {
            get
            {
                return this._qClcsMinimumRecoveryBField;
            }
            set
            {
                this._qClcsMinimumRecoveryBField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QclcsMinimumRecoveryBSpecified
        {
            get
            {
                return this._qClcsMinimumRecoveryBFieldSpecified;
            }
            set
            {
                this._qClcsMinimumRecoveryBFieldSpecified = value;
            }
        }

        public double QcMaximumDeviation
        {
            get
            {
                return this._qCMaximumDeviationField;
            }
            set
            {
                this._qCMaximumDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QcMaximumDeviationSpecified
        {
            get
            {
                return this._qCMaximumDeviationFieldSpecified;
            }
            set
            {
                this._qCMaximumDeviationFieldSpecified = value;
            }
        }

        public double QcMaximumPercentRsd
        {
            get
            {
                return this._qCMaximumPercentRsdField;
            }
            set
            {
                this._qCMaximumPercentRsdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QcMaximumPercentRsdSpecified
        {
            get
            {
                return this._qCMaximumPercentRsdFieldSpecified;
            }
            set
            {
                this._qCMaximumPercentRsdFieldSpecified = value;
            }
        }

        public int QualifierRatioMethod
        {
            get
            {
                return this._qualifierRatioMethodField;
            }
            set
            {
                this._qualifierRatioMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QualifierRatioMethodSpecified
        {
            get
            {
                return this._qualifierRatioMethodFieldSpecified;
            }
            set
            {
                this._qualifierRatioMethodFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool QuantitateByHeight
        {
            get
            {
                return this._quantitateByHeightField;
            }
            set
            {
                this._quantitateByHeightField = value;
            }
        }

        public string QuantitationMessage
        {
            get
            {
                return this._quantitationMessageField;
            }
            set
            {
                this._quantitationMessageField = value;
            }
        }

        public int QValueMinimum
        {
            get
            {
                return this._qValueMinimumField;
            }
            set
            {
                this._qValueMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QValueMinimumSpecified
        {
            get
            {
                return this._qValueMinimumFieldSpecified;
            }
            set
            {
                this._qValueMinimumFieldSpecified = value;
            }
        }

        public string ReferenceMsPathName
        {
            get
            {
                return this._referenceMsPathNameField;
            }
            set
            {
                this._referenceMsPathNameField = value;
            }
        }

        public double ReferenceWindowOverride
        {
            get
            {
                return this._referenceWindowOverrideField;
            }
            set
            {
                this._referenceWindowOverrideField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceWindowOverrideSpecified
        {
            get
            {
                return this._referenceWindowOverrideFieldSpecified;
            }
            set
            {
                this._referenceWindowOverrideFieldSpecified = value;
            }
        }

        public double RelativeIstdMultiplier
        {
            get
            {
                return this._relativeIstdMultiplierField;
            }
            set
            {
                this._relativeIstdMultiplierField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeIstdMultiplierSpecified
        {
            get
            {
                return this._relativeIstdMultiplierFieldSpecified;
            }
            set
            {
                this._relativeIstdMultiplierFieldSpecified = value;
            }
        }

        public double RelativeResponseFactorMaximumPercentDeviation
        {
            get
            {
                return this._relativeResponseFactorMaximumPercentDeviationField;
            }
            set
            {
                this._relativeResponseFactorMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeResponseFactorMaximumPercentDeviationSpecified
        {
            get
            {
                return this._relativeResponseFactorMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._relativeResponseFactorMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public double RelativeRetentionTimeMaximumPercentDeviation
        {
            get
            {
                return this._relativeRetentionTimeMaximumPercentDeviationField;
            }
            set
            {
                this._relativeRetentionTimeMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeRetentionTimeMaximumPercentDeviationSpecified
        {
            get
            {
                return this._relativeRetentionTimeMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._relativeRetentionTimeMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public double RelativeStandardError
        {
            get
            {
                return this._relativeStandardErrorField;
            }
            set
            {
                this._relativeStandardErrorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeStandardErrorSpecified
        {
            get
            {
                return this._relativeStandardErrorFieldSpecified;
            }
            set
            {
                this._relativeStandardErrorFieldSpecified = value;
            }
        }

        public double RelativeStandardErrorMaximum
        {
            get
            {
                return this._relativeStandardErrorMaximumField;
            }
            set
            {
                this._relativeStandardErrorMaximumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RelativeStandardErrorMaximumSpecified
        {
            get
            {
                return this._relativeStandardErrorMaximumFieldSpecified;
            }
            set
            {
                this._relativeStandardErrorMaximumFieldSpecified = value;
            }
        }

        public string ResolutionCalculationType
        {
            get
            {
                return this._resolutionCalculationTypeField;
            }
            set
            {
                this._resolutionCalculationTypeField = value;
            }
        }

        public double ResolutionLimit
        {
            get
            {
                return this._resolutionLimitField;
            }
            set
            {
                this._resolutionLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResolutionLimitSpecified
        {
            get
            {
                return this._resolutionLimitFieldSpecified;
            }
            set
            {
                this._resolutionLimitFieldSpecified = value;
            }
        }

        public double ResponseCheckMinimum
        {
            get
            {
                return this._responseCheckMinimumField;
            }
            set
            {
                this._responseCheckMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResponseCheckMinimumSpecified
        {
            get
            {
                return this._responseCheckMinimumFieldSpecified;
            }
            set
            {
                this._responseCheckMinimumFieldSpecified = value;
            }
        }

        public double ResponseFactorMaximumPercentDeviation
        {
            get
            {
                return this._responseFactorMaximumPercentDeviationField;
            }
            set
            {
                this._responseFactorMaximumPercentDeviationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResponseFactorMaximumPercentDeviationSpecified
        {
            get
            {
                return this._responseFactorMaximumPercentDeviationFieldSpecified;
            }
            set
            {
                this._responseFactorMaximumPercentDeviationFieldSpecified = value;
            }
        }

        public double RetentionIndex
        {
            get
            {
                return this._retentionIndexField;
            }
            set
            {
                this._retentionIndexField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionIndexSpecified
        {
            get
            {
                return this._retentionIndexFieldSpecified;
            }
            set
            {
                this._retentionIndexFieldSpecified = value;
            }
        }

        public double RetentionTime
        {
            get
            {
                return this._retentionTimeField;
            }
            set
            {
                this._retentionTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeSpecified
        {
            get
            {
                return this._retentionTimeFieldSpecified;
            }
            set
            {
                this._retentionTimeFieldSpecified = value;
            }
        }

        public string RetentionTimeDeltaUnits
        {
            get
            {
                return this._retentionTimeDeltaUnitsField;
            }
            set
            {
                this._retentionTimeDeltaUnitsField = value;
            }
        }

        public double RetentionTimeWindow
        {
            get
            {
                return this._retentionTimeWindowField;
            }
            set
            {
                this._retentionTimeWindowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeWindowSpecified
        {
            get
            {
                return this._retentionTimeWindowFieldSpecified;
            }
            set
            {
                this._retentionTimeWindowFieldSpecified = value;
            }
        }

        public double RetentionTimeWindowCc
        {
            get
            {
                return this._retentionTimeWindowCcField;
            }
            set
            {
                this._retentionTimeWindowCcField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RetentionTimeWindowCcSpecified
        {
            get
            {
                return this._retentionTimeWindowCcFieldSpecified;
            }
            set
            {
                this._retentionTimeWindowCcFieldSpecified = value;
            }
        }

        public string RetentionTimeWindowUnits
        {
            get
            {
                return this._retentionTimeWindowUnitsField;
            }
            set
            {
                this._retentionTimeWindowUnitsField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0.5)]
        public double RightRetentionTimeDelta
        {
            get
            {
                return this._rightRetentionTimeDeltaField;
            }
            set
            {
                this._rightRetentionTimeDeltaField = value;
            }
        }

        public double RxUnlabeledIsotopicDilution
        {
            get
            {
                return this._rxUnlabeledIsotopicDilutionField;
            }
            set
            {
                this._rxUnlabeledIsotopicDilutionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RxUnlabeledIsotopicDilutionSpecified
        {
            get
            {
                return this._rxUnlabeledIsotopicDilutionFieldSpecified;
            }
            set
            {
                this._rxUnlabeledIsotopicDilutionFieldSpecified = value;
            }
        }

        public double RyLabeledIsotopicDilution
        {
            get
            {
                return this._ryLabeledIsotopicDilutionField;
            }
            set
            {
                this._ryLabeledIsotopicDilutionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RyLabeledIsotopicDilutionSpecified
        {
            get
            {
                return this._ryLabeledIsotopicDilutionFieldSpecified;
            }
            set
            {
                this._ryLabeledIsotopicDilutionFieldSpecified = value;
            }
        }

        public double SampleAmountLimitHigh
        {
            get
            {
                return this._sampleAmountLimitHighField;
            }
            set
            {
                this._sampleAmountLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SampleAmountLimitHighSpecified
        {
            get
            {
                return this._sampleAmountLimitHighFieldSpecified;
            }
            set
            {
                this._sampleAmountLimitHighFieldSpecified = value;
            }
        }

        public double SampleAmountLimitLow
        {
            get
            {
                return this._sampleAmountLimitLowField;
            }
            set
            {
                this._sampleAmountLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SampleAmountLimitLowSpecified
        {
            get
            {
                return this._sampleAmountLimitLowFieldSpecified;
            }
            set
            {
                this._sampleAmountLimitLowFieldSpecified = value;
            }
        }

        public double SampleMaximumPercentRsd
        {
            get
            {
                return this._sampleMaximumPercentRsdField;
            }
            set
            {
                this._sampleMaximumPercentRsdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SampleMaximumPercentRsdSpecified
        {
            get
            {
                return this._sampleMaximumPercentRsdFieldSpecified;
            }
            set
            {
                this._sampleMaximumPercentRsdFieldSpecified = value;
            }
        }

        public string ScanType
        {
            get
            {
                return this._scanTypeField;
            }
            set
            {
                this._scanTypeField = value;
            }
        }

        public double SelectedMz
        {
            get
            {
                return this._selectedMzField;
            }
            set
            {
                this._selectedMzField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SelectedMzSpecified
        {
            get
            {
                return this._selectedMzFieldSpecified;
            }
            set
            {
                this._selectedMzFieldSpecified = value;
            }
        }

        public int SignalInstance
        {
            get
            {
                return this._signalInstanceField;
            }
            set
            {
                this._signalInstanceField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignalInstanceSpecified
        {
            get
            {
                return this._signalInstanceFieldSpecified;
            }
            set
            {
                this._signalInstanceFieldSpecified = value;
            }
        }

        public string SignalName
        {
            get
            {
                return this._signalNameField;
            }
            set
            {
                this._signalNameField = value;
            }
        }

        public double SignalRetentionTimeOffset
        {
            get
            {
                return this._signalRetentionTimeOffsetField;
            }
            set
            {
                this._signalRetentionTimeOffsetField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignalRetentionTimeOffsetSpecified
        {
            get
            {
                return this._signalRetentionTimeOffsetFieldSpecified;
            }
            set
            {
                this._signalRetentionTimeOffsetFieldSpecified = value;
            }
        }

        public double SignalToNoiseMultiplier
        {
            get
            {
                return this._signalToNoiseMultiplierField;
            }
            set
            {
                this._signalToNoiseMultiplierField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignalToNoiseMultiplierSpecified
        {
            get
            {
                return this._signalToNoiseMultiplierFieldSpecified;
            }
            set
            {
                this._signalToNoiseMultiplierFieldSpecified = value;
            }
        }

        public string SignalType
        {
            get
            {
                return this._signalTypeField;
            }
            set
            {
                this._signalTypeField = value;
            }
        }

        public string Smoothing
        {
            get
            {
                return this._smoothingField;
            }
            set
            {
                this._smoothingField = value;
            }
        }

        public int SmoothingFunctionWidth
        {
            get
            {
                return this._smoothingFunctionWidthField;
            }
            set
            {
                this._smoothingFunctionWidthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SmoothingFunctionWidthSpecified
        {
            get
            {
                return this._smoothingFunctionWidthFieldSpecified;
            }
            set
            {
                this._smoothingFunctionWidthFieldSpecified = value;
            }
        }

        public double SmoothingGaussianWidth
        {
            get
            {
                return this._smoothingGaussianWidthField;
            }
            set
            {
                this._smoothingGaussianWidthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SmoothingGaussianWidthSpecified
        {
            get
            {
                return this._smoothingGaussianWidthFieldSpecified;
            }
            set
            {
                this._smoothingGaussianWidthFieldSpecified = value;
            }
        }

        public string Species
        {
            get
            {
                return this._speciesField;
            }
            set
            {
                this._speciesField = value;
            }
        }

        public double SpectrumBaselineThreshold
        {
            get
            {
                return this._spectrumBaselineThresholdField;
            }
            set
            {
                this._spectrumBaselineThresholdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SpectrumBaselineThresholdSpecified
        {
            get
            {
                return this._spectrumBaselineThresholdFieldSpecified;
            }
            set
            {
                this._spectrumBaselineThresholdFieldSpecified = value;
            }
        }

        public string SpectrumExtractionOverride
        {
            get
            {
                return this._spectrumExtractionOverrideField;
            }
            set
            {
                this._spectrumExtractionOverrideField = value;
            }
        }

        public string SpectrumScanInclusion
        {
            get
            {
                return this._spectrumScanInclusionField;
            }
            set
            {
                this._spectrumScanInclusionField = value;
            }
        }

        public double SpectrumPeakHeightPercentThreshold
        {
            get
            {
                return this._spectrumPeakHeightPercentThresholdField;
            }
            set
            {
                this._spectrumPeakHeightPercentThresholdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SpectrumPeakHeightPercentThresholdSpecified
        {
            get
            {
                return this._spectrumPeakHeightPercentThresholdFieldSpecified;
            }
            set
            {
                this._spectrumPeakHeightPercentThresholdFieldSpecified = value;
            }
        }

        public double SpectrumPercentSaturationThreshold
        {
            get
            {
                return this._spectrumPercentSaturationThresholdField;
            }
            set
            {
                this._spectrumPercentSaturationThresholdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SpectrumPercentSaturationThresholdSpecified
        {
            get
            {
                return this._spectrumPercentSaturationThresholdFieldSpecified;
            }
            set
            {
                this._spectrumPercentSaturationThresholdFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SpectruquantifiequalificationOnly
        {
            get
            {
                return this._spectruquantifiequalificationOnlyField;
            }
            set
            {
                this._spectruquantifiequalificationOnlyField = value;
            }
        }

        public bool Sublist
        {
            get
            {
                return this._sublistField;
            }
            set
            {
                this._sublistField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SublistSpecified
        {
            get
            {
                return this._sublistFieldSpecified;
            }
            set
            {
                this._sublistFieldSpecified = value;
            }
        }

        public double SurrogateConcentration
        {
            get
            {
                return this._surrogateConcentrationField;
            }
            set
            {
                this._surrogateConcentrationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SurrogateConcentrationSpecified
        {
            get
            {
                return this._surrogateConcentrationFieldSpecified;
            }
            set
            {
                this._surrogateConcentrationFieldSpecified = value;
            }
        }

        public double SurrogateConcentrationLimitHigh
        {
            get
            {
                return this._surrogateConcentrationLimitHighField;
            }
            set
            {
                this._surrogateConcentrationLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SurrogateConcentrationLimitHighSpecified
        {
            get
            {
                return this._surrogateConcentrationLimitHighFieldSpecified;
            }
            set
            {
                this._surrogateConcentrationLimitHighFieldSpecified = value;
            }
        }

        public double SurrogateConcentrationLimitLow
        {
            get
            {
                return this._surrogateConcentrationLimitLowField;
            }
            set
            {
                this._surrogateConcentrationLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SurrogateConcentrationLimitLowSpecified
        {
            get
            {
                return this._surrogateConcentrationLimitLowFieldSpecified;
            }
            set
            {
                this._surrogateConcentrationLimitLowFieldSpecified = value;
            }
        }

        public double SurrogatePercentRecoveryMaximum
        {
            get
            {
                return this._surrogatePercentRecoveryMaximumField;
            }
            set
            {
                this._surrogatePercentRecoveryMaximumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SurrogatePercentRecoveryMaximumSpecified
        {
            get
            {
                return this._surrogatePercentRecoveryMaximumFieldSpecified;
            }
            set
            {
                this._surrogatePercentRecoveryMaximumFieldSpecified = value;
            }
        }

        public double SurrogatePercentRecoveryMinimum
        {
            get
            {
                return this._surrogatePercentRecoveryMinimumField;
            }
            set
            {
                this._surrogatePercentRecoveryMinimumField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SurrogatePercentRecoveryMinimumSpecified
        {
            get
            {
                return this._surrogatePercentRecoveryMinimumFieldSpecified;
            }
            set
            {
                this._surrogatePercentRecoveryMinimumFieldSpecified = value;
            }
        }

        public string SymmetryCalculationType
        {
            get
            {
                return this._symmetryCalculationTypeField;
            }
            set
            {
                this._symmetryCalculationTypeField = value;
            }
        }

        public double SymmetryLimitHigh
        {
            get
            {
                return this._symmetryLimitHighField;
            }
            set
            {
                this._symmetryLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SymmetryLimitHighSpecified
        {
            get
            {
                return this._symmetryLimitHighFieldSpecified;
            }
            set
            {
                this._symmetryLimitHighFieldSpecified = value;
            }
        }

        public double SymmetryLimitLow
        {
            get
            {
                return this._symmetryLimitLowField;
            }
            set
            {
                this._symmetryLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SymmetryLimitLowSpecified
        {
            get
            {
                return this._symmetryLimitLowFieldSpecified;
            }
            set
            {
                this._symmetryLimitLowFieldSpecified = value;
            }
        }

        public string TargetCompoundIdStatus
        {
            get
            {
                return this._targetCompoundIdStatusField;
            }
            set
            {
                this._targetCompoundIdStatusField = value;
            }
        }

        public int ThresholdNumberOfPeaks
        {
            get
            {
                return this._thresholdNumberOfPeaksField;
            }
            set
            {
                this._thresholdNumberOfPeaksField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ThresholdNumberOfPeaksSpecified
        {
            get
            {
                return this._thresholdNumberOfPeaksFieldSpecified;
            }
            set
            {
                this._thresholdNumberOfPeaksFieldSpecified = value;
            }
        }

        public bool TimeReferenceFlag
        {
            get
            {
                return this._timeReferenceFlagField;
            }
            set
            {
                this._timeReferenceFlagField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeReferenceFlagSpecified
        {
            get
            {
                return this._timeReferenceFlagFieldSpecified;
            }
            set
            {
                this._timeReferenceFlagFieldSpecified = value;
            }
        }

        public int TimeSegment
        {
            get
            {
                return this._timeSegmentField;
            }
            set
            {
                this._timeSegmentField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeSegmentSpecified
        {
            get
            {
                return this._timeSegmentFieldSpecified;
            }
            set
            {
                this._timeSegmentFieldSpecified = value;
            }
        }

        public string Transition
        {
            get
            {
                return this._transitionField;
            }
            set
            {
                this._transitionField = value;
            }
        }

        public string TriggeredTransitions
        {
            get
            {
                return this._triggeredTransitionsField;
            }
            set
            {
                this._triggeredTransitionsField = value;
            }
        }

        public string UncertaintyRelativeOrAbsolute
        {
            get
            {
                return this._uncertaintyRelativeOrAbsoluteField;
            }
            set
            {
                this._uncertaintyRelativeOrAbsoluteField = value;
            }
        }

        public string UserAnnotation
        {
            get
            {
                return this._userAnnotationField;
            }
            set
            {
                this._userAnnotationField = value;
            }
        }

        public double UserCustomCalculation
        {
            get
            {
                return this._userCustomCalculationField;
            }
            set
            {
                this._userCustomCalculationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculationSpecified
        {
            get
            {
                return this._userCustomCalculationFieldSpecified;
            }
            set
            {
                this._userCustomCalculationFieldSpecified = value;
            }
        }

        public double UserCustomCalculationLimitHigh
        {
            get
            {
                return this._userCustomCalculationLimitHighField;
            }
            set
            {
                this._userCustomCalculationLimitHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculationLimitHighSpecified
        {
            get
            {
                return this._userCustomCalculationLimitHighFieldSpecified;
            }
            set
            {
                this._userCustomCalculationLimitHighFieldSpecified = value;
            }
        }

        public double UserCustomCalculationLimitLow
        {
            get
            {
                return this._userCustomCalculationLimitLowField;
            }
            set
            {
                this._userCustomCalculationLimitLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserCustomCalculationLimitLowSpecified
        {
            get
            {
                return this._userCustomCalculationLimitLowFieldSpecified;
            }
            set
            {
                this._userCustomCalculationLimitLowFieldSpecified = value;
            }
        }

        public string UserDefined
        {
            get
            {
                return this._userDefinedField;
            }
            set
            {
                this._userDefinedField = value;
            }
        }

        public string UserDefined1
        {
            get
            {
                return this._userDefined1Field;
            }
            set
            {
                this._userDefined1Field = value;
            }
        }

        public string UserDefined2
        {
            get
            {
                return this._userDefined2Field;
            }
            set
            {
                this._userDefined2Field = value;
            }
        }

        public string UserDefined3
        {
            get
            {
                return this._userDefined3Field;
            }
            set
            {
                this._userDefined3Field = value;
            }
        }

        public string UserDefined4
        {
            get
            {
                return this._userDefined4Field;
            }
            set
            {
                this._userDefined4Field = value;
            }
        }

        public string UserDefined5
        {
            get
            {
                return this._userDefined5Field;
            }
            set
            {
                this._userDefined5Field = value;
            }
        }

        public string UserDefined6
        {
            get
            {
                return this._userDefined6Field;
            }
            set
            {
                this._userDefined6Field = value;
            }
        }

        public string UserDefined7
        {
            get
            {
                return this._userDefined7Field;
            }
            set
            {
                this._userDefined7Field = value;
            }
        }

        public string UserDefined8
        {
            get
            {
                return this._userDefined8Field;
            }
            set
            {
                this._userDefined8Field = value;
            }
        }

        public string UserDefined9
        {
            get
            {
                return this._userDefined9Field;
            }
            set
            {
                this._userDefined9Field = value;
            }
        }

        public short UserDefinedTargetCompoundId
        {
            get
            {
                return this._userDefinedTargetCompoundIdField;
            }
            set
            {
                this._userDefinedTargetCompoundIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UserDefinedTargetCompoundIdSpecified
        {
            get
            {
                return this._userDefinedTargetCompoundIdFieldSpecified;
            }
            set
            {
                this._userDefinedTargetCompoundIdFieldSpecified = value;
            }
        }

        public double WavelengthExtractionRangeHigh
        {
            get
            {
                return this._wavelengthExtractionRangeHighField;
            }
            set
            {
                this._wavelengthExtractionRangeHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WavelengthExtractionRangeHighSpecified
        {
            get
            {
                return this._wavelengthExtractionRangeHighFieldSpecified;
            }
            set
            {
                this._wavelengthExtractionRangeHighFieldSpecified = value;
            }
        }

        public double WavelengthExtractionRangeLow
        {
            get
            {
                return this._wavelengthExtractionRangeLowField;
            }
            set
            {
                this._wavelengthExtractionRangeLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WavelengthExtractionRangeLowSpecified
        {
            get
            {
                return this._wavelengthExtractionRangeLowFieldSpecified;
            }
            set
            {
                this._wavelengthExtractionRangeLowFieldSpecified = value;
            }
        }

        public double WavelengthReferenceRangeHigh
        {
            get
            {
                return this._wavelengthReferenceRangeHighField;
            }
            set
            {
                this._wavelengthReferenceRangeHighField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WavelengthReferenceRangeHighSpecified
        {
            get
            {
                return this._wavelengthReferenceRangeHighFieldSpecified;
            }
            set
            {
                this._wavelengthReferenceRangeHighFieldSpecified = value;
            }
        }

        public double WavelengthReferenceRangeLow
        {
            get
            {
                return this._wavelengthReferenceRangeLowField;
            }
            set
            {
                this._wavelengthReferenceRangeLowField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WavelengthReferenceRangeLowSpecified
        {
            get
            {
                return this._wavelengthReferenceRangeLowFieldSpecified;
            }
            set
            {
                this._wavelengthReferenceRangeLowFieldSpecified = value;
            }
        }
    }
}
