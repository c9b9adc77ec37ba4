/*
 * Holds the GC 7890 header records and a reader that always treats the file as the extended
 * layout. OpenRead reads the legacy fixed-width fields and the extended strings in sequence, then
 * skips to the signal header at 4096. It fills the signal, scale and checksum records sized by
 * SignalHeader7890U and takes the time step from the first signal's BunchPower at offset 4122. It
 * then reads 8-byte doubles from 6144 to the end of the file. Times accumulate as multiples of the
 * step and are stored in minutes beside the values, and the accessors return those lists and the
 * extended strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem
{
    /// <summary>
    /// The legacy length constants drive OpenRead's first nine reads; the U-suffixed values equal
    /// the literal counts it passes to ReadBytes for the extended strings.
    /// </summary>
    class DataFileHeader7890U
    {
        public const int FILENUMBERLEN = 4;
        public const int FILESTRINGLEN = 20;
        public const int DATANAMELEN = 62;
        public const int BARCODELEN = 62;
        public const int MISCINFOLEN = 62;
        public const int OPERATORLEN = 30;
        public const int DATETIMELEN = 30;
        public const int INSTMODELLEN = 10;
        public const int INLETLEN = 10;
        public const int METHODFILELEN = 20;
        public const int FILTERLEN = 10;

        public const int FILENUMBERULEN = 21;
        public const int FILESTRINGULEN = 511;
        public const int SAMPLENAMEULEN = 511;
        public const int BARCODEULEN = 511;
        public const int OPERATORULEN = 511;
        public const int DATETIMEULEN = 101;
        public const int INSTMODELULEN = 41;
        public const int INLETULEN = 41;
        public const int METHODFILEULEN = 511;

        #region Original Header Data
        public string FileNumStr;
        public string FileStr;
        public string SampleName;
        public string Barcode;
        public string Operator;
        public string DateTime;
        public string InstModel;
        public string Inlet;
        public string MethodFile;

        public UInt32 FileType;  // FIN_CHR for chromatogram
        public UInt16 SeqIndex;     // raw file was to be part of this seqs
        public UInt16 AlsBottle;
        public UInt16 Replicate;      // replicate number
        public UInt16 DirEntType;    // which directory entry method used
        public UInt32 DirOffset;     // offset for the directory entry
        public UInt32 DataOffset;    // offset for the Data block
        public UInt32 RunTableOffset;    // offset for the NIST runtime data block
        public UInt32 NormOffset;    // offset for the NIST normalization data block
        public UInt16 ExtraRecords;    // number of extra 512 records before real data
        public UInt32 NumRecords;    // number of data records belonging to this file
        public UInt32 StartTime;     // Since mass specs dont really have a valid runtime
        public UInt32 EndTime;       // these are the raw file start and stop times
        public UInt32 MaxSignal;     // Maximum signal value present
        public UInt32 MinSignal;     // Minimum signal value present
        public UInt32 MaxY;          // stores the maximum retention time in minutesoffset
        public UInt32 MinY;          // stores the minimum retention time in minutesoffset
        public UInt32 MaxZ;          // stores the maximum ion value
        public UInt32 MinZ;          // stores the mimimum ion value
        public UInt32 Mode;           // battery of assorted bit status flags
        public UInt32 HeaderSize;      // old header is 512 bytes. New header 6144
        public UInt32 HeaderVersion;
        #endregion
        #region Extended Header Data
        public string FileNumUStr;
        public string FileUStr;
        public string SampleNameUStr;
        public string BarcodeUStr;
        public string OperatorUStr;
        public string DateTimeUStr;
        public string InstModelUStr;
        public string InletUStr;
        public string MethodFileUStr;
        #endregion
    }

    /// <summary>
    /// One 34-byte signal record as read from the file: two flag bytes, two 16-bit words, four
    /// 32-bit words, an 8-byte PeakWidth and a 32-bit Version.
    /// </summary>
    public class SignalInfoStruct7890
    {
        public byte Present;      // flag : is signal present?
        public byte WordAlign;     // flag : word aligned?
        public UInt16 Detector;       // detector name
        public UInt16 Method;         // signal conversion calibration
        public UInt32 Zero;           // This guy is actually a float
        public UInt32 Min;            // minimum signal value
        public UInt32 Max;            // maximum signal value
        public UInt32 BunchPower;     // sampling rate (2 to the power)
        public double PeakWidth;      // only for mass spec
        public UInt32 Version;
    }

    /// <summary>
    /// Read right after the signal records: 41 bytes of units, 511 of description, then the 8-byte
    /// intercept and slope.
    /// </summary>
    public class SignalScaleStructU7890
    {
        public const int UNITSULEN = 41;
        public const int SIGDESCULEN = 511;

        public string UnitsUStr; // Signal scale units
        public string SigDescrUStr; // Signal descr scale units
        public double Intercept;
        public double Slope;
    }

    /// <summary>
    /// One 49-byte checksum entry: a 41-byte extension string followed by 8 raw checksum bytes kept
    /// as read.
    /// </summary>
    public class FileCheckStructU7890
    {
        public const int FILEEXTENSIONULEN = 41;

        public String FileExtensionUStr;
        public byte[] CheckSum;
    }


    /// <summary>
    /// The size and version words precede the records, so the first signal record starts 8 bytes
    /// into the header.
    /// </summary>
    public class SignalHeader7890U
    {
        public UInt32 HeaderSize;
        public UInt32 HeaderVersion;
        public SignalInfoStruct7890[] m_signal;
        public SignalScaleStructU7890 m_signalU;
        public FileCheckStructU7890[] m_check;

        public SignalHeader7890U()
        {
            // The array lengths fix how many records OpenRead reads: 2 signals (68 bytes) and 16
            // checksum entries (784 bytes). Each element is created here because OpenRead assigns
            // fields on existing objects.
            m_signal = new SignalInfoStruct7890[2]; 
            for( int i = 0; i < m_signal.Length; i++ )
            {
                m_signal[i] = new SignalInfoStruct7890();
            }
            m_signalU = new SignalScaleStructU7890();
            m_check = new FileCheckStructU7890[16];
            for (int i = 0; i < m_check.Length; i++)
            {
                m_check[i] = new FileCheckStructU7890();
            }

        }
    }


    public class GC7890DataFile : IChemStationDataFile
    {
        #region Data Members
        protected string m_strFileName;
        private FileStream m_fileStream;
        private DataFileHeader7890U m_FH;        
        private SignalHeader7890U m_SH;
        /// <summary>
        /// Times in minutes and values, appended together so their counts match; both are null
        /// until OpenRead reaches the data section.
        /// </summary>
        private List<double> listX;
        private List<double> listY;
        #endregion

        #region ChemStation implementation
        /// <summary>
        /// Returns false only when opening the file throws an IOException. A truncated header
        /// throws out of this method after the reader is disposed; otherwise the result is true
        /// however many points were read.
        /// </summary>
        public bool OpenRead(string filename)
        {
            byte[] bytes = new byte[256];
            try
            {
                m_fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException)
            {
                return false;
            }

            m_strFileName = filename;

            BinaryReader binaryReader = new BinaryReader(m_fileStream);

            try
            {
                #region Read in Data file header

                // Legacy fields are read back to back from offset 0 using the class's length
                // constants; they end at byte 326, after HeaderVersion.
                bytes = binaryReader.ReadBytes(DataFileHeader7890U.FILENUMBERLEN);
                m_FH.FileNumStr = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.FILESTRINGLEN);
                m_FH.FileStr = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.DATANAMELEN);
                m_FH.SampleName = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.BARCODELEN);
                m_FH.Barcode = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.OPERATORLEN);
                m_FH.Operator = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.DATETIMELEN);
                m_FH.DateTime = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.INSTMODELLEN);
                m_FH.InstModel = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.INLETLEN);
                m_FH.Inlet = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(DataFileHeader7890U.METHODFILELEN);
                m_FH.MethodFile = ByteDanceUtils.PascalToCString(bytes);

                m_FH.FileType = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.SeqIndex = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_FH.AlsBottle = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_FH.Replicate = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_FH.DirEntType = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_FH.DirOffset = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.DataOffset = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.RunTableOffset = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.NormOffset = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.ExtraRecords = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_FH.NumRecords = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                // Unlike the 6890 reader, start and end times are kept as integers here and do not
                // bound the data that is read.
                m_FH.StartTime = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.EndTime = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MaxSignal = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MinSignal = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MaxY = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MinY = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MaxZ = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MinZ = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.Mode = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.HeaderSize = ByteDanceUtils.Swab32(binaryReader.ReadUInt32()); // 512 for r.00 and 6144 for r.xx

                m_FH.HeaderVersion = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
                
                #endregion

                #region Extended Header

                // The extended strings follow the legacy fields directly, 2759 bytes in all, so
                // they end at byte 3085.
                bytes = binaryReader.ReadBytes(21); // ubyVialNum
                m_FH.FileNumUStr = ByteDanceUtils.PascalUToCString(bytes);

                bytes = binaryReader.ReadBytes(511); // fileU
                m_FH.FileUStr = ByteDanceUtils.PascalUToCString(bytes);  // fileU

                bytes = binaryReader.ReadBytes(511); // SampleNameU
                m_FH.SampleNameUStr = ByteDanceUtils.PascalUToCString(bytes);

                bytes = binaryReader.ReadBytes(511); // BarcodeU
                m_FH.BarcodeUStr = ByteDanceUtils.PascalUToCString(bytes);

	            bytes = binaryReader.ReadBytes(511); // OperatorU
                m_FH.OperatorUStr = ByteDanceUtils.PascalUToCString(bytes);

	            bytes = binaryReader.ReadBytes(101); // DateU
                m_FH.DateTimeUStr = ByteDanceUtils.PascalUToCString(bytes);

	            bytes = binaryReader.ReadBytes(41); // InstModelU
                m_FH.InstModelUStr = ByteDanceUtils.PascalUToCString(bytes);

	            bytes = binaryReader.ReadBytes(41); // InletU
                m_FH.InletUStr = ByteDanceUtils.PascalUToCString(bytes);

	            bytes = binaryReader.ReadBytes(511); // MethodFileU
                m_FH.MethodFileUStr = ByteDanceUtils.PascalUToCString(bytes);

                // Skip 1011 bytes to the extended signal header
                binaryReader.BaseStream.Seek((long)1011, SeekOrigin.Current);

                // 3085 plus the 1011 skipped bytes is 4096, where the signal header starts;
                // changing any string length above moves this landing point.
                m_SH.HeaderSize = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.HeaderVersion = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                // Two 34-byte records follow from 4104, so the first record's BunchPower sits at
                // 4104 + 18 = 4122, the offset GetTimeDelta seeks to.
                for( int i = 0; i < m_SH.m_signal.Length; i++ )
                {
                    m_SH.m_signal[i].Present = binaryReader.ReadByte();

                    m_SH.m_signal[i].WordAlign = binaryReader.ReadByte();

                    m_SH.m_signal[i].Detector = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                    m_SH.m_signal[i].Method = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                    m_SH.m_signal[i].Zero = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                    m_SH.m_signal[i].Min = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                    m_SH.m_signal[i].Max = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                    m_SH.m_signal[i].BunchPower = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                    m_SH.m_signal[i].PeakWidth = binaryReader.ReadDouble();

                    m_SH.m_signal[i].Version = ByteDanceUtils.Swab32(binaryReader.ReadUInt32()); // 0x11 for r.00 and 0x101 for r.xx
                }

                bytes = binaryReader.ReadBytes(41); // UnitsU
                m_SH.m_signalU.UnitsUStr = ByteDanceUtils.PascalUToCString(bytes);

                bytes = binaryReader.ReadBytes(511);
                m_SH.m_signalU.SigDescrUStr = ByteDanceUtils.PascalUToCString(bytes);

                bytes = binaryReader.ReadBytes(8);
                m_SH.m_signalU.Intercept = ByteDanceUtils.SwabDouble(bytes);

                bytes = binaryReader.ReadBytes(8);
                m_SH.m_signalU.Slope = ByteDanceUtils.SwabDouble(bytes);

                for (int i = 0; i < m_SH.m_check.Length; i++)
                {
                    bytes = binaryReader.ReadBytes(41);
                    m_SH.m_check[i].FileExtensionUStr = ByteDanceUtils.PascalUToCString(bytes);

                    m_SH.m_check[i].CheckSum = binaryReader.ReadBytes(8);
                }

                #endregion

                // Time in milliseconds of the next point; it starts at 0 whatever the header's
                // StartTime holds.
                double dTime = 0;

                // GetTimeDelta moves the stream, so it must run after all header reads and before
                // the seek to the data start.
                double dStepTime = GetTimeDelta(binaryReader);

                binaryReader.BaseStream.Seek((long)6144, SeekOrigin.Begin);

                #region Read in Signal data points

                listX = new List<double>(2048);
                listY = new List<double>(2048);
                // Each 8-byte double becomes one point. ReadDouble throws EndOfStreamException
                // when fewer than 8 bytes remain, so a trailing partial value is dropped and the
                // loop ends.
                while (true)
                {
                    double value;

                    try
                    {
                        // BinaryReader.ReadDouble reads little-endian; the time is appended only
                        // after the read succeeds, which keeps both lists the same length.
                        value = binaryReader.ReadDouble();
                        listX.Add((double)dTime / 60000.0); // Convert milliseconds to minutes
                        listY.Add(value);
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }

                    // Example: a 50 ms step gives times of 0, 50 and 100 ms, stored as 0, about
                    // 0.000833 and about 0.00167 minutes.
                    dTime += dStepTime;
                }
                #endregion
            }
            finally
            {
                if (binaryReader != null)
                {
                    binaryReader.Dispose();
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Reads the first signal's BunchPower as two words, the high word first at 4122, and
        /// returns 1000 * high / low milliseconds with integer division. Example: high 1 and low 20
        /// give 50. A low word of 0 returns 1.
        /// </summary>
        private double GetTimeDelta(BinaryReader binaryReader)
        {
            binaryReader.BaseStream.Seek((long)4122, SeekOrigin.Begin);

            ushort wHi, wLo;

            ushort ust = binaryReader.ReadUInt16();

            wHi = ByteDanceUtils.Swab16(ust);

            ust = binaryReader.ReadUInt16();

            wLo = ByteDanceUtils.Swab16(ust);

            if (wLo != 0)
            {
                ushort wRate = wLo;
                // The quotient is truncated to an integer before widening to double, so high 1 and
                // low 3 give 333, not 333.33.
                return (UInt32)((1000L * wHi) / wRate);
            }
            else
            {
                return 1L;
            }
        }

        /// <summary>
        /// Only allocates the header holders; nothing is read until OpenRead runs.
        /// </summary>
        public GC7890DataFile()
        {
            m_FH = new DataFileHeader7890U();
            m_SH = new SignalHeader7890U();
        }

        #region IChemStationDataFile Members

        /// <summary>
        /// Returns a copy of the values; the lists must already have been filled by OpenRead.
        /// </summary>
        public double[] GetYArray()
        {
            return listY.ToArray();
        }

        /// <summary>
        /// A first index of 0 selects the time in minutes and 1 the value. Any other first index,
        /// or a point number outside 0 to count minus 1, throws IndexOutOfRangeException.
        /// </summary>
        public double this[int iTimeOrAbundance, int jPointNumber]
        {
            get
            {
                if (iTimeOrAbundance != 0 && 1 != iTimeOrAbundance)
                {
                    throw new IndexOutOfRangeException();
                }

                if (0 > jPointNumber || listY.Count <= jPointNumber)
                {
                    throw new IndexOutOfRangeException();
                }

                if (iTimeOrAbundance == 0)
                {
                    return listX[jPointNumber];
                }
                else
                {
                    return listY[jPointNumber];
                }
            }
        }


        /// <summary>
        /// The text properties always return the extended strings, since this reader reads only
        /// that layout.
        /// </summary>
        public string SampleName
        {
            get
            {
                return m_FH.SampleNameUStr;
            }
        }


        public string ActualBarcode
        {
            get
            {
                return m_FH.BarcodeUStr;
            }
        }


        public string Operator
        {
            get
            {
                return m_FH.OperatorUStr;
            }
        }


        public string DateTime
        {
            get
            {
                return m_FH.DateTimeUStr;
            }
        }


        public string MethodFile
        {
            get
            {
                return m_FH.MethodFileUStr;
            }
        }


        public string InstrumentName
        {
            get
            {
                return m_FH.InstModelUStr;
            }
        }

        #endregion
    }
}
