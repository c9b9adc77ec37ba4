/*
 * Reads one compound record of the older quantitation database layout from a BinaryReader; in this
 * layout text fields are raw byte arrays rather than 16-bit characters. PRE_D_00_00_QDB_MEMMAP
 * calls ReadPre_D_00_00_Format once per entry on the same reader. The method passes that reader to
 * each nested block in turn, so consecutive records line up only if every read takes its exact
 * span. Besides the fields shared with the 16-bit layout, the record has an 8-byte range, a second
 * target-info block and 204 filler bytes, all read to keep the position right.
 */
namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    class QUANT_CPNDENTRY_PRE_D_00_00
    {
        const short QUANT_NUM_CALIB_LEVELS = 20;
        const short QUANT_NUM_QUALIFIER_IONS = 3;
        const short QUANT_UNITS_STRLEN = 8;
        const short QUANT_LEGACY_CPND_NAME_LEN = 40;

        internal byte[] compound_name = new byte[QUANT_LEGACY_CPND_NAME_LEN];
        internal QUANT_QUALIFIER_ION_PRE_D_00_00[] qualifier_ion = new QUANT_QUALIFIER_ION_PRE_D_00_00[QUANT_NUM_QUALIFIER_IONS];
        internal byte[] unusedRtRange = new byte[8];
        internal ushort rt_win_modifier;
        internal QUANT_TARGET_ADDITIONAL_INFO_PRE_D_00_00 unused = new QUANT_TARGET_ADDITIONAL_INFO_PRE_D_00_00();
        internal QUANT_TARGET_ADDITIONAL_INFO_PRE_D_00_00 tgt_addl_info = new QUANT_TARGET_ADDITIONAL_INFO_PRE_D_00_00();
        internal QUANT_QUALIFIER_ADDITIONAL_INFO_PRE_D_00_00[] qual_addl_info = new QUANT_QUALIFIER_ADDITIONAL_INFO_PRE_D_00_00[QUANT_NUM_QUALIFIER_IONS];
        internal byte[] units_descriptor = new byte[QUANT_UNITS_STRLEN];
        internal ushort curvefit_type;
        internal QUANT_CALIB_LEVEL_INFO_PRE_D_00_00[] calib_level_info = new QUANT_CALIB_LEVEL_INFO_PRE_D_00_00[QUANT_NUM_CALIB_LEVELS];
        internal double sampIstdConc;
        internal ushort peakSelectCriterion;
        internal short uncert_modifier;
        internal QUANT_AUX_REPORTING_INFO_PRE_D_00_00 aux = new QUANT_AUX_REPORTING_INFO_PRE_D_00_00();
        internal QUANT_TARGET_SIGNAL_PRE_D_00_00 target_signal = new QUANT_TARGET_SIGNAL_PRE_D_00_00();
        internal ushort quantByHeight;
        internal double rt_d_left;
        internal double rt_d_right;
        internal ushort maxHits;
        internal ushort areaCorrMz;
        internal double areaCorrFactor;
        internal ushort ratioMethod;
        internal byte[] refSpecName = new byte[9];
        internal byte[] filler = new byte[204];
        internal ushort GCSigNum;
        internal ushort bTimeRefPeak_;
        internal short istd_peak_;
        internal ushort sequentialRecordNumber;

        /// <summary>
        /// ReadPre_D_00_00_Format calls into every element of these arrays, and the elements start
        /// out null, so each one must be created before the first read.
        /// </summary>
        internal QUANT_CPNDENTRY_PRE_D_00_00()
        {
            // Since we cannot new the fixed size classes, we need to create them here.
            for (int i = 0; i < qualifier_ion.Length; i++)
                qualifier_ion[i] = new QUANT_QUALIFIER_ION_PRE_D_00_00();
            for (int i = 0; i < qual_addl_info.Length; i++)
                qual_addl_info[i] = new QUANT_QUALIFIER_ADDITIONAL_INFO_PRE_D_00_00();
            for (int i = 0; i < calib_level_info.Length; i++)
                calib_level_info[i] = new QUANT_CALIB_LEVEL_INFO_PRE_D_00_00();
        }

        internal void ReadPre_D_00_00_Format(System.IO.BinaryReader br)
        {
            // ReadBytes replaces each byte-array field with a new array. At the end of the stream
            // it returns fewer bytes, and a following BinaryReader read past the end throws
            // EndOfStreamException.
            compound_name = br.ReadBytes(compound_name.Length);
            for (int i = 0; i < qualifier_ion.Length; i++)
                qualifier_ion[i].ReadPre_D_00_00_Format(br);
            unusedRtRange = br.ReadBytes(unusedRtRange.Length);
            rt_win_modifier = br.ReadUInt16();
            // This target-info block sits in the layout ahead of tgt_addl_info and must be read so
            // that tgt_addl_info starts at its own bytes.
            unused.ReadPre_D_00_00_Format(br);
            tgt_addl_info.ReadPre_D_00_00_Format(br);
            for (int i = 0; i < qual_addl_info.Length; i++)
                qual_addl_info[i].ReadPre_D_00_00_Format(br);
            units_descriptor = br.ReadBytes(units_descriptor.Length);
            curvefit_type = br.ReadUInt16();
            for (int i = 0; i < calib_level_info.Length; i++)
                calib_level_info[i].ReadPre_D_00_00_Format(br);
            sampIstdConc = br.ReadDouble();
            peakSelectCriterion = br.ReadUInt16();
            uncert_modifier = br.ReadInt16();
            aux.ReadPre_D_00_00_Format(br);
            target_signal.ReadPre_D_00_00_Format(br);
            quantByHeight = br.ReadUInt16();
            rt_d_left = br.ReadDouble();
            rt_d_right = br.ReadDouble();
            maxHits = br.ReadUInt16();
            areaCorrMz = br.ReadUInt16();
            areaCorrFactor = br.ReadDouble();
            ratioMethod = br.ReadUInt16();
            refSpecName = br.ReadBytes(refSpecName.Length);
            // The 204 filler bytes separate refSpecName from GCSigNum in the layout. Skipping this
            // read would shift the last four fields.
            filler = br.ReadBytes(filler.Length);
            GCSigNum = br.ReadUInt16();
            bTimeRefPeak_ = br.ReadUInt16();
            istd_peak_ = br.ReadInt16();
            sequentialRecordNumber = br.ReadUInt16();
        }
    }
}
