using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace TallaNor
{

	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable()]
	[DebuggerStepThrough()]
	[DesignerCategory("code")]
	[XmlType(AnonymousType = true, Namespace = "Quantitation")]
	public class QuantitationDataSetCalibration
	{
		private short _batchIdField;
		
		private short _sampleIdField;
		
		private short _compoundIdField;
		
		private short _levelIdField;
		
		private System.DateTime _calibrationStdAcquisitionDateTimeField;
		
		private bool _calibrationStdAcquisitionDateTimeFieldSpecified;
		
		private string _calibrationStdPathNameField;
		
		private string _calibrationTypeField;
		
		private double _levelAverageCounterField;
		
		private bool _levelAverageCounterFieldSpecified;
		
		private double _levelConcentrationField;

		private bool _levelConcentrationFieldSpecified;

		private bool _levelEnableField;

		private System.DateTime _levelLastUpdateTimeField;

		private bool _levelLastUpdateTimeFieldSpecified;

		private string _levelNameField;

		private double _levelResponseField;

		private bool _levelResponseFieldSpecified;

		private double _levelResponseFactorField;

		private bool _levelResponseFactorFieldSpecified;

		private double _levelRsdField;

		private bool _levelRsdFieldSpecified;

		public QuantitationDataSetCalibration()
		{
			this._levelEnableField = true;
		}

		public short BatchId
		{
			get => this._batchIdField;
			set => this._batchIdField = value;
		}

		public short SampleId
		{
			get => this._sampleIdField;
			set => this._sampleIdField = value;
		}

		public short CompoundId
		{
			get => this._compoundIdField;
			set => this._compoundIdField = value;
		}

		public short LevelId
		{
			get => this._levelIdField;
			set => this._levelIdField = value;
		}

		public System.DateTime CalibrationStdAcquisitionDateTime
		{
			get => this._calibrationStdAcquisitionDateTimeField;
			set => this._calibrationStdAcquisitionDateTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CalibrationStdAcquisitionDateTimeSpecified
		{
			get => this._calibrationStdAcquisitionDateTimeFieldSpecified;
			set => this._calibrationStdAcquisitionDateTimeFieldSpecified = value;
		}

		public string CalibrationStdPathName
		{
			get => this._calibrationStdPathNameField;
			set => this._calibrationStdPathNameField = value;
		}

		public string CalibrationType
		{
			get => this._calibrationTypeField;
			set => this._calibrationTypeField = value;
		}

		public double LevelAverageCounter
		{
			get => this._levelAverageCounterField;
			set => this._levelAverageCounterField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LevelAverageCounterSpecified
		{
			get => this._levelAverageCounterFieldSpecified;
			set => this._levelAverageCounterFieldSpecified = value;
		}

		public double LevelConcentration
		{
			get => this._levelConcentrationField;
			set => this._levelConcentrationField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LevelConcentrationSpecified
		{
			get => this._levelConcentrationFieldSpecified;
			set => this._levelConcentrationFieldSpecified = value;
		}

		[System.ComponentModel.DefaultValueAttribute(true)]
		public bool LevelEnable
		{
			get => this._levelEnableField;
			set => this._levelEnableField = value;
		}

		public System.DateTime LevelLastUpdateTime
		{
			get => this._levelLastUpdateTimeField;
			set => this._levelLastUpdateTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LevelLastUpdateTimeSpecified
		{
			get => this._levelLastUpdateTimeFieldSpecified;
			set => this._levelLastUpdateTimeFieldSpecified = value;
		}

		public string LevelName
		{
			get => this._levelNameField;
			set => this._levelNameField = value;
		}

		public double LevelResponse
		{
			get => this._levelResponseField;
			set => this._levelResponseField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LevelResponseSpecified
		{
			get => this._levelResponseFieldSpecified;
			set => this._levelResponseFieldSpecified = value;
		}

		public double LevelResponseFactor
		{
			get => this._levelResponseFactorField;
			set => this._levelResponseFactorField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LevelResponseFactorSpecified
		{
			get => this._levelResponseFactorFieldSpecified;
			set => this._levelResponseFactorFieldSpecified = value;
		}

		public double LevelRsd
		{
			get => this._levelRsdField;
			set => this._levelRsdField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool LevelRsdSpecified
		{
			get => this._levelRsdFieldSpecified;
			set => this._levelRsdFieldSpecified = value;
		}
	}
}
