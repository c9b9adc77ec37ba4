using System;
using System.Runtime.InteropServices;

namespace Agilent.MassSpectrometry.MSDChem
{
    /// <summary>
    /// Mirrors the 5890 layout, except StartTime and EndTime are floats, and UTF-16 copies of the
    /// header strings are added after HeaderVersion.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class DataFileHeader6890U
    {

        public const Int32 FILENUMBERLEN = 4;
        public const Int32 FILESTRINGLEN = 20;
        public const Int32 DATANAMELEN = 62;
        public const Int32 BARCODELEN = 62;
        public const Int32 MISCINFOLEN = 62;
        public const Int32 OPERATORLEN = 30;
        public const Int32 DATETIMELEN = 30;
        public const Int32 INSTMODELLEN = 10;
        public const Int32 INLETLEN = 10;
        public const Int32 METHODFILELEN = 20;
        public const Int32 FILTERLEN = 10;

        /// <summary>
        /// The *ULEN sizes are UTF-16 field widths, matching the 5890 values.
        /// </summary>
        public const Int32 FILENUMBERULEN = 21;
        public const Int32 FILESTRINGULEN = 511;
        public const Int32 SAMPLENAMEULEN = 511;
        public const Int32 BARCODEULEN = 511;
        public const Int32 OPERATORULEN = 511;
        public const Int32 DATETIMEULEN = 101;
        public const Int32 INSTMODELULEN = 41;
        public const Int32 INLETULEN = 41;
        public const Int32 METHODFILEULEN = 511;


        public string FileNumStr; // Run number converted to ASCII

        public string FileStr; // File name string

        public string SampleName; // Operator entered name

        public string Barcode; // Barcode on sample vial

        public string Operator; // Operator name from log on

        public string DateTime; // Date/time converted to ASCII
  
        public string InstModel; // Uses logbook entry
    
        public string Inlet; // Uses logbook entry

        public string MethodFile; // Name of method used (if any)

        public uint FileType; // 1= binary file, 2=ASCII file, 4=log, 4096=method
        public UInt16 SeqIndex; // Used when run in a sequence
        public UInt16 AlsBottle; // Which bottle the sample was in
        public UInt16 Replicate; // Injection count

 
        public UInt16 DirEntType;
        public uint DirOffset; // Position in file of file directory
        public uint DataOffset; // Position of data start
        public uint RunTableOffset; // Position of run table within this file
        public uint NormOffset;
        public UInt16 ExtraRecords;
        public uint NumRecords;
        /// <summary>
        /// Stored as float here, unlike the uint in the 5890 header.
        /// </summary>
        public float StartTime; // First time value in file, ms
        public float EndTime; // Last time value in file, ms
        public uint MaxSignal;
        public uint MinSignal;
        public uint MaxY;
        public uint MinY;
        public uint MaxZ;
        public uint MinZ;
        public uint Mode;
        public uint HeaderSize;
        public uint HeaderVersion;

        /// <summary>
        /// The *UStr fields hold the UTF-16 variants of the ASCII header strings declared above.
        /// </summary>
        public string FileNumUStr;

        public string FileUStr;

        public string SampleNameUStr;

        public string BarcodeUStr;

        public string OperatorUStr;

        public string DateTimeUStr;

        public string InstModelUStr;

        public string InletUStr;

        public string MethodFileUStr;
    }



    /// <summary>
    /// Same layout as SignalInfoStruct5890, except Zero is a float.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SignalInfoStruct6890
    {
        public byte Present; // Is signal present
        public byte WordAlign; // Dummy byte for alignment
        public UInt16 Detector; // Detector code, UInt16
        public UInt16 Method; // Id used as display name if no other name
        public float Zero; // Actual value recorded corresponding to zero abundance
        public UInt32 Min; // Bottom of strip chart plot axis
        public UInt32 Max; // Top of strip chart plot axis
        public UInt32 BunchPower; // Power of two used to store groups of points as last bunch point.
        public double PeakWidth; // 15,000 over Peak Width for 13-bit data format versions
        public UInt32 Version; // Sig Format 1=8U, 2=12U, 3=13U
    }


    /// <summary>
    /// UnitsUStr and SigDescrUStr are sized by UNITSULEN and SIGDESCULEN. Intercept and Slope are
    /// doubles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SignalScaleStructU6890
    {
        public const Int32 UNITSULEN = 41;
        public const Int32 SIGDESCULEN = 511;
        public string UnitsUStr;
        public string SigDescrUStr;
        public double Intercept;
        public double Slope;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class FileCheckStructU6890
    {
        public const Int32 FILEEXTENSIONULEN = 41;
        public string FileExtensionUStr;

        public Byte[] CheckSum;
    }

    /// <summary>
    /// Holds the signal header: two signal records, one scale record and sixteen file-check
    /// records.
    /// </summary>
    public class SignalHeader6890U
    {

        public UInt32 HeaderSize; // Total size of header information in file
        public UInt32 HeaderVersion;

        public SignalInfoStruct6890[] m_signal; //[2];
        public SignalScaleStructU6890 m_signalU; 
        public FileCheckStructU6890[] m_check; // [16];

        /// <summary>
        /// Every array slot is filled with a new object, so no element is ever null after
        /// construction.
        /// </summary>
        public SignalHeader6890U()
        {
            m_signal  = new SignalInfoStruct6890[2];
            for( int i=0; i < m_signal.Length; i++)
            {
                m_signal[i] = new SignalInfoStruct6890();
            }
            m_signalU = new SignalScaleStructU6890();

            m_check =  new FileCheckStructU6890[16];

            for (int i = 0; i < m_check.Length; i++)
            {
                m_check[i] = new FileCheckStructU6890();
            }
        }
    }




    /// <summary>
    /// Unpack state with doubles for the values and their deltas, an Int16 second difference, and
    /// Int32 start and end times of a hole.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class fUNPACK_6890_STATE
    {
        public double dXold;
        public double dDXold;
        public double dX;
        public double dDX;
        public Int16 D2X;

        public Int32 lHoleStartTime;
        public Int32 lHoleEndTime;
        public bool fGap;
        public Int16 InitTest;
        public double dScale;
    }

}
