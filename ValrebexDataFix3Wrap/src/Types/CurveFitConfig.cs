/*
 * Supplies fixed curve-fit defaults as static read-only properties. Each getter returns one
 * private constant, so every read gives the same value and nothing is loaded or stored at run
 * time.
 */
namespace Valrebex.DataFix3Wrap.Types
{
    public class CurveFitConfig
    {
        private class SettingName
        {
            internal const string CurveFitType = "CurveFitType";
            internal const string CurveFitOrigin = "CurveFitOrigin";
            internal const string CurveFitWeight = "CurveFitWeight";
            internal const string FitCoeffFormat = "FitCoeffFormat";
            internal const string FitCoeffFormatSmall = "FitCoeffFormatSmall";
            internal const string MaxOutlierCount = "MaxOutlierCount";
        }

        private const string GroupName = "AppLogic";
        private const string SectionName = "CurveFit";
        /// <summary>
        /// The fit, origin and weight defaults use prefixed spellings such as fitLinear. These
        /// differ from the bare member names that CurveFitEnums gets from ToString, such as Linear.
        /// </summary>
        private const string DEFAULT_CURVE_FIT_TYPE = "fitLinear";
        private const string DEFAULT_CURVE_FIT_ORIGIN = "originForce";
        private const string DEFAULT_CURVE_FIT_WEIGHT = "weightEqual";
        /// <summary>
        /// These are standard .NET numeric format strings. F6 renders 0.000012345 as 0.000012,
        /// while E6 writes it in exponent form with six decimals, which keeps small coefficients
        /// readable.
        /// </summary>
        private const string DEFAULT_FIT_COEFF_FORMAT = "F6";
        private const string DEFAULT_FIT_COEFF_FORMAT_SMALL = "E6";
        private const short DEFAULT_MAX_OUTLIER_COUNT = 3;
        public static string CurveFitType
        {
            get { return DEFAULT_CURVE_FIT_TYPE; }
        }

        public static string CurveFitOrigin
        {
            get { return DEFAULT_CURVE_FIT_ORIGIN; }
        }

        public static string CurveFitWeight
        {
            get { return DEFAULT_CURVE_FIT_WEIGHT; }
        }

        public static string FitCoeffFormat
        {
            get { return DEFAULT_FIT_COEFF_FORMAT; }
        }

        public static string FitCoeffFormatSmall
        {
            get { return DEFAULT_FIT_COEFF_FORMAT_SMALL; }
        }

        public static short MaxOutlierCount
        {
            get { return DEFAULT_MAX_OUTLIER_COUNT; }
        }

    }
}
