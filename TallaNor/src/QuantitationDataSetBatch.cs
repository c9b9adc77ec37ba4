/*
 * Holds one sample row of a batch as plain get/set properties over private fields, in the form
 * System.Xml.Serialization.XmlSerializer expects. No property validates, converts or derives
 * anything: each one stores and returns its field unchanged. Value-type members that may be absent
 * from the XML are paired with a bool XSpecified property. The serializer reads that flag to
 * decide whether to write the element, and sets it when it reads one. Three flags rely on
 * DefaultValue(false) instead, so they appear only when true, and strings need no flag because a
 * null string is left out.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TallaNor
{
	/// <summary>
	/// Nothing links one property to another, so each XSpecified flag must be kept in step with its
	/// value by hand. Setting AcqDateTime alone leaves AcqDateTimeSpecified false, and the time is
	/// dropped on output.
	/// </summary>
	public class QuantitationDataSetBatch
	{
		/// <summary>
		/// BatchId and SampleId have no Specified partner and no default, so they are written on
		/// every serialization, even when 0. Being short, they are limited to -32768..32767.
		/// </summary>
		private short obatchIdField;
		private short osampleIdField;
		/// <summary>
		/// Holds default(DateTime), which is DateTime.MinValue, until assigned. Any value here
		/// stays out of the XML while the flag on the next line is false.
		/// </summary>
		private System.DateTime oacqDateTimeField;
		private bool oacqDateTimeFieldSpecified;
		/// <summary>
		/// Typed as object, so its content is not fixed at compile time. A value of a type the
		/// XmlSerializer does not know makes serialization throw instead of being written.
		/// </summary>
		private object oacqDateTimeLocalField;
		private string oacqMethodFileNameField;
		private string oacqMethodPathNameField;
		private string oacqOperatorField;
		private string obalanceOverrideField;
		private string obarcodeField;
		/// <summary>
		/// Unlike BatchId and SampleId, this id has a Specified flag, so a sample with no
		/// calibration reference can be told apart from one that refers to id 0.
		/// </summary>
		private short ocalibrationReferenceSampleIdField;
		private bool ocalibrationReferenceSampleIdFieldSpecified;
		private string ocommentField;
		/// <summary>
		/// This field, olockedField and osampleApprovedField back the three properties marked
		/// DefaultValue(false). Their false state is never written, so reading XML that lacks them
		/// gives false again.
		/// </summary>
		private bool ocompletedField;
		private System.DateTime odaDateTimeField;
		private bool odaDateTimeFieldSpecified;
		private string odaMethodFileNameField;
		private string odaMethodPathNameField;
		private string odataFileNameField;
		private string odataPathNameField;
		/// <summary>
		/// Each double paired with a Specified flag reads 0.0 when unset. Only the flag tells a
		/// missing value from a real 0.
		/// </summary>
		private double odilutionField;
		private bool odilutionFieldSpecified;
		/// <summary>
		/// This bool has a Specified partner rather than a DefaultValue, so an unset false and an
		/// explicit false stay distinct. The false is written only when DualInjectorSpecified is
		/// true.
		/// </summary>
		private bool odualInjectorField;
		private bool odualInjectorFieldSpecified;
		private System.DateTime odualInjectorAcqDateTimeField;
		private bool odualInjectorAcqDateTimeFieldSpecified;
		private string odualInjectorBarcodeField;
		private string odualInjectorExpectedBarcodeField;
		private int odualInjectorVialField;
		private bool odualInjectorVialFieldSpecified;
		private double odualInjectorVolumeField;
		private bool odualInjectorVolumeFieldSpecified;
		private double oequilibrationTimeField;
		private bool oequilibrationTimeFieldSpecified;
		private string oexpectedBarcodeField;
		private string ographicSampleChromatogramField;
		private int oinjectionsPerPositionField;
		private bool oinjectionsPerPositionFieldSpecified;
		private double oinjectorVolumeField;
		private bool oinjectorVolumeFieldSpecified;
		private string oinstrumentNameField;
		private string oinstrumentTypeField;
		private double oistdDilutionField;
		private bool oistdDilutionFieldSpecified;
		private string olevelNameField;
		private bool olockedField;
		private double omatrixSpikeDilutionField;
		private bool omatrixSpikeDilutionFieldSpecified;
		private string omatrixSpikeGroupField;
		private string omatrixTypeField;
		private string ooutlierCcTimeField;
		private string oplateCodeField;
		private string oplatePositionField;
		private string oquantitationMessageField;
		private string orackCodeField;
		private string orackPositionField;
		private string orunStartValvePositionDescriptionField;
		private string orunStartValvePositionNumberField;
		private string orunStopValvePositionDescriptionField;
		private string orunStopValvePositionNumberField;
		private double osampleAmountField;
		private bool osampleAmountFieldSpecified;
		private bool osampleApprovedField;
		private string osampleGroupField;
		private string osampleFileField;
		private string osampleNameField;
		private string osamplePositionField;
		private string osamplePrepFileNameField;
		private string osamplePrepPathNameField;
		private string osampleTypeField;
		private System.DateTime osamplingDateTimeField;
		private bool osamplingDateTimeFieldSpecified;
		private double osamplingTimeField;
		private bool osamplingTimeFieldSpecified;
		private string osequenceFileNameField;
		private string osequencePathNameField;
		private double osurrogateDilutionField;
		private bool osurrogateDilutionFieldSpecified;
		private double ototalSampleAmountField;
		private bool ototalSampleAmountFieldSpecified;
		private System.DateTime otuneFileLastTimeStampField;
		private bool otuneFileLastTimeStampFieldSpecified;
		private string otuneFileNameField;
		private string otunePathNameField;
		private string otrayNameField;
		private string ouserDefinedField;
		private string ouserDefined1Field;
		private string ouserDefined2Field;
		private string ouserDefined3Field;
		private string ouserDefined4Field;
		private string ouserDefined5Field;
		private string ouserDefined6Field;
		private string ouserDefined7Field;
		private string ouserDefined8Field;
		private string ouserDefined9Field;
		/// <summary>
		/// The last value/flag pair. Like every pair above, the int reads 0 whenever the flag was
		/// never set.
		/// </summary>
		private int ovialField;
		private bool ovialFieldSpecified;

		/// <summary>
		/// Assigns false to the three flags that carry DefaultValue(false). The runtime already
		/// zeroes fields, so the values do not change, but the start state stays equal to the
		/// declared default. XmlSerializer compares against that default when it decides to skip
		/// writing these flags.
		/// </summary>
		public QuantitationDataSetBatch()
		{
			this.Completed = false;
			this.Locked = false;
			this.SampleApproved = false;
		}

		/// <summary>
		/// A plain pass-through with no Specified partner, so a freshly built instance serializes
		/// BatchId as 0.
		/// </summary>
		public short BatchId
		{
			get => this.obatchIdField;
			set => this.obatchIdField = value;
		}

		public short SampleId
		{
			get => this.osampleIdField;
			set => this.osampleIdField = value;
		}

		/// <summary>
		/// Example: assigning a time here without also setting AcqDateTimeSpecified = true leaves
		/// the element out of the XML. Reading that XML back then yields DateTime.MinValue with the
		/// flag false.
		/// </summary>
		public System.DateTime AcqDateTime
		{
			get => this.oacqDateTimeField;
			set => this.oacqDateTimeField = value;
		}

		/// <summary>
		/// XmlIgnore stops the flag from being written as its own element. XmlSerializer still
		/// finds it by its name, AcqDateTime plus Specified, and uses it to gate AcqDateTime in
		/// both directions.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool AcqDateTimeSpecified
		{
			get => this.oacqDateTimeFieldSpecified;
			set => this.oacqDateTimeFieldSpecified = value;
		}

		/// <summary>
		/// No conversion between this and AcqDateTime takes place here; the two are stored
		/// independently and may disagree.
		/// </summary>
		public object AcqDateTimeLocal
		{
			get => this.oacqDateTimeLocalField;
			set => this.oacqDateTimeLocalField = value;
		}

		public string AcqMethodFileName
		{
			get => this.oacqMethodFileNameField;
			set => this.oacqMethodFileNameField = value;
		}

		public string AcqMethodPathName
		{
			get => this.oacqMethodPathNameField;
			set => this.oacqMethodPathNameField = value;
		}

		public string AcqOperator
		{
			get => this.oacqOperatorField;
			set => this.oacqOperatorField = value;
		}

		public string BalanceOverride
		{
			get => this.obalanceOverrideField;
			set => this.obalanceOverrideField = value;
		}

		public string Barcode
		{
			get => this.obarcodeField;
			set => this.obarcodeField = value;
		}

		/// <summary>
		/// Read together with CalibrationReferenceSampleIdSpecified. When the flag is false the
		/// stored short, 0 by default, is not serialized and should not be read as a sample id.
		/// </summary>
		public short CalibrationReferenceSampleId
		{
			get => this.ocalibrationReferenceSampleIdField;
			set => this.ocalibrationReferenceSampleIdField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool CalibrationReferenceSampleIdSpecified
		{
			get => this.ocalibrationReferenceSampleIdFieldSpecified;
			set => this.ocalibrationReferenceSampleIdFieldSpecified = value;
		}

		public string Comment
		{
			get => this.ocommentField;
			set => this.ocommentField = value;
		}

		/// <summary>
		/// With DefaultValue(false), XmlSerializer writes Completed only when it is true. Changing
		/// the attribute or the constructor's assignment separately would make a fresh object's
		/// false state start appearing in the output.
		/// </summary>
		[DefaultValue(false)]
		public bool Completed
		{
			get => this.ocompletedField;
			set => this.ocompletedField = value;
		}

		/// <summary>
		/// Same pattern as AcqDateTime: DaDateTimeSpecified must be true for this value to reach
		/// the XML.
		/// </summary>
		public System.DateTime DaDateTime
		{
			get => this.odaDateTimeField;
			set => this.odaDateTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DaDateTimeSpecified
		{
			get => this.odaDateTimeFieldSpecified;
			set => this.odaDateTimeFieldSpecified = value;
		}

		public string DaMethodFileName
		{
			get => this.odaMethodFileNameField;
			set => this.odaMethodFileNameField = value;
		}

		public string DaMethodPathName
		{
			get => this.odaMethodPathNameField;
			set => this.odaMethodPathNameField = value;
		}

		public string DataFileName
		{
			get => this.odataFileNameField;
			set => this.odataFileNameField = value;
		}

		public string DataPathName
		{
			get => this.odataPathNameField;
			set => this.odataPathNameField = value;
		}

		/// <summary>
		/// Stored as given, with no range check. Zero, negative or NaN values are accepted and
		/// serialized whenever DilutionSpecified is true.
		/// </summary>
		public double Dilution
		{
			get => this.odilutionField;
			set => this.odilutionField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DilutionSpecified
		{
			get => this.odilutionFieldSpecified;
			set => this.odilutionFieldSpecified = value;
		}

		/// <summary>
		/// DualInjector does not gate the DualInjector* members that follow. Each of them carries
		/// its own Specified flag and is written according to that flag alone.
		/// </summary>
		public bool DualInjector
		{
			get => this.odualInjectorField;
			set => this.odualInjectorField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DualInjectorSpecified
		{
			get => this.odualInjectorFieldSpecified;
			set => this.odualInjectorFieldSpecified = value;
		}

		public System.DateTime DualInjectorAcqDateTime
		{
			get => this.odualInjectorAcqDateTimeField;
			set => this.odualInjectorAcqDateTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DualInjectorAcqDateTimeSpecified
		{
			get => this.odualInjectorAcqDateTimeFieldSpecified;
			set => this.odualInjectorAcqDateTimeFieldSpecified = value;
		}

		public string DualInjectorBarcode
		{
			get => this.odualInjectorBarcodeField;
			set => this.odualInjectorBarcodeField = value;
		}

		public string DualInjectorExpectedBarcode
		{
			get => this.odualInjectorExpectedBarcodeField;
			set => this.odualInjectorExpectedBarcodeField = value;
		}

		/// <summary>
		/// Stored as int with no bounds check. Like Vial, it is serialized only when its own
		/// Specified flag is set.
		/// </summary>
		public int DualInjectorVial
		{
			get => this.odualInjectorVialField;
			set => this.odualInjectorVialField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DualInjectorVialSpecified
		{
			get => this.odualInjectorVialFieldSpecified;
			set => this.odualInjectorVialFieldSpecified = value;
		}

		public double DualInjectorVolume
		{
			get => this.odualInjectorVolumeField;
			set => this.odualInjectorVolumeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DualInjectorVolumeSpecified
		{
			get => this.odualInjectorVolumeFieldSpecified;
			set => this.odualInjectorVolumeFieldSpecified = value;
		}

		public double EquilibrationTime
		{
			get => this.oequilibrationTimeField;
			set => this.oequilibrationTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool EquilibrationTimeSpecified
		{
			get => this.oequilibrationTimeFieldSpecified;
			set => this.oequilibrationTimeFieldSpecified = value;
		}

		public string ExpectedBarcode
		{
			get => this.oexpectedBarcodeField;
			set => this.oexpectedBarcodeField = value;
		}

		public string GraphicSampleChromatogram
		{
			get => this.ographicSampleChromatogramField;
			set => this.ographicSampleChromatogramField = value;
		}

		/// <summary>
		/// The count is not validated, so 0 or a negative number is kept and written as long as
		/// InjectionsPerPositionSpecified is true.
		/// </summary>
		public int InjectionsPerPosition
		{
			get => this.oinjectionsPerPositionField;
			set => this.oinjectionsPerPositionField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool InjectionsPerPositionSpecified
		{
			get => this.oinjectionsPerPositionFieldSpecified;
			set => this.oinjectionsPerPositionFieldSpecified = value;
		}

		public double InjectorVolume
		{
			get => this.oinjectorVolumeField;
			set => this.oinjectorVolumeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool InjectorVolumeSpecified
		{
			get => this.oinjectorVolumeFieldSpecified;
			set => this.oinjectorVolumeFieldSpecified = value;
		}

		public string InstrumentName
		{
			get => this.oinstrumentNameField;
			set => this.oinstrumentNameField = value;
		}

		public string InstrumentType
		{
			get => this.oinstrumentTypeField;
			set => this.oinstrumentTypeField = value;
		}

		public double IstdDilution
		{
			get => this.oistdDilutionField;
			set => this.oistdDilutionField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool IstdDilutionSpecified
		{
			get => this.oistdDilutionFieldSpecified;
			set => this.oistdDilutionFieldSpecified = value;
		}

		public string LevelName
		{
			get => this.olevelNameField;
			set => this.olevelNameField = value;
		}

		/// <summary>
		/// Only a stored flag. No setter here checks Locked before changing other properties, so it
		/// blocks nothing by itself.
		/// </summary>
		[DefaultValue(false)]
		public bool Locked
		{
			get => this.olockedField;
			set => this.olockedField = value;
		}

		public double MatrixSpikeDilution
		{
			get => this.omatrixSpikeDilutionField;
			set => this.omatrixSpikeDilutionField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool MatrixSpikeDilutionSpecified
		{
			get => this.omatrixSpikeDilutionFieldSpecified;
			set => this.omatrixSpikeDilutionFieldSpecified = value;
		}

		public string MatrixSpikeGroup
		{
			get => this.omatrixSpikeGroupField;
			set => this.omatrixSpikeGroupField = value;
		}

		public string MatrixType
		{
			get => this.omatrixTypeField;
			set => this.omatrixTypeField = value;
		}

		/// <summary>
		/// Typed as string, so whatever text is assigned is kept as is with no time parsing.
		/// </summary>
		public string OutlierCcTime
		{
			get => this.ooutlierCcTimeField;
			set => this.ooutlierCcTimeField = value;
		}

		public string PlateCode
		{
			get => this.oplateCodeField;
			set => this.oplateCodeField = value;
		}

		public string PlatePosition
		{
			get => this.oplatePositionField;
			set => this.oplatePositionField = value;
		}

		public string QuantitationMessage
		{
			get => this.oquantitationMessageField;
			set => this.oquantitationMessageField = value;
		}

		public string RackCode
		{
			get => this.orackCodeField;
			set => this.orackCodeField = value;
		}

		public string RackPosition
		{
			get => this.orackPositionField;
			set => this.orackPositionField = value;
		}

		public string RunStartValvePositionDescription
		{
			get => this.orunStartValvePositionDescriptionField;
			set => this.orunStartValvePositionDescriptionField = value;
		}

		/// <summary>
		/// Held as text even though the name says number, and no parsing happens here. The same
		/// holds for RunStopValvePositionNumber.
		/// </summary>
		public string RunStartValvePositionNumber
		{
			get => this.orunStartValvePositionNumberField;
			set => this.orunStartValvePositionNumberField = value;
		}

		public string RunStopValvePositionDescription
		{
			get => this.orunStopValvePositionDescriptionField;
			set => this.orunStopValvePositionDescriptionField = value;
		}

		public string RunStopValvePositionNumber
		{
			get => this.orunStopValvePositionNumberField;
			set => this.orunStopValvePositionNumberField = value;
		}

		public double SampleAmount
		{
			get => this.osampleAmountField;
			set => this.osampleAmountField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool SampleAmountSpecified
		{
			get => this.osampleAmountFieldSpecified;
			set => this.osampleAmountFieldSpecified = value;
		}

		/// <summary>
		/// The third DefaultValue(false) flag. An unapproved sample produces no element, and
		/// approval shows in the XML only when the value is true.
		/// </summary>
		[DefaultValue(false)]
		public bool SampleApproved
		{
			get => this.osampleApprovedField;
			set => this.osampleApprovedField = value;
		}

		public string SampleGroup
		{
			get => this.osampleGroupField;
			set => this.osampleGroupField = value;
		}

		public string SampleFile
		{
			get => this.osampleFileField;
			set => this.osampleFileField = value;
		}

		public string SampleName
		{
			get => this.osampleNameField;
			set => this.osampleNameField = value;
		}

		public string SamplePosition
		{
			get => this.osamplePositionField;
			set => this.osamplePositionField = value;
		}

		public string SamplePrepFileName
		{
			get => this.osamplePrepFileNameField;
			set => this.osamplePrepFileNameField = value;
		}

		public string SamplePrepPathName
		{
			get => this.osamplePrepPathNameField;
			set => this.osamplePrepPathNameField = value;
		}

		public string SampleType
		{
			get => this.osampleTypeField;
			set => this.osampleTypeField = value;
		}

		/// <summary>
		/// Independent of SamplingTime below. Each has its own Specified flag, so either, both or
		/// neither may be serialized.
		/// </summary>
		public System.DateTime SamplingDateTime
		{
			get => this.osamplingDateTimeField;
			set => this.osamplingDateTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool SamplingDateTimeSpecified
		{
			get => this.osamplingDateTimeFieldSpecified;
			set => this.osamplingDateTimeFieldSpecified = value;
		}

		public double SamplingTime
		{
			get => this.osamplingTimeField;
			set => this.osamplingTimeField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool SamplingTimeSpecified
		{
			get => this.osamplingTimeFieldSpecified;
			set => this.osamplingTimeFieldSpecified = value;
		}

		public string SequenceFileName
		{
			get => this.osequenceFileNameField;
			set => this.osequenceFileNameField = value;
		}

		public string SequencePathName
		{
			get => this.osequencePathNameField;
			set => this.osequencePathNameField = value;
		}

		public double SurrogateDilution
		{
			get => this.osurrogateDilutionField;
			set => this.osurrogateDilutionField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool SurrogateDilutionSpecified
		{
			get => this.osurrogateDilutionFieldSpecified;
			set => this.osurrogateDilutionFieldSpecified = value;
		}

		/// <summary>
		/// No relation to SampleAmount is enforced. Either value can be set, flagged or left unset
		/// without affecting the other.
		/// </summary>
		public double TotalSampleAmount
		{
			get => this.ototalSampleAmountField;
			set => this.ototalSampleAmountField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TotalSampleAmountSpecified
		{
			get => this.ototalSampleAmountFieldSpecified;
			set => this.ototalSampleAmountFieldSpecified = value;
		}

		/// <summary>
		/// Follows the DateTime pattern: the stamp is dropped from the XML unless
		/// TuneFileLastTimeStampSpecified is true.
		/// </summary>
		public System.DateTime TuneFileLastTimeStamp
		{
			get => this.otuneFileLastTimeStampField;
			set => this.otuneFileLastTimeStampField = value;
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TuneFileLastTimeStampSpecified
		{
			get => this.otuneFileLastTimeStampFieldSpecified;
			set => this.otuneFileLastTimeStampFieldSpecified = value;
		}

		public string TuneFileName
		{
			get => this.otuneFileNameField;
			set => this.otuneFileNameField = value;
		}

		public string TunePathName
		{
			get => this.otunePathNameField;
			set => this.otunePathNameField = value;
		}

		public string TrayName
		{
			get => this.otrayNameField;
			set => this.otrayNameField = value;
		}

		/// <summary>
		/// UserDefined and UserDefined1 through UserDefined9 are ten free-text slots. Nothing here
		/// gives them meaning, and like the other strings each is omitted when null.
		/// </summary>
		public string UserDefined
		{
			get => this.ouserDefinedField;
			set => this.ouserDefinedField = value;
		}

		public string UserDefined1
		{
			get => this.ouserDefined1Field;
			set => this.ouserDefined1Field = value;
		}

		public string UserDefined2
		{
			get => this.ouserDefined2Field;
			set => this.ouserDefined2Field = value;
		}

		public string UserDefined3
		{
			get => this.ouserDefined3Field;
			set => this.ouserDefined3Field = value;
		}

		public string UserDefined4
		{
			get => this.ouserDefined4Field;
			set => this.ouserDefined4Field = value;
		}

		public string UserDefined5
		{
			get => this.ouserDefined5Field;
			set => this.ouserDefined5Field = value;
		}

		public string UserDefined6
		{
			get => this.ouserDefined6Field;
			set => this.ouserDefined6Field = value;
		}

		public string UserDefined7
		{
			get => this.ouserDefined7Field;
			set => this.ouserDefined7Field = value;
		}

		public string UserDefined8
		{
			get => this.ouserDefined8Field;
			set => this.ouserDefined8Field = value;
		}

		public string UserDefined9
		{
			get => this.ouserDefined9Field;
			set => this.ouserDefined9Field = value;
		}

		/// <summary>
		/// Vial is an int that reads 0 until assigned. It is written only when VialSpecified is
		/// true.
		/// </summary>
		public int Vial
		{
			get => this.ovialField;
			set => this.ovialField = value;
		}

		/// <summary>
		/// The last Specified flag. Deserialization sets it when a Vial element is present, so code
		/// consuming parsed data should test it before using Vial.
		/// </summary>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool VialSpecified
		{
			get => this.ovialFieldSpecified;
			set => this.ovialFieldSpecified = value;
		}
	}
}
