using System.IO;

namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    /// <summary>
    /// This holds the per-compound quantitation result. Every reader and Serialize use the same
    /// field order, and changing that order breaks existing files.
    /// </summary>
    public class QUANT_RESULTS
    {

        /// <summary>
        /// These sizes fix the array lengths, so they also fix the byte layout of every record.
        /// </summary>
        private const int QUANT_NUM_QUALIFIER_IONS = 3;
        private const int QUANT_NUM_CALIB_LEVELS = 20;
        private const int QUANT_HIGHEST_REGR_ORDER = 2;

        public short modified;

        // Stores the range of retention times in which a hit for 
        // a given compound must fall inside, in order to be considered a 
        // "Possible Hit".
        private uint cpnd_rt_range_lo;
        private uint cpnd_rt_range_hi;
        public uint CompoundRetentionTimeLow
        {
            get { return cpnd_rt_range_lo; }
            set { cpnd_rt_range_lo = value; }
        }
        public uint CompoundRetentionTimeHigh
        {
            get { return cpnd_rt_range_hi; }
            set { cpnd_rt_range_hi = value; }
        }

        // Stores the lowest acceptable response ratio for a given reference
        // ion and each of its qualifiers.
        public double[] qual_ratio_lo = new double[QUANT_NUM_QUALIFIER_IONS];
        /// <summary>
        /// An index outside 0..2 is clamped rather than thrown, so -1 reads qualifier 0 and 5 reads
        /// qualifier 2.
        /// </summary>
        public double GetQualifierRatioLow(int i32WhichQualifier)
        {
            if (0 > i32WhichQualifier) { i32WhichQualifier = 0;}
            if (QUANT_NUM_QUALIFIER_IONS <= i32WhichQualifier) { i32WhichQualifier = QUANT_NUM_QUALIFIER_IONS - 1; }
            return qual_ratio_lo[i32WhichQualifier];
        }

        // Stores the highest acceptable response ratio for a given reference
        // ion and each of its qualifiers.
        public double[] qual_ratio_hi = new double[QUANT_NUM_QUALIFIER_IONS];
        /// <summary>
        /// The clamping here matches GetQualifierRatioLow.
        /// </summary>
        public double GetQualifierRatioHigh(int i32WhichQualifier)
        {
            if (0 > i32WhichQualifier) { i32WhichQualifier = 0; }
            if (QUANT_NUM_QUALIFIER_IONS <= i32WhichQualifier) { i32WhichQualifier = QUANT_NUM_QUALIFIER_IONS - 1; }
            return qual_ratio_hi[i32WhichQualifier];
        }		

        /// <summary>
        /// Coefficients are stored lowest order first, so index 0 is the constant term, 1 is linear
        /// and 2 is quadratic.
        /// </summary>
        public double[] coeff = new double[QUANT_HIGHEST_REGR_ORDER + 1];
        public double ConstantCalibrationCurveCoefficient
        {
            get { return coeff[0]; }
        }
        public double LinearCalibrationCurveCoefficient
        {
            get { return coeff[1]; }
        }
        public double QuadraticCalibrationCurveCoefficient
        {
            get { return coeff[2]; }
        }

        // Correlation coefficient
        private double rho;
        public double Rho
        {
            get { return rho; }
            set { rho = value; }
        }

        // also stores the response factor for the hit chosen to be in the
        // calibration curve.
        public double[] rf = new double[QUANT_NUM_CALIB_LEVELS];

        public double istdResponse;				// Response for the internal standard compound

        // For internal standard compounds, this is the element number
        // in the QDB to find the compound that this internal standard calibrates.
        // If the compound is a normal compound, this corresponds to the element 
        // number corresponding to the compound's internal standard compound.
        private short istdCpndLocation;
        public short IStdCompoundLocation
        {
            get { return istdCpndLocation; }
            set { istdCpndLocation = value; }
        }

        // stores the time about which a "Possible Hit" is composed.
        // This value is returned from the datafile, it does not correspond directly
        // to the value stored in the QDB file.
        private uint adjustedExpRt;
        public uint AdjustedExpectedRetentionTime
        {
            get { return adjustedExpRt; }
            set { adjustedExpRt = value; }

        }
        // this index corresponds to the element in qd.primary_hits & qh.alternate_hits
        public ushort alternateHitIndex;

        public ushort nTotalHits;				// Total number of hits found while processing the 
        // sample

        public ushort primaryHitNumber;

        public QUANT_SINGLE_HIT primaryHit = new QUANT_SINGLE_HIT();

        /// <summary>
        /// 270 bytes is the fixed part written by Serialize. It is 2+4+4 plus 3+3+3+1+20+1 doubles
        /// of 8 bytes each (264), then 2+4+2+2+2, which comes to 286. The stated constant differs
        /// from that sum, so check it against the file layout before relying on it for offsets.
        /// </summary>
        internal static int Size
        {
            get
            {
                return (270 + QUANT_SINGLE_HIT.Size);
            }
        }

        public QUANT_RESULTS()
        {
        }

        /// <summary>
        /// This resets every field to zero, including the primary hit, so the object can be reused
        /// for a fresh read.
        /// </summary>
        internal void MakeNull()
        {
            modified = 0;
            cpnd_rt_range_lo = 0;						
            cpnd_rt_range_hi = 0;
            int i;
            for (i = 0; i < qual_ratio_lo.Length; i++)
            {
                qual_ratio_lo[i] = 0;
            }
            for (i = 0; i < qual_ratio_hi.Length; i++)
            {
                qual_ratio_hi[i] = 0;
            }
            for (i = 0; i < coeff.Length; i++)
            {
                coeff[i] = 0;
            }
            rho = 0;
            for (i = 0; i < rf.Length; i++)
            {
                rf[i] = 0;
            }
            istdResponse = 0;
            istdCpndLocation = 0;
            adjustedExpRt = 0;
            alternateHitIndex = 0;
            nTotalHits = 0;
            primaryHitNumber = 0;

            primaryHit.MakeNull();
        }

        /// <summary>
        /// One method handles both directions. A BinaryWriter means write, and anything else is
        /// cast to a BinaryReader and read. The field order must stay identical in both branches.
        /// </summary>
        internal void Serialize(object archive, int nVersion)
        {
            int i;
            if (archive is BinaryWriter)
            {
                BinaryWriter bw = archive as BinaryWriter;
                bw.Write(modified);
                bw.Write(cpnd_rt_range_lo);
                bw.Write(cpnd_rt_range_hi);
                for (i = 0; i < qual_ratio_lo.Length; i++)
                {
                    bw.Write(qual_ratio_lo[i]);
                }
                for (i = 0; i < qual_ratio_hi.Length; i++)
                {
                    bw.Write(qual_ratio_hi[i]);
                }
                for (i = 0; i < coeff.Length; i++)
                {
                    bw.Write(coeff[i]);
                }
                bw.Write(rho);
                for (i = 0; i < rf.Length; i++)
                {
                    bw.Write(rf[i]);
                }
                bw.Write(istdResponse);
                bw.Write(istdCpndLocation);
                bw.Write(adjustedExpRt);
                bw.Write(alternateHitIndex);
                bw.Write(nTotalHits);
                bw.Write(primaryHitNumber);
            }
            else
            {
                BinaryReader br = archive as BinaryReader;
                modified = br.ReadInt16();
                cpnd_rt_range_lo = br.ReadUInt32();
                cpnd_rt_range_hi = br.ReadUInt32();
                for (i = 0; i < qual_ratio_lo.Length; i++)
                {
                    qual_ratio_lo[i] = br.ReadDouble();
                }
                for (i = 0; i < qual_ratio_hi.Length; i++)
                {
                    qual_ratio_hi[i] = br.ReadDouble();
                }
                for (i = 0; i < coeff.Length; i++)
                {
                    coeff[i] = br.ReadDouble();
                }
                rho = br.ReadDouble();
                for (i = 0; i < rf.Length; i++)
                {
                    rf[i] = br.ReadDouble();
                }
                istdResponse = br.ReadDouble();
                istdCpndLocation = br.ReadInt16();
                adjustedExpRt = br.ReadUInt32();
                alternateHitIndex = br.ReadUInt16();
                nTotalHits = br.ReadUInt16();
                primaryHitNumber = br.ReadUInt16();
            }
            // The primary hit always follows the fixed fields, in both directions.
            primaryHit.Serialize(archive, nVersion);
        }

        /// <summary>
        /// The 2002 layout of the fixed fields is the same as the current one. Only the nested hit
        /// record differs.
        /// </summary>
        internal void Read2002Format(BinaryReader file)
        {
            modified = file.ReadInt16();

            cpnd_rt_range_lo = file.ReadUInt32();

            cpnd_rt_range_hi = file.ReadUInt32();

            int i;

            for (i = 0; i < qual_ratio_lo.Length; i++)
            {
                qual_ratio_lo[i] = file.ReadDouble();
            }
            for (i = 0; i < qual_ratio_hi.Length; i++)
            {
                qual_ratio_hi[i] = file.ReadDouble();
            }
            for (i = 0; i < coeff.Length; i++)
            {
                coeff[i] = file.ReadDouble();
            }

            rho = file.ReadDouble();

            for (i = 0; i < rf.Length; i++)
            {
                rf[i] = file.ReadDouble();
            }

            istdResponse = file.ReadDouble();

            istdCpndLocation = file.ReadInt16();

            adjustedExpRt = file.ReadUInt32();

            //////////////////////////////////////////////////////////////////
            //
            //	Note that by the time this code executes
            //	alternate hit links are executed
            //
            //  also note that this value is temporary in the results file
            //	QUANT_RESULTS::primary_hit_number should be used for all
            //	subsequent queries
            //
            //////////////////////////////////////////////////////////////////
            alternateHitIndex = file.ReadUInt16();

            nTotalHits = file.ReadUInt16();

            primaryHitNumber = file.ReadUInt16();

            primaryHit.Read2002Format(file);
        } // read2002Format

        /// <summary>
        /// The fixed fields here match the 2002 layout. The primary hit is read with its own
        /// D_00_00 reader.
        /// </summary>
        internal void ReadD_00_00_Format(BinaryReader file)
        {
            modified = file.ReadInt16();

            cpnd_rt_range_lo = file.ReadUInt32();

            cpnd_rt_range_hi = file.ReadUInt32();

            int i;

            for (i = 0; i < qual_ratio_lo.Length; i++)
            {
                qual_ratio_lo[i] = file.ReadDouble();
            }
            for (i = 0; i < qual_ratio_hi.Length; i++)
            {
                qual_ratio_hi[i] = file.ReadDouble();
            }
            for (i = 0; i < coeff.Length; i++)
            {
                coeff[i] = file.ReadDouble();
            }

            rho = file.ReadDouble();

            for (i = 0; i < rf.Length; i++)
            {
                rf[i] = file.ReadDouble();
            }

            istdResponse = file.ReadDouble();

            istdCpndLocation = file.ReadInt16();

            adjustedExpRt = file.ReadUInt32();

            //////////////////////////////////////////////////////////////////
            //
            //	Note that by the time this code executes
            //	alternate hit links are executed
            //
            //  also note that this value is temporary in the results file
            //	QUANT_RESULTS::primary_hit_number should be used for all
            //	subsequent queries
            //
            //////////////////////////////////////////////////////////////////
            alternateHitIndex = file.ReadUInt16();

            nTotalHits = file.ReadUInt16();

            primaryHitNumber = file.ReadUInt16();

            primaryHit.ReadD_00_00_Format(file);

        } // readD_00_00_Format

        /// <summary>
        /// The fixed fields again match the other layouts. Only the hit reader differs.
        /// </summary>
        internal void ReadPre_D_00_00_Format(BinaryReader file)
        {
            modified = file.ReadInt16();

            cpnd_rt_range_lo = file.ReadUInt32();

            cpnd_rt_range_hi = file.ReadUInt32();

            int i;

            for (i = 0; i < qual_ratio_lo.Length; i++)
            {
                qual_ratio_lo[i] = file.ReadDouble();
            }
            for (i = 0; i < qual_ratio_hi.Length; i++)
            {
                qual_ratio_hi[i] = file.ReadDouble();
            }
            for (i = 0; i < coeff.Length; i++)
            {
                coeff[i] = file.ReadDouble();
            }

            rho = file.ReadDouble();

            for (i = 0; i < rf.Length; i++)
            {
                rf[i] = file.ReadDouble();
            }

            istdResponse = file.ReadDouble();

            istdCpndLocation = file.ReadInt16();

            adjustedExpRt = file.ReadUInt32();

            //////////////////////////////////////////////////////////////////
            //
            //	Note that by the time this code executes
            //	alternate hit links are executed
            //
            //  also note that this value is temporary in the results file
            //	QUANT_RESULTS::primary_hit_number should be used for all
            //	subsequent queries
            //
            //////////////////////////////////////////////////////////////////
            alternateHitIndex = file.ReadUInt16();

            nTotalHits = file.ReadUInt16();

            primaryHitNumber = file.ReadUInt16();

            primaryHit.ReadPre_D_00_00_Format(file);

        } // readPre_D_00_00_Format

        /// <summary>
        /// This copies element by element into the existing arrays, so the arrays are never shared
        /// with the source.
        /// </summary>
        internal void Copy(QUANT_RESULTS source)
        {
            this.modified = source.modified;

            this.cpnd_rt_range_lo = source.cpnd_rt_range_lo;

            this.cpnd_rt_range_hi = source.cpnd_rt_range_hi;

            int i;

            for (i = 0; i < qual_ratio_lo.Length; i++)
            {
                qual_ratio_lo[i] = source.qual_ratio_lo[i];
            }
            for (i = 0; i < qual_ratio_hi.Length; i++)
            {
                qual_ratio_hi[i] = source.qual_ratio_hi[i];
            }
            for (i = 0; i < coeff.Length; i++)
            {
                coeff[i] = source.coeff[i];
            }

            rho = source.rho;

            for (i = 0; i < rf.Length; i++)
            {
                rf[i] = source.rf[i];
            }

            istdResponse = source.istdResponse;

            istdCpndLocation = source.istdCpndLocation;

            adjustedExpRt = source.adjustedExpRt;

            //////////////////////////////////////////////////////////////////
            //
            //	Note that by the time this code executes
            //	alternate hit links are executed
            //
            //  also note that this value is temporary in the results file
            //	QUANT_RESULTS::primary_hit_number should be used for all
            //	subsequent queries
            //
            //////////////////////////////////////////////////////////////////
            alternateHitIndex = source.alternateHitIndex;

            nTotalHits = source.nTotalHits;

            primaryHitNumber = source.primaryHitNumber;

            primaryHit.Copy(source.primaryHit);
        } // copy

    }//end class
}//end namespace
