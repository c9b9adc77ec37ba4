/*
 * Pairs one compound database entry with its quantitation results, forming one record of a quant
 * results file. The current format serializes the entry and then the results. The legacy readers
 * parse the entry in its old layout, convert it into dbEntry, and then read the results that
 * follow it in the stream.
 */
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    public class QUANT_RSLT_FILE_REC
    {
        public QUANT_CPNDENTRY dbEntry = new QUANT_CPNDENTRY();

        public QUANT_RESULTS rslt = new QUANT_RESULTS();

        internal static int Size
        {
            get
            {
                return (QUANT_CPNDENTRY.Size + QUANT_RESULTS.Size);
            }
        }

        internal void Serialize(object archive, int nVersion)
        {
            dbEntry.Serialize(archive, nVersion);
            rslt.Serialize(archive, nVersion);
            return;
        }

        internal void Read2002Format(BinaryReader file)
        {
            QUANT_CPNDENTRY_2002 cpndEntry2002 = new QUANT_CPNDENTRY_2002();
            cpndEntry2002.Read2002Format(file);
            dbEntry.ConvertQuantCmpdEntry(cpndEntry2002);
            rslt.Read2002Format(file);
        } // read2002()

        /// <summary>
        /// This and ReadPre_D_00_00_Format parse and convert the entry in the same way. They differ
        /// only in which results reader they call.
        /// </summary>
        internal void ReadD_00_00_Format(BinaryReader file, short internalVersionNumber, int i)
        {
            QUANT_CPNDENTRY_PRE_D_00_00 cpndEntry2002 = new QUANT_CPNDENTRY_PRE_D_00_00();
            cpndEntry2002.ReadPre_D_00_00_Format(file);
            // The conversion is given the file's internal version number, null, and the record's
            // index i.
            dbEntry.ConvertQuantCmpdEntry(cpndEntry2002, internalVersionNumber, null, i);
            rslt.ReadD_00_00_Format(file);
        } // readD_00_00_Format()

        internal void ReadPre_D_00_00_Format(BinaryReader file, short internalVersionNumber, int i)
        {
            QUANT_CPNDENTRY_PRE_D_00_00 cpndEntry2002 = new QUANT_CPNDENTRY_PRE_D_00_00();
            cpndEntry2002.ReadPre_D_00_00_Format(file);
            dbEntry.ConvertQuantCmpdEntry(cpndEntry2002, internalVersionNumber, null, i);

            rslt.ReadPre_D_00_00_Format(file);
        } // readPre_D_00_00_Format()

        /// <summary>
        /// Resets both parts, so a reused record carries no values from earlier data.
        /// </summary>
        internal void MakeNull()
        {
            dbEntry.MakeNull();
            rslt.MakeNull();
        }
    } // QUANT_RSLT_FILE_REC
}// namespace
