/*
 * Reads one compound entry of a quantitation database stored with 16-bit characters from a
 * BinaryReader into fixed-length char arrays and numeric fields.
 * QUANT_CPNDENTRY_2002.Read2002Format drives the read. It passes the same reader to each nested
 * block's Read2002Format in the exact byte order of the record, so every block must consume
 * precisely its own span. Each class's static GetSize adds up the same fields, which gives a
 * block's byte length without reading it. All text goes through ReadArrayOf16BitChars, which moves
 * past every slot of an array even after the string's null, so field positions depend only on
 * array lengths.
 */
using System;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    class QUANT_TARGET_ADDITIONAL_INFO_2002
    {
        private const int _MAX_PATH = 260;
        /// <summary>
        /// The extra slot holds the terminating null, so the path takes 261 16-bit units in the
        /// stream, and GetSize gives 261 × 2 = 522 bytes.
        /// </summary>
        internal char[] paramFile = new char[_MAX_PATH + 1];

        internal void Read2002Format(System.IO.BinaryReader br)
        {
            QUANT_CPNDENTRY_2002.ReadArrayOf16BitChars(br, paramFile);
        }

        internal static int GetSize()
        {
            return sizeof(UInt16) * (_MAX_PATH + 1);
        }
    }

    class QUANT_QUALIFIER_ADDITIONAL_INFO_2002
    {
        private const int _MAX_PATH = 260;
        internal ushort areaSum;
        internal char[] paramFile = new char[_MAX_PATH + 1];
        internal ushort pct_uncertain;

        internal void Read2002Format(System.IO.BinaryReader br)
        {
            areaSum = br.ReadUInt16();
            QUANT_CPNDENTRY_2002.ReadArrayOf16BitChars(br, paramFile);
            pct_uncertain = br.ReadUInt16();
        }

        internal static int GetSize()
        {
            return (sizeof(ushort) + ((_MAX_PATH + 1) * sizeof(ushort)) + sizeof(ushort));
        }
    }

    class QUANT_AUX_REPORTING_INFO_2002
    {
        private const int _MAX_PATH = 260;
        private const int QUANT_USER_STRING_MAX = 20;

        internal int entryNo;
        internal double[] auxRep = new double[18];
        internal char[] cpndType = new char[8];
        internal char[] casNo = new char[12];
        internal char[] msDBname = new char[_MAX_PATH];
        /// <summary>
        /// These are three user strings of 20 characters each. new char[3][] leaves the rows null,
        /// so the constructor must allocate them before Read2002Format fills them.
        /// </summary>
        internal char[][] userDefString = new char[3][];

        internal QUANT_AUX_REPORTING_INFO_2002()
        {
            for (int i = 0; i < userDefString.Length; i++)
                userDefString[i] = new char[QUANT_USER_STRING_MAX];
        }

        internal void Read2002Format(System.IO.BinaryReader br)
        {
            for (int i = 0; i < auxRep.Length; i++)
                auxRep[i] = br.ReadDouble();
            QUANT_CPNDENTRY_2002.ReadArrayOf16BitChars(br, cpndType);
            QUANT_CPNDENTRY_2002.ReadArrayOf16BitChars(br, casNo);
            QUANT_CPNDENTRY_2002.ReadArrayOf16BitChars(br, msDBname);
            // The stream stores entryNo after the three fixed strings and before the user strings,
            // not in declaration order. Moving this read would shift every later field.
            entryNo = br.ReadInt32();
            for (int i = 0; i < userDefString.Length; i++)
                QUANT_CPNDENTRY_2002.ReadArrayOf16BitChars(br, userDefString[i]);
        }

        internal static int GetSize()
        {
            // The 18 doubles take 144 bytes, the 8 + 12 + 260 + 60 = 340 characters take 680, and
            // the int takes 4, for 828 bytes in all.
            return ((18 * sizeof(double)) + ((8 + 12 + 260 + (3 * 20)) * sizeof(ushort)) + sizeof(int)); // char = Unicode chars = 2*sizeof(char)
        }
    }

    class QUANT_CPNDENTRY_2002
    {
        private const short QUANT_UNITS_STRLEN = 8;
        private const short QUANT_LEGACY_CPND_NAME_LEN = 40;
        private const short QUANT_NUM_QUALIFIER_IONS = 3;
        private const short QUANT_NUM_CALIB_LEVELS = 20;

        internal char[] compound_name = new char[QUANT_LEGACY_CPND_NAME_LEN];
        internal QUANT_QUALIFIER_ION_PRE_D_00_00[] qualifier_ion = new QUANT_QUALIFIER_ION_PRE_D_00_00[QUANT_NUM_QUALIFIER_IONS];
        internal ushort rt_win_modifier;
        internal QUANT_TARGET_ADDITIONAL_INFO_2002 tgt_addl_info = new QUANT_TARGET_ADDITIONAL_INFO_2002();
        internal QUANT_QUALIFIER_ADDITIONAL_INFO_2002[] qual_addl_info = new QUANT_QUALIFIER_ADDITIONAL_INFO_2002[QUANT_NUM_QUALIFIER_IONS];
        internal char[] units_descriptor = new char[QUANT_UNITS_STRLEN];
        internal ushort curvefit_type;
        internal QUANT_CALIB_LEVEL_INFO_PRE_D_00_00[] calib_level_info = new QUANT_CALIB_LEVEL_INFO_PRE_D_00_00[QUANT_NUM_CALIB_LEVELS];
        internal double sampIstdConc;
        internal ushort peakSelectCriterion;
        internal short uncert_modifier;
        internal QUANT_AUX_REPORTING_INFO_2002 aux = new QUANT_AUX_REPORTING_INFO_2002();
        internal QUANT_TARGET_SIGNAL_PRE_D_00_00 target_signal = new QUANT_TARGET_SIGNAL_PRE_D_00_00();
        internal ushort quantByHeight;
        internal double rt_d_left;
        internal double rt_d_right;
        internal ushort maxHits;
        internal ushort areaCorrMz;
        internal double areaCorrFactor;
        internal ushort ratioMethod;
        internal char[] refSpecName = new char[9];
        internal ushort GCSigNum;
        internal ushort bTimeRefPeak_;
        internal short istd_peak_;
        internal ushort sequentialRecordNumber;

        /// <summary>
        /// Read2002Format calls into every element of these arrays without a null check, so each
        /// element must exist before the first read.
        /// </summary>
        internal QUANT_CPNDENTRY_2002()
        {
            // Since we cannot new the fixed size classes, we need to create them here.
            for (int i = 0; i < qualifier_ion.Length; i++)
                qualifier_ion[i] = new QUANT_QUALIFIER_ION_PRE_D_00_00();
            for (int i = 0; i < qual_addl_info.Length; i++)
                qual_addl_info[i] = new QUANT_QUALIFIER_ADDITIONAL_INFO_2002();
            for (int i = 0; i < calib_level_info.Length; i++)
                calib_level_info[i] = new QUANT_CALIB_LEVEL_INFO_PRE_D_00_00();
        }

        /// <summary>
        /// These reads define the record layout and run strictly in sequence with no seeking
        /// between fields. The reader therefore ends GetSize bytes after its start only when each
        /// nested Read2002Format consumes exactly its own size.
        /// </summary>
        internal void Read2002Format(System.IO.BinaryReader br)
        {
            ReadArrayOf16BitChars(br, compound_name);
            for (int i = 0; i < qualifier_ion.Length; i++)
                qualifier_ion[i].Read2002Format(br);
            rt_win_modifier = br.ReadUInt16();
            tgt_addl_info.Read2002Format(br);
            for (int i = 0; i < qual_addl_info.Length; i++)
                qual_addl_info[i].Read2002Format(br);
            ReadArrayOf16BitChars(br, units_descriptor);
            curvefit_type = br.ReadUInt16();
            for (int i = 0; i < calib_level_info.Length; i++)
                calib_level_info[i].Read2002Format(br);
            sampIstdConc = br.ReadDouble();
            peakSelectCriterion = br.ReadUInt16();
            uncert_modifier = br.ReadInt16();
            aux.Read2002Format(br);
            target_signal.Read2002Format(br);
            quantByHeight = br.ReadUInt16();
            rt_d_left = br.ReadDouble();
            rt_d_right = br.ReadDouble();
            maxHits = br.ReadUInt16();
            areaCorrMz = br.ReadUInt16();
            areaCorrFactor = br.ReadDouble();
            ratioMethod = br.ReadUInt16();
            ReadArrayOf16BitChars(br, refSpecName);
            GCSigNum = br.ReadUInt16();
            bTimeRefPeak_ = br.ReadUInt16();
            istd_peak_ = br.ReadInt16();
            sequentialRecordNumber = br.ReadUInt16();
        }

        internal static int GetSize()
        {
            // Each term matches one read in Read2002Format, in the same order. The literals 40, 8
            // and 9 are the lengths of compound_name, units_descriptor and refSpecName. The final
            // 3 × ushort covers bTimeRefPeak_, istd_peak_ and sequentialRecordNumber, since a
            // short is also two bytes. Adding, removing or resizing a field means changing both
            // methods.
            return (40 * sizeof(ushort))
                     + (QUANT_NUM_QUALIFIER_IONS * QUANT_QUALIFIER_ION_PRE_D_00_00.GetSize())
                     + sizeof(ushort)
                     + (QUANT_TARGET_ADDITIONAL_INFO_2002.GetSize())
                     + (3 * QUANT_QUALIFIER_ADDITIONAL_INFO_2002.GetSize())
                     + (8 * sizeof(ushort))
                     + sizeof(ushort)
                     + (QUANT_NUM_CALIB_LEVELS * QUANT_CALIB_LEVEL_INFO_PRE_D_00_00.GetSize())
                     + sizeof(double)
                     + sizeof(ushort)
                     + sizeof(short)
                     + (QUANT_AUX_REPORTING_INFO_2002.GetSize())
                     + (QUANT_TARGET_SIGNAL_PRE_D_00_00.GetSize())
                     + sizeof(ushort)
                     + (2 * sizeof(double))
                     + (2 * sizeof(ushort))
                     + (sizeof(double))
                     + (sizeof(ushort))
                     + (9 * sizeof(ushort))
                     + (sizeof(ushort))
                     + (3 * sizeof(ushort));
        }

        /// <summary>
        /// Fills charArray one char per slot. After a null char is read, the remaining slots are
        /// set to null and skipped by seeking, so the whole fixed-length field is consumed. For
        /// example, with 8 slots holding "AB" and then a null, it reads 3 chars (6 bytes), seeks 5
        /// × 2 = 10 bytes and ends 16 bytes on, leaving 'A', 'B' and six nulls. With no null, every
        /// slot is read and the array has no terminator.
        /// </summary>
        internal static void ReadArrayOf16BitChars(System.IO.BinaryReader br, char[] charArray)
        {
            char charRead;
            bool hitNull = false;
            for (int i = 0; i < charArray.Length; i++)
            {
                if (hitNull)
                {
                    // Seeking needs a stream that supports it. Skipping sizeof(ushort) per slot
                    // lines up with the reads only when each ReadChar takes two bytes, as with a
                    // UTF-16 reader.
                    br.BaseStream.Seek(sizeof(ushort), System.IO.SeekOrigin.Current);
                    charRead = '\0';
                }
                else
                {
                    charRead = br.ReadChar();
                    if (charRead == (char)0)
                    {
                        hitNull = true;
                    }
                }

                charArray[i] = charRead;
            }
        }
    }
}
