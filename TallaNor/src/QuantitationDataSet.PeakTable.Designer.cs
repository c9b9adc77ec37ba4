namespace TallaNor {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class QuantitationDataSet : global::System.Data.DataSet {



        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class PeakDataTable : global::System.Data.TypedTableBase<PeakRow> {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            private void InitClass() {
                this.columnBatchID = new global::System.Data.DataColumn("BatchID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBatchID);
                this.columnSampleID = new global::System.Data.DataColumn("SampleID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleID);
                this.columnCompoundID = new global::System.Data.DataColumn("CompoundID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCompoundID);
                this.columnPeakID = new global::System.Data.DataColumn("PeakID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPeakID);
                this.columnAccuracy = new global::System.Data.DataColumn("Accuracy", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAccuracy);
                this.columnAlternativePeakRTDiff = new global::System.Data.DataColumn("AlternativePeakRTDiff", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAlternativePeakRTDiff);
                this.columnAlternativeTargetHit = new global::System.Data.DataColumn("AlternativeTargetHit", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAlternativeTargetHit);
                this.columnArea = new global::System.Data.DataColumn("Area", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnArea);
                this.columnAreaCorrectionResponse = new global::System.Data.DataColumn("AreaCorrectionResponse", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAreaCorrectionResponse);
                this.columnBaselineDraw = new global::System.Data.DataColumn("BaselineDraw", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaselineDraw);
                this.columnBaselineEnd = new global::System.Data.DataColumn("BaselineEnd", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaselineEnd);
                this.columnBaselineEndOriginal = new global::System.Data.DataColumn("BaselineEndOriginal", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaselineEndOriginal);
                this.columnBaselineStandardDeviation = new global::System.Data.DataColumn("BaselineStandardDeviation", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaselineStandardDeviation);
                this.columnBaselineStart = new global::System.Data.DataColumn("BaselineStart", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaselineStart);
                this.columnBaselineStartOriginal = new global::System.Data.DataColumn("BaselineStartOriginal", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBaselineStartOriginal);
                this.columnCalculatedConcentration = new global::System.Data.DataColumn("CalculatedConcentration", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCalculatedConcentration);
                this.columnCapacityFactor = new global::System.Data.DataColumn("CapacityFactor", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCapacityFactor);
                this.columnCCISTDResponseRatio = new global::System.Data.DataColumn("CCISTDResponseRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCCISTDResponseRatio);
                this.columnCCResponseRatio = new global::System.Data.DataColumn("CCResponseRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCCResponseRatio);
                this.columnEstimatedConcentration = new global::System.Data.DataColumn("EstimatedConcentration", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEstimatedConcentration);
                this.columnFinalConcentration = new global::System.Data.DataColumn("FinalConcentration", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFinalConcentration);
                this.columnFullWidthHalfMaximum = new global::System.Data.DataColumn("FullWidthHalfMaximum", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFullWidthHalfMaximum);
                this.columnGroupNumber = new global::System.Data.DataColumn("GroupNumber", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnGroupNumber);
                this.columnHeight = new global::System.Data.DataColumn("Height", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHeight);
                this.columnIntegrationEndTime = new global::System.Data.DataColumn("IntegrationEndTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntegrationEndTime);
                this.columnIntegrationEndTimeOriginal = new global::System.Data.DataColumn("IntegrationEndTimeOriginal", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntegrationEndTimeOriginal);
                this.columnIntegrationMetricQualityFlags = new global::System.Data.DataColumn("IntegrationMetricQualityFlags", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntegrationMetricQualityFlags);
                this.columnIntegrationQualityMetric = new global::System.Data.DataColumn("IntegrationQualityMetric", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntegrationQualityMetric);
                this.columnIntegrationStartTime = new global::System.Data.DataColumn("IntegrationStartTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntegrationStartTime);
                this.columnIntegrationStartTimeOriginal = new global::System.Data.DataColumn("IntegrationStartTimeOriginal", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIntegrationStartTimeOriginal);
                this.columnISTDConcentrationRatio = new global::System.Data.DataColumn("ISTDConcentrationRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnISTDConcentrationRatio);
                this.columnISTDResponsePercentDeviation = new global::System.Data.DataColumn("ISTDResponsePercentDeviation", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnISTDResponsePercentDeviation);
                this.columnISTDResponseRatio = new global::System.Data.DataColumn("ISTDResponseRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnISTDResponseRatio);
                this.columnManuallyIntegrated = new global::System.Data.DataColumn("ManuallyIntegrated", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnManuallyIntegrated);
                this.columnMassAbundanceScore = new global::System.Data.DataColumn("MassAbundanceScore", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMassAbundanceScore);
                this.columnMassAccuracy = new global::System.Data.DataColumn("MassAccuracy", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMassAccuracy);
                this.columnMassAccuracyScore = new global::System.Data.DataColumn("MassAccuracyScore", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMassAccuracyScore);
                this.columnMassMatchScore = new global::System.Data.DataColumn("MassMatchScore", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMassMatchScore);
                this.columnMassSpacingScore = new global::System.Data.DataColumn("MassSpacingScore", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMassSpacingScore);
                this.columnMatrixSpikePercentDeviation = new global::System.Data.DataColumn("MatrixSpikePercentDeviation", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatrixSpikePercentDeviation);
                this.columnMatrixSpikePercentRecovery = new global::System.Data.DataColumn("MatrixSpikePercentRecovery", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatrixSpikePercentRecovery);
                this.columnMZ = new global::System.Data.DataColumn("MZ", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMZ);
                this.columnNoise = new global::System.Data.DataColumn("Noise", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNoise);
                this.columnNoiseRegions = new global::System.Data.DataColumn("NoiseRegions", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNoiseRegions);
                this.columnNumberOfVerifiedIons = new global::System.Data.DataColumn("NumberOfVerifiedIons", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNumberOfVerifiedIons);
                this.columnOutlierAccuracy = new global::System.Data.DataColumn("OutlierAccuracy", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierAccuracy);
                this.columnOutlierBelowLimitOfDetection = new global::System.Data.DataColumn("OutlierBelowLimitOfDetection", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierBelowLimitOfDetection);
                this.columnOutlierBelowLimitOfQuantitation = new global::System.Data.DataColumn("OutlierBelowLimitOfQuantitation", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierBelowLimitOfQuantitation);
                this.columnOutlierBlankConcentrationOutsideLimit = new global::System.Data.DataColumn("OutlierBlankConcentrationOutsideLimit", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierBlankConcentrationOutsideLimit);
                this.columnOutlierCapacityFactor = new global::System.Data.DataColumn("OutlierCapacityFactor", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierCapacityFactor);
                this.columnOutlierCCISTDResponseRatio = new global::System.Data.DataColumn("OutlierCCISTDResponseRatio", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierCCISTDResponseRatio);
                this.columnOutlierCCResponseRatio = new global::System.Data.DataColumn("OutlierCCResponseRatio", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierCCResponseRatio);
                this.columnOutlierCCRetentionTime = new global::System.Data.DataColumn("OutlierCCRetentionTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierCCRetentionTime);
                this.columnOutlierFullWidthHalfMaximum = new global::System.Data.DataColumn("OutlierFullWidthHalfMaximum", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierFullWidthHalfMaximum);
                this.columnOutlierIntegrationQualityMetric = new global::System.Data.DataColumn("OutlierIntegrationQualityMetric", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierIntegrationQualityMetric);
                this.columnOutlierISTDResponse = new global::System.Data.DataColumn("OutlierISTDResponse", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierISTDResponse);
                this.columnOutlierISTDResponsePercentDeviation = new global::System.Data.DataColumn("OutlierISTDResponsePercentDeviation", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierISTDResponsePercentDeviation);
                this.columnOutlierLibraryMatchScore = new global::System.Data.DataColumn("OutlierLibraryMatchScore", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierLibraryMatchScore);
                this.columnOutlierMassAccuracy = new global::System.Data.DataColumn("OutlierMassAccuracy", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierMassAccuracy);
                this.columnOutlierMassMatchScore = new global::System.Data.DataColumn("OutlierMassMatchScore", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierMassMatchScore);
                this.columnOutlierMatrixSpikeGroupRecovery = new global::System.Data.DataColumn("OutlierMatrixSpikeGroupRecovery", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierMatrixSpikeGroupRecovery);
                this.columnOutlierMatrixSpikeOutOfLimits = new global::System.Data.DataColumn("OutlierMatrixSpikeOutOfLimits", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierMatrixSpikeOutOfLimits);
                this.columnOutlierMatrixSpikeOutsidePercentDeviation = new global::System.Data.DataColumn("OutlierMatrixSpikeOutsidePercentDeviation", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierMatrixSpikeOutsidePercentDeviation);
                this.columnOutlierMatrixSpikePercentRecovery = new global::System.Data.DataColumn("OutlierMatrixSpikePercentRecovery", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierMatrixSpikePercentRecovery);
                this.columnOutlierNumberOfVerifiedIons = new global::System.Data.DataColumn("OutlierNumberOfVerifiedIons", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierNumberOfVerifiedIons);
                this.columnOutlierOutOfCalibrationRange = new global::System.Data.DataColumn("OutlierOutOfCalibrationRange", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierOutOfCalibrationRange);
                this.columnOutlierPlates = new global::System.Data.DataColumn("OutlierPlates", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierPlates);
                this.columnOutlierPurity = new global::System.Data.DataColumn("OutlierPurity", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierPurity);
                this.columnOutlierQCLCSRecoveryOutOfLimits = new global::System.Data.DataColumn("OutlierQCLCSRecoveryOutOfLimits", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierQCLCSRecoveryOutOfLimits);
                this.columnOutlierQCOutOfLimits = new global::System.Data.DataColumn("OutlierQCOutOfLimits", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierQCOutOfLimits);
                this.columnOutlierQCOutsideRSD = new global::System.Data.DataColumn("OutlierQCOutsideRSD", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierQCOutsideRSD);
                this.columnOutlierQValue = new global::System.Data.DataColumn("OutlierQValue", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierQValue);
                this.columnOutlierRelativeRetentionTime = new global::System.Data.DataColumn("OutlierRelativeRetentionTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierRelativeRetentionTime);
                this.columnOutlierResolutionFront = new global::System.Data.DataColumn("OutlierResolutionFront", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierResolutionFront);
                this.columnOutlierResolutionRear = new global::System.Data.DataColumn("OutlierResolutionRear", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierResolutionRear);
                this.columnOutlierRetentionTime = new global::System.Data.DataColumn("OutlierRetentionTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierRetentionTime);
                this.columnOutliesampleAmountOutOfLimits = new global::System.Data.DataColumn("OutliesampleAmountOutOfLimits", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutliesampleAmountOutOfLimits);
                this.columnOutliesampleOutsideRSD = new global::System.Data.DataColumn("OutliesampleOutsideRSD", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutliesampleOutsideRSD);
                this.columnOutlierSaturationRecovery = new global::System.Data.DataColumn("OutlierSaturationRecovery", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierSaturationRecovery);
                this.columnOutlierSignalToNoiseRatioBelowLimit = new global::System.Data.DataColumn("OutlierSignalToNoiseRatioBelowLimit", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierSignalToNoiseRatioBelowLimit);
                this.columnOutlierSurrogateOutOfLimits = new global::System.Data.DataColumn("OutlierSurrogateOutOfLimits", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierSurrogateOutOfLimits);
                this.columnOutlierSurrogatePercentRecovery = new global::System.Data.DataColumn("OutlierSurrogatePercentRecovery", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierSurrogatePercentRecovery);
                this.columnOutlierSymmetry = new global::System.Data.DataColumn("OutlierSymmetry", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierSymmetry);
                this.columnPlates = new global::System.Data.DataColumn("Plates", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPlates);
                this.columnPurity = new global::System.Data.DataColumn("Purity", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPurity);
                this.columnQValueComputed = new global::System.Data.DataColumn("QValueComputed", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQValueComputed);
                this.columnQValueSort = new global::System.Data.DataColumn("QValueSort", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQValueSort);
                this.columnReferenceLibraryMatchScore = new global::System.Data.DataColumn("ReferenceLibraryMatchScore", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnReferenceLibraryMatchScore);
                this.columnRelativeRetentionTime = new global::System.Data.DataColumn("RelativeRetentionTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelativeRetentionTime);
                this.columnResolutionFront = new global::System.Data.DataColumn("ResolutionFront", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnResolutionFront);
                this.columnResolutionRear = new global::System.Data.DataColumn("ResolutionRear", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnResolutionRear);
                this.columnResponseRatio = new global::System.Data.DataColumn("ResponseRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnResponseRatio);
                this.columnRetentionIndex = new global::System.Data.DataColumn("RetentionIndex", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetentionIndex);
                this.columnRetentionTime = new global::System.Data.DataColumn("RetentionTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetentionTime);
                this.columnRetentionTimeDifference = new global::System.Data.DataColumn("RetentionTimeDifference", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetentionTimeDifference);
                this.columnRetentionTimeDifferenceKey = new global::System.Data.DataColumn("RetentionTimeDifferenceKey", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetentionTimeDifferenceKey);
                this.columnRetentionTimeOriginal = new global::System.Data.DataColumn("RetentionTimeOriginal", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRetentionTimeOriginal);
                this.columnSampleRSD = new global::System.Data.DataColumn("SampleRSD", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleRSD);
                this.columnSaturationRecoveryRatio = new global::System.Data.DataColumn("SaturationRecoveryRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSaturationRecoveryRatio);
                this.columnSelectedGroupRetentionTime = new global::System.Data.DataColumn("SelectedGroupRetentionTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSelectedGroupRetentionTime);
                this.columnSelectedTargetRetentionTime = new global::System.Data.DataColumn("SelectedTargetRetentionTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSelectedTargetRetentionTime);
                this.columnSignalToNoiseRatio = new global::System.Data.DataColumn("SignalToNoiseRatio", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSignalToNoiseRatio);
                this.columnSurrogatePercentRecovery = new global::System.Data.DataColumn("SurrogatePercentRecovery", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSurrogatePercentRecovery);
                this.columnSymmetry = new global::System.Data.DataColumn("Symmetry", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSymmetry);
                this.columnTargetResponse = new global::System.Data.DataColumn("TargetResponse", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTargetResponse);
                this.columnTargetResponseOriginal = new global::System.Data.DataColumn("TargetResponseOriginal", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTargetResponseOriginal);
                this.columnUserCustomCalculation = new global::System.Data.DataColumn("UserCustomCalculation", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserCustomCalculation);
                this.columnUserCustomCalculation1 = new global::System.Data.DataColumn("UserCustomCalculation1", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserCustomCalculation1);
                this.columnUserCustomCalculation2 = new global::System.Data.DataColumn("UserCustomCalculation2", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserCustomCalculation2);
                this.columnUserCustomCalculation3 = new global::System.Data.DataColumn("UserCustomCalculation3", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserCustomCalculation3);
                this.columnUserCustomCalculation4 = new global::System.Data.DataColumn("UserCustomCalculation4", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserCustomCalculation4);
                this.columnWidth = new global::System.Data.DataColumn("Width", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWidth);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("PeakKey", new global::System.Data.DataColumn[] {
                                this.columnBatchID,
                                this.columnSampleID,
                                this.columnCompoundID,
                                this.columnPeakID}, true));
                this.columnBatchID.AllowDBNull = false;
                this.columnSampleID.AllowDBNull = false;
                this.columnCompoundID.AllowDBNull = false;
                this.columnPeakID.AllowDBNull = false;
                this.columnManuallyIntegrated.DefaultValue = ((object)(false));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public PeakRow NewPeakRow() {
                return ((PeakRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new PeakRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override global::System.Type GetRowType() {
                return typeof(PeakRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.PeakRowChanged != null)) {
                    this.PeakRowChanged(this, new PeakRowChangeEvent(((PeakRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.PeakRowChanging != null)) {
                    this.PeakRowChanging(this, new PeakRowChangeEvent(((PeakRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.PeakRowDeleted != null)) {
                    this.PeakRowDeleted(this, new PeakRowChangeEvent(((PeakRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.PeakRowDeleting != null)) {
                    this.PeakRowDeleting(this, new PeakRowChangeEvent(((PeakRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public void RemovePeakRow(PeakRow row) {
                this.Rows.Remove(row);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedTableSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
                global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
                global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
                QuantitationDataSet ds = new QuantitationDataSet();
                global::System.Xml.Schema.XmlSchemaAny any1 = new global::System.Xml.Schema.XmlSchemaAny();
                any1.Namespace = "http://www.w3.org/2001/XMLSchema";
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                global::System.Xml.Schema.XmlSchemaAny any2 = new global::System.Xml.Schema.XmlSchemaAny();
                any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                global::System.Xml.Schema.XmlSchemaAttribute attribute1 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute1.Name = "namespace";
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                global::System.Xml.Schema.XmlSchemaAttribute attribute2 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute2.Name = "tableTypeName";
                attribute2.FixedValue = "PeakDataTable";
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                global::System.Xml.Schema.XmlSchema dsSchema = ds.GetSchemaSerializable();
                if (xs.Contains(dsSchema.TargetNamespace)) {
                    global::System.IO.MemoryStream s1 = new global::System.IO.MemoryStream();
                    global::System.IO.MemoryStream s2 = new global::System.IO.MemoryStream();
                    try {
                        global::System.Xml.Schema.XmlSchema schema = null;
                        dsSchema.Write(s1);
                        for (global::System.Collections.IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator(); schemas.MoveNext(); ) {
                            schema = ((global::System.Xml.Schema.XmlSchema)(schemas.Current));
                            s2.SetLength(0);
                            schema.Write(s2);
                            if ((s1.Length == s2.Length)) {
                                s1.Position = 0;
                                s2.Position = 0;
                                for (; ((s1.Position != s1.Length) 
                                            && (s1.ReadByte() == s2.ReadByte())); ) {
                                    ;
                                }
                                if ((s1.Position == s1.Length)) {
                                    return type;
                                }
                            }
                        }
                    }
                    finally {
                        if ((s1 != null)) {
                            s1.Close();
                        }
                        if ((s2 != null)) {
                            s2.Close();
                        }
                    }
                }
                xs.Add(dsSchema);
                return type;
            }
        }
    }
}

#pragma warning restore 1591
