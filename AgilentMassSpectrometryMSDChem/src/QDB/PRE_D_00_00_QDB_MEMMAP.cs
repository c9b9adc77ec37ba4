/*
 * Reads the older quantitation database header and, on request, its compound records from one
 * BinaryReader in stream order. The environment block plus filler1 pad out to byte 1024, given
 * that env consumes its GetSize bytes. The entry count and a fixed table of 250 index entries
 * start there. filler2 pads that area to byte 2048, after which size_in_entries compound records
 * follow back to back.
 */
namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    class PRE_D_00_00_INDEXENTRY
    {
        internal ushort bTimeRefPeak;
        internal short istd_peak;
        internal static short GetSize() { return (2 * sizeof(ushort)); }

        internal void ReadPre_D_00_00_File(System.IO.BinaryReader br)
        {
            bTimeRefPeak = br.ReadUInt16();
            istd_peak = br.ReadInt16();
        }
    }

    class PRE_D_00_00_QDB_MEMMAP
    {
        internal const short PRE_D_00_00_DBFILE_ATTR_OFFSET = (2 * 512);
        internal const short PRE_D_00_00_DBFILE_MAIN_REC_OFFSET = (4 * 512);
        internal const short PRE_D_00_00_MAX_NUMBER_OF_COMPOUNDS = 250;

        internal QUANT_ENVIRONMENT_PRE_D_00_00 env = new QUANT_ENVIRONMENT_PRE_D_00_00();
        internal byte[] filler1 = new byte[(PRE_D_00_00_DBFILE_ATTR_OFFSET - QUANT_ENVIRONMENT_PRE_D_00_00.GetSize())];
        internal ushort size_in_entries;
        internal PRE_D_00_00_INDEXENTRY[] compound_index = new PRE_D_00_00_INDEXENTRY[PRE_D_00_00_MAX_NUMBER_OF_COMPOUNDS];
        /// <summary>
        /// This comes to 2048 − 1024 − 2 − 250 × 4 = 22 bytes, the gap between the end of the index
        /// table and the first compound record.
        /// </summary>
        internal byte[] filler2 = new byte[((PRE_D_00_00_DBFILE_MAIN_REC_OFFSET - PRE_D_00_00_DBFILE_ATTR_OFFSET - sizeof(ushort)) - (PRE_D_00_00_MAX_NUMBER_OF_COMPOUNDS * PRE_D_00_00_INDEXENTRY.GetSize()))];
        /// <summary>
        /// The array holds 10 slots until entries are read, when it is sized to the count and filled.
        /// </summary>
        internal QUANT_CPNDENTRY_PRE_D_00_00[] dbRec = new QUANT_CPNDENTRY_PRE_D_00_00[10];

        internal void ReadPre_D_00_00_File(System.IO.BinaryReader br, bool bReadDBEntries)
        {
            env.ReadPre_D_00_00_File(br);
            filler1 = br.ReadBytes(filler1.Length);
            size_in_entries = br.ReadUInt16();
            // All 250 index slots are read whatever size_in_entries says, because the table's byte
            // span is fixed.
            for (int i = 0; i < compound_index.Length; ++i)
            {
                compound_index[i] = new PRE_D_00_00_INDEXENTRY();
                compound_index[i].ReadPre_D_00_00_File(br);
            }
            filler2 = br.ReadBytes(filler2.Length);
            if (bReadDBEntries)
            {
                // The header count alone sizes the array. When bReadDBEntries is false this block
                // is skipped and the reader stays at the first compound record.
                dbRec = new QUANT_CPNDENTRY_PRE_D_00_00[size_in_entries];
                for (int i = 0; i < size_in_entries; ++i)
                {
                    dbRec[i] = new QUANT_CPNDENTRY_PRE_D_00_00();
                    dbRec[i].ReadPre_D_00_00_Format(br);
                }
            }
        }
    }
}
