/*
 * Holds one compound record of a quantitation database in memory: its name, target signal and
 * retention-time window, three qualifier ions, twenty calibration levels, curve-fit settings,
 * peak-processing flags and auxiliary reporting values. A record is built with NewCompound, which
 * applies MakeNullRecord's environment defaults, or filled by Serialize's reader branch or by a
 * ConvertQuantCmpdEntry overload from an older layout. Most accessors map straight onto stored
 * fields, scaling or clamping where the stored form differs: qualifier response and uncertainty
 * are held in thousandths, curve-fit and weighting types share one packed ushort, and many named
 * values sit in fixed aux.auxRep slots. Serialize writes and reads fields in one fixed order, so
 * its two branches must always change together.
 */
namespace Agilent.MassSpectrometry.MSDChem.QDB
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// part of QUANTDB.H
    /// </summary>
    public class QUANT_CPNDENTRY
    {
        //Constants that Quantitate.dll has visibility of
        public static double QUANT_NULL_CONC = -1.0;
        public static double QUANT_NULL_RESPONSE = -1.0;
        /// <summary>
        /// Sizes the qualifier_ion and qual_addl_info arrays and bounds the index clamping in the
        /// qualifier setters, so the valid qualifier slots are 0, 1 and 2.
        /// </summary>
        public const int QUANT_NUM_QUALIFIER_IONS = 3;		// number of qualifier slots
        /*
         * NIST Enhanced Quantitation
         */
        public const int QUANT_NUM_CALIB_LEVELS = 20;

        /// <summary>
        /// These three codes are the istd_peak_ roles: SetQuantRole writes them, and
        /// IsTargetCompound, IsSemiQuantCompound, IsISTD and IsIstd compare against them.
        /// MakeNullRecord starts a record at -1, while MakeNull leaves 0.
        /// </summary>
        internal const int QUANT_IST_PEAK = 1;		// QuantitationCpndEntry.istd_peak
        internal const int QUANT_TARGET_PEAK = (-1);		// QuantitationCpndEntry.istd_peak
        internal const int QUANT_SEMI_TARGET_PEAK = 0;	// QuantitationCpndEntry.istd_peak

        // peak selection criterion
        public const int QUANT_CLOSE_RT = 0x0;
        /// <summary>
        /// MakeNullRecord defaults peakSelectCriterion to QUANT_CLOSE_RT_QUAL. The
        /// PeakSelectCriterion property stores any ushort without checking it against these codes.
        /// </summary>
        public const int QUANT_CLOSE_RT_QUAL = 0x1;
        public const int QUANT_GREATEST_RESP = 0x2;
        public const int QUANT_GREATEST_QVALUE = 0x3;
        public const int QUANT_REPORTALL = 0x4;

        // area correction method
        public const int QUANT_EXTENDED_AREA = 0x0;
        public const int QUANT_NO_SUBTRACTION = 0x1;		// ZD_AREA     Product rules calls this Zero Area
        public const int QUANT_LOW_FIRST_LAST = 0x2;
        public const int QUANT_AVG_FIRST_LAST = 0x3;

        // qualifier ratio method
        public const int QUANT_RELATIVE = 0x0;
        public const int QUANT_ABSOLUTE = 0x1;		// default

        // reporting
        public const int QUANT_DEFAULT_QHITS_MAX = 9;		// default maximum number of rows in qualifier hits for a compound.
        // print as many as are available.

        // NIST Enhanced Quantitation
        public const short QUANT_NOT_AN_ISTD = -1;  	// Not an ISTD     (istd_peak Field)
        /// <summary>
        /// Curve-fit codes live in bits 0-2 of curvefit_type through QUANT_SET_CF_TYPE.
        /// UsesLinearCurveFit treats codes 0 to 2 as linear and every higher code as not linear.
        /// </summary>
        public const ushort QUANT_LINEAR_REGRESSION = 0x0;	// Linear Regression
        public const ushort QUANT_AVG_RESPONSE_FACTOR_FIT = 0x1;	// Average Response Factor Fit
        public const ushort QUANT_LIN_REGR_ORIGIN = 0x2;	// Linear Regr. Origin
        public const ushort QUANT_QUADRATIC_REGRESSION = 0x3;  	// Quadratic Regression
        public const ushort QUANT_QUAD_REGR_ORIGIN = 0x4;  	// Quadratic Regr. Origin

        /// <summary>
        /// Weighting codes live in bits 3-4 of curvefit_type through QUANT_SET_WT_TYPE. Two bits
        /// also hold a fourth value, 3, which has no constant here.
        /// </summary>
        public const ushort QUANT_NO_WEIGHT = 0x0;	// Equal
        public const ushort QUANT_INV_WEIGHT = 0x1;	// 1/x
        public const ushort QUANT_INV_SQ_WEIGHT = 0x2;	// 1/x^2

        // matrix neutral limit option 
        public const int MATRIX_A = 0x0;
        /// <summary>
        /// The matrix accessors select the first block of aux.auxRep slots (2 to 5) only for
        /// MATRIX_A. Every other ID, MATRIX_B included, selects the second block (6 to 9).
        /// </summary>
        public const int MATRIX_B = 0x1;

        //RT WINDOW MODIFIER TYPE
        public const int QUANT_MINUTES = 0x0;
        /// <summary>
        /// GetRtBounds reads the deltas as minutes only when rt_win_modifier equals QUANT_MINUTES.
        /// Every other value, not just QUANT_PERCENT, makes it read them as percentages of the
        /// target retention time.
        /// </summary>
        public const int QUANT_PERCENT = 0x1;

        //RT MAX AMU
        public const double QUANT_MAX_AMU = 3000.0;

        /// <summary>
        /// Keeps only bits 0-2, the curve-fit code; for 0x0013 it returns 3.
        /// </summary>
        public static ushort QUANT_GET_CF_TYPE(ushort a)
        {
            return (ushort)(a & 0x0007);
        }

        /// <summary>
        /// Replaces bits 0-2 of a with the low three bits of val and keeps the weighting bits.
        /// Starting from 0x0010, val 3 gives 0x0013, and val 9 is masked down to 1.
        /// </summary>
        public static void QUANT_SET_CF_TYPE(ref ushort a, ushort val)
        {
            a = (ushort)((a & 0xFFF8) | (val & 0x0007));
        }

        /// <summary>
        /// Shifts bits 3-4 down and masks them with 3. For 0x0013, the shift gives 2, which is
        /// QUANT_INV_SQ_WEIGHT.
        /// </summary>
        public static ushort QUANT_GET_WT_TYPE(ushort a)
        {
            return (ushort)((a >> 0x0003) & 0x0003);
        }

        /// <summary>
        /// Clears bits 3-4 with mask 0xFFE7, then ORs in the low two bits of val shifted left by
        /// three, leaving the curve-fit bits alone. For example, 0x0003 with val 2 becomes 0x0013.
        /// </summary>
        public static void QUANT_SET_WT_TYPE(ref ushort a, ushort val)
        {
            a = (ushort)((a & 0xFFE7) | ((val & 0x0003) << 0x0003));
        }

        /// <summary>
        /// Held as a managed string. Serialize writes it with QDB.WriteCStringW, and the old-format
        /// converters build it from a buffer cut at the first zero.
        /// </summary>
        private String compound_name = String.Empty;				// UINT8 compound_name[QUANT_MAX_CPND_LENGTH];
        /// <summary>
        /// The default constructor and Serialize's read branch give each slot a fresh object. The
        /// copy constructor instead places the source's element objects here.
        /// </summary>
        public QUANT_QUALIFIER_ION[] qualifier_ion = new QUANT_QUALIFIER_ION[QUANT_NUM_QUALIFIER_IONS];

        //quantitation specific additional target ion info
        public QUANT_TARGET_ADDITIONAL_INFO tgt_addl_info = new QUANT_TARGET_ADDITIONAL_INFO();

        // qualifier ion information ( may be different for each qualifier)
        public QUANT_QUALIFIER_ADDITIONAL_INFO[] qual_addl_info = new QUANT_QUALIFIER_ADDITIONAL_INFO[QUANT_NUM_QUALIFIER_IONS];

        // retention time window data (i.e. peak ID stage)
        public double rt_d_left;                         // delta retention time, in minutes/%
        /// <summary>
        /// Both deltas take their unit from rt_win_modifier: minutes when it is QUANT_MINUTES,
        /// otherwise a percent of the target retention time, as GetRtBounds applies them.
        /// </summary>
        public double rt_d_right;                        // delta retention time, in minutes/%
        private ushort rt_win_modifier;   		// type of retention time (QUANT_MINUTES / QUANT_PERCENT)

        // Curve Fitting Data
        private String units_descriptor = String.Empty;			// e.g.  'ug/mL' (info only)
        /// <summary>
        /// This field is packed, so read or change it through CurveFitType and CurveWeightType, or
        /// the QUANT_GET/SET helpers; each of these alters one part without disturbing the other.
        /// </summary>
        public ushort curvefit_type;  			// bits 15-5:  reserved = 0
        // bits  4-3:  QUANT_WT_TYPE, 00 = equal, 01 = 1/y, 10 = 1/y^2
        // bits  2-0:  QUANT_CF_TYPE, 000 = linear regress, 001 = Avg. response,
        //		010 = linear regress. through origin, 011 = quadratic regress

        // Calibration Results
        public QUANT_CALIB_LEVEL_INFO[] calib_level_info = new QUANT_CALIB_LEVEL_INFO[QUANT_NUM_CALIB_LEVELS];

        // Sample ISTD information
        private double sampIstdConc;

        // peak selection criterion
        private ushort peakSelectCriterion;

        // uncertainty type
        private short uncert_modifier;				// % versus ug/mL mode

        //auxiliary reporting information from Peak Expert
        public QUANT_AUX_REPORTING_INFO aux = new QUANT_AUX_REPORTING_INFO();

        // target ion information
        public QUANT_TARGET_SIGNAL target_signal = new QUANT_TARGET_SIGNAL();

        // peaks data flags
        private ushort quantByHeight;			// quantitate by peak height versus peak area
        /// <summary>
        /// MakeNullRecord sets maxHits to QUANT_DEFAULT_QHITS_MAX (9), while MakeNull sets it to 0.
        /// </summary>
        private ushort maxHits;				// maximum number of qualifier hits to report

        // additional peak processing information
        private ushort areaCorrMz;				// area subtraction mz
        /// <summary>
        /// areaCorrFactor is stored and serialized independently of areaCorrMz. UsesAreaCorrection
        /// looks only at whether areaCorrMz is nonzero.
        /// </summary>
        private double areaCorrFactor;			// area subtraction multiplier (AUTO_ONLY)
        private ushort ratioMethod;				// method for calculating qualifier ratios

        // CPG350 GC Signal Selection
        internal ushort GCSigNum;			// Signal number to quantitate with

        /*
         * NIST Enhanced Quantitation
         */
        private String refSpecName = String.Empty;			// name of the reference spectrum to base identity on
        /// <summary>
        /// Stored as a ushort 0 or 1, and IsTimeReference maps any nonzero value to true.
        /// SetQuantRole and both converters set it together with istd_peak_.
        /// </summary>
        private ushort bTimeRefPeak_;					// Ture if this is a time reference peak

        /*
         * QDB 3.50
         */
        public short istd_peak_;		// --1=QUANT_TARGET_PEAK  1=QUANT_IST_PEAK   0=QUANT_SEMI_TARGET_PEAK

        //  IN VERSION 3.6, CHANGED NAME OF OBSOLETE POINTER, AND ADDED FIELD
        public ushort sequentialRecordNumber;               // where this record is in the entire file, 0-based.  Updated by Quantitate.dll

        internal static int Size
        {
            get
            {
                // Adds a fixed 170 to the sizes of the nested parts, multiplying the qualifier
                // parts by 3 and the calibration part by QUANT_NUM_CALIB_LEVELS. Changing any
                // nested Size changes this total.
                return 170 +
                    3 * QUANT_QUALIFIER_ION.Size +
                    QUANT_TARGET_ADDITIONAL_INFO.Size +
                    3 * QUANT_QUALIFIER_ADDITIONAL_INFO.Size +
                    QUANT_NUM_CALIB_LEVELS * QUANT_CALIB_LEVEL_INFO.Size +
                    QUANT_AUX_REPORTING_INFO.Size +
                    QUANT_TARGET_SIGNAL.Size;
            }
        }

        public String CompoundName
        {
            get
            {
                String cpnd = compound_name;
                if (cpnd.Length > 65000)
                {
                    cpnd = cpnd.Substring(65000);
                }
                return cpnd;
            }

            set
            {
                // The setter stores the value unchanged, with no length limit.
                compound_name = value;
            }
        }

        #region qualifier accessors

        public Boolean QualifierExists(UInt16 usQualNo0Based)
        {
            // A qualifier slot counts as present when its MZ is nonzero. MakeNullRecord clears MZ
            // to 0, so a new record reports no qualifiers, and an index of 3 or more throws
            // IndexOutOfRangeException.
            return (0 != qualifier_ion[usQualNo0Based].MZ);
        }

        // various accessors for qualifier information and parameter file names
        public double GetQualifierPctUncertainty(UInt16 usQualNo0Based)
        {
            // The value is held in thousandths, so a stored 20000 reads back as 20.0.
            return (double)(qual_addl_info[usQualNo0Based].PercentUncertainty) / 1000.0;
        }

        /// <summary>
        /// Clamps the value to 0-60 and the index to 0-2, creates the info object if the slot is
        /// empty, then stores thousandths as a UInt16. For 60, Math.Round(60000.5) is 60000 under
        /// the default to-even rounding, which stays under the UInt16 limit of 65535.
        /// </summary>
        public void SetQualifierPctUncertainty(UInt16 usQualNo0Based, double dPctUnc)
        {
            if (dPctUnc > 60.0)
                dPctUnc = 60.0;
            if (dPctUnc < 0.0)
                dPctUnc = 0.0;
            if (usQualNo0Based < 0)
                usQualNo0Based = 0;
            if (usQualNo0Based >= QUANT_NUM_QUALIFIER_IONS)
                usQualNo0Based = QUANT_NUM_QUALIFIER_IONS - 1;
            if (null == qual_addl_info[usQualNo0Based])
                qual_addl_info[usQualNo0Based] = new QUANT_QUALIFIER_ADDITIONAL_INFO(0.0, false, String.Empty);
            // Adding 0.5 before Math.Round shifts the result up: 12.3454 becomes 12345.4 + 0.5 =
            // 12345.9 and is stored as 12346, not 12345.
            qual_addl_info[usQualNo0Based].PercentUncertainty = (UInt16)Math.Round(dPctUnc * 1000.0 + 0.5);
        }

        public double GetQualifierRelResp(UInt16 usQualNo0Based)
        {
            // Relative response is held in thousandths, so a stored 457 reads as 0.457.
            return (double)qualifier_ion[usQualNo0Based].Rel_Response / 1000.0;
        }

        public void SetQualifierRelResp(UInt16 usQualNo0Based, double dRelResp)
        {
            // Adds 0.5 and truncates in the cast, which rounds half up for non-negative input:
            // 0.4567 gives 456.7 + 0.5 = 457.2, stored as 457. Unlike SetQualifierMz20ths, there
            // is no index clamp or null check here.
            qualifier_ion[usQualNo0Based].Rel_Response = (UInt16)(dRelResp * 1000.0 + 0.5);
        }

        public UInt16 GetQualifierMz20ths(UInt16 usQualNo0Based)
        {
            return qualifier_ion[usQualNo0Based].MZ;
        }

        /// <summary>
        /// Clamps an out-of-range index to the last slot instead of rejecting it, so such a call
        /// overwrites the last qualifier's MZ. It also creates the ion object if the slot is empty.
        /// </summary>
        public void SetQualifierMz20ths(UInt16 usQualNo0Based, UInt16 usMz20ths)
        {
            if (usQualNo0Based < 0)
                usQualNo0Based = 0;
            if (usQualNo0Based >= QUANT_NUM_QUALIFIER_IONS)
                usQualNo0Based = QUANT_NUM_QUALIFIER_IONS - 1;
            if (null == qualifier_ion[usQualNo0Based])
                qualifier_ion[usQualNo0Based] = new QUANT_QUALIFIER_ION(0.0, 0.0);
            qualifier_ion[usQualNo0Based].MZ = usMz20ths;
        }

        #endregion qualifier accessors

        #region retention time accessors

        public double RTDeltaLeft
        {
            get
            {
                return rt_d_left;
            }

            set
            {
                rt_d_left = value;
            }
        }

        public double RTDeltaRight
        {
            get
            {
                return rt_d_right;
            }

            set
            {
                rt_d_right = value;
            }
        }

        public UInt16 ExtractWindowType
        {
            get
            {
                // Exposes rt_win_modifier directly; GetRtBounds uses it to choose between minute
                // and percent windows.
                return rt_win_modifier;
            }

            set
            {
                rt_win_modifier = value;
            }
        }

        #endregion retention time accessors

        #region peak/signal integration parameters (int/pcs files)

        public String TargetIntegPFName // (int/pcs files)
        {
            get
            {
                return tgt_addl_info.paramFile;
            }

            set
            {
                tgt_addl_info.paramFile = value;
            }
        }

        public String GetQualifierIntegPFName(UInt16 usQualNo0Based) // (int/pcs files)
        {
            return qual_addl_info[usQualNo0Based].ParameterFileName;
        }

        public void SetQualifierIntegPFName(UInt16 usQualNo0Based, String pIntegFileName) // (int/pcs files)
        {
            // Silently ignores an index of 3 or more. The getter above has no such check and
            // throws for that index.
            if (usQualNo0Based < QUANT_NUM_QUALIFIER_IONS)
            {
                qual_addl_info[usQualNo0Based].ParameterFileName = pIntegFileName;
            }
        }

        public bool GetQualifierAreaSummed(UInt16 usQualNo0Based)
        {
            return qual_addl_info[usQualNo0Based].IsSummed;
        }

        public void SetQualifierAreaSummed(UInt16 usQualNo0Based, UInt16 flag)
        {
            // Any nonzero flag is stored as summed.
            qual_addl_info[usQualNo0Based].IsSummed = !(0 == flag);
        }

        #endregion peak/signal integration parameters (int/pcs files)

        #region concentration units accessors

        public String ConcentrationUnitsName
        {
            get
            {
                return units_descriptor;
            }

            set
            {
                units_descriptor = value;
            }
        }

        #endregion concentration units accesssors

        #region service calculations for curve fit coefficients

        // CURVE 	  Packed UINT16 for area for the curve expression

        public UInt16 CurveFitType
        {
            get
            {
                // Returns only bits 0-2 of curvefit_type; the setter leaves the weighting bits
                // untouched.
                return QUANT_GET_CF_TYPE(curvefit_type);
            }

            set
            {
                QUANT_SET_CF_TYPE(ref curvefit_type, value);
            }
        }

        public bool UsesLinearCurveFit
        {
            get
            {
                ushort uLocalCurveFitType = QUANT_GET_CF_TYPE(curvefit_type);
                // Codes 0, 1 and 2 (linear regression, average response factor, linear through
                // origin) count as linear. Codes 3 and 4, the quadratic fits, and any of 5-7 do
                // not.
                return (uLocalCurveFitType < 3);
            }
        }

        public UInt16 CurveWeightType
        {
            get
            {
                // Returns bits 3-4 as a weighting code from 0 to 3; the setter keeps the curve-fit
                // bits.
                return QUANT_GET_WT_TYPE(curvefit_type);
            }

            set
            {
                QUANT_SET_WT_TYPE(ref curvefit_type, value);
            }
        }

        #endregion service calculations for curve fit coefficients

        #region calibration profiles services

        // Calibration Profile

        public Boolean LevelInfoExists(UInt16 usLevelNo0Based)
        {
            // A null slot reports false first. Otherwise the level counts as existing only when
            // the level object flags neither its response nor its concentration as null.
            if (null == calib_level_info[usLevelNo0Based]) return false;
            return usLevelNo0Based < QUANT_NUM_CALIB_LEVELS &&
                !calib_level_info[usLevelNo0Based].HasNullResponse &&
                !calib_level_info[usLevelNo0Based].HasNullConcentration;
        }

        public double GetLevelResponse(UInt16 usLevelNo0Based)
        {
            // An out-of-range index returns 0.0 instead of throwing, and the matching setters
            // below ignore such an index.
            return (usLevelNo0Based < QUANT_NUM_CALIB_LEVELS) ?
                        calib_level_info[usLevelNo0Based].Response :
                        0.0;
        }

        public double GetLevelConcentration(UInt16 usLevelNo0Based)
        {
            return (usLevelNo0Based < QUANT_NUM_CALIB_LEVELS) ?
                        calib_level_info[usLevelNo0Based].Concentration :
                        0.0;
        }

        public void SetLevelConcentration(UInt16 usLevelNo0Based, double dConc)
        {
            if (usLevelNo0Based < QUANT_NUM_CALIB_LEVELS)
                calib_level_info[usLevelNo0Based].Concentration = dConc;
        }

        public void SetLevelResponse(UInt16 usLevelNo0Based, double dResp)
        {
            if (usLevelNo0Based < QUANT_NUM_CALIB_LEVELS)
                calib_level_info[usLevelNo0Based].Response = dResp;
        }

        public void MakeNullLevelResponse(UInt16 usLevelNo0Based)
        {
            // Unlike the range-checked level getters and setters, this method and the
            // average-count accessors index the array directly, so an index of 20 or more throws
            // IndexOutOfRangeException.
            calib_level_info[usLevelNo0Based].MakeNullResponse();
        }

        public void SetLevelAverageCount(UInt16 usLevelNo0Based, UInt16 usAverageCount)
        {
            calib_level_info[usLevelNo0Based].AverageCounter = usAverageCount;
        }

        public UInt16 GetLevelAverageCount(UInt16 usLevelNo0Based)
        {
            return calib_level_info[usLevelNo0Based].AverageCounter;
        }

        public void ClearLevelInfo(UInt16 usLevelNo0Based)
        {
            // Checks both the range and a null slot before calling MakeNull, so a bad index does
            // nothing.
            if (usLevelNo0Based < QUANT_NUM_CALIB_LEVELS &&
                null != calib_level_info[usLevelNo0Based])
                calib_level_info[usLevelNo0Based].MakeNull();
        }

        #endregion calibration profiles services

        #region ISTD concentration accessors

        // sample ISTD amount
        public double SampleIstdConc
        {
            get
            {
                return sampIstdConc;
            }

            set
            {
                sampIstdConc = value;
            }
        }

        #endregion ISTD concentration accessors

        #region peak accessors

        // peak selection criterion
        public UInt16 PeakSelectCriterion
        {
            get
            {
                return peakSelectCriterion;
            }

            set
            {
                peakSelectCriterion = value;
            }
        }

        // uncertainty type
        public UInt16 QualifierUncertaintyType
        {
            get
            {
                // Casts the stored short to ushort, so a stored -1 reads as 65535; the setter
                // casts back the same way.
                return (UInt16)uncert_modifier;
            }

            set
            {
                uncert_modifier = (Int16)value;
            }
        }

        #endregion peak accessors

        #region aux reporting info accessors

        //Quantitate 'dll' sets these so no more than 3! Mostly auxRep[i],
        // i = 0..1 (surrogate amount, matrix spike amount)
        public double SurrogateAmount
        {
            get
            {
                // These accessors use a fixed aux.auxRep slot layout: 0 surrogate amount, 1 matrix
                // spike amount, 2-5 matrix A values, 6-9 matrix B values, 10 and 11 the minimum
                // and maximum signal level, and 12-17 the user-defined scalars.
                return aux.auxRep[0];
            }

            set
            {
                aux.auxRep[0] = value;
            }
        }

        public double MatrixSpikeAmount
        {
            get
            {
                return aux.auxRep[1];
            }

            set
            {
                aux.auxRep[1] = value;
            }
        }

        #endregion aux reporting info accessors

        #region matrix cleanup info services

        // matrix cleanup info
        public void SetMatrixLowConc(UInt16 usMatrixID, double dLowConc)
        {
            // Matrix A maps to slot 2 and any other ID to slot 6. The high, relative-deviation and
            // detection-limit accessors follow at offsets +1, +2 and +3 within each block.
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 2 : 6);
            aux.auxRep[idx] = dLowConc;
        }

        public void SetMatrixHighConc(UInt16 usMatrixID, double dHighConc)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 3 : 7);
            aux.auxRep[idx] = dHighConc;
        }

        public void SetMatrixRelPctDev(UInt16 usMatrixID, double dRPD)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 4 : 8);
            aux.auxRep[idx] = dRPD;
        }

        public void SetMatrixMinDetLimit(UInt16 usMatrixID, double dRPD)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 5 : 9);
            aux.auxRep[idx] = dRPD;
        }

        public double GetMatrixLowConc(UInt16 usMatrixID)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 2 : 6);
            return aux.auxRep[idx];
        }

        public double GetMatrixHighConc(UInt16 usMatrixID)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 3 : 7);
            return aux.auxRep[idx];
        }

        public double GetMatrixRelPctDev(UInt16 usMatrixID)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 4 : 8);
            return aux.auxRep[idx];
        }

        public double GetMatrixMinDetLimit(UInt16 usMatrixID)
        {
            UInt16 idx = (UInt16)((usMatrixID == MATRIX_A) ? 5 : 9);
            return aux.auxRep[idx];
        }

        public double MinSignalLevel
        {
            get
            {
                return aux.auxRep[10];
            }

            set
            {
                aux.auxRep[10] = value;
            }
        }

        public double MaxSignalLevel
        {
            get
            {
                return aux.auxRep[11];
            }

            set
            {
                aux.auxRep[11] = value;
            }
        }

        #endregion matrix cleanup info services

        #region user defined services

        /// <summary>
        /// Clamps the index into 4-9 and adds 8, so user scalars occupy aux.auxRep slots 12-17.
        /// Index 4 reads slot 12, and an index of 0 or 20 is clamped to 4 or 9, reading slot 12 or
        /// 17.
        /// </summary>
        public double GetUserDefinedScalar(UInt16 usUserIndex)
        {
            if (usUserIndex < 4)
                usUserIndex = 4;
            if (usUserIndex > 9)
                usUserIndex = 9;
            return aux.auxRep[usUserIndex + 8];
        }

        public String GetUserDefinedString(UInt16 usUserIndex)  // 1-BASED INDEX (USER_DEFINED1 = USER_DEF_STRING_1, ETC.)
        {
            // Takes a 1-based index: 0 becomes 1, the value is then made 0-based and capped at 2.
            // So 1 reads userDefString[0], and 3 or more reads userDefString[2].
            if (usUserIndex < 1)  // USED TO CHECK AGAINST LESS THAN = USER_DEFINED1, BUT THIS CAUSED A PROBLEM.
                usUserIndex = 1;
            usUserIndex = (ushort)(usUserIndex - 1);  // MAKE IT ZERO BASED.
            if (usUserIndex > 2)  // 2 = (USER_DEF_STRING_3 = 3) - 1
                usUserIndex = 2;
            return aux.userDefString[usUserIndex];
        }

        public void SetUserDefinedString(UInt16 usUserIndex, String pValue)  // 1-BASED INDEX (USER_DEFINED1 = USER_DEF_STRING_1, ETC.)
        {
            // Uses the same 1-based clamping as GetUserDefinedString, so an out-of-range index
            // overwrites the first or third string instead of failing.
            if (usUserIndex < 1)  // CHECKED AGAINST 0 BEFORE, BUT THIS CAUSED A PROBLEM.
                usUserIndex = 1;
            usUserIndex = (ushort)(usUserIndex - 1);  // MAKE IT ZERO BASED.
            if (usUserIndex > 2)  // 2 = (USER_DEF_STRING_3 = 3) - 1
                usUserIndex = 2;
            aux.userDefString[usUserIndex] = pValue;
        }

        public void SetUserDefinedScalar(UInt16 usUserIndex, double dValue)
        {
            // Mirrors GetUserDefinedScalar's clamp and writes slots 12-17, so an index outside 4-9
            // overwrites slot 12 or 17.
            if (usUserIndex < 4)
                usUserIndex = 4;
            if (usUserIndex > 9)
                usUserIndex = 9;
            aux.auxRep[usUserIndex + 8] = dValue;
        }

        #endregion user defined services

        #region auditing

        public String MSDatabaseName
        {
            get
            {
                return aux.msDBname;
            }

            set
            {
                aux.msDBname = value;
            }
        }

        public UInt32 MSDatabaseEntryNum
        {
            get
            {
                return (UInt32)aux.entryNo;
            }

            set
            {
                aux.entryNo = (int)value;
            }
        }

        public String CompoundType
        {
            get
            {
                return aux.cpndType;
            }

            set
            {
                aux.cpndType = value;
            }
        }

        public String CASid
        {
            get
            {
                return aux.casNo;
            }

            set
            {
                aux.casNo = value;
            }
        }

        #endregion auditing

        #region target retention time and mass direct access

        #region target retention time accessors

        public UInt32 TargetRTMsec              // 'actual_rt'
        {
            get
            {
                // GetRtBounds divides this value by 60000 to get minutes and scales its bounds
                // back by 60000, so it is held in milliseconds.
                return target_signal.actual_rt;
            }

            set
            {
                target_signal.actual_rt = value;
            }
        }

        #endregion target retention time accessors

        #region target mass/channel accessors

        public Int16 TargetMz20ths // 'mz'
        {
            get
            {
                return target_signal.mz;
            }

            set
            {
                target_signal.mz = value;
            }
        }

        public Boolean IsQuantitatedWithTIC
        {
            get
            {
                // An mz of 0 and an mz of -1 both read as TIC.
                return ((0 == target_signal.mz) || (-1 == target_signal.mz));
            }

            set
            {
                // Acts only on true, writing 0; setting false leaves the current mz untouched.
                if (value)
                {
                    target_signal.mz = 0;
                }
            }
        }

        #endregion target mass/channel accessors

        #endregion target retention time and mass direct access

        #region derived retention time bounds

        public Boolean QuantitatedByHeight
        {
            get
            {
                // Any nonzero stored value reads as true, including the raw env.quantByHeight
                // value that MakeNullRecord casts in; the setter writes only 1 or 0.
                return (0 != quantByHeight);
            }

            set
            {
                quantByHeight = (ushort)(value ? 1 : 0);
            }
        }

        // how many qualifier ion hits to report.  I know Product Rules
        // doesn't let the user do this, but Compliance might
        // I suppose.  :)

        public UInt16 MaxHitsToReport
        {
            get
            {
                return maxHits;
            }

            set
            {
                maxHits = value;
            }
        }

        #endregion derived retention time bounds

        #region auto area services

        internal void GetAreaCorrectionFactor(out double pdAreaCorrectionFactor)
        {
            pdAreaCorrectionFactor = areaCorrFactor;
        }

        public bool UsesAreaCorrection
        {
            get
            {
                // True whenever the correction mz is nonzero. MakeNullRecord and MakeNull both
                // reset it to 0, so new and cleared records report false.
                return (0 != areaCorrMz);
            }
        }

        public UInt16 AreaCorrectionMz20ths
        {
            get
            {
                return areaCorrMz;
            }

            set
            {
                areaCorrMz = value;
            }
        }

        public double AreaCorrectionFactor
        {
            get
            {
                return areaCorrFactor;
            }

            set
            {
                areaCorrFactor = value;
            }
        }

        #endregion auto area services

        public UInt16 QualifierRatioMethod
        {
            get
            {
                return ratioMethod;
            }

            set
            {
                ratioMethod = value;
            }
        }

        #region cross-checking services

        /*
         * NIST Enhanced Quantitation
         */
        public String ReferenceSpectrumName
        {
            get
            {
                return refSpecName;
            }

            set
            {
                refSpecName = value;
            }
        }

        public Int16 IsQuantitatedWith
        {
            // Combines target_signal.mz and GCSigNum into one code. Positive mz gives 1 and
            // negative mz gives -2, before the signal number is looked at. With mz 0, signal 0
            // gives 0, and signals 1 and 2 give 2 and 3.
            get
            {
                Int16 mz = target_signal.mz;
                Int16 sig = (Int16)GCSigNum;
                if (mz > 0)
                    return 1;			// Single mass
                if (mz < 0)
                    return -2;
                if (0 == mz && 0 == sig)
                    return 0;
                if (1 == sig)
                    return 2;			// Use Signal 1
                if (2 == sig)
                    return 3;			// Use Signal 2
                // Reached for mz 0 with a signal number other than 0, 1 or 2.
                return 0;		// Should never happen
            }
        }

        public UInt16 GCSignalNumber
        {
            get
            {
                return GCSigNum;
            }

            set
            {
                GCSigNum = value;
            }
        }

        /// <summary>
        /// Inverts IsQuantitatedWith's codes 2 and 3: selection 2 sets signal 1 and selection 3
        /// sets signal 2, clearing mz so IsQuantitatedWith reports the same code back. Any other
        /// selection resets the signal to 0 and leaves mz as it was.
        /// </summary>
        public void SetQuantWithGCSig(UInt16 usSelection)
        {
            if (usSelection == 2)
            {
                GCSigNum = 1;
                target_signal.mz = 0;
            }
            else if (usSelection == 3)
            {
                GCSigNum = 2;
                target_signal.mz = 0;
            }
            else
                GCSigNum = 0;  	// If not specified, assume that we quantitate with TIC!
        }

        public Boolean IsTimeReference
        {
            get
            {
                // Any nonzero stored value reads as true; the setter writes only 1 or 0.
                return (0 != bTimeRefPeak_);
            }

            set
            {
                bTimeRefPeak_ = (ushort)(value ? 1 : 0);
            }
        }

        #endregion cross-checking services

        #region quant database and compound field additions

        /*
        *
        *  QDB Version 3.50 and later (Product Rules)
        *
        */
        // compound role in the query processing
        public void SetQuantRole(QuantDatabaseCompoundRoles iISTD, bool fTimeReference)
        {
            // The default branch catches any role not listed below, marks the entry as an ISTD and
            // forces the time-reference flag on, whatever fTimeReference was passed.
            switch (iISTD)
            {
                default:
                    istd_peak_ = QUANT_IST_PEAK;
                    fTimeReference = true;
                    break;
                case QuantDatabaseCompoundRoles.QUANT_ROLE_ISTD:
                    istd_peak_ = QUANT_IST_PEAK;
                    break;
                case QuantDatabaseCompoundRoles.QUANT_ROLE_TARGET_COMPOUND:
                    istd_peak_ = QUANT_TARGET_PEAK;
                    break;
                case QuantDatabaseCompoundRoles.QUANT_ROLE_SEMIQUANT:
                    istd_peak_ = QUANT_SEMI_TARGET_PEAK;
                    break;
            }
            // this overlaps the istd_peak value, but that's OK cause we syncronize them at all times.
            bTimeRefPeak_ = (ushort)((fTimeReference) ? 1 : 0);
        }

        public Boolean IsTargetCompound
        {
            get
            {
                // True only for -1, the code SetQuantRole writes for QUANT_ROLE_TARGET_COMPOUND
                // and MakeNullRecord writes by default.
                return (QUANT_TARGET_PEAK == (int)istd_peak_);
            }
        }

        public Boolean IsSemiQuantCompound
        {
            get
            {
                // True for 0, which is also the value MakeNull and a converter without a memory
                // map leave behind.
                return (QUANT_SEMI_TARGET_PEAK == (int)istd_peak_);
            }
        }

        public Boolean IsISTD()
        {
            // equivalent to IsIstd, but preserves legacy interface for Quantitate.dll.
            return (QUANT_IST_PEAK == (int)istd_peak_);
        }

        public Boolean IsIstd
        {
            // equivalent to IsISTD, but a little neater looking.
            get
            {
                // True for any istd_peak_ other than -1 and 0, so it can differ from IsISTD, which
                // requires exactly 1. The two agree for the three codes SetQuantRole writes.
                return !((QUANT_TARGET_PEAK == (int)istd_peak_) ||
                        (QUANT_SEMI_TARGET_PEAK == (int)istd_peak_));
            }
        }

        public UInt16 SequentialRecordNumber // 'pnext'  (should this public?)
        {
            get
            {
                // Read-only here; Serialize, the converters and Copy set the underlying public
                // field directly.
                return sequentialRecordNumber;
            }
        }

        #endregion quant database and compound field additions

        /// <summary>
        /// Scans to the first zero byte or to the end of the buffer and decodes only that prefix.
        /// Bytes 'A','B',0,'C' give "AB", and a leading zero gives String.Empty.
        /// </summary>
        private String GetStringUpToNullCharacter(Encoding encoding, byte[] charBuffer)
        {
            int strLen;
            for (strLen = 0; strLen < charBuffer.Length; strLen++)
            {
                if (charBuffer[strLen] == 0)
                    break;
            }

            if (0 >= strLen)
            {
                return String.Empty;
            }

            // The encoding argument decides how the bytes become characters; the pre-D converter
            // passes an ASCIIEncoding.
            return encoding.GetString(charBuffer, 0, strLen);
        }

        /// <summary>
        /// The char version of the same scan: it appends characters until the first '\0', so a
        /// buffer with no zero is copied in full.
        /// </summary>
        private String GetStringUpToNullCharacter(char[] charBuffer)
        {
            System.Text.StringBuilder builder = new StringBuilder(40);
            for (int iCharIdx = 0; iCharIdx < charBuffer.Length; iCharIdx++)
            {
                if (charBuffer[iCharIdx] == 0)
                    break;
                builder.Append(charBuffer[iCharIdx]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The archive is used as a writer when it is a BinaryWriter and cast to BinaryReader
        /// otherwise, and every nested part receives the same nVersion. The read order must match
        /// this write order field by field. That order differs from the declaration order; for
        /// example, rt_d_left and rt_d_right come after quantByHeight.
        /// </summary>
        internal void Serialize(Object archive, int nVersion)
        {
            if (archive is BinaryWriter)
            {
                BinaryWriter writer = (archive as BinaryWriter);
                // The loops run over the arrays' actual lengths (3 qualifiers, 20 levels), so
                // every slot must be non-null before writing, as the default constructor or a read
                // ensures.
                QDB.WriteCStringW(writer, compound_name);
                for (int i = 0; i < this.qualifier_ion.Length; i++)
                    this.qualifier_ion[i].Serialize(archive, nVersion);
                writer.Write(rt_win_modifier);
                this.tgt_addl_info.Serialize(archive, nVersion);
                for (int i = 0; i < this.qual_addl_info.Length; i++)
                    this.qual_addl_info[i].Serialize(archive, nVersion);
                QDB.WriteCStringW(writer, units_descriptor);
                writer.Write(curvefit_type);
                for (int i = 0; i < this.calib_level_info.Length; i++)
                    this.calib_level_info[i].Serialize(archive, nVersion);
                writer.Write(sampIstdConc);
                writer.Write(peakSelectCriterion);
                writer.Write(uncert_modifier);
                this.aux.Serialize(archive, nVersion);
                this.target_signal.Serialize(archive, nVersion);
                writer.Write(quantByHeight);
                writer.Write(rt_d_left);
                writer.Write(rt_d_right);
                writer.Write(maxHits);
                writer.Write(areaCorrMz);
                writer.Write(areaCorrFactor);
                writer.Write(ratioMethod);
                QDB.WriteCStringW(writer, refSpecName);
                writer.Write(GCSigNum);
                writer.Write(bTimeRefPeak_);
                writer.Write(istd_peak_);
                writer.Write(sequentialRecordNumber);
            }
            else
            {
                // The three arrays get fresh element objects before each element reads itself.
                // tgt_addl_info, aux and target_signal instead read into the objects they already
                // hold.
                BinaryReader reader = (archive as BinaryReader);
                this.compound_name = QDB.ReadCStringW(reader);
                for (int i = 0; i < this.qualifier_ion.Length; i++)
                {
                    this.qualifier_ion[i] = new QUANT_QUALIFIER_ION();
                    this.qualifier_ion[i].Serialize(archive, nVersion);
                }
                rt_win_modifier = reader.ReadUInt16();
                this.tgt_addl_info.Serialize(archive, nVersion);
                for (int i = 0; i < this.qual_addl_info.Length; i++)
                {
                    this.qual_addl_info[i] = new QUANT_QUALIFIER_ADDITIONAL_INFO();
                    this.qual_addl_info[i].Serialize(archive, nVersion);
                }
                units_descriptor = QDB.ReadCStringW(reader);
                curvefit_type = reader.ReadUInt16();
                for (int i = 0; i < this.calib_level_info.Length; i++)
                {
                    this.calib_level_info[i] = new QUANT_CALIB_LEVEL_INFO();
                    this.calib_level_info[i].Serialize(archive, nVersion);
                }
                sampIstdConc = reader.ReadDouble();
                peakSelectCriterion = reader.ReadUInt16();
                uncert_modifier = reader.ReadInt16();
                this.aux.Serialize(archive, nVersion);
                this.target_signal.Serialize(archive, nVersion);
                quantByHeight = reader.ReadUInt16();
                rt_d_left = reader.ReadDouble();
                rt_d_right = reader.ReadDouble();
                maxHits = reader.ReadUInt16();
                areaCorrMz = reader.ReadUInt16();
                areaCorrFactor = reader.ReadDouble();
                ratioMethod = reader.ReadUInt16();
                refSpecName = QDB.ReadCStringW(reader);
                GCSigNum = reader.ReadUInt16();
                bTimeRefPeak_ = reader.ReadUInt16();
                istd_peak_ = reader.ReadInt16();
                this.sequentialRecordNumber = reader.ReadUInt16();
            }
        }

        /// <summary>
        /// Copies every field from a pre-D entry, decoding its byte buffers as ASCII up to the
        /// first zero. The arrays and nested objects must already exist, as they do after the
        /// default constructor, and iEntryNum must index the memory map's compound_index when a map
        /// is given.
        /// </summary>
        internal void ConvertQuantCmpdEntry(
            QUANT_CPNDENTRY_PRE_D_00_00 pOldEntry,
            Int32 iVersion,
            PRE_D_00_00_QDB_MEMMAP pOldMemmap,
            Int32 iEntryNum)
        {
            // copy it over, taking all version differences into account. copy them 1 by 1; don't opperate any common
            // string-building routines.
            ASCIIEncoding encoding = new ASCIIEncoding();
            this.compound_name = this.GetStringUpToNullCharacter(encoding, pOldEntry.compound_name);
            this.rt_win_modifier = pOldEntry.rt_win_modifier;
            this.tgt_addl_info.paramFile = this.GetStringUpToNullCharacter(encoding, pOldEntry.tgt_addl_info.paramFile);
            for (int i = 0; i < QUANT_NUM_QUALIFIER_IONS; i++)
            {
                this.qualifier_ion[i].MZ = pOldEntry.qualifier_ion[i].mz;
                this.qualifier_ion[i].Rel_Response = pOldEntry.qualifier_ion[i].rel_response;
                this.qual_addl_info[i].IsSummed = (0 != pOldEntry.qual_addl_info[i].areaSum);
                this.qual_addl_info[i].ParameterFileName = this.GetStringUpToNullCharacter(encoding, pOldEntry.qual_addl_info[i].paramFile);
                this.qual_addl_info[i].PercentUncertainty = pOldEntry.qual_addl_info[i].pct_uncertain;
            }
            this.units_descriptor = this.GetStringUpToNullCharacter(encoding, pOldEntry.units_descriptor);
            this.curvefit_type = pOldEntry.curvefit_type;
            for (int i = 0; i < QUANT_NUM_CALIB_LEVELS; i++)
            {
                this.calib_level_info[i].conc = pOldEntry.calib_level_info[i].conc;
                this.calib_level_info[i].response = pOldEntry.calib_level_info[i].response;
                this.calib_level_info[i].avg_counter = pOldEntry.calib_level_info[i].avg_counter;
            }
            this.sampIstdConc = pOldEntry.sampIstdConc;
            this.peakSelectCriterion = pOldEntry.peakSelectCriterion;
            this.uncert_modifier = pOldEntry.uncert_modifier;
            // Copies auxRep slots 0-17, which covers the surrogate, matrix, signal-level and
            // user-scalar slots.
            for (int i = 0; i < 18; i++)
                this.aux.auxRep[i] = pOldEntry.aux.auxRep[i];
            this.aux.cpndType = this.GetStringUpToNullCharacter(encoding, pOldEntry.aux.cpndType);
            this.aux.casNo = this.GetStringUpToNullCharacter(encoding, pOldEntry.aux.casNo);
            this.aux.msDBname = this.GetStringUpToNullCharacter(encoding, pOldEntry.aux.msDBname);
            this.aux.entryNo = pOldEntry.aux.entryNo;
            for (int i = 0; i < 3; i++)
                this.aux.userDefString[i] = this.GetStringUpToNullCharacter(encoding, pOldEntry.aux.userDefString[i]);
            this.target_signal.mz = pOldEntry.target_signal.mz;
            this.target_signal.actual_rt = pOldEntry.target_signal.actual_rt;
            this.quantByHeight = pOldEntry.quantByHeight;
            this.rt_d_left = pOldEntry.rt_d_left;
            this.rt_d_right = pOldEntry.rt_d_right;
            this.maxHits = pOldEntry.maxHits;
            this.areaCorrMz = pOldEntry.areaCorrMz;
            this.areaCorrFactor = pOldEntry.areaCorrFactor;
            this.ratioMethod = pOldEntry.ratioMethod;
            this.refSpecName = this.GetStringUpToNullCharacter(encoding, pOldEntry.refSpecName);
            // The signal number is taken from the entry only from the 3.75 version code on;
            // earlier entries get 0.
            if (iVersion < QDB.QUANT_DB_3_75_VERSION_CODE)
            {
                this.GCSigNum = 0;
            }
            else
            {
                this.GCSigNum = pOldEntry.GCSigNum;
            }
            // Entries older than the 3.7 version code take their ISTD and time-reference values
            // from the memory map's compound index. With no map, both become 0, which reads as a
            // semi-quant role with no time reference.
            if (iVersion < QDB.QUANT_DB_3_7_VERSION_CODE)		// Wired Beach code uses two IDs to handle iISTD and Time Reference
            {
                if (null != pOldMemmap)
                {
                    PRE_D_00_00_QDB_MEMMAP mmap = pOldMemmap;
                    this.bTimeRefPeak_ = mmap.compound_index[iEntryNum].bTimeRefPeak;
                    this.istd_peak_ = mmap.compound_index[iEntryNum].istd_peak;
                }
                else
                {
                    this.bTimeRefPeak_ = 0;
                    this.istd_peak_ = 0;
                }
            }
            else
            {
                this.bTimeRefPeak_ = pOldEntry.bTimeRefPeak_;
                this.istd_peak_ = pOldEntry.istd_peak_;
            }
            this.sequentialRecordNumber = pOldEntry.sequentialRecordNumber;
        }

        /// <summary>
        /// Copies a 2002-layout entry field by field; its text fields are char arrays. Most are cut
        /// at the first zero character, but the user-defined strings and refSpecName are built from
        /// the whole array, so any trailing zero characters stay in those strings.
        /// </summary>
        internal void ConvertQuantCmpdEntry(
            QUANT_CPNDENTRY_2002 pOldEntry)
        {
            // copy it over. copy them 1 by 1; don't operate any common string-building routines.
            this.compound_name = this.GetStringUpToNullCharacter(pOldEntry.compound_name);
            this.rt_win_modifier = pOldEntry.rt_win_modifier;
            this.tgt_addl_info.paramFile = this.GetStringUpToNullCharacter(pOldEntry.tgt_addl_info.paramFile);
            for (int i = 0; i < QUANT_NUM_QUALIFIER_IONS; i++)
            {
                this.qualifier_ion[i].MZ = pOldEntry.qualifier_ion[i].mz;
                this.qualifier_ion[i].Rel_Response = pOldEntry.qualifier_ion[i].rel_response;
                this.qual_addl_info[i].IsSummed = (0 != pOldEntry.qual_addl_info[i].areaSum);
                this.qual_addl_info[i].ParameterFileName = this.GetStringUpToNullCharacter(pOldEntry.qual_addl_info[i].paramFile);
                this.qual_addl_info[i].PercentUncertainty = pOldEntry.qual_addl_info[i].pct_uncertain;
            }
            this.units_descriptor = this.GetStringUpToNullCharacter(pOldEntry.units_descriptor);
            this.curvefit_type = pOldEntry.curvefit_type;
            for (int i = 0; i < QUANT_NUM_CALIB_LEVELS; i++)
            {
                this.calib_level_info[i].conc = pOldEntry.calib_level_info[i].conc;
                this.calib_level_info[i].response = pOldEntry.calib_level_info[i].response;
                this.calib_level_info[i].avg_counter = pOldEntry.calib_level_info[i].avg_counter;
            }
            this.sampIstdConc = pOldEntry.sampIstdConc;
            this.peakSelectCriterion = pOldEntry.peakSelectCriterion;
            this.uncert_modifier = pOldEntry.uncert_modifier;
            for (int i = 0; i < 18; i++)
                this.aux.auxRep[i] = pOldEntry.aux.auxRep[i];
            this.aux.cpndType = this.GetStringUpToNullCharacter(pOldEntry.aux.cpndType);
            this.aux.casNo = this.GetStringUpToNullCharacter(pOldEntry.aux.casNo);
            this.aux.msDBname = this.GetStringUpToNullCharacter(pOldEntry.aux.msDBname);
            this.aux.entryNo = pOldEntry.aux.entryNo;
            for (int i = 0; i < 3; i++)
                this.aux.userDefString[i] = new String(pOldEntry.aux.userDefString[i]);
            this.target_signal.mz = pOldEntry.target_signal.mz;
            this.target_signal.actual_rt = pOldEntry.target_signal.actual_rt;
            this.quantByHeight = pOldEntry.quantByHeight;
            this.rt_d_left = pOldEntry.rt_d_left;
            this.rt_d_right = pOldEntry.rt_d_right;
            this.maxHits = pOldEntry.maxHits;
            this.areaCorrMz = pOldEntry.areaCorrMz;
            this.areaCorrFactor = pOldEntry.areaCorrFactor;
            this.ratioMethod = pOldEntry.ratioMethod;
            this.refSpecName = new String(pOldEntry.refSpecName);
            this.GCSigNum = pOldEntry.GCSigNum;
            this.bTimeRefPeak_ = pOldEntry.bTimeRefPeak_;
            this.istd_peak_ = pOldEntry.istd_peak_;
            this.sequentialRecordNumber = pOldEntry.sequentialRecordNumber;
        }

        /// <summary>
        /// Puts the source's qualifier, qualifier-info and calibration-level objects into this
        /// entry's arrays, so both entries share those objects and a change through one shows in
        /// the other. tgt_addl_info, aux and target_signal are assigned straight from the source.
        /// Copy instead calls each element's own Copy.
        /// </summary>
        private void Clone(QUANT_CPNDENTRY source)
        {
            this.compound_name = source.compound_name;
            for (int i = 0; i < qualifier_ion.Length; i++)
                this.qualifier_ion[i] = source.qualifier_ion[i];
            this.rt_win_modifier = source.rt_win_modifier;
            this.tgt_addl_info = source.tgt_addl_info;
            for (int i = 0; i < qual_addl_info.Length; i++)
                this.qual_addl_info[i] = source.qual_addl_info[i];
            this.units_descriptor = source.units_descriptor;
            this.curvefit_type = source.curvefit_type;
            for (int i = 0; i < calib_level_info.Length; i++)
                this.calib_level_info[i] = source.calib_level_info[i];
            this.sampIstdConc = source.sampIstdConc;
            this.peakSelectCriterion = source.peakSelectCriterion;
            this.uncert_modifier = source.uncert_modifier;
            this.aux = source.aux;
            this.target_signal = source.target_signal;
            this.quantByHeight = source.quantByHeight;
            this.rt_d_left = source.rt_d_left;
            this.rt_d_right = source.rt_d_right;
            this.maxHits = source.maxHits;
            this.areaCorrMz = source.areaCorrMz;
            this.areaCorrFactor = source.areaCorrFactor;
            this.ratioMethod = source.ratioMethod;
            this.refSpecName = source.refSpecName;
            this.GCSigNum = source.GCSigNum;
            this.bTimeRefPeak_ = source.bTimeRefPeak_;
            this.istd_peak_ = source.istd_peak_;
            this.sequentialRecordNumber = source.sequentialRecordNumber;
        }

        /// <summary>
        /// Gives every qualifier, qualifier-info and calibration-level slot its own object, so the
        /// index accessors, Serialize and the converters can use every slot right away. Other
        /// fields keep their zero defaults until MakeNullRecord or MakeNull runs.
        /// </summary>
        public QUANT_CPNDENTRY()
        {
            for (int i = 0; i < this.qualifier_ion.Length; i++)
                this.qualifier_ion[i] = new QUANT_QUALIFIER_ION();
            for (int i = 0; i < this.qual_addl_info.Length; i++)
                this.qual_addl_info[i] = new QUANT_QUALIFIER_ADDITIONAL_INFO();
            for (int i = 0; i < this.calib_level_info.Length; i++)
                this.calib_level_info[i] = new QUANT_CALIB_LEVEL_INFO();
        }

        public QUANT_CPNDENTRY(QUANT_CPNDENTRY other)
        {
            // The field initializers have created the arrays with empty slots; Clone then fills
            // them with the source's element objects.
            this.Clone(other);
        }

        public static void DeleteCompound(ref QUANT_CPNDENTRY hCpnd)
        {
            // Only clears the caller's reference; nothing else is released.
            hCpnd = null;
        }

        public static void NewCompound(out QUANT_CPNDENTRY phCpnd, QUANT_ENVIRONMENT quantEnvironment)
        {
            phCpnd = new QUANT_CPNDENTRY();
            // Applies the environment defaults, so a new compound starts as a target peak with no
            // name, no qualifier MZ values and nulled calibration levels.
            phCpnd.MakeNullRecord(quantEnvironment);
        }

        /// <summary>
        /// Resets the record to environment-driven defaults, whereas MakeNull zeroes everything.
        /// Parameter files, the RT window, units, curve fit, ISTD amount and the height flag come
        /// from env.
        /// </summary>
        public void MakeNullRecord(QUANT_ENVIRONMENT env)
        {
            compound_name = String.Empty;

            target_signal.mz = 0;
            target_signal.actual_rt = 0;

            for (int i = 0; i < QUANT_NUM_QUALIFIER_IONS; i++)
            {
                qualifier_ion[i].MZ = 0;
                qualifier_ion[i].Rel_Response = 0;

                // Each qualifier starts with the environment's parameter file name, the same name
                // given to the target below.
                qual_addl_info[i].ParameterFileName = env.paramFile;		// default - no ParameterFile
                qual_addl_info[i].PercentUncertainty = 200;		// default - 200% uncertainty
                qual_addl_info[i].IsSummed = false;		// default - disabled = false
            }

            // Divides by 60000, the same milliseconds-to-minutes factor GetRtBounds uses, so an
            // rt_radius of 30000 gives 0.5 on each side.
            rt_d_left = env.rt_radius / 60000.0;	  // deltaRT applied before and after intensity RT;
            rt_d_right = env.rt_radius / 60000.0;     // should be in minutes
            // 0 equals QUANT_MINUTES, so GetRtBounds reads the window deltas above in minutes.
            rt_win_modifier = 0;		// default - disabled

            tgt_addl_info.paramFile = env.paramFile;				// default - no ParameterFile

            units_descriptor = env.defUnitsStr;

            // Takes the packed curve-fit and weighting bits from the environment as one value.
            curvefit_type = env.defCurveFit;
            // default - equal wt lin. regression

            for (int i = 0; i < QUANT_NUM_CALIB_LEVELS; i++)
            {
                calib_level_info[i].MakeNull();
            }

            peakSelectCriterion = QUANT_CLOSE_RT_QUAL;   // default - peak nearest desired RT & with qualifier hits nearby
            uncert_modifier = 0;		// default - percent uncertainty

            aux.cpndType = String.Empty;
            aux.casNo = String.Empty;
            aux.msDBname = String.Empty;
            aux.entryNo = 0;
            for (int i = 0; i < aux.userDefString.Length; i++)
            {
                aux.userDefString[i] = String.Empty;
            }
            // Zeroes every auxRep slot, clearing the surrogate, matrix, signal-level and
            // user-scalar values together.
            for (int i = 0; i < aux.auxRep.Length; i++)
            {
                aux.auxRep[i] = 0.0;
            }

            sampIstdConc = env.defIstdConc;		// default amount
            quantByHeight = (UInt16)env.quantByHeight;		// height versus area for PCM files;
            maxHits = QUANT_DEFAULT_QHITS_MAX;   	// default qualifier hits reported
            areaCorrMz = 0;        	// default - disabled
            areaCorrFactor = 0.0;  	// (AUTO_ONLY)
            ratioMethod = 0;		// default - relative

            GCSigNum = 0;        	// GC Signal selection always 0 on PCM files, etc.
            bTimeRefPeak_ = 0;

            // New records start as target compounds, unlike MakeNull, which leaves istd_peak_ at
            // 0.
            istd_peak_ = QUANT_TARGET_PEAK;
            refSpecName = String.Empty;
            sequentialRecordNumber = 0;
        }

        /// <summary>
        /// Zeroes or empties every field and calls each nested part's MakeNull. istd_peak_ ends at
        /// 0, which IsSemiQuantCompound reads as semi-quant and IsTargetCompound as not a target.
        /// </summary>
        public void MakeNull()
        {
            compound_name = String.Empty;

            target_signal.mz = 0;
            target_signal.actual_rt = 0;

            for (int i = 0; i < this.qualifier_ion.Length; i++)
            {
                qualifier_ion[i].MakeNull();
            }

            for (int i = 0; i < this.qual_addl_info.Length; i++)
            {
                qual_addl_info[i].MakeNull();
            }

            rt_d_left = 0;		// deltaRT applied before and after intensity RT;
            rt_d_right = 0;		// should be in minutes
            rt_win_modifier = 0;		// default - disabled

            tgt_addl_info.paramFile = String.Empty;			// default - no ParameterFile
            units_descriptor = String.Empty;

            curvefit_type = 0;                  // default - equal wt lin. regression

            for (int i = 0; i < calib_level_info.Length; i++)
            {
                calib_level_info[i].MakeNull();
            }

            peakSelectCriterion = 0;
            uncert_modifier = 0;

            aux.MakeNull();

            sampIstdConc = 0.0;
            quantByHeight = 0;
            maxHits = 0;
            areaCorrMz = 0;
            areaCorrFactor = 0.0;
            ratioMethod = 0;

            GCSigNum = 0;
            bTimeRefPeak_ = 0;

            istd_peak_ = 0;
            refSpecName = String.Empty;
            sequentialRecordNumber = 0;
        }

        /// <summary>
        /// Works like ClearLevelInfo but takes a short index and has no null check; an index of 20
        /// or more is ignored.
        /// </summary>
        public void ClearCalibLevelInfo(short usLevelNo0Based)	// used internally, call MakeNull on NULL instead
        {
            if (usLevelNo0Based < QUANT_NUM_CALIB_LEVELS)
            {
                calib_level_info[usLevelNo0Based].MakeNull();
            }
        }

        public Int32 GetNumCalibLevels()
        {
            return QUANT_NUM_CALIB_LEVELS;
        }


        /// <summary>
        /// Clamps to 0-1000 minutes. 1000 minutes times 60000 is 60,000,000 ms, which fits the
        /// UInt32 bounds GetRtBounds produces.
        /// </summary>
        public static void ClampToLegalRtRange(ref double dVal) // clamp value to 0-1000 minutes (i.e., free precision)
        {
            if (dVal < 0.0) dVal = 0.0;
            if (dVal > 1000.0) dVal = 1000.0;
        }

        /// <summary>
        /// Converts actual_rt to minutes, widens it by the two deltas, clamps both ends and
        /// converts back to milliseconds with rounding. In minutes mode, 600000 ms with deltas 0.5
        /// and 0.5 gives 9.5 and 10.5 minutes, so the bounds are 570000 and 630000.
        /// </summary>
        public static void GetRtBounds(UInt32 actual_rt, double rt_d_left, double rt_d_right, UInt16 rt_win_modifier, out UInt32 leftBound, out UInt32 rightBound)
        {
            // Dividing by 60000 turns milliseconds into minutes, so 600000 becomes 10.
            double dRtMinutes = actual_rt / 60000.0;
            double dLeft, dRight;
            if (rt_win_modifier == QUANT_MINUTES)
            {
                dLeft = dRtMinutes - rt_d_left;
                dRight = dRtMinutes + rt_d_right;
            }
            else
            {
                // Percent mode scales the target time: 10 minutes with a left delta of 5 gives 10
                // × 0.95 = 9.5, the same bound as the minutes example.
                dLeft = dRtMinutes * (1.0 - rt_d_left / 100.0);
                dRight = dRtMinutes * (1.0 + rt_d_right / 100.0);
            }
            // Clamping before the casts keeps a negative value out of the UInt32 conversion. For
            // example, 0.2 minutes minus a 0.5 delta gives -0.3, and that left bound becomes 0.
            ClampToLegalRtRange(ref dLeft);
            ClampToLegalRtRange(ref dRight);
            // Adding 0.5 before the truncating cast rounds to the nearest millisecond: 9.5 minutes
            // gives 570000.5, cast to 570000.
            leftBound = (UInt32)(60000.0 * dLeft + 0.5);
            rightBound = (UInt32)(60000.0 * dRight + 0.5);
        }

        public void GetRetentionTimeBounds(out UInt32 leftBound, out UInt32 rightBound)
        {
            // Applies GetRtBounds to this entry's stored target time, deltas and window type.
            GetRtBounds(target_signal.actual_rt, rt_d_left, rt_d_right, rt_win_modifier, out leftBound, out rightBound);
        }

        public bool ValidateEntry(out String strErrorMessage)
        {
            strErrorMessage = String.Empty;
            return true;
        }

        /// <summary>
        /// Unlike Clone, copies values into this entry's own element objects through their Copy
        /// methods, so the two entries keep separate qualifier, qualifier-info and calibration
        /// objects.
        /// </summary>
        internal void Copy(QUANT_CPNDENTRY source)
        {
            this.compound_name = source.compound_name;
            for (int i = 0; i < qualifier_ion.Length; i++)
                this.qualifier_ion[i].Copy(source.qualifier_ion[i]);
            this.rt_win_modifier = source.rt_win_modifier;
            this.tgt_addl_info.Copy(source.tgt_addl_info);
            for (int i = 0; i < qual_addl_info.Length; i++)
                this.qual_addl_info[i].Copy(source.qual_addl_info[i]);
            this.units_descriptor = source.units_descriptor;
            this.curvefit_type = source.curvefit_type;
            for (int i = 0; i < calib_level_info.Length; i++)
                this.calib_level_info[i].Copy(source.calib_level_info[i]);
            this.sampIstdConc = source.sampIstdConc;
            this.peakSelectCriterion = source.peakSelectCriterion;
            this.uncert_modifier = source.uncert_modifier;
            this.aux.Copy(source.aux);
            this.target_signal.Copy(source.target_signal);
            this.quantByHeight = source.quantByHeight;
            this.rt_d_left = source.rt_d_left;
            this.rt_d_right = source.rt_d_right;
            this.maxHits = source.maxHits;
            this.areaCorrMz = source.areaCorrMz;
            this.areaCorrFactor = source.areaCorrFactor;
            this.ratioMethod = source.ratioMethod;
            this.refSpecName = source.refSpecName;
            this.GCSigNum = source.GCSigNum;
            this.bTimeRefPeak_ = source.bTimeRefPeak_;
            this.istd_peak_ = source.istd_peak_;
            this.sequentialRecordNumber = source.sequentialRecordNumber;
        }
    }
}
