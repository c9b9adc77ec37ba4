/*
 * Builds, looks up and copies rows of a typed peak-result table nested in a typed DataSet, with
 * one typed column per measured or flagged property of a peak. AddPeakRow packs 112 typed
 * arguments into a positional value array, assigns it to a fresh row and appends it.
 * FindByBatchIDSampleIDCompoundIDPeakID reads a row back through the table's primary-key index
 * using four short values. Clone and CreateInstance make copies come back as PeakDataTable, and
 * InitVars refreshes the cached column fields by name, which Clone does on the copy before
 * returning it.
 */
namespace TallaNor {
    public partial class QuantitationDataSet : global::System.Data.DataSet {
        public partial class PeakDataTable : global::System.Data.TypedTableBase<PeakRow> {
            /// <summary>
            /// Creates and appends one fully populated row in a single call, with parameters in the
            /// same order as the values written below. Every parameter is a non-nullable value type
            /// or a string, so this method cannot leave a numeric column empty; a caller wanting
            /// DBNull in such a column must set it on the returned row afterwards. The returned row
            /// is the instance now held in Rows, so later edits to it change the table directly.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public PeakRow AddPeakRow(short BatchID, short SampleID, short CompoundID, short PeakID, double Accuracy, double AlternativePeakRTDiff, string AlternativeTargetHit, double Area, double AreaCorrectionResponse, string BaselineDraw, double BaselineEnd, double BaselineEndOriginal, double BaselineStandardDeviation, double BaselineStart, double BaselineStartOriginal, double CalculatedConcentration, double CapacityFactor, double CCISTDResponseRatio, double CCResponseRatio, string EstimatedConcentration, double FinalConcentration, double FullWidthHalfMaximum, int GroupNumber, double Height, double IntegrationEndTime, double IntegrationEndTimeOriginal, string IntegrationMetricQualityFlags, string IntegrationQualityMetric, double IntegrationStartTime, double IntegrationStartTimeOriginal, double ISTDConcentrationRatio, double ISTDResponsePercentDeviation, double ISTDResponseRatio, bool ManuallyIntegrated, double MassAbundanceScore, double MassAccuracy, double MassAccuracyScore, double MassMatchScore, double MassSpacingScore, double MatrixSpikePercentDeviation, double MatrixSpikePercentRecovery, double MZ, double Noise, string NoiseRegions, short NumberOfVerifiedIons, string OutlierAccuracy, string OutlierBelowLimitOfDetection, string OutlierBelowLimitOfQuantitation, string OutlierBlankConcentrationOutsideLimit, string OutlierCapacityFactor, string OutlierCCISTDResponseRatio, string OutlierCCResponseRatio, string OutlierCCRetentionTime, string OutlierFullWidthHalfMaximum, string OutlierIntegrationQualityMetric, string OutlierISTDResponse, string OutlierISTDResponsePercentDeviation, string OutlierLibraryMatchScore, string OutlierMassAccuracy, string OutlierMassMatchScore, string OutlierMatrixSpikeGroupRecovery, string OutlierMatrixSpikeOutOfLimits, string OutlierMatrixSpikeOutsidePercentDeviation, string OutlierMatrixSpikePercentRecovery, string OutlierNumberOfVerifiedIons, string OutlierOutOfCalibrationRange, string OutlierPlates, string OutlierPurity, string OutlierQCLCSRecoveryOutOfLimits, string OutlierQCOutOfLimits, string OutlierQCOutsideRSD, string OutlierQValue, string OutlierRelativeRetentionTime, string OutlierResolutionFront, string OutlierResolutionRear, string OutlierRetentionTime, string OutliesampleAmountOutOfLimits, string OutliesampleOutsideRSD, string OutlierSaturationRecovery, string OutlierSignalToNoiseRatioBelowLimit, string OutlierSurrogateOutOfLimits, string OutlierSurrogatePercentRecovery, string OutlierSymmetry, int Plates, double Purity, int QValueComputed, int QValueSort, double ReferenceLibraryMatchScore, double RelativeRetentionTime, double ResolutionFront, double ResolutionRear, double ResponseRatio, double RetentionIndex, double RetentionTime, double RetentionTimeDifference, int RetentionTimeDifferenceKey, double RetentionTimeOriginal, double SampleRSD, double SaturationRecoveryRatio, double SelectedGroupRetentionTime, double SelectedTargetRetentionTime, double SignalToNoiseRatio, double SurrogatePercentRecovery, double Symmetry, double TargetResponse, double TargetResponseOriginal, double UserCustomCalculation, double UserCustomCalculation1, double UserCustomCalculation2, double UserCustomCalculation3, double UserCustomCalculation4, double Width) {
                // NewRow builds a detached row with this table's schema and column defaults; it is
                // not yet in Rows, so no key or constraint check happens until the Add below. The
                // cast requires the table to produce PeakRow instances and would throw
                // InvalidCastException otherwise.
                PeakRow rowPeakRow = ((PeakRow)(this.NewRow()));
                // Values are matched to columns purely by position: element 0 (BatchID) goes to
                // Columns[0], element 3 (PeakID) to Columns[3], and the last of the 112, Width, to
                // Columns[111]. Reordering, inserting or dropping an entry here without the same
                // change to the column order would store values in the wrong columns or fail type
                // conversion. Value-type arguments are boxed as they enter the object array.
                object[] columnValuesArray = new object[] {
                        BatchID,
                        SampleID,
                        CompoundID,
                        PeakID,
                        Accuracy,
                        AlternativePeakRTDiff,
                        AlternativeTargetHit,
                        Area,
                        AreaCorrectionResponse,
                        BaselineDraw,
                        BaselineEnd,
                        BaselineEndOriginal,
                        BaselineStandardDeviation,
                        BaselineStart,
                        BaselineStartOriginal,
                        CalculatedConcentration,
                        CapacityFactor,
                        CCISTDResponseRatio,
                        CCResponseRatio,
                        EstimatedConcentration,
                        FinalConcentration,
                        FullWidthHalfMaximum,
                        GroupNumber,
                        Height,
                        IntegrationEndTime,
                        IntegrationEndTimeOriginal,
                        IntegrationMetricQualityFlags,
                        IntegrationQualityMetric,
                        IntegrationStartTime,
                        IntegrationStartTimeOriginal,
                        ISTDConcentrationRatio,
                        ISTDResponsePercentDeviation,
                        ISTDResponseRatio,
                        ManuallyIntegrated,
                        MassAbundanceScore,
                        MassAccuracy,
                        MassAccuracyScore,
                        MassMatchScore,
                        MassSpacingScore,
                        MatrixSpikePercentDeviation,
                        MatrixSpikePercentRecovery,
                        MZ,
                        Noise,
                        NoiseRegions,
                        NumberOfVerifiedIons,
                        OutlierAccuracy,
                        OutlierBelowLimitOfDetection,
                        OutlierBelowLimitOfQuantitation,
                        OutlierBlankConcentrationOutsideLimit,
                        OutlierCapacityFactor,
                        OutlierCCISTDResponseRatio,
                        OutlierCCResponseRatio,
                        OutlierCCRetentionTime,
                        OutlierFullWidthHalfMaximum,
                        OutlierIntegrationQualityMetric,
                        OutlierISTDResponse,
                        OutlierISTDResponsePercentDeviation,
                        OutlierLibraryMatchScore,
                        OutlierMassAccuracy,
                        OutlierMassMatchScore,
                        OutlierMatrixSpikeGroupRecovery,
                        OutlierMatrixSpikeOutOfLimits,
                        OutlierMatrixSpikeOutsidePercentDeviation,
                        OutlierMatrixSpikePercentRecovery,
                        OutlierNumberOfVerifiedIons,
                        OutlierOutOfCalibrationRange,
                        OutlierPlates,
                        OutlierPurity,
                        OutlierQCLCSRecoveryOutOfLimits,
                        OutlierQCOutOfLimits,
                        OutlierQCOutsideRSD,
                        OutlierQValue,
                        OutlierRelativeRetentionTime,
                        OutlierResolutionFront,
                        OutlierResolutionRear,
                        OutlierRetentionTime,
                        OutliesampleAmountOutOfLimits,
                        OutliesampleOutsideRSD,
                        OutlierSaturationRecovery,
                        OutlierSignalToNoiseRatioBelowLimit,
                        OutlierSurrogateOutOfLimits,
                        OutlierSurrogatePercentRecovery,
                        OutlierSymmetry,
                        Plates,
                        Purity,
                        QValueComputed,
                        QValueSort,
                        ReferenceLibraryMatchScore,
                        RelativeRetentionTime,
                        ResolutionFront,
                        ResolutionRear,
                        ResponseRatio,
                        RetentionIndex,
                        RetentionTime,
                        RetentionTimeDifference,
                        RetentionTimeDifferenceKey,
                        RetentionTimeOriginal,
                        SampleRSD,
                        SaturationRecoveryRatio,
                        SelectedGroupRetentionTime,
                        SelectedTargetRetentionTime,
                        SignalToNoiseRatio,
                        SurrogatePercentRecovery,
                        Symmetry,
                        TargetResponse,
                        TargetResponseOriginal,
                        UserCustomCalculation,
                        UserCustomCalculation1,
                        UserCustomCalculation2,
                        UserCustomCalculation3,
                        UserCustomCalculation4,
                        Width};
                // Setting ItemArray converts each element to its column's DataType and writes all
                // of them to the row; an element that cannot be converted throws an exception, and
                // an array longer than the column count throws ArgumentException.
                rowPeakRow.ItemArray = columnValuesArray;
                // While constraints are enforced, this is the step that checks them: if another
                // row already holds the same primary-key values, Rows.Add throws
                // ConstraintException and the row is not added, so the method never returns a row
                // missing from the table.
                this.Rows.Add(rowPeakRow);
                // The row's RowState is now Added and stays so until AcceptChanges is called on
                // the table or its dataset.
                return rowPeakRow;
            }
            
            /// <summary>
            /// Looks up one peak by its four-part key; the argument order BatchID, SampleID,
            /// CompoundID, PeakID must match the order of the primary-key columns, because Find
            /// compares the array element by element against them. Example: after AddPeakRow(1, 2,
            /// 3, 4, ...), a call with (1, 2, 3, 4) returns that row, while (2, 1, 3, 4) searches
            /// for a different key.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public PeakRow FindByBatchIDSampleIDCompoundIDPeakID(short BatchID, short SampleID, short CompoundID, short PeakID) {
                // Rows.Find returns null when no row matches, so callers must check the result; it
                // throws MissingPrimaryKeyException if the table has no primary key, and
                // ArgumentException if the key's column count differs from the four values
                // supplied.
                return ((PeakRow)(this.Rows.Find(new object[] {
                            BatchID,
                            SampleID,
                            CompoundID,
                            PeakID})));
            }
            
            /// <summary>
            /// Copies the table's structure (columns, constraints and settings, but no rows) and
            /// returns it as a PeakDataTable so typed members keep working on the copy.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public override global::System.Data.DataTable Clone() {
                // The base implementation obtains the new table through CreateInstance below,
                // which is why this cast holds; it then gives the copy a column set matching this
                // table's.
                PeakDataTable cln = ((PeakDataTable)(base.Clone()));
                // The copy's column fields would otherwise still refer to the columns made for the
                // fresh instance rather than those the clone ends up with; InitVars looks each one
                // up again by name in the copy's own Columns collection.
                cln.InitVars();
                return cln;
            }
            
            /// <summary>
            /// The DataTable base calls this whenever it needs a blank table of the same kind, as
            /// in Clone above; returning the concrete type keeps copies typed instead of falling
            /// back to a plain DataTable.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override global::System.Data.DataTable CreateInstance() {
                // Only an empty table is needed here; the calling base method fills in the schema
                // afterwards.
                return new PeakDataTable();
            }
            
            /// <summary>
            /// Re-reads every cached column field from the current Columns collection by name; call
            /// it after the column set is replaced, as Clone does. The string indexer on Columns
            /// returns null rather than throwing when no column has that name (letter case aside),
            /// so a mismatched name leaves its field null and the failure only appears where the
            /// field is later used. Internal visibility lets other code in the same assembly call
            /// it.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            internal void InitVars() {
                // The four key columns come first, in the same order as the first four AddPeakRow
                // arguments and the key array passed to Rows.Find.
                this.columnBatchID = base.Columns["BatchID"];
                this.columnSampleID = base.Columns["SampleID"];
                this.columnCompoundID = base.Columns["CompoundID"];
                this.columnPeakID = base.Columns["PeakID"];
                this.columnAccuracy = base.Columns["Accuracy"];
                this.columnAlternativePeakRTDiff = base.Columns["AlternativePeakRTDiff"];
                this.columnAlternativeTargetHit = base.Columns["AlternativeTargetHit"];
                this.columnArea = base.Columns["Area"];
                this.columnAreaCorrectionResponse = base.Columns["AreaCorrectionResponse"];
                this.columnBaselineDraw = base.Columns["BaselineDraw"];
                this.columnBaselineEnd = base.Columns["BaselineEnd"];
                this.columnBaselineEndOriginal = base.Columns["BaselineEndOriginal"];
                this.columnBaselineStandardDeviation = base.Columns["BaselineStandardDeviation"];
                this.columnBaselineStart = base.Columns["BaselineStart"];
                this.columnBaselineStartOriginal = base.Columns["BaselineStartOriginal"];
                this.columnCalculatedConcentration = base.Columns["CalculatedConcentration"];
                this.columnCapacityFactor = base.Columns["CapacityFactor"];
                this.columnCCISTDResponseRatio = base.Columns["CCISTDResponseRatio"];
                this.columnCCResponseRatio = base.Columns["CCResponseRatio"];
                this.columnEstimatedConcentration = base.Columns["EstimatedConcentration"];
                this.columnFinalConcentration = base.Columns["FinalConcentration"];
                this.columnFullWidthHalfMaximum = base.Columns["FullWidthHalfMaximum"];
                this.columnGroupNumber = base.Columns["GroupNumber"];
                this.columnHeight = base.Columns["Height"];
                this.columnIntegrationEndTime = base.Columns["IntegrationEndTime"];
                this.columnIntegrationEndTimeOriginal = base.Columns["IntegrationEndTimeOriginal"];
                this.columnIntegrationMetricQualityFlags = base.Columns["IntegrationMetricQualityFlags"];
                this.columnIntegrationQualityMetric = base.Columns["IntegrationQualityMetric"];
                this.columnIntegrationStartTime = base.Columns["IntegrationStartTime"];
                this.columnIntegrationStartTimeOriginal = base.Columns["IntegrationStartTimeOriginal"];
                this.columnISTDConcentrationRatio = base.Columns["ISTDConcentrationRatio"];
                this.columnISTDResponsePercentDeviation = base.Columns["ISTDResponsePercentDeviation"];
                this.columnISTDResponseRatio = base.Columns["ISTDResponseRatio"];
                this.columnManuallyIntegrated = base.Columns["ManuallyIntegrated"];
                this.columnMassAbundanceScore = base.Columns["MassAbundanceScore"];
                this.columnMassAccuracy = base.Columns["MassAccuracy"];
                this.columnMassAccuracyScore = base.Columns["MassAccuracyScore"];
                this.columnMassMatchScore = base.Columns["MassMatchScore"];
                this.columnMassSpacingScore = base.Columns["MassSpacingScore"];
                this.columnMatrixSpikePercentDeviation = base.Columns["MatrixSpikePercentDeviation"];
                this.columnMatrixSpikePercentRecovery = base.Columns["MatrixSpikePercentRecovery"];
                this.columnMZ = base.Columns["MZ"];
                this.columnNoise = base.Columns["Noise"];
                this.columnNoiseRegions = base.Columns["NoiseRegions"];
                this.columnNumberOfVerifiedIons = base.Columns["NumberOfVerifiedIons"];
                // Each lookup stands alone: a name that matches no column nulls only its own field
                // and leaves the other assignments unaffected.
                this.columnOutlierAccuracy = base.Columns["OutlierAccuracy"];
                this.columnOutlierBelowLimitOfDetection = base.Columns["OutlierBelowLimitOfDetection"];
                this.columnOutlierBelowLimitOfQuantitation = base.Columns["OutlierBelowLimitOfQuantitation"];
                this.columnOutlierBlankConcentrationOutsideLimit = base.Columns["OutlierBlankConcentrationOutsideLimit"];
                this.columnOutlierCapacityFactor = base.Columns["OutlierCapacityFactor"];
                this.columnOutlierCCISTDResponseRatio = base.Columns["OutlierCCISTDResponseRatio"];
                this.columnOutlierCCResponseRatio = base.Columns["OutlierCCResponseRatio"];
                this.columnOutlierCCRetentionTime = base.Columns["OutlierCCRetentionTime"];
                this.columnOutlierFullWidthHalfMaximum = base.Columns["OutlierFullWidthHalfMaximum"];
                this.columnOutlierIntegrationQualityMetric = base.Columns["OutlierIntegrationQualityMetric"];
                this.columnOutlierISTDResponse = base.Columns["OutlierISTDResponse"];
                this.columnOutlierISTDResponsePercentDeviation = base.Columns["OutlierISTDResponsePercentDeviation"];
                this.columnOutlierLibraryMatchScore = base.Columns["OutlierLibraryMatchScore"];
                this.columnOutlierMassAccuracy = base.Columns["OutlierMassAccuracy"];
                this.columnOutlierMassMatchScore = base.Columns["OutlierMassMatchScore"];
                this.columnOutlierMatrixSpikeGroupRecovery = base.Columns["OutlierMatrixSpikeGroupRecovery"];
                this.columnOutlierMatrixSpikeOutOfLimits = base.Columns["OutlierMatrixSpikeOutOfLimits"];
                this.columnOutlierMatrixSpikeOutsidePercentDeviation = base.Columns["OutlierMatrixSpikeOutsidePercentDeviation"];
                this.columnOutlierMatrixSpikePercentRecovery = base.Columns["OutlierMatrixSpikePercentRecovery"];
                this.columnOutlierNumberOfVerifiedIons = base.Columns["OutlierNumberOfVerifiedIons"];
                this.columnOutlierOutOfCalibrationRange = base.Columns["OutlierOutOfCalibrationRange"];
                this.columnOutlierPlates = base.Columns["OutlierPlates"];
                this.columnOutlierPurity = base.Columns["OutlierPurity"];
                this.columnOutlierQCLCSRecoveryOutOfLimits = base.Columns["OutlierQCLCSRecoveryOutOfLimits"];
                this.columnOutlierQCOutOfLimits = base.Columns["OutlierQCOutOfLimits"];
                this.columnOutlierQCOutsideRSD = base.Columns["OutlierQCOutsideRSD"];
                this.columnOutlierQValue = base.Columns["OutlierQValue"];
                this.columnOutlierRelativeRetentionTime = base.Columns["OutlierRelativeRetentionTime"];
                this.columnOutlierResolutionFront = base.Columns["OutlierResolutionFront"];
                this.columnOutlierResolutionRear = base.Columns["OutlierResolutionRear"];
                this.columnOutlierRetentionTime = base.Columns["OutlierRetentionTime"];
                this.columnOutliesampleAmountOutOfLimits = base.Columns["OutliesampleAmountOutOfLimits"];
                this.columnOutliesampleOutsideRSD = base.Columns["OutliesampleOutsideRSD"];
                this.columnOutlierSaturationRecovery = base.Columns["OutlierSaturationRecovery"];
                this.columnOutlierSignalToNoiseRatioBelowLimit = base.Columns["OutlierSignalToNoiseRatioBelowLimit"];
                this.columnOutlierSurrogateOutOfLimits = base.Columns["OutlierSurrogateOutOfLimits"];
                this.columnOutlierSurrogatePercentRecovery = base.Columns["OutlierSurrogatePercentRecovery"];
                this.columnOutlierSymmetry = base.Columns["OutlierSymmetry"];
                this.columnPlates = base.Columns["Plates"];
                this.columnPurity = base.Columns["Purity"];
                this.columnQValueComputed = base.Columns["QValueComputed"];
                this.columnQValueSort = base.Columns["QValueSort"];
                this.columnReferenceLibraryMatchScore = base.Columns["ReferenceLibraryMatchScore"];
                this.columnRelativeRetentionTime = base.Columns["RelativeRetentionTime"];
                this.columnResolutionFront = base.Columns["ResolutionFront"];
                this.columnResolutionRear = base.Columns["ResolutionRear"];
                this.columnResponseRatio = base.Columns["ResponseRatio"];
                this.columnRetentionIndex = base.Columns["RetentionIndex"];
                this.columnRetentionTime = base.Columns["RetentionTime"];
                this.columnRetentionTimeDifference = base.Columns["RetentionTimeDifference"];
                this.columnRetentionTimeDifferenceKey = base.Columns["RetentionTimeDifferenceKey"];
                this.columnRetentionTimeOriginal = base.Columns["RetentionTimeOriginal"];
                this.columnSampleRSD = base.Columns["SampleRSD"];
                this.columnSaturationRecoveryRatio = base.Columns["SaturationRecoveryRatio"];
                this.columnSelectedGroupRetentionTime = base.Columns["SelectedGroupRetentionTime"];
                this.columnSelectedTargetRetentionTime = base.Columns["SelectedTargetRetentionTime"];
                this.columnSignalToNoiseRatio = base.Columns["SignalToNoiseRatio"];
                this.columnSurrogatePercentRecovery = base.Columns["SurrogatePercentRecovery"];
                this.columnSymmetry = base.Columns["Symmetry"];
                this.columnTargetResponse = base.Columns["TargetResponse"];
                this.columnTargetResponseOriginal = base.Columns["TargetResponseOriginal"];
                // The five UserCustomCalculation columns are looked up one by one like every other
                // column; adding another would need a new field, a line here and a new value at
                // the matching position in the AddPeakRow array.
                this.columnUserCustomCalculation = base.Columns["UserCustomCalculation"];
                this.columnUserCustomCalculation1 = base.Columns["UserCustomCalculation1"];
                this.columnUserCustomCalculation2 = base.Columns["UserCustomCalculation2"];
                this.columnUserCustomCalculation3 = base.Columns["UserCustomCalculation3"];
                this.columnUserCustomCalculation4 = base.Columns["UserCustomCalculation4"];
                // Width is the last of the 112 lookups, as it is the last element of the
                // AddPeakRow value array; keeping both lists in the same order makes it easy to
                // check that every column has both a cached field and a positional value.
                this.columnWidth = base.Columns["Width"];
            }
        }
    }
}
