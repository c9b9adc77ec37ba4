using System;
using System.Runtime.InteropServices;

namespace Agilent.MassSpectrometry.MSDChem
{
    /// <summary>
    /// Declared field order follows the byte order that ReadCommon5890Header and ReadUnicodeHeader
    /// fill, so keep the two in step when fields are added or moved.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class DataFileHeader5890U
    {

        /// <summary>
        /// The *LEN sizes are fixed byte widths of the Pascal-string fields in the legacy header,
        /// read with ReadBytes.
        /// </summary>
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
        /// The *ULEN sizes are halved before use and become UTF-16 character counts. For example,
        /// 511 / 2 gives 255 characters.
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
        /// StartTime and EndTime bound which decoded points are kept. Points before StartTime are
        /// dropped, and decoding stops at the first point after EndTime.
        /// </summary>
        public uint StartTime; // First time value in file, ms
        public uint EndTime; // Last time value in file, ms
        public uint MaxSignal;
        public uint MinSignal;
        public uint MaxY;
        public uint MinY;
        public uint MaxZ;
        public uint MinZ;
        public uint Mode;

        /// <summary>
        /// HeaderSize and HeaderVersion are filled only by ReadUnicodeHeader, so they stay zero for
        /// the older layout.
        /// </summary>
        public uint HeaderSize;
        public uint HeaderVersion;
    }
}
