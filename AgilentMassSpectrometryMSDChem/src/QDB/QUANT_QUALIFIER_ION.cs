/*
 * Holds one qualifier ion as two 16-bit values, mass-to-charge and relative response, and
 * serializes them as 4 bytes in that order. The property setters clamp incoming values, while the
 * constructors, Serialize, Copy and MakeNull assign fields directly.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// This is the QUANT_DB type that represents a single qualifier ion.
    /// </summary>
    public class QUANT_QUALIFIER_ION {
        private UInt16 mz;
        private UInt16 rel_response;

        internal static int Size { get { return (sizeof(UInt16) + sizeof(UInt16)); } }

        #region Construction
        public QUANT_QUALIFIER_ION(double dMZ, double dRelResponse)
        {
            // Casting a double to UInt16 drops the fraction, so 69.9 becomes 69, and no clamp
            // applies here.
            mz = (UInt16)dMZ;
            rel_response = (UInt16)dRelResponse;
        }
        public QUANT_QUALIFIER_ION(QUANT_QUALIFIER_ION source)
        {
            mz = source.mz;
            rel_response = source.rel_response;
        }
        public QUANT_QUALIFIER_ION() { }
        #endregion

        #region API
        public UInt16 MZ
        {
            get { return mz; }
            set
            {
                // Values above 3000 are stored as 3000; for example, 3500 becomes 3000.
                if (value > 3000.0)
                    value = 3000;
                mz = value;

            }
        }

        public UInt16 Rel_Response
        {
            get { return rel_response; }
            set
            {
                // Values above 60 are stored as 60, so 75 becomes 60.
                if ((int)value > 60)
                    value = 60;
                if ((int)value < 0)
                    value = 0;
                rel_response = value;
            }
        }

        #endregion

        #region implementation
        internal void Serialize(Object archive, int nVersion) {
            if (archive is BinaryWriter) {
                BinaryWriter br = archive as BinaryWriter;
                br.Write(mz);
                br.Write(rel_response);
            } else {
                // Any archive that is not a BinaryWriter is taken as a BinaryReader.
                BinaryReader br = archive as BinaryReader;
                mz = br.ReadUInt16();
                rel_response = br.ReadUInt16();
            }
        }

        internal void Copy(QUANT_QUALIFIER_ION source)
        {
            mz = source.mz;
            rel_response = source.rel_response;
        }
        internal void MakeNull()
        {
            mz = 0;
            rel_response = 0;
        }
        #endregion
    }
}
