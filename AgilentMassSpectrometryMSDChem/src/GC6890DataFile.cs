/*
 * Decodes a GC 6890 chromatogram file into two parallel lists, retention times in minutes and
 * signal values, and exposes them with the run's header text through IChemStationDataFile.
 * OpenRead reads the legacy header fields in order, picks the extended or the conventional signal
 * header by the file number string, and then seeks to the first data word at 6144 or at 1024. It
 * then calls fGetNextPoint repeatedly. That method rebuilds each value from big-endian second
 * differences kept in a shared fUNPACK_6890_STATE. Meanwhile OpenRead advances the time by the
 * step that GetTimeDelta derives from the first signal's BunchPower.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem
{
    public class GC6890DataFile : IChemStationDataFile
    {
        protected string m_strFileName;
        /// <summary>
        /// Wrapped by the BinaryReader in OpenRead; disposing that reader in its finally block also
        /// closes this stream, so the stream is closed once OpenRead returns.
        /// </summary>
        private FileStream m_fileStream;

        private DataFileHeader6890U m_FH;
        private SignalHeader6890U m_SH;

        /// <summary>
        /// Set by OpenRead when the file number string equals "181"; it selects both the header
        /// layout that is read and which set of strings the text properties return.
        /// </summary>
        private bool m_bUsesExtendedHeader;

        /// <summary>
        /// Retention times in minutes, created and appended together with listY so both hold the
        /// same count; both stay null until OpenRead reaches its data loop.
        /// </summary>
        private List<double> listX;
        private List<double> listY;

        /// <summary>
        /// Returns false when opening throws an IOException, which includes a missing file, or when
        /// the header's time range is invalid. Returns true once the data loop stops at end of
        /// stream or past EndTime. Other exceptions, such as a truncated header, propagate after
        /// the reader is disposed.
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

                bytes = binaryReader.ReadBytes(4);
                // Fixed-width fields are read back to back from offset 0, so each length must
                // match the stored layout; one wrong count shifts every later field.
                m_FH.FileNumStr = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(20);
                m_FH.FileStr = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(62);
                m_FH.SampleName = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(62);
                m_FH.Barcode = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(30);
                m_FH.Operator = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(30);
                m_FH.DateTime = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(10);
                m_FH.InstModel = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(10);
                m_FH.Inlet = ByteDanceUtils.PascalToCString(bytes);

                bytes = binaryReader.ReadBytes(20);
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

                bytes = binaryReader.ReadBytes(4);
                m_FH.StartTime = ByteDanceUtils.SwabSingle(bytes);

                bytes = binaryReader.ReadBytes(4);
                m_FH.EndTime = ByteDanceUtils.SwabSingle(bytes);

                m_FH.MaxSignal = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MinSignal = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MaxY = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MinY = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MaxZ = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.MinZ = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.Mode = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_FH.HeaderSize = ByteDanceUtils.Swab32(binaryReader.ReadUInt32()); // 512 for r.00 and 6144 for r.xx

                // HeaderVersion is the last legacy field; the fields read so far total 326 bytes,
                // and ReadExtendedHeader continues reading from that position.
                m_FH.HeaderVersion = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_bUsesExtendedHeader = false;
                // Only an exact match selects the extended layout; any other file number string
                // uses the conventional signal header.
                if (m_FH.FileNumStr.CompareTo("181") == 0)
                {
                    m_bUsesExtendedHeader = true;
                }

                if (m_bUsesExtendedHeader)
                {
                    ReadExtendedHeader(binaryReader);
                    // After either header is read, the stream is moved to the first data word:
                    // 6144 for the extended layout and 1024 for the conventional one, wherever the
                    // header reads stopped.
                    binaryReader.BaseStream.Seek((long)6144, SeekOrigin.Begin);
                }
                else
                {
                    ReadConventionalSignalHeader(binaryReader);
                    binaryReader.BaseStream.Seek((long)1024, SeekOrigin.Begin);
                }
                #endregion

                double[] pdTimeRange = new double[2];
                pdTimeRange[0] = m_FH.StartTime;
                double dStartTime = m_FH.StartTime;

                pdTimeRange[1] = m_FH.EndTime;
                double dEndTime = m_FH.EndTime;

                double dScale = 1;
                // Holds the history shared with fGetNextPoint: previous value and slope, the gap
                // flag and the hole times. A scale of 1 keeps decoded values in stored units, and
                // an InitTest of 0 means the three point test never runs.
                fUNPACK_6890_STATE pState = new fUNPACK_6890_STATE();

                pState.dXold = 0.0;
                pState.dDXold = 0.0;
                pState.dScale = dScale;
                pState.fGap = false;

                pState.InitTest = 0;

                // Rejects a negative EndTime or a StartTime after EndTime; the finally block still
                // disposes the reader on this early return.
                if (pdTimeRange[1] < 0 || pdTimeRange[0] > pdTimeRange[1])
                {
                    return false;
                }

                // Step in milliseconds between consecutive points; it must be computed after the
                // signal header is loaded, because it reads the first signal's BunchPower.
                uint lt_delta = GetTimeDelta();

                // Seeds the integration with the first signal's Zero. With dDXold at 0, the first
                // point becomes Zero plus its scaled second difference.
                pState.dXold = GetInitialPoint();


                double t, ldata;
                bool fGap;

                listX = new List<double>(2048);
                listY = new List<double>(2048);
                t = dStartTime;
                // Runs until a read hits end of stream or the time passes EndTime; each decoded
                // point adds one sample unless it was a gap record.
                while (true)
                {
                    try
                    {
                        fGetNextPoint(binaryReader, pState);
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                    fGap = pState.fGap;
                    if ((fGap))
                    {
                        // A gap record moves the clock to one step before the hole's end. The
                        // record adds no sample and does not advance t. Example: with a hole end
                        // of 12000 and a 50 ms step, t becomes 11950, and the next decoded point
                        // is stamped 11950.
                        t = pState.lHoleEndTime - lt_delta;
                        pState.fGap = false;
                    }
                    // A time before StartTime adds nothing and leaves t unchanged; a time beyond
                    // EndTime ends decoding.
                    if (t < pdTimeRange[0])
                    {
                    }
                    else if (t > pdTimeRange[1])
                    {
                        break;
                    }
                    else
                    {
                        if (!(fGap))
                        {
                            if (t >= dStartTime && t <= dEndTime)
                            {
                                // Example: t = 90000 gives 1.5.
                                ldata = (t / 60000.0);        // convert ms -> minutes
                                listX.Add(ldata);
                                listY.Add(pState.dX);
                            }
                            // Only non-gap points advance the clock, by one lt_delta each.
                            t = t + lt_delta;
                        }
                    }
                }
            }
            finally
            {
                if (binaryReader != null)
                    binaryReader.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Takes the high word of BunchPower times 1000, divided by the low word, with integer
        /// division. Example: high 1 and low 20 give 50 ms. A low word of 0 falls back to 1 so
        /// there is no division by zero.
        /// </summary>
        private uint GetTimeDelta()
        {
            ushort wHi, wLo, wRate;
            uint uTimeDelta;

            wLo = LOWORD(m_SH.m_signal[0].BunchPower);
            wHi = HIWORD(m_SH.m_signal[0].BunchPower);

            if (wLo != 0)
            {
                wRate = wLo;
                // The 1000L makes the product a long before division, so a high word up to 65535
                // cannot overflow; the fraction is truncated, so high 1 and low 3 give 333.
                uTimeDelta = (uint)((1000L * wHi) / wRate);
            }
            else
            {
                uTimeDelta = 1;
            }

            return uTimeDelta;
        }

        private ushort HIWORD(uint u32)
        {
            return (ushort)((u32 & 0xFFFF0000) >> 16);
        }

        private ushort LOWORD(uint u32)
        {
            return (ushort)(u32 & 0x0000FFFF);
        }

        /// <summary>
        /// Reads each signal record from offset 512 in stored order, 34 bytes each: two flag bytes,
        /// two 16-bit words, four 32-bit words, an 8-byte PeakWidth and a 32-bit Version.
        /// </summary>
        private void ReadConventionalSignalHeader(BinaryReader binaryReader)
        {
            #region Read in Signal header
            binaryReader.BaseStream.Seek((long)512, SeekOrigin.Begin);

            for (int signal = 0; signal < m_SH.m_signal.Length; signal++)
            {
                m_SH.m_signal[signal].Present = binaryReader.ReadByte();

                m_SH.m_signal[signal].WordAlign = binaryReader.ReadByte();

                m_SH.m_signal[signal].Detector = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_SH.m_signal[signal].Method = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_SH.m_signal[signal].Zero = (float)ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[signal].Min = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[signal].Max = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[signal].BunchPower = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[signal].PeakWidth = binaryReader.ReadDouble();

                m_SH.m_signal[signal].Version = ByteDanceUtils.Swab32(binaryReader.ReadUInt32()); // 0x11 for r.00 and 0x101 for r.xx
            }
            #endregion
        }

        /// <summary>
        /// Only signal 0 takes part in decoding: its Zero seeds the value and its BunchPower sets
        /// the time step.
        /// </summary>
        private double GetInitialPoint()
        {
            return m_SH.m_signal[0].Zero;
        }

        int HIBYTE(ushort Temp)
        {
            return (byte)((Temp & 0xFF00) >> 8);
        }

        byte LOBYTE(ushort Temp)
        {
            return (byte)(Temp & 0x00FF);
        }



        /// <summary>
        /// Decodes one point. Normally the point is a big-endian 16-bit second difference,
        /// integrated twice: first into the slope dDX, then into the value dX. The word 0x7FFF
        /// instead escapes to a 6-byte tail that holds either a gap record or an absolute value.
        /// Example, starting from dXold 100 and dDXold 0: D2X 5 gives dDX 5 and dX 105, then D2X -2
        /// gives dDX 3 and dX 108.
        /// </summary>
        private void fGetNextPoint(BinaryReader binaryReader, fUNPACK_6890_STATE pState)
        {
            pState.D2X = ReadSwappedInt16(binaryReader);
            if (pState.D2X == (short)0x7FFF)
            {
                // Absolute values and gaps reset the slope, so the next second difference
                // integrates from a flat line at the new level.
                pState.dDX = 0;
                short t16;
                int t32;
                // @ end: char  EOD[] =  {0x7F,0xFF,(char)0xFF,(char)0xFF,(char)0xFF,(char)0xFF}

                t16 = binaryReader.ReadInt16();
                // The marker is followed by a signed 16-bit word and a 32-bit word, both passed
                // through the Swab helpers; together they choose one of three cases.
                t16 = ByteDanceUtils.Swab16(t16);
                t32 = binaryReader.ReadInt32();
                UInt32 t32UI = (UInt32)ByteDanceUtils.Swab32(t32);
                // 0x7FFF followed by 0 marks a gap: two more 32-bit times give the hole's start
                // and end, and dX keeps its previous value.
                if (((UInt16)t16 == (UInt16)0x7FFF) && (t32UI == 0))
                {
                    t32 = binaryReader.ReadInt32();
                    pState.lHoleStartTime = ByteDanceUtils.Swab32(t32);
                    t32 = binaryReader.ReadInt32();
                    pState.lHoleEndTime = ByteDanceUtils.Swab32(t32);
                    pState.fGap = true;
                }
                else if (((UInt16)t16 == (UInt16)0xFFFF) && ((int)t32UI < 0))
                {
                    // A high word of 0xFFFF with a negative low word means the low word alone is
                    // the value, as a signed 32-bit number.
                    pState.dX = ((int)t32UI);
                    pState.dX = pState.dX * pState.dScale;
                }
                else
                {
                    // Otherwise the two words form a 48-bit value with t16 as the signed high
                    // part. Example: t16 1 and t32UI 5 give 4294967301.
                    pState.dX = (t16 * 4294967296.0 + t32UI) * pState.dScale;
                }
            }
            else
            {
                #region 3 point test
                // When InitTest is 1, a slope larger than ten times the scaled magnitude of the
                // new second difference marks the previous step as bad. That step's slope is
                // removed from dX and the slope history is cleared before integrating. Example:
                // dDX 500 with D2X 4 and scale 1 gives 500 > 40, so the step is undone. InitTest
                // counts down to zero.
                switch (pState.InitTest)
                {
                    case 0:
                        break;
                    case 1:
                        int absSecondDifference;
                        if (pState.D2X > 0) absSecondDifference = pState.D2X;
                        else absSecondDifference = -pState.D2X;

                        double absSlope;
                        if (pState.dDX > 0) absSlope = pState.dDX;
                        else absSlope = -pState.dDX;

                        if (absSlope > (10 * absSecondDifference * pState.dScale))
                        {
                            // This is a bad point
                            pState.dDX = 0;            // remove the past
                            pState.dX = pState.dX - pState.dDXold;
                            pState.dDXold = 0;
                            pState.dXold = pState.dX;      // fix new histories
                        }
                        break;
                }
                if (pState.InitTest > 0)
                {
                    pState.InitTest--;
                }
                #endregion
                // The scaled second difference plus the previous slope gives the new slope; adding
                // that slope to the previous value gives the new value.
                pState.dDX = pState.D2X * pState.dScale + pState.dDXold;
                pState.dX = pState.dDX + pState.dXold;
            }
            pState.dXold = pState.dX;         // store old values to use as integration constants
            pState.dDXold = pState.dDX;       // and as a bad point test
        }

        /// <summary>
        /// Reverses the two bytes before BitConverter, which uses the machine's byte order, so on a
        /// little-endian host this returns the big-endian value. Fewer than two bytes throw
        /// EndOfStreamException, which ends OpenRead's loop.
        /// </summary>
        private short ReadSwappedInt16(BinaryReader binaryReader)
        {
            byte[] bA =  binaryReader.ReadBytes(2);

            if ( bA.Length< 2 )
            {
                throw new EndOfStreamException();
            }

            byte bT = bA[0];
            bA[0] = bA[1];
            bA[1] = bT;
            return BitConverter.ToInt16(bA, 0);
        }

        /// <summary>
        /// Continues from byte 326 with nine extended strings totalling 2759 bytes, then jumps to
        /// the signal header.
        /// </summary>
        private void ReadExtendedHeader(BinaryReader binaryReader)
        {
            #region Data File Header
            int lI;
            byte[] bA = new byte[1024];

            bA = binaryReader.ReadBytes(21);
            m_FH.FileNumUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(511);
            m_FH.FileUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(511);
            m_FH.SampleNameUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(511);
            m_FH.BarcodeUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(511);
            m_FH.OperatorUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(101);
            m_FH.DateTimeUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(41);
            m_FH.InstModelUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(41);
            m_FH.InletUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(511);
            m_FH.MethodFileUStr = ByteDanceUtils.PascalUToCString(bA);
            #endregion

            #region Read in Signal header
            // Extended header starts at 4096
            binaryReader.BaseStream.Seek((long)4096, SeekOrigin.Begin);

            // The signal header is laid out as 8 bytes of size and version, then 34-byte signal
            // records, a 41-byte units string, a 511-byte description, intercept and slope, and
            // finally checksum entries of 41 plus 8 bytes each.
            m_SH.HeaderSize = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

            m_SH.HeaderVersion = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

            for (lI = 0; lI < m_SH.m_signal.Length; lI++)
            {
                m_SH.m_signal[lI].Present = binaryReader.ReadByte();

                m_SH.m_signal[lI].WordAlign = binaryReader.ReadByte();

                m_SH.m_signal[lI].Detector = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                m_SH.m_signal[lI].Method = ByteDanceUtils.Swab16(binaryReader.ReadUInt16());

                bA = binaryReader.ReadBytes(4);
                m_SH.m_signal[lI].Zero = ByteDanceUtils.SwabSingle(bA);

                m_SH.m_signal[lI].Min = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[lI].Max = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[lI].BunchPower = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());

                m_SH.m_signal[lI].PeakWidth = binaryReader.ReadDouble();

                m_SH.m_signal[lI].Version = ByteDanceUtils.Swab32(binaryReader.ReadUInt32()); // 0x11 for r.00 and 0x101 for r.xx
            }

            bA = binaryReader.ReadBytes(41);
            m_SH.m_signalU.UnitsUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(511);
            m_SH.m_signalU.SigDescrUStr = ByteDanceUtils.PascalUToCString(bA);

            bA = binaryReader.ReadBytes(8);
            m_SH.m_signalU.Intercept = ByteDanceUtils.SwabDouble(bA);

            bA = binaryReader.ReadBytes(8);
            m_SH.m_signalU.Slope = ByteDanceUtils.SwabDouble(bA);

            for (lI = 0; lI < m_SH.m_check.Length; lI++)
            {
                bA = binaryReader.ReadBytes(41);
                m_SH.m_check[lI].FileExtensionUStr = ByteDanceUtils.PascalUToCString(bA);

                m_SH.m_check[lI].CheckSum = binaryReader.ReadBytes(8);
            }
            #endregion

        }

        /// <summary>
        /// Allocates the header holders so OpenRead can assign their fields; no file is touched
        /// until OpenRead runs.
        /// </summary>
        public GC6890DataFile()
        {
            m_FH = new DataFileHeader6890U();
            m_SH = new SignalHeader6890U();
        }

        #region IChemStationDataFile Members

        /// <summary>
        /// Valid only after OpenRead has filled the lists.
        /// </summary>
        public int GetNumPoints()
        {
            return listY.Count;
        }

        /// <summary>
        /// A first index of 0 returns the time in minutes and 1 returns the signal value. Any other
        /// first index, or a point number outside 0 to count minus 1, throws
        /// IndexOutOfRangeException.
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
        /// ToArray returns a new array, so changes to it do not reach the stored list.
        /// </summary>
        public double[] GetYArray()
        {
            return listY.ToArray();
        }

        /// <summary>
        /// Each text property returns the legacy fixed-width string, unless OpenRead chose the
        /// extended layout, in which case it returns the extended string.
        /// </summary>
        public string SampleName
        {
            get
            {
                if (false == m_bUsesExtendedHeader)
                {
                    return m_FH.SampleName;
                }
                else
                {
                    return m_FH.SampleNameUStr;
                }
            }
        }


        public string ActualBarcode
        {
            get
            {
                if (false == m_bUsesExtendedHeader)
                {
                    return m_FH.Barcode;
                }
                else
                {
                    return m_FH.BarcodeUStr;
                }
            }
        }


        public string Operator
        {
            get
            {
                if (false == m_bUsesExtendedHeader)
                {
                    return m_FH.Operator;
                }
                else
                {
                    return m_FH.OperatorUStr;
                }
            }
        }


        public string DateTime
        {
            get
            {
                if (false == m_bUsesExtendedHeader)
                {
                    return m_FH.DateTime;
                }
                else
                {
                    return m_FH.DateTimeUStr;
                }
            }
        }


        public string MethodFile
        {
            get
            {
                if (false == m_bUsesExtendedHeader)
                {
                    return m_FH.MethodFile;
                }
                else
                {
                    return m_FH.MethodFileUStr;
                }
            }
        }


        public string InstrumentName
        {
            get
            {
                if (false == m_bUsesExtendedHeader)
                {
                    return m_FH.InstModel;
                }
                else
                {
                    return m_FH.InstModelUStr;
                }
            }
        }
        #endregion
    }
}
