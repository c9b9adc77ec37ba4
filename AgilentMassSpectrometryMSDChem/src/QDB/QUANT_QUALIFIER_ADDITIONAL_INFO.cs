using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// This is the QUANT_DB type that has additional information about a qualifier ion, used during quantitation.
    /// </summary>
    public class QUANT_QUALIFIER_ADDITIONAL_INFO
    {
        UInt16 areaSum;
        string paramFile = string.Empty;
        UInt16 pct_uncertain;

        /// <summary>
        /// Two ushort fields around a path of 261 sixteen-bit slots.
        /// </summary>
        internal static int Size { get { return (QDB.GetConstantSizeUnicodeUInt16(261) + (2 * sizeof(UInt16))); } } // 260 + 1 (explicit null terminator) * sizeof(UInt16)

        public QUANT_QUALIFIER_ADDITIONAL_INFO(double dPercentUncertainty, bool bAreaSum, string strParamFile)
        {
            // The cast truncates the fraction, so 12.7 gives 12. No clamp is applied here.
            pct_uncertain = (UInt16)dPercentUncertainty;
            areaSum = (UInt16)((bAreaSum) ? 1 : 0);
            paramFile = strParamFile;
        }
        public QUANT_QUALIFIER_ADDITIONAL_INFO(QUANT_QUALIFIER_ADDITIONAL_INFO source)
        {
            areaSum = source.areaSum;
            paramFile = source.paramFile;
            pct_uncertain = source.pct_uncertain;
        }
        public QUANT_QUALIFIER_ADDITIONAL_INFO() { }

        /// <summary>
        /// Any value other than zero counts as summed; the setter only ever stores 0 or 1.
        /// </summary>
        public bool IsSummed
        {
            get
            {
                return !(0 == areaSum);
            }
            set
            {
                areaSum = (ushort)((value) ? 1 : 0);
            }
        }

        public string ParameterFileName
        {
            get { return paramFile; }
            set { paramFile = value; }
        }
        //[NOTE:   Why is this stored as a ushort in the QDB format?
        //         Every other percentage is kept as a ushort, and they
        //         are limited to values less than 60.]
        public UInt16 PercentUncertainty
        {
            get { return pct_uncertain; }
            set { pct_uncertain = value; }
        }

        /// <summary>
        /// The field order is areaSum, then the path, then pct_uncertain. Reordering breaks the
        /// file layout.
        /// </summary>
        internal void Serialize(Object archive, int nVersion) {
            if (archive is BinaryWriter) {
                BinaryWriter br = archive as BinaryWriter;
                br.Write(areaSum);
                QDB.WriteCStringW(br, paramFile);
                br.Write(pct_uncertain);
            } else {
                BinaryReader br = archive as BinaryReader;
                areaSum = br.ReadUInt16();
                paramFile = QDB.ReadCStringW(br);
                pct_uncertain = br.ReadUInt16();
            }
        }

        internal void Copy(QUANT_QUALIFIER_ADDITIONAL_INFO source)
        {
            areaSum = source.areaSum;
            paramFile = source.paramFile;
            pct_uncertain = source.pct_uncertain;
        }
        /// <summary>
        /// Resets the path to empty rather than null, so it can still be written.
        /// </summary>
        internal void MakeNull()
        {
            areaSum = 0;
            paramFile = string.Empty;
            pct_uncertain = 0;
        }
    }
}
