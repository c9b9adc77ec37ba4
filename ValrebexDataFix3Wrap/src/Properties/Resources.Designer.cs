namespace Valrebex.DataFix3Wrap.Properties
{
    internal class Resources
    {
        internal static string ErrMsg_CantComputeConfidenceInterval { get { return @"CantComputeConfidenceInterval"; } }
        internal static string ErrMsg_EqnNotDefined { get { return @"EqnNotDefined"; } }
        internal static string ErrMsg_InputLengthMismatch { get { return @"InputLengthMismatch"; } }
        internal static string ErrMsg_ParamNotDefined { get { return @"ParamNotDefined"; } }
        internal static string ErrMsg_ParamNotDefinedForFit { get { return @"ParamNotDefinedForFit"; } }
        internal static string ErrMsg_R2NotDefined { get { return @"R2NotDefined"; } }
        internal static string ErrMsg_ResidualsNotDefined { get { return @"ResidualsNotDefined"; } }
        internal static string ErrMsg_ResponseNotDefined { get { return @"ResponseNotDefined"; } }
        internal static string ErrMsg_StdErrNotDefined { get { return @"StdErrNotDefined"; } }
        internal static string Msg_CantForceOriginWith2ndOrderLogFit { get { return @"CantForceOriginWith2ndOrderLogFit"; } }
        internal static string Msg_CantForceOriginWithLogFit { get { return @"CantForceOriginWithLogFit"; } }
        internal static string Msg_CantHaveZeroConcPointWithLogWeighting { get { return @"CantHaveZeroConcPointWithLogWeighting"; } }
        internal static string Msg_CantHaveZeroConcPointWithOneOverX2Weighting { get { return @"CantHaveZeroConcPointWithOneOverX2Weighting"; } }
        internal static string Msg_CantHaveZeroConcPointWithOneOverXWeighting { get { return @"CantHaveZeroConcPointWithOneOverXWeighting"; } }
        internal static string Msg_CantIncludeOriginWith2ndOrderLogFit { get { return @"CantIncludeOriginWith2ndOrderLogFit"; } }
        internal static string Msg_CantIncludeOriginWithLogFit { get { return @"CantIncludeOriginWithLogFit"; } }
        internal static string Msg_CantIncludeOriginWithLogWeight { get { return @"CantIncludeOriginWithLogWeight"; } }
        internal static string Msg_CantIncludeOriginWithSD2Weight { get { return @"CantIncludeOriginWithSD2Weight"; } }
        internal static string Msg_CantUseBlankOffsetWith2ndOrderLogFit { get { return @"CantUseBlankOffsetWith2ndOrderLogFit"; } }
        internal static string Msg_CantUseBlankOffsetWithAvgRespFactors { get { return @"CantUseBlankOffsetWithAvgRespFactors"; } }
        internal static string Msg_CantUseBlankOffsetWithLogFit { get { return @"CantUseBlankOffsetWithLogFit"; } }
        internal static string Msg_NeedReplicatesForSD2Weighting { get { return @"NeedReplicatesForSD2Weighting"; } }
        internal static string Msg_NoInverseEquation { get { return @"NoInverseEquation"; } }
        internal static string Msg_ResponseOutOfRangeOfFit { get { return @"ResponseOutOfRangeOfFit"; } }
    }
}
