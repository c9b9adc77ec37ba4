/*
 * Reads a gas chromatograph data file into parallel lists of retention times in minutes and
 * abundances, and exposes the header's sample strings. OpenRead opens the file and reads the
 * common header of byte strings and byte-swapped integers. Then, based on the subtype given to the
 * constructor, it reads either the Unicode header and the 0x82 signal header, or the older signal
 * header; whichever signal header it reads sets m_DataDelta, the milliseconds between points. It
 * then seeks to the data area and calls fGetNextPoint repeatedly, which walks signal blocks and
 * decodes delta-encoded values through ReadData, keeping its place in a CVTINFO. The indexer,
 * GetYArray and the properties only return what OpenRead stored, so OpenRead must have run first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Agilent.MassSpectrometry.MSDChem
{

    /// <summary>
    /// Decoder state carried from one fGetNextPoint call to the next: the running value, the
    /// current time, the time step, the signal being followed and the points left in the current
    /// block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CVTINFO
    {
        /// <summary>
        /// Running value; ReadData adds each delta word to it, so it must persist across calls and
        /// across blocks.
        /// </summary>
        public Int32 DataValue;
        public double DataTime;
        public double DataDelta;

        /// <summary>
        /// Signal ID being followed; zero means none has been chosen yet.
        /// </summary>
        public UInt16 SigID;
        public UInt16 SigHdr_SigID; 
        /// <summary>
        /// Points left in the current block; zero makes fGetNextPoint read a new block header
        /// before the next point.
        /// </summary>
        public UInt16 SigHdr_nPts;
    }


    /// <summary>
    /// Per-signal record as packed in the file; its fields add up to 34 bytes, the stride
    /// Read130StyleSignalHeader uses to step from signal 0's record to signal 1's, and BunchPower
    /// sits 18 bytes into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SignalInfoStruct5890
    {
        public byte Present; // Is signal present
        public byte WordAlign; // Dummy byte for alignment
        public UInt16 Detector; // Detector code, UInt16
        public UInt16 Method; // Id used as display name if no other name
        public UInt32 Zero; // Actual value recorded corresponding to zero abundance
        public UInt32 Min; // Bottom of strip chart plot axis
        public UInt32 Max; // Top of strip chart plot axis
        public UInt32 BunchPower; // Power of two used to store groups of points as last bunch point.
        /// <summary>
        /// Read with ReadDouble and no Swab, unlike the integer fields around it.
        /// </summary>
        public double PeakWidth; // 15,000 over Peak Width for 13-bit data format versions
        public UInt32 Version; // Sig Format 1=8U, 2=12U, 3=13U
    }


    public class GC5890DataFile: IChemStationDataFile 
    {
        public const int END_FLAG = 0;

        protected string m_strFileName; // (* if open, name of open file *)
        
        /// <summary>
        /// Filled first from the common header; for subtype 0x82 its string fields are then
        /// overwritten by the Unicode header.
        /// </summary>
        DataFileHeader5890U m_FH; // NB: only a segment of data
        /// <summary>
        /// Always two entries, allocated in the constructor, because both signal header readers
        /// index m_SH[0] and m_SH[1] directly.
        /// </summary>
        SignalInfoStruct5890[] m_SH; // NB: only a segment of data
       
 
        /// <summary>
        /// Closed when OpenRead's BinaryReader is disposed, since disposing a BinaryReader closes
        /// its base stream.
        /// </summary>
        System.IO.FileStream m_fileStream; // (* if open, handle to open file *)

        /// <summary>
        /// Retention times in minutes, index-aligned with listY; both stay null until OpenRead
        /// reaches its read loop.
        /// </summary>
        List<double> listX;
        List<double> listY;
  
        /// <summary>
        /// Milliseconds between consecutive points of one signal, set by whichever signal header
        /// reader runs.
        /// </summary>
        int m_DataDelta;

        /// <summary>
        /// 0x82 selects the Unicode header, the 0x82 signal header and the later data start; any
        /// other value uses the older layout.
        /// </summary>
        int   i32FileSubType;

        /// <summary>
        /// Returns false only when opening the file throws an IOException; other exceptions, such
        /// as an EndOfStreamException from data that ends before a terminating block header, reach
        /// the caller.
        /// </summary>
        public bool OpenRead(String filename)
        {
            try
            {
                m_fileStream = new System.IO.FileStream(filename,
                                    System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (System.IO.IOException)
            {
                return false;
            }

            m_strFileName = filename;

            int iSigHeaderOffset;
            double[] aRange;
            int dataStartByte;
             CVTINFO pState;
            bool fSuccess;

            // The Unicode encoding makes each ReadChar in ReadUnicodeString consume two bytes; the
            // byte strings are read with ReadBytes and are unaffected by it.
            using (System.IO.BinaryReader m_binaryReader = new System.IO.BinaryReader(m_fileStream, System.Text.Encoding.Unicode))
            {
                // Reading starts at byte 0, and the Unicode header continues from where this
                // leaves the stream, with no seek between them.
                ReadCommon5890Header(m_binaryReader);

                if (0x82 == i32FileSubType)
                {
                    ReadUnicodeHeader(m_binaryReader);
                    // The signal headers sit at fixed positions, 4104 for subtype 0x82 and 512
                    // otherwise, not taken from the offsets in the header.
                    iSigHeaderOffset = 4104;
                    m_binaryReader.BaseStream.Seek(iSigHeaderOffset, System.IO.SeekOrigin.Begin);
                    Read130StyleSignalHeader(m_binaryReader);
                }
                else
                {
                    iSigHeaderOffset = 512;
                    m_binaryReader.BaseStream.Seek(iSigHeaderOffset, System.IO.SeekOrigin.Begin);
                    ReadOldStyleSignalHeader(m_binaryReader);
                }
               
                
                aRange = new double[2];
                aRange[0] = m_FH.StartTime;
                aRange[1] = m_FH.EndTime;

                // Point data starts at byte 6144 for subtype 0x82 and at byte 1024 otherwise.
                dataStartByte =  (0x82 == i32FileSubType) ?  6144 : 1024;
                m_binaryReader.BaseStream.Seek(dataStartByte, System.IO.SeekOrigin.Begin);
                 

                pState = new CVTINFO();
                pState.DataValue = 0;
                pState.SigHdr_nPts = 0;
                pState.SigHdr_SigID = 0;
                pState.SigID = 0;
                pState.DataDelta = m_DataDelta;
                // Starting one step early makes the first point's increment land exactly on
                // StartTime; with StartTime 0 and a 200 ms step, DataTime starts at -200 and the
                // first point is at 0.
                pState.DataTime = m_FH.StartTime - m_DataDelta;

                listX = new List<double>(2048); // capacity is SWAG
                listY = new List<double>(2048);

                for (;;)
                {        
                    fSuccess = fGetNextPoint(m_binaryReader, pState);                                   
                    if (!fSuccess)
                        break;
                    // Early points are dropped but still decoded, because later values build on
                    // them through the running sum; the first point past EndTime stops the loop.
                    if (pState.DataTime < aRange[0])
                        continue;
                    if (pState.DataTime > aRange[1])
                        break;

                    AppendPoint(listX, listY, pState.DataTime, pState.DataValue);
                }
            }

           // Returns true even when no point fell inside the time range, leaving both lists empty.
           return true;
        }



        /// <summary>
        /// Reads both 34-byte signal records in order, byte-swapping every integer field, then
        /// derives the time step from signal 0's BunchPower.
        /// </summary>
        private void ReadOldStyleSignalHeader(System.IO.BinaryReader m_binaryReader)
        {
            for (int i = 0; i < m_SH.Length; i++)
            {
                m_SH[i].Present = m_binaryReader.ReadByte(); // Is signal present
                m_SH[i].WordAlign = m_binaryReader.ReadByte(); // Dummy byte for alignment
                m_SH[i].Detector = ByteDanceUtils.Swab16(m_binaryReader.ReadUInt16()); // Detector code, UInt16
                m_SH[i].Method = ByteDanceUtils.Swab16(m_binaryReader.ReadUInt16()); // Id used as display name if no other name
                m_SH[i].Zero = ByteDanceUtils.Swab32(m_binaryReader.ReadUInt32()); // Actual value recorded corresponding to zero abundance
                m_SH[i].Min = ByteDanceUtils.Swab32(m_binaryReader.ReadUInt32());// Bottom of strip chart plot axis
                m_SH[i].Max = ByteDanceUtils.Swab32(m_binaryReader.ReadUInt32());// Top of strip chart plot axis
                m_SH[i].BunchPower = ByteDanceUtils.Swab32(m_binaryReader.ReadUInt32()); // Power of two used to store groups of points as last bunch point.
                m_SH[i].PeakWidth = m_binaryReader.ReadDouble(); // 15,000 over Peak Width for 13-bit data format versions
                m_SH[i].Version = ByteDanceUtils.Swab32(m_binaryReader.ReadUInt32()); // Sig Format 1=8U, 2=12U, 3=13U
            }

            // The step is 2^BunchPower times 1000/20 ms, truncated to int; BunchPower 0 gives 50
            // ms and 2 gives 4 * 1000 / 20 = 200 ms.
            double dDataDelta = Math.Pow(2.0, m_SH[0].BunchPower);
            m_DataDelta = (int)(1000.0 * dDataDelta / 20.0);
        }




        /// <summary>
        /// Reads only the two Present flags and the rate fields needed for the time step; the other
        /// fields of m_SH keep their defaults on this path.
        /// </summary>
        private void Read130StyleSignalHeader(System.IO.BinaryReader m_binaryReader)
        {
            long filePos;

            long currentPosition = m_binaryReader.BaseStream.Position;

            //  Since the data isn't aligned, we have to read it old school
            m_SH[0].Present = m_binaryReader.ReadByte(); // Is signal present
            // Skips the remaining 33 bytes of signal 0's record so the next byte is signal 1's
            // Present flag.
            m_binaryReader.BaseStream.Seek(33, System.IO.SeekOrigin.Current); 

            m_SH[1].Present  = m_binaryReader.ReadByte(); // Is signal present

            // Offset 18 within a record is the BunchPower slot; when signal 0 is absent, the extra
            // 34 bytes move to the same slot in signal 1's record.
            filePos = currentPosition + 18;

            if (0 == m_SH[0].Present)
            {
                filePos += 34;
            }

            m_binaryReader.BaseStream.Seek(filePos, System.IO.SeekOrigin.Begin); 


            UInt32 wBits;
            // Subtypes 8 and 108 store a power of two there, giving (1 << power) * 1000 / 20 ms;
            // other subtypes store a point count followed by a rate, each byte-swapped.
            if (8 == i32FileSubType || 108 == i32FileSubType)
            {
                wBits = m_binaryReader.ReadUInt32();
                wBits = ByteDanceUtils.Swab32(wBits);
                // C# masks a 32-bit shift count to its low five bits, so a stored power of 33 acts
                // as 1.
                wBits = 1U << ((int)wBits);
                m_DataDelta = (int)(1000U*wBits / 20U);
            }
            else
            {
                UInt16 wNumPoints, wRate;
                wNumPoints = m_binaryReader.ReadUInt16();
                wRate = m_binaryReader.ReadUInt16();
                wNumPoints = ByteDanceUtils.Swab16(wNumPoints);
                wRate = ByteDanceUtils.Swab16(wRate);

                // Unsigned integer arithmetic: 1 point at rate 20 gives 1000 * 1 / 20 = 50 ms, and
                // a rate of zero throws DivideByZeroException.
                m_DataDelta = (int)(1000U * wNumPoints/ wRate);
            }
        }


        /// <summary>
        /// Reads the Unicode header right after the common header: two byte-swapped integers, then
        /// strings each stored as a length byte followed by a fixed block of UTF-16 characters.
        /// </summary>
        private void ReadUnicodeHeader(System.IO.BinaryReader binaryReader)
        {
            m_FH.HeaderSize = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.HeaderVersion = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());


            Byte bLength;

            bLength = binaryReader.ReadByte();
            // Each field holds ULEN / 2 characters after its length byte, so a 21-byte field gives
            // 10 characters and a 511-byte field gives 255; the length byte plus the characters
            // fills the field exactly.
            ReadUnicodeString(binaryReader, out m_FH.FileNumStr, bLength, DataFileHeader5890U.FILENUMBERULEN / 2);

            binaryReader.ReadByte(); // skip one

            ReadUnicodeString(binaryReader, out m_FH.FileStr, bLength, DataFileHeader5890U.FILESTRINGULEN / 2);

            bLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.SampleName, bLength, DataFileHeader5890U.SAMPLENAMEULEN / 2);


            bLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.Barcode, bLength, DataFileHeader5890U.BARCODEULEN / 2);

            bLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.Operator, bLength, DataFileHeader5890U.OPERATORULEN / 2);

            bLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.DateTime, bLength, DataFileHeader5890U.DATETIMEULEN / 2);

            bLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.InstModel, bLength, DataFileHeader5890U.INSTMODELULEN / 2);

            Byte bInletLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.Inlet, bInletLength, DataFileHeader5890U.INLETULEN / 2); 

            bLength = binaryReader.ReadByte();
            ReadUnicodeString(binaryReader, out m_FH.MethodFile, bLength, DataFileHeader5890U.METHODFILEULEN / 2);                 


        }

        /// <summary>
        /// Always consumes exactly iNumCharsToReadFromFile characters, keeping the stream aligned
        /// on the next field: a stored length of 5 in a 255-character field keeps 5 and skips 250,
        /// and a stored length above the field size is cut to it with nothing skipped.
        /// </summary>
        private void ReadUnicodeString(System.IO.BinaryReader binaryReader, out string unicodeStringFromFile, int iNumCharsInString, int iNumCharsToReadFromFile)
        {
            // iNumCharsInString = length of string stored in binary file
            // iNumCharsToReadFromFile = length of string in structure to which we are copying the data

            int iSmallerNumChars = Math.Min(iNumCharsInString, iNumCharsToReadFromFile);
            int iNumCharsToSkipInFile = Math.Max(0, iNumCharsToReadFromFile - iNumCharsInString);

            System.Text.StringBuilder buffer = new StringBuilder();
            for (int i = 0; i < iSmallerNumChars; i++)
            {
                buffer.Append(binaryReader.ReadChar());
            }

            for (int i = 0; i < iNumCharsToSkipInFile; i++)
            {
                binaryReader.ReadChar(); // ignoring these characters
            }

            unicodeStringFromFile = buffer.ToString(); // trailing seactaers are irrelevent, and they can be embedded null chars
        }
       


        /// <summary>
        /// Reads the fixed start of every layout: nine fixed-width byte fields converted by
        /// PascalToCString, then integer fields each passed through Swab16 or Swab32 after
        /// BinaryReader's little-endian read.
        /// </summary>
        private void ReadCommon5890Header(System.IO.BinaryReader binaryReader)
        {
            byte[] aByteBuf = new byte[256];

            // Each ReadBytes takes exactly its field width, so the nine string fields span 248
            // bytes before the numeric fields.
            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.FILENUMBERLEN);
            m_FH.FileNumStr = ByteDanceUtils.PascalToCString(aByteBuf);


            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.FILESTRINGLEN);
            m_FH.FileStr = ByteDanceUtils.PascalToCString(aByteBuf);
                
            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.DATANAMELEN);
            m_FH.SampleName = ByteDanceUtils.PascalToCString(aByteBuf);
             

            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.BARCODELEN);
            m_FH.Barcode = ByteDanceUtils.PascalToCString(aByteBuf);
             

            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.OPERATORLEN);
            m_FH.Operator = ByteDanceUtils.PascalToCString(aByteBuf);
   

            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.DATETIMELEN);
            m_FH.DateTime = ByteDanceUtils.PascalToCString(aByteBuf);
             

            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.INSTMODELLEN);
            m_FH.InstModel = ByteDanceUtils.PascalToCString(aByteBuf);
             

            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.INLETLEN);
            m_FH.Inlet = ByteDanceUtils.PascalToCString(aByteBuf);
             

            aByteBuf = binaryReader.ReadBytes(DataFileHeader5890U.METHODFILELEN);
            m_FH.MethodFile = ByteDanceUtils.PascalToCString(aByteBuf);
  

            // The numeric fields take 70 bytes, so the common header ends at byte 318, where
            // ReadUnicodeHeader picks up for subtype 0x82.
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
            m_FH.StartTime = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.EndTime = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.MaxSignal = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.MinSignal = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.MaxY = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.MinY = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.MaxZ = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.MinZ = ByteDanceUtils.Swab32(binaryReader.ReadUInt32());
            m_FH.Mode = ByteDanceUtils.Swab32(binaryReader.ReadUInt32()); 
        }
 

        /// <summary>
        /// Adds to both lists together so their counts stay equal, which the indexer relies on;
        /// 90000 ms becomes 1.5 minutes.
        /// </summary>
        private void AppendPoint(List<double> listX, List<double> listY, double dTime, double dAbund)
        {
            // Note, we're converting ms to minutes in the x axis
            listX.Add(dTime / 60000.0);
            listY.Add(dAbund); 
        }


        /// <summary>
        /// Returns true after decoding one point of the followed signal into pState, or false once
        /// a block header with signal ID 0 is read.
        /// </summary>
        bool fGetNextPoint(System.IO.BinaryReader binaryReader, CVTINFO pState)
        {
            // What this function does is finds the next data point on the specified signal.
            // The end of the file is recognized when all the signals are exhausted

            bool fEndOfFile = false;
            // A new header is read only when the current block is used up; blocks of other signals
            // and empty blocks of this one are stepped over through ReadData, so six-byte absolute
            // entries are skipped whole.
            if (0 == pState.SigHdr_nPts)
            {
              // Signal header word is present in some data formats and not others.  Search for the next one.
              pState.SigHdr_SigID = 0xFFFF;
              while (pState.SigHdr_SigID != pState.SigID)
              {
                 unchecked
                 {
                     UInt16 wTemp;
                     wTemp = binaryReader.ReadUInt16();
                     // The header word is not swapped: the high nibble of the first file byte is
                     // the signal ID, and its low nibble with the second byte forms a 12-bit
                     // count; bytes 0x12 0x34 give ID 1 and 2 * 256 + 0x34 = 564 points.
                     pState.SigHdr_SigID = (UInt16)(LOBYTE(wTemp) / 16);
                     pState.SigHdr_nPts = (UInt16)((256 * (LOBYTE((UInt16)(wTemp % 16))) + HIBYTE(wTemp)));


                     // The first header seen fixes which signal is decoded for the whole file.
                     if (0 == pState.SigID)
                         pState.SigID = pState.SigHdr_SigID;


                     if (pState.SigHdr_SigID == 0)
                     {
                         fEndOfFile = true;
                         break;
                     }


                     // A non-empty block of our signal ends the search
                     if (pState.SigHdr_SigID == pState.SigID && 0 != pState.SigHdr_nPts)
                         continue;

                     // Skip the points of other or empty signals
                     while ((pState.SigHdr_nPts)-- > 0)
                         ReadData(binaryReader, pState, 0);

                     // Recognize the next signal header
                     pState.SigHdr_SigID = 0xFFFF;
                 }
              }
            }

            // Get a real data point
            if (! fEndOfFile)
            {
               // The previous DataValue is passed in because most entries are deltas from it.
               pState.DataValue = ReadData(binaryReader, pState, pState.DataValue);
               (pState.SigHdr_nPts)--;
               pState.DataTime += pState.DataDelta;
            }

            return !fEndOfFile;
        }


       

        /// <summary>
        /// Decodes one entry: a byte-swapped Int16 delta added to DataValue, or, when that word is
        /// the 0x8000 flag, a byte-swapped Int32 that replaces the value, so entries are two or six
        /// bytes long.
        /// </summary>
        int ReadData(System.IO.BinaryReader binaryReader, CVTINFO pState, int DataValue)
        {
         Int16 sSignal; // This is the data value that is returned
 
         sSignal = binaryReader.ReadInt16();
         sSignal = ByteDanceUtils.Swab16(sSignal);

         if (AbsoluteFlagDetected(sSignal))
         {
             Int32 lAbsoluteValue;
             lAbsoluteValue = binaryReader.ReadInt32();
             DataValue = ByteDanceUtils.Swab32(lAbsoluteValue);
         }
         else
         {
             // With DataValue 1000 and a delta word of -10, the result is 990.
             DataValue = DataValue + sSignal;
         }
   
         return DataValue;
        }


        private bool AbsoluteFlagDetected(Int16 sSignal)
        {
            // The cast makes the test match only the Int16 value -32768, which therefore never
            // acts as a delta.
            return 32768 == ((UInt16)sSignal);
        }

        int HIBYTE(UInt16 Temp)
        {
            return ((Temp & 0xFF00) >> 8) & 0xFF;
        }

        byte LOBYTE(UInt16 Temp)
        {
            return (byte) (Temp & 0x00FF);
        }

        public GC5890DataFile(int i32FileSubType)
        {
            this.i32FileSubType = i32FileSubType;

            m_FH = new DataFileHeader5890U();

            m_SH = new SignalInfoStruct5890[2];
            for (int i = 0; i < m_SH.Length; i++)
            {
                m_SH[i] = new SignalInfoStruct5890();
            }
        }


        /// <summary>
        /// listY is null until OpenRead reaches its read loop, so calling this earlier throws
        /// NullReferenceException.
        /// </summary>
        public double[] GetYArray()
        {
            return listY.ToArray();
        }

        /// <summary>
        /// First index 0 returns the time in minutes and 1 the abundance; any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public double  this[int iTimeOrAbundance, int jPointNumber]
        {
            get
            {
               if (0 != iTimeOrAbundance && 1 != iTimeOrAbundance)
                    throw new IndexOutOfRangeException();

                // Checking against listY alone is enough because AppendPoint keeps both lists the
                // same length.
                if (0 > jPointNumber || listY.Count <= jPointNumber)    
                    throw new IndexOutOfRangeException();
        
                if (0 == iTimeOrAbundance)
                    return listX[jPointNumber];
                else
                    return listY[jPointNumber];
            }
        }

    
 

        /// <summary>
        /// These properties return the header strings as last decoded: the byte strings from the
        /// common header, or for subtype 0x82 the Unicode strings that replaced them.
        /// </summary>
        public string SampleName
        {
            get
            {
                return m_FH.SampleName;
            }
        }

        public string ActualBarcode
        {
            get
            {
                return m_FH.Barcode;
            }
        }

        public string Operator
        {
            get
            {
                return m_FH.Operator;
            }
        }

        public string DateTime
        {
            get
            {
                return m_FH.DateTime;
            }
        }

        public string MethodFile
        {
            get
            {
                return m_FH.MethodFile;
            }
        }

        public string InstrumentName
        {
            get
            {
                return m_FH.InstModel;
            }
        }
    }
}
