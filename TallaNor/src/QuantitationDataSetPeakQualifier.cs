namespace TallaNor;

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="Quantitation")]
public class QuantitationDataSetPeakQualifier {
    
    private short _batchIdField;
    
    private short _sampleIdField;
    
    private short _compoundIdField;

    private short _peakIdField;

    private short _qualifierIdField;

    private double _areaField;
    
    private bool _areaFieldSpecified;
    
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
    
    private double _coelutionScoreField;
    
    private bool _coelutionScoreFieldSpecified;
    
    private double _fullWidthHalfMaximumField;
    
    private bool _fullWidthHalfMaximumFieldSpecified;
    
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
    
    private bool _manuallyIntegratedField;
    
    private double _massAccuracyField;
    
    private bool _massAccuracyFieldSpecified;
    
    private double _mzField;
    
    private bool _mzFieldSpecified;
    
    private double _noiseField;
    
    private bool _noiseFieldSpecified;
    
    private string _noiseRegionsField;
    
    private string _outliequalificationCoelutionScoreField;
    
    private string _outliequalificationFullWidthHalfMaximumField;
    
    private string _outliequalificationIntegrationQualityMetricField;
    
    private string _outliequalificationMassAccuracyField;
    
    private string _outliequalificationOutOfLimitsField;
    
    private string _outliequalificationResolutionFrontField;
    
    private string _outliequalificationResolutionRearField;
    
    private string _outliequalificationSignalToNoiseRatioField;
    
    private string _outliequalificationSymmetryField;
    
    private string _outlierSaturationRecoveryField;
    
    private double _qualifierResponseRatioField;
    
    private bool _qualifierResponseRatioFieldSpecified;
    
    private double _qualifierResponseRatioOriginalField;
    
    private bool _qualifierResponseRatioOriginalFieldSpecified;
    
    private double _resolutionFrontField;
    
    private bool _resolutionFrontFieldSpecified;
    
    private double _resolutionRearField;
    
    private bool _resolutionRearFieldSpecified;
    
    private double _retentionTimeField;
    
    private bool _retentionTimeFieldSpecified;
    
    private double _retentionTimeOriginalField;
    
    private bool _retentionTimeOriginalFieldSpecified;
    
    private double _saturationRecoveryRatioField;
    
    private bool _saturationRecoveryRatioFieldSpecified;
    
    private double _signalToNoiseRatioField;
    
    private bool _signalToNoiseRatioFieldSpecified;
    
    private double _symmetryField;
    
    private bool _symmetryFieldSpecified;
    
    private double _userCustomCalculationField;
    
    private bool _userCustomCalculationFieldSpecified;

    public QuantitationDataSetPeakQualifier() {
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

    public short QualifierId {
        get {
            return this._qualifierIdField;
        }
        set {
            this._qualifierIdField = value;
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
    
    public double CoelutionScore {
        get {
            return this._coelutionScoreField;
        }
        set {
            this._coelutionScoreField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CoelutionScoreSpecified {
        get {
            return this._coelutionScoreFieldSpecified;
        }
        set {
            this._coelutionScoreFieldSpecified = value;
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
    
    [System.ComponentModel.DefaultValueAttribute(false)]
    public bool ManuallyIntegrated {
        get {
            return this._manuallyIntegratedField;
        }
        set {
            this._manuallyIntegratedField = value;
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
    
    public string OutliequalificationCoelutionScore {
        get {
            return this._outliequalificationCoelutionScoreField;
        }
        set {
            this._outliequalificationCoelutionScoreField = value;
        }
    }
    
    public string OutliequalificationFullWidthHalfMaximum {
        get {
            return this._outliequalificationFullWidthHalfMaximumField;
        }
        set {
            this._outliequalificationFullWidthHalfMaximumField = value;
        }
    }
    
    public string OutliequalificationIntegrationQualityMetric {
        get {
            return this._outliequalificationIntegrationQualityMetricField;
        }
        set {
            this._outliequalificationIntegrationQualityMetricField = value;
        }
    }
    
    public string OutliequalificationMassAccuracy {
        get {
            return this._outliequalificationMassAccuracyField;
        }
        set {
            this._outliequalificationMassAccuracyField = value;
        }
    }
    
    public string OutliequalificationOutOfLimits {
        get {
            return this._outliequalificationOutOfLimitsField;
        }
        set {
            this._outliequalificationOutOfLimitsField = value;
        }
    }
    
    public string OutliequalificationResolutionFront {
        get {
            return this._outliequalificationResolutionFrontField;
        }
        set {
            this._outliequalificationResolutionFrontField = value;
        }
    }
    
    public string OutliequalificationResolutionRear {
        get {
            return this._outliequalificationResolutionRearField;
        }
        set {
            this._outliequalificationResolutionRearField = value;
        }
    }
    
    public string OutliequalificationSignalToNoiseRatio {
        get {
            return this._outliequalificationSignalToNoiseRatioField;
        }
        set {
            this._outliequalificationSignalToNoiseRatioField = value;
        }
    }
    
    public string OutliequalificationSymmetry {
        get {
            return this._outliequalificationSymmetryField;
        }
        set {
            this._outliequalificationSymmetryField = value;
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

    public double QualifierResponseRatio {
        get {
            return this._qualifierResponseRatioField;
        }
        set {
            this._qualifierResponseRatioField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool QualifierResponseRatioSpecified {
        get {
            return this._qualifierResponseRatioFieldSpecified;
        }
        set {
            this._qualifierResponseRatioFieldSpecified = value;
        }
    }
    
    public double QualifierResponseRatioOriginal {
        get {
            return this._qualifierResponseRatioOriginalField;
        }
        set {
            this._qualifierResponseRatioOriginalField = value;
        }
    }
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool QualifierResponseRatioOriginalSpecified {
        get {
            return this._qualifierResponseRatioOriginalFieldSpecified;
        }
        set {
            this._qualifierResponseRatioOriginalFieldSpecified = value;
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
}
