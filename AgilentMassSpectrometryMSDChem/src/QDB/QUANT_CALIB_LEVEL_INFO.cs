/*
 * Stores one calibration level's concentration, response and averaging counter, and serializes
 * them as two doubles and a UInt16, 18 bytes in all. Instances from the internal constructor or
 * MakeNull carry QUANT_CPNDENTRY's null concentration and null response values. IsValid and the
 * HasNull and IsNull helpers test for those markers by exact equality.
 */
using System;
using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
	/// <summary>
	/// This is the QUANT_DB type that represents information specific to a calibration level.
	/// </summary>
	public class QUANT_CALIB_LEVEL_INFO
	{
        internal double conc;
        internal double response;
        internal UInt16 avg_counter;

        internal static int Size { get { return (2 * sizeof(double) + 1 * sizeof(UInt16)); } }

        internal QUANT_CALIB_LEVEL_INFO()
        {
            MakeNull();
        }

        /// <summary>
        /// Unlike the internal constructor, this one stores the given values as they are, with no
        /// check against the null markers, and starts the counter at 0.
        /// </summary>
        public QUANT_CALIB_LEVEL_INFO(double dConcentration, double dResponse)
        {
            conc = dConcentration;
            response = dResponse;
            avg_counter = 0;
        }

        public double Concentration
        {
            get { return conc; }
            set { conc = value; }
        }
        public double Response
        {
            get { return response; }
            set { response = value; }
        }
        public UInt16 AverageCounter
        {
            get { return avg_counter; }
            set { avg_counter = value; }
        }

        /// <summary>
        /// Any archive that is not a BinaryWriter is taken as a BinaryReader. conc, response and
        /// avg_counter keep the same order in both directions.
        /// </summary>
        internal void Serialize(Object archive, int nVersion) {
            if (archive is BinaryWriter) {
                BinaryWriter br = archive as BinaryWriter;
                br.Write(conc);
                br.Write(response);
                br.Write(avg_counter);
            } else {
                BinaryReader br = archive as BinaryReader;
                conc = br.ReadDouble();
                response = br.ReadDouble();
                avg_counter = br.ReadUInt16();
            }
        }

        internal void MakeNull()
        {
            conc = QUANT_CPNDENTRY.QUANT_NULL_CONC;
            response = QUANT_CPNDENTRY.QUANT_NULL_RESPONSE;
            avg_counter = 0;
        }

        /// <summary>
        /// A level counts only when both values differ from their null markers and the response is
        /// not zero. For example, conc 5.0 with response 0.0 is invalid, as is any level after
        /// MakeNull.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if ((QUANT_CPNDENTRY.QUANT_NULL_CONC == conc) || (QUANT_CPNDENTRY.QUANT_NULL_RESPONSE == response))
                {
                    return false;
                }
                if (0.0 == response)
                {
                    return false;
                }
                return true;
            }
        }

        internal void Copy(QUANT_CALIB_LEVEL_INFO other)
        {
            conc = other.conc;
            response = other.response;
            avg_counter = other.avg_counter;
        }

        public bool HasNullConcentration { get { return (QUANT_CPNDENTRY.QUANT_NULL_CONC == conc); } }
        public bool HasNullResponse { get { return (QUANT_CPNDENTRY.QUANT_NULL_RESPONSE == response); } }
        internal void MakeNullResponse() { response = QUANT_CPNDENTRY.QUANT_NULL_RESPONSE; }
        public static bool IsNullResponse(double dResponse) { return (QUANT_CPNDENTRY.QUANT_NULL_RESPONSE == dResponse); }
        public static bool IsNullConcentration(double dConcentration) { return (QUANT_CPNDENTRY.QUANT_NULL_CONC == dConcentration); }
    }
}
