/*
 * Builds a typed DataSet in memory: the constructor names the set, registers five tables and then
 * adds two relations from TargetCompound, one to TargetQualifier and one to Calibration. The
 * TargetCompound, TargetQualifier and Calibration tables override row creation and row type, so
 * the rows they create and the row arrays built from them are of their own row classes. The row
 * classes read each field through the DataRow indexer and cast it, so a caller checks the matching
 * IsXNull method before reading a field that may be empty. Each of the three event classes pairs
 * one typed row with the DataRowAction applied to it.
 */
#nullable disable
using System.Data;

namespace TallaNor {
    // The root of the typed DataSet that reads a quant method XML (quantitative.xml, *.quantmethod.xml):
    // a QuantitationDataSet element in the "Quantitation" namespace holding one element per table row,
    // with one child element per column. Qualifier and calibration rows belong to the target compound
    // of the same BatchID, SampleID and CompoundID.
    public partial class QuantitationDataSet {
        /// <summary>
        /// The tables are added to Tables before any relation is created, because a relation can
        /// only join tables that belong to this DataSet, and Relations.Add throws otherwise. Each
        /// property is assigned inside its Add call, so the property and the collection hold the
        /// same table instance.
        /// </summary>
        public QuantitationDataSet() {
            DataSetName = "QuantitationDataSet";
            Namespace = "Quantitation";
            Tables.Add(Batch = new BatchDataTable());
            Tables.Add(TargetCompound = new TargetCompoundDataTable());
            Tables.Add(TargetQualifier = new TargetQualifierDataTable());
            Tables.Add(Calibration = new CalibrationDataTable());
            Tables.Add(Peak = new PeakDataTable());
            // The final false builds the relation without constraints: it adds no unique
            // constraint on TargetCompound, and a qualifier whose key matches no compound is still
            // accepted. For example, a compound row keyed (1, 2, 5) gets the qualifier rows keyed
            // exactly (1, 2, 5) as its children, while a qualifier keyed (1, 3, 5) is no child of
            // that compound.
            Relations.Add("TargetCompound_TargetQualifier", CompoundKey(TargetCompound), CompoundKey(TargetQualifier), false);
            // The same key and the same no-constraint rule apply to calibration levels. This
            // relation name is the string that GetCalibrationRows looks up, so renaming one
            // without the other makes that lookup throw ArgumentException.
            Relations.Add("TargetCompound_Calibration", CompoundKey(TargetCompound), CompoundKey(Calibration), false);
        }

        /// <summary>
        /// Each table property is get-only and set once in the constructor, so a caller always
        /// reaches the instance that is registered in Tables and used by the relations.
        /// </summary>
        public BatchDataTable Batch { get; }
        public TargetCompoundDataTable TargetCompound { get; }
        public TargetQualifierDataTable TargetQualifier { get; }
        public CalibrationDataTable Calibration { get; }
        public PeakDataTable Peak { get; }

        /// <summary>
        /// Columns are taken by name in the order BatchID, SampleID, CompoundID. Relations pair the
        /// parent and child arrays position by position, so this order must be the same on both
        /// sides, and each pair of columns must share a data type, or Relations.Add throws.
        /// </summary>
        private static DataColumn[] CompoundKey(DataTable table) =>
            [table.Columns["BatchID"], table.Columns["SampleID"], table.Columns["CompoundID"]];

        /// <summary>
        /// These are the handler types for the typed row events: each handler receives the sender
        /// and an event object that carries the typed row and its action.
        /// </summary>
        public delegate void BatchRowChangeEventHandler(object sender, BatchRowChangeEvent e);
        public delegate void TargetCompoundRowChangeEventHandler(object sender, TargetCompoundRowChangeEvent e);
        public delegate void PeakRowChangeEventHandler(object sender, PeakRowChangeEvent e);

        public partial class BatchDataTable {
            private DataColumn columnBatchID, columnSampleID, columnAcqDateTime, columnAcqDateTimeLocal, columnAcqMethodFileName,
                columnAcqMethodPathName, columnAcqOperator, columnBalanceOverride, columnBarcode, columnCalibrationReferenceSampleID,
                columnComment, columnCompleted, columnDADateTime, columnDAMethodFileName, columnDAMethodPathName, columnDataFileName,
                columnDataPathName, columnDilution, columnDualInjector, columnDualInjectorAcqDateTime, columnDualInjectorBarcode,
                columnDualInjectorExpectedBarcode, columnDualInjectorVial, columnDualInjectorVolume, columnEquilibrationTime,
                columnExpectedBarcode, columnGraphicSampleChromatogram, columnInjectionsPerPosition, columnInjectorVolume,
                columnInstrumentName, columnInstrumentType, columnISTDDilution, columnLevelName, columnLocked, columnMatrixSpikeDilution,
                columnMatrixSpikeGroup, columnMatrixType, columnOutlierCCTime, columnPlateCode, columnPlatePosition,
                columnQuantitationMessage, columnRackCode, columnRackPosition, columnRunStartValvePositionDescription,
                columnRunStartValvePositionNumber, columnRunStopValvePositionDescription, columnRunStopValvePositionNumber,
                columnSampleAmount, columnSampleApproved, columnSampleGroup, columnSampleFile, columnSampleName, columnSamplePosition,
                columnSamplePrepFileName, columnSamplePrepPathName, columnSampleType, columnSamplingDateTime, columnSamplingTime,
                columnSequenceFileName, columnSequencePathName, columnSurrogateDilution, columnTotalSampleAmount,
                columnTuneFileLastTimeStamp, columnTuneFileName, columnTunePathName, columnTrayName, columnUserDefined, columnUserDefined1,
                columnUserDefined2, columnUserDefined3, columnUserDefined4, columnUserDefined5, columnUserDefined6, columnUserDefined7,
                columnUserDefined8, columnUserDefined9, columnVial;

            /// <summary>
            /// Four events cover the changing, changed, deleting and deleted phases of a batch row,
            /// and each one is typed to the batch event object.
            /// </summary>
            public event BatchRowChangeEventHandler BatchRowChanging, BatchRowChanged, BatchRowDeleting, BatchRowDeleted;

            public BatchDataTable() {
                // With ReadXml, the table name is the element name that row elements are matched
                // against, and the table takes the set's Quantitation namespace unless it sets its
                // own.
                TableName = "Batch";
                InitClass();
            }
        }

        public partial class TargetCompoundDataTable {
            private DataColumn columnBatchID, columnSampleID, columnCompoundID, columnAccuracyLimitMultiplierLOQ,
                columnAccuracyMaximumPercentDeviation, columnAgilentID, columnAlternativePeakCriteria, columnAlternativePeakID,
                columnAreaCorrectionFactor, columnAreaCorrectionSelectedMZ, columnAreaCorrectionMZ, columnAverageRelativeRetentionTime,
                columnAverageResponseFactor, columnAverageResponseFactorRSD, columnBlankResponseOffset, columnCalibrationRangeFilter,
                columnCalibrationReferenceCompoundID, columnCapacityFactorLimit, columnCASNumber, columnCCISTDResponseRatioLimitHigh,
                columnCCISTDResponseRatioLimitLow, columnCCResponseRatioLimitHigh, columnCCResponseRatioLimitLow,
                columnCellAcceleratorVoltage, columnCoelutionScoreLimit, columnCollisionEnergy, columnCollisionEnergyDelta,
                columnColumnVoidTime, columnCompoundApproved, columnCompoundGroup, columnCompoundMath, columnCompoundName,
                columnCompoundType, columnConcentrationUnits, columnCurveFit, columnCurveFitFormula, columnCurveFitLimitHigh,
                columnCurveFitLimitLow, columnCurveFitMinimumR, columnCurveFitMinimumR2, columnCurveFitOrigin, columnCurveFitR,
                columnCurveFitR2, columnCurveFitStatus, columnCurveFitWeight, columnDilutionHighestConcentration, columnDilutionPattern,
                columnDynamicTargetCompoundID, columnDynamicTargetRank, columnExpectedConcentration, columnFragmentorVoltage,
                columnFragmentorVoltageDelta, columnFullWidthHalfMaximumLimitHigh, columnFullWidthHalfMaximumLimitLow,
                columnGraphicPeakChromatogram, columnGraphicPeakQualifiers, columnGraphicPeakSpectrum,
                columnGraphicTargetCompoundCalibration, columnID, columnIntegrationParameters, columnIntegrationParametersModified,
                columnIntegrator, columnIonPolarity, columnIonSource, columnISTDCompoundID, columnISTDConcentration, columnISTDFlag,
                columnISTDResponseLimitHigh, columnISTDResponseLimitLow, columnISTDResponseMaximumPercentDeviation,
                columnISTDResponseMinimumPercentDeviation, columnKEGGID, columnLeftRetentionTimeDelta, columnLibraryMatchScore,
                columnLibraryMatchScoreMinimum, columnLibraryRetentionIndex, columnLibraryRetentionTime, columnLimitOfDetection,
                columnLimitOfQuantitation, columnLinearResponseRangeMax, columnLinearResponseRangeMin, columnMassAccuracyLimit,
                columnMassMatchScoreMinimum, columnMatrixAConcentrationLimitHigh, columnMatrixAConcentrationLimitLow,
                columnMatrixBConcentrationLimitHigh, columnMatrixBConcentrationLimitLow, columnMatrixSpikeBConcentration,
                columnMatrixSpikeBPercentRecoveryMaximum, columnMatrixSpikeBPercentRecoveryMinimum, columnMatrixSpikeConcentration,
                columnMatrixSpikeMaximumPercentDeviation, columnMatrixSpikeBMaximumPercentDeviation,
                columnMatrixSpikePercentRecoveryMaximum, columnMatrixSpikePercentRecoveryMinimum, columnMatrixTypeOverride,
                columnMaximumAverageResponseFactorRSD, columnMaximumBlankConcentration, columnMaximumBlankResponse,
                columnMaximumCCResponseFactorDeviation, columnMaximumNumberOfHits, columnMaximumPercentResidual,
                columnMethodDetectionLimit, columnMinimumAverageResponseFactor, columnMinimumCCRelativeResponseFactor,
                columnMinimumPercentPurity, columnMinimuChannelToNoiseRatio, columnMolecularFormula, columnMultiplier, columnMZ,
                columnMZAdditional, columnMZExtractionWindowFilterLeft, columnMZExtractionWindowFilterRight, columnMZExtractionWindowUnits,
                columnMZScanRangeHigh, columnMZScanRangeLow, columnNeutralLossGain, columnNoiseAlgorithmType, columnNoiseOfRawSignal,
                columnNoiseReference, columnNoiseRegions, columnNoiseStandardDeviationMultiplier, columnNonReferenceWindowOverride,
                columnNumberOfVerifiedIonsLimit, columnOutlierAlternativePeak, columnOutlierAverageResponseFactor,
                columnOutlierAverageResponseFactorRSD, columnOutlierBlankResponseOutsideLimit, columnOutlierCCAverageResponseFactor,
                columnOutlierCCRelativeResponseFactor, columnOutlierCurveFitR, columnOutlierCustomCalculation,
                columnOutlierMethodDetectionLimit, columnOutlierMinimumCurveFitR2, columnOutliepeakNotFound,
                columnOutlierRelativeResponseFactor, columnOutlierRelativeStandardError, columnOutlierResponseCheckBelowLimit,
                columnOutlierResponseFactor, columnPeakFilterThreshold, columnPeakFilterThresholdValue, columnPeakSelectionCriterion,
                columnPlatesCalculationType, columnPlatesLimit, columnPrimaryHitPeakID, columnQCLCSMaximumRecoveryA,
                columnQCLCSMaximumRecoveryB, columnQCLCSMinimumRecoveryA, columnQCLCSMinimumRecoveryB, columnQCMaximumDeviation,
                columnQCMaximumPercentRSD, columnQualifierRatioMethod, columnQuantitateByHeight, columnQuantitationMessage,
                columnQValueMinimum, columnReferenceMSPathName, columnReferenceWindowOverride, columnRelativeISTDMultiplier,
                columnRelativeResponseFactorMaximumPercentDeviation, columnRelativeRetentionTimeMaximumPercentDeviation,
                columnRelativeStandardError, columnRelativeStandardErrorMaximum, columnResolutionCalculationType, columnResolutionLimit,
                columnResponseCheckMinimum, columnResponseFactorMaximumPercentDeviation, columnRetentionIndex, columnRetentionTime,
                columnRetentionTimeDeltaUnits, columnRetentionTimeWindow, columnRetentionTimeWindowCC, columnRetentionTimeWindowUnits,
                columnRightRetentionTimeDelta, columnRxUnlabeledIsotopicDilution, columnRyLabeledIsotopicDilution,
                columnSampleAmountLimitHigh, columnSampleAmountLimitLow, columnSampleMaximumPercentRSD, columnScanType, columnSelectedMZ,
                columnSignalInstance, columnSignalName, columnSignalRetentionTimeOffset, columnSignalToNoiseMultiplier, columnSignalType,
                columnSmoothing, columnSmoothingFunctionWidth, columnSmoothingGaussianWidth, columnSpecies,
                columnSpectrumBaselineThreshold, columnSpectrumExtractionOverride, columnSpectrumScanInclusion,
                columnSpectrumPeakHeightPercentThreshold, columnSpectrumPercentSaturationThreshold,
                columnSpectruquantifiequalificationOnly, columnSublist, columnSurrogateConcentration,
                columnSurrogateConcentrationLimitHigh, columnSurrogateConcentrationLimitLow, columnSurrogatePercentRecoveryMaximum,
                columnSurrogatePercentRecoveryMinimum, columnSymmetryCalculationType, columnSymmetryLimitHigh, columnSymmetryLimitLow,
                columnTargetCompoundIDStatus, columnThresholdNumberOfPeaks, columnTimeReferenceFlag, columnTimeSegment, columnTransition,
                columnTriggeredTransitions, columnUncertaintyRelativeOrAbsolute, columnUserAnnotation, columnUserCustomCalculation,
                columnUserCustomCalculationLimitHigh, columnUserCustomCalculationLimitLow, columnUserDefined, columnUserDefined1,
                columnUserDefined2, columnUserDefined3, columnUserDefined4, columnUserDefined5, columnUserDefined6, columnUserDefined7,
                columnUserDefined8, columnUserDefined9, columnUserDefinedTargetCompoundID, columnWavelengthExtractionRangeHigh,
                columnWavelengthExtractionRangeLow;

            public TargetCompoundDataTable() {
                // Compound rows are matched by this exact element name when XML is read.
                TableName = "TargetCompound";
                InitClass();
            }

            /// <summary>
            /// Every row this table creates is a TargetCompoundRow, which is why callers can cast
            /// its rows to reach the typed accessors below.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TargetCompoundRow(builder);

            /// <summary>
            /// Row arrays that the table builds take their element type from this override, so
            /// those arrays hold TargetCompoundRow.
            /// </summary>
            protected override Type GetRowType() => typeof(TargetCompoundRow);
        }

        public partial class PeakDataTable {
            private DataColumn columnBatchID, columnSampleID, columnCompoundID, columnPeakID, columnAccuracy, columnAlternativePeakRTDiff,
                columnAlternativeTargetHit, columnArea, columnAreaCorrectionResponse, columnBaselineDraw, columnBaselineEnd,
                columnBaselineEndOriginal, columnBaselineStandardDeviation, columnBaselineStart, columnBaselineStartOriginal,
                columnCalculatedConcentration, columnCapacityFactor, columnCCISTDResponseRatio, columnCCResponseRatio,
                columnEstimatedConcentration, columnFinalConcentration, columnFullWidthHalfMaximum, columnGroupNumber, columnHeight,
                columnIntegrationEndTime, columnIntegrationEndTimeOriginal, columnIntegrationMetricQualityFlags,
                columnIntegrationQualityMetric, columnIntegrationStartTime, columnIntegrationStartTimeOriginal,
                columnISTDConcentrationRatio, columnISTDResponsePercentDeviation, columnISTDResponseRatio, columnManuallyIntegrated,
                columnMassAbundanceScore, columnMassAccuracy, columnMassAccuracyScore, columnMassMatchScore, columnMassSpacingScore,
                columnMatrixSpikePercentDeviation, columnMatrixSpikePercentRecovery, columnMZ, columnNoise, columnNoiseRegions,
                columnNumberOfVerifiedIons, columnOutlierAccuracy, columnOutlierBelowLimitOfDetection,
                columnOutlierBelowLimitOfQuantitation, columnOutlierBlankConcentrationOutsideLimit, columnOutlierCapacityFactor,
                columnOutlierCCISTDResponseRatio, columnOutlierCCResponseRatio, columnOutlierCCRetentionTime,
                columnOutlierFullWidthHalfMaximum, columnOutlierIntegrationQualityMetric, columnOutlierISTDResponse,
                columnOutlierISTDResponsePercentDeviation, columnOutlierLibraryMatchScore, columnOutlierMassAccuracy,
                columnOutlierMassMatchScore, columnOutlierMatrixSpikeGroupRecovery, columnOutlierMatrixSpikeOutOfLimits,
                columnOutlierMatrixSpikeOutsidePercentDeviation, columnOutlierMatrixSpikePercentRecovery,
                columnOutlierNumberOfVerifiedIons, columnOutlierOutOfCalibrationRange, columnOutlierPlates, columnOutlierPurity,
                columnOutlierQCLCSRecoveryOutOfLimits, columnOutlierQCOutOfLimits, columnOutlierQCOutsideRSD, columnOutlierQValue,
                columnOutlierRelativeRetentionTime, columnOutlierResolutionFront, columnOutlierResolutionRear, columnOutlierRetentionTime,
                columnOutliesampleAmountOutOfLimits, columnOutliesampleOutsideRSD, columnOutlierSaturationRecovery,
                columnOutlierSignalToNoiseRatioBelowLimit, columnOutlierSurrogateOutOfLimits, columnOutlierSurrogatePercentRecovery,
                columnOutlierSymmetry, columnPlates, columnPurity, columnQValueComputed, columnQValueSort,
                columnReferenceLibraryMatchScore, columnRelativeRetentionTime, columnResolutionFront, columnResolutionRear,
                columnResponseRatio, columnRetentionIndex, columnRetentionTime, columnRetentionTimeDifference,
                columnRetentionTimeDifferenceKey, columnRetentionTimeOriginal, columnSampleRSD, columnSaturationRecoveryRatio,
                columnSelectedGroupRetentionTime, columnSelectedTargetRetentionTime, columnSignalToNoiseRatio,
                columnSurrogatePercentRecovery, columnSymmetry, columnTargetResponse, columnTargetResponseOriginal,
                columnUserCustomCalculation, columnUserCustomCalculation1, columnUserCustomCalculation2, columnUserCustomCalculation3,
                columnUserCustomCalculation4, columnWidth;

            /// <summary>
            /// These events are the same four phases as the batch events, typed to peak rows. Peak
            /// has no relation to TargetCompound in the constructor, so its rows are not reached
            /// through the GetXRows methods.
            /// </summary>
            public event PeakRowChangeEventHandler PeakRowChanging, PeakRowChanged, PeakRowDeleting, PeakRowDeleted;

            public PeakDataTable() {
                // Peak rows are matched by this element name when XML is read.
                TableName = "Peak";
                InitClass();
            }
        }

        /// <summary>
        /// TypedTableBase lets the table be enumerated as TargetQualifierRow, which holds only
        /// because NewRowFromBuilder below creates rows of that type. The three key columns come
        /// first as short, and their types must equal those of the TargetCompound key columns for
        /// the constructor's relation to be built.
        /// </summary>
        public class TargetQualifierDataTable : TypedTableBase<TargetQualifierRow> {
            public TargetQualifierDataTable() {
                TableName = "TargetQualifier";
                Columns.Add("BatchID", typeof(short));
                Columns.Add("SampleID", typeof(short));
                Columns.Add("CompoundID", typeof(short));
                // Column names must match the child element names of a qualifier row for ReadXml
                // to fill them, and the declared type sets how the text is parsed: for example, a
                // SelectedMZ element reading 105.1 is stored as the double 105.1.
                Columns.Add("QualifierName", typeof(string));
                Columns.Add("ScanType", typeof(string));
                Columns.Add("SelectedMZ", typeof(double));
                Columns.Add("MZ", typeof(double));
                Columns.Add("CollisionEnergy", typeof(double));
                Columns.Add("FragmentorVoltage", typeof(double));
                Columns.Add("IonPolarity", typeof(string));
                Columns.Add("RelativeResponse", typeof(double));
                Columns.Add("Uncertainty", typeof(double));
            }

            /// <summary>
            /// Every row created here is a TargetQualifierRow, which keeps the cast in
            /// GetTargetQualifierRows valid.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TargetQualifierRow(builder);

            /// <summary>
            /// GetChildRows builds its result array with the child table's row type. If this
            /// override were removed, that array would be a plain DataRow[] and the cast to
            /// TargetQualifierRow[] would throw InvalidCastException.
            /// </summary>
            protected override Type GetRowType() => typeof(TargetQualifierRow);
        }

        /// <summary>
        /// Each calibration row names one level of a compound and its concentration, keyed to the
        /// compound by the same three short columns as the qualifiers.
        /// </summary>
        public class CalibrationDataTable : TypedTableBase<CalibrationRow> {
            public CalibrationDataTable() {
                TableName = "Calibration";
                Columns.Add("BatchID", typeof(short));
                Columns.Add("SampleID", typeof(short));
                Columns.Add("CompoundID", typeof(short));
                Columns.Add("LevelName", typeof(string));
                Columns.Add("LevelConcentration", typeof(double));
            }

            /// <summary>
            /// Rows are created as CalibrationRow, so the array returned by GetCalibrationRows can
            /// be cast.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new CalibrationRow(builder);

            /// <summary>
            /// This override is needed for the same reason as in the qualifier table: it sets the
            /// element type of the child-row array.
            /// </summary>
            protected override Type GetRowType() => typeof(CalibrationRow);
        }

        /// <summary>
        /// Batch rows have no typed accessors, so their fields are read through the DataRow indexer
        /// by column name.
        /// </summary>
        public class BatchRow : DataRow {
            internal BatchRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>
        /// Peak rows are read the same way: through the indexer, by column name.
        /// </summary>
        public class PeakRow : DataRow {
            internal PeakRow(DataRowBuilder rb) : base(rb) { }
        }

        /// <summary>
        /// Each accessor unboxes the stored field to its declared type, and unboxing needs the
        /// stored type to match exactly. An empty field holds DBNull.Value, which fails every one
        /// of these casts.
        /// </summary>
        public class TargetCompoundRow : DataRow {
            internal TargetCompoundRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// CompoundID has no IsNull counterpart, so an empty CompoundID throws
            /// InvalidCastException here.
            /// </summary>
            public short CompoundID => (short)this["CompoundID"];
            public string CompoundName => (string)this["CompoundName"];
            /// <summary>
            /// Call this before reading CompoundName: true means the field holds DBNull and the
            /// property would throw.
            /// </summary>
            public bool IsCompoundNameNull() => IsNull("CompoundName");
            public string CompoundGroup => (string)this["CompoundGroup"];
            public bool IsCompoundGroupNull() => IsNull("CompoundGroup");
            /// <summary>
            /// ISTDFlag is read as a bool, so the stored value must be a boxed bool and not text.
            /// </summary>
            public bool ISTDFlag => (bool)this["ISTDFlag"];
            public bool IsISTDFlagNull() => IsNull("ISTDFlag");
            /// <summary>
            /// ISTDCompoundID is unboxed as short, the same type as CompoundID, so the two can be
            /// compared directly.
            /// </summary>
            public short ISTDCompoundID => (short)this["ISTDCompoundID"];
            public bool IsISTDCompoundIDNull() => IsNull("ISTDCompoundID");
            public double ISTDConcentration => (double)this["ISTDConcentration"];
            public bool IsISTDConcentrationNull() => IsNull("ISTDConcentration");
            public double RetentionTime => (double)this["RetentionTime"];
            public bool IsRetentionTimeNull() => IsNull("RetentionTime");
            public double LeftRetentionTimeDelta => (double)this["LeftRetentionTimeDelta"];
            public bool IsLeftRetentionTimeDeltaNull() => IsNull("LeftRetentionTimeDelta");
            public double RightRetentionTimeDelta => (double)this["RightRetentionTimeDelta"];
            public bool IsRightRetentionTimeDeltaNull() => IsNull("RightRetentionTimeDelta");
            public bool QuantitateByHeight => (bool)this["QuantitateByHeight"];
            public bool IsQuantitateByHeightNull() => IsNull("QuantitateByHeight");
            public string UncertaintyRelativeOrAbsolute => (string)this["UncertaintyRelativeOrAbsolute"];
            public bool IsUncertaintyRelativeOrAbsoluteNull() => IsNull("UncertaintyRelativeOrAbsolute");
            public string CurveFit => (string)this["CurveFit"];
            public bool IsCurveFitNull() => IsNull("CurveFit");
            public string CurveFitWeight => (string)this["CurveFitWeight"];
            public bool IsCurveFitWeightNull() => IsNull("CurveFitWeight");
            public string CurveFitOrigin => (string)this["CurveFitOrigin"];
            public bool IsCurveFitOriginNull() => IsNull("CurveFitOrigin");
            public double LimitOfDetection => (double)this["LimitOfDetection"];
            public bool IsLimitOfDetectionNull() => IsNull("LimitOfDetection");
            public double LimitOfQuantitation => (double)this["LimitOfQuantitation"];
            public bool IsLimitOfQuantitationNull() => IsNull("LimitOfQuantitation");
            public double SampleAmountLimitHigh => (double)this["SampleAmountLimitHigh"];
            public bool IsSampleAmountLimitHighNull() => IsNull("SampleAmountLimitHigh");
            public string SignalName => (string)this["SignalName"];
            public bool IsSignalNameNull() => IsNull("SignalName");
            public string ScanType => (string)this["ScanType"];
            public bool IsScanTypeNull() => IsNull("ScanType");
            public double SelectedMZ => (double)this["SelectedMZ"];
            public bool IsSelectedMZNull() => IsNull("SelectedMZ");
            public double MZ => (double)this["MZ"];
            public bool IsMZNull() => IsNull("MZ");
            public double CollisionEnergy => (double)this["CollisionEnergy"];
            public bool IsCollisionEnergyNull() => IsNull("CollisionEnergy");
            public double FragmentorVoltage => (double)this["FragmentorVoltage"];
            public bool IsFragmentorVoltageNull() => IsNull("FragmentorVoltage");
            public string IonPolarity => (string)this["IonPolarity"];
            public bool IsIonPolarityNull() => IsNull("IonPolarity");

            /// <summary>
            /// Follows the relation named in the constructor and returns the qualifier rows whose
            /// BatchID, SampleID and CompoundID equal this row's. When none match, it returns an
            /// empty array and not null.
            /// </summary>
            public TargetQualifierRow[] GetTargetQualifierRows() =>
                (TargetQualifierRow[])GetChildRows("TargetCompound_TargetQualifier");

            /// <summary>
            /// Works the same way for calibration levels: it returns the levels whose key equals
            /// this compound's, or an empty array.
            /// </summary>
            public CalibrationRow[] GetCalibrationRows() =>
                (CalibrationRow[])GetChildRows("TargetCompound_Calibration");
        }

        /// <summary>
        /// Qualifier fields are unboxed in the same way, and each field except the key columns has
        /// its own null check.
        /// </summary>
        public class TargetQualifierRow : DataRow {
            internal TargetQualifierRow(DataRowBuilder rb) : base(rb) { }

            public string QualifierName => (string)this["QualifierName"];
            public bool IsQualifierNameNull() => IsNull("QualifierName");
            public string ScanType => (string)this["ScanType"];
            public bool IsScanTypeNull() => IsNull("ScanType");
            public double SelectedMZ => (double)this["SelectedMZ"];
            public bool IsSelectedMZNull() => IsNull("SelectedMZ");
            public double MZ => (double)this["MZ"];
            public bool IsMZNull() => IsNull("MZ");
            public double CollisionEnergy => (double)this["CollisionEnergy"];
            public bool IsCollisionEnergyNull() => IsNull("CollisionEnergy");
            public double FragmentorVoltage => (double)this["FragmentorVoltage"];
            public bool IsFragmentorVoltageNull() => IsNull("FragmentorVoltage");
            public string IonPolarity => (string)this["IonPolarity"];
            public bool IsIonPolarityNull() => IsNull("IonPolarity");
            /// <summary>
            /// For RelativeResponse, a true result from the null check means the field holds
            /// DBNull, so reading the property would throw.
            /// </summary>
            public double RelativeResponse => (double)this["RelativeResponse"];
            public bool IsRelativeResponseNull() => IsNull("RelativeResponse");
            public double Uncertainty => (double)this["Uncertainty"];
            public bool IsUncertaintyNull() => IsNull("Uncertainty");
        }

        /// <summary>
        /// A calibration row exposes only its level name and concentration, and its key columns
        /// stay reachable through the indexer.
        /// </summary>
        public class CalibrationRow : DataRow {
            internal CalibrationRow(DataRowBuilder rb) : base(rb) { }

            public string LevelName => (string)this["LevelName"];
            public bool IsLevelNameNull() => IsNull("LevelName");
            /// <summary>
            /// The concentration is unboxed as double, which matches the type the Calibration table
            /// declares for this column.
            /// </summary>
            public double LevelConcentration => (double)this["LevelConcentration"];
            public bool IsLevelConcentrationNull() => IsNull("LevelConcentration");
        }

        /// <summary>
        /// The primary constructor parameters are copied into get-only properties, so the event
        /// object keeps the row and action it was created with.
        /// </summary>
        public class BatchRowChangeEvent(BatchRow row, DataRowAction action) : EventArgs {
            public BatchRow Row { get; } = row;
            public DataRowAction Action { get; } = action;
        }

        /// <summary>
        /// This class follows the same pattern as the batch event, carrying a compound row and its
        /// action.
        /// </summary>
        public class TargetCompoundRowChangeEvent(TargetCompoundRow row, DataRowAction action) : EventArgs {
            public TargetCompoundRow Row { get; } = row;
            public DataRowAction Action { get; } = action;
        }

        /// <summary>
        /// This class follows the same pattern again, carrying a peak row and its action.
        /// </summary>
        public class PeakRowChangeEvent(PeakRow row, DataRowAction action) : EventArgs {
            public PeakRow Row { get; } = row;
            public DataRowAction Action { get; } = action;
        }
    }
}
