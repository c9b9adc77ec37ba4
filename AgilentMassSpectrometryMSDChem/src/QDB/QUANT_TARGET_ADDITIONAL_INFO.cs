/*
 * Holds the parameter file path for a target ion and moves it to or from a binary stream as one
 * string through QDB.WriteCStringW and QDB.ReadCStringW. The copy constructor, through Clone, and
 * Copy both take the source's string reference.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// This is the QUANT_DB type that has additional information about a target (quant) ion used during quantitation.
    /// </summary>
    public class QUANT_TARGET_ADDITIONAL_INFO
    {
        public string paramFile = string.Empty;

        internal static int Size { get { return (QDB.GetConstantSizeUnicodeUInt16(261)); } } // 260 + 1 (explicit null terminator) * sizeof(UInt16)

        internal QUANT_TARGET_ADDITIONAL_INFO() { }
        internal QUANT_TARGET_ADDITIONAL_INFO(QUANT_TARGET_ADDITIONAL_INFO source)
        {
            Clone(source);
        }

        /// <summary>
        /// Any archive that is not a BinaryWriter is taken as a BinaryReader, and reading replaces
        /// paramFile with the string returned.
        /// </summary>
        internal void Serialize(Object archive, int nVersion) {
            if (archive is BinaryWriter) {
                BinaryWriter br = archive as BinaryWriter;
                QDB.WriteCStringW(br, paramFile);
            } else {
                BinaryReader br = archive as BinaryReader;
                paramFile = QDB.ReadCStringW(br);
            }
        }

        private void Clone(QUANT_TARGET_ADDITIONAL_INFO source)
        {
            paramFile = source.paramFile;
        }
        internal void Copy(QUANT_TARGET_ADDITIONAL_INFO source)
        {
            paramFile = source.paramFile;
        }
    }
}
