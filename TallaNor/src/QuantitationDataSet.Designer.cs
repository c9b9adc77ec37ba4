#pragma warning disable 1591

namespace TallaNor {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class QuantitationDataSet : global::System.Data.DataSet {

        ///<summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        public partial class BatchDataTable : global::System.Data.TypedTableBase<BatchRow> {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public BatchRow AddBatchRow(short BatchID, short SampleID, System.DateTime AcqDateTime, System.DateTimeOffset AcqDateTimeLocal, string AcqMethodFileName, string AcqMethodPathName, string AcqOperator, string BalanceOverride, string Barcode, short CalibrationReferenceSampleID, string Comment, bool Completed, System.DateTime DADateTime, string DAMethodFileName, string DAMethodPathName, string DataFileName, string DataPathName, double Dilution, bool DualInjector, System.DateTime DualInjectorAcqDateTime, string DualInjectorBarcode, string DualInjectorExpectedBarcode, int DualInjectorVial, double DualInjectorVolume, double EquilibrationTime, string ExpectedBarcode, string GraphicSampleChromatogram, int InjectionsPerPosition, double InjectorVolume, string InstrumentName, string InstrumentType, double ISTDDilution, string LevelName, bool Locked, double MatrixSpikeDilution, string MatrixSpikeGroup, string MatrixType, string OutlierCCTime, string PlateCode, string PlatePosition, string QuantitationMessage, string RackCode, string RackPosition, string RunStartValvePositionDescription, string RunStartValvePositionNumber, string RunStopValvePositionDescription, string RunStopValvePositionNumber, double SampleAmount, bool SampleApproved, string SampleGroup, string SampleFile, string SampleName, string SamplePosition, string SamplePrepFileName, string SamplePrepPathName, string SampleType, System.DateTime SamplingDateTime, double SamplingTime, string SequenceFileName, string SequencePathName, double SurrogateDilution, double TotalSampleAmount, System.DateTime TuneFileLastTimeStamp, string TuneFileName, string TunePathName, string TrayName, string UserDefined, string UserDefined1, string UserDefined2, string UserDefined3, string UserDefined4, string UserDefined5, string UserDefined6, string UserDefined7, string UserDefined8, string UserDefined9, int Vial) {
                BatchRow rowBatchRow = ((BatchRow)(this.NewRow()));
                object[] columnValuesArray = new object[] {
                        BatchID,
                        SampleID,
                        AcqDateTime,
                        AcqDateTimeLocal,
                        AcqMethodFileName,
                        AcqMethodPathName,
                        AcqOperator,
                        BalanceOverride,
                        Barcode,
                        CalibrationReferenceSampleID,
                        Comment,
                        Completed,
                        DADateTime,
                        DAMethodFileName,
                        DAMethodPathName,
                        DataFileName,
                        DataPathName,
                        Dilution,
                        DualInjector,
                        DualInjectorAcqDateTime,
                        DualInjectorBarcode,
                        DualInjectorExpectedBarcode,
                        DualInjectorVial,
                        DualInjectorVolume,
                        EquilibrationTime,
                        ExpectedBarcode,
                        GraphicSampleChromatogram,
                        InjectionsPerPosition,
                        InjectorVolume,
                        InstrumentName,
                        InstrumentType,
                        ISTDDilution,
                        LevelName,
                        Locked,
                        MatrixSpikeDilution,
                        MatrixSpikeGroup,
                        MatrixType,
                        OutlierCCTime,
                        PlateCode,
                        PlatePosition,
                        QuantitationMessage,
                        RackCode,
                        RackPosition,
                        RunStartValvePositionDescription,
                        RunStartValvePositionNumber,
                        RunStopValvePositionDescription,
                        RunStopValvePositionNumber,
                        SampleAmount,
                        SampleApproved,
                        SampleGroup,
                        SampleFile,
                        SampleName,
                        SamplePosition,
                        SamplePrepFileName,
                        SamplePrepPathName,
                        SampleType,
                        SamplingDateTime,
                        SamplingTime,
                        SequenceFileName,
                        SequencePathName,
                        SurrogateDilution,
                        TotalSampleAmount,
                        TuneFileLastTimeStamp,
                        TuneFileName,
                        TunePathName,
                        TrayName,
                        UserDefined,
                        UserDefined1,
                        UserDefined2,
                        UserDefined3,
                        UserDefined4,
                        UserDefined5,
                        UserDefined6,
                        UserDefined7,
                        UserDefined8,
                        UserDefined9,
                        Vial};
                rowBatchRow.ItemArray = columnValuesArray;
                this.Rows.Add(rowBatchRow);
                return rowBatchRow;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public BatchRow FindByBatchIDSampleID(short BatchID, short SampleID) {
                return ((BatchRow)(this.Rows.Find(new object[] {
                            BatchID,
                            SampleID})));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public override global::System.Data.DataTable Clone() {
                BatchDataTable cln = ((BatchDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override global::System.Data.DataTable CreateInstance() {
                return new BatchDataTable();
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            internal void InitVars() {
                this.columnBatchID = base.Columns["BatchID"];
                this.columnSampleID = base.Columns["SampleID"];
                this.columnAcqDateTime = base.Columns["AcqDateTime"];
                this.columnAcqDateTimeLocal = base.Columns["AcqDateTimeLocal"];
                this.columnAcqMethodFileName = base.Columns["AcqMethodFileName"];
                this.columnAcqMethodPathName = base.Columns["AcqMethodPathName"];
                this.columnAcqOperator = base.Columns["AcqOperator"];
                this.columnBalanceOverride = base.Columns["BalanceOverride"];
                this.columnBarcode = base.Columns["Barcode"];
                this.columnCalibrationReferenceSampleID = base.Columns["CalibrationReferenceSampleID"];
                this.columnComment = base.Columns["Comment"];
                this.columnCompleted = base.Columns["Completed"];
                this.columnDADateTime = base.Columns["DADateTime"];
                this.columnDAMethodFileName = base.Columns["DAMethodFileName"];
                this.columnDAMethodPathName = base.Columns["DAMethodPathName"];
                this.columnDataFileName = base.Columns["DataFileName"];
                this.columnDataPathName = base.Columns["DataPathName"];
                this.columnDilution = base.Columns["Dilution"];
                this.columnDualInjector = base.Columns["DualInjector"];
                this.columnDualInjectorAcqDateTime = base.Columns["DualInjectorAcqDateTime"];
                this.columnDualInjectorBarcode = base.Columns["DualInjectorBarcode"];
                this.columnDualInjectorExpectedBarcode = base.Columns["DualInjectorExpectedBarcode"];
                this.columnDualInjectorVial = base.Columns["DualInjectorVial"];
                this.columnDualInjectorVolume = base.Columns["DualInjectorVolume"];
                this.columnEquilibrationTime = base.Columns["EquilibrationTime"];
                this.columnExpectedBarcode = base.Columns["ExpectedBarcode"];
                this.columnGraphicSampleChromatogram = base.Columns["GraphicSampleChromatogram"];
                this.columnInjectionsPerPosition = base.Columns["InjectionsPerPosition"];
                this.columnInjectorVolume = base.Columns["InjectorVolume"];
                this.columnInstrumentName = base.Columns["InstrumentName"];
                this.columnInstrumentType = base.Columns["InstrumentType"];
                this.columnISTDDilution = base.Columns["ISTDDilution"];
                this.columnLevelName = base.Columns["LevelName"];
                this.columnLocked = base.Columns["Locked"];
                this.columnMatrixSpikeDilution = base.Columns["MatrixSpikeDilution"];
                this.columnMatrixSpikeGroup = base.Columns["MatrixSpikeGroup"];
                this.columnMatrixType = base.Columns["MatrixType"];
                this.columnOutlierCCTime = base.Columns["OutlierCCTime"];
                this.columnPlateCode = base.Columns["PlateCode"];
                this.columnPlatePosition = base.Columns["PlatePosition"];
                this.columnQuantitationMessage = base.Columns["QuantitationMessage"];
                this.columnRackCode = base.Columns["RackCode"];
                this.columnRackPosition = base.Columns["RackPosition"];
                this.columnRunStartValvePositionDescription = base.Columns["RunStartValvePositionDescription"];
                this.columnRunStartValvePositionNumber = base.Columns["RunStartValvePositionNumber"];
                this.columnRunStopValvePositionDescription = base.Columns["RunStopValvePositionDescription"];
                this.columnRunStopValvePositionNumber = base.Columns["RunStopValvePositionNumber"];
                this.columnSampleAmount = base.Columns["SampleAmount"];
                this.columnSampleApproved = base.Columns["SampleApproved"];
                this.columnSampleGroup = base.Columns["SampleGroup"];
                this.columnSampleFile = base.Columns["SampleFile"];
                this.columnSampleName = base.Columns["SampleName"];
                this.columnSamplePosition = base.Columns["SamplePosition"];
                this.columnSamplePrepFileName = base.Columns["SamplePrepFileName"];
                this.columnSamplePrepPathName = base.Columns["SamplePrepPathName"];
                this.columnSampleType = base.Columns["SampleType"];
                this.columnSamplingDateTime = base.Columns["SamplingDateTime"];
                this.columnSamplingTime = base.Columns["SamplingTime"];
                this.columnSequenceFileName = base.Columns["SequenceFileName"];
                this.columnSequencePathName = base.Columns["SequencePathName"];
                this.columnSurrogateDilution = base.Columns["SurrogateDilution"];
                this.columnTotalSampleAmount = base.Columns["TotalSampleAmount"];
                this.columnTuneFileLastTimeStamp = base.Columns["TuneFileLastTimeStamp"];
                this.columnTuneFileName = base.Columns["TuneFileName"];
                this.columnTunePathName = base.Columns["TunePathName"];
                this.columnTrayName = base.Columns["TrayName"];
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
                this.columnVial = base.Columns["Vial"];
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            private void InitClass() {
                this.columnBatchID = new global::System.Data.DataColumn("BatchID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBatchID);
                this.columnSampleID = new global::System.Data.DataColumn("SampleID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleID);
                this.columnAcqDateTime = new global::System.Data.DataColumn("AcqDateTime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAcqDateTime);
                this.columnAcqDateTimeLocal = new global::System.Data.DataColumn("AcqDateTimeLocal", typeof(global::System.DateTimeOffset), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAcqDateTimeLocal);
                this.columnAcqMethodFileName = new global::System.Data.DataColumn("AcqMethodFileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAcqMethodFileName);
                this.columnAcqMethodPathName = new global::System.Data.DataColumn("AcqMethodPathName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAcqMethodPathName);
                this.columnAcqOperator = new global::System.Data.DataColumn("AcqOperator", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAcqOperator);
                this.columnBalanceOverride = new global::System.Data.DataColumn("BalanceOverride", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBalanceOverride);
                this.columnBarcode = new global::System.Data.DataColumn("Barcode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBarcode);
                this.columnCalibrationReferenceSampleID = new global::System.Data.DataColumn("CalibrationReferenceSampleID", typeof(short), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCalibrationReferenceSampleID);
                this.columnComment = new global::System.Data.DataColumn("Comment", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnComment);
                this.columnCompleted = new global::System.Data.DataColumn("Completed", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCompleted);
                this.columnDADateTime = new global::System.Data.DataColumn("DADateTime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDADateTime);
                this.columnDAMethodFileName = new global::System.Data.DataColumn("DAMethodFileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDAMethodFileName);
                this.columnDAMethodPathName = new global::System.Data.DataColumn("DAMethodPathName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDAMethodPathName);
                this.columnDataFileName = new global::System.Data.DataColumn("DataFileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDataFileName);
                this.columnDataPathName = new global::System.Data.DataColumn("DataPathName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDataPathName);
                this.columnDilution = new global::System.Data.DataColumn("Dilution", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDilution);
                this.columnDualInjector = new global::System.Data.DataColumn("DualInjector", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDualInjector);
                this.columnDualInjectorAcqDateTime = new global::System.Data.DataColumn("DualInjectorAcqDateTime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDualInjectorAcqDateTime);
                this.columnDualInjectorBarcode = new global::System.Data.DataColumn("DualInjectorBarcode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDualInjectorBarcode);
                this.columnDualInjectorExpectedBarcode = new global::System.Data.DataColumn("DualInjectorExpectedBarcode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDualInjectorExpectedBarcode);
                this.columnDualInjectorVial = new global::System.Data.DataColumn("DualInjectorVial", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDualInjectorVial);
                this.columnDualInjectorVolume = new global::System.Data.DataColumn("DualInjectorVolume", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDualInjectorVolume);
                this.columnEquilibrationTime = new global::System.Data.DataColumn("EquilibrationTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnEquilibrationTime);
                this.columnExpectedBarcode = new global::System.Data.DataColumn("ExpectedBarcode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExpectedBarcode);
                this.columnGraphicSampleChromatogram = new global::System.Data.DataColumn("GraphicSampleChromatogram", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnGraphicSampleChromatogram);
                this.columnInjectionsPerPosition = new global::System.Data.DataColumn("InjectionsPerPosition", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInjectionsPerPosition);
                this.columnInjectorVolume = new global::System.Data.DataColumn("InjectorVolume", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInjectorVolume);
                this.columnInstrumentName = new global::System.Data.DataColumn("InstrumentName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInstrumentName);
                this.columnInstrumentType = new global::System.Data.DataColumn("InstrumentType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnInstrumentType);
                this.columnISTDDilution = new global::System.Data.DataColumn("ISTDDilution", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnISTDDilution);
                this.columnLevelName = new global::System.Data.DataColumn("LevelName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLevelName);
                this.columnLocked = new global::System.Data.DataColumn("Locked", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocked);
                this.columnMatrixSpikeDilution = new global::System.Data.DataColumn("MatrixSpikeDilution", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatrixSpikeDilution);
                this.columnMatrixSpikeGroup = new global::System.Data.DataColumn("MatrixSpikeGroup", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatrixSpikeGroup);
                this.columnMatrixType = new global::System.Data.DataColumn("MatrixType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMatrixType);
                this.columnOutlierCCTime = new global::System.Data.DataColumn("OutlierCCTime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOutlierCCTime);
                this.columnPlateCode = new global::System.Data.DataColumn("PlateCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPlateCode);
                this.columnPlatePosition = new global::System.Data.DataColumn("PlatePosition", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPlatePosition);
                this.columnQuantitationMessage = new global::System.Data.DataColumn("QuantitationMessage", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQuantitationMessage);
                this.columnRackCode = new global::System.Data.DataColumn("RackCode", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRackCode);
                this.columnRackPosition = new global::System.Data.DataColumn("RackPosition", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRackPosition);
                this.columnRunStartValvePositionDescription = new global::System.Data.DataColumn("RunStartValvePositionDescription", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRunStartValvePositionDescription);
                this.columnRunStartValvePositionNumber = new global::System.Data.DataColumn("RunStartValvePositionNumber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRunStartValvePositionNumber);
                this.columnRunStopValvePositionDescription = new global::System.Data.DataColumn("RunStopValvePositionDescription", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRunStopValvePositionDescription);
                this.columnRunStopValvePositionNumber = new global::System.Data.DataColumn("RunStopValvePositionNumber", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRunStopValvePositionNumber);
                this.columnSampleAmount = new global::System.Data.DataColumn("SampleAmount", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleAmount);
                this.columnSampleApproved = new global::System.Data.DataColumn("SampleApproved", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleApproved);
                this.columnSampleGroup = new global::System.Data.DataColumn("SampleGroup", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleGroup);
                this.columnSampleFile = new global::System.Data.DataColumn("SampleFile", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleFile);
                this.columnSampleName = new global::System.Data.DataColumn("SampleName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleName);
                this.columnSamplePosition = new global::System.Data.DataColumn("SamplePosition", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSamplePosition);
                this.columnSamplePrepFileName = new global::System.Data.DataColumn("SamplePrepFileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSamplePrepFileName);
                this.columnSamplePrepPathName = new global::System.Data.DataColumn("SamplePrepPathName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSamplePrepPathName);
                this.columnSampleType = new global::System.Data.DataColumn("SampleType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSampleType);
                this.columnSamplingDateTime = new global::System.Data.DataColumn("SamplingDateTime", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSamplingDateTime);
                this.columnSamplingTime = new global::System.Data.DataColumn("SamplingTime", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSamplingTime);
                this.columnSequenceFileName = new global::System.Data.DataColumn("SequenceFileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSequenceFileName);
                this.columnSequencePathName = new global::System.Data.DataColumn("SequencePathName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSequencePathName);
                this.columnSurrogateDilution = new global::System.Data.DataColumn("SurrogateDilution", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSurrogateDilution);
                this.columnTotalSampleAmount = new global::System.Data.DataColumn("TotalSampleAmount", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTotalSampleAmount);
                this.columnTuneFileLastTimeStamp = new global::System.Data.DataColumn("TuneFileLastTimeStamp", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTuneFileLastTimeStamp);
                this.columnTuneFileName = new global::System.Data.DataColumn("TuneFileName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTuneFileName);
                this.columnTunePathName = new global::System.Data.DataColumn("TunePathName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTunePathName);
                this.columnTrayName = new global::System.Data.DataColumn("TrayName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTrayName);
                this.columnUserDefined = new global::System.Data.DataColumn("UserDefined", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined);
                this.columnUserDefined1 = new global::System.Data.DataColumn("UserDefined1", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined1);
                this.columnUserDefined2 = new global::System.Data.DataColumn("UserDefined2", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined2);
                this.columnUserDefined3 = new global::System.Data.DataColumn("UserDefined3", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined3);
                this.columnUserDefined4 = new global::System.Data.DataColumn("UserDefined4", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined4);
                this.columnUserDefined5 = new global::System.Data.DataColumn("UserDefined5", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined5);
                this.columnUserDefined6 = new global::System.Data.DataColumn("UserDefined6", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined6);
                this.columnUserDefined7 = new global::System.Data.DataColumn("UserDefined7", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined7);
                this.columnUserDefined8 = new global::System.Data.DataColumn("UserDefined8", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined8);
                this.columnUserDefined9 = new global::System.Data.DataColumn("UserDefined9", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserDefined9);
                this.columnVial = new global::System.Data.DataColumn("Vial", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVial);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("BatchKey", new global::System.Data.DataColumn[] {
                                this.columnBatchID,
                                this.columnSampleID}, true));
                this.columnBatchID.AllowDBNull = false;
                this.columnSampleID.AllowDBNull = false;
                this.columnCompleted.DefaultValue = false;
                this.columnLocked.DefaultValue = false;
                this.columnSampleApproved.DefaultValue = false;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public BatchRow NewBatchRow() {
                return ((BatchRow)(this.NewRow()));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new BatchRow(builder);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override global::System.Type GetRowType() {
                return typeof(BatchRow);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.BatchRowChanged != null)) {
                    this.BatchRowChanged(this, new BatchRowChangeEvent(((BatchRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.BatchRowChanging != null)) {
                    this.BatchRowChanging(this, new BatchRowChangeEvent(((BatchRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.BatchRowDeleted != null)) {
                    this.BatchRowDeleted(this, new BatchRowChangeEvent(((BatchRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.BatchRowDeleting != null)) {
                    this.BatchRowDeleting(this, new BatchRowChangeEvent(((BatchRow)(e.Row)), e.Action));
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
            public void RemoveBatchRow(BatchRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

#pragma warning restore 1591
