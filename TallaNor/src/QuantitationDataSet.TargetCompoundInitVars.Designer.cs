#pragma warning disable 1591

namespace TallaNor {
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("QuantitationDataSet")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class QuantitationDataSet : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class TargetCompoundDataTable : global::System.Data.TypedTableBase<TargetCompoundRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            internal void InitVars() {
                this.columnBatchID = base.Columns["BatchID"];
                this.columnSampleID = base.Columns["SampleID"];
                this.columnCompoundID = base.Columns["CompoundID"];
                this.columnAccuracyLimitMultiplierLOQ = base.Columns["AccuracyLimitMultiplierLOQ"];
                this.columnAccuracyMaximumPercentDeviation = base.Columns["AccuracyMaximumPercentDeviation"];
                this.columnAgilentID = base.Columns["AgilentID"];
                this.columnAlternativePeakCriteria = base.Columns["AlternativePeakCriteria"];
                this.columnAlternativePeakID = base.Columns["AlternativePeakID"];
                this.columnAreaCorrectionFactor = base.Columns["AreaCorrectionFactor"];
                this.columnAreaCorrectionSelectedMZ = base.Columns["AreaCorrectionSelectedMZ"];
                this.columnAreaCorrectionMZ = base.Columns["AreaCorrectionMZ"];
                this.columnAverageRelativeRetentionTime = base.Columns["AverageRelativeRetentionTime"];
                this.columnAverageResponseFactor = base.Columns["AverageResponseFactor"];
                this.columnAverageResponseFactorRSD = base.Columns["AverageResponseFactorRSD"];
                this.columnBlankResponseOffset = base.Columns["BlankResponseOffset"];
                this.columnCalibrationRangeFilter = base.Columns["CalibrationRangeFilter"];
                this.columnCalibrationReferenceCompoundID = base.Columns["CalibrationReferenceCompoundID"];
                this.columnCapacityFactorLimit = base.Columns["CapacityFactorLimit"];
                this.columnCASNumber = base.Columns["CASNumber"];
                this.columnCCISTDResponseRatioLimitHigh = base.Columns["CCISTDResponseRatioLimitHigh"];
                this.columnCCISTDResponseRatioLimitLow = base.Columns["CCISTDResponseRatioLimitLow"];
                this.columnCCResponseRatioLimitHigh = base.Columns["CCResponseRatioLimitHigh"];
                this.columnCCResponseRatioLimitLow = base.Columns["CCResponseRatioLimitLow"];
                this.columnCellAcceleratorVoltage = base.Columns["CellAcceleratorVoltage"];
                this.columnCoelutionScoreLimit = base.Columns["CoelutionScoreLimit"];
                this.columnCollisionEnergy = base.Columns["CollisionEnergy"];
                this.columnCollisionEnergyDelta = base.Columns["CollisionEnergyDelta"];
                this.columnColumnVoidTime = base.Columns["ColumnVoidTime"];
                this.columnCompoundApproved = base.Columns["CompoundApproved"];
                this.columnCompoundGroup = base.Columns["CompoundGroup"];
                this.columnCompoundMath = base.Columns["CompoundMath"];
                this.columnCompoundName = base.Columns["CompoundName"];
                this.columnCompoundType = base.Columns["CompoundType"];
                this.columnConcentrationUnits = base.Columns["ConcentrationUnits"];
                this.columnCurveFit = base.Columns["CurveFit"];
                this.columnCurveFitFormula = base.Columns["CurveFitFormula"];
                this.columnCurveFitLimitHigh = base.Columns["CurveFitLimitHigh"];
                this.columnCurveFitLimitLow = base.Columns["CurveFitLimitLow"];
                this.columnCurveFitMinimumR = base.Columns["CurveFitMinimumR"];
                this.columnCurveFitMinimumR2 = base.Columns["CurveFitMinimumR2"];
                this.columnCurveFitOrigin = base.Columns["CurveFitOrigin"];
                this.columnCurveFitR = base.Columns["CurveFitR"];
                this.columnCurveFitR2 = base.Columns["CurveFitR2"];
                this.columnCurveFitStatus = base.Columns["CurveFitStatus"];
                this.columnCurveFitWeight = base.Columns["CurveFitWeight"];
                this.columnDilutionHighestConcentration = base.Columns["DilutionHighestConcentration"];
                this.columnDilutionPattern = base.Columns["DilutionPattern"];
                this.columnDynamicTargetCompoundID = base.Columns["DynamicTargetCompoundID"];
                this.columnDynamicTargetRank = base.Columns["DynamicTargetRank"];
                this.columnExpectedConcentration = base.Columns["ExpectedConcentration"];
                this.columnFragmentorVoltage = base.Columns["FragmentorVoltage"];
                this.columnFragmentorVoltageDelta = base.Columns["FragmentorVoltageDelta"];
                this.columnFullWidthHalfMaximumLimitHigh = base.Columns["FullWidthHalfMaximumLimitHigh"];
                this.columnFullWidthHalfMaximumLimitLow = base.Columns["FullWidthHalfMaximumLimitLow"];
                this.columnGraphicPeakChromatogram = base.Columns["GraphicPeakChromatogram"];
                this.columnGraphicPeakQualifiers = base.Columns["GraphicPeakQualifiers"];
                this.columnGraphicPeakSpectrum = base.Columns["GraphicPeakSpectrum"];
                this.columnGraphicTargetCompoundCalibration = base.Columns["GraphicTargetCompoundCalibration"];
                this.columnID = base.Columns["ID"];
                this.columnIntegrationParameters = base.Columns["IntegrationParameters"];
                this.columnIntegrationParametersModified = base.Columns["IntegrationParametersModified"];
                this.columnIntegrator = base.Columns["Integrator"];
                this.columnIonPolarity = base.Columns["IonPolarity"];
                this.columnIonSource = base.Columns["IonSource"];
                this.columnISTDCompoundID = base.Columns["ISTDCompoundID"];
                this.columnISTDConcentration = base.Columns["ISTDConcentration"];
                this.columnISTDFlag = base.Columns["ISTDFlag"];
                this.columnISTDResponseLimitHigh = base.Columns["ISTDResponseLimitHigh"];
                this.columnISTDResponseLimitLow = base.Columns["ISTDResponseLimitLow"];
                this.columnISTDResponseMaximumPercentDeviation = base.Columns["ISTDResponseMaximumPercentDeviation"];
                this.columnISTDResponseMinimumPercentDeviation = base.Columns["ISTDResponseMinimumPercentDeviation"];
                this.columnKEGGID = base.Columns["KEGGID"];
                this.columnLeftRetentionTimeDelta = base.Columns["LeftRetentionTimeDelta"];
                this.columnLibraryMatchScore = base.Columns["LibraryMatchScore"];
                this.columnLibraryMatchScoreMinimum = base.Columns["LibraryMatchScoreMinimum"];
                this.columnLibraryRetentionIndex = base.Columns["LibraryRetentionIndex"];
                this.columnLibraryRetentionTime = base.Columns["LibraryRetentionTime"];
                this.columnLimitOfDetection = base.Columns["LimitOfDetection"];
                this.columnLimitOfQuantitation = base.Columns["LimitOfQuantitation"];
                this.columnLinearResponseRangeMax = base.Columns["LinearResponseRangeMax"];
                this.columnLinearResponseRangeMin = base.Columns["LinearResponseRangeMin"];
                this.columnMassAccuracyLimit = base.Columns["MassAccuracyLimit"];
                this.columnMassMatchScoreMinimum = base.Columns["MassMatchScoreMinimum"];
                this.columnMatrixAConcentrationLimitHigh = base.Columns["MatrixAConcentrationLimitHigh"];
                this.columnMatrixAConcentrationLimitLow = base.Columns["MatrixAConcentrationLimitLow"];
                this.columnMatrixBConcentrationLimitHigh = base.Columns["MatrixBConcentrationLimitHigh"];
                this.columnMatrixBConcentrationLimitLow = base.Columns["MatrixBConcentrationLimitLow"];
                this.columnMatrixSpikeBConcentration = base.Columns["MatrixSpikeBConcentration"];
                this.columnMatrixSpikeBPercentRecoveryMaximum = base.Columns["MatrixSpikeBPercentRecoveryMaximum"];
                this.columnMatrixSpikeBPercentRecoveryMinimum = base.Columns["MatrixSpikeBPercentRecoveryMinimum"];
                this.columnMatrixSpikeConcentration = base.Columns["MatrixSpikeConcentration"];
                this.columnMatrixSpikeMaximumPercentDeviation = base.Columns["MatrixSpikeMaximumPercentDeviation"];
                this.columnMatrixSpikeBMaximumPercentDeviation = base.Columns["MatrixSpikeBMaximumPercentDeviation"];
                this.columnMatrixSpikePercentRecoveryMaximum = base.Columns["MatrixSpikePercentRecoveryMaximum"];
                this.columnMatrixSpikePercentRecoveryMinimum = base.Columns["MatrixSpikePercentRecoveryMinimum"];
                this.columnMatrixTypeOverride = base.Columns["MatrixTypeOverride"];
                this.columnMaximumAverageResponseFactorRSD = base.Columns["MaximumAverageResponseFactorRSD"];
                this.columnMaximumBlankConcentration = base.Columns["MaximumBlankConcentration"];
                this.columnMaximumBlankResponse = base.Columns["MaximumBlankResponse"];
                this.columnMaximumCCResponseFactorDeviation = base.Columns["MaximumCCResponseFactorDeviation"];
                this.columnMaximumNumberOfHits = base.Columns["MaximumNumberOfHits"];
                this.columnMaximumPercentResidual = base.Columns["MaximumPercentResidual"];
                this.columnMethodDetectionLimit = base.Columns["MethodDetectionLimit"];
                this.columnMinimumAverageResponseFactor = base.Columns["MinimumAverageResponseFactor"];
                this.columnMinimumCCRelativeResponseFactor = base.Columns["MinimumCCRelativeResponseFactor"];
                this.columnMinimumPercentPurity = base.Columns["MinimumPercentPurity"];
                this.columnMinimuChannelToNoiseRatio = base.Columns["MinimuChannelToNoiseRatio"];
                this.columnMolecularFormula = base.Columns["MolecularFormula"];
                this.columnMultiplier = base.Columns["Multiplier"];
                this.columnMZ = base.Columns["MZ"];
                this.columnMZAdditional = base.Columns["MZAdditional"];
                this.columnMZExtractionWindowFilterLeft = base.Columns["MZExtractionWindowFilterLeft"];
                this.columnMZExtractionWindowFilterRight = base.Columns["MZExtractionWindowFilterRight"];
                this.columnMZExtractionWindowUnits = base.Columns["MZExtractionWindowUnits"];
                this.columnMZScanRangeHigh = base.Columns["MZScanRangeHigh"];
                this.columnMZScanRangeLow = base.Columns["MZScanRangeLow"];
                this.columnNeutralLossGain = base.Columns["NeutralLossGain"];
                this.columnNoiseAlgorithmType = base.Columns["NoiseAlgorithmType"];
                this.columnNoiseOfRawSignal = base.Columns["NoiseOfRawSignal"];
                this.columnNoiseReference = base.Columns["NoiseReference"];
                this.columnNoiseRegions = base.Columns["NoiseRegions"];
                this.columnNoiseStandardDeviationMultiplier = base.Columns["NoiseStandardDeviationMultiplier"];
                this.columnNonReferenceWindowOverride = base.Columns["NonReferenceWindowOverride"];
                this.columnNumberOfVerifiedIonsLimit = base.Columns["NumberOfVerifiedIonsLimit"];
                this.columnOutlierAlternativePeak = base.Columns["OutlierAlternativePeak"];
                this.columnOutlierAverageResponseFactor = base.Columns["OutlierAverageResponseFactor"];
                this.columnOutlierAverageResponseFactorRSD = base.Columns["OutlierAverageResponseFactorRSD"];
                this.columnOutlierBlankResponseOutsideLimit = base.Columns["OutlierBlankResponseOutsideLimit"];
                this.columnOutlierCCAverageResponseFactor = base.Columns["OutlierCCAverageResponseFactor"];
                this.columnOutlierCCRelativeResponseFactor = base.Columns["OutlierCCRelativeResponseFactor"];
                this.columnOutlierCurveFitR = base.Columns["OutlierCurveFitR"];
                this.columnOutlierCustomCalculation = base.Columns["OutlierCustomCalculation"];
                this.columnOutlierMethodDetectionLimit = base.Columns["OutlierMethodDetectionLimit"];
                this.columnOutlierMinimumCurveFitR2 = base.Columns["OutlierMinimumCurveFitR2"];
                this.columnOutliepeakNotFound = base.Columns["OutliepeakNotFound"];
                this.columnOutlierRelativeResponseFactor = base.Columns["OutlierRelativeResponseFactor"];
                this.columnOutlierRelativeStandardError = base.Columns["OutlierRelativeStandardError"];
                this.columnOutlierResponseCheckBelowLimit = base.Columns["OutlierResponseCheckBelowLimit"];
                this.columnOutlierResponseFactor = base.Columns["OutlierResponseFactor"];
                this.columnPeakFilterThreshold = base.Columns["PeakFilterThreshold"];
                this.columnPeakFilterThresholdValue = base.Columns["PeakFilterThresholdValue"];
                this.columnPeakSelectionCriterion = base.Columns["PeakSelectionCriterion"];
                this.columnPlatesCalculationType = base.Columns["PlatesCalculationType"];
                this.columnPlatesLimit = base.Columns["PlatesLimit"];
                this.columnPrimaryHitPeakID = base.Columns["PrimaryHitPeakID"];
                this.columnQCLCSMaximumRecoveryA = base.Columns["QCLCSMaximumRecoveryA"];
                this.columnQCLCSMaximumRecoveryB = base.Columns["QCLCSMaximumRecoveryB"];
                this.columnQCLCSMinimumRecoveryA = base.Columns["QCLCSMinimumRecoveryA"];
                this.columnQCLCSMinimumRecoveryB = base.Columns["QCLCSMinimumRecoveryB"];
                this.columnQCMaximumDeviation = base.Columns["QCMaximumDeviation"];
                this.columnQCMaximumPercentRSD = base.Columns["QCMaximumPercentRSD"];
                this.columnQualifierRatioMethod = base.Columns["QualifierRatioMethod"];
                this.columnQuantitateByHeight = base.Columns["QuantitateByHeight"];
                this.columnQuantitationMessage = base.Columns["QuantitationMessage"];
                this.columnQValueMinimum = base.Columns["QValueMinimum"];
                this.columnReferenceMSPathName = base.Columns["ReferenceMSPathName"];
                this.columnReferenceWindowOverride = base.Columns["ReferenceWindowOverride"];
                this.columnRelativeISTDMultiplier = base.Columns["RelativeISTDMultiplier"];
                this.columnRelativeResponseFactorMaximumPercentDeviation = base.Columns["RelativeResponseFactorMaximumPercentDeviation"];
                this.columnRelativeRetentionTimeMaximumPercentDeviation = base.Columns["RelativeRetentionTimeMaximumPercentDeviation"];
                this.columnRelativeStandardError = base.Columns["RelativeStandardError"];
                this.columnRelativeStandardErrorMaximum = base.Columns["RelativeStandardErrorMaximum"];
                this.columnResolutionCalculationType = base.Columns["ResolutionCalculationType"];
                this.columnResolutionLimit = base.Columns["ResolutionLimit"];
                this.columnResponseCheckMinimum = base.Columns["ResponseCheckMinimum"];
                this.columnResponseFactorMaximumPercentDeviation = base.Columns["ResponseFactorMaximumPercentDeviation"];
                this.columnRetentionIndex = base.Columns["RetentionIndex"];
                this.columnRetentionTime = base.Columns["RetentionTime"];
                this.columnRetentionTimeDeltaUnits = base.Columns["RetentionTimeDeltaUnits"];
                this.columnRetentionTimeWindow = base.Columns["RetentionTimeWindow"];
                this.columnRetentionTimeWindowCC = base.Columns["RetentionTimeWindowCC"];
                this.columnRetentionTimeWindowUnits = base.Columns["RetentionTimeWindowUnits"];
                this.columnRightRetentionTimeDelta = base.Columns["RightRetentionTimeDelta"];
                this.columnRxUnlabeledIsotopicDilution = base.Columns["RxUnlabeledIsotopicDilution"];
                this.columnRyLabeledIsotopicDilution = base.Columns["RyLabeledIsotopicDilution"];
                this.columnSampleAmountLimitHigh = base.Columns["SampleAmountLimitHigh"];
                this.columnSampleAmountLimitLow = base.Columns["SampleAmountLimitLow"];
                this.columnSampleMaximumPercentRSD = base.Columns["SampleMaximumPercentRSD"];
                this.columnScanType = base.Columns["ScanType"];
                this.columnSelectedMZ = base.Columns["SelectedMZ"];
                this.columnSignalInstance = base.Columns["SignalInstance"];
                this.columnSignalName = base.Columns["SignalName"];
                this.columnSignalRetentionTimeOffset = base.Columns["SignalRetentionTimeOffset"];
                this.columnSignalToNoiseMultiplier = base.Columns["SignalToNoiseMultiplier"];
                this.columnSignalType = base.Columns["SignalType"];
                this.columnSmoothing = base.Columns["Smoothing"];
                this.columnSmoothingFunctionWidth = base.Columns["SmoothingFunctionWidth"];
                this.columnSmoothingGaussianWidth = base.Columns["SmoothingGaussianWidth"];
                this.columnSpecies = base.Columns["Species"];
                this.columnSpectrumBaselineThreshold = base.Columns["SpectrumBaselineThreshold"];
                this.columnSpectrumExtractionOverride = base.Columns["SpectrumExtractionOverride"];
                this.columnSpectrumScanInclusion = base.Columns["SpectrumScanInclusion"];
                this.columnSpectrumPeakHeightPercentThreshold = base.Columns["SpectrumPeakHeightPercentThreshold"];
                this.columnSpectrumPercentSaturationThreshold = base.Columns["SpectrumPercentSaturationThreshold"];
                this.columnSpectruquantifiequalificationOnly = base.Columns["SpectruquantifiequalificationOnly"];
                this.columnSublist = base.Columns["Sublist"];
                this.columnSurrogateConcentration = base.Columns["SurrogateConcentration"];
                this.columnSurrogateConcentrationLimitHigh = base.Columns["SurrogateConcentrationLimitHigh"];
                this.columnSurrogateConcentrationLimitLow = base.Columns["SurrogateConcentrationLimitLow"];
                this.columnSurrogatePercentRecoveryMaximum = base.Columns["SurrogatePercentRecoveryMaximum"];
                this.columnSurrogatePercentRecoveryMinimum = base.Columns["SurrogatePercentRecoveryMinimum"];
                this.columnSymmetryCalculationType = base.Columns["SymmetryCalculationType"];
                this.columnSymmetryLimitHigh = base.Columns["SymmetryLimitHigh"];
                this.columnSymmetryLimitLow = base.Columns["SymmetryLimitLow"];
                this.columnTargetCompoundIDStatus = base.Columns["TargetCompoundIDStatus"];
                this.columnThresholdNumberOfPeaks = base.Columns["ThresholdNumberOfPeaks"];
                this.columnTimeReferenceFlag = base.Columns["TimeReferenceFlag"];
                this.columnTimeSegment = base.Columns["TimeSegment"];
                this.columnTransition = base.Columns["Transition"];
                this.columnTriggeredTransitions = base.Columns["TriggeredTransitions"];
                this.columnUncertaintyRelativeOrAbsolute = base.Columns["UncertaintyRelativeOrAbsolute"];
                this.columnUserAnnotation = base.Columns["UserAnnotation"];
                this.columnUserCustomCalculation = base.Columns["UserCustomCalculation"];
                this.columnUserCustomCalculationLimitHigh = base.Columns["UserCustomCalculationLimitHigh"];
                this.columnUserCustomCalculationLimitLow = base.Columns["UserCustomCalculationLimitLow"];
                this.columnUserDefined = base.Columns["UserDefined"];
                this.columnUserDefined1 = base.Columns["UserDefined1"];
                this.columnUserDefined2 = base.Columns["UserDefined2"];
                this.columnUserDefined3 = base.Columns["UserDefined3"];
                this.columnUserDefined4 = base.Columns["UserDefined4"];
                this.columnUserDefined5 = base.Columns["UserDefined5"];
                this.columnUserDefined6 = base.Columns["UserDefined6"];
                this.columnUserDefined7 = base.Columns["UserDefined7"];
                this.columnUserDefined8 = base.Columns["UserDefined8"];
                this.columnUserDefined9 = base.Columns["UserDefined9"];
                this.columnUserDefinedTargetCompoundID = base.Columns["UserDefinedTargetCompoundID"];
                this.columnWavelengthExtractionRangeHigh = base.Columns["WavelengthExtractionRangeHigh"];
                this.columnWavelengthExtractionRangeLow = base.Columns["WavelengthExtractionRangeLow"];
                this.columnWavelengthReferenceRangeHigh = base.Columns["WavelengthReferenceRangeHigh"];
                this.columnWavelengthReferenceRangeLow = base.Columns["WavelengthReferenceRangeLow"];
            }
        }
    }
}

#pragma warning restore 1591
