/*
 * Holds a compound's auxiliary reporting values: 18 doubles, three named strings, an entry number
 * and three user strings. Serialize writes these to a binary stream or reads them back in one
 * fixed order. Strings go out through QDB.WriteCStringW and come back through QDB.ReadCStringW, so
 * both directions must keep the sequence of doubles, cpndType, casNo, msDBname, entryNo, then the
 * user strings. Copy, the copy constructor and MakeNull overwrite every field in place.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// This is the QUANT_DB type that represents auxillary report information for a compound entry..
    /// </summary>
    public class QUANT_AUX_REPORTING_INFO
    {
        internal double[] auxRep = new double[18];
        public string cpndType = string.Empty;
        internal string casNo = string.Empty;
        internal string msDBname = string.Empty;
        internal int entryNo;
        /// <summary>
        /// The elements start null and become strings only through a read, Copy, the copy
        /// constructor or MakeNull.
        /// </summary>
        internal string[] userDefString = new string[3];

        /// <summary>
        /// The size is 18 × 8 + 4 + 520 × 2 = 1188 bytes.
        /// </summary>
        internal static int Size { get { return ((18 * sizeof(double)) + sizeof(int) + (520 * sizeof(UInt16))); } }

        internal QUANT_AUX_REPORTING_INFO() { }
        internal QUANT_AUX_REPORTING_INFO(QUANT_AUX_REPORTING_INFO other)
        {
            Clone(other);
        }

        internal void Serialize(Object archive, int nVersion) {
            int i;
            // Any archive that is not a BinaryWriter is taken as a BinaryReader. Keeping the same
            // field order on both branches is what lets a written record read back.
            if (archive is BinaryWriter) {
                BinaryWriter br = archive as BinaryWriter;
                for (i = 0; i < auxRep.Length; i++)
                    br.Write(auxRep[i]);
                QDB.WriteCStringW(br, cpndType);
                QDB.WriteCStringW(br, casNo);
                QDB.WriteCStringW(br, msDBname);
                br.Write(entryNo);
                for (i = 0; i < userDefString.Length; i++)
                    QDB.WriteCStringW(br, userDefString[i]);
            } else {
                BinaryReader br = archive as BinaryReader;
                for (i = 0; i < auxRep.Length; i++)
                    auxRep[i] = br.ReadDouble();
                cpndType = QDB.ReadCStringW(br);
                casNo = QDB.ReadCStringW(br);
                msDBname = QDB.ReadCStringW(br);
                entryNo = br.ReadInt32();
                for (i = 0; i < userDefString.Length; i++)
                    userDefString[i] = QDB.ReadCStringW(br);
            }
        }

        private void Clone(QUANT_AUX_REPORTING_INFO source)
        {
            int i;
            // auxRep is copied element by element into this object's own array, so later writes to
            // one array do not affect the other. Strings are immutable, so sharing their
            // references is enough.
            for (i = 0; i < auxRep.Length; i++)
                auxRep[i] = source.auxRep[i];
            cpndType = source.cpndType;
            casNo = source.casNo;
            msDBname = source.msDBname;
            entryNo = source.entryNo;
            for (i = 0; i < userDefString.Length; i++)
                userDefString[i] = source.userDefString[i];
        }
        internal void Copy(QUANT_AUX_REPORTING_INFO source)
        {
            int i;
            for (i = 0; i < auxRep.Length; i++)
                auxRep[i] = source.auxRep[i];
            cpndType = source.cpndType;
            casNo = source.casNo;
            msDBname = source.msDBname;
            entryNo = source.entryNo;
            for (i = 0; i < userDefString.Length; i++)
                userDefString[i] = source.userDefString[i];
        }
        internal void MakeNull()
        {
            int i;
            for (i = 0; i < auxRep.Length; i++)
                auxRep[i] = 0.0;
            cpndType = string.Empty;
            casNo = string.Empty;
            msDBname = string.Empty;
            entryNo = 0;
            for (i = 0; i < userDefString.Length; i++)
                userDefString[i] = string.Empty;
        }
    }
}
