/*
 * Holds the header of a quant results file: the result, time-reference and internal-standard
 * counts, plus the environment block. Serialize writes or reads the three counts in a fixed order
 * (two signed 16-bit values, then one unsigned). It then passes the same archive to the
 * environment, so the environment bytes come straight after the counts in both directions.
 */
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
	public class QUANT_RSLTFILE_HDR 
	{
      internal short					nResults;	// Number of results
      internal short					nTimeRefs;	// Number of Time Reference Compounds
      internal ushort					nIstds;		// Number of Internal Standards

      public QUANT_ENVIRONMENT env = new QUANT_ENVIRONMENT();

      public short NumberOfResults
      {
         get
         {
            return nResults;
         }
      }

      public short NumberOfTimeReferenceCompounds
      {
         get
         {
            return nTimeRefs;
         }
      }

      public ushort NumberOfInternalStandards
      {
         get
         {
            return nIstds;
         }
      }

      internal void Serialize(object archive, int nVersion)
      {
         // Any archive that is not a BinaryWriter is used as a BinaryReader.
         if (archive is BinaryWriter)
         {
            BinaryWriter bw = archive as BinaryWriter;
            bw.Write(nResults);
            bw.Write(nTimeRefs);
            bw.Write(nIstds);
         }
         else
         {
            BinaryReader br = archive as BinaryReader;
            nResults = br.ReadInt16();
            nTimeRefs = br.ReadInt16();
            nIstds = br.ReadUInt16();
         }
         env.Serialize(archive, nVersion);
         return;
      }
	}
}
