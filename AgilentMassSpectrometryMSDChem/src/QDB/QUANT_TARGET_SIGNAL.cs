/*
 * Holds the target ion's mz and actual_rt and serializes them as an Int16 followed by a UInt32, 2
 * + 4 = 6 bytes, which matches Size. The copy constructor and Copy take both values from the
 * source, and MakeNull sets both to zero.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// This is the QUANT_DB type that stores information about the target (quant) ion for the peak..
    /// </summary>
    public class QUANT_TARGET_SIGNAL
    {
        public Int16 mz;
        public UInt32 actual_rt;

        internal static int Size { get { return (sizeof(short) + sizeof(UInt32)); } }

        internal QUANT_TARGET_SIGNAL() { }
        internal QUANT_TARGET_SIGNAL(QUANT_TARGET_SIGNAL source)
        {
            mz = source.mz;
            actual_rt = source.actual_rt;
        }

        /// <summary>
        /// Any archive that is not a BinaryWriter is taken as a BinaryReader, and both branches
        /// must keep mz before actual_rt.
        /// </summary>
        internal void Serialize(Object archive, int nVersion) {
            if (archive is BinaryWriter) {
                BinaryWriter br = archive as BinaryWriter;
                br.Write(mz);
                br.Write(actual_rt);
            } else {
                BinaryReader br = archive as BinaryReader;
                mz = br.ReadInt16();
                actual_rt = br.ReadUInt32();
            }
        }

        internal void Copy(QUANT_TARGET_SIGNAL source)
        {
            mz = source.mz;
            actual_rt = source.actual_rt;
        }
        internal void MakeNull()
        {
            mz = 0;
            actual_rt = 0;
        }
    }
}
