/*
 * Defines the curve-fit option enums for origin handling, fit status, fit model and weighting,
 * plus a static class that turns members into strings. Every enum member carries a display-text
 * key attribute, and each enum names one resource assembly. The keys are not always the member
 * names: OrderLog, for example, carries FirstOrderLog. The string fields are filled once from
 * ToString, so they hold the bare member names. The Get...String methods switch on the enum,
 * return the matching field, and throw ArgumentException for any value they do not list.
 */
using System;

namespace Valrebex.DataFix3Wrap.Types
{
    /// <summary>
    /// All four enums name this same resource assembly for their display text.
    /// </summary>
    [DisplayTextResourceAssembly("Valrebex.DataFix3Wrap.CurveFitStrings")]
    public enum CurveFitOrigin
    {
        [DisplayTextResource("Ignore")]
        Ignore = 0,
        [DisplayTextResource("Include")]
        Include = 1,
        [DisplayTextResource("Force")]
        Force = 2,
        [DisplayTextResource("BlankOffset")]
        BlankOffset = 3
    }

    [DisplayTextResourceAssembly("Valrebex.DataFix3Wrap.CurveFitStrings")]
    public enum CurveFitStatus
    {
        [DisplayTextResource("Success")]
        Success,
        [DisplayTextResource("NotEnoughDataPoints")] 
        NotEnoughDataPoints,    // not enough acceptable data points for fit
        [DisplayTextResource("NotConverged")] 
        NotConverged,           // non-linear curve fit did not converge
        [DisplayTextResource("ResponseOutOfRange")] 
        ResponseOutOfRange,     // given response is out of the range of the fit
        [DisplayTextResource("UnknownError")] 
        UnknownError,
        /// <summary>
        /// The last three statuses have no string field below, so GetCurveFitStatusString throws
        /// for them.
        /// </summary>
        [DisplayTextResource("InsufficientData")]
        InsufficientData,       // too few points for the fit
        [DisplayTextResource("PoorFit")]
        PoorFit,                // the solver found no acceptable solution
        [DisplayTextResource("ArithmeticError")]
        ArithmeticError         // singular system or a non-finite coefficient
    }

    /// <summary>
    /// Explicit values 0 to 5 fix each model's integer regardless of member order.
    /// </summary>
    [DisplayTextResourceAssembly("Valrebex.DataFix3Wrap.CurveFitStrings")]
    public enum CurveFitType
    {
        [DisplayTextResource("Linear")] 
        Linear = 0,
        [DisplayTextResource("Quadratic")] 
        Quadratic = 1,
        [DisplayTextResource("Power")] 
        Power = 2,
        /// <summary>
        /// The member is named OrderLog, while its display key and string field name say
        /// FirstOrderLog. The string field itself holds OrderLog.
        /// </summary>
        [DisplayTextResource("FirstOrderLog")] 
        OrderLog = 3, 
        [DisplayTextResource("SecondOrderLog")] 
        SecondOrderLog = 4,
        [DisplayTextResource("AverageOfResponseFactors")] 
        AverageOfResponseFactors = 5
    }

    [DisplayTextResourceAssembly("Valrebex.DataFix3Wrap.CurveFitStrings")]
    public enum CurveFitWeighting
    {
        /// <summary>
        /// Weighting keys keep the weight prefix, so weightEqual matches the CurveFitWeight default
        /// in CurveFitConfig. The string fields below hold bare names such as Equal.
        /// </summary>
        [DisplayTextResource("weightEqual")] 
        Equal = 0,
        [DisplayTextResource("weightOneOverX")] 
        OneOverX = 1,
        [DisplayTextResource("weightOneOverXSquared")] 
        OneOverXSquared = 2,
        [DisplayTextResource("weightOneOverY")] 
        OneOverY = 3,
        [DisplayTextResource("weightOneOverYSquared")] 
        OneOverYSquared = 4,
        [DisplayTextResource("weightLog")] 
        Log = 5,
        [DisplayTextResource("weightOneOverSDSquared")] 
        OneOverSDSquared = 6
    }

    /// <summary>
    /// Static readonly fields are set once, when the class is first used. Because they come from
    /// ToString, each equals its member name: CurveFitType_fitLinear is "Linear", and
    /// CurveFitWeighting_weightOneOverX is "OneOverX".
    /// </summary>
    public static class CurveFitEnums
    {
        public static readonly string CurveFitType_fitAverageOfResponseFactors = CurveFitType.AverageOfResponseFactors.ToString();
        public static readonly string CurveFitType_fitFirstOrderLog = CurveFitType.OrderLog.ToString();
        public static readonly string CurveFitType_fitLinear = CurveFitType.Linear.ToString();
        public static readonly string CurveFitType_fitPower = CurveFitType.Power.ToString();
        public static readonly string CurveFitType_fitQuadratic = CurveFitType.Quadratic.ToString();
        public static readonly string CurveFitType_fitSecondOrderLog = CurveFitType.SecondOrderLog.ToString();

        public static readonly string CurveFitOrigin_originBlankOffset = CurveFitOrigin.BlankOffset.ToString();
        public static readonly string CurveFitOrigin_originForce = CurveFitOrigin.Force.ToString();
        public static readonly string CurveFitOrigin_originIgnore = CurveFitOrigin.Ignore.ToString();
        public static readonly string CurveFitOrigin_originInclude = CurveFitOrigin.Include.ToString();

        public static readonly string CurveFitWeighting_weightEqual = CurveFitWeighting.Equal.ToString();
        public static readonly string CurveFitWeighting_weightLog = CurveFitWeighting.Log.ToString();
        public static readonly string CurveFitWeighting_weightOneOverSDSquared = CurveFitWeighting.OneOverSDSquared.ToString();
        public static readonly string CurveFitWeighting_weightOneOverX = CurveFitWeighting.OneOverX.ToString();
        public static readonly string CurveFitWeighting_weightOneOverXSquared = CurveFitWeighting.OneOverXSquared.ToString();
        public static readonly string CurveFitWeighting_weightOneOverY = CurveFitWeighting.OneOverY.ToString();
        public static readonly string CurveFitWeighting_weightOneOverYSquared = CurveFitWeighting.OneOverYSquared.ToString();

        /// <summary>
        /// Only five of the eight CurveFitStatus members get a field here.
        /// </summary>
        public static readonly string CurveFitStatus_Success = CurveFitStatus.Success.ToString();
        public static readonly string CurveFitStatus_NotConverged = CurveFitStatus.NotConverged.ToString();
        public static readonly string CurveFitStatus_NotEnoughDataPoints = CurveFitStatus.NotEnoughDataPoints.ToString();
        public static readonly string CurveFitStatus_ResponseOutOfRange = CurveFitStatus.ResponseOutOfRange.ToString();
        public static readonly string CurveFitStatus_UnknownError = CurveFitStatus.UnknownError.ToString();

        /// <summary>
        /// Returns the cached name for Success, NotEnoughDataPoints, NotConverged,
        /// ResponseOutOfRange or UnknownError. InsufficientData, PoorFit, ArithmeticError and any
        /// cast integer outside the enum reach the default branch and throw ArgumentException.
        /// </summary>
        public static string GetCurveFitStatusString(CurveFitStatus curveFitStatus)
        {
            switch (curveFitStatus)
            {
                case CurveFitStatus.Success:
                    return CurveFitStatus_Success;
                case CurveFitStatus.NotEnoughDataPoints:
                    return CurveFitStatus_NotEnoughDataPoints;
                case CurveFitStatus.NotConverged:
                    return CurveFitStatus_NotConverged;
                case CurveFitStatus.ResponseOutOfRange:
                    return CurveFitStatus_ResponseOutOfRange;
                case CurveFitStatus.UnknownError:
                    return CurveFitStatus_UnknownError;
                default:
                    // The exception carries no message or parameter name, so callers see only its
                    // type.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Covers all six CurveFitType members, so only a cast value outside 0 to 5 throws. For
        /// example, CurveFitType.OrderLog returns "OrderLog".
        /// </summary>
        public static string GetCurveFitTypeString(CurveFitType curveFitType)
        {
            switch (curveFitType)
            {
                case CurveFitType.AverageOfResponseFactors:
                    return CurveFitType_fitAverageOfResponseFactors;
                case CurveFitType.OrderLog:
                    return CurveFitType_fitFirstOrderLog;
                case CurveFitType.Linear:
                    return CurveFitType_fitLinear;
                case CurveFitType.Power:
                    return CurveFitType_fitPower;
                case CurveFitType.Quadratic:
                    return CurveFitType_fitQuadratic;
                case CurveFitType.SecondOrderLog:
                    return CurveFitType_fitSecondOrderLog;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Covers all four origin members; a value outside 0 to 3 throws ArgumentException.
        /// </summary>
        public static string GetCurveFitOriginString(CurveFitOrigin curveFitOrigin)
        {
            switch (curveFitOrigin)
            {
                case CurveFitOrigin.BlankOffset:
                    return CurveFitOrigin_originBlankOffset;
                case CurveFitOrigin.Force:
                    return CurveFitOrigin_originForce;
                case CurveFitOrigin.Ignore:
                    return CurveFitOrigin_originIgnore;
                case CurveFitOrigin.Include:
                    return CurveFitOrigin_originInclude;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Covers all seven weighting members, returning, for example, "OneOverSDSquared" for value
        /// 6. Anything outside 0 to 6 throws ArgumentException.
        /// </summary>
        public static string GetCurveFitWeightingString(CurveFitWeighting curveFitWeighting)
        {
            switch (curveFitWeighting)
            {
                case CurveFitWeighting.Equal:
                    return CurveFitWeighting_weightEqual;
                case CurveFitWeighting.Log:
                    return CurveFitWeighting_weightLog;
                case CurveFitWeighting.OneOverSDSquared:
                    return CurveFitWeighting_weightOneOverSDSquared;
                case CurveFitWeighting.OneOverX:
                    return CurveFitWeighting_weightOneOverX;
                case CurveFitWeighting.OneOverXSquared:
                    return CurveFitWeighting_weightOneOverXSquared;
                case CurveFitWeighting.OneOverY:
                    return CurveFitWeighting_weightOneOverY;
                case CurveFitWeighting.OneOverYSquared:
                    return CurveFitWeighting_weightOneOverYSquared;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
